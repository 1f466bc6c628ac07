/*
 * Shows the objects tied to one puzzle piece mod type. Setup hides every mod object, then
 * activates each one whose type list contains the given type; disabling hides them all again.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnableByPieceMod : MonoBehaviour
{
	[System.Serializable]
	public class Mod
	{
		public List<PuzzlePieceMod.eTypes> m_Types;
		public GameObject m_Object;
	}
	public List<Mod> m_Mods;

	public void Setup(PuzzlePieceMod.eTypes eModType)
	{
		DisableAll();

		foreach(Mod mod in m_Mods)
		{
			foreach(PuzzlePieceMod.eTypes eType in mod.m_Types)
			{
				if(eType == eModType)
				{
					mod.m_Object.SetActive(true);
				}
			}
		}
	}

	void OnDisable()
	{
		DisableAll();
	}

	void DisableAll()
	{
		for(int i = 0; i < m_Mods.Count; ++i)
		{
			m_Mods[i].m_Object.SetActive(false);
		}
	}
}
