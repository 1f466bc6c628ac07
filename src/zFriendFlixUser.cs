using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The game's rules over a player's data: gifts and the powerup inventory, the coin wallet, lives
/// for photos, golden hearts, viral gates, quests, outfits, friends' user names and app requests to
/// Facebook friends. Static members work on the current user unless a user is given; instance
/// holds the few per-session states.
/// </summary>
public class zFriendFlixUser
{
	public enum GiftTypes
	{
		invalid,
		Coins,
		life,
		UnlimitedHeart,
		unlocklevelset,
		BeatPuzzle,
		PowerupFriend,
		PowerupHammer,
		PowerupDoubleSpatula,
		PowerupExtraMoves,
		PowerupSwap
	}

	[Flags]
	public enum GoldenHeartProperty
	{
		UnlimitedLives = 1,
		AtLeastOneDayLong = 2,
		BypassViralGates = 4
	}

	/// <summary>
	/// Kept for the signature of AppRequest.tryAcceptGiftAsync.
	/// </summary>
	public class CAsyncOperationResult
	{
		public bool m_bSuccess;
	}

	public delegate void AppRequestCallback(bool bSucceeded, int nInvited, string sResponse);

	public const string COINS_LEGACY_KEY = "Coins";
	public const string COINS_FREE_KEY = "CoinsFree";
	public const string COINS_PAID_KEY = "CoinsPaid";
	private const string GOLDEN_START_KEY = "SyncedGoldenHeartStartDate";
	private const string GOLDEN_HOURS_KEY = "SyncedGoldenHeartDurationHours";
	private const string GOLDEN_MASK_KEY = "GoldenHeartPropertyMask";
	private const string UNLOCKED_LEVEL_SETS_KEY = "UnlockedLevelSets";
	private const string LEVEL_SET_GIFTS_KEY = "UnlockedLevelSetGifts";
	private const string BUNDLED_GIFT_CLAIMS_KEY = "BundledGiftClaims";

	private static zFriendFlixUser ms_Instance;
	public static zFriendFlixUser instance
	{
		get
		{
			if (ms_Instance == null)
				ms_Instance = new zSybeZoUser();
			return ms_Instance;
		}
	}

	/// <summary>
	/// Keys of the user's data that hold int lists.
	/// </summary>
	public List<string> m_ListIntKeys = new List<string> { "CollectedMapRewards", "StarCountPerLevel", "OwnedOutfits", UNLOCKED_LEVEL_SETS_KEY };

	private bool m_bLifeForPhotoPending;

	static zCurrentUser me { get { return zCurrentUser.instance; } }

	//// Gifts ////

	public GiftTypes getGiftType(string sGift)
	{
		GiftTypes eType;
		if (!string.IsNullOrEmpty(sGift) && Enum.TryParse(sGift.Trim(), true, out eType) && Enum.IsDefined(typeof(GiftTypes), eType))
			return eType;
		return GiftTypes.invalid;
	}

	/// <summary>
	/// The field naming a gift in app request data.
	/// </summary>
	public static string getKeyForGiftType(GiftTypes eType)
	{
		return "gift_" + eType.ToString().ToLowerInvariant();
	}

	/// <summary>
	/// Where the current user's count of a powerup gift is kept.
	/// </summary>
	public static string getInventoryKey(GiftTypes eType)
	{
		return "Inventory_" + eType;
	}

	/// <summary>
	/// Gives the current user a gift: coins to the free bucket, lives, golden-heart hours,
	/// powerups to the inventory. bSave writes the user at once; sSource names the gift's origin.
	/// </summary>
	public static void acceptGift(GiftTypes eType, int nQuantity, bool bSave, string sSource)
	{
		if (eType == GiftTypes.invalid || nQuantity <= 0)
			return;
		switch (eType)
		{
			case GiftTypes.Coins:
				me.addInt(COINS_FREE_KEY, nQuantity, 0, UserDataStore.LocalAndServer);
				break;
			case GiftTypes.life:
				if (Game.Get != null && Game.Get.progressTracking != null)
					Game.Get.progressTracking.life.GiftedLife(nQuantity);
				break;
			case GiftTypes.UnlimitedHeart:
				AddGoldenHeartHours(me, nQuantity);
				break;
			case GiftTypes.unlocklevelset:
				// Taken by the request that carries it (acceptUnlockLevelSetGift).
				break;
			case GiftTypes.BeatPuzzle:
				// A friend beat the player's puzzle (level nQuantity, counted from 1): when it is
				// the level the player is on, it counts as passed.
				if (Game.Get != null && Game.Get.progressTracking != null && nQuantity == lastCompletedLevel + 1)
					Game.Get.progressTracking.LevelOver(nQuantity - 1, true, 1, 0);
				break;
			default:
				me.addInt(getInventoryKey(eType), nQuantity, 0, UserDataStore.LocalAndServer);
				break;
		}
		Analytics.TrackCount("gift_received", nQuantity, eType.ToString(), sSource ?? "unspecified");
		if (bSave)
			me.save(UserDataStore.LocalAndServer);
	}

	/// <summary>
	/// A friend's key for a viral gate; enough keys ("ViralGateKeysRequired") open the level set.
	/// </summary>
	public static void acceptUnlockLevelSetGift(AppRequest oRequest)
	{
		int nLevelSet = oRequest.m_Quantity;
		Dictionary<string, object> oGifts = me.getDictionary(LEVEL_SET_GIFTS_KEY) ?? new Dictionary<string, object>();
		string sFrom = oRequest.m_From != null ? oRequest.m_From.getString(zUser.data.FacebookId, oRequest.m_From.localID) : Guid.NewGuid().ToString();
		oGifts[sFrom] = nLevelSet;
		me.setDictionary(LEVEL_SET_GIFTS_KEY, oGifts);
		int nKeys = oGifts.Values.Count(v => zUser.getInt(v) == nLevelSet);
		if (nKeys >= GameConfig.getValue("ViralGateKeysRequired", 3))
			unlockLevelSet(nLevelSet);
		me.save(UserDataStore.LocalAndServer);
	}

	public static bool isLevelSetUnlocked(int nLevelSet)
	{
		if (nLevelSet <= 0 || isGoldenHeartPropertySet(me, GoldenHeartProperty.BypassViralGates))
			return true;
		return me.getListInt(UNLOCKED_LEVEL_SETS_KEY).Contains(nLevelSet);
	}

	public static void unlockLevelSet(int nLevelSet)
	{
		List<int> oUnlocked = me.getListInt(UNLOCKED_LEVEL_SETS_KEY);
		if (oUnlocked.Contains(nLevelSet))
			return;
		oUnlocked.Add(nLevelSet);
		me.setListInt(UNLOCKED_LEVEL_SETS_KEY, oUnlocked);
	}

	/// <summary>
	/// The level set behind the player's next gate.
	/// </summary>
	public static int getNextLevelSet()
	{
		int nLevelSet = 1;
		while (isLevelSetUnlocked(nLevelSet))
			nLevelSet++;
		return nLevelSet;
	}

	//// Wallet ////

	public static int coins()
	{
		return coins(me);
	}

	/// <summary>
	/// Free and bought coins together.
	/// </summary>
	public static int coins(zUser oUser)
	{
		return oUser.getInt(COINS_FREE_KEY, 0) + oUser.getInt(COINS_PAID_KEY, 0);
	}

	public static bool isSpender(zUser oUser)
	{
		return oUser.getInt(zUser.data.IAPCount, 0) > 0;
	}

	public static int CoinStoreBonusPercentage
	{
		get { return GameConfig.getValue("CoinStoreBonusPercentage", 0); }
	}

	/// <summary>
	/// Books a store purchase: its coins (plus fCoinBonus as a fraction) go to the bought bucket, its
	/// bundled gifts are given (those in a box queued as gift popups for UIGlobal.ShowQueuedGifts),
	/// each at most its m_MaxClaims times, and the purchase counts toward the player's spend.
	/// </summary>
	public static void DoIAPPurchase(IAPManager.zIAPProduct oProduct, int nTotalPurchaseCents, float fCoinBonus)
	{
		int nCoins = Mathf.RoundToInt(oProduct.quantityTotal * (1f + fCoinBonus));
		me.addInt(COINS_PAID_KEY, nCoins, 0, UserDataStore.LocalAndServer);
		if (oProduct.bundledGifts != null)
		{
			Dictionary<string, object> oClaims = me.getDictionary(BUNDLED_GIFT_CLAIMS_KEY) ?? new Dictionary<string, object>();
			foreach (IAPManager.zIAPProduct.BundledGift oGift in oProduct.bundledGifts)
			{
				string sSource = oProduct.m_Identifier + "_" + oGift.m_GiftType;
				object oClaimed;
				int nClaimed = oClaims.TryGetValue(sSource, out oClaimed) ? zUser.getInt(oClaimed) : 0;
				if (!oGift.HasInfiniteClaims && nClaimed >= oGift.m_MaxClaims)
					continue;
				oClaims[sSource] = nClaimed + 1;
				if (oGift.m_InBox)
					UIGlobal.instance.EnqueueGift(new GiftParameters(oGift.m_GiftType, oGift.m_Quantity, "#MapReward_PostCollect_Title") { m_Source = oProduct.m_Identifier });
				else
					acceptGift(oGift.m_GiftType, oGift.m_Quantity, false, oProduct.m_Identifier);
			}
			me.setDictionary(BUNDLED_GIFT_CLAIMS_KEY, oClaims);
		}
		me.addInt(zUser.data.IAPCount.ToString(), 1, 0, UserDataStore.LocalAndServer);
		me.addInt(zUser.data.IAPCents.ToString(), nTotalPurchaseCents, 0, UserDataStore.LocalAndServer);
		HashSet<string> oPurchased = GetPurchasedIAPProducts();
		oPurchased.Add(oProduct.m_Identifier);
		me.setString("PurchasedIAPProducts", string.Join(",", oPurchased.ToArray()), UserDataStore.LocalAndServer);
		LocalSaveData.setDate("IAPLastDate", DateTime.Now);
		LocalSaveData.addInt("CurrentLevelCents", nTotalPurchaseCents);
		LocalSaveData.addInt("CurrentLevelCoins", nCoins);
		me.save(UserDataStore.LocalAndServer);
		LocalSaveData.save();
		GameConfig.BuildGroups();
	}

	public static HashSet<string> GetPurchasedIAPProducts()
	{
		return new HashSet<string>(me.getString("PurchasedIAPProducts", string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
	}

	public static int GetNumCoinsForEnablingLocalNotifications()
	{
		return GameConfig.getValue("CoinsForEnablingLocalNotifications", 0);
	}

	//// Progress ////

	/// <summary>
	/// Index of the furthest level passed, -1 before any.
	/// </summary>
	public static int lastCompletedLevelIndex
	{
		get
		{
			ProgressTracking oProgress = Game.Get != null ? Game.Get.progressTracking : null;
			return oProgress != null ? oProgress.lastCompletedLevelIndex : -1;
		}
	}

	public static int lastCompletedLevel { get { return lastCompletedLevelIndex + 1; } }

	/// <summary>
	/// The player has reached level nLevel (counted from 1).
	/// </summary>
	public static bool hasProgressedToLevel(int nLevel)
	{
		return lastCompletedLevel + 1 >= nLevel;
	}

	/// <summary>
	/// When the next quest may be played: "QuestWaitHours" after the last one was completed.
	/// </summary>
	public static DateTime getQuestNextTime(zUser oUser)
	{
		DateTime dtLast = oUser.getDate("LastQuestCompletedDate", FBUtil.GetDateFormat(), DateTime.MinValue);
		if (dtLast == DateTime.MinValue)
			return DateTime.MinValue;
		return dtLast.AddHours(GameConfig.getValue("QuestWaitHours", 24));
	}

	public static string getDateFormat()
	{
		return FBUtil.GetDateFormat();
	}

	/// <summary>
	/// True when the time stored under sDateKey (LocalSaveData when bLocal, else the current user)
	/// lies at least "sConfigHoursKey" hours back (default nDefaultCount * nHoursEach), or when the
	/// debug switch sDebugKey is on. A missing date counts as dtDefault.
	/// </summary>
	public static bool hasTimeLapsed(bool bLocal, string sDateKey, string sDateFormat, string sConfigHoursKey, DateTime dtDefault, string sDebugKey, int nDefaultCount = 1, int nHoursEach = 24)
	{
		if (!string.IsNullOrEmpty(sDebugKey) && DebugMenu.GetBool(sDebugKey, false))
			return true;
		DateTime dtLast = bLocal ? LocalSaveData.getDate(sDateKey, sDateFormat, dtDefault) : me.getDate(sDateKey, sDateFormat, dtDefault);
		if (dtLast == DateTime.MaxValue)
			return false;
		if (dtLast == DateTime.MinValue)
			return true;
		int nHours = GameConfig.getValue(sConfigHoursKey, nDefaultCount * nHoursEach);
		return (DateTime.Now - dtLast).TotalHours >= nHours;
	}

	//// Golden hearts ////

	static void AddGoldenHeartHours(zUser oUser, int nHours)
	{
		DateTime dtNow = NetworkTime.nowFallbackPV;
		int nTotal = nHours;
		if (isGoldenHeartActive(oUser))
		{
			DateTime dtStart = NetworkTime.ParseDateTime(oUser.getString(GOLDEN_START_KEY, null), dtNow);
			nTotal += oUser.getInt(GOLDEN_HOURS_KEY, 0);
			dtNow = dtStart;
		}
		oUser.setString(GOLDEN_START_KEY, NetworkTime.DateTimeToString(dtNow), UserDataStore.LocalAndServer);
		oUser.setInt(GOLDEN_HOURS_KEY, nTotal, UserDataStore.LocalAndServer);
		List<GoldenHeartProperty> oProperties = new List<GoldenHeartProperty> { GoldenHeartProperty.UnlimitedLives };
		if (nTotal >= FBUtil.HOURS_IN_A_DAY)
			oProperties.Add(GoldenHeartProperty.AtLeastOneDayLong);
		if (nTotal > FBUtil.HOURS_IN_A_DAY)
			oProperties.Add(GoldenHeartProperty.BypassViralGates);
		SetGoldenHeartPropertyMask(oUser, oProperties);
	}

	public static void SetGoldenHeartPropertyMask(zUser oUser, List<GoldenHeartProperty> oProperties)
	{
		int nMask = 0;
		foreach (GoldenHeartProperty eProperty in oProperties)
			nMask |= (int)eProperty;
		oUser.setInt(GOLDEN_MASK_KEY, nMask, UserDataStore.LocalAndServer);
	}

	/// <summary>
	/// When the golden hearts run out, in local time; MinValue when there are none.
	/// </summary>
	public static DateTime getGoldenHeartTimeRemaining(zUser oUser)
	{
		DateTime dtStart = NetworkTime.ParseDateTime(oUser.getString(GOLDEN_START_KEY, null), DateTime.MinValue);
		if (dtStart == DateTime.MinValue)
			return DateTime.MinValue;
		return dtStart.AddHours(oUser.getInt(GOLDEN_HOURS_KEY, 0)).ToLocalTime();
	}

	public static bool isGoldenHeartActive(zUser oUser)
	{
		DateTime dtEnd = getGoldenHeartTimeRemaining(oUser);
		return dtEnd != DateTime.MinValue && DateTime.Now < dtEnd && isGoldenHeartPropertySet(oUser, GoldenHeartProperty.UnlimitedLives);
	}

	static bool isGoldenHeartPropertySet(zUser oUser, GoldenHeartProperty eProperty)
	{
		DateTime dtEnd = getGoldenHeartTimeRemaining(oUser);
		return dtEnd != DateTime.MinValue && DateTime.Now < dtEnd && (oUser.getInt(GOLDEN_MASK_KEY, 0) & (int)eProperty) != 0;
	}

	//// Life for a photo ////

	/// <summary>
	/// The player took the offer of a life for adding a photo friend.
	/// </summary>
	public void LifeForPhotoAccept()
	{
		m_bLifeForPhotoPending = true;
	}

	/// <summary>
	/// The offer was cashed in.
	/// </summary>
	public void LifeForPhotoUse()
	{
		if (!m_bLifeForPhotoPending)
			return;
		m_bLifeForPhotoPending = false;
		LocalSaveData.addInt("LifeForPhotoUsedCount", 1);
		LocalSaveData.setDate("LifeForPhotoLastUsed", DateTime.Now, FBUtil.GetDateFormat());
	}

	public void LifeForPhotoReset()
	{
		m_bLifeForPhotoPending = false;
	}

	//// Heads and local friends ////

	public static int getMaxHeadTextureSize()
	{
		return zApplication.isLowMemoryDevice ? GameConfig.getValue("MaxHeadTextureSizeLowMemory", 128) : GameConfig.getValue("MaxHeadTextureSize", 256);
	}

	/// <summary>
	/// The user has a photo head to show.
	/// </summary>
	public static bool isHeadTextureReadyForUse(zUser oUser)
	{
		return oUser != null && oUser.isValid && oUser.getTexture2D("HeadTexture") != null;
	}

	public static string getUniqueLocalUserName(int nSlot)
	{
		return "local_" + nSlot;
	}

	public static string getUniqueFacebookUserName(string sFacebookID)
	{
		return "fb_" + sFacebookID;
	}

	/// <summary>
	/// A new local (photo) friend under the next free local name.
	/// </summary>
	public static zUser addNewLocalUser()
	{
		int nSlot = LocalSaveData.getInt("NextLocalUserSlot", 0);
		while (zUserManager.instance.getUser(getUniqueLocalUserName(nSlot)) != null)
			nSlot++;
		LocalSaveData.setInt("NextLocalUserSlot", nSlot + 1);
		zUser oUser = zUserManager.instance.addNewUser(getUniqueLocalUserName(nSlot));
		oUser.setInt("LocalFriendSlotIndex", nSlot, UserDataStore.LocalAndServer);
		oUser.setBool(zUser.data.HasAppInstalled, true, UserDataStore.LocalAndServer);
		return oUser;
	}

	//// Outfits ////

	public static IEnumerable<int> GetOwnedOutfits(zUser oUser)
	{
		return oUser.getListInt("OwnedOutfits");
	}

	public static bool OwnsChefOutfit(zUser oUser, int nOutfit)
	{
		return oUser.getListInt("OwnedOutfits").Contains(nOutfit);
	}

	public static bool GetEquippedOutfit(zUser oUser, out int nOutfit, out int nVariation)
	{
		nOutfit = oUser.getInt("EquippedOutfit", -1);
		nVariation = oUser.getInt("EquippedOutfitVariation", 0);
		return nOutfit >= 0;
	}

	/// <summary>
	/// Every owned outfit's daily coins.
	/// </summary>
	public static int GetDailyCoinBonus(zUser oUser)
	{
		if (ChefShopManager.Get == null)
			return 0;
		int nBonus = 0;
		foreach (int nOutfit in GetOwnedOutfits(oUser))
		{
			ChefShopManager.ChefOutfit oOutfit = ChefShopManager.Get.GetOutfit(nOutfit);
			if (oOutfit != null)
				nBonus += oOutfit.DailyBonus;
		}
		return nBonus;
	}

	//// App requests ////

	public static void sendInvite(List<zUser> oRecipients, AppRequestCallback callback, string sSource)
	{
		Hashtable oData = new Hashtable();
		oData["invite"] = sSource;
		SendAppRequest(Localization.Get("#AppRequest_Invite_Message"), Localization.Get("#AppRequest_Invite_Title"), oRecipients, oData, (bOk, n, s) =>
		{
			if (bOk && n > 0)
				Analytics.TrackCount("invite_sent", n, sSource);
			if (callback != null) callback(bOk, n, s);
		});
	}

	/// <summary>
	/// Asks friends for nQuantity of a gift (or, bIsRequest false, sends it to them); no recipients
	/// lets the player pick.
	/// </summary>
	public static void sendAppRequestForGift(List<zUser> oRecipients, GiftTypes eType, int nQuantity, AppRequestCallback callback, bool bIsRequest = true)
	{
		Hashtable oData = new Hashtable();
		oData[getKeyForGiftType(eType)] = nQuantity;
		oData["isrequest"] = bIsRequest;
		SendAppRequest(Localization.Get("#AppRequest_" + eType + "_Message"), Localization.Get("#AppRequest_" + eType + "_Title"), oRecipients, oData, callback);
	}

	public static void sendAppRequestCustom(CustomAppRequest oRequest, AppRequestCallback callback)
	{
		SendAppRequest(oRequest.msg, oRequest.title, oRequest.zUserRecipients, new Hashtable(oRequest.requestData), (bOk, n, s) =>
		{
			if (oRequest.callback != null) oRequest.callback(n, oRequest);
			if (callback != null) callback(bOk, n, s);
		});
	}

	/// <summary>
	/// Sends the request as in-game messages through the cloud service (class "Messages") instead
	/// of Facebook; each recipient gets one.
	/// </summary>
	public static void sendAppRequestCustomThroughMessages(CustomAppRequest oRequest, AppRequestCallback callback)
	{
		List<zUser> oRecipients = oRequest.zUserRecipients ?? new List<zUser>();
		string sFrom = me.getString(zUser.data.FacebookId, string.Empty);
		int nSent = 0;
		int nAnswered = 0;
		string sLastError = null;
		if (oRecipients.Count == 0)
		{
			if (callback != null) callback(false, 0, "no recipients");
			return;
		}
		foreach (zUser oRecipient in oRecipients)
		{
			Hashtable oMessage = new Hashtable();
			oMessage["to"] = oRecipient.getString(zUser.data.FacebookId, string.Empty);
			oMessage["from"] = sFrom;
			oMessage["name"] = me.getString(zUser.data.FullName, string.Empty);
			oMessage["message"] = oRequest.msg;
			oMessage["date"] = DateTime.UtcNow.ToString(FBUtil.GetDateFormat(), System.Globalization.CultureInfo.InvariantCulture);
			oMessage["data"] = new Hashtable(oRequest.requestData);
			ZParse.CreateAsync("Messages", oMessage).Callback = op =>
			{
				nAnswered++;
				if (op.Error == null) nSent++; else sLastError = op.Error;
				if (nAnswered == oRecipients.Count)
				{
					if (oRequest.callback != null) oRequest.callback(nSent, oRequest);
					if (callback != null) callback(nSent > 0, nSent, sLastError);
				}
			};
		}
	}

	static void SendAppRequest(string sMessage, string sTitle, List<zUser> oRecipients, Hashtable oData, AppRequestCallback callback)
	{
		string[] aTo = null;
		if (oRecipients != null)
			aTo = oRecipients.Select(u => u.getString(zUser.data.FacebookId, null)).Where(s => !string.IsNullOrEmpty(s)).ToArray();
		if (!me.isLoggedIn())
		{
			if (callback != null) callback(false, 0, "not logged in");
			return;
		}
		int nCancelled = me.appRequestsCancelled;
		ZFacebook.AppRequest(sMessage, aTo, null, null, null, ZMiniJSON.Encode(oData), sTitle, oResult =>
		{
			if (me.appRequestsCancelled != nCancelled)
				return;
			if (oResult == null || oResult.Error != null || oResult.Cancelled)
			{
				if (callback != null) callback(false, 0, oResult != null ? (oResult.Error ?? "cancelled") : null);
				return;
			}
			int nInvited = 0;
			object o;
			IDictionary<string, object> oAnswer = oResult.ResultDictionary;
			if (oAnswer != null && oAnswer.TryGetValue("to", out o))
				nInvited = o is IEnumerable && !(o is string) ? ((IEnumerable)o).Cast<object>().Count() : ((string)o).Split(',').Length;
			if (callback != null) callback(true, nInvited, oResult.Text);
		});
	}

	/// <summary>
	/// Deletes answered requests from the player's Facebook inbox; an in-game message (see
	/// sendAppRequestCustomThroughMessages) is marked read instead.
	/// </summary>
	public static void removeAppRequests(List<AppRequest> oRequests)
	{
		foreach (AppRequest oRequest in oRequests)
		{
			Hashtable oRaw = ZMiniJSON.Decode(oRequest.toJSON()) as Hashtable;
			string sID = oRaw != null ? oRaw["id"] as string : null;
			string sMessageID = oRaw != null ? oRaw["messageId"] as string : null;
			if (!string.IsNullOrEmpty(sID))
				ZFacebook.DeleteAppRequestAsync(sID);
			else if (!string.IsNullOrEmpty(sMessageID))
				ZParse.UpdateAsync("Messages", sMessageID, new Hashtable { { "read", true } });
		}
	}
}
