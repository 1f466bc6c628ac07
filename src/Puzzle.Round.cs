using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class Puzzle : MonoBehaviour
{
	//---------------------------------------------------------------------------
	#region Round state
	//---------------------------------------------------------------------------

	/// <summary>The camera the board is drawn and touched through (the main camera when unset).</summary>
	public Camera m_PuzzleCamera;
	public PuzzleEnvironment environment;
	public UIPuzzleQueuePanel m_PuzzleQueuePanel;
	/// <summary>How long a powerup's popup stays up.</summary>
	public float m_PopupTime = 1f;

	[Serializable]
	public class PuzzleEnvironment
	{
		/// <summary>The world-space camera the board is seen from.</summary>
		public Transform m_CameraWS;
	}

	public enum Phase
	{
		Idle,
		Selecting,
		Resolving,
	}

	public LevelInfo levelInfo { get; private set; }
	public PuzzleLevelData puzzleLevelData { get; private set; }
	public PuzzleAssistance puzzleAssistance { get; private set; }
	public PuzzleView puzzleView { get; private set; }
	public SelectionListEvent selectedList { get; private set; }
	public PuzzleMovesEvent movesEvent { get; private set; }
	public PuzzleTimerEvent timerEvent { get; private set; }
	public PuzzleProgressEvent progressEvent { get; private set; }
	/// <summary>The move being finished, from its start until the board settled; null between moves.</summary>
	public PuzzleMoveCompleteEvent moveCompleteEvent { get; set; }
	public GOTracker goTracker { get; private set; }

	/// <summary>Set once the board is built and the round runs.</summary>
	public bool PuzzleInitialized { get; set; }
	public bool roundSuspended { get; set; }
	public bool isPostRound { get; private set; }
	/// <summary>The round is being retried: the pre-game screen shows before it starts again.</summary>
	public bool isRetry { get; set; }
	/// <summary>This level teaches (its FTUE plays).</summary>
	public bool isFTUE { get { return levelInfo != null && levelInfo.isFTUE; } }
	public bool activeFTUE { get; private set; }
	public PuzzleFTUESteps activeFTUEStep { get; private set; }
	/// <summary>Any two side neighbours may be swapped (tutorial boards).</summary>
	public bool freeChaining { get; set; }
	public bool isScrollingLevel { get { return puzzleView != null && puzzleView.isScrollable; } }
	public Phase phase { get; private set; }
	/// <summary>What the puzzle view hangs under (round-over objects are built there).</summary>
	public Transform tPuzzleViewParent { get { return transform.parent != null ? transform.parent : transform; } }

	public BoardSpot bsLastTouched { get; private set; }
	/// <summary>The last touch, 0 to 1 across the screen.</summary>
	public Vector2 lastMousePos { get; private set; }
	public PuzzlePiece currentChosenPiece { get; private set; }

	public bool m_FTUESkipped { get; private set; }
	public bool m_skipEntireFTUE { get; private set; }
	public bool m_bExtendAssistApplied { get; private set; }

	static PuzzleAssistance ms_PuzzleAssistance;
	GameObject m_goHUD;
	float m_fTimerTick;
	GameObjectPools m_PrevObjectPools;

	#endregion

	//---------------------------------------------------------------------------
	#region Life cycle
	//---------------------------------------------------------------------------

	void Awake()
	{
		get = this;
		puzzleView = GetComponent<PuzzleView>();
		m_cam = m_PuzzleCamera != null ? m_PuzzleCamera : Camera.main;
		if (environment == null)
			environment = new PuzzleEnvironment();
		if (environment.m_CameraWS == null && m_cam != null)
			environment.m_CameraWS = m_cam.transform;
		m_InputQueue = new Queue<Vector2>();
		m_HoldInput = new HoldSystem();
		m_holdSelectEffectInstance = new PieceEffect.Instance();
		m_sBackButtonFunction = new List<string>();
		m_PowerupHittableBoardSpots = new List<BoardSpot>();
		goTracker = new GOTracker();
		board = new List<BoardSpot>();
		boardCells = new List<BoardCell>();
		fillPoints = new HashSet<BoardCell>();
		m_ConveyorBelts = new List<Transport>();
		m_Teleports = new List<Transport>();
		climbers = new List<Climber>();
		followers = new List<PathFollower>();
		followerExits = new List<PathExit>();
		cakes = new List<Cake>();
		pies = new List<Pie>();
		fPuzzleScale = 1f;
		vPieceSpacingInv = new Vector3(1f / m_PieceSpacing.x, 1f / m_PieceSpacing.y, 1f / m_PieceSpacing.z);
		HoldInput(m_GameHold);
		// Effects left off by the last puzzle's return to the map play again.
		DestroyEffect.m_DisableEffect = false;
		// The debug menu's switch that forces the starter pack offer (showOutOfMoves turns it off).
		DebugMenu.AddBool("Puzzle/ShowStarterPackOffer", false, null, true);
	}

	void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<InputStartEvent>(OnInputStartEvent),
			ZEventBank.Listener<InputMoveEvent>(OnInputMoveEvent),
			ZEventBank.Listener<InputStopEvent>(OnInputStopEvent),
			ZEventBank.Listener<InputGestureEvent>(OnInputGestureEvent),
			ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent),
			ZEventBank.Listener<AnimationConnectorEvent>(OnAnimationConnectorEvent),
			ZEventBank.Listener<StarterPackBoughtEvent>(OnStarterPackBoughtEvent),
			ZEventBank.Listener<UIOutOfLivesUpsell.UpsellPurchasedEvent>(OnLivesUpsellPurchasedEvent),
			ZEventBank.Listener<UIViralGateUnlockPurchasedEvent>(OnUIViralGateUnlockPurchasedEvent),
			ZEventBank.Listener<RequestRemoveCoinStoreEvent>(OnRequestRemoveCoinStoreEvent),
			ZEventBank.Listener<QuickFailBomb.AboutToDetonateEvent>(OnQuickFailBombAboutToDetonateEvent)
		);
	}

	void OnDisable()
	{
		if (m_EventBank != null)
			m_EventBank.RemoveAll();
	}

	void Start()
	{
		StartCoroutine(crStartPuzzle());
	}

	void OnDestroy()
	{
		MatchThree_Deinit();
		if (puzzleLevelData != null)
			puzzleLevelData.collectibleManager.ClearListeners();
		if (m_goHUD != null)
			ZDestroy.Destroy(m_goHUD);
		// The round-over screen the player left by (next, map) goes with the puzzle, as its HUD does.
		if (m_UIRoundOver != null && UIGlobal.instance != null)
			UIGlobal.instance.closeModalPopup(m_UIRoundOver);
		if (m_gameObjectManager != null && GameObjectPools.get == m_gameObjectManager)
			GameObjectPools.get = m_PrevObjectPools;
		if (get == this)
			get = null;
	}

	void Update()
	{
		puzzleTime += Time.deltaTime;
		if (!PuzzleInitialized)
			return;

		FillNewPieces();

		InputTracker it = InputTracker.Get;
		if (it != null && it.IsTracking)
			lastMousePos = it.ScreenToRatio(it.GetPos());

		// Timed levels count whole seconds while the round runs.
		if (puzzleLevelData.isTimed && !roundSuspended && !timerEvent.pause)
		{
			m_fTimerTick += Time.deltaTime;
			while (m_fTimerTick >= 1f)
			{
				m_fTimerTick -= 1f;
				timerEvent.IncTimePlayed();
			}
			if (timerEvent.timedOut && moveCompleteEvent == null && !m_bFinishingMove && !anyMoving)
				CheckRoundOver();
		}

		if (moveCompleteEvent == null && !m_bFinishingMove)
			CheckQuickFailBombDefusePurchase();
	}

	/// <summary>
	/// Loads the selected level (or the puzzle context's level), builds the board and starts the
	/// round.
	/// </summary>
	IEnumerator crStartPuzzle()
	{
		// One frame lets the objective resources and the view start first.
		yield return null;

		Game game = Game.Get;
		levelInfo = game.selected;
		PuzzleContext pc = game.puzzleContext;
		PuzzleLevelSet levelSet = null;
		string sPath;
		string sLevel;
		if (pc != null && pc.activeCustomLevelInfo != null)
		{
			sPath = pc.activeCustomLevelInfo.levelPath;
			sLevel = (pc.activeCustomLevelInfo.levelIndex + 1).ToString();
			// A custom level's set is the folder it is in.
			levelSet = new PuzzleLevelSet();
			levelSet.m_LevelSetResources = sPath.Contains("/") ? sPath.Substring(0, sPath.LastIndexOf('/')) : string.Empty;
			levelSet.m_Levels = new List<PuzzleLevelSet.Level>();
		}
		else
		{
			levelSet = levelInfo.puzzleLevelSet;
			sPath = levelSet.CalcPuzzlePath(levelInfo.GetCurrentPuzzleName());
			sLevel = (game.selectedLevelIndex + 1).ToString();
		}
		PuzzleLevel level = CustomLevelProgression.LoadPuzzle(sPath);
		if (level == null)
		{
			Debug.LogError("Puzzle: no level at " + sPath);
			yield break;
		}

		if (m_gameObjectManager != null)
		{
			// The level pack's pools serve the puzzle; the game's come back when it ends.
			m_PrevObjectPools = GameObjectPools.get;
			GameObjectPools.get = m_gameObjectManager;
			m_gameObjectManager.Setup(m_ObjectManagerObjects);
		}
		if (ObjectiveResManager.instance != null)
			yield return StartCoroutine(ObjectiveResManager.instance.crLoadRequiredObjectiveRes(level));

		puzzleLevelGameRes = game.puzzleLevelGameRes;
		puzzleLevelGameRes.Build();
		game.levelSetPrefabs.Build();

		puzzleLevelData = new PuzzleLevelData(level, puzzleLevelGameRes, levelSet, sLevel, sPath);
		rows = puzzleLevelData.rows;
		cols = puzzleLevelData.cols;
		CalcDepths();
		CalcLayout();

		// One assistance for the app's life: its debug-menu overrides are registered once, in a
		// static map; each puzzle sets itself on it.
		if (ms_PuzzleAssistance == null)
			ms_PuzzleAssistance = new PuzzleAssistance();
		puzzleAssistance = ms_PuzzleAssistance;
		puzzleAssistance.SetPuzzle(this);

		movesEvent = new PuzzleMovesEvent(level);
		if (!level.isTimed)
			movesEvent.AddMoves(level.m_MoveLimit - movesEvent.movesAllowed, true);
		timerEvent = new PuzzleTimerEvent(level);
		timerEvent.Pause();
		progressEvent = new PuzzleProgressEvent();
		selectedList = new SelectionListEvent();
		phase = Phase.Idle;

		if (!string.IsNullOrEmpty(m_UI.m_GameHUD))
			m_goHUD = UIPrefabber.Build(Resources.Load(m_UI.m_GameHUD) as GameObject);

		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.IntroStart, false));
		MatchThree_Init();
		MatchThree_SetupBoard();
		puzzleLevelData.collectibleManager.Start(this);
		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.IntroBoardSetup, false));

		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.BoardEntryStart, false));
		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.BoardEntryPositionSet, false));
		PuzzleInitialized = true;
		yield return StartCoroutine(crFillBoard());
		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.BoardEntryFinish, false));
		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.IntroComplete, false));

		// A retried puzzle (the puzzle state begun again) shows its pre-game screen first; its
		// "play" clears isRetry.
		isRetry = game.prevState == Game.eStates.puzzle;
		if (isRetry)
		{
			GameObject goRetry = Resources.Load(m_UI.m_RetryPregame) as GameObject;
			if (goRetry != null)
			{
				UIGlobal.instance.pushPopup(UIPrefabber.Build(goRetry), false);
				while (isRetry)
					yield return null;
			}
			else
				isRetry = false;
		}

		yield return StartCoroutine(crApplyPreGamePowerups());

		ZEventSystem.Raise(new PuzzleRoundStartEvent(level));
		TrackPuzzleStart();
		ZEventSystem.Raise(progressEvent);
		ZEventSystem.Raise(movesEvent);

		RebuildPotentialMoves();
		StartCoroutine(MatchThree_crPieceSelector());
		hintManager.EnableHints();
		timerEvent.PauseResume(1);
		EnableInput(m_GameHold);
	}

	#endregion

	//---------------------------------------------------------------------------
	#region FTUE
	//---------------------------------------------------------------------------

	/// <summary>
	/// Plays tutorial steps in order. A hint step darkens all but the pieces of the swap it shows
	/// and waits for that swap; powerup steps teach a powerup.
	/// </summary>
	public IEnumerator crFTUE(List<PuzzleFTUESteps> steps)
	{
		if (steps == null || steps.Count == 0 || activeFTUE || m_skipEntireFTUE)
			yield break;
		activeFTUE = true;
		m_FTUESkipped = false;
		Guid ftueHold = HoldInput();
		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.FTUE_Start, true));

		for (int i = 0; i < steps.Count && !m_skipEntireFTUE && !progressEvent.quitFail; i++)
		{
			PuzzleFTUESteps step = steps[i];
			activeFTUEStep = step;
			switch (step.m_Step)
			{
			case PuzzleFTUESteps.eSteps.hintFTUE:
			case PuzzleFTUESteps.eSteps.swapFTUE:
				yield return StartCoroutine(crFTUESwap(step, ftueHold));
				break;
			case PuzzleFTUESteps.eSteps.dialog:
				yield return StartCoroutine(crFTUEDialog(step, ftueHold));
				break;
			case PuzzleFTUESteps.eSteps.unlockAndSelectPowerup:
				yield return StartCoroutine(crFTUEUnlockAndSelectPowerup(step, ftueHold, null));
				break;
			case PuzzleFTUESteps.eSteps.selectPowerup:
				yield return StartCoroutine(crFTUESelectPowerup(step, ftueHold));
				break;
			case PuzzleFTUESteps.eSteps.usePowerup:
				yield return StartCoroutine(crFTUEUsePowerup(step, ftueHold));
				break;
			}
		}

		DarkenAndDisableAllPieces(false);
		activeFTUEStep = null;
		activeFTUE = false;
		EnableInput(ftueHold);
		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.FTUE_End, true));
	}

	IEnumerator crFTUESwap(PuzzleFTUESteps step, Guid ftueHold)
	{
		MatchThree.Tutorial.CTutorialMove move = MatchThree.Tutorial.CTutorialMove.Parse(step.m_BoardCoords);
		if (move == null)
			move = MatchThree.Tutorial.CTutorialMove.FromHint(MatchThree_GetBoardAnalyzer());
		if (move == null)
			yield break;

		List<PuzzlePiece> allowed = move.Pieces(this);
		DarkenAndDisableAllPiecesExcept(allowed);
		foreach (PuzzlePiece pp in allowed)
			pp.MainHint(true, move.Direction(pp.coordinates));
		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.FTUEDialogOn, true));

		int nMoves = movesEvent.moveCountRaw;
		EnableInput(ftueHold);
		while (movesEvent.moveCountRaw == nMoves && !m_FTUESkipped && !m_skipEntireFTUE && !progressEvent.quitFail)
			yield return null;
		HoldInput(ftueHold);

		foreach (PuzzlePiece pp in allowed)
			if (pp != null)
				pp.MainHint(false, CRPair.zero);
		DarkenAndDisableAllPieces(false);
		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.FTUEDialogOff, true));

		// The move finishes before the next step.
		while (m_bFinishingMove)
			yield return null;
	}

	IEnumerator crFTUEDialog(PuzzleFTUESteps step, Guid ftueHold)
	{
		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.FTUEDialogOn, true));
		GameObject goText = null;
		if (Game.Get.levelSetPrefabs.m_FTUEInstructions != null)
			goText = UIPrefabber.Build(Game.Get.levelSetPrefabs.m_FTUEInstructions, string.IsNullOrEmpty(step.m_Text) ? null : Localization.Get(step.m_Text));
		float fEnd = Time.time + Mathf.Max(0.5f, step.m_Duration);
		while (Time.time < fEnd && !m_FTUESkipped && !m_skipEntireFTUE)
			yield return null;
		if (goText != null)
			ZDestroy.Destroy(goText);
		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.FTUEDialogOff, true));
	}

	/// <summary>During an FTUE only the powerup the current step teaches can be picked.</summary>
	bool ActiveFTUEStepCanPowerupSelect(string sPowerupID)
	{
		if (activeFTUEStep == null)
			return false;
		switch (activeFTUEStep.m_Step)
		{
		case PuzzleFTUESteps.eSteps.unlockAndSelectPowerup:
		case PuzzleFTUESteps.eSteps.selectPowerup:
		case PuzzleFTUESteps.eSteps.usePowerup:
			return activeFTUEStep.m_Powerup == sPowerupID;
		case PuzzleFTUESteps.eSteps.hintFTUE:
			return true;
		}
		return false;
	}

	#endregion

	//---------------------------------------------------------------------------
	#region Powerups
	//---------------------------------------------------------------------------

	/// <summary>A powerup was used on the board: one is spent and the move counts it.</summary>
	void UsePowerup(PowerupInventoryEvent.Inventory inv)
	{
		inv.expendIfPowerup();
		movesEvent.AddPowerupUse(inv);
	}

	/// <summary>
	/// The pregame powerups chosen for this puzzle are used as it starts: each puts its piece mod
	/// (Powerup.m_Prefab) on a random plain piece, shown by its pregame presentation.
	/// </summary>
	IEnumerator crApplyPreGamePowerups()
	{
		foreach (PowerupInventoryEvent.Inventory inv in Game.Get.powerupInventory.invList)
		{
			if (!inv.getPowerup.m_PreGame || !inv.enabled)
				continue;
			inv.toggleEnabled();
			List<PuzzlePiece> candidates = inViewPieces.Where(pp => pp.IsSelectable && !pp.HasSPL && !pp.IsDropper && pp.boardSpot != null).ToList();
			if (!inv.canUse || candidates.Count == 0)
				continue;
			PuzzlePiece ppTarget = candidates[UnityEngine.Random.Range(0, candidates.Count)];
			Transform tParent = Environment.get != null ? Environment.get.m_CenterAnchor : transform;
			PowerupPresentation pres = new PowerupPresentation(inv, true, tParent, true, null, null);
			pres.animCon.SetTarget("PuzzlePiece", gameObject.layer, ppTarget.transform.position);
			pres.Play();
			yield return StartCoroutine(pres.crWaitForPowerupHit());
			if (ppTarget != null)
				ppTarget.AttachSpecialPiece(inv.getPowerup.m_Prefab);
			UsePowerup(inv);
		}
	}

	/// <summary>A basic powerup hits the piece it was dropped on.</summary>
	IEnumerator crIGPBasic(PuzzlePiece pp)
	{
		if (pp == null || pp.boardSpot == null)
			yield break;
		currentChosenPiece = pp;
		phase = Phase.Resolving;
		HitInfo hitInfo = new HitInfo(0, null, 0f, true, false, false, true, m_ScoreHandler.getID(), true);
		hitInfo.m_bTargetedHit = true;
		HitBoardSpot(pp.boardSpot, hitInfo);
		m_bSpotsHit = true;
		m_PowerupInProgress = false;
		yield return StartCoroutine(MatchThree_crFinishMove());
		m_PowerupInProgress = true;
		phase = Phase.Idle;
	}

	/// <summary>A donut is a piece with a special logic (it would go off rather than break).</summary>
	bool pieceIsDonut(PuzzlePiece pp)
	{
		if (pp == null)
			return false;
		currentChosenPiece = pp;
		return pp.HasSPL;
	}

	/// <summary>The split piece flies apart: the piece is set off in place.</summary>
	IEnumerator crSplitPieceIntoExplodableOppositeGravity(PuzzlePiece pp)
	{
		if (pp == null)
			yield break;
		MatchThree_EnqueuePendingPiece(pp, false);
		yield return StartCoroutine(MatchThree_crFillAndWait(PuzzleLevel.MatchBuilder.eTypes.fill));
	}

	/// <summary>Shows (bShow) or hides the darkened board that asks for a powerup target.</summary>
	IEnumerator crPuzzleNormalUsePowerupTutorial(bool bShow)
	{
		DarkenAndDisableAllPieces(bShow);
		m_bTintedForPowerup = bShow;
		yield return null;
	}

	void eraseIGPTutorial()
	{
		if (m_bTintedForPowerup)
			DarkenAndDisableAllPieces(false);
		m_bTintedForPowerup = false;
		foreach (BoardSpot bs in board)
			bs.DeactivateGlow();
	}

	bool m_bTintedForPowerup;

	/// <summary>Toggles the board tint that shows a powerup is working.</summary>
	void tintBoardForPowerup(PowerupInventoryEvent.Inventory inv)
	{
		m_bTintedForPowerup = !m_bTintedForPowerup;
		foreach (BoardSpot bs in board)
			bs.Darken(m_bTintedForPowerup);
	}

	void playPowerupStartedSfx<T>(T sfx)
	{
		zAudioController.Play(sfx.ToString(), 1f, 0f, 0f);
	}

	#endregion
}
