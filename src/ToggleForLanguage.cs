/*
 * On Start, activates each listed object whose m_LanguageCode equals the application's language
 * code and deactivates the others; if none matched, the first entry with an empty code and an
 * object is switched on as the fallback.
 */
using UnityEngine;
using System.Collections.Generic;

public class ToggleForLanguage : MonoBehaviour
{		
	public List<ObjectInfo> m_MutualExclusionObjectInfoList = new List<ObjectInfo>();
	
	[System.Serializable]
	public class ObjectInfo
	{
		public GameObject   m_Object;
		public string		m_LanguageCode;
	}
	
	void Start()
	{
		bool anyToggles = false;

		foreach ( ObjectInfo pObjInfo in m_MutualExclusionObjectInfoList ) {
			bool bMatch = ( pObjInfo.m_LanguageCode == zApplication.instance.languageCode );
			// A null object is skipped, but its entry can still count as a match, and that match
			// suppresses the fallback.
			if ( pObjInfo.m_Object != null ) {
				pObjInfo.m_Object.SetActive( bMatch );
			}

			if ( bMatch ) {
				anyToggles = true;
			}
		}

		// if no toggles were found look for an empty string lang code, which is the default
		if ( !anyToggles ) {
			foreach ( ObjectInfo pObjInfo in m_MutualExclusionObjectInfoList ) {
				if ( pObjInfo.m_LanguageCode == string.Empty && pObjInfo.m_Object != null ) {
					pObjInfo.m_Object.SetActive( true );
					anyToggles = true;
					break;
				}
			}
		}
	}
}
