using System.Collections.Generic;
using UnityEngine;
using MatchThree;

/// <summary>
/// Shows the player a move after a while without one: the piece to move wiggles towards its
/// swap (the main hint) and the pieces it would match pulse (the subtle hint).
/// </summary>
public class PuzzleHintManager : MonoBehaviour
{
	public HashSet<PuzzlePiece> mainHintGroup { get; private set; }
	public HashSet<PuzzlePiece> subtleHintGroup { get; private set; }

	bool m_bHintsEnabled;
	bool m_bHintOn = true;
	float m_fHintStart;
	float m_fOrderReminderStart;
	CBoardAnalyzer.CPotentialMatch m_pShown;
	GameObject m_goHint;

	Puzzle puzzle { get { return Puzzle.get; } }

	/// <summary>Turns hints on again after ClearAndDisableHints.</summary>
	public void EnableHints()
	{
		m_bHintsEnabled = true;
		EnableHintStart(true);
	}

	/// <summary>Shows or hides the hint now on the board; a hidden hint comes back after the delay.</summary>
	public void HintEnable(bool bEnable)
	{
		m_bHintOn = bEnable;
		if (!bEnable)
			HideHint();
	}

	/// <summary>Starts the wait before a hint shows again.</summary>
	public void EnableHintStart(bool bRestart)
	{
		if (bRestart)
			m_fHintStart = Time.time;
	}

	public void EnableOrderReminderStart(bool bRestart)
	{
		if (bRestart)
			m_fOrderReminderStart = Time.time;
	}

	public void HintReset()
	{
		HideHint();
		EnableHintStart(true);
	}

	public void ClearAndDisableHints()
	{
		HideHint();
		m_bHintsEnabled = false;
	}

	/// <summary>Shows the best move once the board has been idle for the hint delay.</summary>
	public void TryShowHints()
	{
		Puzzle p = puzzle;
		if (!m_bHintsEnabled || p == null || m_pShown != null || p.anyMoving || p.isCascading)
			return;
		if (!m_bHintOn)
		{
			m_bHintOn = true;
			EnableHintStart(true);
			return;
		}
		PuzzleLevelGameRes.HintSettings hs = p.puzzleLevelGameRes.m_HintSettings;
		float fDelay = (p.isFTUE ? hs.m_HintDelayFTUE : hs.m_HintDelay);
		if (Time.time - m_fHintStart < fDelay)
			return;
		CBoardAnalyzer analyzer = p.MatchThree_GetBoardAnalyzer();
		if (analyzer == null || !analyzer.ArePotentialMatchesReady())
			return;
		CBoardAnalyzer.CPotentialMatch best = null;
		foreach (CBoardAnalyzer.CPotentialMatch pm in analyzer.GetPotentialMatches())
		{
			if (best == null || Rank(pm) > Rank(best))
				best = pm;
		}
		if (best != null)
			ShowHint(best);
	}

	static int Rank(CBoardAnalyzer.CPotentialMatch pm)
	{
		if (pm.m_bMerge)
			return 10;
		return (pm.m_pBlock != null) ? pm.m_pBlock.m_pCoords.Count + (pm.m_pBlock.m_eMatchType != EMatchType.Match_3 ? 3 : 0) : 0;
	}

	void ShowHint(CBoardAnalyzer.CPotentialMatch pm)
	{
		Puzzle p = puzzle;
		PuzzlePiece ppMove = p.GetPiece(pm.m_crFrom);
		PuzzlePiece ppOther = p.GetPiece(pm.m_crTo);
		if (ppMove == null || ppOther == null)
			return;
		// The piece that moves into the match is the one whose spot is in the block (kept in board terms before the swap).
		if (pm.m_pBlock != null && pm.m_pBlock.Contains(pm.m_crTo) && !pm.m_pBlock.Contains(pm.m_crFrom))
		{
			PuzzlePiece t = ppMove; ppMove = ppOther; ppOther = t;
		}
		m_pShown = pm;
		mainHintGroup = new HashSet<PuzzlePiece> { ppMove };
		subtleHintGroup = new HashSet<PuzzlePiece>();
		if (pm.m_pBlock != null)
		{
			foreach (BoardSpot bs in pm.m_pBlock.ToList(p))
				if (bs.puzzlePiece != null && bs.puzzlePiece != ppMove)
					subtleHintGroup.Add(bs.puzzlePiece);
		}
		ppMove.MainHint(true, ppOther.coordinates - ppMove.coordinates);
		foreach (PuzzlePiece pp in subtleHintGroup)
			pp.SubtleHint(true);
		GameObject goPrefab = p.puzzleLevelGameRes.m_HintSettings.m_HintPrefab;
		if (goPrefab != null)
			m_goHint = Prefabber.Build(goPrefab, ppMove.transform, true, false);
	}

	void HideHint()
	{
		if (mainHintGroup != null)
			foreach (PuzzlePiece pp in mainHintGroup)
				if (pp != null)
					pp.MainHint(false, CRPair.zero);
		if (subtleHintGroup != null)
			foreach (PuzzlePiece pp in subtleHintGroup)
				if (pp != null)
					pp.SubtleHint(false);
		if (m_goHint != null)
			ZDestroy.Destroy(m_goHint);
		m_goHint = null;
		mainHintGroup = null;
		subtleHintGroup = null;
		m_pShown = null;
	}

	/// <summary>The player's move is the one the hint showed.</summary>
	public bool DoesMoveMatchHint(BoardSpot bsFrom, BoardSpot bsTo)
	{
		if (m_pShown == null || bsFrom == null || bsTo == null)
			return false;
		return (m_pShown.m_crFrom == bsFrom.coordinates && m_pShown.m_crTo == bsTo.coordinates) ||
			(m_pShown.m_crFrom == bsTo.coordinates && m_pShown.m_crTo == bsFrom.coordinates);
	}

	/// <summary>The glow an FTUE puts on the piece it points at.</summary>
	public GameObject BuildFTUEGlow(PuzzlePiece pp)
	{
		GameObject goPrefab = puzzle.puzzleLevelGameRes.m_HintSettings.m_TapHintPrefab;
		if (goPrefab == null || pp == null)
			return null;
		return Prefabber.Build(goPrefab, pp.transform, true, false);
	}
}
