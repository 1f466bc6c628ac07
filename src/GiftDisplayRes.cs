/*
 * Maps each gift type to its list prefab name and message. The resource is loaded the first time
 * the static lookup finds no instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class GiftDisplayRes : SimpleRes<GiftDisplayRes>
{
	[System.Serializable]
	public class GiftInfo
	{
		public zFriendFlixUser.GiftTypes	m_GiftType;
		public string						m_ListDisplayPrefab;
		public QuantityRangeStrings			m_Message;
	}

	public List<GiftInfo>					m_GiftInfos;

	public static GiftInfo GetGiftInfo(zFriendFlixUser.GiftTypes eGiftType)
	{
		if (instance == null)
			LoadInstance("GiftDisplay/GiftDisplayRes");
		return instance.InstanceGetGiftInfo(eGiftType);
	}

	public GiftInfo InstanceGetGiftInfo(zFriendFlixUser.GiftTypes eGiftType)
	{
		// The first matching entry wins, and null is returned when no entry matches.
		foreach (GiftInfo pGI in m_GiftInfos)
		{
			if(pGI.m_GiftType == eGiftType)
				return pGI;
		}

		return null;
	}
}
