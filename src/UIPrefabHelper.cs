/*
 * Builds UI children from prefab/marker pairs. Build can first clear each marker, then adds every
 * prefab under its marker on the marker's layer and returns the last one built, or null if none
 * were built.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class UIPrefabMarker
{
	public GameObject m_Prefab = null;
	public GameObject m_Marker = null;
}

public class UIPrefabHelper : MonoBehaviour
{
	public List<UIPrefabMarker> prefabMarkers = new List<UIPrefabMarker>();
	
	public void Clear()
	{
		if( prefabMarkers != null )
		{
			foreach( UIPrefabMarker prefabMarker in prefabMarkers )
			{
				if( prefabMarker != null )
				{
					UIGlobal.DestroyChildren( prefabMarker.m_Marker );
					
					// Unparent any unwanted children
					if( prefabMarker.m_Marker != null )
					{
						Transform m_Marker_t = prefabMarker.m_Marker.transform;
						if( m_Marker_t != null )
						{
							// Anything DestroyChildren leaves under the marker is detached, so the
							// loop runs until childCount is zero.
							while( m_Marker_t.childCount > 0 )
							{
								Transform child = m_Marker_t.GetChild( 0 );
								if( child != null )
								{
									child.parent = null;
								}
							}
						}
					}
				}
			}
		}
	}

	public GameObject Build( bool bClear = true )
	{
		GameObject go = null;
		
		if( bClear )
		{
			Clear();
		}

		if( prefabMarkers != null )
		{
			foreach( UIPrefabMarker prefabMarker in prefabMarkers )
			{
				if( prefabMarker != null )
				{
					GameObject childGO = NGUITools.AddChild( prefabMarker.m_Marker, prefabMarker.m_Prefab );
					NGUITools.SetLayer( childGO, prefabMarker.m_Marker.layer );
					
					go = childGO;
				}
			}
		}
		
		return go;
	}
}
