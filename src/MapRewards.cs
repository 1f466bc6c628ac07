using UnityEngine;
using System.Collections.Generic;

public class MapRewards : MonoBehaviour
{
	public List<EndChapterReward> m_SpecificEndChapterRewardList;		// chapter index = endchapter reward
	public MapRewardInfo m_DefaultEndChapterReward;
	public List<LevelMapReward> m_LevelMapRewardList;					// level index = level reward
	Dictionary<int, LevelMapReward> m_LevelDict;
	Dictionary<int, EndChapterReward> m_ChapterDict;
	
	private ZEventBank m_EventBank;

	public static MapRewards instance	{ get; private set; }				// Instance of the singleton
	void Awake()
	{
		// Awake builds the lookups from the serialized lists. When a key is duplicated, the later
		// entry wins.
		instance = this;
		
		m_LevelDict = new Dictionary<int, LevelMapReward>();
		foreach(LevelMapReward content in m_LevelMapRewardList)
		{
			// Keyed by the one-based m_Level.
			m_LevelDict[content.m_Level] = content;
		}

		m_ChapterDict = new Dictionary<int, EndChapterReward>();
		foreach (EndChapterReward content in m_SpecificEndChapterRewardList)
		{
			// Keyed by the one-based m_Chapter.
			m_ChapterDict[content.m_Chapter] = content;
		}
	}

	void OnEnable()
	{
		m_EventBank = new ZEventBank(new ZEventBank.ListenerSet[] {
            ZEventBank.Listener< GameConfigUpdatedEvent >( OnGameConfigUpdatedEvent ),
		});
	}

	void OnDisable()
	{
  		m_EventBank.RemoveAll();
	}
	
	//--------------------------------------------------------//
	public LevelMapReward FindLevelMapReward( int nLevel )
	{
		LevelMapReward result;
		m_LevelDict.TryGetValue( nLevel, out result );
		return result;
	}

	public MapReward GetMapReward( int nLevelIndex )
	{
		MapReward ret = null;

		LevelInfo currentLevel = new LevelInfo( nLevelIndex, false );
		if (currentLevel == null) 
		{
			return ret;
		}

		// The dictionary is one-based, so the zero-based index is shifted up by one.
		LevelMapReward levelMapReward = FindLevelMapReward( nLevelIndex + 1 );

		if (levelMapReward != null)
		{
			ret = levelMapReward;
		}

		// we want to know if were on the last level of the set - if so we test for the end of chapter/cook reward
		if( nLevelIndex == currentLevel.lastLevelIndexInSet )
		{
			ret = FindEndOfChapterReward( currentLevel.levelSetIndex );
		}
	
		return ret;
	}
	
	/// <summary>
	/// Config entries overwrite the gift and requirement lists. Levels that are missing from the
	/// serialized list are created with m_RequiresLevelComplete set to true. Entries created for
	/// gifts are also added to m_LevelMapRewardList so FindFirstReadyMapReward scans them; entries
	/// created only for requirements go only into m_LevelDict.
	/// </summary>
	private void OnGameConfigUpdatedEvent( GameConfigUpdatedEvent evt )
	{
		// Level const attributes
		foreach( KeyValuePair<string,string> keyVal in GameConfig.GetPrefixSet( "MapRewardGifts" ) )
		{
			int level;
			if( int.TryParse( keyVal.Key, out level ) )
			{
				LevelMapReward rewardEntry = FindLevelMapReward(level);
				if( rewardEntry == null )
				{
					rewardEntry = new LevelMapReward();
					rewardEntry.m_Level = level;
					rewardEntry.m_RequiresLevelComplete = true;
					rewardEntry.m_RewardInfo = new MapRewardInfo();
					m_LevelDict[level] = rewardEntry;
					m_LevelMapRewardList.Add(rewardEntry);
				}
				
				// store the rewards. It can be a comma seperated list but the number of gifts given is greedily assigned for each gift found.
				List<MapRewardGift> rewards = RetrieveGiftsFromConfigValue( keyVal.Value );
				rewardEntry.m_RewardInfo.m_Rewards = rewards;
			}
		}
		
		foreach( KeyValuePair<string,string> keyVal in GameConfig.GetPrefixSet( "MapRewardAdditionalRequirements" ) )
		{
			int level;
			if( int.TryParse( keyVal.Key, out level ) )
			{
				LevelMapReward rewardEntry = FindLevelMapReward(level);
				if( rewardEntry == null )
				{
					rewardEntry = new LevelMapReward();
					rewardEntry.m_Level = level;
					rewardEntry.m_RequiresLevelComplete = true;
					rewardEntry.m_RewardInfo = new MapRewardInfo();
					m_LevelDict[level] = rewardEntry;
				}
				
				// store the requirements. It can be a comma seperated list but the parameter is greedily assigned for each requirement found.
				List<MapRewardRequirement> requirements = RetrieveRequirementsFromConfigValue( keyVal.Value );
				rewardEntry.m_RewardInfo.m_AdditionalRequirements = requirements;
			}
		}
		
		foreach( KeyValuePair<string,string> keyVal in GameConfig.GetPrefixSet( "MapChapterRewardGifts" ) )
		{
			int index = -1;
			if( keyVal.Key == "Default" )
			{
				List<MapRewardGift> rewards = RetrieveGiftsFromConfigValue( keyVal.Value );
				m_DefaultEndChapterReward.m_Rewards = rewards;
			}
			else if( int.TryParse( keyVal.Key, out index ) )
			{
				EndChapterReward rewardEntry = FindEndOfChapterReward(index - 1);
				// A reference match means the chapter had no specific entry. The new object is
				// registered with its own copy of the default lists, so setting the lists below
				// changes only this chapter.
				if (rewardEntry.m_RewardInfo == m_DefaultEndChapterReward) // if the returned reward is just the default reward, add it to the dictionary
				{
					rewardEntry.m_RewardInfo = new MapRewardInfo();
					rewardEntry.m_RewardInfo.m_Rewards = m_DefaultEndChapterReward.m_Rewards;
					rewardEntry.m_RewardInfo.m_AdditionalRequirements = m_DefaultEndChapterReward.m_AdditionalRequirements;
					rewardEntry.m_Chapter = index;
					m_ChapterDict[index] = rewardEntry;	
				}
				// store the rewards. It can be a comma seperated list but the number of gifts given is greedily assigned for each gift found.
				List<MapRewardGift> rewards = RetrieveGiftsFromConfigValue( keyVal.Value );
				rewardEntry.m_RewardInfo.m_Rewards = rewards;
			}
		}
		
		foreach( KeyValuePair<string,string> keyVal in GameConfig.GetPrefixSet( "MapChapterRewardReqs" ) )
		{
			int index = -1;
			if( keyVal.Key == "Default" )
			{
				List<MapRewardRequirement> reqs = RetrieveRequirementsFromConfigValue( keyVal.Value );
				m_DefaultEndChapterReward.m_AdditionalRequirements = reqs;
			}
			else if( int.TryParse( keyVal.Key, out index ) )
			{
				EndChapterReward rewardEntry = FindEndOfChapterReward(index - 1);
				if ( rewardEntry.m_RewardInfo == m_DefaultEndChapterReward ) // if the returned reward is just the default reward, add it to the dictionary
				{
					rewardEntry.m_RewardInfo = new MapRewardInfo();
					rewardEntry.m_RewardInfo.m_Rewards = m_DefaultEndChapterReward.m_Rewards;
					rewardEntry.m_RewardInfo.m_AdditionalRequirements = m_DefaultEndChapterReward.m_AdditionalRequirements;
					rewardEntry.m_Chapter = index;
					m_ChapterDict[index] = rewardEntry;	
				}
				// store the requirements. It can be a comma seperated list but the parameter is greedily assigned for each requirement found.
				List<MapRewardRequirement> reqs = RetrieveRequirementsFromConfigValue( keyVal.Value );
				rewardEntry.m_RewardInfo.m_AdditionalRequirements = reqs;
			}
		}
	}
	
	/// <summary>
	/// Each number sets the quantity for the next gift, then the quantity resets to 1. For example,
	/// "Pizza,Pizza,Burger,5,Pizza,3" gives Pizza 1, Pizza 1, Burger 1, Pizza 5. The trailing 3 is
	/// dropped.
	/// </summary>
	private List<MapRewardGift> RetrieveGiftsFromConfigValue( string sValue )
	{
		List<MapRewardGift> outGifts = new List<MapRewardGift>();
		int currentQty = 1;
		
		// loop through the comma seperated list
		string[] itemList = sValue.Split(new char[]{','});
		foreach( string item in itemList )
		{
			string trimmedItem = item.Trim();
			
			// if it was a gift, valid, then store it at the current quantity
			zSybeZoUser.GiftTypes gift = zSybeZoUser.instance.getGiftType( trimmedItem );
			if( gift != zSybeZoUser.GiftTypes.invalid )
			{
				outGifts.Add( new MapRewardGift( gift, currentQty ) );
			
				currentQty = 1; // default quantities to 1 each time a gift type is found. use: Pizza,Pizza,Burger,5,Pizza,3 
			}
			// if the quantity is valid, store it for the next gift found;
			else if( !int.TryParse( trimmedItem, out currentQty ) )
			{
				currentQty = 1; // failed conversions in the config - default to one
			}
		}

		// return the resulting list
		return outGifts;
	}

	/// <summary>
	/// This parses requirements the same way as gifts. For example, "5,StarCount,InviteFriends"
	/// gives StarCount 5 and InviteFriends 1.
	/// </summary>
	private List<MapRewardRequirement> RetrieveRequirementsFromConfigValue( string sValue )
	{
		List<MapRewardRequirement> outReqs = new List<MapRewardRequirement>();
		int currentParam = 1;
		
		// loop through the comma seperated list
		string[] itemList = sValue.Split(new char[]{','});
		foreach( string item in itemList )
		{
			// Unlike the gift parser, items are not trimmed here, so a value such as " StarCount"
			// may not parse.
			MapRewardRequirement.RequirementType req =  AIUtils.ParseEnum<MapRewardRequirement.RequirementType>( item, MapRewardRequirement.RequirementType.invalid );
			if( req != MapRewardRequirement.RequirementType.invalid ) 
			{
				outReqs.Add(new MapRewardRequirement(req,currentParam));
				
				currentParam = 1; // default parameter to 1 each time a requirement type is found
			}
			// if the parameter is valid, store it for the next requirement found;
			else if( !int.TryParse( item, out currentParam ) )
			{
				currentParam = 1; // failed conversions in the config - default to one
			}
		}
		
		// return the resulting list
		return outReqs;			
	}
	
	public GiftParameters CreateTreasurePopupEventForFirstReady()
	{
		MapReward mapReward = null;
		int nLevelData = 0;

		if (FindFirstReadyMapReward(out mapReward, out nLevelData))
		{
			List<zSybeZoUser.GiftTypes> rewards = new List<zSybeZoUser.GiftTypes>();

			int nTotalToGive = 0;
			int n = 0;
			int max = mapReward.m_RewardInfo.m_Rewards.Count;
			MapRewardGift giftRewardObj;
			
			// Our rewards will always contain at least one item as valid. See FindFirstReadyMapReward()
			for (n = 0; n < max; n++)
			{
				giftRewardObj = mapReward.m_RewardInfo.m_Rewards[n];
				rewards.Add(giftRewardObj.m_Gift);
				nTotalToGive += giftRewardObj.m_Quantity;
			}
			
			string title = mapReward.GetTitle();

			bool bUnlocked = false;
			int nStars = 0;
			mapReward.GetStarRequirement(out bUnlocked, out nStars);

			// The popup shows only the first gift type, with the total quantity of all gifts. An
			// empty gift list would throw here.
			GiftParameters treasurePopup = new GiftParameters(rewards[0], nTotalToGive, title);
			// m_LevelData is one-based. Collected subtracts 1 to get back to a level index.
			treasurePopup.m_LevelData = nLevelData;
			treasurePopup.m_Source = "Map Reward";
			treasurePopup.m_Callback = Collected;
			// Despite its name, bUnlocked holds whether the first requirement is a star count.
			treasurePopup.m_ShowStarProgress = bUnlocked;
			treasurePopup.m_StarsRequired = nStars;
			treasurePopup.m_PreCollectMessage = mapReward.GetPreCollectDescription();
			return treasurePopup;
		}

		return null;
	}

	public void Collected(GiftParameters parameters, bool success)
	{
		if (success)
		{
			// The reward is looked up again from the level data. An uncollected, ready level reward
			// is preferred; otherwise on a chapter's last level this resolves to the end-of-chapter reward.
			LevelMapReward levelReward = FindLevelMapReward(parameters.m_LevelData);
			MapReward mapReward = (levelReward != null && !levelReward.isCollected() && levelReward.SatisfiesRequirements())
				? levelReward : GetMapReward(parameters.m_LevelData - 1);
			mapReward.Collect();
		}		
	}

	
	static void GetMapRewardStarRequirement( MapRewardInfo pMapRewardInfo, out bool isStars, out int nStars)
	{
		nStars=0;
		isStars=false;
		
		if(pMapRewardInfo.m_AdditionalRequirements.Count > 0)
		{
			MapRewardRequirement.RequirementType req = pMapRewardInfo.m_AdditionalRequirements[0].m_Requirement;
			nStars = pMapRewardInfo.m_AdditionalRequirements[0].m_Parameter;
			isStars = req == MapRewardRequirement.RequirementType.StarCount;
		}
	}

	public bool FindFirstReadyMapReward( out MapReward pOutMapReward, out int nOutLevel )
	{
		pOutMapReward=null;
		nOutLevel=-1;

		// Determine migration of a kitchenware piece, as a gift, 
		// to be part of the collection for chapter reward index 3.
		List<int> collected = zCurrentUser.instance.getListInt( "CollectedMapRewards", UserDataStore.LocalAndServer );
		// Same index 3 and 4 migration as in isCollected, applied to the local copy that the
		// chapter loop below uses.
		if (collected != null && collected.Contains(4) && !collected.Contains(3))
		{
			collected.Add(3);
		}

		// Fetch the per level rewards first
		for( int i = 0; i < m_LevelMapRewardList.Count; ++i )
		{
			LevelMapReward entry = m_LevelMapRewardList[i];

			if (entry.isCollected()) { continue; } // Could be More Than 1 in row

			int nLevelIndex = entry.m_Level - 1;

			if( entry.SatisfiesRequirements() )
			{
				nOutLevel = nLevelIndex + 1;

				pOutMapReward = entry;
				return true;
			}
		}

		// Unlock chapter scores as far back as needed
		for( int setIndex = 0; setIndex < Game.Get.progressTracking.maxLevel.levelInfo.levelSetIndex + 1; setIndex++ )
		{
			MapReward enry = FindEndOfChapterReward( setIndex );

			int nLevelIndex = enry.GetRewardLevel() - 1;

			if( enry.SatisfiesRequirements() 
			   && ( collected == null || !collected.Contains(nLevelIndex) ) )
			{

				nOutLevel = enry.GetRewardLevel();
				pOutMapReward = enry;

				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Never returns null. An unlisted chapter gets a fresh EndChapterReward that shares
	/// m_DefaultEndChapterReward, and the dictionary key is one-based.
	/// </summary>
	public EndChapterReward FindEndOfChapterReward( int levelSetIndex ) // here, 'levelSetIndex' is zero based set index
	{
		// look for a specific cook for a specific chapter
		EndChapterReward result;
		m_ChapterDict.TryGetValue( levelSetIndex + 1, out result );
		if (result == null)
		{
			// if we can't find a specific cook for this end of chapter, use the default chapter reward and fake the index
			result = new EndChapterReward();
			result.m_RewardInfo = m_DefaultEndChapterReward;
			result.m_Chapter = levelSetIndex + 1;
		}
		if (result.m_RewardInfo == null)
		{	
			Debug.LogWarning("No Default reward was found, have you forgotten to add it to PersistantObjects ?");	
		}
		return result;
	}
	
	// what I call an End Of Chapter Reward is another way to unlock chapter scoring if the highest chapter the player has reached
	// is too many chapters ahead of the player. (Visual feedback indicates to the player that they should stop picking up scores in future chapters)
	public bool FindLatestUncompletedEndChapterReward(int nWithinThreshold, out int nFoundChapterIndex, out int nFoundStarsAchieved, out int nFoundStarsRequired)
	{
		nFoundChapterIndex=-1;
		nFoundStarsAchieved=0;
		nFoundStarsRequired=0;

		PuzzleLevelGame levelGameInstance = PuzzleLevelGame.instance;
		if (levelGameInstance == null)
		{
			return false;
		}

		ProgressTracking pTracker = Game.Get.progressTracking;
		if(pTracker==null)
		{
			return false;
		}

		// Get the highest completed level
		int lastCompletedLevelIndex = zSybeZoUser.lastCompletedLevelIndex;

		// If there's no levels completed, we can't calculate figures
		if( lastCompletedLevelIndex <= 0 )
		{
			return false;
		}
		
		List<int> starCountsPerLevel = zCurrentUser.instance.getListInt("StarCountPerLevel", UserDataStore.LocalAndServer);
		if(starCountsPerLevel==null)
		{
			return false;	
		}

		// Clamped so that getLevelSetIndex receives a valid level index.
		if( lastCompletedLevelIndex >= levelGameInstance.levelCount )
		{
			lastCompletedLevelIndex = levelGameInstance.levelCount - 1;
		}

		// Find the currently active level
		int nActiveChapterIndex = levelGameInstance.getLevelSetIndex( lastCompletedLevelIndex );

		// Walk backwards from the current chapter until reaching the start, to find the first candidate chapter for which
		// a chapter score is yet to be collected.
		for(int nChapter=nActiveChapterIndex;nChapter>=0;nChapter--)
		{
			int nFirstLevelOfSet = levelGameInstance.GetFirstLevelOfSet( nChapter );
			int nLastLevelOfSet = levelGameInstance.GetLastLevelOfSet( nChapter  );

			int nChapterStars=0;
			for( int nLevel=nFirstLevelOfSet;nLevel<=nLastLevelOfSet;nLevel++)
			{
				// The star list can be shorter than the level count, and levels with no entry
				// count as zero stars.
				if (nLevel >= starCountsPerLevel.Count)
				{
					break;
				}
				nChapterStars+= starCountsPerLevel[nLevel];
			}


			int nStarsNeeded = 0;

			// See if this chapter has a custom x-as-score needed to open chapter on map
			bool isFullScoreNeeded = true;
			EndChapterReward reward = FindEndOfChapterReward( nChapter );
			foreach( MapRewardRequirement req in reward.m_RewardInfo.m_AdditionalRequirements )
			{
				if( req.m_Requirement == MapRewardRequirement.RequirementType.StarCount )
				{
					isFullScoreNeeded = false;
					nStarsNeeded = req.m_Parameter;
					break;
				}
			}

			// Otherwise, see if the chapter has a full score needed
			if( isFullScoreNeeded )
			{
				int nPuzzleCount = PuzzleLevelGame.instance.puzzleLevelSets[nChapter].m_PuzzleCount;
		
				// Make the threshold be three stars per level
				nStarsNeeded = nPuzzleCount * 3;
			}

			int nDiff = nStarsNeeded - nChapterStars;

			// Chapters that already meet their goal are skipped, and the newest chapter that is
			// short of its goal is returned first.
			if( nDiff > 0 )
			{
				// Accept the chapter if no threshold is given or it is within the threshold
				if( nWithinThreshold<=0
				    || nDiff <= nWithinThreshold )
				{
					nFoundChapterIndex = nChapter;
					nFoundStarsAchieved = nChapterStars;
					nFoundStarsRequired = nStarsNeeded;

					return true;
				}
			}
		}

		return false;	
	}
}
