using System.Collections.Generic;
using UnityEngine;

namespace MatchThree
{
	/// <summary>
	/// The match rules, worked on a light copy of the board (CSimpleBoard): runs of three or more of
	/// one type in a row or column, the shapes they form, 2x2 squares, legal swaps and the moves
	/// still possible.
	/// </summary>
	public class CBoardAnalyzer
	{
		/// <summary>Type of a cell that matches nothing.</summary>
		public const int NONE = -1;

		[System.Flags]
		public enum ECellFlags
		{
			none = 0,
			swappable = 1,
			combo = 2,
			matchAll = 4,
			noCombos = 8,
			nonmatching = 16,
		}

		/// <summary>
		/// Per cell: the matching type (NONE when the cell cannot match), flags for swaps and
		/// merges, and the length of the horizontal and vertical run through the cell.
		/// </summary>
		public class CSimpleBoard
		{
			public int rows { get; private set; }
			public int cols { get; private set; }
			public int[] m_aType;
			public ECellFlags[] m_aFlags;
			public int[] m_aHSpan;
			public int[] m_aVSpan;

			public CSimpleBoard(int nRows, int nCols)
			{
				rows = nRows;
				cols = nCols;
				m_aType = new int[nRows * nCols];
				m_aFlags = new ECellFlags[nRows * nCols];
				m_aHSpan = new int[nRows * nCols];
				m_aVSpan = new int[nRows * nCols];
				for (int i = 0; i < m_aType.Length; i++)
					m_aType[i] = NONE;
			}

			public bool InRange(CRPair cr) { return cr.col >= 0 && cr.row >= 0 && cr.col < cols && cr.row < rows; }
			public int Index(CRPair cr) { return cr.col + cr.row * cols; }
			public int Get(CRPair cr) { return InRange(cr) ? m_aType[Index(cr)] : NONE; }
			public int Get(int nCol, int nRow) { return Get(new CRPair(nCol, nRow)); }
			public ECellFlags Flags(CRPair cr) { return InRange(cr) ? m_aFlags[Index(cr)] : ECellFlags.none; }

			/// <summary>Copies every spot of the puzzle; bSpecialMergeOnly keeps only pieces that merge into a super bomb.</summary>
			public void Fill(Puzzle puzzle, bool bSpecialMergeOnly = false)
			{
				CRPair cr = CRPair.zero;
				for (cr.row = 0; cr.row < rows; cr.row++)
					for (cr.col = 0; cr.col < cols; cr.col++)
						UpdateSpot(cr, puzzle, bSpecialMergeOnly);
			}

			public void UpdateSpot(CRPair cr, Puzzle puzzle, bool bSpecialMergeOnly)
			{
				BoardSpot bs = puzzle.GetBoardSpot(cr);
				PuzzlePiece pp = (bs != null) ? bs.puzzlePiece : null;
				Set(cr, bs, pp, bSpecialMergeOnly);
			}

			public void Set(CRPair cr, BoardSpot bs, PuzzlePiece pp, bool bSpecialMergeOnly)
			{
				int n = Index(cr);
				m_aType[n] = CellType(bs, pp, bSpecialMergeOnly);
				m_aFlags[n] = CellFlags(bs, pp);
			}

			public void CopyFrom(CSimpleBoard other)
			{
				System.Array.Copy(other.m_aType, m_aType, m_aType.Length);
				System.Array.Copy(other.m_aFlags, m_aFlags, m_aFlags.Length);
				System.Array.Copy(other.m_aHSpan, m_aHSpan, m_aHSpan.Length);
				System.Array.Copy(other.m_aVSpan, m_aVSpan, m_aVSpan.Length);
			}

			public void Swap(CRPair a, CRPair b)
			{
				int na = Index(a), nb = Index(b);
				int t = m_aType[na]; m_aType[na] = m_aType[nb]; m_aType[nb] = t;
				ECellFlags f = m_aFlags[na]; m_aFlags[na] = m_aFlags[nb]; m_aFlags[nb] = f;
			}
		}

		/// <summary>One match: its cells, its shape and the piece type.</summary>
		public class CMatchBlock
		{
			public EMatchType m_eMatchType = EMatchType.None;
			public PuzzlePiece.eMatchingPieceType m_ePieceType = PuzzlePiece.eMatchingPieceType.none;
			public List<CRPair> m_pCoords = new List<CRPair>();

			public bool Contains(CRPair cr) { return m_pCoords.Contains(cr); }

			public List<BoardSpot> ToList(Puzzle puzzle)
			{
				List<BoardSpot> l = new List<BoardSpot>(m_pCoords.Count);
				foreach (CRPair cr in m_pCoords)
				{
					BoardSpot bs = puzzle.GetBoardSpot(cr);
					if (bs != null)
						l.Add(bs);
				}
				return l;
			}

			public HashSet<BoardSpot> ToHashSet(Puzzle puzzle)
			{
				return new HashSet<BoardSpot>(ToList(puzzle));
			}
		}

		/// <summary>A swap the player could make and the match it would give.</summary>
		public class CPotentialMatch
		{
			public CRPair m_crFrom;
			public CRPair m_crTo;
			public CMatchBlock m_pBlock;
			/// <summary>The swap merges two special pieces instead of matching.</summary>
			public bool m_bMerge;
		}

		int m_nRows;
		int m_nCols;
		Puzzle m_pPuzzle;
		CSimpleBoard m_pScratch;
		List<CPotentialMatch> m_pPotentialMatches = new List<CPotentialMatch>();
		int m_nNextPotentialSpot;

		public CBoardAnalyzer(int nRows, int nCols, Puzzle puzzle)
		{
			m_nRows = nRows;
			m_nCols = nCols;
			m_pPuzzle = puzzle;
			m_pScratch = CreateSimpleBoard();
			m_nNextPotentialSpot = int.MaxValue;
		}

		public CSimpleBoard CreateSimpleBoard()
		{
			return new CSimpleBoard(m_nRows, m_nCols);
		}

		//---------------------------------------------------------------------------
		#region Cells

		static int CellType(BoardSpot bs, PuzzlePiece pp, bool bSpecialMergeOnly)
		{
			if (bs == null || pp == null || bs.offBoard || bs.blocked || bs.isCustomFilled)
				return NONE;
			if (pp.IsDying || pp.IsUsed || pp.IsHit || !pp.IsMatchingType || pp.m_MatchingType != PuzzlePiece.eMatchingTypes.matching)
				return NONE;
			if (bSpecialMergeOnly && !pp.IsSpecialMergePiece)
				return NONE;
			return (int)pp.m_MatchingPieceType;
		}

		static ECellFlags CellFlags(BoardSpot bs, PuzzlePiece pp)
		{
			ECellFlags f = ECellFlags.none;
			if (bs == null || pp == null || bs.offBoard || bs.isCustomFilled)
				return f;
			if (!pp.DoesNotSwap && !pp.IsDying && bs.swappable)
				f |= ECellFlags.swappable;
			if (pp.IsComboPiece) f |= ECellFlags.combo;
			if (pp.IsMatchAllPiece) f |= ECellFlags.matchAll;
			if (pp.IsNoCombosPiece) f |= ECellFlags.noCombos;
			if (pp.m_MatchingType == PuzzlePiece.eMatchingTypes.nonmatching) f |= ECellFlags.nonmatching;
			return f;
		}

		#endregion

		//---------------------------------------------------------------------------
		#region Spans

		/// <summary>Works out every run length of the board; bResetPotentials also drops the known moves.</summary>
		public void BuildInitialBoard(CSimpleBoard board, bool bResetPotentials = false)
		{
			for (int r = 0; r < board.rows; r++)
				UpdateRowSpans(board, r);
			for (int c = 0; c < board.cols; c++)
				UpdateColSpans(board, c);
			if (bResetPotentials)
				ClearPotentialMatches();
		}

		/// <summary>Works out again the runs through the row and column of cr.</summary>
		public void UpdateSpans(CRPair cr, CSimpleBoard board)
		{
			if (!board.InRange(cr))
				return;
			UpdateRowSpans(board, cr.row);
			UpdateColSpans(board, cr.col);
		}

		static void UpdateRowSpans(CSimpleBoard board, int r)
		{
			int c = 0;
			while (c < board.cols)
			{
				int t = board.Get(c, r);
				int e = c + 1;
				if (t != NONE)
					while (e < board.cols && board.Get(e, r) == t) e++;
				for (int i = c; i < e; i++)
					board.m_aHSpan[i + r * board.cols] = (t == NONE) ? 0 : e - c;
				c = e;
			}
		}

		static void UpdateColSpans(CSimpleBoard board, int c)
		{
			int r = 0;
			while (r < board.rows)
			{
				int t = board.Get(c, r);
				int e = r + 1;
				if (t != NONE)
					while (e < board.rows && board.Get(c, e) == t) e++;
				for (int i = r; i < e; i++)
					board.m_aVSpan[c + i * board.cols] = (t == NONE) ? 0 : e - r;
				r = e;
			}
		}

		#endregion

		//---------------------------------------------------------------------------
		#region Matches

		static int RunLength(CSimpleBoard board, CRPair cr, CRPair dir)
		{
			int t = board.Get(cr);
			if (t == NONE)
				return 0;
			int n = 1;
			for (CRPair c = cr + dir; board.Get(c) == t; c += dir) n++;
			for (CRPair c = cr - dir; board.Get(c) == t; c -= dir) n++;
			return n;
		}

		static bool InSquare(CSimpleBoard board, CRPair cr)
		{
			int t = board.Get(cr);
			if (t == NONE)
				return false;
			for (int dc = -1; dc <= 0; dc++)
			{
				for (int dr = -1; dr <= 0; dr++)
				{
					CRPair o = new CRPair(cr.col + dc, cr.row + dr);
					if (board.Get(o) == t && board.Get(o + CRPair.right) == t &&
						board.Get(o + CRPair.down) == t && board.Get(o + CRPair.right + CRPair.down) == t)
						return true;
				}
			}
			return false;
		}

		/// <summary>A run of three or more, or a square, goes through cr.</summary>
		public bool CalcHasMatchAtCoord(CSimpleBoard board, CRPair cr)
		{
			if (board.Get(cr) == NONE)
				return false;
			return RunLength(board, cr, CRPair.right) >= 3 || RunLength(board, cr, CRPair.down) >= 3 || InSquare(board, cr);
		}

		public bool CalcHasMatches(CSimpleBoard board)
		{
			CRPair cr = CRPair.zero;
			for (cr.row = 0; cr.row < board.rows; cr.row++)
				for (cr.col = 0; cr.col < board.cols; cr.col++)
					if (CalcHasMatchAtCoord(board, cr))
						return true;
			return false;
		}

		class CRun
		{
			public List<CRPair> cells = new List<CRPair>();
			public bool horizontal;
			public int group;
		}

		/// <summary>
		/// Finds every match on the board. Runs that share a cell form one block whose shape gives
		/// the special piece: five in a line, a T or L (a super T when one arm is four or more), four
		/// in a row or column, or three. 2x2 squares apart from any run are blocks too. bPrioritize
		/// sorts the blocks so the ones that make the best special pieces go first.
		/// </summary>
		public void CalcMatches(List<CMatchBlock> blocks, CSimpleBoard board, bool bPrioritize = false)
		{
			List<CRun> runs = new List<CRun>();
			CRPair cr = CRPair.zero;
			for (cr.row = 0; cr.row < board.rows; cr.row++)
			{
				for (cr.col = 0; cr.col < board.cols; )
				{
					int n = RunFrom(board, cr, CRPair.right);
					if (n >= 3)
						runs.Add(MakeRun(cr, CRPair.right, n, true));
					cr.col += Mathf.Max(1, n);
				}
			}
			for (cr.col = 0; cr.col < board.cols; cr.col++)
			{
				for (cr.row = 0; cr.row < board.rows; )
				{
					int n = RunFrom(board, cr, CRPair.down);
					if (n >= 3)
						runs.Add(MakeRun(cr, CRPair.down, n, false));
					cr.row += Mathf.Max(1, n);
				}
			}

			// Join runs sharing a cell into groups.
			for (int i = 0; i < runs.Count; i++)
				runs[i].group = i;
			for (int i = 0; i < runs.Count; i++)
			{
				for (int j = i + 1; j < runs.Count; j++)
				{
					if (runs[i].horizontal == runs[j].horizontal || !Shares(runs[i], runs[j]))
						continue;
					int gOld = runs[j].group, gNew = runs[i].group;
					foreach (CRun r in runs)
						if (r.group == gOld)
							r.group = gNew;
				}
			}

			HashSet<CRPair> used = new HashSet<CRPair>();
			HashSet<int> done = new HashSet<int>();
			foreach (CRun run in runs)
			{
				if (!done.Add(run.group))
					continue;
				List<CRun> group = runs.FindAll(r => r.group == run.group);
				CMatchBlock block = new CMatchBlock();
				foreach (CRun r in group)
					foreach (CRPair c in r.cells)
						if (!block.m_pCoords.Contains(c))
							block.m_pCoords.Add(c);
				block.m_ePieceType = (PuzzlePiece.eMatchingPieceType)board.Get(block.m_pCoords[0]);
				block.m_eMatchType = Classify(group);
				used.UnionWith(block.m_pCoords);
				blocks.Add(block);
			}

			// Squares made of cells no run took; squares sharing cells join.
			List<CMatchBlock> squares = new List<CMatchBlock>();
			for (cr.row = 0; cr.row < board.rows - 1; cr.row++)
			{
				for (cr.col = 0; cr.col < board.cols - 1; cr.col++)
				{
					int t = board.Get(cr);
					if (t == NONE)
						continue;
					CRPair[] sq = { cr, cr + CRPair.right, cr + CRPair.down, cr + CRPair.right + CRPair.down };
					bool bSquare = true;
					foreach (CRPair c in sq)
						bSquare &= board.Get(c) == t && !used.Contains(c);
					if (!bSquare)
						continue;
					CMatchBlock join = squares.Find(b => (int)b.m_ePieceType == t && (b.Contains(sq[0]) || b.Contains(sq[1]) || b.Contains(sq[2]) || b.Contains(sq[3])));
					if (join == null)
					{
						join = new CMatchBlock();
						join.m_eMatchType = EMatchType.Match_Square;
						join.m_ePieceType = (PuzzlePiece.eMatchingPieceType)t;
						squares.Add(join);
					}
					foreach (CRPair c in sq)
						if (!join.Contains(c))
							join.m_pCoords.Add(c);
				}
			}
			blocks.AddRange(squares);

			if (bPrioritize)
				blocks.Sort((a, b) => Priority(b.m_eMatchType).CompareTo(Priority(a.m_eMatchType)));
		}

		static int RunFrom(CSimpleBoard board, CRPair cr, CRPair dir)
		{
			int t = board.Get(cr);
			if (t == NONE)
				return 1;
			int n = 1;
			for (CRPair c = cr + dir; board.Get(c) == t; c += dir) n++;
			return n;
		}

		static CRun MakeRun(CRPair cr, CRPair dir, int n, bool bHorizontal)
		{
			CRun run = new CRun();
			run.horizontal = bHorizontal;
			for (int i = 0; i < n; i++)
				run.cells.Add(cr + dir * i);
			return run;
		}

		static bool Shares(CRun a, CRun b)
		{
			foreach (CRPair c in a.cells)
				if (b.cells.Contains(c))
					return true;
			return false;
		}

		static EMatchType Classify(List<CRun> group)
		{
			int nLongest = 0;
			bool bH = false, bV = false;
			foreach (CRun r in group)
			{
				nLongest = Mathf.Max(nLongest, r.cells.Count);
				bH |= r.horizontal;
				bV |= !r.horizontal;
			}
			if (nLongest >= 5)
				return EMatchType.Match_5;
			if (bH && bV)
			{
				if (nLongest >= 4)
					return EMatchType.Match_SuperT;
				// Crossing at the ends of both runs is an L; any other crossing is a T.
				foreach (CRun h in group)
				{
					if (!h.horizontal) continue;
					foreach (CRun v in group)
					{
						if (v.horizontal) continue;
						foreach (CRPair c in h.cells)
						{
							if (!v.cells.Contains(c)) continue;
							bool bEndH = c == h.cells[0] || c == h.cells[h.cells.Count - 1];
							bool bEndV = c == v.cells[0] || c == v.cells[v.cells.Count - 1];
							if (!(bEndH && bEndV))
								return EMatchType.Match_T;
						}
					}
				}
				return EMatchType.Match_L;
			}
			if (nLongest == 4)
				return bH ? EMatchType.Match_4_Row : EMatchType.Match_4_Col;
			return EMatchType.Match_3;
		}

		static int Priority(EMatchType e)
		{
			switch (e)
			{
			case EMatchType.Match_5: return 6;
			case EMatchType.Match_SuperT: return 5;
			case EMatchType.Match_T: return 4;
			case EMatchType.Match_L: return 4;
			case EMatchType.Match_4_Row: return 3;
			case EMatchType.Match_4_Col: return 3;
			case EMatchType.Match_Square: return 2;
			case EMatchType.Match_3: return 1;
			}
			return 0;
		}

		public bool IsCoordInBlock(CRPair cr, CMatchBlock block)
		{
			return block != null && block.Contains(cr);
		}

		#endregion

		//---------------------------------------------------------------------------
		#region Moves

		/// <summary>
		/// Two side neighbours that both can swap, where two special pieces merge, a match-all piece
		/// swaps, or the swap leaves a match at either end.
		/// </summary>
		bool IsMove(CSimpleBoard board, CRPair a, CRPair b, List<CMatchBlock> blocks, out bool bMerge)
		{
			bMerge = false;
			if (!board.InRange(a) || !board.InRange(b) || (a - b).pathDist != 1)
				return false;
			ECellFlags fa = board.Flags(a), fb = board.Flags(b);
			if ((fa & ECellFlags.swappable) == 0 || (fb & ECellFlags.swappable) == 0)
				return false;

			bool bNoCombos = ((fa | fb) & ECellFlags.noCombos) != 0;
			bool bNonMatching = ((fa | fb) & ECellFlags.nonmatching) != 0;
			bool bCombo = (((fa | fb) & ECellFlags.matchAll) != 0 || ((fa & ECellFlags.combo) != 0 && (fb & ECellFlags.combo) != 0));
			if (bCombo && !bNoCombos && !bNonMatching)
			{
				bMerge = true;
				return true;
			}

			board.Swap(a, b);
			bool bMatch = CalcHasMatchAtCoord(board, a) || CalcHasMatchAtCoord(board, b);
			if (bMatch && blocks != null)
			{
				List<CMatchBlock> all = new List<CMatchBlock>();
				CalcMatches(all, board, true);
				foreach (CMatchBlock blk in all)
					if (blk.Contains(a) || blk.Contains(b))
						blocks.Add(blk);
			}
			board.Swap(a, b);
			return bMatch;
		}

		/// <summary>The swap of crFrom and crTo is legal on the live board; blocks gets the matches it makes.</summary>
		public bool HasMove(CRPair crFrom, CRPair crTo, List<CMatchBlock> blocks)
		{
			m_pScratch.Fill(m_pPuzzle, false);
			bool bMerge;
			return IsMove(m_pScratch, crFrom, crTo, blocks, out bMerge);
		}

		/// <summary>The board has a legal move; bIncludeMerges counts special-piece merges as moves.</summary>
		public bool CalcHasPotentialMatches(CSimpleBoard board, bool bIncludeMerges)
		{
			CRPair cr = CRPair.zero;
			for (cr.row = 0; cr.row < board.rows; cr.row++)
			{
				for (cr.col = 0; cr.col < board.cols; cr.col++)
				{
					bool bMerge;
					if ((IsMove(board, cr, cr + CRPair.right, null, out bMerge) && (bIncludeMerges || !bMerge)) ||
						(IsMove(board, cr, cr + CRPair.down, null, out bMerge) && (bIncludeMerges || !bMerge)))
						return true;
				}
			}
			return false;
		}

		void SetTemp(CSimpleBoard board, CRPair cr, PuzzlePiece pp)
		{
			int n = board.Index(cr);
			m_nTempType = board.m_aType[n];
			m_eTempFlags = board.m_aFlags[n];
			BoardSpot bs = m_pPuzzle.GetBoardSpot(cr);
			int t = (pp != null && pp.IsMatchingType && pp.m_MatchingType == PuzzlePiece.eMatchingTypes.matching) ? (int)pp.m_MatchingPieceType : NONE;
			board.m_aType[n] = (bs != null && (bs.offBoard || bs.blocked)) ? NONE : t;
			board.m_aFlags[n] = (pp == null) ? ECellFlags.none : ECellFlags.swappable;
		}

		void ClearTemp(CSimpleBoard board, CRPair cr)
		{
			int n = board.Index(cr);
			board.m_aType[n] = m_nTempType;
			board.m_aFlags[n] = m_eTempFlags;
		}

		int m_nTempType;
		ECellFlags m_eTempFlags;

		/// <summary>Putting ppPrefab's type at crTarget would make a match there.</summary>
		public bool CalcHasMatchesAfterFill(CRPair crTarget, PuzzlePiece ppPrefab, CSimpleBoard board)
		{
			if (!board.InRange(crTarget))
				return false;
			SetTemp(board, crTarget, ppPrefab);
			bool b = CalcHasMatchAtCoord(board, crTarget);
			ClearTemp(board, crTarget);
			return b;
		}

		/// <summary>After putting ppPrefab's type at crTarget the board has a legal move.</summary>
		public bool CalcHasPotentialMatchesAfterFill(CRPair crTarget, PuzzlePiece ppPrefab, CSimpleBoard board, bool bIncludeMerges)
		{
			if (!board.InRange(crTarget))
				return false;
			SetTemp(board, crTarget, ppPrefab);
			bool b = CalcHasPotentialMatches(board, bIncludeMerges);
			ClearTemp(board, crTarget);
			return b;
		}

		/// <summary>ppPrefab's type is the same as a side neighbour's (half of a match).</summary>
		public bool CalcFillMatchesNeighbor(CRPair crTarget, PuzzlePiece ppPrefab, CSimpleBoard board, bool bSidesOnly)
		{
			if (ppPrefab == null || !ppPrefab.IsMatchingType)
				return false;
			int t = (int)ppPrefab.m_MatchingPieceType;
			List<CRPair> dirs = bSidesOnly ? CRPair.m_Sides : CRPair.m_Relatives;
			foreach (CRPair d in dirs)
				if (board.Get(crTarget + d) == t)
					return true;
			return false;
		}

		#endregion

		//---------------------------------------------------------------------------
		#region Potential matches (hints and shuffles)

		public void ClearPotentialMatches()
		{
			m_pPotentialMatches.Clear();
			m_nNextPotentialSpot = 0;
		}

		public bool ArePotentialMatchesReady()
		{
			return m_nNextPotentialSpot >= m_nRows * m_nCols;
		}

		public List<CPotentialMatch> GetPotentialMatches()
		{
			return m_pPotentialMatches;
		}

		public int potentialMatchCount { get { return m_pPotentialMatches.Count; } }

		/// <summary>Looks at the next nSpots cells for a swap right or down that is a move.</summary>
		public void BuildPotentialMatches(int nSpots, CSimpleBoard board)
		{
			int nTotal = m_nRows * m_nCols;
			for (int i = 0; i < nSpots && m_nNextPotentialSpot < nTotal; i++, m_nNextPotentialSpot++)
			{
				CRPair cr = new CRPair(m_nNextPotentialSpot % m_nCols, m_nNextPotentialSpot / m_nCols);
				TryAddPotential(board, cr, cr + CRPair.right);
				TryAddPotential(board, cr, cr + CRPair.down);
			}
		}

		void TryAddPotential(CSimpleBoard board, CRPair a, CRPair b)
		{
			List<CMatchBlock> blocks = new List<CMatchBlock>();
			bool bMerge;
			// A square at the swapped cells that a run elsewhere takes a cell of makes no block with them: no hint.
			if (!IsMove(board, a, b, blocks, out bMerge) || (!bMerge && blocks.Count == 0))
				return;
			CPotentialMatch pm = new CPotentialMatch();
			pm.m_crFrom = a;
			pm.m_crTo = b;
			pm.m_bMerge = bMerge;
			if (bMerge)
			{
				pm.m_pBlock = new CMatchBlock();
				pm.m_pBlock.m_pCoords.Add(a);
				pm.m_pBlock.m_pCoords.Add(b);
			}
			else
			{
				// The block is kept in board terms before the swap: the moved piece is listed at the
				// spot it comes from.
				CMatchBlock best = blocks[0];
				CMatchBlock blk = new CMatchBlock();
				blk.m_eMatchType = best.m_eMatchType;
				blk.m_ePieceType = best.m_ePieceType;
				foreach (CRPair c in best.m_pCoords)
					blk.m_pCoords.Add(c == a ? b : (c == b ? a : c));
				pm.m_pBlock = blk;
			}
			m_pPotentialMatches.Add(pm);
		}

		#endregion
	}
}
