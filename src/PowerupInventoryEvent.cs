using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The player's powerups (Game.powerupInventory): one Inventory for each powerup of the Powerups
/// asset. Counts live in the current user's data under zFriendFlixUser.getInventoryKey of the
/// powerup's gift type, where gifts of it are added too. The event is raised whenever an entry
/// changes.
/// </summary>
public class PowerupInventoryEvent : ZGameEvent
{
	/// <summary>
	/// What a powerup does; the n-th powerup of the Powerups asset has the n-th type.
	/// </summary>
	public enum ePowerups
	{
		kBasicAssist,
		kSwap,
		kQuickDefuseBomb,
		kKeyUnlock
	}

	public class Inventory
	{
		private PowerupInventoryEvent m_Owner;

		public Inventory(PowerupInventoryEvent owner, Powerup powerup, ePowerups eType)
		{
			m_Owner = owner;
			getPowerup = powerup;
			type = eType;
		}

		public Powerup getPowerup { get; private set; }
		public string getID { get { return getPowerup.m_DisplayName; } }
		public ePowerups type { get; private set; }
		/// <summary>
		/// The sound played when the powerup starts, e.g. "PowerupSwap".
		/// </summary>
		public string sfxType { get { return "Powerup" + type.ToString().Substring(1); } }

		/// <summary>
		/// How many the player has.
		/// </summary>
		public int available
		{
			get
			{
				zUser user = zCurrentUser.instance;
				return user != null ? user.getInt(inventoryKey, 0, UserDataStore.LocalAndServer) : 0;
			}
			set
			{
				zUser user = zCurrentUser.instance;
				if (user == null)
					return;
				int nOld = available;
				int nNew = Mathf.Max(0, value);
				if (nNew == nOld)
					return;
				user.setInt(inventoryKey, nNew, UserDataStore.LocalAndServer);
				Analytics.PowerupUpdate(getID, nNew - nOld, nNew);
				if (nNew == 0)
					enabled = false;
				m_Owner.Changed();
			}
		}

		public int getPowerupCount()
		{
			return available;
		}

		/// <summary>
		/// Unlocked by its unlock presentation (Unlock), by completing the level that introduces
		/// it, or by having some.
		/// </summary>
		public bool unlocked
		{
			get
			{
				zUser user = zCurrentUser.instance;
				if (user != null && user.getBool(unlockKey, false, UserDataStore.LocalAndServer))
					return true;
				int nLevel = getPowerup.findUnlockLevel;
				if (nLevel != int.MaxValue && zFriendFlixUser.hasProgressedToLevel(nLevel + 1))
					return true;
				return available > 0;
			}
		}

		public bool canUse { get { return unlocked && available > 0; } }
		public bool canBuy { get { return unlocked && available <= 0 && getPowerup.m_Purchaseable; } }

		/// <summary>
		/// Taken out of the in-game powerup queue for use; the queue sets it and clears it when
		/// the powerup comes back.
		/// </summary>
		public bool removed { get; set; }

		/// <summary>
		/// A pregame powerup chosen for the next puzzle.
		/// </summary>
		public bool enabled { get; private set; }

		/// <summary>
		/// Chooses or unchooses the powerup for the next puzzle; one the player has none of stays
		/// unchosen.
		/// </summary>
		public void toggleEnabled()
		{
			enabled = !enabled && canUse;
			m_Owner.Changed();
		}

		/// <summary>
		/// Adds what the powerup's coin product gives, after its coins were spent. bSave writes the
		/// user at once.
		/// </summary>
		public void buy(bool bSave, int nTotalPurchaseCents)
		{
			CoinPurchaseProduct product = CoinPurchaseProducts.instance.getProduct(getPowerup.m_CoinProductID);
			int nQuantity = (product != null && product.Quantity > 0) ? product.Quantity : 1;
			available += nQuantity;
			if (bSave)
				zCurrentUser.instance.save(UserDataStore.LocalAndServer);
		}

		/// <summary>
		/// Spends one, if the player has any.
		/// </summary>
		public void expendIfPowerup()
		{
			if (available > 0)
				available -= 1;
		}

		/// <summary>
		/// Unlocks the powerup and gives its free unlock count; false if it was already unlocked.
		/// </summary>
		public bool Unlock()
		{
			zUser user = zCurrentUser.instance;
			if (user == null || user.getBool(unlockKey, false, UserDataStore.LocalAndServer))
				return false;
			user.setBool(unlockKey, true, UserDataStore.LocalAndServer);
			available += getPowerup.GetUnlockCount();
			m_Owner.Changed();
			return true;
		}

		private string inventoryKey { get { return zFriendFlixUser.getInventoryKey(getPowerup.m_GiftType); } }
		private string unlockKey { get { return "PowerupUnlocked_" + getID; } }
	}

	public PowerupInventoryEvent()
	{
		invList = new List<Inventory>();
		Powerups powerups = Resources.Load<Powerups>(zSybeZoUser.POWERUPS_RESOURCE);
		if (powerups == null || powerups.m_Powerups == null)
			return;
		for (int i = 0; i < powerups.m_Powerups.Count; ++i)
		{
			invList.Add(new Inventory(this, powerups.m_Powerups[i], (ePowerups)i));
		}
	}

	public List<Inventory> invList { get; private set; }

	/// <summary>
	/// The entry of the powerup with this display name, or null.
	/// </summary>
	public Inventory getInv(string sID)
	{
		return invList.Find(inv => inv.getID == sID);
	}

	private void Changed()
	{
		ZEventSystem.Raise(this);
	}
}
