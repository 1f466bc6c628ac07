/*
 * Holds inspector-set objective display data and a login prefab name. GetObjectiveInfo returns the
 * first entry whose type matches, or null when none does.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameRes : MonoBehaviour
{
	[Header("Objectives")]
	public List<ObjectiveInfo>				m_ObjectiveMaterials;

	[Header("Incentivized Login")]
	public string							m_IncentivizedLoginPrefab;
	void Start () 
	{
	}

	public ObjectiveInfo GetObjectiveInfo (PuzzleLevel.CollectibleRequirement.CTypes m_ObjectiveType)
	{
		foreach (ObjectiveInfo info in m_ObjectiveMaterials)
		{
			if (info.m_Type == m_ObjectiveType)
			{
				return info;
			}
		}
		return null;
	}
	
}
