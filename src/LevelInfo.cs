using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One level of the main game as the map and the puzzle see it: where it sits among the level
/// sets, its quests, and what its puzzle says (loaded on first use). A quest LevelInfo stands for
/// the quest played at the gate after the level.
/// </summary>
public class LevelInfo
{
	private PuzzleLevel m_PuzzleLevel;
	private bool m_bPuzzleLoaded;

	public LevelInfo(int nLevelIndex, bool bQuest)
	{
		PuzzleLevelGame game = PuzzleLevelGame.instance;

		levelIndex = nLevelIndex;
		isQuest = bQuest;
		levelSetIndex = game.getLevelSetIndex(nLevelIndex);
		firstLevelIndexInSet = game.GetFirstLevelOfSet(levelSetIndex);
		lastLevelIndexInSet = game.GetLastLevelOfSet(levelSetIndex);

		// The quest played is the first one not completed yet.
		activeQuest = -1;
		if (bQuest && puzzleLevelSet.m_QuestCount > 0)
		{
			int nCompleted = zCurrentUser.instance.getInt("NumQuestsCompleted", 0, UserDataStore.LocalAndServer);
			activeQuest = Mathf.Clamp(nCompleted, 0, puzzleLevelSet.m_QuestCount - 1);
		}
	}

	public int levelIndex { get; private set; }
	public int level { get { return levelIndex + 1; } }			// as the player counts
	public bool isQuest { get; private set; }
	public int activeQuest { get; private set; }					// -1 unless a quest

	public int levelSetIndex { get; private set; }
	public int firstLevelIndexInSet { get; private set; }
	public int lastLevelIndexInSet { get; private set; }

	public PuzzleLevelSet puzzleLevelSet
	{
		get { return PuzzleLevelGame.instance.puzzleLevelSets[levelSetIndex]; }
	}

	private PuzzleLevelSet.Level levelEntry
	{
		get { return PuzzleLevelGame.instance.GetLevel(levelIndex); }
	}

	public bool isLastLevelOfChapter { get { return levelIndex == lastLevelIndexInSet; } }

	/// <summary>
	/// The chapter's last level when the chapter ends in quests.
	/// </summary>
	public bool hasQuests { get { return isLastLevelOfChapter && puzzleLevelSet.m_QuestCount > 0; } }

	/// <summary>
	/// The furthest level the player has reached.
	/// </summary>
	public bool isCurrentLevel
	{
		get
		{
			ProgressTracking.Level maxLevel = Game.Get.progressTracking.maxLevel;
			return maxLevel != null && maxLevel.levelInfo.levelIndex == levelIndex;
		}
	}

	public bool isFTUE
	{
		get
		{
			PuzzleLevelSet.Level entry = levelEntry;
			return !isQuest && entry != null && (entry.m_FTUE || (entry.m_FTUEPowerups != null && entry.m_FTUEPowerups.Count > 0));
		}
	}

	public List<string> ftuePowerupIDs
	{
		get
		{
			PuzzleLevelSet.Level entry = levelEntry;
			return (entry != null && entry.m_FTUEPowerups != null) ? entry.m_FTUEPowerups : new List<string>();
		}
	}

	#region Puzzle

	/// <summary>
	/// Name of the puzzle played: the level's, or the active quest's.
	/// </summary>
	public string GetCurrentPuzzleName()
	{
		if (isQuest)
		{
			return activeQuest >= 0 ? puzzleLevelSet.m_Quests[activeQuest] : null;
		}
		PuzzleLevelSet.Level entry = levelEntry;
		return entry != null ? entry.m_Puzzle : null;
	}

	private string levelPath
	{
		get
		{
			string sPuzzle = GetCurrentPuzzleName();
			return sPuzzle != null ? puzzleLevelSet.CalcPuzzlePath(sPuzzle) : null;
		}
	}

	/// <summary>
	/// The puzzle played, loaded on first use; null when it can't be found.
	/// </summary>
	public PuzzleLevel puzzleLevel
	{
		get
		{
			if (!m_bPuzzleLoaded)
			{
				m_PuzzleLevel = Prefabber.Load<PuzzleLevel>(levelPath);
				m_bPuzzleLoaded = true;
			}
			return m_PuzzleLevel;
		}
	}

	public PuzzleLevel.CollectibleRequirement.CTypes collectibleType
	{
		get
		{
			PuzzleLevel pl = puzzleLevel;
			return (pl != null && pl.m_Collectibles.Count > 0) ? pl.m_Collectibles[0].m_Type : PuzzleLevel.CollectibleRequirement.CTypes.None;
		}
	}

	public List<int> starScores
	{
		get
		{
			PuzzleLevel pl = puzzleLevel;
			return pl != null ? new List<int>(pl.m_StarScores) : new List<int>();
		}
	}

	public string forcehint
	{
		get
		{
			PuzzleLevel pl = puzzleLevel;
			return pl != null ? pl.m_ForceHint : null;
		}
	}

	/// <summary>
	/// Stars for a score with the progress towards the next star as the fraction: with star scores
	/// 1000, 2000, 3000 a score of 1500 gives 1.5; the last star score or more gives the star count.
	/// </summary>
	public float CalcStarLevel(int nScore)
	{
		List<int> scores = starScores;
		int nPrev = 0;
		for (int i = 0; i < scores.Count; i++)
		{
			if (nScore < scores[i])
			{
				int nSpan = scores[i] - nPrev;
				return i + (nSpan > 0 ? (float)(nScore - nPrev) / nSpan : 0.0f);
			}
			nPrev = scores[i];
		}
		return scores.Count;
	}

	/// <summary>
	/// The score that earns the star level; 0 for none, the last star score past the last star.
	/// </summary>
	public int GetLowestScoreForStarLevel(int nStarLevel)
	{
		List<int> scores = starScores;
		if (nStarLevel <= 0 || scores.Count == 0)
		{
			return 0;
		}
		return scores[Mathf.Min(nStarLevel, scores.Count) - 1];
	}

	#endregion

	#region Tracking

	/// <summary>
	/// How the round is played: a quest, the furthest level, or a replay.
	/// </summary>
	public string sRoundType
	{
		get { return isQuest ? "quest" : (isCurrentLevel ? "level" : "replay"); }
	}

	/// <summary>
	/// Times the furthest level was failed so far; 0 for any other level.
	/// </summary>
	public int failCount
	{
		get { return isCurrentLevel ? LocalSaveData.getInt("FailedCurrentLevelCount") : 0; }
	}

	#endregion
}
