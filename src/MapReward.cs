using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MapReward
{
	public MapRewardInfo m_RewardInfo;                       // information about this level's reward

	private bool? m_Locked;
	private int? m_LevelIndex;							// internal, zero indexed level

	public bool isUnlocked()
	{
		// Only an unlocked result is cached, so a reward that becomes unlocked later in the
		// session is checked again. The debug override is not cached.
		if( m_Locked == null || !m_Locked.Value )
		{
			if ( DebugMenu.GetBool("Map/Unlock Map Rewards", false) ) { return true; }
			m_Locked = SatisfiesRequirements();
		}
		return m_Locked.Value;
	}

	public bool isCollected()
	{
		// The level index is derived lazily from the subclass's reward level, converting it from
		// one-based to zero-based, for example level 12 gives index 11.
		if (m_LevelIndex == null)
		{
			m_LevelIndex = GetRewardLevel() - 1;
		}
		// The collected list stores zero-based level indices, one per collected reward; a missing
		// list means nothing has been collected yet.
		List<int> collected = zCurrentUser.instance.getListInt( "CollectedMapRewards", UserDataStore.LocalAndServer );
		if( collected == null ) { return false; }
		int checkLevelIndex = m_LevelIndex.Value;
		
		// Determine migration of a kitchenware piece, as a gift, 
		// to be part of the collection for chapter reward index 3.
		if (checkLevelIndex == 3)
		{
			if (collected.Contains(4) && !collected.Contains(3)) 
			{
				collected.Add(3);
			}
		}

		bool result = collected.Contains( checkLevelIndex );
		
		return result;
	}
	
	// if the level has a separate set of requirements, this is where they should be implemented
	public virtual bool SatisfiesRequirements()
	{
		if (m_LevelIndex == null)
		{
			m_LevelIndex = GetRewardLevel() - 1;
		}
		// Check all additional requirements
		List<MapRewardRequirement> additionalRequirements = m_RewardInfo.m_AdditionalRequirements;
		// Every requirement must pass, and an empty list passes. Requirement types with no case,
		// such as invalid, are ignored.
		for (int i = 0; i < additionalRequirements.Count; ++i)
		{
			int collectedStars;
			switch ( additionalRequirements[i].m_Requirement )
			{
				case MapRewardRequirement.RequirementType.StarCount:
					// check for the level's set's star count
					collectedStars = Game.Get.GetChapterStarCount( m_LevelIndex.Value );
					if (collectedStars < additionalRequirements[i].m_Parameter)
					{
						return false;
					}
					break;
				
				case MapRewardRequirement.RequirementType.InviteFriends:
					int count = zCurrentUser.instance.getInt( "InvitedFriendsCount", 0, UserDataStore.LocalAndServer );
					if ( count < additionalRequirements[i].m_Parameter )
					{
						return false;
					}
					break;
			}
		}
		
		// if none of the early returns (not meeting a requirement, etc) get triggered, the level does have its requirements satisfied
		return true;
	}

	public virtual int GetRewardLevel()
	{
		return -1;// should be overridden to return real values
	}

	public string GetTitle()
	{
		string title = null; 
		string chapterName = null;

		// m_LevelIndex must already be set by isUnlocked, isCollected, SatisfiesRequirements or
		// Collect, or .Value throws.
		LevelInfo levelInfo = new LevelInfo( m_LevelIndex.Value, false );

		bool bUsesStars=false;
		int nStarsNeeded=-1;
		bool bUnlocked = isUnlocked();
		GetStarRequirement(out bUsesStars, out nStarsNeeded);

		// Grab the chapter name from the index
		if (levelInfo != null)
		{
			chapterName = Localization.Get(levelInfo.puzzleLevelSet.m_ChapterName);
		}

		// Select strings depending on the locked state of the reward:
		if( bUnlocked )
		{
			// If the reward is unlocked, show the post-collect title
			title = UIGlobal.Localize( "#MapReward_PostCollect_Title" );
		}
		else if( bUsesStars && !string.IsNullOrEmpty(chapterName))
		{
			// If the reward is still locked, show the pre-collect title with the chapter name
		    title = UIGlobal.Localize( "#MapReward_PreCollect_Title", chapterName);
		}
		else
		{
			// we fail back to the old string in all other cases
			title = UIGlobal.Localize("#treasureinfotitle");
		}

		return title;
	}

	/// <summary>
	/// Only the first requirement is inspected. nStars holds its parameter even when that
	/// requirement is not a star count.
	/// </summary>
	public void GetStarRequirement(out bool isStars, out int nStars)
	{
		nStars=0;
		isStars=false;
		
		if(m_RewardInfo.m_AdditionalRequirements.Count > 0)
		{
			MapRewardRequirement.RequirementType req = m_RewardInfo.m_AdditionalRequirements[0].m_Requirement;
			nStars = m_RewardInfo.m_AdditionalRequirements[0].m_Parameter;
			isStars = req == MapRewardRequirement.RequirementType.StarCount;
		}
	}

	public string GetPreCollectDescription()
	{
		bool bUsesStars=false;
		int nStarsNeeded=-1;
		string chapterName = null;
		LevelInfo levelInfo = new LevelInfo( m_LevelIndex.Value, false );

		string desc = string.Empty;
		GetStarRequirement( out bUsesStars, out nStarsNeeded );
	
		// Grab the chapter name from the index
		if (levelInfo != null)
		{
			chapterName = Localization.Get(levelInfo.puzzleLevelSet.m_ChapterName);
		}

		// For display, the level is converted back to one-based, so index 11 is shown as 12.
		int? nUserFacingRewardIdx = m_LevelIndex + 1;

		if( !isUnlocked() )
		{
			desc = UIGlobal.Localize( "#Map_Rewards_Complete_Level", nUserFacingRewardIdx.ToString() );

			if( bUsesStars && !string.IsNullOrEmpty(chapterName) )
			{
				desc = UIGlobal.Localize( "#MapReward_PreCollect_Desc", nStarsNeeded.ToString(), chapterName );
			}
		}
		else
		{
			desc = UIGlobal.Localize( "#Map_Rewards_Completed_Level", nUserFacingRewardIdx.ToString() );

			if( bUsesStars && !string.IsNullOrEmpty(chapterName) )
			{
				desc = UIGlobal.Localize( "#MapReward_PreCollect_Desc_Unlocked", nStarsNeeded.ToString(), chapterName );
			}
		}

		return desc;
	}

	// called by the MapRewards when collecting or when player passes through a chapter with rewards
	public void Collect()
	{
		// The collected check runs first, so calling this twice never adds a duplicate entry.
		if( isCollected() ) { return; } // already collected
		// A reward with no gifts is never recorded as collected.
		if( m_RewardInfo.m_Rewards.Count <= 0 ) { return; } // couldn't possibly collect

		if (m_LevelIndex == null)
		{
			m_LevelIndex = GetRewardLevel() - 1;
		}

		List<int> collected = zCurrentUser.instance.getListInt( "CollectedMapRewards", UserDataStore.LocalAndServer );
		if( collected == null ) { collected = new List<int>(); }

		// build the list of collected rewards
		collected.Add( m_LevelIndex.Value );

		// save the list
		zCurrentUser.instance.setListInt( "CollectedMapRewards", collected, UserDataStore.LocalAndServer );
		// The save happens before the event is raised, so listeners see the stored state.
		zCurrentUser.instance.save( UserDataStore.LocalAndServer );

		// raise an event
		MapRewardCollectEvent evt = new MapRewardCollectEvent( m_LevelIndex.Value + 1 ); // Level Indices are 0 based, zero conversion is easier for the rest of the game
		ZEventSystem.Raise( evt );
	}
}

[System.Serializable]
public class LevelMapReward : MapReward // MapRewardAtLevel
{	
	public int m_Level;                                  // one indexed
	public bool m_RequiresLevelComplete;                 // some level rewards are given before the level is complete
	
	// returns information about a specific level's reward
	public override int GetRewardLevel()
	{
		return m_Level;
	}

	// if the level has a separate set of requirements, 
	public override bool SatisfiesRequirements()
	{
		// check that the level is complete
		int completedLevelIndex = m_Level - 1; // m_Level is one indexed
		// With m_RequiresLevelComplete false, the completion check always passes. Level 12 needs
		// last completed index 11 or higher.
		bool isLevelCompleted = ( !m_RequiresLevelComplete ) || ( zSybeZoUser.lastCompletedLevelIndex >= completedLevelIndex );
		
		if( !base.SatisfiesRequirements() ) { return false; }
		if( !isLevelCompleted ) { return false; }
		
		return true;
	}
}

[System.Serializable]
public class EndChapterReward : MapReward // applies to all end chapter powerups. It could have custom information for special cases.
{
	public int m_Chapter;                                  // one indexed

	private int? m_FirstChapterLevel;

	// returns information about a specific level's reward
	public override int GetRewardLevel()
	{
		// The first level index of the chapter is looked up once and then cached.
		if (m_FirstChapterLevel == null)
		{
			m_FirstChapterLevel = Game.Get.GetChapterFirstLevelIndex( m_Chapter );
		}
		return m_FirstChapterLevel.Value;
	}

	// if the level has a separate set of requirements, 
	public override bool SatisfiesRequirements()
	{
		return base.SatisfiesRequirements();
	}
}


[System.Serializable]
public class MapRewardRequirement
{
	public enum RequirementType {
		StarCount,
		InviteFriends,
		invalid
	};

	public MapRewardRequirement.RequirementType m_Requirement;
	public int m_Parameter;
	
	
	public MapRewardRequirement(MapRewardRequirement.RequirementType reqType, int nParameter)
	{
		m_Requirement = reqType;
		m_Parameter = nParameter;
	}
}

[System.Serializable]
public class MapRewardInfo
{
	public List<MapRewardGift> m_Rewards = new List<MapRewardGift>();                                 // a reward could have multiple items inside
	public List<MapRewardRequirement> m_AdditionalRequirements = new List<MapRewardRequirement>();    // for level rewards with star requirements
}
