using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The main game's levels: the level sets (chapters) in order. Levels are counted across all
/// sets from 0. On the map every level is a node, and a set with quests adds a gate node after
/// its last level.
/// </summary>
public class PuzzleLevelGame : ScriptableObject
{
	public List<PuzzleLevelSet> m_PuzzleLevelSets;

	/// <summary>
	/// The asset loaded last; null until one is loaded.
	/// </summary>
	public static PuzzleLevelGame instance { get; private set; }

	void OnEnable()
	{
		instance = this;
	}

	public List<PuzzleLevelSet> puzzleLevelSets { get { return m_PuzzleLevelSets; } }

	public int levelCount
	{
		get
		{
			int nCount = 0;
			foreach (PuzzleLevelSet set in m_PuzzleLevelSets)
			{
				nCount += set.m_PuzzleCount;
			}
			return nCount;
		}
	}

	/// <summary>
	/// The set holding the level; levels past the end belong to the last set.
	/// </summary>
	public int getLevelSetIndex(int nLevelIndex)
	{
		int nFirst = 0;
		for (int i = 0; i < m_PuzzleLevelSets.Count; i++)
		{
			nFirst += m_PuzzleLevelSets[i].m_PuzzleCount;
			if (nLevelIndex < nFirst)
			{
				return i;
			}
		}
		return m_PuzzleLevelSets.Count - 1;
	}

	public int GetFirstLevelOfSet(int nSetIndex)
	{
		int nFirst = 0;
		for (int i = 0; i < nSetIndex && i < m_PuzzleLevelSets.Count; i++)
		{
			nFirst += m_PuzzleLevelSets[i].m_PuzzleCount;
		}
		return nFirst;
	}

	public int GetLastLevelOfSet(int nSetIndex)
	{
		return GetFirstLevelOfSet(nSetIndex) + m_PuzzleLevelSets[nSetIndex].m_PuzzleCount - 1;
	}

	public PuzzleLevelSet.Level GetLevel(int nLevelIndex)
	{
		int nSet = getLevelSetIndex(nLevelIndex);
		int nInSet = nLevelIndex - GetFirstLevelOfSet(nSet);
		List<PuzzleLevelSet.Level> levels = m_PuzzleLevelSets[nSet].m_Levels;
		return (nInSet >= 0 && nInSet < levels.Count) ? levels[nInSet] : null;
	}

	/// <summary>
	/// Resources path of the level's puzzle; null for a level past the end.
	/// </summary>
	public string CalcPuzzleLevelPath(int nLevelIndex)
	{
		PuzzleLevelSet.Level level = GetLevel(nLevelIndex);
		if (level == null)
		{
			return null;
		}
		return m_PuzzleLevelSets[getLevelSetIndex(nLevelIndex)].CalcPuzzlePath(level.m_Puzzle);
	}

	#region Map nodes

	public int nodeCount
	{
		get
		{
			int nCount = 0;
			foreach (PuzzleLevelSet set in m_PuzzleLevelSets)
			{
				nCount += set.m_PuzzleCount + (set.m_QuestCount > 0 ? 1 : 0);
			}
			return nCount;
		}
	}

	public bool IsNodeValid(int nNode)
	{
		return nNode >= 0 && nNode < nodeCount;
	}

	/// <summary>
	/// The level index shown at a map node. A quest gate gives minus the index of the set's last
	/// level, the level whose quests it holds. -1 for a node past the end.
	/// </summary>
	public int GetNodeLevelIndex(int nNode)
	{
		int nLevel = 0;
		foreach (PuzzleLevelSet set in m_PuzzleLevelSets)
		{
			if (nNode < set.m_PuzzleCount)
			{
				return nLevel + nNode;
			}
			nNode -= set.m_PuzzleCount;
			nLevel += set.m_PuzzleCount;

			if (set.m_QuestCount > 0)
			{
				if (nNode == 0)
				{
					return -(nLevel - 1);
				}
				nNode--;
			}
		}
		return -1;
	}

	#endregion
}
