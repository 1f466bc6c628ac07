using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The rules every level shares: for each special piece type, the spots it hits and how it
/// fires.
/// </summary>
[Serializable]
public class GlobalLogic
{
	/// <summary>Die modes the logic can force, as the piece's own enum; ForceNone forces none.</summary>
	public static class DieMode
	{
		public const PuzzlePiece.eDieModes ForceNone = PuzzlePiece.eDieModes.ForceNone;
	}

	/// <summary>When a piece fires off hits around it (see Puzzle.PreRemoveTrigger).</summary>
	public enum PostTrigger
	{
		none,
		direct,
		chain,
		aboveBelow,
		leftRight,
	}

	public enum eShape
	{
		self,
		row,
		column,
		rowAndColumn,
		area,
		board,
		pieceType,
		aiTargets,
		ray,
	}

	[Serializable]
	public class SpecialPieceLogic
	{
		public PuzzlePieceMod.eTypes m_Type;
		public eShape m_Shape;
		/// <summary>Half-width of a line, or the radius of an area.</summary>
		public int m_Size;
		public int m_NumTargets = 3;
		public bool m_DelayTrigger;
		public bool m_Directional;
		public bool m_DestroyAdjacentBlockers = true;
		public PuzzlePiece.eDieModes m_DieModeOverride = PuzzlePiece.eDieModes.ForceNone;
		public PostTrigger m_PostTrigger = PostTrigger.none;
		/// <summary>Pieces hit are turned into this type of special piece instead.</summary>
		public PuzzlePieceMod.eTypes m_ReplaceModType = PuzzlePieceMod.eTypes.invalid;

		/// <summary>Adds the spots hit from bsOrigin, nearest first.</summary>
		public void CollectSpots(Puzzle puzzle, PuzzlePieceMod ppm, BoardSpot bsOrigin, List<BoardSpot> bsList)
		{
			CRPair cr = bsOrigin.coordinates;
			switch (m_Shape)
			{
			case eShape.self:
				bsList.Add(bsOrigin);
				break;
			case eShape.row:
				AddLines(puzzle, cr, true, false, bsList);
				break;
			case eShape.column:
				AddLines(puzzle, cr, false, true, bsList);
				break;
			case eShape.rowAndColumn:
				AddLines(puzzle, cr, true, true, bsList);
				break;
			case eShape.area:
				foreach (BoardSpot bs in puzzle.BoardSpotsWithinDistance(cr, Mathf.Max(1, m_Size)))
					bsList.Add(bs);
				break;
			case eShape.board:
				bsList.AddRange(puzzle.board);
				break;
			case eShape.pieceType:
				bsList.Add(bsOrigin);
				foreach (BoardSpot bs in puzzle.OtherBoardSpotsOfPieceType(bsOrigin, ppm.destroyedByPieceType))
					if (bs != null)
						bsList.Add(bs);
				break;
			case eShape.aiTargets:
				bsList.Add(bsOrigin);
				if (puzzle.aiTargeting != null)
				{
					puzzle.aiTargeting.BuildPiecesToTarget(m_NumTargets, ppm.destroyedByPieceType, false);
					foreach (PuzzlePiece pp in puzzle.aiTargeting.piecesToTarget)
					{
						pp.HasBeenAISelected = true;
						if (pp.boardSpot != null)
							bsList.Add(pp.boardSpot);
					}
				}
				break;
			case eShape.ray:
				CRPair dir = CRPair.GetRelative(ppm.direction == CRPair.eRelatives.notAdjacent ? CRPair.eRelatives.top : ppm.direction);
				for (CRPair c = cr; puzzle.InRange(c); c += dir)
					bsList.Add(puzzle.GetBoardSpot(c));
				break;
			}
			bsList.RemoveAll(bs => bs == null || bs.offBoard);
			// Nearest first, so the hits spread out from the piece.
			bsList.Sort((a, b) => (a.coordinates - cr).pathDist.CompareTo((b.coordinates - cr).pathDist));
			for (int i = bsList.Count - 1; i > 0; i--)
			{
				if (bsList.IndexOf(bsList[i]) != i)
					bsList.RemoveAt(i);
			}
		}

		void AddLines(Puzzle puzzle, CRPair cr, bool bRows, bool bCols, List<BoardSpot> bsList)
		{
			for (int d = -m_Size; d <= m_Size; d++)
			{
				if (bRows)
					for (int c = 0; c < puzzle.cols; c++)
						bsList.Add(puzzle.GetBoardSpot(c, cr.row + d));
				if (bCols)
					for (int r = 0; r < puzzle.rows; r++)
						bsList.Add(puzzle.GetBoardSpot(cr.col + d, r));
			}
		}
	}

	public List<SpecialPieceLogic> m_SpecialPieceLogic;

	Dictionary<PuzzlePieceMod.eTypes, SpecialPieceLogic> m_TypeToLogic;

	public void Build()
	{
		m_TypeToLogic = new Dictionary<PuzzlePieceMod.eTypes, SpecialPieceLogic>();
		if (m_SpecialPieceLogic == null)
			return;
		foreach (SpecialPieceLogic spl in m_SpecialPieceLogic)
			m_TypeToLogic[spl.m_Type] = spl;
	}

	public SpecialPieceLogic GetLogic(PuzzlePieceMod.eTypes eType)
	{
		if (m_TypeToLogic == null)
			Build();
		SpecialPieceLogic spl = null;
		m_TypeToLogic.TryGetValue(eType, out spl);
		return spl;
	}
}
