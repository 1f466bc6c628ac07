using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What stands on one cell of the board: its piece and the board mods around it (blockers, cases,
/// jelly, frosting...), how hits go through them, and its part in a fill.
/// </summary>
public class BoardSpot
{
	public BoardSpot(CRPair cr, BoardModsAndPiece bmpStart)
	{
		coordinates = cr;
		bmp = bmpStart;
		piecesOnBoardspot = new List<PuzzlePiece>(2);
		newPieces = new Queue<FillTrace>();
		pathDistanceToOtherSpots = new Dictionary<BoardSpot, int>();

		PuzzlePieceSet.BoardMods mods = bmp.boardMods ?? new PuzzlePieceSet.BoardMods();
		offBoard = mods.m_OffBoard || mods.m_PassThru;
		steelBlocked = mods.m_Steel;
		m_nBlocker = mods.m_Blocker;
		m_nJelly = mods.m_Jelly;
		frosted = mods.m_Frosting;
		m_nCase = mods.m_Case;
		multiplyPieceCount = mods.m_Multiply;
		hasBasket = mods.m_Basket;
		isHidden = mods.m_Hidden;
		isBurning = mods.m_Fire;
		bmp.blocked = blocked;

		m_Cell = new BoardCell(cr, offBoard, mods.m_PassThru);

		Puzzle puzzle = Puzzle.get;
		Transform tParent = (puzzle.m_BoardSpotContainer != null) ? puzzle.m_BoardSpotContainer : puzzle.transform;
		GameObject go = new GameObject("BoardSpot " + cr);
		go.transform.parent = tParent;
		transform = go.transform;
		SetCoordinates(cr);
		fillTrace = new FillTrace(this, false);
	}

	BoardCell m_Cell;
	int m_nBlocker;
	int m_nJelly;
	int m_nCase;
	IceBlock m_IceBlock;
	List<PuzzlePieceMod> m_SavedMods = new List<PuzzlePieceMod>();
	List<PuzzlePieceMod.DestList> m_HitLists = new List<PuzzlePieceMod.DestList>();
	int m_nHitListsRound = -1;
	PuzzlePiece m_ppLastSpawned;
	Vector3 m_vSpawnPos;
	GameObject m_goBlocker, m_goJelly, m_goFrosting, m_goCase, m_goMultiply, m_goHidden, m_goFire, m_goPath, m_goDarken, m_goGlow;

	public BoardModsAndPiece bmp { get; private set; }
	public CRPair coordinates { get; private set; }
	public Transform transform { get; private set; }
	public PuzzlePiece puzzlePiece { get; set; }
	public List<PuzzlePiece> piecesOnBoardspot { get; private set; }
	public Queue<FillTrace> newPieces { get; private set; }
	public FillTrace fillTrace { get; private set; }
	public Dictionary<BoardSpot, int> pathDistanceToOtherSpots { get; private set; }

	/// <summary>The cell made with this spot (at its first coordinates).</summary>
	public BoardCell boardCell
	{
		get
		{
			Puzzle puzzle = Puzzle.get;
			int n = puzzle.CRPairToIndex(coordinates);
			return (puzzle.boardCells != null && n >= 0 && n < puzzle.boardCells.Count) ? puzzle.boardCells[n] : m_Cell;
		}
	}
	public int indexOnBoard { get { return Puzzle.get.CRPairToIndex(coordinates); } }
	public Vector3 localPosition { get { return Puzzle.get.CalcPos(coordinates); } }

	public bool offBoard { get; private set; }
	public bool steelBlocked { get; private set; }
	public bool hasBlocker { get { return m_nBlocker > 0; } }
	/// <summary>No piece can be here: steel or a blocker stands on the spot.</summary>
	public bool blocked { get { return steelBlocked || m_nBlocker > 0; } }
	public bool encased { get { return m_nCase > 0; } }
	public bool hasJelly { get { return m_nJelly > 0; } }
	public bool frosted { get; private set; }
	public bool hasBasket { get; private set; }
	public bool isHidden { get; private set; }
	public bool isBurning { get; private set; }
	public bool hasPendingJello { get; set; }
	public bool hasPath { get; private set; }
	public bool isConveyorBelt { get; set; }
	public int multiplyPieceCount { get; private set; }
	public bool multiplyPiece { get { return multiplyPieceCount > 0; } }
	public int hitDestructionRound { get; set; }
	public bool isInIceBlock { get { return m_IceBlock != null; } }
	public bool isCustomFilled { get { BoardCell bc = boardCell; return bc != null && (bc.customFilled > 0 || bc.pie); } }
	public bool isOnCake { get { return GetCake() != null; } }
	public bool IsHit { get { return puzzlePiece != null && puzzlePiece.IsHit; } }
	/// <summary>Outside the part of the board the view shows.</summary>
	public bool isScrollClipped
	{
		get
		{
			Puzzle puzzle = Puzzle.get;
			return puzzle != null && puzzle.puzzleView != null && puzzle.puzzleView.crbActive != null && !puzzle.puzzleView.crbActive.Contains(coordinates);
		}
	}
	/// <summary>Pieces can move into and out of the spot.</summary>
	public bool moveable { get { return !offBoard && !blocked && !encased && !isCustomFilled && !isInIceBlock; } }
	public bool swappable { get { return moveable && !isScrollClipped; } }
	public Color fxColor { get { return puzzlePiece != null ? puzzlePiece.m_FXColor : Color.white; } }

	//---------------------------------------------------------------------------
	#region Placement

	public void SetCoordinates(CRPair cr)
	{
		coordinates = cr;
		if (transform != null)
			transform.localPosition = Puzzle.get.CalcPos(cr);
	}

	public void AddPieceOnBoardspot(PuzzlePiece pp)
	{
		if (!piecesOnBoardspot.Contains(pp))
			piecesOnBoardspot.Insert(0, pp);
	}

	public void RemovePieceOnBoardspot(PuzzlePiece pp)
	{
		piecesOnBoardspot.Remove(pp);
	}

	/// <summary>Everything a conveyor belt carries with the spot.</summary>
	public List<Transform> GetAllTransforms()
	{
		List<Transform> l = new List<Transform>();
		l.Add(transform);
		foreach (PuzzlePiece pp in piecesOnBoardspot)
			if (pp != null)
				l.Add(pp.transform);
		return l;
	}

	public void IceBlockSet(IceBlock ice)
	{
		m_IceBlock = ice;
	}

	public Cake GetCake()
	{
		Puzzle puzzle = Puzzle.get;
		if (puzzle == null || puzzle.cakes == null)
			return null;
		foreach (Cake cake in puzzle.cakes)
			if (cake != null && cake.IsOnCake(coordinates))
				return cake;
		return null;
	}

	#endregion

	//---------------------------------------------------------------------------
	#region Mods

	/// <summary>Builds what the spot starts with, once every piece and neighbour exists.</summary>
	public void InitMods()
	{
		RefreshVisuals();
	}

	void RefreshVisuals()
	{
		PuzzleLevelGameRes res = Puzzle.get.puzzleLevelGameRes;
		SetVisual(ref m_goBlocker, res.m_Blockers, steelBlocked ? 0 : m_nBlocker);
		SetVisual(ref m_goJelly, res.m_pJellyList, m_nJelly);
		SetVisual(ref m_goFrosting, res.m_pFrostingList, frosted ? 1 : 0);
		SetVisual(ref m_goCase, res.m_Case, m_nCase);
		SetVisual(ref m_goMultiply, res.m_MultiplyPiece, multiplyPieceCount);
		SetVisual(ref m_goHidden, res.m_pNonObjectiveJellyHidingList, isHidden ? 1 : 0);
		SetVisual(ref m_goFire, res.m_Special, isBurning ? 1 + (int)PuzzleLevelGameRes.Specials.fire : 0);
		SetVisual(ref m_goPath, res.m_NonObjectiveJelly, hasPath ? 1 : 0);
	}

	/// <summary>Shows entry nLevel-1 of the list (the last when shorter), or nothing for 0.</summary>
	void SetVisual(ref GameObject go, GameObject[] list, int nLevel)
	{
		if (go != null)
		{
			ZDestroy.Destroy(go);
			go = null;
		}
		if (nLevel <= 0 || list == null || list.Length == 0 || offBoard)
			return;
		GameObject prefab = list[Mathf.Min(nLevel, list.Length) - 1];
		if (prefab != null)
			go = Prefabber.Build(prefab, transform, true, false);
	}

	/// <summary>Keeps the mods that stick to the spot (not the piece's own logic) for the next piece.</summary>
	public void SavePieceMods()
	{
		PuzzlePiece pp = puzzlePiece;
		if (pp == null)
			return;
		foreach (PuzzlePieceMod ppm in pp.mods.ToArray())
		{
			if (ppm == null || ppm == pp.specialPieceLogicMod || ppm.gameObject == pp.gameObject)
				continue;
			pp.UnregisterMod(ppm);
			ppm.transform.parent = transform;
			ppm.SetPuzzlePiece(null);
			ppm.SetBoardSpot(this);
			m_SavedMods.Add(ppm);
		}
	}

	/// <summary>Gives the kept mods to the spot's (new) piece.</summary>
	public void ApplyStickies()
	{
		PuzzlePiece pp = puzzlePiece;
		if (pp == null)
			return;
		foreach (PuzzlePieceMod ppm in m_SavedMods)
		{
			if (ppm == null)
				continue;
			ppm.transform.parent = pp.transform;
			ppm.transform.localPosition = Vector3.zero;
			pp.AdoptMod(ppm);
		}
		m_SavedMods.Clear();
	}

	/// <summary>Builds a mod that sits on the spot itself (a powerup dropped onto it).</summary>
	public PuzzlePieceMod BuildSticky(GameObject goModPrefab)
	{
		if (goModPrefab == null)
			return null;
		GameObject go = Prefabber.Build(goModPrefab, transform, true, false);
		PuzzlePieceMod ppm = go.GetComponent<PuzzlePieceMod>();
		if (ppm != null)
		{
			ppm.SetBoardSpot(this);
			if (puzzlePiece != null)
				ppm.destroyedByPieceType = puzzlePiece.m_MatchingPieceType;
		}
		return ppm;
	}

	public void AddCase(int nLayers)
	{
		if (offBoard || blocked)
			return;
		m_nCase += nLayers;
		RefreshVisuals();
		Puzzle.get.RebuildPotentialMoves();
	}

	/// <summary>Jam spreads a layer of jelly under the piece.</summary>
	public void AddJam()
	{
		if (offBoard || steelBlocked)
			return;
		m_nJelly++;
		PuzzleLevelGameRes res = Puzzle.get.puzzleLevelGameRes;
		if (res.m_Jam != null && res.m_Jam.Length > 0)
			SetVisual(ref m_goJelly, res.m_Jam, m_nJelly);
		else
			RefreshVisuals();
	}

	public void TryApplyPendingJelloMod()
	{
		if (!hasPendingJello || puzzlePiece == null || puzzlePiece.IsMoving)
			return;
		hasPendingJello = false;
		m_nJelly++;
		RefreshVisuals();
	}

	/// <summary>Fire spreads here, unless the spot is frosted or holds nothing to burn.</summary>
	public void Burn()
	{
		if (isBurning || offBoard || blocked || frosted || puzzlePiece == null || Random.value < 0.5f)
			return;
		isBurning = true;
		PuzzlePiece pp = puzzlePiece;
		pp.m_DieMode = PuzzlePiece.eDieModes.burned;
		pp.Die();
		RefreshVisuals();
	}

	/// <summary>Frosts the spot; true when it was not frosted before.</summary>
	public bool SpreadFrosting(int nCount)
	{
		if (nCount <= 0 || frosted || offBoard || steelBlocked)
			return false;
		frosted = true;
		isBurning = false;
		RefreshVisuals();
		Puzzle.get.puzzleLevelData.collectibleManager.Collect(PuzzleLevel.CollectibleRequirement.CTypes.Frosting);
		return true;
	}

	public void ForceAddPath()
	{
		if (hasPath)
			return;
		hasPath = true;
		RefreshVisuals();
	}

	public void ClearPath(bool bAnimate = false)
	{
		if (!hasPath)
			return;
		hasPath = false;
		pathDistanceToOtherSpots.Clear();
		RefreshVisuals();
	}

	/// <summary>A path follower walks through: blockers, cases and ice on the spot go.</summary>
	public void ClearBlockers()
	{
		if (steelBlocked)
			return;
		m_nBlocker = 0;
		m_nCase = 0;
		bmp.blocked = false;
		if (m_IceBlock != null)
			m_IceBlock.Hit(this, int.MaxValue);
		RefreshVisuals();
		Puzzle.get.MatchThree_RequestFill();
	}

	#endregion

	//---------------------------------------------------------------------------
	#region Hits

	/// <summary>This destruction list hit the spot already in this round.</summary>
	public bool HitCheck(PuzzlePieceMod.DestList destList)
	{
		int nRound = Puzzle.get.destructionRound;
		if (nRound != m_nHitListsRound)
		{
			m_HitLists.Clear();
			m_nHitListsRound = nRound;
		}
		if (destList == null)
			return false;
		if (m_HitLists.Contains(destList))
			return true;
		m_HitLists.Add(destList);
		return false;
	}

	/// <summary>The piece itself can take the hit.</summary>
	public bool CanHitPiece()
	{
		return puzzlePiece != null && !blocked && !encased && !isInIceBlock && !offBoard;
	}

	/// <summary>
	/// Blockers, cases and ice over the piece take the hit first; true when the hit gets through
	/// to the piece.
	/// </summary>
	public bool TryHitOverPiece(Puzzle.HitInfo hitInfo, int nNumHits)
	{
		if (offBoard || steelBlocked)
			return false;
		if (m_nBlocker > 0)
		{
			m_nBlocker = Mathf.Max(0, m_nBlocker - nNumHits);
			ZEventSystem.Raise(new BoardSpotEvent(this, m_goBlocker, m_nBlocker > 0 ? BoardSpotEvent.eAction.hit : BoardSpotEvent.eAction.remove));
			if (m_nBlocker == 0)
			{
				bmp.blocked = false;
				Puzzle.get.MatchThree_RequestFill();
			}
			RefreshVisuals();
			return false;
		}
		if (m_nCase > 0)
		{
			m_nCase = Mathf.Max(0, m_nCase - nNumHits);
			ZEventSystem.Raise(new BoardSpotEvent(this, m_goCase, BoardSpotEvent.eAction.CaseHit));
			if (m_nCase == 0 && puzzlePiece != null)
				puzzlePiece.BreakFromCase = false;
			RefreshVisuals();
			return false;
		}
		if (m_IceBlock != null)
		{
			m_IceBlock.Hit(this, nNumHits);
			return false;
		}
		return true;
	}

	/// <summary>Jelly under the piece takes the hit; true when nothing under it did (frost may follow).</summary>
	public bool TryHitUnderPiece(Puzzle.HitInfo hitInfo, int nNumHits)
	{
		if (offBoard)
			return false;
		if (isBurning)
		{
			isBurning = false;
			RefreshVisuals();
		}
		if (m_nJelly > 0)
		{
			m_nJelly = Mathf.Max(0, m_nJelly - nNumHits);
			if (m_nJelly == 0)
				Puzzle.get.puzzleLevelData.collectibleManager.Collect(PuzzleLevel.CollectibleRequirement.CTypes.Jelly);
			RefreshVisuals();
			return false;
		}
		return true;
	}

	/// <summary>Under everything: a cake cell gets decorated and, on path levels, path is laid.</summary>
	public bool TryHitUnderUnderPiece(Puzzle.HitInfo hitInfo, int nNumHits)
	{
		Cake cake = GetCake();
		if (cake != null)
		{
			cake.Decorate(coordinates);
			return false;
		}
		if (Puzzle.get.puzzleLevelData.collectibleType == PuzzleLevel.CollectibleRequirement.CTypes.BuildPath && !offBoard)
			ForceAddPath();
		return true;
	}

	public void TryFrostUnderPiece(Puzzle.HitInfo hitInfo, int nNumHits)
	{
		if (!hitInfo.m_bSpreadFrosting)
			return;
		if (SpreadFrosting(1))
			Puzzle.get.m_ScoreHandler.addScore(ScoreRes.Get.m_FrostedSquare, hitInfo.m_ScoreSetID);
	}

	/// <summary>Covers the spot: something hidden under it waits to be revealed.</summary>
	public void Hide()
	{
		isHidden = true;
		RefreshVisuals();
	}

	/// <summary>A hidden spot that was hit is uncovered.</summary>
	public void TryReveal()
	{
		if (!isHidden)
			return;
		isHidden = false;
		RefreshVisuals();
		if (Puzzle.get.m_pBoardRevealManager != null)
			Puzzle.get.m_pBoardRevealManager.OnSpotRevealed(this);
	}

	/// <summary>A piece next to the spot was cleared: blockers and ice here crack.</summary>
	public void SideHit(PuzzlePiece ppFrom, int nNumHits)
	{
		if (offBoard || steelBlocked)
			return;
		if (m_nBlocker > 0 || m_IceBlock != null)
			TryHitOverPiece(new Puzzle.HitInfo(0, null, 0f, false, true), nNumHits);
	}

	#endregion

	//---------------------------------------------------------------------------
	#region Neighbours

	bool AnyAdjacent(System.Func<BoardSpot, bool> test)
	{
		foreach (BoardSpot bs in Puzzle.get.BoardSpotsSides(coordinates))
			if (bs != null && test(bs))
				return true;
		return false;
	}

	public bool IsAdjacentToNonSteelBlocker() { return AnyAdjacent(bs => bs.hasBlocker && !bs.steelBlocked); }
	public bool IsAdjacentToDestroyOnAdjacent() { return AnyAdjacent(bs => bs.puzzlePiece != null && bs.puzzlePiece.DestroyOnAdjacentHits); }
	public bool IsAdjacentToPath() { return AnyAdjacent(bs => bs.hasPath); }

	public bool IsAdjacentToCupcake()
	{
		CommonLevelSetRes res = Game.Get.levelSetPrefabs;
		return AnyAdjacent(bs =>
		{
			CommonLevelSetRes.ePrefabTypes eType;
			return bs.puzzlePiece != null && bs.puzzlePiece.prefab != null &&
				res.TryGetUniquePrefabType(bs.puzzlePiece.prefab, out eType) && eType == CommonLevelSetRes.ePrefabTypes.Cupcake;
		});
	}

	#endregion

	//---------------------------------------------------------------------------
	#region Highlights

	public void Darken(bool bDarken)
	{
		Puzzle puzzle = Puzzle.get;
		if (!bDarken || offBoard)
		{
			if (m_goDarken != null)
				ZDestroy.Destroy(m_goDarken);
			m_goDarken = null;
			if (puzzlePiece != null)
				puzzlePiece.DisableSelection(false);
			return;
		}
		if (m_goDarken == null && puzzle.m_PieceDarken != null)
		{
			m_goDarken = Prefabber.Build(puzzle.m_PieceDarken, puzzle.m_PieceDarkenContainer != null ? puzzle.m_PieceDarkenContainer : transform, true, false);
			m_goDarken.transform.position = transform.position;
		}
	}

	public void ActivateGlow()
	{
		Puzzle puzzle = Puzzle.get;
		if (m_goGlow != null || puzzle.m_BoardSpotHighlight == null || offBoard)
			return;
		m_goGlow = Prefabber.Build(puzzle.m_BoardSpotHighlight, puzzle.m_BoardSpotHighlightContainer != null ? puzzle.m_BoardSpotHighlightContainer : transform, true, false);
		m_goGlow.transform.position = transform.position;
		Animation anim = m_goGlow.GetComponent<Animation>();
		if (anim != null && puzzle.m_BoardSpotHighlightPulse != null)
		{
			anim.AddClip(puzzle.m_BoardSpotHighlightPulse, puzzle.m_BoardSpotHighlightPulse.name);
			anim.Play(puzzle.m_BoardSpotHighlightPulse.name);
		}
	}

	public void DeactivateGlow()
	{
		if (m_goGlow != null)
			ZDestroy.Destroy(m_goGlow);
		m_goGlow = null;
	}

	#endregion

	//---------------------------------------------------------------------------
	#region Fill

	bool CanPieceFall(PuzzlePiece pp)
	{
		return pp != null && !pp.DoesNotFall && !pp.IsHit && !pp.IsUsed && !pp.holdFill && !pp.IsAnimatingTo && !encased && !isInIceBlock &&
			!isConveyorBelt && !Puzzle.get.IsFillHeld(this);
	}

	/// <summary>Starts a fill: the spot's trace holds its piece (or nothing) where it stands.</summary>
	public void FillInit()
	{
		newPieces.Clear();
		// A held spot neither lets its piece fall nor takes one.
		bool bEnabled = !offBoard && !blocked && !isCustomFilled && !isScrollClipped && !Puzzle.get.IsFillHeld(this);
		fillTrace = new FillTrace(this, bEnabled);
		PuzzlePiece pp = puzzlePiece;
		if (pp != null)
		{
			fillTrace.occupied = true;
			fillTrace.puzzlePiece = pp;
			fillTrace.stuck = !CanPieceFall(pp);
			fillTrace.steps.Add(new FillTrace.Step(this));
		}
	}

	/// <summary>An empty fill point lets a new piece in.</summary>
	public bool NewPPIfNeeded()
	{
		if (!fillTrace.enabled || fillTrace.occupied || !boardCell.fillPoint || Puzzle.get.IsFillHeld(this))
			return false;
		FillTrace ft = new FillTrace(this, true);
		ft.occupied = true;
		ft.isNew = true;
		ft.bsEntry = this;
		ft.steps.Add(new FillTrace.Step(this));
		fillTrace = ft;
		newPieces.Enqueue(ft);
		return true;
	}

	bool MoveTraceTo(BoardCell bcTo)
	{
		if (bcTo == null)
			return false;
		BoardSpot bsTo = bcTo.boardSpot;
		if (bsTo == null || !bsTo.fillTrace.enabled || bsTo.fillTrace.occupied)
			return false;
		FillTrace ft = fillTrace;
		ft.steps.Add(new FillTrace.Step(bsTo));
		bsTo.fillTrace = ft;
		fillTrace = new FillTrace(this, true);
		return true;
	}

	bool CanMoveTrace()
	{
		return fillTrace.enabled && fillTrace.occupied && !fillTrace.stuck;
	}

	/// <summary>The piece here falls one cell straight down.</summary>
	public bool TryDown()
	{
		if (!CanMoveTrace())
			return false;
		return MoveTraceTo(boardCell.fillChildren[0]);
	}

	/// <summary>A cell below on the diagonal that nothing above will fill takes the piece here.</summary>
	public bool TryDiagonalFill()
	{
		if (!CanMoveTrace() || Puzzle.get.puzzleLevelData.puzzleLevelGameRes.m_FillSettings.m_FillFromSide)
			return false;
		return TrySideChildren();
	}

	/// <summary>With side fill, a cell to the side that nothing above will fill takes the piece here.</summary>
	public bool TrySides()
	{
		if (!CanMoveTrace() || !Puzzle.get.puzzleLevelData.puzzleLevelGameRes.m_FillSettings.m_FillFromSide)
			return false;
		return TrySideChildren();
	}

	bool TrySideChildren()
	{
		BoardCell bc = boardCell;
		for (int i = 1; i < 3; i++)
		{
			BoardCell child = bc.fillChildren[i];
			if (child != null && !WillFillFromAbove(child) && MoveTraceTo(child))
				return true;
		}
		return false;
	}

	/// <summary>A piece will come straight down into the cell: a movable piece or a fill point is above.</summary>
	static bool WillFillFromAbove(BoardCell cell)
	{
		if (cell.fillPoint)
			return true;
		for (BoardCell c = cell.fillParents[0]; c != null; c = c.fillParents[0])
		{
			BoardSpot bs = c.boardSpot;
			if (bs == null || !bs.fillTrace.enabled)
				return false;
			if (bs.fillTrace.occupied)
				return !bs.fillTrace.stuck;
			if (c.fillPoint)
				return true;
		}
		return false;
	}

	/// <summary>The piece that was falling here is replaced: the trace forgets it.</summary>
	public void StopFill()
	{
		fillTrace.puzzlePiece = null;
	}

	/// <summary>A new piece may enter: the last one that entered here has moved out of the way.</summary>
	public bool CanSpawnPiece()
	{
		if (m_ppLastSpawned == null || !m_ppLastSpawned.IsMoving)
			return true;
		Vector3 vSpacing = Puzzle.get.m_PieceSpacing;
		return Vector3.Distance(m_ppLastSpawned.transform.localPosition, m_vSpawnPos) >= Mathf.Abs(vSpacing.y) * 0.95f;
	}

	public void OnPieceSpawned(PuzzlePiece pp)
	{
		m_ppLastSpawned = pp;
		m_vSpawnPos = pp.transform.localPosition;
	}

	#endregion
}
