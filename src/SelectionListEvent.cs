/*
 * Holds the ordered chain of pieces the player is selecting and raises itself after each change;
 * action and actionPiece tell listeners what just happened. The mutators keep each piece's
 * selected flag in step with the list. Most of them rescan the list for the prefab of the first
 * matching-type piece. Activate records the count, match prefab and direction of the last step,
 * then raises an activation.
 */
using MathExt;
using System.Collections.Generic;
using UnityEngine;

public class SelectionListEvent : ZGameEvent
{
	public SelectionListEvent()
	{
		puzzle = Puzzle.get;
		pieces = new List<PuzzlePiece>(20);
		minChainDefault = puzzle.puzzleLevelData.puzzleLevelGameRes.m_MinChainLength;
		SetMinChain();
	}

	public List<PuzzlePiece>	pieces { get; private set; }
	public PuzzlePiece			this[int n]
	{
		get { return (n < 0 || n >= Count) ? null : pieces[n]; }
	}
	public PuzzlePiece			lastBack(int nBack)
	{
		// Indexes count back from the end. With 5 pieces, lastBack(0) is index 4 and lastBack(1)
		// is index 3, and going past the start gives null.
		int nIdx = Count - nBack - 1;
		return (nIdx < 0 || nIdx >= Count) ? null : pieces[nIdx];
	}
	Puzzle						puzzle { get; set; }

	public enum eActions { reset, add, backout, hit, matchPrefab, activation, looped, deloop, complete }

	public PuzzlePiece			last	{ get { return lastBack(0); } }
	public PuzzlePiece			first	{ get { return empty ? null : pieces[0]; } }

	public PuzzlePiece			m_pLastHoverPiece { get; private set; }

	public bool					empty	{ get { return pieces.Count == 0; } }
	public int					Count	{ get { return pieces.Count; } }

	public eActions				action { get; private set; }
	public PuzzlePiece			actionPiece { get; private set; }
	PuzzlePiece					matchPrefab { get; set; }

	public int					LastCount { get; private set; }
	public PuzzlePiece			LastMatchPrefab { get; private set; }
	public CRPair.eRelatives	LastDir { get; private set; }
	public int					minChain { get; private set; }
	public int					minChainDefault { get; private set; }

	public bool					isValidMove { get; set; }
	public Vector2				startTouchPos { get; set; }

	public void SetMinChain()
	{
		if(puzzle.puzzleLevelData.puzzleLevelGameRes.m_SwapSettings.m_NoMovesForTap)
		{
			// When the level sets m_NoMovesForTap, chains need two pieces; otherwise one is
			// enough.
			minChain = 2;
			return;
		}

		minChain = 1;
	}

	public void SetLastMatchPrefab(PuzzlePiece matchDefault)
	{
		if(matchDefault != null)
		{
			LastMatchPrefab = matchDefault.prefab.GetComponent<PuzzlePiece>();
		}
	}

	public void Activate()
	{
		LastCount = Count;
		// Keeps the previous match prefab when the current chain has no matching-type piece.
		LastMatchPrefab = matchPrefab ?? LastMatchPrefab;
		if (Count > 1)
		{
			// Direction of the last step, from the second-to-last piece to the last one. A single
			// piece leaves LastDir unchanged.
			LastDir = (last.coordinates - lastBack(1).coordinates).Relative();
		}
		action = eActions.activation;
		ZEventSystem.Raise(this);
	}
	public PuzzlePiece PopLast(bool bDispatchEvent = true)
	{
		if(empty) return null;

		actionPiece = pieces.PopLast();
		CheckList();
		actionPiece.Selected(false);
		action = eActions.backout;
		if(bDispatchEvent)
		{
			ZEventSystem.Raise(this);
		}

		return actionPiece;
	}
	public PuzzlePiece	PopFirst()
	{
		if(empty) return null;

		action = eActions.hit;
		actionPiece = pieces.PopFirst();
		actionPiece.Selected(false);
		ZEventSystem.Raise(this);

		return actionPiece;
	}
	public void			Add(PuzzlePiece p)
	{
		actionPiece = p;
		pieces.Add(actionPiece);
		actionPiece.Selected(true);
		CheckList();
		action = eActions.add;
		ZEventSystem.Raise(this);
	}
	public void			Clear()
	{
		// Each PopLast raises its own backout event before the final reset event.
		while(!empty)
		{
			PopLast();
		}
		CheckList();

		actionPiece = null;
		action = eActions.reset;
		isValidMove = false;

		ZEventSystem.Raise(this);
	}

	public void SetLastHoverPiece( PuzzlePiece pPiece )
	{
		m_pLastHoverPiece = pPiece;
	}


	public void CompleteAndClear()
	{
		// The complete event is raised while the chain is still full. The pieces are then popped
		// without events, and one reset event follows.
		action = eActions.complete;
		ZEventSystem.Raise(this);

		while (!empty)
		{
			PopLast(false);
		}
		CheckList();

		actionPiece = null;
		action = eActions.reset;
		isValidMove = false;

		ZEventSystem.Raise(this);
	}

	public bool qualifyingChain
	{
		// With minChain 2, a single piece qualifies only if it triggers on a chain of one.
		get { return empty ? false : Count >= minChain || first.IsTriggerOnChainOne; }
	}

	void CheckList()
	{
		matchPrefab = null;
		for(int n = 0; n < pieces.Count; n++)
		{
			var indexPiece = pieces[n];
			if(indexPiece.IsMatchingType)
			{
				matchPrefab = indexPiece.prefab.GetComponent<PuzzlePiece>();
				break;
			}
		}
	}
}
