using System;
using System.Collections.Generic;

/// <summary>
/// Gifts handed out together (e.g. for a local notification). Unusable when any of them may not be
/// given now (zSybeZoUser.isGiftAllowed).
/// </summary>
[Serializable]
public class RewardSet
{
	[Serializable]
	public class Reward
	{
		public zFriendFlixUser.GiftTypes m_GiftType;
		public int m_Quantity;
	}

	public List<Reward> m_Rewards = new List<Reward>();

	public RewardSet()
	{
	}

	public RewardSet(RewardSet oOther)
	{
		if (oOther == null || oOther.m_Rewards == null)
			return;
		foreach (Reward oReward in oOther.m_Rewards)
			m_Rewards.Add(new Reward { m_GiftType = oReward.m_GiftType, m_Quantity = oReward.m_Quantity });
	}

	public bool unusable
	{
		get { return m_Rewards != null && m_Rewards.Exists(r => !zSybeZoUser.isGiftAllowed(r.m_GiftType)); }
	}
}
