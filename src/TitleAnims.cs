using System.Collections.Generic;
using UnityEngine;

// This is a big data container for information about each title animation: how many
// chefs to spawn, how long it is before returning control to the player.
//
// Also contains code for choosing a random animation to use.
public class TitleAnims : ScriptableObject
{
	[System.Serializable]
	public class AnimInfo
	{
		public string   m_PrefabName;
		public int      m_MinimumRequiredUsers;
		public float    m_FinishTime;
	}

	public List<AnimInfo>   m_AnimInfoList;

	private static TitleAnims ms_pMainResourcesInstance = null;

	/// <summary>
	/// Loads the asset once and caches it in a static field for the rest of the session.
	/// </summary>
	private static void LoadMainResource()
	{
		if ( ms_pMainResourcesInstance == null )
		{
			ms_pMainResourcesInstance = Resources.Load( "TitleAnims/TitleAnims" ) as TitleAnims;
		}
	}
	
	/// <summary>
	/// Returns a shuffled copy, so callers can reorder or trim it without touching the shared asset
	/// list.
	/// </summary>
	public static List<AnimInfo> GetRandomizedAnimInfoList()
	{
		LoadMainResource();

		// If TestSetup is overriding the title screen animation, return a list with a single entry
		if( !string.IsNullOrEmpty( TestSetup.get.m_TitleScreenAnimPrefab ) )
		{
			// An override naming a prefab that is not in the list is ignored, and the full
			// shuffled list is returned.
			foreach ( AnimInfo info in ms_pMainResourcesInstance.m_AnimInfoList )
			{
				if( info.m_PrefabName == TestSetup.get.m_TitleScreenAnimPrefab )
				{
					List<AnimInfo> ret = new List<AnimInfo>();
					ret.Add( info );
					return ret;
				}
			}
		}

		List<AnimInfo> allInfo = new List<AnimInfo>( ms_pMainResourcesInstance.m_AnimInfoList );
		AIUtils.Shuffle<AnimInfo>( allInfo );
		return allInfo;
	}
}
