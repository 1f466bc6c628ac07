/*
 * Two events: one marks the end of a round and carries the puzzle, the other marks the start and
 * carries the level.
 */
using UnityEngine;

public class PuzzleRoundOverEvent : ZGameEvent
{
	public PuzzleRoundOverEvent(Puzzle p)
	{
		puzzle = p;
	}

	public Puzzle	puzzle { get; private set; }
}

public class PuzzleRoundStartEvent : ZGameEvent
{
	public PuzzleRoundStartEvent(PuzzleLevel pl)
	{
		puzzleLevel = pl;
	}

	public PuzzleLevel	puzzleLevel { get; private set; }
}
