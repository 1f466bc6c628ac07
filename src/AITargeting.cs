/*
 * Picks the puzzle pieces an automated hitter should go after by scoring each eligible in-view
 * piece and keeping the highest scores. BuildPiecesToTarget drives it: it stores the piece type to
 * match, fills the static m_DropperScores cache by walking fill parents upward from each basket
 * cell, scores each candidate with a supplied callback or with ScorePiece, sorts by score
 * descending and copies the first N into piecesToTarget. ScorePiece reads the dropper cache only
 * on Egg levels, and the cache is cleared at the end of every build, so it holds data only during
 * that call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AITargeting
{
	/// <summary>
	/// Pairs a piece with its computed score for sorting; instances are recycled through
	/// m_scoredPiecePool rather than allocated on each build.
	/// </summary>
	private class ScoredPiece
	{
		public int m_nScore;
		public PuzzlePiece m_pp;
	}

	#region Instance Members

	/// <summary>
	/// Lets callers of BuildPiecesToTarget replace ScorePiece; pieces with higher returned values
	/// are targeted first.
	/// </summary>
	public delegate int ScorePieceCallback(PuzzlePiece pp, bool canCreateFrosting);

	/// <summary>
	/// Set at the start of each build and compared against each piece's type in ScorePiece.
	/// </summary>
	private PuzzlePiece.eMatchingPieceType m_ePieceTypeToMatch;
	private int m_nLineClearCount;
	public List<PuzzlePiece> piecesToTarget;
	public List<BoardSpot> boardSpotsToTarget;
	/// <summary>
	/// Preloaded with 96 entries; BuildPiecesToTarget pops one per candidate, pushes a new one when
	/// the pool is empty, and returns all of them after sorting.
	/// </summary>
	private Stack<ScoredPiece> m_scoredPiecePool;
	private List<ScoredPiece> m_scoredPieces;

	public bool createFrosting { get; set; }
	public PuzzleLevelGameRes.SpecialOrderSettings settings { get; private set; }
	/// <summary>
	/// Incremented by the constructor and decremented by the finalizer, which runs only when the
	/// garbage collector reclaims an instance.
	/// </summary>
	public static int ms_nInstanceCount = 0;

	public AITargeting()
	{
		ms_nInstanceCount++;
		piecesToTarget = new List<PuzzlePiece>(96);
		boardSpotsToTarget = new List<BoardSpot>(96);

		m_scoredPiecePool = new Stack<ScoredPiece>(96);
		for(int i = 0; i < 96; i++)
		{
			m_scoredPiecePool.Push(new ScoredPiece());
		}
		m_scoredPieces = new List<ScoredPiece>(96);

		// Requires Puzzle.get and its level data to exist when an instance is constructed.
		settings = Puzzle.get.puzzleLevelData.puzzleLevelGameRes.m_SpecialOrderSettings;
	}

	~AITargeting()
	{
		ms_nInstanceCount--;
	}

	/// <summary>
	/// Sums weighted bonuses from settings.m_AI for the piece's spot and type; with weights of 10
	/// for encased, 5 for jelly and 20 for same color, an encased jelly piece of the matching type
	/// scores 35 before the random term.
	/// </summary>
	int ScorePiece(PuzzlePiece pp, bool canCreateFrosting)
	{
		int nScore = 0;

		BoardSpot bspot = pp.boardSpot;
		if(bspot.encased)
			nScore += settings.m_AI.m_EncasedWeight;
		if(bspot.IsAdjacentToNonSteelBlocker() || bspot.IsAdjacentToDestroyOnAdjacent())
			nScore += settings.m_AI.m_TouchingBlockerWeight;
		if(bspot.hasJelly)
			nScore += settings.m_AI.m_JellyWeight;

		if(canCreateFrosting && !bspot.frosted)
			nScore += settings.m_AI.m_SpreadFrostingWeight;

		if(bspot.IsAdjacentToCupcake())
			nScore += settings.m_AI.m_CupcakeWeight;

		if(Puzzle.get.puzzleLevelData.collectibleType == PuzzleLevel.CollectibleRequirement.CTypes.BuildPath
		   && !bspot.hasPath)
		{
			nScore += settings.m_AI.m_CreatePathWeight;
			if(bspot.IsAdjacentToPath())
			{
				nScore += settings.m_AI.m_CreateAdjacentPathWeight;
			}
			PathFollowerManager pathFollowerManager = Puzzle.get.followerManager;
			if(pathFollowerManager.spotsAlongOptimalPaths.Contains(bspot))
			{
				nScore += settings.m_AI.m_CreateBestPathWeight;
			}
			else if(pathFollowerManager.spotsNearOptimalPaths.Contains(bspot))
			{
				nScore += settings.m_AI.m_CreateNearBestPathWeight;
			}
		}

		if(Puzzle.get.puzzleLevelData.collectibleType == PuzzleLevel.CollectibleRequirement.CTypes.Egg
		   && m_DropperScores.ContainsKey(bspot.coordinates))
		{
			nScore += (int)m_DropperScores[bspot.coordinates];
		}

		Cake cake = bspot.GetCake();
		if(cake != null && !cake.IsSpotDecorated(bspot.coordinates))
		{
			nScore += settings.m_AI.m_DecorateCakeWeight;
		}
		
		if(Puzzle.get.customerOrderPrefabMatchingTypes != null
		   && Puzzle.get.customerOrderPrefabMatchingTypes.Contains(pp.m_MatchingPieceType))
		{
			nScore += settings.m_AI.m_RequiredPieceWeight;
		}
		if(!pp.IsSpecialPiece)
		{
			nScore += settings.m_AI.m_NotSpecialPieceWeight;
		}

		// Match swap pieces if they exist
		if(pp.m_MatchingPieceType != PuzzlePiece.eMatchingPieceType.none &&
		   pp.m_MatchingPieceType == m_ePieceTypeToMatch)
		{
			nScore += settings.m_AI.m_SameColorWeight;
		}
		else
		{
			// A piece with no matching type, or a type other than m_ePieceTypeToMatch, loses every
			// bonus added above and gets a random score from -1000 to -1 instead; the attractor
			// and random terms below still apply.
			nScore = UnityEngine.Random.Range(-1000, 0);
		}
		
		// Targeting attractors which are on a higher layer has higher priority
		// These pieces will transition into an attraction animation after one hit so not targeting them will make things look messy because
		// other pieces will disappear right away.
		if(pp.Attractor)
		{
			nScore += settings.m_AI.m_AttractorWeight;
			PuzzlePieceLayered ppLayered = pp.GetLayered();
			if(ppLayered != null)
			{
				nScore += ppLayered.layer * settings.m_AI.m_LayerWeight;
			}
		}
		else if(pp.DestroyOnAdjacentHits)
		{
			// Non-attractor pieces destroyed by adjacent hits are forced to -1000000, discarding
			// everything above, so only the random term is added to them.
			nScore = -1000000;
		}
		
		// Adds 0 up to m_RandomWeight inclusive, because the integer Range excludes its upper
		// bound; with a weight of 0 this adds nothing.
		nScore += UnityEngine.Random.Range(0, settings.m_AI.m_RandomWeight + 1);
		return nScore;
	}

	/// <summary>
	/// Maps a cell's coordinates to its dropper score; static, so shared by all instances, and
	/// emptied at the end of each BuildPiecesToTarget.
	/// </summary>
	static Dictionary<CRPair, float> m_DropperScores = new Dictionary<CRPair, float>();
	void BuildDropperScores()
	{
		foreach(BoardSpot bs in Puzzle.get.AllBoardSpots())
		{
			if(bs != null && bs.hasBasket)
			{
				ScoreSpaceForDroppers(bs.boardCell);
			}
		}
	}

	/// <summary>
	/// Scores a cell from the dropper pieces above it along its fill chain: BelowEggWeight when a
	/// dropper sits on this cell, plus the score inherited from its fill parents, memoized in
	/// m_DropperScores. The walk stops at a fill point, or at a basket other than the starting
	/// cell, which returns 0 without being cached.
	/// </summary>
	float ScoreSpaceForDroppers(BoardCell cell, bool first = true)
	{
		float score = 0;
		if(cell == null)
		{
			return 0;
		}

		// The cache lookup comes before the basket check, so a basket already scored as a starting
		// cell returns its cached score here rather than 0.
		if(m_DropperScores.ContainsKey(cell.coordinates))
		{
			return m_DropperScores[cell.coordinates];
		}

		BoardSpot bs = cell.boardSpot;
		if(bs != null)
		{
			if(bs.puzzlePiece != null && bs.puzzlePiece.IsDropper)
			{
				score += settings.m_AI.m_BelowEggWeight;
			}

			if(!first && bs.hasBasket)
			{
				return 0;
			}
		}

		if(cell.fillPoint)
		{
			return score;
		}

		// fillParents needs at least three entries. A valid first parent is followed alone;
		// otherwise the valid second and third parents are averaged, so scores of 10 and 0 add 5.
		if(IsValidFillParent(cell.fillParents[0]))
		{
			score += ScoreSpaceForDroppers(cell.fillParents[0], false);
		}
		else
		{
			float combinedScore = 0;
			int count = 0;
			if(IsValidFillParent(cell.fillParents[1]))
			{
				combinedScore += ScoreSpaceForDroppers(cell.fillParents[1], false);
				count++;
			}
			if(IsValidFillParent(cell.fillParents[2]))
			{
				combinedScore += ScoreSpaceForDroppers(cell.fillParents[2], false);
				count++;
			}
			if(count != 0)
			{
				score += combinedScore / count;
			}
			else
			{
				// When no parent is valid the first parent is still followed; a null parent
				// returns 0 at the top of this method.
				score += ScoreSpaceForDroppers(cell.fillParents[0], false);
			}
		}

		m_DropperScores.Add(cell.coordinates, score);
		return score;
	}

	/// <summary>
	/// A parent counts only when it has a board spot whose moveable flag is set.
	/// </summary>
	bool IsValidFillParent(BoardCell cell)
	{
		if(cell == null)
		{
			return false;
		}

		if(cell.boardSpot == null)
		{
			return false;
		}

		if(!cell.boardSpot.moveable)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Orders higher scores first; List.Sort is not stable, so pieces with equal scores come out in
	/// no guaranteed order.
	/// </summary>
	int SortPiecesToTarget(ScoredPiece sp1, ScoredPiece sp2)
	{
		if(sp1.m_nScore == sp2.m_nScore)
		{
			return 0;
		}
		return sp1.m_nScore <= sp2.m_nScore ? 1 : -1;
	}

	/// <summary>
	/// Rebuilds piecesToTarget with at most nNumPiecesToTarget pieces; fewer are added when fewer
	/// candidates pass the filter, and none when no piece does.
	/// </summary>
	public void BuildPiecesToTarget(int nNumPiecesToTarget, PuzzlePiece.eMatchingPieceType ePieceType, bool canCreateFrosting, ScorePieceCallback scorePieceCallback = null)
	{
		m_ePieceTypeToMatch = ePieceType;
		piecesToTarget.Clear();
		m_scoredPieces.Clear();
		
		// Must run before scoring, since ScorePiece reads m_DropperScores on Egg levels.
		BuildDropperScores();
		
		foreach(PuzzlePiece pp in Puzzle.get.inViewPieces)
		{
			// A candidate must be available, not queued for a hit, not already chosen by the AI
			// and not a dropper, and its nearest spot must be on the board, not custom filled and
			// not scroll clipped.
			if(pp != null
			   && pp.IsAvailable
			   && !pp.IsQueuedForHit
			   && !pp.HasBeenAISelected
			   && !pp.IsDropper
			   && !pp.IsQueuedForHit
			   && pp.boardSpotNearest != null
			   && !pp.boardSpotNearest.offBoard
			   && !pp.boardSpotNearest.isCustomFilled
			   && !pp.boardSpotNearest.isScrollClipped)
			{
				if(m_scoredPiecePool.Count <= 0)
				{
					m_scoredPiecePool.Push(new ScoredPiece());
				}
				ScoredPiece sp = m_scoredPiecePool.Pop();
				sp.m_pp = pp;
				if(scorePieceCallback != null)
				{
					sp.m_nScore = scorePieceCallback(pp, canCreateFrosting);
				}
				else
				{
					sp.m_nScore = ScorePiece(pp, canCreateFrosting);
				}
				m_scoredPieces.Add(sp);
			}
		}
		
		m_scoredPieces.Sort(SortPiecesToTarget);
		for(int i = 0; i < nNumPiecesToTarget && i < m_scoredPieces.Count; i++)
		{
			piecesToTarget.Add(m_scoredPieces[i].m_pp);
		}
		
		// Returns every wrapper to the pool; their m_pp fields keep referencing the pieces until
		// the wrappers are reused.
		for(int i = 0; i < m_scoredPieces.Count; i++)
		{
			m_scoredPiecePool.Push(m_scoredPieces[i]);
		}

		// Empties the shared cache so the next build recomputes dropper scores from the board as
		// it is then.
		m_DropperScores.Clear();
	}

	#endregion
}
