/*
 * Tracks the move budget and per-round statistics of a puzzle round and raises itself as an event
 * each time the move state changes. When it is built, it subscribes through a ZEventBank to
 * move-complete, round-start and piece-destroyed events. FinalizeRound drops those subscriptions
 * and reports the end of the round. Moves used are the recorded qualifying chains plus a one-move
 * bump from IncMoveCount, which the next completed move clears. That sum is capped at the allowed
 * total.
 */
using MatchThree;
using System.Collections.Generic;
using UnityEngine;

public class PuzzleMovesEvent : ZGameEvent
{
	public PuzzleMovesEvent(PuzzleLevel puzzleLevel)
	{
		isTimedPuzzle = puzzleLevel.isTimed;
		timeStart = Time.time;
		// The budget starts at 70 for every level, and AddMoves or BuyMoves change it afterwards.
		movesAllowed = 70;
		moveWithHint = 0;
		tapCount = 0;
		mergeCount = 0;
		matchTypeCount = new int[8];
		cascadeMatches = 0;
		chainMoves = new List<PuzzleMoveCompleteEvent>(50);
		powerupsUsed = new List<Powerup>();

		m_EventBank = new ZEventBank(
			ZEventBank.Listener<PuzzleMoveCompleteEvent>(OnPuzzleMoveCompleteEvent),
			ZEventBank.Listener<PuzzleRoundStartEvent> (OnPuzzleRoundStartEvent ),
			ZEventBank.Listener<PuzzlePieceDestroyed>  (OnPuzzlePieceDestroyed  )
		);

		// Raising after subscribing lets listeners see the starting state.
		ZEventSystem.Raise(this);
	}

	public float						timeStart					{ get; private set; }
	public float						timeElapsed					{ get { return Time.time - timeStart; } }
	public int							movesAllowed				{ get; private set; }
	public int							movesBought					{ get; private set; }
	public int							movesBoughtThisTransaction	{ get; private set; }
	public List<PuzzleMoveCompleteEvent>	chainMoves					{ get; private set; }
	public int							movesLeft					{ get { return movesAllowed - moveCount; } }
	/// <summary>
	/// The cap keeps moves used from exceeding the budget. With 70 allowed, 70 chains and a bump of
	/// 1, moveCountRaw is 71, moveCount is 70 and movesLeft is 0.
	/// </summary>
	public int							moveCount					{ get { return Mathf.Min(moveCountRaw, movesAllowed); } }
	public int							moveCountRaw				{ get { return chainMoves.Count + m_nMoveBump; } }
	public int							moveWithHint				{ get; private set; }
	public int							tapCount					{ get; private set; }
	public int							mergeCount					{ get; private set; }
	public int[]						matchTypeCount				{ get; private set; }
	public int							cascadeMatches				{ get; private set; }
	/// <summary>
	/// Max(1, …) avoids dividing by zero; 35 moves used out of 70 gives 0.5.
	/// </summary>
	public float						percentComplete				{ get { return Mathf.Clamp01((float)moveCount / (float)Mathf.Max(1, movesAllowed)); } }
	public bool							outOfMoves					{ get { return movesLeft <= 0; } }
	public bool							roundIsFinal				{ get; private set; }
	public bool							roundStarted				{ get; private set; }
	public int							piecesRemoved				{ get; private set; }
	public int							piecesScored				{ get; private set; }
	public int							customersServed				{ get; private set; }
	public bool							isTimedPuzzle				{ get; private set; }
	public int							m_nMoveBump					{ get; private set; }

	public void FinalizeRound()
	{
		// The guard makes repeated calls raise the round-over event and update leaderboards only
		// once.
		if(!roundIsFinal)
		{
			roundIsFinal = true;
			m_EventBank.RemoveAll();
			ZEventSystem.Raise(new PuzzleRoundOverEvent(Puzzle.get));
			GameMetaPlatform.instance.IncrementLeaderboardWithSaveData(GameMetaPlatform.Leaderboard.TotalPieces, piecesScored, true);
			GameMetaPlatform.instance.RequestLeaderboardReport(GameMetaPlatform.Leaderboard.TotalCustomers);
		}
	}

	public List<Powerup>	powerupsUsed { get; private set; }
	public void AddPowerupUse(PowerupInventoryEvent.Inventory inv)
	{
		powerupsUsed.Add(inv.getPowerup);
	}

	public void BuyMoves(int nMoves)
	{
		movesBought++;
		// Nonzero only during AddMoves, so listeners of the raise inside it can see how many moves
		// were just bought.
		movesBoughtThisTransaction = nMoves;
		AddMoves(nMoves);
		movesBoughtThisTransaction = 0;
	}
	public void AddMoves(int nAdj, bool bSilent = false)
	{
		movesAllowed += nAdj;

		if(!bSilent)
		{
			ZEventSystem.Raise(this);
		}
	}

	void OnPuzzlePieceDestroyed(PuzzlePieceDestroyed e)
	{
		switch (e.type)
		{
			// Burned pieces are not counted as removed; every other destroy type is.
			case PuzzlePieceDestroyed.types.burned: break;
			default: piecesRemoved++; break;
		}
	}

	void OnPuzzleRoundStartEvent(PuzzleRoundStartEvent e)
	{
		roundStarted = true;
	}
	void OnPuzzleMoveCompleteEvent(PuzzleMoveCompleteEvent e)
	{
		Puzzle.get.m_ScoreHandler.checkNoPending();
		// A completed move replaces the provisional bump, so the move is not counted twice.
		m_nMoveBump = 0;

		if(e.chainQualified)
		{
			chainMoves.Add(e);
		}

		ZEventSystem.Raise(this);
	}

	/// <summary>
	/// This sets the bump rather than adding to it, so several calls before the next completed move
	/// still count as one move.
	/// </summary>
	public void IncMoveCount()     { m_nMoveBump = 1; ZEventSystem.Raise(this); }
	public void IncTapCount()     { tapCount++; }
	public void IncMergeCount()     { mergeCount++; }
	public void IncMoveWithHint() { moveWithHint++; }
	public void IncMatchTypeCount(EMatchType eType) { if (eType != EMatchType.None) { matchTypeCount[(int)eType]++; } }
	public void IncCascadeMatches() { cascadeMatches++; }
	public void AddPieceScored(int nAdd) { if( nAdd > 0 ) { piecesScored += nAdd; } }

	public int	ChainMax
	{
		get
		{
			return max(me => me.chainLength);
		}
	}
	public float	ChainAvg
	{
		get
		{
			return avg(me => me.chainLength);

		}
	}
	public int	potentialMatchesMax
	{
		get
		{
			return max(me => me.potentialMatches);
		}
	}
	public float	potentialMatchesAvg
	{
		get
		{
			return avg(me => me.potentialMatches);
		}
	}

	/// <summary>
	/// The maximum starts at 0, so it is 0 when no chains have been recorded.
	/// </summary>
	int max(System.Func<PuzzleMoveCompleteEvent, int> func)
	{
		int nMax = 0;
		chainMoves.ForEach(me => nMax = Mathf.Max(func.Invoke(me), nMax));
		return nMax;
	}
	float avg(System.Func<PuzzleMoveCompleteEvent, int> func)
	{
		// Divides by moveCount rather than the chain count, so a pending bump changes the result:
		// a sum of 12 over 3 chains with a bump of 1 gives 12 / 4 = 3.0.
		if(moveCount == 0) return 0.0f;
		int nSum = 0;
		chainMoves.ForEach(me => nSum += func.Invoke(me));
		return (float)nSum / (float)moveCount;
	}

	ZEventBank	m_EventBank;
}
