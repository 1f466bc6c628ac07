/*
 * Indexes post-game animation definitions by theme and picks a prefab to show after a level, based
 * on star count and level number. Load builds the theme dictionary and then merges an asset loaded
 * from a path named by config. Merge replaces entries by theme, keeps their played flag, and
 * rebuilds the debug menu. GetRandomPrefab prefers animations that have not played yet and resets
 * the played flags when none remain. Test settings or debug toggles can override the pick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Carries a prefab name and per-actor data keyed by ID; the dictionary is created on the first
/// AddActorInfo call.
/// </summary>
public class CutsceneAnimInfo
{
	public string m_sPrefabName;
	public class ActorInfo
	{
		public object m_pHeadUserOrPrefab; //holder for the ZUser or zFriend to pass to actors
		public GameObject m_pBodyPrefab;
		public string m_sHeadAccessory; //holder for '@7' scriptable selector patemer for the friend head
	}

	public System.Collections.Generic.List<object> m_pFriendActorHeadInfoList;
	private Dictionary<string, ActorInfo> m_pFriendActorInfoDictionary;
	
	/// <summary>
	/// Adding under an existing ID overwrites the earlier entry rather than throwing.
	/// </summary>
	public void AddActorInfo(string sID, ActorInfo pInfo)
	{
		if(m_pFriendActorInfoDictionary == null)
			m_pFriendActorInfoDictionary = new Dictionary<string, ActorInfo>();
		
		m_pFriendActorInfoDictionary[sID] = pInfo;
	}
	/// <summary>
	/// Returns null when the ID is unknown or when nothing has been added yet.
	/// </summary>
	public ActorInfo GetActorInfo(string sID)
	{
		ActorInfo pVal = null;

		if(m_pFriendActorInfoDictionary != null)
			m_pFriendActorInfoDictionary.TryGetValue(sID, out pVal);

		return pVal;
	}

	/// <summary>
	/// Requires an earlier AddActorInfo call, because the dictionary is only created there.
	/// </summary>
	public List<ActorInfo> GetAllActorInfo()
	{
		List<ActorInfo> pList = new List<ActorInfo>();

		foreach(KeyValuePair<string, ActorInfo> pInfo in m_pFriendActorInfoDictionary)
		{
			pList.Add(pInfo.Value);
		}

		return pList;
	}

}


public class PostGameAnims : SimpleRes<PostGameAnims>, CDNImportable, SimpleRes<PostGameAnims>.LoadSave
{
	private const string baseResourcePath = "WinLoseAnims/";
	private const string debugMenuPath = "Puzzle/PostGameAnims/";

	public List<PostGameAnim> m_PostGameAnims = null;
	
	/// <summary>
	/// Built by Load; Merge, GetRandomPrefab and the debug menu all read it, so Load must run
	/// first.
	/// </summary>
	private Dictionary<string, PostGameAnim> m_AnimsByTheme = null;

	public static PostGameAnims Get
	{
		get
		{
			if(instance == null)
			{
				LoadInstance(baseResourcePath + "PostGameAnims");
			}
			return instance;
		}
	}

	public void Load()
	{
		m_AnimsByTheme = new Dictionary<string, PostGameAnim>();
		foreach(PostGameAnim anim in m_PostGameAnims)
		{
			// Add throws on a duplicate theme, so themes in the serialized list must be unique;
			// duplicates from a merged asset replace entries instead.
			m_AnimsByTheme.Add(anim.theme, anim);
		}

		// Check for remote config updates.
		PostGameAnims fromCDN = Prefabber.Load<PostGameAnims>("@" + GameConfig.getValue<string>("PostGameAnimsAssetBundle", "postgameanims") + "/PostGameAnims");
		if(fromCDN != null)
			Merge(fromCDN);
	}

	public void Save()
	{}

	/// <summary>
	/// Merges this imported object into the shared instance, not into itself.
	/// </summary>
	public void Import()
	{
		Get.Merge(this);
	}

	public void Merge(PostGameAnims anims)
	{
		foreach(PostGameAnim anim in anims.m_PostGameAnims)
		{
			if(!m_AnimsByTheme.ContainsKey(anim.theme))
			{
				m_AnimsByTheme.Add(anim.theme, anim);
			}
			else
			{
				// Carrying the played flag over stops a replaced theme from counting as fresh in
				// GetRandomPrefab.
				anim.hasPlayed = m_AnimsByTheme[anim.theme].hasPlayed;
				m_AnimsByTheme[anim.theme] = anim;
			}
		}

		ResetDebugMenuEntries(0);
	}

	/// <summary>
	/// stars indexes m_PrefabNames directly, so it must be within the list's element count.
	/// </summary>
	GameObject LoadAnim(PostGameAnim anim, int stars)
	{
		string prefabname = anim.m_PrefabNames[stars].prefabName;

		string filepath;
		// A name that starts with '@' is used as the whole path; any other name gets the
		// WinLoseAnims/ prefix, so "Foo" loads "WinLoseAnims/Foo".
		if(prefabname.Length > 0 && prefabname[0] == '@')
			filepath = string.Empty;
		else
			filepath = baseResourcePath;

		string modifiedPrefabName = GetPrefabNameWithoutPath(prefabname);
		Game.Get.ResetCurrentCutsceneAnimInfo(modifiedPrefabName);

		return Prefabber.LoadGameObject(filepath + prefabname);
	}

	/// <summary>
	/// Keeps the text after the last '/', so "a/b/c" gives "c"; a name without a slash is returned
	/// unchanged.
	/// </summary>
	private string GetPrefabNameWithoutPath(string prefabname)
	{
		string modifiedPrefabName = prefabname;
		if(modifiedPrefabName.Contains("/"))
		{
			string[] tokens = modifiedPrefabName.Split('/');
			modifiedPrefabName = tokens[tokens.Length-1];
		}

		return modifiedPrefabName;
	}

	public GameObject GetRandomPrefab(int nStars, int curLevel)
	{
		List<PostGameAnim> eligibleList = new List<PostGameAnim>();
		// First Look for one that hasn't been played.
		foreach(var anim in m_AnimsByTheme.Values)
		{
			// An animation is eligible when it is unplayed, enabled for this star count, and has
			// curLevel inside the inclusive range; level 5 fits minLevel 1 and maxLevel 10.
			if(!anim.hasPlayed && anim.m_PrefabNames[nStars].use && curLevel >= anim.minLevel && curLevel <= anim.maxLevel)
			{
				eligibleList.Add(anim);
			}
		}
		
		// If they have all been played, reset the list.
		if(eligibleList.Count == 0)
		{
			// Only animations that fit this star count and level are reset; all others keep their
			// played flag.
			foreach(var anim in m_AnimsByTheme.Values)
			{
				if(anim.m_PrefabNames[nStars].use && curLevel >= anim.minLevel && curLevel <= anim.maxLevel)
				{
					anim.hasPlayed = false;
					eligibleList.Add(anim);
				}
			}
		}
		
		// Choose the item from the eligible list.
		GameObject prefab = null;
		PostGameAnim theAnim = AIUtils.RandomElement(eligibleList);
		if(theAnim != null)
		{
			prefab = LoadAnim(theAnim, nStars);
			// Marking it as played keeps it out of later picks until the pool resets.
			theAnim.hasPlayed = true;
		}

		// Debug code to load a postGameAnim from TestSettings
		if(!string.IsNullOrEmpty(TestSetup.get.m_PostGameAnimPrefab))
		{
			bool prefabNotFound = false;
			// Search for this anim and make it available
			foreach(var anim in m_AnimsByTheme.Values)
			{
				// Every star slot is searched, and a later match overwrites an earlier one.
				for(int i=0; i<anim.m_PrefabNames.Count; i++)
				{
					string prefabname = anim.m_PrefabNames[i].prefabName;
					string modifiedPrefabName = GetPrefabNameWithoutPath(prefabname);
					if(modifiedPrefabName == TestSetup.get.m_PostGameAnimPrefab)
					{
						prefabNotFound = true;
						prefab = LoadAnim(anim, i);
						theAnim.hasPlayed = false;
						anim.hasPlayed = true;
					}
				}
			}
		}
		
		// The first animation whose debug toggle is on for this star count's prefab name replaces
		// the pick.
		if(DebugMenu.GetBool(debugMenuPath + "Override", false))
		{
			foreach(var anim in m_AnimsByTheme.Values)
			{
				if(DebugMenu.GetBool(debugMenuPath + anim.m_PrefabNames[nStars].prefabName, false))
				{
					anim.hasPlayed = true;
					theAnim.hasPlayed = false;
					prefab = LoadAnim(anim, nStars);
					break;
				}
			}
		}

		return prefab;
	}

	/// <summary>
	/// The int parameter only matches the debug action signature and is ignored.
	/// </summary>
	private static void ResetDebugMenuEntries(int dummy)
	{
		DebugMenu.RemoveStartsWith(debugMenuPath);
		instance.AddDebugMenuEntries();
	}

	public void AddDebugMenuEntries()
	{
		DebugMenu.AddBool(debugMenuPath + "Override", false);
		DebugMenu.AddAction(debugMenuPath + "CaptureScreenshots", CaptureScreenshots);
		DebugMenu.AddAction(debugMenuPath + "Reset", ResetDebugMenuEntries);
		// Only prefab names with use set get a toggle, the same flag the Override check relies on.
		foreach(var anim in m_AnimsByTheme.Values)
		{
			foreach(var prefabName in anim.m_PrefabNames)
			{
				if(prefabName.use)
				{
					DebugMenu.AddBool(debugMenuPath + prefabName.prefabName, false);
				}
			}
		}
	}

	public string[] GetPrefabNames()
	{
		int count = 0;
		// Holds four slots per theme and is trimmed to the used count, so two themes with three
		// enabled names give a three-element array.
		string[] names = new string[m_AnimsByTheme.Count * 4];
		foreach(var anim in m_AnimsByTheme.Values)
		{
			for(int i = 0; i<4; i++)
			{
				if(anim.m_PrefabNames[i].use)
				{
					names[count] = anim.m_PrefabNames[i].prefabName;
					++count;
				}
			}
		}
		string[] results = new string[count];
		System.Array.Copy(names, results, count);
		return results;
	}

	private static void CaptureScreenshots(int nDummy)
	{
		TestPostGameAnims.CaptureScreenshots();
	}
}
