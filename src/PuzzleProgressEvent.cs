/*
 * Holds the round's score and outcome flags and raises itself whenever the score changes. The goal
 * counts as achieved when success is forced. Otherwise the round must have been neither quit nor
 * ended by having no possible moves, and the objective must be met: all collectibles for
 * collectible rounds, or the score reaching the goal for other rounds.
 */
using MathExt;

public class PuzzleProgressEvent : ZGameEvent
{
	public bool		forceSuccess;

	public int		score { get { return m_Score; } private set { m_Score = value; } }
	public int		scoreChange { get; private set; }
	public int		scoreGoal { get { return Puzzle.get.puzzleLevelData.scoreGoal; } }
	public float	starLevel { get; private set; }

	public void AdjustScore(int nAdj)
	{
		score += nAdj;
		scoreChange = nAdj;

		float	oldLevel = starLevel;
		float	newLevel = Game.Get.selected.CalcStarLevel(score);
		int		oldLevelInt = (int)oldLevel;
		int		newLevelInt = (int)newLevel;

		// Only the whole-number part of the star level counts. Going from 1.8 to 2.3 raises one
		// event for star 2, going from 2.3 to 2.9 raises none, and going from 0.5 to 2.1 raises a
		// single event for 2.
		if(newLevelInt > oldLevelInt)
			ZEventSystem.Raise(new StarEarnedEvent(newLevelInt));

		starLevel = newLevel;

		ZEventSystem.Raise(this);
		// scoreChange is nonzero only while listeners handle the raise above.
		scoreChange = 0;
	}

	public void AdjustScoreToHitStarLevel(int nStarLevel)
	{
		int scoreForLevel = Game.Get.selected.GetLowestScoreForStarLevel(nStarLevel);

		// Never lowers a score that is already above the threshold.
		if(scoreForLevel > score)
		{
			AdjustScore(scoreForLevel - score);
		}
	}

	public bool	IsRoundOver
	{
		// Quitting on its own does not end the round here.
		get { return noPossibleFail || goalAchieved; }
	}
	public bool	goalAchieved
	{
		get { return forceSuccess || ((quitFail == false) && (noPossibleFail == false) && IsObjectiveAchieved()); }
	}

	public bool IsObjectiveAchieved()
	{
		if (Puzzle.get.puzzleLevelData.isCollectibleRound)
		{
			if (this.collectiblesAchieved)
				return true;
			else
				return false;
		}
		else
		{
			return this.scoreAchieved;
		}
	}

	public bool collectiblesAchieved
	{
		get { return Puzzle.get.puzzleLevelData.collectibleManager.complete || forceSuccess; }
	}

	public bool scoreAchieved
	{
		get { return score >= scoreGoal; }
	}

	public bool	quitFail { get; private set; }
	public void quit()
	{
		quitFail = true;
	}

	public bool	noPossibleFail { get; private set; }
	public void NoPossibleMoves()
	{
		noPossibleFail = true;
	}
	public void NoPossibleFailReset()
	{
		noPossibleFail = false;
	}

	public int	loops { get; private set; }
	public int	loopedPieces { get; private set; }
	public void AddLoop(int nPieces)
	{
		loops++;
		loopedPieces += nPieces;
	}

	public int	coinValueSpent { get; private set; }
	public void SpendCoinValue(int nCoinValue)
	{
		coinValueSpent += nCoinValue;

		if(Game.Get.selectedLevelIsCurrent)
		{
			LocalSaveData.addInt("CurrentLevelCoins", nCoinValue);
		}
	}

	public int totalPurchaseCents { get; private set; }
	public void AddPurchaseCents(int nPurchaseCents)
	{
		totalPurchaseCents += nPurchaseCents;

		if (Game.Get.selectedLevelIsCurrent)
		{
			LocalSaveData.addInt("CurrentLevelCents", nPurchaseCents);
		}
	}

	public int	movesTimeLeftAtGoalAchieved { get; private set; }
	public void OnGoalAchieved(int nMovesTimeLeft)
	{
		movesTimeLeftAtGoalAchieved = nMovesTimeLeft;
	}

	public void	BumpToOneStar()
	{
		if(!scoreAchieved)
		{
			// Raises the score exactly to the goal; a score of 340 against a goal of 500 adds 160.
			AdjustScore(scoreGoal - score);
		}
	}

	public string resultString
	{
		get
		{
			// The checks run in order, so a forced success reports Pass even after a quit, and a
			// quit outranks the other failure reasons.
			if(goalAchieved)
			{
				return "Pass";
			}
			else if(quitFail)
			{
				return "Fail_Quit";
			}
			else if(noPossibleFail)
			{
				return "Fail_NoPossible";
			}
			else if (!collectiblesAchieved)
			{
				return "Fail_IncompleteObjectives";
			}
			else if (!scoreAchieved)
			{
				return "Fail_NoStars";
			}
			else
			{
				return "Fail";
			}
		}
	}
	CObfuscatedInt	m_Score = 0;
}
