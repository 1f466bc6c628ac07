/*
 * On Start, reads a boolean from GameConfig by m_ConfigKey, falling back to m_DefaultValue, and
 * activates the listed objects whose m_Value matches it and deactivates the rest.
 */
using UnityEngine;
using System.Collections.Generic;

public class ToggleForConfigBool : MonoBehaviour
{
	public bool				m_DefaultValue;
	public string			m_ConfigKey = string.Empty;
	public List<ObjectInfo> m_MutualExclusionObjectInfoList = new List<ObjectInfo>();
	
	[System.Serializable]
	public class ObjectInfo
	{
		public GameObject   m_Object;
		public bool			m_Value;
	}
	
	void Start()
	{
		bool val = GameConfig.getValue( m_ConfigKey, m_DefaultValue );

		foreach ( ObjectInfo pObjInfo in m_MutualExclusionObjectInfoList ) {
			bool bMatch = ( pObjInfo.m_Value == val );
			pObjInfo.m_Object.SetActive( bMatch );
		}
	}
}
