/*
 * On Start, activates each listed object whose m_EnabledForWebplayer is false and deactivates the
 * rest, since anyToggles, the value compared against, is never changed from false.
 */
using UnityEngine;
using System.Collections.Generic;

public class ToggleForWebplayer : MonoBehaviour
{
	public List<ObjectInfo> m_MutualExclusionObjectInfoList = new List<ObjectInfo>();
	
	[System.Serializable]
	public class ObjectInfo
	{
		public GameObject   m_Object;
		public bool			m_EnabledForWebplayer;
	}
	
	void Start()
	{
		bool anyToggles = false;
		
		foreach ( ObjectInfo pObjInfo in m_MutualExclusionObjectInfoList ) {
			bool bMatch = ( pObjInfo.m_EnabledForWebplayer == anyToggles );
			pObjInfo.m_Object.SetActive( bMatch );
		}
	}
}
