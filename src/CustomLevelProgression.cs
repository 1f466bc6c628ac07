/*
 * Holds the ordered list of custom levels and the rules connecting them. On Awake it numbers each
 * level, turns its required-levels text into zero-based indexes and copies type, name, objective
 * and star scores from the loaded puzzle. It then pads the available event's level progress so
 * every level has an entry. Unlock checks and the chef's current-level search both read stars from
 * that progress list. The JSON methods merge level settings in by 1-based index and write them out
 * in list order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using DarkTonic.MasterAudio;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CustomLevelProgression : MonoBehaviour
{
	public string defaultBackground;
	public bool resetProgressOnLoss;
    public List<CustomLevelInfo> levelList;

    void Awake()
    {
		BuildLevelInfo();
		BuildLevelProgress();
    }

	public static PuzzleLevel LoadPuzzle(CustomLevelInfo levelInfo)
	{
		return LoadPuzzle(levelInfo.levelPath);
	}

	public static PuzzleLevel LoadPuzzle(string sLevelPath)
	{
        PuzzleLevel puzzle = Prefabber.Load<PuzzleLevel>(sLevelPath);
		return puzzle;
	}

	void BuildLevelInfo()
	{
		for(int i=0; i<levelList.Count; i++)
		{
            var levelInfo = levelList[i];
            levelInfo.levelIndex = i;

			levelInfo.requiredLevelList = new List<int>();
			BuildRequiredLevels(levelInfo.requiredLevels, levelInfo.requiredLevelList);

            var puzzle = LoadPuzzle(levelInfo.levelPath);

            // Only the first collectible sets the type. The customer count is kept only when there
            // is exactly one collectible, otherwise it is 0.
            levelInfo.type = puzzle.m_Collectibles.Count > 0 ? puzzle.m_Collectibles[0].m_Type : PuzzleLevel.CollectibleRequirement.CTypes.None;
            levelInfo.customerCount = puzzle.m_Collectibles.Count == 1 ? puzzle.m_Collectibles[0].combinedCustomers : 0;
            levelInfo.displayName = puzzle.m_DisplayName;
            
			levelInfo.objective = puzzle.m_Objective;

            levelInfo.starScores = new List<int>(puzzle.m_StarScores);
		}
	}

	void BuildLevelProgress()
	{
		GameEvent availableEvent = GameEventManager.get.availableEvent;

		List<LevelProgress> progressList = availableEvent.m_Progress.levels;
		List<CustomLevelInfo> levels = levelList;
		// Existing progress is kept; entries are added only for levels past its current length.
		for(int i=progressList.Count; i<levels.Count; i++)
		{
			progressList.Add(new LevelProgress());
		}
	}

	/// <summary>
	/// A level counts as completed when it has at least one star. Out-of-range levels are locked
	/// and levels with no requirements are open. Otherwise requireAny needs one completed
	/// requirement and the default needs all of them. Example: requiring levels 2 and 3 with only
	/// level 2 starred unlocks under requireAny but not otherwise.
	/// </summary>
	public bool CalcIsUnlocked(int nLevel, List<LevelProgress> progressList)
	{
		if(nLevel >= levelList.Count)
		{
			return false;
		}

		CustomLevelInfo levelInfo = levelList[nLevel];
		List<int> requiredLevelList = levelInfo.requiredLevelList;
		
		if(requiredLevelList.Count == 0)
		{
			return true;
		}
		
		int nCompletedLevelCount = 0;
		foreach(int nLevelIndex in requiredLevelList)
		{
			LevelProgress progress = progressList[nLevelIndex];
			if(progress.stars > 0)
			{
				nCompletedLevelCount++;
			}
		}
		if(levelInfo.requireAny)
		{
			return nCompletedLevelCount > 0;
		}

		return nCompletedLevelCount == requiredLevelList.Count;
	}

	/// <summary>
	/// Depth-first search through requirements. A starred goal ends the search, with nCurrLevel set
	/// to it and nNextLevel left as passed in, which in the recursion is the level that required
	/// it. Otherwise each requirement is searched one deeper, and the shallowest success wins, the
	/// first on ties. Example: index 4 requires 2 and 3, and only 2 has stars, giving curr 2, next
	/// 4, depth 1. Returns false when no chain reaches a starred level.
	/// </summary>
	public bool CalcCurrLevel(int nGoalIndex, List<LevelProgress> progressList, ref int nCurrLevel, ref int nNextLevel, ref int nDepth)
	{
		if(progressList[nGoalIndex].stars > 0)
		{
			nCurrLevel = nGoalIndex;
			return true;
		}

		CustomLevelInfo levelInfo = levelList[nGoalIndex];

		int nBestCurr = -1;
		int nBestNext = -1;
		int nBestDepth = -1; 
		foreach(int nLevelIndex in levelInfo.requiredLevelList)
		{
			int nCurr = -1;
			int nNext = nGoalIndex;
			int nRequireDepth = nDepth+1;

			bool bResult = CalcCurrLevel(nLevelIndex, progressList, ref nCurr, ref nNext, ref nRequireDepth);
			if(bResult)
			{
				if(nBestDepth < 0 || nRequireDepth < nBestDepth)
				{
					nBestDepth = nRequireDepth;
					nBestCurr = nCurr;
					nBestNext = nNext;
				}
			}
		}
		if(nBestDepth >= 0)
		{
			nDepth = nBestDepth;
			nCurrLevel = nBestCurr;
			nNextLevel = nBestNext;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Splits on commas, drops empty and non-numeric tokens, and converts 1-based numbers to
	/// 0-based indexes. For example, "1,3" adds 0 and 2, while null or empty text adds nothing.
	/// </summary>
	public static void BuildRequiredLevels(string sRequiredLevels, List<int> requiredLevelList)
	{
		string[] tokens = (sRequiredLevels != null ? sRequiredLevels : string.Empty).Split(",".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
		foreach(string token in tokens)
		{
			int nLevel = -1;
			if(int.TryParse(token, out nLevel))
			{
				nLevel--;
				requiredLevelList.Add(nLevel);
			}
		}
	}

	public static SOList BuildLevelEndAnalytics(PuzzleRoundOverEvent e, CustomLevelInfo levelInfo, int nFailureCount)
	{
        int nLevelIndex = levelInfo.levelIndex;
        var progressEvent = e.puzzle.progressEvent;
        var moveEvent = e.puzzle.movesEvent;
        var puzzleLevelData = e.puzzle.puzzleLevelData;
        SOList table = new SOList();

        table.Add("v", nLevelIndex+1);
		table.Add("tags", puzzleLevelData.tags);
		table.Add("pid", puzzleLevelData.pID);

        // puzzle end state
        table.Add("stars", progressEvent.starLevel);
        table.Add("score", progressEvent.score);

        // puzzle player choices
        table.Add("failed_count", nFailureCount);
        table.Add("move_count", moveEvent.moveCount);
        table.Add("chain_longest", moveEvent.ChainMax);
        table.Add("chain_avg", moveEvent.ChainAvg);
        table.Add("choices_max", moveEvent.potentialMatchesMax);
        table.Add("choices_avg", moveEvent.potentialMatchesAvg);
        table.Add("seconds", moveEvent.timeElapsed);

        // custom puzzle data
        table.Add("coin_value_spent", progressEvent.coinValueSpent);
        table.Add("purchasecents", progressEvent.totalPurchaseCents);
        table.Add("assistance_percent", e.puzzle.puzzleAssistance.assistancePercent);

        // player assist data
        table.Add("move_with_hint", moveEvent.moveWithHint);
        table.Add("taps", moveEvent.tapCount);
		table.Add("merges", moveEvent.mergeCount);
		table.Add("cascade_matches", moveEvent.cascadeMatches);

        // Adds one count per match type for the first eight EMatchType values, keyed by the enum
        // name.
        for (int i = 0; i < 8; i++)
        {
            MatchThree.EMatchType type = (MatchThree.EMatchType)i;
            table.Add(type.ToString(), moveEvent.matchTypeCount[i]);
        }

        return table;
	}

	/// <summary>
	/// Missing keys keep their current values. Each entry's levelIndex is 1-based; entries without
	/// one, below 1 or not tables are skipped. The list grows with blank levels up to that index,
	/// so levelIndex 3 on a one-level list adds two.
	/// </summary>
	public void FromJSON(Hashtable progressionTable)
	{
		JSONHelper.TryGetString(progressionTable, "defaultBackground", ref defaultBackground);
		JSONHelper.TryGetBool(progressionTable, "resetProgressOnLoss", ref resetProgressOnLoss);
	
		ArrayList levelsData = null;
		JSONHelper.TryGetArray(progressionTable, "levelList", ref levelsData);
		if(levelsData == null)
		{
			return;
		}

		for(int i=0; i<levelsData.Count; i++)
		{
			Hashtable itemData = levelsData[i] as Hashtable;
			if(itemData == null)
			{
				continue;
			}

			int nLevelIndex = -1;
			JSONHelper.TryGetInt(itemData, "levelIndex", ref nLevelIndex);
			if(nLevelIndex >= 1)
			{
				nLevelIndex--;

				while(levelList.Count <= nLevelIndex)
				{
					levelList.Add(new CustomLevelInfo());
				}

				CustomLevelInfo levelInfo = levelList[nLevelIndex];
				levelInfo.FromJSON(itemData);
			}
		}
	}

	/// <summary>
	/// Writes every level in list order; CustomLevelInfo.ToJSON writes no index, so position
	/// carries the order.
	/// </summary>
	public void ToJSON(Hashtable table)
	{
		table["defaultBackground"] = defaultBackground;
		table["resetProgressOnLoss"] = resetProgressOnLoss;
		
		ArrayList levelsData = new ArrayList();
		foreach(CustomLevelInfo levelInfo in levelList)
		{
			Hashtable arrayTable = new Hashtable();

			levelInfo.ToJSON(arrayTable);

			levelsData.Add(arrayTable);
		}

		table["levelList"] = levelsData;
	}
}
