using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Gifts owed to the player (notification rewards, cross promotion, turning notifications on).
/// Each credit waits, saved with the player, until its gift popup is collected; the popups queue on
/// UIGlobal. Credits still owed at launch are queued again.
/// </summary>
public class zCrazyKitchenCredits
{
	public class Credit
	{
		public Credit(string sGiftType, int nQuantity, string sDescription, string sSource)
		{
			giftType = zFriendFlixUser.instance.getGiftType(sGiftType);
			quantity = nQuantity;
			description = sDescription;
			source = sSource;
		}

		public zFriendFlixUser.GiftTypes giftType { get; private set; }
		public int quantity { get; private set; }
		public string description { get; private set; }
		public string source { get; private set; }

		public Hashtable ToTable()
		{
			return new Hashtable { { "gift", giftType.ToString() }, { "quantity", quantity }, { "description", description }, { "source", source } };
		}

		public static Credit FromTable(Hashtable oTable)
		{
			return new Credit(oTable.ExtractValue("gift", string.Empty), oTable.ExtractValue("quantity", 0), oTable.ExtractValue("description", string.Empty), oTable.ExtractValue("source", string.Empty));
		}
	}

	private const string PENDING_KEY = "PendingCredits";

	private static zCrazyKitchenCredits ms_Instance;
	public static zCrazyKitchenCredits instance
	{
		get
		{
			if (ms_Instance == null)
			{
				ms_Instance = new zCrazyKitchenCredits();
				ms_Instance.Restore();
			}
			return ms_Instance;
		}
	}

	private List<Credit> m_Pending = new List<Credit>();

	void Restore()
	{
		ArrayList aSaved = ZMiniJSON.Decode(zCurrentUser.instance.getString(PENDING_KEY, string.Empty, UserDataStore.Local)) as ArrayList;
		if (aSaved == null)
			return;
		foreach (object o in aSaved)
		{
			Hashtable oTable = o as Hashtable;
			if (oTable != null)
				Queue(Credit.FromTable(oTable));
		}
	}

	void Save()
	{
		ArrayList aSaved = new ArrayList();
		foreach (Credit oCredit in m_Pending)
			aSaved.Add(oCredit.ToTable());
		zCurrentUser.instance.setString(PENDING_KEY, ZMiniJSON.Encode(aSaved), UserDataStore.Local);
		zCurrentUser.instance.save(UserDataStore.Local);
	}

	/// <summary>
	/// Owes the player the credit; an unknown gift or no quantity is dropped.
	/// </summary>
	public void AddCredit(Credit oCredit)
	{
		if (oCredit == null || oCredit.giftType == zFriendFlixUser.GiftTypes.invalid || oCredit.quantity <= 0)
			return;
		Queue(oCredit);
		Save();
	}

	/// <summary>
	/// Owes every gift of the set, marked with its source.
	/// </summary>
	public static void AddCredit(RewardSet oRewards, string sSource)
	{
		if (oRewards == null || oRewards.m_Rewards == null)
			return;
		foreach (RewardSet.Reward oReward in oRewards.m_Rewards)
			instance.AddCredit(new Credit(oReward.m_GiftType.ToString(), oReward.m_Quantity, null, sSource));
	}

	void Queue(Credit oCredit)
	{
		m_Pending.Add(oCredit);
		GiftParameters oGift = new GiftParameters(oCredit, "#Credit_Title");
		oGift.m_Source = oCredit.source;
		if (!string.IsNullOrEmpty(oCredit.description))
			oGift.m_Description = oCredit.description;
		oGift.m_Callback = (parameters, bCollected) =>
		{
			if (!bCollected)
				return;
			m_Pending.Remove(parameters.m_Credit);
			Save();
		};
		if (UIGlobal.instance != null)
			UIGlobal.instance.EnqueueGift(oGift);
	}
}
