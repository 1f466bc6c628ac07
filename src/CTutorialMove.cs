using System.Collections.Generic;

namespace MatchThree.Tutorial
{
	/// <summary>
	/// The swap a tutorial step shows: two side-by-side cells.
	/// </summary>
	public class CTutorialMove
	{
		public CRPair m_crFrom;
		public CRPair m_crTo;

		/// <summary>Reads "col row,col row"; null unless the two cells are side neighbours.</summary>
		public static CTutorialMove Parse(string sCoords)
		{
			if (string.IsNullOrEmpty(sCoords))
				return null;
			string[] tkns = sCoords.Split(',');
			if (tkns.Length < 2)
				return null;
			CTutorialMove move = new CTutorialMove();
			move.m_crFrom = new CRPair(tkns[0]);
			move.m_crTo = new CRPair(tkns[1]);
			return (move.m_crFrom - move.m_crTo).pathDist == 1 ? move : null;
		}

		/// <summary>The first move the board analyzer found, or null with none.</summary>
		public static CTutorialMove FromHint(CBoardAnalyzer analyzer)
		{
			if (analyzer == null || !analyzer.ArePotentialMatchesReady() || analyzer.potentialMatchCount == 0)
				return null;
			CBoardAnalyzer.CPotentialMatch pm = analyzer.GetPotentialMatches()[0];
			CTutorialMove move = new CTutorialMove();
			move.m_crFrom = pm.m_crFrom;
			move.m_crTo = pm.m_crTo;
			return move;
		}

		public List<PuzzlePiece> Pieces(Puzzle puzzle)
		{
			List<PuzzlePiece> l = new List<PuzzlePiece>();
			PuzzlePiece a = puzzle.GetPiece(m_crFrom);
			PuzzlePiece b = puzzle.GetPiece(m_crTo);
			if (a != null) l.Add(a);
			if (b != null) l.Add(b);
			return l;
		}

		/// <summary>Where the piece at cr goes in the swap.</summary>
		public CRPair Direction(CRPair cr)
		{
			return (cr == m_crFrom) ? m_crTo - m_crFrom : m_crFrom - m_crTo;
		}
	}
}
