/*
 * Counts seconds played against a time limit and raises itself when either value changes. Untimed
 * puzzles get a limit of int.MaxValue, and timed ones get at least 1. Each IncTimePlayed call adds
 * one second, except while paused or during the resume delay.
 */
using MathExt;
using UnityEngine;

public class PuzzleTimerEvent : ZGameEvent
{
	public PuzzleTimerEvent(PuzzleLevel puzzleLevel)
	{
		isTimedPuzzle = puzzleLevel.isTimed;
		AdjustTimeLimit(isTimedPuzzle ? Mathf.Max(1, puzzleLevel.m_TimeLimit) : int.MaxValue);
	}

	public int timePlayed		{ get; private set; }
	public int timeLimit		{ get; private set; }
	public int timeBought		{ get; private set; }
	public void BuyTime(int nSeconds)
	{
		timeBought++;
		disableAdds = false;
		AdjustTimeLimit(nSeconds);
	}

	public void AdjustTimeLimit(int nAdj)
	{
		if(!disableAdds)
		{
			timeLimit += nAdj;
			ZEventSystem.Raise(this);
		}
	}
	public void IncTimePlayed()
	{
		if(!pause)
		{
			// With a delay of 2, the next two calls are skipped and the third adds a second.
			if((pauseResumeDelay = pauseResumeDelay - 1) < 0)
			{
				pauseResumeDelay = 0;
				timePlayed++;
				ZEventSystem.Raise(this);
			}
		}
	}

	public void	Pause()
	{
		pause = true;
	}
	public void	PauseResume(int nResumeDelay = 0)
	{
		if(pause)
		{
			pauseResumeDelay = nResumeDelay;
			pause = false;
		}
	}

	public void DisableAdds()
	{
		disableAdds = true;
		// Setting the limit to the time played makes timedOut true at once unless paused, and
		// blocks AdjustTimeLimit until BuyTime turns adds back on.
		timeLimit = timePlayed;
	}

	public bool	timedOut		{ get { return pause ? false : (timePlayed >= timeLimit); } }
	public int	timeLeft		{ get { return Mathf.Max(0, timeLimit - timePlayed); } }
	public float percentComplete
	{
		get { return Mathf.Clamp01((float)timePlayed / (float)timeLimit); }
	}
	public bool pause			{ get; private set; }
	public int pauseResumeDelay	{ get; private set; }
	public bool disableAdds		{ get; private set; }
	public bool isTimedPuzzle	{ get; private set; }
}
