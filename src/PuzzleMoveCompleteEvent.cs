/*
 * Event describing one finished move: its chain length, whether the chain qualified, and a running
 * total that listeners add score to. SetChainScore takes a snapshot of the total so far, and
 * postScore is what was added after that snapshot.
 */
using UnityEngine;

public class PuzzleMoveCompleteEvent : ZGameEvent
{
	public PuzzleMoveCompleteEvent(int nChainLength, bool bQualifiedChain, int nPotentialMatches = 0)
	{
		chainLength = nChainLength;
		chainQualified = bQualifiedChain;
		specialMultiplier = 1.0f;
		potentialMatches = nPotentialMatches;
	}

	public int	potentialMatches { get; private set; }
	public int  chainLength { get; private set; }
	public bool chainQualified { get; private set; }
	public int  moveTotalScore { get; private set; }
	public int  chainScore { get; private set; }
	public int  postScore { get { return moveTotalScore - chainScore; } }
	public float specialMultiplier { get; private set; }

	public void AdjustSpecialMultiplier(float fAdjust)
	{
		// Adjustments multiply together: 0.5 and then 0.2 give 1.0 × 1.5 × 1.2 = 1.8.
		specialMultiplier *= (1.0f + fAdjust);
	}
	public void SetChainScore()
	{
		chainScore = moveTotalScore;
	}
	public void AddScore(int nScore)
	{
		moveTotalScore += nScore;
	}
}
