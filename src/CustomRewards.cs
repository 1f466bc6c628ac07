/*
 * Defines reward data and its runtime registry. A CustomReward is an ID, a list of gifts with
 * quantities, and a set of levels that must all be starred. On Awake, CustomRewards maps IDs to
 * list indexes, converts required levels to zero-based indexes and pads the available event's
 * reward progress. Collecting a reward logs analytics, grants each gift and marks its progress
 * entry collected. The JSON methods read and write the same fields, storing gift types as
 * lower-case names.
 */
using LitJson;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class CustomGift
{
    public zFriendFlixUser.GiftTypes gift;
    public int quantity;

    /// <summary>
    /// Returns false, changing nothing, when the gift key is absent. A missing quantity keeps the
    /// old value.
    /// </summary>
    public bool FromJSON(Hashtable table)
    {
        string sGift = null;
        JSONHelper.TryGetString(table, "gift", ref sGift);
        if(sGift == null)
        {
            return false;
        }
        gift = zFriendFlixUser.instance.getGiftType(sGift);
        JSONHelper.TryGetInt(table, "quantity", ref quantity);

        return true;
    }

    public void ToJSON(Hashtable table)
    {
        table["gift"] = gift.ToString().ToLower();
        table["quantity"] = quantity;
   }
}

[System.Serializable]
public class CustomReward
{
    public string rewardID;
    [Header("Gifts")]
    public List<CustomGift> gifts;

    [Header("Requirements")]
    public string requiredLevels;
    public List<int> requiredLevelList {get; set;}

    /// <summary>
    /// A gifts array replaces the whole gift list; without one, the existing gifts stay. The index
    /// list is rebuilt only when requiredLevels is present.
    /// </summary>
    public void FromJSON(Hashtable table)
    {
        JSONHelper.TryGetString(table, "rewardID", ref rewardID);
	
		ArrayList giftsData = null;
        JSONHelper.TryGetArray(table, "gifts", ref giftsData);
        if(giftsData != null)
        {
            gifts.Clear();
            for(int i=0; i<giftsData.Count; i++)
            {
                Hashtable itemData = giftsData[i] as Hashtable;
                CustomGift item = new CustomGift();
                item.FromJSON(itemData);
                gifts.Add(item);
            }
        }


        string sRequiredLevels = null;
		if(JSONHelper.TryGetString(table, "requiredLevels", ref sRequiredLevels))
		{
			requiredLevels = sRequiredLevels;
			requiredLevelList = new List<int>();
			CustomLevelProgression.BuildRequiredLevels(sRequiredLevels, requiredLevelList);
		}
    }

    public void ToJSON(Hashtable table)
    {
        table["rewardID"] = rewardID;
        
        table["requiredLevels"] = requiredLevels;

		ArrayList giftsData = new ArrayList();
		foreach(CustomGift item in gifts)
		{
			Hashtable itemData = new Hashtable();
            item.ToJSON(itemData);
			giftsData.Add(itemData);
		}
        
        table["gifts"] = giftsData;
    }
}

public class CustomRewards : MonoBehaviour
{
    public List<CustomReward> rewardList;
    public Dictionary<string, int> m_rewardIDToRewardIndex;

    void Awake()
    {
		BuildRewardInfo();
		BuildRewardProgress();
    }

	/// <summary>
	/// Dictionary.Add throws on a repeated or null rewardID, so IDs must be unique and set.
	/// </summary>
	void BuildRewardInfo()
	{
		m_rewardIDToRewardIndex = new Dictionary<string, int>();
		for(int i=0; i<rewardList.Count; i++)
		{
			CustomReward reward = rewardList[i];
			
			string sReward = reward.rewardID;
			m_rewardIDToRewardIndex.Add(sReward, i);
			
			reward.requiredLevelList = new List<int>();
			CustomLevelProgression.BuildRequiredLevels(reward.requiredLevels, reward.requiredLevelList);
		}
	}

	void AssertValidIndex(int nRewardIndex)
	{
	}

	/// <summary>
	/// Does nothing without an available event. Otherwise it adds entries only past the current
	/// length and keeps existing ones.
	/// </summary>
	void BuildRewardProgress()
	{
		GameEvent availableEvent = GameEventManager.get.availableEvent;
		if(availableEvent == null)
		{
			return;
		}

		List<RewardProgress> progressList = availableEvent.m_Progress.rewards;
		List<CustomReward> rewards = rewardList;
		for(int i=progressList.Count; i<rewards.Count; i++)
		{
			progressList.Add(new RewardProgress());
		}
	}

	/// <summary>
	/// The event name falls back to "none" when no event is available. Gifts are granted before the
	/// entry is flagged collected. Nothing here saves progress; CustomLevelMap.CollectReward calls
	/// its saveProgress callback afterward.
	/// </summary>
	public void CollectReward(int nRewardIndex, List<RewardProgress> rewardProgressList)
	{
		AssertValidIndex(nRewardIndex);
		CustomReward reward = rewardList[nRewardIndex];

		string eventName = GameEventManager.get.availableEvent == null ? "none" : GameEventManager.get.availableEvent.m_Data.m_Name;
		string rewardName = reward.rewardID;
		SOList parms = new SOList();
		parms.Add("EventName", eventName);
		parms.Add("RewardName", reward.rewardID);
		Analytics.LogEventUP("Engagement", "CustomReward", null, "Collect", parms);

		Analytics.TrackCount("custom_reward", 1, "collect", eventName, rewardName, null, null, null);

		foreach(CustomGift giftData in reward.gifts)
		{
			zFriendFlixUser.acceptGift(giftData.gift, giftData.quantity, true, "CustomReward");
		}	

		rewardProgressList[nRewardIndex].collected = true;
	}

	/// <summary>
	/// Returns -1 for an unknown ID, which GetReward turns into null.
	/// </summary>
	public int GetRewardIndex(string sRewardID)
	{
		int nRewardIndex = -1;
		if(!m_rewardIDToRewardIndex.TryGetValue(sRewardID, out nRewardIndex))
		{
			return -1;
		}
		return nRewardIndex;
	}

	public CustomReward GetReward(string sRewardID)
	{
		int nRewardIndex = GetRewardIndex(sRewardID);
		if(nRewardIndex < 0)
		{
			return null;
		}
		return rewardList[nRewardIndex];
	}

	/// <summary>
	/// Unlike level unlocking, there is no any-of option: every required level needs a star. No
	/// requirements means unlocked, and an index past the list is locked.
	/// </summary>
	public bool CalcIsRewardUnlocked(int nReward, List<LevelProgress> progressList)
	{
		if(nReward >= rewardList.Count)
		{
			return false;
		}

		CustomReward reward = rewardList[nReward];

        bool unlocked = true;
		foreach(int nLevelIndex in reward.requiredLevelList)
		{
			int nLevel = nLevelIndex;
			unlocked &= progressList[nLevel].stars > 0;
        }

        return unlocked;
	}

	/// <summary>
	/// Merges by rewardID. Entries without one are skipped, and known IDs update the existing
	/// reward in place.
	/// </summary>
	public void FromJSON(Hashtable progressionTable)
	{
		// merge in existing rewards
		ArrayList rewardsData = null;
		JSONHelper.TryGetArray(progressionTable, "rewardList", ref rewardsData);
		if(rewardsData == null)
		{
			return;
		}
		
		for(int i=0; i<rewardsData.Count; i++)
		{
			Hashtable rewardData = rewardsData[i] as Hashtable;
			string sRewardID = null;
			JSONHelper.TryGetString(rewardData, "rewardID", ref sRewardID);
			if(sRewardID == null)
			{
				continue;
			}

			int nRewardIndex = GetRewardIndex(sRewardID);
			CustomReward reward = null;
			if(nRewardIndex < 0)
			{
				reward = new CustomReward();
			}
			else
			{
				AssertValidIndex(nRewardIndex);
				reward = rewardList[nRewardIndex];
			}

			reward.FromJSON(rewardData);
		}
	}

	/// <summary>
	/// Writes rewards in list order under the rewardList key that FromJSON reads.
	/// </summary>
	public void ToJSON(Hashtable table)
	{
		ArrayList rewardData = new ArrayList();
		foreach(CustomReward reward in rewardList)
		{
			Hashtable arrayTable = new Hashtable();

			reward.ToJSON(arrayTable);

			rewardData.Add(arrayTable);
		}

		table["rewardList"] = rewardData;
	}
}
