/*
 * Maps puzzle piece mod types to child objects: ActivateType shows the first entry whose type
 * matches, and disabling this component hides every listed object.
 */
using System.Collections.Generic;
using UnityEngine;

public class FrostingReplaceEffect : MonoBehaviour 
{
	[System.Serializable]
	public class TypeToObject
	{
		public PuzzlePieceMod.eTypes m_ModType;
		public GameObject m_Object;
	}

	public List<TypeToObject> m_ReplaceTypeChildren;

	public void ActivateType(PuzzlePieceMod.eTypes type)
	{
		for (int i = 0; i < m_ReplaceTypeChildren.Count; ++i)
		{
			if (m_ReplaceTypeChildren[i].m_ModType == type)
			{
				// Later entries with the same type stay hidden.
				m_ReplaceTypeChildren[i].m_Object.SetActive(true);
				return;
			}
		}
	}
	
	void OnDisable()
	{
		for (int i = 0; i < m_ReplaceTypeChildren.Count; ++i)
		{
			m_ReplaceTypeChildren[i].m_Object.SetActive(false);
		}
	}
}
