using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class Puzzle : MonoBehaviour
{
	//---------------------------------------------------------------------------
	#region Board data
	//---------------------------------------------------------------------------
	public static Puzzle get { get; private set; }

	public List<BoardSpot> board { get; private set; }
	public List<BoardCell> boardCells { get; private set; }
	public int rows { get; private set; }
	public int cols { get; private set; }
	/// <summary>The largest coordinate of the board.</summary>
	public CRPair crMax { get { return new CRPair(cols - 1, rows - 1); } }
	public HashSet<BoardCell> fillPoints { get; private set; }

	/// <summary>Distance between two cells; x is negative because CalcPos counts columns down from vOffset.</summary>
	public Vector3 m_PieceSpacing = new Vector3(-0.9f, 0.9f, 1f);
	/// <summary>The board centre in cells: CalcPos of it is the puzzle's origin.</summary>
	public Vector3 vOffset { get; private set; }
	public Vector3 vPieceSpacingInv { get; private set; }
	/// <summary>Scale the board was fitted to the screen with, and its centre in the world.</summary>
	public float fPuzzleScale { get; private set; }
	public Vector3 vPuzzleWorld { get; private set; }
	public bool canScroll { get { return !roundSuspended && !m_bFinishingMove; } }

	List<PuzzlePiece> m_AllPieces = new List<PuzzlePiece>(128);
	int m_nMovingPieces;
	int m_nMovingBoardSpots;
	Dictionary<BoardSpot, int> m_FillHolds = new Dictionary<BoardSpot, int>();

	public List<PuzzlePiece> allPieces { get { return m_AllPieces; } }
	/// <summary>Pieces on the part of the board the view shows.</summary>
	public IEnumerable<PuzzlePiece> inViewPieces { get { return m_AllPieces.Where(pp => pp != null && !pp.IsScrollClipped).ToList(); } }
	/// <summary>Pieces of a colour, which a match or the doggy bag can use.</summary>
	public IEnumerable<PuzzlePiece> matchingTypes { get { return m_AllPieces.Where(pp => pp != null && pp.IsMatchingType); } }
	/// <summary>Pieces are moving, or new pieces are still waiting to drop in.</summary>
	public bool anyMoving { get { return m_nMovingPieces > 0 || m_bFillNewPiecesRequest; } }
	public bool anyMovingBS { get { return m_nMovingBoardSpots > 0; } }

	public int destructionRound { get; set; }
	/// <summary>Seconds the puzzle has run, on game time.</summary>
	public double puzzleTime { get; private set; }

	public void AddPiece(PuzzlePiece pp)
	{
		if (pp != null && !m_AllPieces.Contains(pp))
			m_AllPieces.Add(pp);
	}

	public void RemovePiece(PuzzlePiece pp)
	{
		m_AllPieces.Remove(pp);
	}

	public void PieceStartedMoving(PuzzlePiece pp)
	{
		m_nMovingPieces++;
	}

	public void PieceStoppedMoving(PuzzlePiece pp)
	{
		m_nMovingPieces = Mathf.Max(0, m_nMovingPieces - 1);
	}

	#endregion

	//---------------------------------------------------------------------------
	#region Geometry
	//---------------------------------------------------------------------------

	/// <summary>
	/// Works out the cell layout (the board centre at the puzzle's origin) and fits the board into
	/// the part of the screen between puzzleAreaBottomByPercentage and puzzleAreaTopByPercentage.
	/// </summary>
	void CalcLayout()
	{
		vOffset = new Vector3((cols - 1) * 0.5f, (rows - 1) * 0.5f, 0f);
		vPieceSpacingInv = new Vector3(1f / m_PieceSpacing.x, 1f / m_PieceSpacing.y, 1f / m_PieceSpacing.z);

		fPuzzleScale = 1f;
		vPuzzleWorld = transform.position;
		if (m_cam == null || !m_cam.orthographic)
			return;
		float fViewHeight = m_cam.orthographicSize * 2f;
		float fViewWidth = fViewHeight * Screen.width / Mathf.Max(1, Screen.height);
		float fBoardWidth = Mathf.Abs(m_PieceSpacing.x) * cols;
		float fBoardHeight = Mathf.Abs(m_PieceSpacing.y) * rows;
		float fAreaHeight = fViewHeight * (puzzleAreaTopByPercentage - puzzleAreaBottomByPercentage);
		float fAreaWidth = fViewWidth * (1f - 2f * puzzleMargin);
		fPuzzleScale = Mathf.Min(1f, fAreaWidth / fBoardWidth, fAreaHeight / fBoardHeight);

		Vector3 vCam = m_cam.transform.position;
		float fCentreY = vCam.y - fViewHeight * 0.5f + fViewHeight * (puzzleAreaBottomByPercentage + puzzleAreaTopByPercentage) * 0.5f;
		vPuzzleWorld = new Vector3(vCam.x, fCentreY, puzzleZ);
		transform.position = vPuzzleWorld;
		transform.localScale = Vector3.one * fPuzzleScale;
	}

	/// <summary>Where a board spot's piece sits, in puzzle space.</summary>
	Vector3 piecePosition(BoardSpot bs)
	{
		Vector3 v = CalcPos(bs.coordinates);
		v.z = GetPieceDepth();
		return v;
	}

	/// <summary>A puzzle-space position in world space, snapped to the puzzle plane.</summary>
	Vector3 bs2wsSnap(Vector3 vLocal)
	{
		Vector3 v = transform.TransformPoint(vLocal);
		v.z = transform.position.z;
		return v;
	}

	#endregion

	//---------------------------------------------------------------------------
	#region Fill holds
	//---------------------------------------------------------------------------

	/// <summary>Holds pieces from falling out of or into bs until ReleaseFill.</summary>
	public void HoldFill(BoardSpot bs)
	{
		if (bs == null)
			return;
		int n;
		m_FillHolds.TryGetValue(bs, out n);
		m_FillHolds[bs] = n + 1;
	}

	public void ReleaseFill(BoardSpot bs)
	{
		int n;
		if (bs == null || !m_FillHolds.TryGetValue(bs, out n))
			return;
		if (n <= 1)
			m_FillHolds.Remove(bs);
		else
			m_FillHolds[bs] = n - 1;
		MatchThree_RequestFill();
	}

	public bool IsFillHeld(BoardSpot bs)
	{
		return bs != null && m_FillHolds.ContainsKey(bs);
	}

	void HoldFillForSpots(List<BoardSpot> bsl)
	{
		foreach (BoardSpot bs in bsl)
			HoldFill(bs);
	}

	void ReleaseFillForSpots(List<BoardSpot> bsl)
	{
		foreach (BoardSpot bs in bsl)
			ReleaseFill(bs);
	}

	#endregion

	//---------------------------------------------------------------------------
	#region Board queries
	//---------------------------------------------------------------------------

	Dictionary<PuzzlePiece.eMatchingPieceType, int> CountPieceTypes(PuzzlePiece.eMatchingPieceType eExclude)
	{
		Dictionary<PuzzlePiece.eMatchingPieceType, int> counts = new Dictionary<PuzzlePiece.eMatchingPieceType, int>();
		foreach (PuzzlePiece pp in inViewPieces)
		{
			if (!pp.IsAvailable || !pp.IsMatchingType || pp.m_MatchingPieceType == eExclude)
				continue;
			int n;
			counts.TryGetValue(pp.m_MatchingPieceType, out n);
			counts[pp.m_MatchingPieceType] = n + 1;
		}
		return counts;
	}

	/// <summary>The colour most pieces on the board have, or none.</summary>
	public PuzzlePiece.eMatchingPieceType GetMostCommonPieceTypeOnBoard(PuzzlePiece.eMatchingPieceType eExclude)
	{
		PuzzlePiece.eMatchingPieceType eBest = PuzzlePiece.eMatchingPieceType.none;
		int nBest = 0;
		foreach (KeyValuePair<PuzzlePiece.eMatchingPieceType, int> kv in CountPieceTypes(eExclude))
		{
			if (kv.Value > nBest)
			{
				nBest = kv.Value;
				eBest = kv.Key;
			}
		}
		return eBest;
	}

	public PuzzlePiece.eMatchingPieceType GetRandomPieceTypeOnBoard(PuzzlePiece.eMatchingPieceType eExclude)
	{
		List<PuzzlePiece.eMatchingPieceType> types = CountPieceTypes(eExclude).Keys.ToList();
		return types.Count > 0 ? types[UnityEngine.Random.Range(0, types.Count)] : PuzzlePiece.eMatchingPieceType.none;
	}

	/// <summary>The colours open customer orders want (splash bonus and AI targets favour them).</summary>
	public List<PuzzlePiece.eMatchingPieceType> customerOrderPrefabMatchingTypes
	{
		get { return (puzzleLevelData != null) ? puzzleLevelData.collectibleManager.wantedPieceTypes : null; }
	}

	/// <summary>The colours the goals want now; they score more.</summary>
	public List<PuzzlePiece.eMatchingPieceType> currentCollectiblePieceMatchTypes
	{
		get { return customerOrderPrefabMatchingTypes; }
	}

	PuzzlePiece GetLastPiecePlayerTouched()
	{
		return (bsLastTouched != null) ? bsLastTouched.puzzlePiece : null;
	}

	public void DarkenAndDisableAllPieces(bool bDarken)
	{
		foreach (BoardSpot bs in board)
		{
			bs.Darken(bDarken);
			if (bs.puzzlePiece != null)
				bs.puzzlePiece.DisableSelection(bDarken);
		}
	}

	/// <summary>Darkens and locks every piece but the ones given.</summary>
	public void DarkenAndDisableAllPiecesExcept(List<PuzzlePiece> except)
	{
		foreach (BoardSpot bs in board)
		{
			bool bKeep = bs.puzzlePiece != null && except.Contains(bs.puzzlePiece);
			bs.Darken(!bKeep);
			if (bs.puzzlePiece != null)
				bs.puzzlePiece.DisableSelection(!bKeep);
		}
	}

	public void AddActiveSpecialPiece()
	{
		m_nSpecialPieceActive++;
	}

	public void RemoveActiveSpecialPiece()
	{
		m_nSpecialPieceActive = Mathf.Max(0, m_nSpecialPieceActive - 1);
	}

	#endregion

	//---------------------------------------------------------------------------
	#region Destruction lists
	//---------------------------------------------------------------------------

	/// <summary>
	/// Hits every spot of a special piece's list, nearest first, then scores the list. A list that
	/// replaces pieces turns them into its special type instead of clearing them.
	/// </summary>
	public IEnumerator ProcessDestructionList(PuzzlePieceMod.DestList destList, bool bUserTriggered, PieceEffect pe = null)
	{
		if (destList == null || destList.processed)
			yield break;
		destList.processed = true;
		m_nBoardSpotHits++;

		HitInfo hitInfo = new HitInfo(1, destList, 0f, false, false, destList.spreadFrosting, bUserTriggered, destList.scoreSetID, true);
		hitInfo.m_bTargetedHit = destList.spl != null && destList.spl.m_Shape == GlobalLogic.eShape.aiTargets;
		hitInfo.m_pieceEffect = pe;
		hitInfo.m_pieceEffectColor = destList.color;
		hitInfo.m_replacePieceType = destList.replacePieceType;
		hitInfo.m_replaceModType = destList.replacePieceModType;
		hitInfo.m_nReplaceModCount = destList.replacePieceModCount;

		PuzzlePiece ppSource = (destList.ppm != null) ? destList.ppm.puzzlePiece : null;
		List<BoardSpot> spots = new List<BoardSpot>(destList.bsList);
		if (ppSource != null)
			spots.Remove(ppSource.boardSpot);
		HoldFillForSpots(spots);
		int nThisFrame = 0;
		foreach (BoardSpot bs in spots)
		{
			StartCoroutine(BoardSpotHit(bs, hitInfo));
			if (++nThisFrame >= 6)
			{
				nThisFrame = 0;
				yield return null;
			}
		}
		if (destList.bsOrigin != null)
			MatchThree_ApplySplashBonusFromPowerup(destList, destList.bsOrigin.coordinates);
		yield return null;
		ReleaseFillForSpots(spots);
		m_ScoreHandler.flushScore(destList.scoreSetID);
		m_bSpotsHit = true;
		m_nBoardSpotHits--;
	}

	#endregion

	//---------------------------------------------------------------------------
	#region Goals on the board
	//---------------------------------------------------------------------------

	/// <summary>Pieces cleared by a swap may break what needs breaking next to the swap (nothing more here: hits do it).</summary>
	void MatchThree_BreakPieces()
	{
		foreach (PuzzlePiece pp in allPieces.ToList())
		{
			PuzzlePieceBreakable ppb = pp.GetComponent<PuzzlePieceBreakable>();
			if (ppb != null && !ppb.broken && pp.boardSpot != null && pp.boardSpot.IsAdjacentToDestroyOnAdjacent())
				ppb.Break();
		}
	}

	/// <summary>Broken pieces wait a little, then leave the board.</summary>
	IEnumerator MatchThree_crRemoveBrokenPieces()
	{
		List<PuzzlePiece> broken = allPieces.Where(pp => pp != null && pp.IsAvailable && pp.GetComponent<PuzzlePieceBreakable>() != null && pp.GetComponent<PuzzlePieceBreakable>().broken).ToList();
		if (broken.Count == 0)
			yield break;
		float fDelay = puzzleLevelData.puzzleLevelGameRes.m_FillSettings.m_BreakableCleanupDelay;
		if (fDelay > 0f)
			yield return new WaitForSeconds(fDelay);
		foreach (PuzzlePiece pp in broken)
		{
			if (pp != null && pp.IsAvailable)
			{
				pp.Die();
				m_bSpotsHit = true;
			}
		}
	}

	/// <summary>Droppers (eggs) that reached the bottom or a basket are collected.</summary>
	void MatchThree_CollectDroppers()
	{
		m_droppersToCollect.Clear();
		foreach (PuzzlePiece pp in allPieces)
		{
			if (pp == null || !pp.IsDropper || !pp.IsAvailable || pp.IsMoving || pp.boardSpot == null)
				continue;
			if (pp.boardSpot.hasBasket || AtLimit(pp.coordinates))
				m_droppersToCollect.Add(pp);
		}
		foreach (PuzzlePiece pp in m_droppersToCollect)
		{
			int nScore = m_ScoreHandler.getID();
			m_ScoreHandler.addScore(ScoreRes.Get.m_EggCollect, nScore, pp.transform.position);
			m_ScoreHandler.flushScore(nScore);
			puzzleLevelData.collectibleManager.Collect(PuzzleLevel.CollectibleRequirement.CTypes.Egg);
			pp.m_DieMode = PuzzlePiece.eDieModes.collected;
			pp.Die();
			m_bSpotsHit = true;
		}
		m_droppersToCollect.Clear();
	}

	bool MatchThree_AreAnyCakesMoving()
	{
		foreach (Cake cake in cakes)
			if (cake != null && cake.IsAnimating())
				return true;
		return false;
	}

	bool MatchThree_AreAnyPiesActive()
	{
		foreach (Pie pie in pies)
			if (pie != null && pie.exploding && !pie.done)
				return true;
		return false;
	}

	/// <summary>Pies hit up to their count go off.</summary>
	void MatchThree_TryDestroyPies()
	{
		foreach (Pie pie in pies)
		{
			if (pie != null && pie.IsReady() && !pie.exploding && (pie.m_AutoTrigger || moveCompleteEvent != null))
				pie.Destroy();
		}
	}

	/// <summary>Pies that went off and stay on the board count again from zero.</summary>
	void MatchThree_TryResetPies()
	{
		foreach (Pie pie in pies)
		{
			if (pie != null && pie.done && !pie.m_OneShot)
				pie.Reset();
		}
	}

	/// <summary>Brings in the next path followers and exits once every follower on the board arrived.</summary>
	IEnumerator MatchThree_crAddNewPathFollowers()
	{
		if (followerManager == null || !followerManager.m_Started || !followerManager.allowPathAdd)
			yield break;
		foreach (PathFollower pf in followers)
		{
			if (pf != null && !pf.arrivedAtExit)
				yield break;
		}
		PuzzleLevel.PathFollowerData data = puzzleLevelData.puzzleLevel.m_PathFollowerData;
		followerManager.AddNextExits(data);
		if (followerManager.AddNextFollowers(data, true) > 0)
		{
			followerExits = followerManager.GetExits();
			m_bSpotsHit = true;
			yield return null;
		}
	}

	/// <summary>Conveyor belts move once the board has settled after a move.</summary>
	IEnumerator crConveyorBelt(PuzzlePreEnableNextMoveCheckEvent ppe)
	{
		if (m_ConveyorBelts == null || m_ConveyorBelts.Count == 0)
			yield break;
		m_nMovingBoardSpots++;
		yield return StartCoroutine(MatchThree_crMoveBoardPieces());
		m_nMovingBoardSpots--;
	}

	#endregion

	//---------------------------------------------------------------------------
	#region Bonus at the end of a round
	//---------------------------------------------------------------------------

	public enum BonusType
	{
		MoveBonus,
		TimeBonus,
	}

	/// <summary>True when the moves or time left can be turned into bonus pieces.</summary>
	bool DispensePlayerBonusX(int nLeft, BonusType eType)
	{
		List<PuzzleLevelGameRes.MovesLeftReward> rewards = puzzleLevelData.puzzleLevelGameRes.m_MovesLeftRewards;
		return nLeft > 0 && rewards != null && rewards.Count > 0;
	}

	/// <summary>Turns what is left of the moves (or time) into bonus pieces on the board.</summary>
	IEnumerator MatchThree_crGeneratePlayerBonus()
	{
		yield return StartCoroutine(GetMovesLeftRewards());
	}

	/// <summary>Spends what is left, one step at a time, and sets off the bonus pieces made from it.</summary>
	IEnumerator DispensePlayerBonusXC(int nLeft, BonusType eType, PieceEffect.Instance instance)
	{
		if (eType == BonusType.MoveBonus)
		{
			while (movesEvent.movesLeft > 0)
			{
				movesEvent.AddMoves(-1);
				yield return new WaitForSeconds(0.05f);
			}
		}
		else if (timerEvent.timeLeft > 0)
		{
			timerEvent.AdjustTimeLimit(-timerEvent.timeLeft);
		}
		IEnumerator blow = crBlowUpPieces();
		while (blow.MoveNext())
			yield return blow.Current;
		if (instance != null)
			instance.Destroy();
	}

	#endregion
}
