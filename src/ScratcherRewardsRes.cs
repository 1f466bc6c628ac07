/*
 * Serialized asset listing reward tiers, each a list of item sets with a presentation prefab, plus
 * node display prefabs looked up by ID; LoadResource fetches the asset from Resources.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ScratcherRewardsRes : ScriptableObject
{
	[Serializable]
	public class RewardItem
	{
		public zSybeZoUser.GiftTypes						m_GiftType;
		public int												m_Quantity = 1;
	}

	[Serializable]
	public class RewardSet2
	{
		public List<RewardItem>				m_ItemList;
		public GameObject					m_PresentationPrefab;
	}

	[Serializable]
	public class RewardTier
	{
		public List<RewardSet2>				m_SetList;
	}

	[Serializable]
	public class PresentationInfo
	{
		public string						m_ID;
		public GameObject					m_NodeDisplayPrefab;
	}

	public List<RewardTier>					m_RewardTierList;
	public List<PresentationInfo>			m_PresentationInfoList;


	public static ScratcherRewardsRes		LoadResource()
	{
		ScratcherRewardsRes		res = (ScratcherRewardsRes)Resources.Load("ScratcherRewards/ScratcherRewardsRes");
		return res;
	}

	public List< RewardSet2 >					ConstructRewardList( int nTier, int nNumElements )
	{
		List< RewardSet2 >							rewardList = new List<RewardSet2>();
		for( int i = 0; i < nNumElements; ++i )
		{
			// Each pick is a separate AIUtils.RandomElement call on the tier's list, so sets can
			// repeat; nTier must be a valid index.
			rewardList.Add( AIUtils.RandomElement( m_RewardTierList[ nTier ].m_SetList ) );
		}
		return rewardList;
	}
					
	public PresentationInfo						GetPresentationInfo( string sID )
	{
		// Linear search returning the first entry with a matching ID, or null if none matches.
		foreach( PresentationInfo info in m_PresentationInfoList )
		{
			if( info.m_ID == sID )
			{
				return info;
			}
		}
		return null;
	}
}
