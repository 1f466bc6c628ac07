/*
 * Defines the stored progress records for a timed game event, the event's configuration data, and
 * the GameEvent object that ties them together. Each progress class converts to and from a
 * Hashtable for the JSON encoder, and each has a Merge that keeps the larger or true value, so
 * local and server copies combine without losing progress. GameEvent.Parse fills configuration
 * from a server row and its embedded Data JSON, and LoadProgress then merges stored progress into
 * m_Progress. ActivateEvent and StartEvent later build the strings, rewards and progression from
 * the saved Data table. Round results update per-level progress and are written back with
 * SaveProgress.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class SerializedLanguage
{
	public string m_Language;
	public byte[] m_Contents;
}

[System.Serializable]
public class LevelProgress
{
    public float highScore;
    public int stars;
    public int failCount;

    public void ToJSON(Hashtable hashTable)
    {
        hashTable["highScore"] = highScore;
        hashTable["stars"] = stars;
        hashTable["failCount"] = failCount;
    }

    public void FromJSON(Hashtable hashTable)
    {
        JSONHelper.TryGetFloat( hashTable, "highScore", ref highScore );
        JSONHelper.TryGetInt(hashTable, "stars", ref stars);
        JSONHelper.TryGetInt(hashTable, "failCount", ref failCount);
    }

    /// <summary>
    /// Each field takes the larger of the two values, so the result does not depend on merge order.
    /// Merging {1200, 2 stars, 5 fails} with {900, 3 stars, 1 fail} gives {1200, 3 stars, 5 fails},
    /// so a merge never lowers a fail count.
    /// </summary>
    public void Merge(LevelProgress levelProgress)
    {
        highScore = Mathf.Max( highScore, levelProgress.highScore );
        stars = Mathf.Max(stars, levelProgress.stars);
        failCount = Mathf.Max(failCount, levelProgress.failCount);
    }
}

[System.Serializable]
public class RewardProgress
{
    public bool collected;

    public void ToJSON( Hashtable hashTable )
    {
        hashTable[ "collected" ] = collected;
    }

    public void FromJSON( Hashtable hashTable )
    {
        JSONHelper.TryGetBool(hashTable, "collected", ref collected);
    }

    /// <summary>
    /// A reward collected on either side stays collected, so a merge can only turn false into true.
    /// </summary>
    public void Merge(RewardProgress rewardProgress)
    {
        collected = collected || rewardProgress.collected;
    }
}

/// <summary>
/// Whole-event progress, stored as one JSON object under the user key that GameEvent.SaveProgress
/// writes and LoadProgress reads. The levels list is positional: RoundOver indexes it by the
/// level's index.
/// </summary>
[System.Serializable]
public class GameEventProgress
{
    public string eventID;
    public int completedCount;
    public bool launchPopupSurfaced;
    public List<LevelProgress> levels = new List<LevelProgress>();
    public List<RewardProgress> rewards = new List<RewardProgress>();

    public void ToJSON(Hashtable hashTable)
    {
        hashTable["eventID"] = eventID;
        hashTable["completedCount"] = completedCount;
        hashTable["launchPopupSurfaced"] = launchPopupSurfaced;
        // The array is put into the table before it is filled, and it is the same reference, so
        // the entries added afterwards still appear in the output.
        ArrayList levelArray = new ArrayList();
        hashTable[ "levels" ] = levelArray;
        foreach( LevelProgress levelProgress in levels)
        {
            Hashtable levelProgressTable = new Hashtable();
            levelArray.Add( levelProgressTable );
            levelProgress.ToJSON( levelProgressTable );
        }
        ArrayList rewardArray = new ArrayList();
        hashTable["rewards"] = rewardArray;
        foreach ( RewardProgress rewardProgress in rewards )
        {
            Hashtable rewardProgressTable = new Hashtable();
            rewardArray.Add( rewardProgressTable );
            rewardProgress.ToJSON( rewardProgressTable );
        }
    }

    /// <summary>
    /// Entries are applied by position into the existing lists. The lists grow with fresh objects
    /// when the JSON has more entries, and existing entries past the JSON length are left as they
    /// were.
    /// </summary>
    public void FromJSON(Hashtable hashTable)
    {
        // The indexer gives null for a missing key and "as string" gives null for a non-string
        // value, so eventID is cleared rather than kept in those cases.
        eventID = hashTable["eventID"] as string;
        JSONHelper.TryGetInt(hashTable, "completedCount", ref completedCount);
        JSONHelper.TryGetBool(hashTable, "launchPopupSurfaced", ref launchPopupSurfaced);
        ArrayList levelArray = hashTable["levels"] as ArrayList;
        int i = 0;
        foreach ( object obj in levelArray )
        {
            Hashtable levelProgressTable = obj as Hashtable;
            if ( levels.Count <= i )
            {
                levels.Add( new LevelProgress() );
            }
            levels[ i ].FromJSON( levelProgressTable );
            i++;
        }
        ArrayList rewardArray = hashTable[ "rewards" ] as ArrayList;
        int j = 0;
        foreach ( object obj in rewardArray )
        {
            Hashtable rewardProgressTable = obj as Hashtable;
            if ( rewards.Count <= j )
            {
                rewards.Add( new RewardProgress() );
            }
            rewards[ j ].FromJSON( rewardProgressTable );
            j++;
        }
    }

    /// <summary>
    /// Progress from another event is ignored when this record already has an id. An empty or null
    /// id adopts the incoming one. Local "A" merging remote "B" returns unchanged, while local ""
    /// merging remote "B" becomes "B" and takes B's values.
    /// </summary>
    public void Merge(GameEventProgress progress)
    {
        if ( !string.IsNullOrEmpty( eventID ) && eventID != progress.eventID )
        {
            return;
        }
        eventID = progress.eventID;
        launchPopupSurfaced |= progress.launchPopupSurfaced;
        // The list is padded first so every incoming index has a slot. Index i on both sides is
        // the same level, and a longer local list keeps its extra entries.
        while( levels.Count < progress.levels.Count )
        {
            levels.Add(new LevelProgress());
        }
        for( int i = 0; i < progress.levels.Count; i++ )
        {
            levels[i].Merge(progress.levels[i]);
        }
        while (rewards.Count < progress.rewards.Count)
        {
            rewards.Add(new RewardProgress());
        }
        for (int i = 0; i < progress.rewards.Count; i++)
        {
            rewards[i].Merge(progress.rewards[i]);
        }

        completedCount = Mathf.Max(completedCount, progress.completedCount);
    }
}

/// <summary>
/// A friend's position on an event level, built from a server entry together with a user object for
/// that friend.
/// </summary>
[System.Serializable]
public class CustomFriendLevelProgress
{
	public int levelIndex;
	public string facebookID;
	public bool multipleUsersOnThisLevel;	// if there are multiple users on this level we will pop up a dialog when you click on it
	
	// new data request system uses this zUser type to store friend info
	public zUser user
	{
		get;
		private set;
	}

	public void FromJSON(Hashtable hashTable)
	{
		levelIndex = hashTable.ExtractValue<Hashtable, int>( "Level", 0 );
		// FacebookId and Multiple are read with direct casts, so the entry is expected to carry
		// both keys.
		facebookID = (string) hashTable[ "FacebookId" ];
		multipleUsersOnThisLevel = (bool) hashTable[ "Multiple" ];

		// this creates a user without an email attached and they will get serviced via Facebook ID instead
		user = zFriendFlixFriendDataManager.CreateUser( facebookID, null, null, true );
	}
}

[System.Serializable]
public class GameEventFriendProgress
{
    public List<CustomFriendLevelProgress> levels;

    public void FromJSON(Hashtable hashTable)
    {
        // A missing key gives null here, which leaves the cached list untouched.
        ArrayList levelFriends = (ArrayList) hashTable[ "FriendLevelProgress" ];

        // if we got something from the server that looks valid, then blindly overwrite anything the client has cached
        if (levelFriends != null)
		{
			// The existing list is cleared and reused rather than replaced, so anything holding
			// the reference sees the new entries.
			if ( levels == null )
			{
				levels = new List<CustomFriendLevelProgress>();
			}
			else
			{
				levels.Clear();
			}

            foreach ( Hashtable friendLevelProgress in levelFriends )
            {
                CustomFriendLevelProgress newFriendLevelProgress = new CustomFriendLevelProgress();
                newFriendLevelProgress.FromJSON( friendLevelProgress );
                levels.Add( newFriendLevelProgress );
            }
        }
    }
}

// written by parse
[System.Serializable]
public class GameEventData 
{
    // required
    [Header("Required")]
    public string m_Name;
	public string m_LaunchPopup;
	public string m_LaunchIcon;
	public string m_HomeScreen;

    [Header("Bundles")]
    public string[] m_AssetBundles;

    // optional
    [Header("Optional")]
    public string m_CustomProgression;
	public string m_CustomRewards;
	public string m_CustomStrings;

    // unused
    [Header("Unused")]
    public string m_Qualification;
	public bool m_Active;
	public bool m_PreFetch;
    public bool m_overrideMap = true;
	public int m_MinLevel;
	public DateTime m_StartDate;
	public DateTime m_EndDate;

	/// <summary>
	/// Reads only the fields held inside the Data JSON. Qualification, dates, Active, PreFetch and
	/// MinLevel come from the outer row in GameEvent.Parse.
	/// </summary>
	public void FromJSON( Hashtable hashTable )
	{
		JSONHelper.TryGetString( hashTable, "Name", ref m_Name );
		JSONHelper.TryGetString( hashTable, "LaunchPopup", ref m_LaunchPopup );
		JSONHelper.TryGetString( hashTable, "LaunchIcon", ref m_LaunchIcon );
		JSONHelper.TryGetString( hashTable, "HomeScreen", ref m_HomeScreen );
		
		JSONHelper.TryGetString( hashTable, "CustomProgression", ref m_CustomProgression );
		JSONHelper.TryGetString( hashTable, "CustomRewards", ref m_CustomRewards );
		JSONHelper.TryGetString( hashTable, "CustomStrings", ref m_CustomStrings );

		ArrayList array = null;
		JSONHelper.TryGetArray( hashTable, "AssetBundles", ref array );
		// AssetBundles stays null when absent. ToJSON enumerates it and would throw in that case.
		if ( array != null )
		{
			// The array length matches the JSON array, and any non-string entry becomes a null
			// slot because of "as string".
			m_AssetBundles = new string[ array.Count ];
			for ( int i = 0 ; i < array.Count ; i++ )
			{
				string str = array[ i ] as string;
				m_AssetBundles[ i ] = str;
			}
		}
	}

    /// <summary>
    /// Writes the same Data-level keys that FromJSON reads. The schedule, qualification, activity
    /// and minimum-level fields are not written.
    /// </summary>
    public void ToJSON( Hashtable hashTable )
    {
        hashTable[ "Name" ] = m_Name;
        hashTable[ "LaunchPopup" ] = m_LaunchPopup;
        hashTable[ "LaunchIcon" ] = m_LaunchIcon;
        hashTable[ "HomeScreen" ] = m_HomeScreen;

        hashTable[ "CustomProgression" ] = m_CustomProgression;
        hashTable[ "CustomRewards" ] = m_CustomRewards;
        hashTable[ "CustomStrings" ] = m_CustomStrings;

        ArrayList array = new ArrayList();
        hashTable[ "AssetBundles" ] = array;
        foreach( string assetBundle in m_AssetBundles )
        {
            array.Add( assetBundle );
        }
    }
}

public class GameEvent
{
	public GameEventData m_Data;
	/// <summary>
	/// Parse sets this to the same decoded Data table that it stores in m_DataTable.
	/// </summary>
	public Hashtable m_EventJSON { get; private set; }
	public GameEventProgress m_Progress { get; private set; }
	public GameEventFriendProgress m_FriendProgress { get; private set; }
	public CustomLevelProgression m_CustomProgression { get; private set; }
	public CustomRewards m_CustomRewards { get; private set; }

	public bool alreadyShownPopup { get; set; }

	/// <summary>
	/// m_EventTable is the raw server row and m_DataTable is its decoded Data column. The Build
	/// methods read sub-tables from m_DataTable, so Parse must run before them.
	/// </summary>
	Hashtable m_EventTable;
	Hashtable m_DataTable;

	/// <summary>
	/// Only the data and progress objects exist after construction. Progression, rewards and friend
	/// progress stay null until they are built or loaded.
	/// </summary>
	public GameEvent()
	{
		m_Data = new GameEventData();
		m_Progress = new GameEventProgress();
	}

	/// <summary>
	/// The event is offered only when it is active, qualifies, has its bundles fetched, is inside
	/// its dates, the player is at the minimum level and it has not been completed. IsOver leaves
	/// out the level and completion checks, so an event can stop being available without being
	/// over.
	/// </summary>
	public bool IsAvailable()
	{
		return m_Data.m_Active && Qualifies() && AreAssetBundlesAvailable() && IsInDateWindow() && IsUserAtMinLevel() && !HasBeenCompleted();
	}

	public bool IsOver()
	{
		return !m_Data.m_Active || !Qualifies() || !AreAssetBundlesAvailable() || !IsInDateWindow();
	}

	public bool Qualifies()
	{
		return GameConfig.Get.qualifies( m_Data.m_Qualification );
	}

	bool IsInDateWindow()
	{
		bool dateStarted = IsDateStarted();
		bool dateEnded = IsDateEnded();
		return dateStarted && !dateEnded;
	}

	bool IsDateStarted()
	{
		// Uses local DateTime.Now, and the start is inclusive: a start time equal to now counts as
		// started.
		return DateTime.Compare( m_Data.m_StartDate, DateTime.Now ) <= 0;
	}

	bool IsUserAtMinLevel()
	{
        return Game.Get.progressTracking.maxLevel.levelInfo.level >= m_Data.m_MinLevel;
	}

	bool IsDateEnded()
	{
		// The event ends only once now is strictly later than m_EndDate, so the end instant itself
		// is still inside the window.
		return DateTime.Compare( DateTime.Now, m_Data.m_EndDate ) > 0;
	}

	// did we win all rewards
	public bool IsComplete()
	{
		return AreAllRewardsUnlocked();
	}

	/// <summary>
	/// Completion counts only when the stored progress belongs to this event's name, so a count
	/// left over from another event does not block this one.
	/// </summary>
	public bool HasBeenCompleted()
	{
		if ( m_Progress.eventID != m_Data.m_Name )
		{
			return false;
		}
		return m_Progress.completedCount > 0;
	}

	/// <summary>
	/// Requires m_CustomRewards to be built. Every reward index must pass CalcIsRewardUnlocked
	/// against the level progress, and an empty reward list counts as all unlocked.
	/// </summary>
	bool AreAllRewardsUnlocked()
	{
		for ( int i = 0; i < m_CustomRewards.rewardList.Count; i ++ )
		{
			if ( !m_CustomRewards.CalcIsRewardUnlocked( i, m_Progress.levels ) )
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Merges stored progress, registers the event strings and builds the rewards component, which
	/// IsComplete and UIGameEventReward depend on.
	/// </summary>
	public void ActivateEvent()
	{
		LoadProgress();
		BuildCustomStrings();
		BuildCustomRewards();
	}

	/// <summary>
	/// Makes this the manager's active event and builds the progression component that RoundOver
	/// and GameEventMap read. LoadProgress runs again so that progress saved since Parse is merged
	/// in.
	/// </summary>
	public void StartEvent()
	{
		string catAnalytics = "GameEvent";
		string verbAnalytics = "LaunchEvent";
		Analytics.LogEventUP(catAnalytics, verbAnalytics, null, null, new SOList
		{
			{ "EventName", m_Data.m_Name }
		});

		GameEventManager.get.activeEvent = this;
		LoadProgress();
		BuildCustomProgression();
		FetchFriendProgress();
	}

	/// <summary>
	/// Destroys only the progression object. The rewards object built by BuildCustomRewards is
	/// kept.
	/// </summary>
	public void EndEvent()
	{
		if ( m_CustomProgression != null )
		{
			ZDestroy.Destroy( m_CustomProgression.gameObject );
			m_CustomProgression = null;
		}
	}

	public bool ShouldSurfaceLaunchPopup()
	{
		return !m_Progress.launchPopupSurfaced;
	}

	/// <summary>
	/// Saves at once so the flag reaches both stores. Merge ORs this flag, so once it is set it
	/// stays set.
	/// </summary>
	public void LaunchPopupSurfaced()
	{
		m_Progress.launchPopupSurfaced = true;
		SaveProgress();
	}

	public void FetchAssetBundles()
	{
		foreach( string assetBundle in m_Data.m_AssetBundles ?? new string[ 0 ] )
		{
			ZAssetBundleSystem.SetFetch( assetBundle );
		}
	}

	public bool AreAssetBundlesAvailable()
	{
		bool result = true;
		// Every bundle must be fetched. If the list is empty or missing the result is true.
		foreach( string assetBundle in m_Data.m_AssetBundles ?? new string[ 0 ] )
		{
			// A single bundle that is not yet fetched makes the result false, for example three
			// bundles with one pending give false.
			result &= ZAssetBundleSystem.IsFetched( assetBundle );
		}
		return result;
	}

    /// <summary>
    /// Unlike LoadProgress, the decoded values overwrite m_Progress field by field with no merge or
    /// event-id check.
    /// </summary>
    public bool ParseProgress( string sProgressJSON )
    {
        Hashtable eventTable = ( Hashtable ) ZMiniJSON.Decode( sProgressJSON, ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble );
        if ( eventTable == null )
        {
            return false;
        }
        m_Progress.FromJSON( eventTable );
        return true;
    }

    /// <summary>
    /// Writes the GameEventProgress key to both the local and server stores and then saves. This is
    /// the same key LoadProgress reads.
    /// </summary>
    public void SaveProgress()
    {
        Hashtable eventTable = new Hashtable();
        m_Progress.ToJSON( eventTable );
        string sDataJSON = ZMiniJSON.Encode( eventTable );
        zCurrentUser.instance.setString( "GameEventProgress", sDataJSON, UserDataStore.LocalAndServer );
        zCurrentUser.instance.save( UserDataStore.LocalAndServer );
    }

    /// <summary>
    /// Decodes into a fresh object and merges it, so stored values can only raise local progress.
    /// When the decode does not produce a table, m_Progress is unchanged.
    /// </summary>
    public void LoadProgress()
    {
        GameEventProgress progressFromServer = new GameEventProgress();
        string sProgressJSON = zCurrentUser.instance.getString( "GameEventProgress", string.Empty, UserDataStore.LocalAndServer );
        Hashtable gameEventTable = ZMiniJSON.Decode( sProgressJSON, ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble ) as Hashtable;
        if (gameEventTable != null)
        {
            progressFromServer.FromJSON(gameEventTable);  
            m_Progress.Merge( progressFromServer );
        }
    }

    /// <summary>
    /// A linear search that returns the first friend entry for the level. Returns null when friend
    /// progress was never loaded or no entry matches.
    /// </summary>
    public CustomFriendLevelProgress GetLevelProgress(int nLevelIndex)
	{
		if ( m_FriendProgress == null || m_FriendProgress.levels == null )
		{
			return null;
		}

		foreach( CustomFriendLevelProgress progress in m_FriendProgress.levels )
		{
			if( progress.levelIndex == nLevelIndex )
			{
				return progress;
			}
		}

		return null;
	}

	void FetchFriendProgress()
	{
	}

	public void LoadFriendProgress( Hashtable oHashTable )
	{
		m_FriendProgress = new GameEventFriendProgress();
		m_FriendProgress.FromJSON( oHashTable );
	}

	/// <summary>
	/// On a win, raises the level's best score and stars. On a loss, it costs a life, adds to the
	/// level's fail count and, if the progression asks for it, clears scores and stars on every
	/// level while keeping fail counts. Both paths save and send analytics. Requires a levels entry
	/// at levelInfo.levelIndex, and a built m_CustomProgression when the round is lost.
	/// </summary>
	public void RoundOver( PuzzleRoundOverEvent e, CustomLevelInfo levelInfo )
	{
        PuzzleProgressEvent progressEvent = e.puzzle.progressEvent;

        if ( progressEvent.goalAchieved )
		{
			LevelProgress currentLevelProgress = m_Progress.levels[ levelInfo.levelIndex ];

			currentLevelProgress.highScore = Mathf.Max( currentLevelProgress.highScore, progressEvent.score );
			currentLevelProgress.stars = Mathf.Max( currentLevelProgress.stars, (int)progressEvent.starLevel );
		}
        else
        {
			Game.Get.progressTracking.life.LostLife( "FailEvent" );

			LevelProgress currentLevelProgress = m_Progress.levels[ levelInfo.levelIndex ];
			currentLevelProgress.failCount ++;

            if(m_CustomProgression.resetProgressOnLoss)
            {
				foreach( LevelProgress levelProgress in m_Progress.levels )
				{
					levelProgress.highScore = 0;
					levelProgress.stars = 0;
				}
			}
        }

        SaveProgress();
        PuzzleEndAnalytics( e, levelInfo );
    }

    public void PuzzleStartAnalytics(CustomLevelInfo levelInfo)
    {
	}

    public void PuzzleEndAnalytics(PuzzleRoundOverEvent e, CustomLevelInfo levelInfo)
    {
        SendLevelEndAnalytics(e, levelInfo);
    }

    public void SendLevelEndAnalytics(PuzzleRoundOverEvent e, CustomLevelInfo levelInfo)
    {
        LevelProgress currentLevelProgress = m_Progress.levels[levelInfo.levelIndex];
        // The reported round number is the level's fail count after RoundOver's update. For
        // example, a third loss reports 3, and a win after two losses reports 2.
        int roundNum = currentLevelProgress.failCount;

		PuzzleProgressEvent progressEvent = e.puzzle.progressEvent;
        SOList analytics = CustomLevelProgression.BuildLevelEndAnalytics(e, levelInfo, roundNum );
		analytics.Add( "EventName", m_Data.m_Name );
        Analytics.LogEventUP("Puzzle", "GameEvent", null, progressEvent.resultString, analytics);

		Puzzle.TrackCountGameplay( 1, "game_event", m_Data.m_Name, null, null );
	}
    
	// data from Parse events table

	public bool Parse( Hashtable eventTable )
	{
		m_EventTable = eventTable;
		m_Data.m_Qualification = eventTable[ "Qualification" ] as string;
		JSONHelper.TryGetDateTime( eventTable, "StartDate", ref m_Data.m_StartDate );
		JSONHelper.TryGetDateTime( eventTable, "EndDate", ref m_Data.m_EndDate );
		JSONHelper.TryGetBool( eventTable, "Active", ref m_Data.m_Active );
		JSONHelper.TryGetBool( eventTable, "PreFetch", ref m_Data.m_PreFetch );
		JSONHelper.TryGetInt( eventTable, "MinLevel", ref m_Data.m_MinLevel );

		string sDataJSON = eventTable[ "Data" ] as string;
		Hashtable dataTable = ( Hashtable ) ZMiniJSON.Decode( sDataJSON, ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble );
		m_DataTable = dataTable;
		m_Data.FromJSON( dataTable );

		m_EventJSON = dataTable;

		// Setting eventID before LoadProgress makes Merge drop stored progress that belongs to a
		// different event name.
		m_Progress.eventID = m_Data.m_Name;
		LoadProgress();

		return true;
	}

	/// <summary>
	/// Instantiates the prefab named in the data. If nothing is built the field is unchanged. If
	/// the object lacks a CustomLevelProgression, the object is destroyed and the field is left
	/// null. Settings come from the Data table's Progression object when present.
	/// </summary>
	public void BuildCustomProgression()
	{
		GameObject progressPrefab = Prefabber.LoadGameObject( m_Data.m_CustomProgression );
		GameObject progressGO = Prefabber.Build( progressPrefab, null, false, false );

		if ( progressGO == null )
		{
			return;
		}

		m_CustomProgression = progressGO.GetComponent<CustomLevelProgression>();
		if ( m_CustomProgression == null )
		{
			ZDestroy.Destroy( progressGO );
			return;
		}

        Hashtable progressionTable = m_DataTable["Progression"] as Hashtable;
        if (progressionTable != null)
        {
            m_CustomProgression.FromJSON(progressionTable);
        }
    }

	/// <summary>
	/// Same pattern as BuildCustomProgression, using the Rewards object of the Data table.
	/// </summary>
	public void BuildCustomRewards()
	{
		GameObject rewardsPrefab = Prefabber.LoadGameObject( m_Data.m_CustomRewards );
		GameObject rewardsGO = Prefabber.Build( rewardsPrefab, null, false, false );

		if ( rewardsGO == null )
		{
			return;
		}

		m_CustomRewards = rewardsGO.GetComponent<CustomRewards>();
		if ( m_CustomRewards == null )
		{
			ZDestroy.Destroy( rewardsGO );
			return;
		}

        // extract
        Hashtable rewardsTable = m_DataTable["Rewards"] as Hashtable;
        if (rewardsTable != null)
        {
            m_CustomRewards.FromJSON(rewardsTable);
        }
    }

	public void BuildCustomStrings()
	{
		// File strings are added before the Data table's Strings override.
		BuildStringsFromFile();
		BuildStringsFromOverride();
	}

	void BuildStringsFromFile()
	{
		if ( string.IsNullOrEmpty( m_Data.m_CustomStrings ) )
		{
			return;
		}

		TextAsset asset = Prefabber.LoadTextFile( m_Data.m_CustomStrings );
		if ( asset == null )
		{
			return;
		}

		string sDataJSON = asset.text;
		Hashtable table = ( Hashtable ) ZMiniJSON.Decode( sDataJSON, ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble );
		if ( table == null )
		{
			return;
		}

        DynamicStringSystem.instance.TryAddString(table);
	}

	/// <summary>
	/// Runs only after Parse has set m_DataTable. The Strings table is passed on even when missing,
	/// and the dynamic strings are then merged into localization.
	/// </summary>
	void BuildStringsFromOverride()
	{
        if (m_DataTable != null)
        {
            Hashtable stringsTable = m_DataTable["Strings"] as Hashtable;

            DynamicStringSystem.instance.TryAddString(stringsTable);
            Localization.MergeDynamicDictionary( DynamicStringSystem.instance.m_oDynamicStrings );
        }
    }
} // class GameEvent
