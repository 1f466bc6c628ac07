/*
 * Serializable data for one themed post-game animation: its level range, prefab names per star
 * slot with a use flag, and a played flag.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class StarPrefabNames
{
	public bool use;
	public string prefabName;
}

[System.Serializable]
public class PostGameAnim
{
	public string theme;
	public int minLevel;
	public int maxLevel;
	public List<StarPrefabNames> m_PrefabNames = new List<StarPrefabNames>(4);

	public bool hasPlayed { get; set; }
}
