using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The dealing state of one piece set during a round: how many pieces it dealt and, when
/// assistance asks for it, the pattern it deals from.
/// </summary>
public class PieceSetData
{
	public PieceSetData(PuzzlePieceSet pieceSet)
	{
		this.pieceSet = pieceSet;
		matchingTypes = new List<PuzzlePieceSet.WeightedPiece>();
		if (pieceSet != null && pieceSet.m_Pieces != null)
		{
			foreach (PuzzlePieceSet.WeightedPiece wp in pieceSet.m_Pieces)
			{
				if (wp != null && wp.puzzlePiece != null && wp.m_Weight > 0f)
					matchingTypes.Add(wp);
			}
		}
	}

	public PuzzlePieceSet pieceSet { get; private set; }
	public List<PuzzlePieceSet.WeightedPiece> matchingTypes { get; private set; }
	public int pieceCount { get; private set; }
	public bool patternEnabled { get { return pieceSet != null && pieceSet.m_PatternEnabled && matchingTypes.Count > 1; } }

	IEnumerator<PuzzlePieceSet.WeightedPiece> m_Pattern;

	/// <summary>The next piece to deal: from the pattern while one runs, else by weight.</summary>
	public PuzzlePieceSet.WeightedPiece nextWP
	{
		get
		{
			pieceCount++;
			if (m_Pattern != null)
			{
				if (m_Pattern.MoveNext())
					return m_Pattern.Current;
				m_Pattern = null;
			}
			if (matchingTypes.Count == 0)
				return null;
			return AIUtils.GetWeightedRandom(matchingTypes, wp => wp.m_Weight);
		}
	}

	public PuzzlePiece next
	{
		get
		{
			PuzzlePieceSet.WeightedPiece wp = nextWP;
			return (wp != null) ? wp.puzzlePiece : null;
		}
	}

	/// <summary>Picks a pattern for the assistance level fValue (-1 hard to 1 easy) and deals from it.</summary>
	public void SetPattern(float fValue)
	{
		if (!patternEnabled)
			return;
		PuzzleLevelGameRes res = Puzzle.get.puzzleLevelGameRes;
		if (res.m_Patterns == null || res.m_Patterns.m_Patterns == null || res.m_Patterns.m_Patterns.Count == 0)
			return;
		PuzzleLevelGameRes.Patterns.Pattern pattern = res.m_Patterns.SelectPattern(fValue);
		m_Pattern = (pattern != null) ? pattern.MakeSequenceEnumerator(matchingTypes) : null;
	}
}
