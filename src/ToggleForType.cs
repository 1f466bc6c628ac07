/*
 * Activates one of several alternative objects, chosen by a type string given at runtime through
 * SetSpecifiedType, and deactivates the rest. If no entry's m_Type matches, the first entry with
 * an empty type is shown instead, and the shown object is returned, or null if none.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ToggleForType : MonoBehaviour
{
	public List<ObjectInfo> m_MutualExclusionObjectInfoList = new List<ObjectInfo>();
	
	[Serializable]
	public class ObjectInfo
	{
		public GameObject   m_Object;
		public string		m_Type;
	}
	
	/// <summary>
	/// Stays empty until SetSpecifiedType runs, since nothing else toggles the objects.
	/// </summary>
	string m_SpecifiedType = string.Empty;
	
	public GameObject SetSpecifiedType( string sType )
	{
		m_SpecifiedType = sType;
		return SetupForSpecifiedType();
	}
	
	GameObject SetupForSpecifiedType()
	{
		bool anyToggles = false;
		
		GameObject toggled = null;
		foreach ( ObjectInfo pObjInfo in m_MutualExclusionObjectInfoList ) {
			if ( pObjInfo == null || pObjInfo.m_Object == null )
				continue;
			
			bool bMatch = ( pObjInfo.m_Type == m_SpecifiedType );
			pObjInfo.m_Object.SetActive( bMatch );
			
			// With duplicate matches all of them stay active and the last one is returned.
			if ( bMatch ) {
				toggled = pObjInfo.m_Object;
				anyToggles = true;
			}
		}
		
		// if no toggles were found look for an empty string type, which is the default
		if ( !anyToggles ) {
			foreach ( ObjectInfo pObjInfo in m_MutualExclusionObjectInfoList ) {
				if ( pObjInfo == null || pObjInfo.m_Object == null )
					continue;
				
				if ( pObjInfo.m_Type == string.Empty ) {
					pObjInfo.m_Object.SetActive( true );
					anyToggles = true;
					toggled = pObjInfo.m_Object;
					break;
				}
			}
		}
		
		return toggled;
	}
}
