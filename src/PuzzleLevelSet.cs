using System;
using System.Collections.Generic;

/// <summary>
/// One chapter of the main game: its levels in order, found in the set's resources, and the
/// quests played at the gate after its last level.
/// </summary>
[Serializable]
public class PuzzleLevelSet
{
	[Serializable]
	public class Level
	{
		public string m_Puzzle;					// puzzle name in the set's resources
		public bool m_FTUE;						// the level teaches something
		public List<string> m_FTUEPowerups;		// powerups the level's FTUE hands out
	}

	public string m_ChapterName;				// localization key
	public string m_LevelSetResources;			// Resources folder of the set's puzzles and prefabs
	public List<Level> m_Levels;
	public List<string> m_Quests;				// quest puzzle names in the set's resources

	public int m_PuzzleCount { get { return m_Levels.Count; } }
	public int m_QuestCount { get { return m_Quests != null ? m_Quests.Count : 0; } }

	public string CalcPuzzlePath(string sPuzzle)
	{
		return m_LevelSetResources + "/" + sPuzzle;
	}
}
