/*
 * Keeps the inspector-filled list of chef outfits and exposes the manager as a static singleton.
 * When game config updates arrive, each outfit reloads its config adjustments, and those reloads
 * also set the shared popup level frequency. Lookups by numeric identifier or coin product key
 * resolve outfits, including the variation a user has equipped. Daily coin bonus checks combine
 * the user's stored collection date with a debug toggle registered once player prefs have loaded.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;	// IEnumerable<T>
using WelmeRa;

public class ChefShopManager : MonoBehaviour 
{
	private ZEventBank m_EventBank;

	// User Inputs
	public List<ChefOutfit> m_ChefOutfits = new List<ChefOutfit>();
	public static readonly int DEFAULT_OUTFIT_IDENTIFIER        = 65535;
	/// <summary>
	/// Overwritten from config inside each outfit's GCMods, so it only changes after a config
	/// update reaches at least one outfit.
	/// </summary>
	public static int m_ShowChefShopPopupLevelFrequency = 20;

	public static ChefShopManager Get
	{
		get; private set;
	}

	private void Awake()
	{
		// Set by whichever instance wakes last; nothing stops a later instance from replacing it.
		Get = this;
		
		// Deferred until player prefs finish loading, then registers the debug toggle that
		// CheckForDailyBonus passes on and clears.
		WelmeRa.PlayerPrefs.ExecuteAfterLoad(LocalLoad);
	}

	void LocalLoad()
	{
		DebugMenu.AddBool("GiveOutfitRewawrd", false);
	}

	private void OnEnable()
	{
		// The listener exists only while enabled; OnDisable removes it, so config updates sent
		// while disabled are not applied.
		m_EventBank = new ZEventBank
		(
			ZEventBank.Listener<GameConfigUpdatedEvent>(OnGameConfigUpdatedEvent)
		);
	}
	
	private void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	private void OnGameConfigUpdatedEvent(GameConfigUpdatedEvent e)
	{
		// With an empty outfit list, neither the adjustments nor the static popup frequency are
		// refreshed.
		foreach (ChefOutfit outfit in m_ChefOutfits)
		{
			outfit.GCMods();
		}
	}

	/// <summary>
	/// Linear scan that returns the first outfit with a matching identifier, or null; a later
	/// duplicate is never found.
	/// </summary>
	public ChefOutfit GetOutfit(int nIdentifier)
	{
		foreach (ChefOutfit outfit in m_ChefOutfits)
		{
			if (outfit.m_Identifier == nIdentifier)
			{
				return outfit;
			}
		}

		return null;
	}

	/// <summary>
	/// Same first-match scan, using string equality on the coin product key.
	/// </summary>
	public ChefOutfit GetOutfit(string sKey)
	{
		foreach (ChefOutfit o in m_ChefOutfits)
		{
			if (o.m_CoinProductIdentifier == sKey )
			{
				return o;
			}
		}

		return null;
	}

	public IEnumerable<ChefOutfit> GetOutfits()
	{
		// Returns the live list rather than a copy.
		return m_ChefOutfits;
	}

	/// <summary>
	/// Returns null when the user is null, has no equipped outfit, the outfit id is unknown, or the
	/// variation index is past the end; e.g. index 2 with two variations yields null.
	/// </summary>
	public ChefOutfit.Variation GetEquippedOutfitVariation(zUser user)
	{
		if (user == null)
			return null;

		int outfitId;
		int equippedVariation;
		if (zFriendFlixUser.GetEquippedOutfit(user, out outfitId, out equippedVariation))
		{
			ChefOutfit o = GetOutfit(outfitId);
			if (o != null && o.m_Variations.Count > equippedVariation)
			{
				return o.m_Variations[equippedVariation];
			}
		}

		return null;
	}

	/// <summary>
	/// True only when the user's daily coin bonus is positive and either no collection date is
	/// stored yet or the time check reports that the period has passed.
	/// </summary>
	public bool CheckForDailyBonus( )
	{
		int dailyBonus = zFriendFlixUser.GetDailyCoinBonus(zCurrentUser.instance);
		if (dailyBonus <= 0)
			return false;

		bool bShowScreen = false;

		// A user with no stored collection date gets the screen without any time check.
		bShowScreen = !zCurrentUser.instance.hasKey("LastCollectDailyCoinBonusDate", UserDataStore.LocalAndServer);
		if (bShowScreen == false)
		{
			bShowScreen = zFriendFlixUser.hasTimeLapsed(false,
				"LastCollectDailyCoinBonusDate", FBUtil.GetDateFormat(), "OutfitBonusTimeHours",
				DateTime.MaxValue, "GiveOutfitRewawrd", 
				1, 24);	// Once a day
		}

		if (bShowScreen)
		{
			// Clears the debug toggle that was passed to the time check once the screen is due.
			DebugMenu.SetBool("GiveOutfitRewawrd", false);
		}

		return bShowScreen;
	}

	public bool CheckShowChefShopPopup()
	{
		return false;
	}

	[Serializable]
	public class ChefOutfit
	{
		public int			m_Identifier;
		public string		m_CoinProductIdentifier;		// This is the key into the price list (PriceList.unity)
		public string		m_DisplayName;
		public int			m_DailyBonus;					// Coins Earned*
		public int			m_MaxHearts;					// * 0 = No Lives earned. Daily Limit
		public string		m_OwnedParticlePrefabName;
		public string		m_UnlockedParticlePrefabName;
		public List<Variation> m_Variations;

		private int			m_DailyBonusAdjust 				= 0;
		private int			m_MaxHeartsAdjust 				= 0;

		/// <summary>
		/// A purchased value stored for this outfit's identifier in the user's JSON map wins over
		/// base plus adjustment; e.g. base 10 with adjustment 5 gives 15 unless the map holds an
		/// entry, whose string value is parsed instead.
		/// </summary>
		public int DailyBonus
		{
			get
			{
				string ownedOutfitPurchasedValuesJSON = zCurrentUser.instance.getString("OwnedOutfitPurchasedValues", string.Empty, UserDataStore.LocalAndServer);
				Hashtable outfitPurchasedValues = (Hashtable)ZMiniJSON.Decode(ownedOutfitPurchasedValuesJSON);
				if (outfitPurchasedValues != null && outfitPurchasedValues.Contains(m_Identifier.ToString()))
				{
					string value = (string)outfitPurchasedValues[m_Identifier.ToString()];
					int bonus = int.Parse(value);
					return bonus;
				}

				return (m_DailyBonus + m_DailyBonusAdjust);
			}
		}

		/// <summary>
		/// Base plus config adjustment, e.g. 3 + 2 = 5; the adjustment stays 0 until GCMods finds a
		/// config entry.
		/// </summary>
		public int MaxHearts
		{
			get
			{
				return (m_MaxHearts + m_MaxHeartsAdjust);
			}
		}

		[Serializable]
		public class Variation
		{
			public string m_ChefOutfitPrefabName;
			public string m_FriendOutfitPrefabName;
			public string m_HatPrefabName;
			public Color m_Color;
		}

		/// <summary>
		/// Both adjustments are cleared first, so an outfit whose config entry disappears falls
		/// back to its base values. The entry is found by coin product key and split on commas:
		/// field 0 sets the bonus adjustment, field 1 the hearts adjustment, and later fields are
		/// ignored. An unparsable field leaves its adjustment at 0; e.g. "5,2" gives +5 coins and
		/// +2 hearts.
		/// </summary>
		public void GCMods()
		{
			m_DailyBonusAdjust				= 0;
			m_MaxHeartsAdjust				= 0;

			string sValues;
			if (GameConfig.TryGetValue("ChefOutfit", m_CoinProductIdentifier, out sValues))
			{
				string[] split = sValues.Split(",".ToCharArray());
				int n = 0;
				for (int i = 0; i < split.Length; i++)
				{
					switch (i)
					{
						case 0:
							if (int.TryParse(split[i], out n))
							{
								m_DailyBonusAdjust = n;
							}
							break;

						case 1:
							if (int.TryParse(split[i], out n))
							{
								m_MaxHeartsAdjust = n;
							}
							break;
					}
				}
			}
			// The first field is assigned to the static frequency.
			if (GameConfig.TryGetValue("ShowChefShopPopupLevelFrequency", out sValues))
			{
				string[] split = sValues.Split(",".ToCharArray());
				int n = 0;
				for (int i = 0; i < split.Length; i++)
				{
					switch (i)
					{
						// The frequency is not reset first, so an unparsable first field keeps the
						// previous value.
						case 0:
							if (int.TryParse(split[i], out n))
							{
								ChefShopManager.m_ShowChefShopPopupLevelFrequency = n;
							}
							break;
					}
				}
			}
		}
	}
}
