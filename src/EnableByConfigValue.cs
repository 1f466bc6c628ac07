/*
 * On start, shows or hides each listed object by comparing a boolean GameConfig value (false when
 * missing) with m_IsSet. It acts only if the config has loaded and the key is non-empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnableByConfigValue : MonoBehaviour
{
	[System.Serializable]
	public class ConfigSet
	{
		public GameObject m_GameObject;
		public string m_Key;
		public bool m_IsSet;
	}
	public List<ConfigSet> m_Configs;

	void Start()
	{
		foreach (ConfigSet oSet in m_Configs)
		{
			if (!string.IsNullOrEmpty(oSet.m_Key) && GameConfig.isLoaded)
			{
				bool bVisible = GameConfig.getValue(oSet.m_Key, false);
				// The object is active when the two match: m_IsSet false and a false value shows
				// it.
				UIGlobal.setActiveSafe(oSet.m_GameObject, oSet.m_IsSet == bVisible);
			}
		}
	}
}
