/*
 * Builds and runs the match-three board for a puzzle level. MatchThree_Init picks the splash
 * bonus, cascade limit and powerup settings, creates the objective managers and starts the fill
 * watcher. MatchThree_SetupBoard then builds the spot grid, places the first pieces in passes
 * ordered by how few piece types each spot allows, and replaces pieces until no starting match
 * remains. Once play starts, MatchThree_crPieceSelector reads m_InputQueue once per frame to
 * select, hold, tap or swap pieces, and hands each finished selection to MatchThree_crFinishMove.
 * The many fields declared here hold state shared across the whole Puzzle class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class Puzzle : MonoBehaviour
{
	//---------------------------------------------------------------------------
	#region MatchThree Implementation
	//---------------------------------------------------------------------------
	private STouchInfo m_pLastTouchInfo = default(STouchInfo);
	private bool m_bMatchesDestected;
	private double m_fLastBlockDestroyTime;
	private const int POTENTIAL_MOVES_PER_FRAME = 3;

	/// <summary>
	/// Created in MatchThree_SetupBoard once rows and cols are known, and null again after
	/// MatchThree_Deinit.
	/// </summary>
	private MatchThree.CBoardAnalyzer m_pBoardAnalyzer;
	/// <summary>
	/// Simple board used to place and re-place the starting pieces; it is updated after every
	/// placement so later picks see the pieces already placed.
	/// </summary>
	private MatchThree.CBoardAnalyzer.CSimpleBoard m_pSimpleBoard;

	public bool m_bSpotsHit;

	private Coroutine m_crBuildMoves;

	/// <summary>
	/// A second simple board from the same analyzer, kept apart from m_pSimpleBoard so work on it
	/// leaves the placement board unchanged.
	/// </summary>
	private MatchThree.CBoardAnalyzer.CSimpleBoard m_pBuildMovesBoard;

	/// <summary>
	/// These scratch lists are allocated in MatchThree_Init with starting capacities of 32, 32 and
	/// 8, so they stay null until Init runs.
	/// </summary>
	private List<MatchThree.CBoardAnalyzer.CMatchBlock> m_pTempMatchBlocks;
	private List<MatchThree.CBoardAnalyzer.CMatchBlock> m_pTryHitSpotsMatchBlocks;
	private List<MatchThree.CBoardAnalyzer.CMatchBlock> m_pTryHitSpecialPieceMatchBlocks;
	private int m_nNumCascadeMatches;

	public int cascadeMatches
	{
		get { return m_nNumCascadeMatches; }
	}

	// used to figure out if the current move is a cascade
	public bool isCascading { get; set; }

	// used to tell the system it should wait until shuffle is done to allow input
	public bool isShuffling { get; set; }
	
	/// <summary>
	/// Allocated in MatchThree_Init with room for 64 entries, as is m_pPostCascadePendingPieces.
	/// </summary>
	private List<SpecialPiece> m_pPendingPieces;

	private double m_dLastSpecialPieceTrigger;
	private List<SpecialPiece> m_pPostCascadePendingPieces;
	private ZPool m_pMatchBorders;

	private bool m_bRequestFill;
	private PuzzleLevel.MatchBuilder.eTypes m_eFillType;
	private bool m_bFillDone;
	private int m_nNumBlocksBeingDestroyed;
	private List<PuzzlePiece> m_droppersToCollect = new List<PuzzlePiece>(16);

	public AITargeting aiTargeting { get; private set; }

	public static int ms_nInstanceCount = 0;

	private Puzzle()
	{
		// Counts constructions only; nothing in this class lowers the count.
		ms_nInstanceCount++;
	}

	/// <summary>
	/// Must run before MatchThree_SetupBoard, because SetupBoard only builds followers and board
	/// reveals when InitObjective has already created their managers.
	/// </summary>
	private void MatchThree_Init()
	{
		// The hints prefab is loaded by the resource path in m_UI; Setup is skipped when the built
		// object has no PuzzleHints component.
		GameObject hintsObject = Prefabber.Build(Resources.Load(m_UI.m_puzzleHints) as GameObject, transform, true, false);
		m_puzzleHints = hintsObject.GetComponent<PuzzleHints>();
		if (m_puzzleHints != null)
		{
			m_puzzleHints.Setup(this);
		}

		// Match border objects are pooled under the object manager transform.
		m_pMatchBorders = new ZPool(Game.Get.levelSetPrefabs.m_MatchBorder, m_ObjectManagerObjects.transform, 0, false);
		m_pTempMatchBlocks = new List<MatchThree.CBoardAnalyzer.CMatchBlock>(32);
		m_pTryHitSpotsMatchBlocks = new List<MatchThree.CBoardAnalyzer.CMatchBlock>(32);
		m_pTryHitSpecialPieceMatchBlocks = new List<MatchThree.CBoardAnalyzer.CMatchBlock>(8);
		m_pPendingPieces = new List<SpecialPiece>(64);
		m_pPostCascadePendingPieces = new List<SpecialPiece>(64);
		aiTargeting = new AITargeting();

		// A level's custom config wins over the game-wide splash bonus settings; the same pattern
		// picks the cascade limit below.
		if (puzzleLevelData.puzzleLevel.m_CustomConfig.m_OverrideSplashBonus)
		{
			splashBonusConfig = puzzleLevelData.puzzleLevel.m_CustomConfig.m_SplashBonus;
		}
		else
		{
			splashBonusConfig = puzzleLevelGameRes.m_SplashBonusSettings.m_Config;
		}

		if (puzzleLevelData.puzzleLevel.m_CustomConfig.m_OverrideCascadeLimit)
		{
			cascadeLimit = puzzleLevelData.puzzleLevel.m_CustomConfig.m_CascadeLimit;
		}
		else
		{
			cascadeLimit = puzzleLevelGameRes.m_CascadeSettings.m_DefaultLimit;
		}
		cascadeLimit.Evaluate(0, puzzleAssistance.assistanceLevel);

		powerupConfig = puzzleLevelGameRes.m_PowerupSettings.m_Config;

		// Creates at most one of the board reveal or path follower managers, because the
		// collectible type selects only one branch.
		InitObjective();
		// Started as a coroutine on this component, so it stops when this MonoBehaviour is
		// destroyed or disabled.
		StartCoroutine(MatchThree_crFillWatcher());
	}

	private void InitObjective()
	{
		PuzzleLevel.CollectibleRequirement.CTypes collectibleType = puzzleLevelData.collectibleType;
		// A BoardReveal level adds a BoardRevealManager component to this GameObject; a BuildPath
		// level makes a plain PathFollowerManager; any other type leaves both null.
		if (collectibleType == PuzzleLevel.CollectibleRequirement.CTypes.BoardReveal)
		{
			m_pBoardRevealManager = gameObject.AddComponent<BoardRevealManager>();
		}
		else if (collectibleType == PuzzleLevel.CollectibleRequirement.CTypes.BuildPath)
		{
			followerManager = new PathFollowerManager();
		}

		// The boss manager is added only when the level has boss data with its use flag set; it
		// does not depend on the collectible type.
		if (puzzleLevelData.puzzleLevel.m_BossData != null && puzzleLevelData.puzzleLevel.m_BossData.m_UseBossOnThisLevel)
		{
			m_pBossManager = gameObject.AddComponent<BossManager>();
		}

		// InitPathing runs for every level, whatever the objective.
		InitPathing();
	}

	private void MatchThree_Deinit()
	{
		// Drops the analyzer and both simple boards, so MatchThree_SetupBoard has to rebuild them
		// before they can be used again.
		aiTargeting = null;
		m_pBoardAnalyzer = null;
		m_pSimpleBoard = null;
		m_pBuildMovesBoard = null;

		// Listeners are cleared before the hints GameObject is destroyed, so nothing registered on
		// it is still called during teardown.
		if (m_puzzleHints != null)
		{
			m_puzzleHints.ClearListeners();
			ZDestroy.Destroy(m_puzzleHints.gameObject, 0f, true);
			m_puzzleHints = null;
		}

		// Follower listeners are cleared before the manager reference is dropped.
		if (followerManager != null)
		{
			followerManager.ClearListeners();
			followerManager = null;
		}

		if (climberManager != null)
		{
			climberManager = null;
		}
	}

	private void MatchThree_SetupBoard()
	{
		if (get == null)
		{
			return;
		}

		// Both lists are filled in row-major order, row 0 first; with cols = 3, the spot at row 1,
		// column 2 is entry 1 * 3 + 2 = 5.
		board = new List<BoardSpot>(cols * rows);
		boardCells = new List<BoardCell>(cols * rows);

		CRPair cr = CRPair.zero;
		int nPlayableSpots = 0;
		for (cr.row = 0; cr.row < rows; cr.row++)
		{
			for (cr.col = 0; cr.col < cols; cr.col++)
			{
				// Each spot's mods-and-piece bundle starts with the map's next piece;
				// MatchThree_SetupInitialPieces later fills only the spots whose puzzlePiece is
				// still null.
				PieceSetData pieceSetData = puzzleLevelData.GetMapPieceSetData(cr);
				PuzzlePiece piece = pieceSetData.next;
				BoardModsAndPiece bmp = new BoardModsAndPiece(new PuzzlePieceSet.WeightedPiece(piece), pieceSetData);
				BoardSpot spot = new BoardSpot(cr, bmp);
				// Steel-blocked and off-board spots are left out of the playable count that sizes
				// the object pools below.
				if (!spot.steelBlocked && !spot.offBoard)
				{
					nPlayableSpots++;
				}
				board.Add(spot);
				boardCells.Add(spot.boardCell);
			}
		}

		GameObjectPools.get.SetBoardSize(nPlayableSpots);
		if (ObjectiveResManager.instance != null)
		{
			ObjectiveResManager.instance.SetPoolBoardSize(nPlayableSpots);
		}

		// One analyzer produces two separate simple boards: one for initial placement and one for
		// building moves.
		m_pBoardAnalyzer = new MatchThree.CBoardAnalyzer(rows, cols, this);
		m_pSimpleBoard = m_pBoardAnalyzer.CreateSimpleBoard();
		m_pBuildMovesBoard = m_pBoardAnalyzer.CreateSimpleBoard();

		MatchThree.CBoardAnalyzer pBoardAnalyzer = MatchThree_GetBoardAnalyzer();
		MatchThree.CBoardAnalyzer.CSimpleBoard pSimpleBoard = m_pSimpleBoard;
		// The simple board must be built before any placement pass, because every pass reads it to
		// choose pieces.
		pBoardAnalyzer.BuildInitialBoard(pSimpleBoard, true);

		// Place the most constrained spots first
		MatchThree_SetupInitialPieces(1, pBoardAnalyzer, pSimpleBoard);
		// The thresholds 1, 2 and int.MaxValue are inclusive, and filled spots are skipped, so
		// each empty spot is filled exactly once. A spot allowing 1 type is filled in the first
		// pass, 2 types in the second, and 5 types in the third, after its constrained neighbours
		// are already set.
		MatchThree_SetupInitialPieces(2, pBoardAnalyzer, pSimpleBoard);
		MatchThree_SetupInitialPieces(int.MaxValue, pBoardAnalyzer, pSimpleBoard);

		// Placement can still leave matches where choices ran out; only then does the replacement
		// pass run.
		if (pBoardAnalyzer.CalcHasMatches(pSimpleBoard))
		{
			MatchThree_ReplacePiecesToRemoveMatches(pBoardAnalyzer, pSimpleBoard);
		}

		// Ice blocks, climbers, followers, reveals, cakes and pies are built only after every spot
		// has its starting piece.
		IceBlock.BuildAll(puzzleLevelData.puzzleLevel.m_IceBlocks);

		climberManager = new ClimberManager();
		climbers = climberManager.BuildAll(puzzleLevelData.puzzleLevel.m_ClimberIntroData, puzzleLevelData.puzzleLevel.m_Climbers);

		if (followerManager != null)
		{
			followers = followerManager.BuildAll(puzzleLevelData.puzzleLevel.m_PathFollowerData);
			followerExits = followerManager.GetExits();
		}

		if (m_pBoardRevealManager != null)
		{
			m_pBoardRevealManager.BuildAll();
		}

		cakes = Cake.BuildAll(puzzleLevelData.puzzleLevel.m_Cakes);
		pies = Pie.BuildAll(puzzleLevelData.puzzleLevel.m_Pies);

		Prefabber.Build(puzzleLevelData.puzzleLevelSetRes.m_Background, transform, true, false);

		BuildTransports();
		// Transports and cell relatives are built before the final loop, so InitMods runs once
		// every spot, objective and link exists.
		BuildBoardCellRelatives();

		for (cr.row = 0; cr.row < rows; cr.row++)
		{
			for (cr.col = 0; cr.col < cols; cr.col++)
			{
				BoardSpot spot = GetBoardSpot(cr);
				spot.InitMods();
			}
		}
	}

	private void MatchThree_SetupBoardPostRound()
	{
		// Fixed boards return at once; only boards that scroll vertically get their fill points
		// recomputed after a round.
		if (!puzzleView.isScrollableY)
		{
			return;
		}

		CRBlock crbActive = puzzleView.crbActive;
		CRPair cr = default(CRPair);
		for (cr.col = 0; cr.col < cols; cr.col++)
		{
			// Within the active block, each column is scanned from crbActive.min.row by increasing
			// row. The first cell that is not passThru becomes that column's fill point, its
			// parents are cleared, and the break stops the scan. Example: if min.row is passThru
			// and the next row is not, the next row becomes the fill point.
			for (cr.row = crbActive.min.row; cr.row <= crbActive.max.row; cr.row++)
			{
				BoardCell cell = GetBoardCell(cr);
				if (!cell.passThru)
				{
					SetFillPoint(cell, true);
					cell.ClearParents();
					break;
				}
			}
		}
	}

	private void MatchThree_SetupInitialPieces(int nMaxPieceOptions, MatchThree.CBoardAnalyzer pBoardAnalyzer, MatchThree.CBoardAnalyzer.CSimpleBoard pSimpleBoard)
	{
		// Every piece placed in this pass uses the same depth.
		float fDepth = GetPieceDepth();
		CRPair cr = CRPair.zero;
		for (cr.row = 0; cr.row < rows; cr.row++)
		{
			for (cr.col = 0; cr.col < cols; cr.col++)
			{
				BoardSpot spot = GetBoardSpot(cr);
				// A spot that already holds a piece is skipped, which stops later, looser passes
				// from replacing earlier work.
				if (spot.puzzlePiece != null)
				{
					continue;
				}

				PieceSetData pieceSetData = puzzleLevelData.GetMapPieceSetData(cr);
				// Spots allowing more piece types than nMaxPieceOptions wait for a later pass with
				// a higher limit.
				if (pieceSetData.matchingTypes.Count > nMaxPieceOptions)
				{
					continue;
				}

				// Selection reads pSimpleBoard, which already reflects every piece placed earlier
				// in this and the previous passes.
				PuzzlePiece piece = MatchThree_SelectPrefabForFill(cr, pieceSetData, pSimpleBoard, true, true);
				BoardModsAndPiece bmp = spot.bmp;
				bmp.puzzlePiece = piece;
				MakePiece(cr, bmp, fDepth);
				spot.ApplyStickies();

				// The simple board and its spans have to be updated right after each placement;
				// otherwise the next spot's selection would check against stale neighbours.
				pSimpleBoard.UpdateSpot(cr, this, false);
				pBoardAnalyzer.UpdateSpans(cr, pSimpleBoard);
			}
		}
	}

	private void MatchThree_ReplacePiecesToRemoveMatches(MatchThree.CBoardAnalyzer pBoardAnalyzer, MatchThree.CBoardAnalyzer.CSimpleBoard pSimpleBoard)
	{
		float fDepth = GetPieceDepth();
		// Holds pieces that still sit in a match; replacements that match again are added back at
		// the end.
		Queue<PuzzlePiece> matchedPieces = new Queue<PuzzlePiece>();
		CRPair cr = CRPair.zero;
		for (cr.row = 0; cr.row < rows; cr.row++)
		{
			for (cr.col = 0; cr.col < cols; cr.col++)
			{
				BoardSpot spot = GetBoardSpot(cr);
				PuzzlePiece piece = spot.puzzlePiece;
				// Spots allowing only one piece type are never queued, because replacing their
				// piece cannot change its type.
				if (piece != null && puzzleLevelData.GetMapPieceSetData(cr).matchingTypes.Count > 1 && pBoardAnalyzer.CalcHasMatchAtCoord(pSimpleBoard, cr))
				{
					matchedPieces.Enqueue(piece);
				}
			}
		}

		// Caps the total number of replacements at 256 so the loop always ends; once the cap is
		// reached, any matches left on the board stay as they are.
		int nRemainingReplacements = 256;
		while (matchedPieces.Count > 0 && nRemainingReplacements > 0)
		{
			// The coordinates are read from the dequeued piece, which is still on the board until
			// it dies a few steps below.
			PuzzlePiece piece = matchedPieces.Dequeue();
			cr = piece.coordinates;
			BoardSpot spot = GetBoardSpot(cr);
			PieceSetData pieceSetData = puzzleLevelData.GetMapPieceSetData(cr);
			// An earlier replacement may already have broken this match, so the spot is checked
			// again; skipped entries do not use up the replacement budget.
			if (!pBoardAnalyzer.CalcHasMatchAtCoord(pSimpleBoard, cr) || pieceSetData.matchingTypes.Count <= 1)
			{
				continue;
			}

			// The silent die mode keeps the swap hidden during board setup.
			piece.m_DieMode = PuzzlePiece.eDieModes.silent;
			piece.Die(false, null);

			// The replacement is chosen against the current simple board, which still shows the
			// old piece at cr until UpdateSpot runs below.
			PuzzlePiece replacement = MatchThree_SelectPrefabForFill(cr, pieceSetData, pSimpleBoard, true, true);
			BoardModsAndPiece bmp = spot.bmp;
			bmp.puzzlePiece = replacement;
			MakePiece(cr, bmp, fDepth);
			spot.ApplyStickies();

			pSimpleBoard.UpdateSpot(cr, this, false);
			pBoardAnalyzer.UpdateSpans(cr, pSimpleBoard);

			// If the new piece still forms a match, for example because every allowed type matches
			// a neighbour, it goes to the back of the queue and is retried after the others.
			PuzzlePiece newPiece = spot.puzzlePiece;
			if (newPiece != null && pBoardAnalyzer.CalcHasMatchAtCoord(pSimpleBoard, cr))
			{
				matchedPieces.Enqueue(newPiece);
			}

			nRemainingReplacements--;
		}
	}

	public MatchThree.CBoardAnalyzer MatchThree_GetBoardAnalyzer()
	{
		return m_pBoardAnalyzer;
	}

	#endregion

	//---------------------------------------------------------------------------
	#region PuzzleView Implementation
	//---------------------------------------------------------------------------

	//--------
	// These are things set by your levelpack
	public GameObjectPools m_gameObjectManager;
	public Transform m_ObjectManagerObjects;
	public PuzzleHintManager hintManager;
	public Transform m_ParticlePops;
	public float puzzleMargin = 0.05f;
	public float puzzleAreaTopByPercentage = 0.69f;		// From 0 (bottom) to 1 (top)
	public float puzzleAreaBottomByPercentage = 0.1f;   // From 0 (bottom) to 1 (top)
	public float puzzleZ = 0.0f;
	public float maxCameraOffset = 1.2f;
	private float m_fPieceDepth;
	private float m_fParticleDepth;

	public Transform m_BoardSpotContainer;		// Holder obj
	public Transform m_PieceDarkenContainer;	// Holder obj
	public GameObject m_PieceDarken;			// FullTile or HalfTile

	public Transform m_BoardSpotHighlightContainer;		// Holder obj
	public GameObject m_BoardSpotHighlight;				// BoardSpotHighlight
	public AnimationClip m_BoardSpotHighlightShow;		// Anim for BoardSpotHighlight
	public AnimationClip m_BoardSpotHighlightPulse;		// Anim for BoardSpotHighlight
	public AnimationClip m_BoardSpotHighlightStop;		// Anim for BoardSpotHighlight

	public GameObject m_PieceReplaceDoggyFX;

	//-----
	// FTUE Stuff
	//
	public int m_FailedInputToFTUE = 3;
	public List<PuzzleFTUESteps> m_FailedInputFTUE;
	public float m_FingerSpeed = 2;

	//-----
	// Piece Animations
	//
	public AnimationClip m_PieceLoopAnimClip;
	public AnimationClip m_CollectibleEffectAnimClip;
	public AnimationClip m_NormalDieAnim;
	public AnimationClip m_DragTargetCollectAnimClip;
	public AnimationClip m_PieceBounceAnimClip;
	public AnimationClip m_PieceBombTargetFloatAnimClip;

	#endregion

	//---------------------------------------------------------------------------
	#region [Level Pack] UI
	//---------------------------------------------------------------------------
	public ui m_UI;

	private GameObject m_UIRoundOver;
	private GameObject m_UIQuitConfirm;
	private GameObject m_UIInGameSettings;
	private GameObject m_UINoMoreLives;
	private GameObject m_UIPowerupBasket;
	private GameObject m_UIStarterPackOffer;
	private GameObject m_UINextQuestNotificationReminder;
	private GameObject m_CrossPromoPopupInstance;
	private GameObject m_PieceFTUEArrowInstance;

	private PuzzleHints m_puzzleHints;

	/// <summary>
	/// Filled with screen positions, plus a hold marker whose x is float.MinValue;
	/// MatchThree_crPieceSelector takes at most one entry per frame.
	/// </summary>
	private Queue<Vector2> m_InputQueue;
	private PieceEffect.Instance m_holdSelectEffectInstance;

	private HoldSystem m_HoldInput;
	private Guid m_GameHold = new Guid();
	private Guid m_ModalHold = new Guid();
	private bool m_bStartInputWait = false;
	private List<string> m_sBackButtonFunction;
	private bool m_bPuzzleHelpHasBeenSurfaced = false;

	private Camera m_cam;
	private static Vector3 m_vHalf = Vector3.one * 0.5f;
	#endregion
 
	//---------------------------------------------------------------------------
	#region LevelPack Objectives
	// This is used to track all climbers, including their states and arrival coordinates.
	public ClimberManager climberManager { get; private set; }
	/// <summary>
	/// Set by MatchThree_SetupBoard from a ClimberManager created there.
	/// </summary>
	public List<Climber> climbers;

	// This is used to track all followers, including their states, destinations, and goal coordinates.
	public PathFollowerManager followerManager { get; private set; }
	/// <summary>
	/// Built only when followerManager exists, which is the BuildPath case; followerExits follows
	/// the same rule, and both stay unset otherwise.
	/// </summary>
	public List<PathFollower> followers;

	// This is used to track how many followers have been delivered and return.
	public int followersComplete = 0;
	public List<PathExit> followerExits;

	/// <summary>
	/// Both lists are built from the level data in MatchThree_SetupBoard.
	/// </summary>
	public List<Cake> cakes;
	public List<Pie> pies;
	#endregion

	private int m_nOnBoardSpotCount = 0;
	private int m_nCurrentBoardSpotFires = 0;

	// Needed for Level Pack logic like IceBlocks or CollectDroppers
	private PuzzlePiece m_pFTUEUsePowerupRequiredPiece;

	private List<BoardSpot> m_PowerupHittableBoardSpots;

	//-----
	// An Optimization
	private HashSet<PuzzlePieceMod.eTypes> m_hsDoggyBagRemoves = new HashSet<PuzzlePieceMod.eTypes> { PuzzlePieceMod.eTypes.plus3, PuzzlePieceMod.eTypes.plus5, PuzzlePieceMod.eTypes.Jello };

	//-------- Assist Modes
	private List<Transport> m_ConveyorBelts;
	private List<Transport> m_Teleports;
	private List<PuzzlePiece> m_tempRandomPieces = new List<PuzzlePiece>(128);

	private bool m_bQuickFailBombShouldRequestDefusePurchase = false;

	private bool bPauseRetry = false;
	private bool m_DisablePauseMenu;

	//-----
	//
	private bool m_bUseExtendGameCostModifiers = false;
	private EExtendGameModifierOperator m_eExtendGameModifierOperator = EExtendGameModifierOperator.eNone;
	private float m_fExtendGameModifierAmount = 0.0f;
	private int? m_nExtendGameCostOverride = null;

	public bool m_ScalePieces;

	//---------------------------------------------------------------------------
	#region Cascade Sequence Values
	//---------------------------------------------------------------------------
	//--------
	// From MatchThree
	//--------
	public PuzzleScoreHandler m_ScoreHandler;
	public PuzzleLevelGameRes puzzleLevelGameRes { get; private set; }
	public PuzzleLevelGameRes.SplashBonusConfig splashBonusConfig { get; private set; }
	public PuzzleLevelGameRes.PowerupConfig powerupConfig { get; private set; }
	/// <summary>
	/// Chosen in MatchThree_Init from the level override or the game default.
	/// </summary>
	public PuzzleLevelGameRes.CascadeLimit cascadeLimit { get; private set; }
	#endregion

	//---------------------------------------------------------------------------
	#region SimData
	//---------------------------------------------------------------------------
	private bool bSim = false;
	private bool bSimStarted = false;

	/// <summary>
	/// Non-null only on BoardReveal levels; MatchThree_SetupBoard checks it for null before
	/// building.
	/// </summary>
	public BoardRevealManager m_pBoardRevealManager { get; private set; }
	public BossManager m_pBossManager { get; private set; }

	private ZEventBank m_EventBank;
	#endregion

	//---------------------------------------------------------------------------
	//---------------------------------------------------------------------------
	#region Powerup
	//---------------------------------------------------------------------------
	private bool m_bDoNotProcess = false;
	#endregion

	//---------------------------------------------------------------------------
	#region Replenish Powerup Vars
	//---------------------------------------------------------------------------
	private bool m_WaitingOnExtengGamePurchase = false;
	private PowerupInventoryEvent.Inventory m_SelectedPowerup;
	private PowerupPresentation m_pSelectPresentation;
	private bool m_PowerupInProgress = false;
	private bool m_RetractPowerupInProgress = false;
	private bool m_FullPowerupSequenceInProgress = false;
	#endregion

	//---------------------------------------------------------------------------

	public string[] MORE_MOVES_FIRST_TIME_PRODUCTS = new string[] { "moremovesfirsttimea", "moremovesfirsttimeb", "moremovesfirsttimec", "moremovesfirsttimed" };
	public const string MORE_MOVES_PRODUCT = "moremoves";
	private string m_ActiveOutOfMovesProductID;

	//---------------------------------------------------------------------------
	private bool m_bResume = false;
	private bool m_bPaused = false;
	private GameObject m_PauseMenuDialog;
	public const int MAX_PATHING_NODES = 96;

	//---------------------------------------------------------------------------
	#region Piece Selector
	//---------------------------------------------------------------------------
	private bool m_bMultiSwap = false; // tells active board pieces to swap

	private IEnumerator MatchThree_crPieceSelector()
	{
		while (true)
		{
			// Yields first, so each pass of the loop runs on a later frame and takes at most one
			// queued input.
			yield return null;

			// While the round is suspended, input is held or a quit-fail is pending, hints are
			// turned off but the queue is left alone, so touches wait until play resumes.
			if (roundSuspended || m_HoldInput.isHeld || progressEvent.quitFail)
			{
				hintManager.HintEnable(false);
				hintManager.EnableHintStart(true);
				hintManager.EnableOrderReminderStart(true);
				continue;
			}

			// A shuffle holds input through its own Guid and releases that same hold when the
			// shuffle coroutine completes.
			if (MatchThree_NeedsShuffle())
			{
				Guid shuffleHold = HoldInput();
				yield return StartCoroutine(MatchThree_crShuffle(PuzzleLevel.MatchBuilder.eTypes.shuffle));
				EnableInput(shuffleHold);
			}

			if (!activeFTUE)
			{
				hintManager.TryShowHints();
			}

			// With nothing queued, hints may still be shown above.
			if (m_InputQueue.Count == 0)
			{
				continue;
			}

			// Entries come off in arrival order; the check below separates a hold marker from a
			// real touch position.
			Vector2 vPos = m_InputQueue.Dequeue();

			// A hold on the current selection
			if (vPos.x == float.MinValue)
			{
				// A hold counts only with exactly one piece selected; for any other count, the
				// queue is still cleared.
				if (selectedList.Count == 1)
				{
					m_holdSelectEffectInstance.Destroy();
					puzzleLevelGameRes.m_SwapSettings.m_TouchHoldEffect.PlayPieceEffect(selectedList.first, null, null, m_holdSelectEffectInstance);

					// Turning the hint off and on again restarts it on the held piece; the subtle
					// hint below works the same way.
					if (!object.ReferenceEquals(hintManager.mainHintGroup, null) && hintManager.mainHintGroup.Contains(selectedList.first))
					{
						selectedList.first.MainHint(false, default(CRPair));
						selectedList.first.MainHint(true, default(CRPair));
					}

					if (!object.ReferenceEquals(hintManager.subtleHintGroup, null) && hintManager.subtleHintGroup.Contains(selectedList.first))
					{
						selectedList.first.SubtleHint(false);
						selectedList.first.SubtleHint(true);
					}

					PuzzlePiece ppPiece = selectedList.first;
					PuzzlePieceMod ppm = ppPiece.specialPieceLogicMod;
					if (ppm != null)
					{
						PuzzlePieceMod.eTypes eType = ppm.m_Type;
						PuzzleLevelGameRes.SpecialPieceSettings pieceSettings = puzzleLevelGameRes.m_SpecialPieceInfo.GetSettings(eType);
						// A special piece whose settings allow tap-to-activate finishes the move
						// with only that piece selected.
						if (pieceSettings != null && pieceSettings.m_TapToActivate)
						{
							yield return StartCoroutine(MatchThree_crFinishMove());
						}
					}
				}

				m_InputQueue.Clear();
				continue;
			}

			// The screen point goes through the camera into world space, then into this puzzle's
			// local space, before being turned into a column-row pair.
			Vector2 vLocalPos = transform.InverseTransformPoint(m_cam.ScreenToWorldPoint(vPos));
			CRPair cr = LocalPosToCR(vLocalPos);
			bsLastTouched = GetBoardSpot(cr);
			// A touch outside the board clears the whole selection and drops any queued input.
			if (bsLastTouched == null)
			{
				m_holdSelectEffectInstance.Destroy();
				selectedList.Clear();
				InvalidMove();
				m_InputQueue.Clear();
				continue;
			}

			PuzzlePiece p = bsLastTouched.puzzlePiece;
			STouchInfo pTouchInfo;
			MatchThree_CalcTouchInfo(p, selectedList.first, out pTouchInfo);
			if (!pTouchInfo.m_bValidPiece)
			{
				m_holdSelectEffectInstance.Destroy();
				selectedList.Clear();
				// A tap on the pause button still clears the selection but is not reported as an
				// invalid move.
				if (!UIPauseButton.TestHit(vPos))
				{
					InvalidMove();
				}
				m_InputQueue.Clear();
				continue;
			}

			// A touch that MatchThree_CalcTouchInfo marks as a first touch starts a new selection,
			// throwing away any earlier one.
			if (pTouchInfo.m_bFirst && selectedList.Count > 0)
			{
				selectedList.Clear();
				m_holdSelectEffectInstance.Destroy();
			}

			m_pLastTouchInfo = pTouchInfo;

			// Three cases follow: nothing selected, so the piece becomes the first selection; the
			// same piece tapped again, so the move finishes with one piece; or a different piece,
			// so it is added as the second piece and the move finishes.
			bool bFirstPiece = selectedList.first == null;
			bool bUpdateFirstPiece = !bFirstPiece && selectedList.first == p;

			if (bFirstPiece)
			{
				selectedList.startTouchPos = vLocalPos;
				selectedList.Add(p);
				ZEventSystem.Raise(new PieceSelectionEvent(PieceSelectionEvent.EType.selected));
				puzzleLevelGameRes.m_SwapSettings.m_TouchEffect.PlayPieceEffect(p, null, null, null);
			}
			else if (bUpdateFirstPiece)
			{
				// The queue is cleared after the move, so touches queued while it was being
				// resolved are dropped.
				yield return StartCoroutine(MatchThree_crFinishMove());
				m_InputQueue.Clear();
			}
			else
			{
				selectedList.Add(p);
				selectedList.isValidMove = pTouchInfo.m_bValidMove;
				// isValidMove is set before MatchThree_crFinishMove runs, so that move sees
				// whether this pair counts as a valid swap.
				yield return StartCoroutine(MatchThree_crFinishMove());
				m_InputQueue.Clear();
			}
		}
	}
	#endregion

	//---------------------------------------------------------------------------
	#region Blocker Fill Tech
	//---------------------------------------------------------------------------
	// Fill Pause Counter
	// This presents a way for effects or frame-drawing to stop other things like fill.
	//
	// But if you need to pause the fill, you should use a holder's SetPause instead.
	//---------------------------------------------------------------------------
	private HoldSystem m_hsFillPauseAll = new HoldSystem();

	// tell fill pieces to fill from left or right side, which ever is considered the fill end for a board spot.
	private bool m_bSideFillDir;
	#endregion

	#region Gameplay Variables
	//--------
	// Actives stuff
	//--------
	private List<BoardSpot> m_actives = new List<BoardSpot>(128);
	/// <summary>
	/// Kept beside m_actives with the same starting capacity of 128.
	/// </summary>
	private List<BoardSpot> m_activesRev = new List<BoardSpot>(128);

	private Stack<BoardSpot> m_fillStack = new Stack<BoardSpot>(128);

	// Fill New Pieces, causing backpressure
	private bool m_bFillNewPiecesRequest = false;
	#endregion

	//---------------------------------------------------------------------------
	#region Processing Locals
	private float m_fInputStartTime = 0;
	private bool m_bFinishingMove;
	private int m_nFailedInputCount;
	private bool m_ShownFailedInputFTUE = false;

	/// <summary>
	/// Queues piece mods for processing after a move; m_dLastPostMoveQueueUse stores a time as a
	/// double.
	/// </summary>
	private Queue<PuzzlePieceMod> m_PostMoveQueue = new Queue<PuzzlePieceMod>();
	private double m_dLastPostMoveQueueUse = 0;
	private int m_nCurrTypeLineClearType = 0;
	#endregion

	//=========================================================================
	#region Dim Screen
	//=========================================================================
	private int m_DimmedCount = 0;
	#endregion

	//---------------------------------------------------------------------------
	#region FTUE Vars
	//---------------------------------------------------------------------------
	private GameObject m_UIFTUE;
	private GameObject m_UIFTUESkip;
	private GameObject m_ftueSkipButton;
	#endregion

	//---------------------------------------------------------------------------
	private static float ms_fOutOfMovesChoiceWaitTime = 0;

	private MatchThree.CBoardAnalyzer.CSimpleBoard m_pSimpleBoardFTUE;

	private int m_nBoardSpotHits = 0;
	private int m_nPuzzlePieceHits = 0;
	private int m_nSpecialPieceActive = 0;

	/// <summary>
	/// Indexed by gesture value: entries 2 to 5 give top, bottom, left and right, while entries 0,
	/// 1 and 6 give notAdjacent, so those gestures have no swipe direction.
	/// </summary>
	private static CRPair.eRelatives[] m_GestureToDir
		= new CRPair.eRelatives[] {
			CRPair.eRelatives.notAdjacent, CRPair.eRelatives.notAdjacent,
			CRPair.eRelatives.top, CRPair.eRelatives.bottom,
			CRPair.eRelatives.left, CRPair.eRelatives.right,
			CRPair.eRelatives.notAdjacent
		};

	#region TrySwipe
	/// <summary>
	/// Starts the swipe coroutine without waiting for it; the caller returns at once.
	/// </summary>
	private void MatchThree_TrySwipeInDirection(CRPair.eRelatives eDir)
	{
		StartCoroutine(crMatchThree_TrySwipeInDirection(eDir));
	}

	private IEnumerator crMatchThree_TrySwipeInDirection(CRPair.eRelatives eDir)
	{
		// A swipe acts only when a first piece is already selected.
		PuzzlePiece ppFirst = selectedList != null ? selectedList.first : null;
		if (ppFirst == null)
		{
			yield break;
		}

		// The target is the selected piece's coordinates plus the unit offset for eDir; a target
		// off the board ends the coroutine with the selection unchanged.
		CRPair crTo = ppFirst.coordinates + CRPair.GetRelative(eDir);
		BoardSpot bsInDirection = GetBoardSpot(crTo);
		if (bsInDirection == null)
		{
			yield break;
		}

		PuzzlePiece ppInDirection = bsInDirection.puzzlePiece;
		STouchInfo pTouchInfoInDirection;
		MatchThree_CalcTouchInfo(ppInDirection, selectedList.first, out pTouchInfoInDirection);
		// An invalid target also leaves the existing selection untouched, unlike an invalid tap,
		// which clears it.
		if (!pTouchInfoInDirection.m_bValidPiece)
		{
			yield break;
		}

		// Mirrors the second-piece branch of MatchThree_crPieceSelector: record the touch, add the
		// piece, store move validity, then finish the move.
		m_pLastTouchInfo = pTouchInfoInDirection;
		selectedList.Add(ppInDirection);
		selectedList.isValidMove = pTouchInfoInDirection.m_bValidMove;
		yield return StartCoroutine(MatchThree_crFinishMove());
		m_InputQueue.Clear();
	}
	#endregion

	#region Puzzle Pathing
	/// <summary>
	/// Nodes are taken from m_nodePool and recorded in m_usedNodes, so they can be pushed back for
	/// reuse.
	/// </summary>
	private Stack<Node> m_nodePool = new Stack<Node>();
	private Stack<Node> m_usedNodes = new Stack<Node>();
	/// <summary>
	/// The SortedList orders nodes by their own comparison, and Add throws on a key that compares
	/// equal to one already present.
	/// </summary>
	private SortedList<Node, Node> m_openList = new SortedList<Node, Node>();
	/// <summary>
	/// Maps each board spot to the pathing node created for it.
	/// </summary>
	private Dictionary<BoardSpot, Node> m_boardSpotToNode = new Dictionary<BoardSpot, Node>();
	#endregion
}
