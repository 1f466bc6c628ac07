using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player on this device. Its own data lives in WelmeRa.PlayerPrefs under "zCurrentUser/";
/// its friends (local photo friends and Facebook friends) are other zUsers kept by zUserManager.
/// Facebook login (zdkinit) also logs it in to the cloud save (CParseWrapper), whose copy is
/// merged into the device copy.
/// </summary>
public class zCurrentUser : zUser
{
	public delegate void PermissionCallback(bool bHasPermission, bool bCompleted);

	public static zCurrentUser instance { get; private set; }

	private const string LOCAL_FRIENDS_KEY = "LocalFriends";

	private List<zUser> m_Friends = new List<zUser>();
	private Queue<IEnumerator> m_Operations = new Queue<IEnumerator>();
	private IEnumerator m_CurrentOperation;
	private ZEventBank m_EventBank;

	public zCurrentUser(string sLocalID) : base(sLocalID, sLocalID + "/")
	{
		instance = this;
		m_EventBank = new ZEventBank(ZEventBank.Listener<DRAVALINUserZidAvailableEvent>(OnUserZidAvailable));
	}

	//// Login ////

	public bool isLoggedIn()
	{
		return ZFacebook.IsLoggedIn;
	}

	/// <summary>
	/// Sends the player to the login screen from a button; the location goes to analytics.
	/// </summary>
	public static void StartLoginGameStateFromClick(string sButtonLocation)
	{
		Analytics.LogEventUP("Engagement", "Login", sButtonLocation ?? string.Empty, "Click");
		ZEventSystem.Raise(new GameRequestStateEvent(Game.eStates.login, Game.eStates.map));
	}

	/// <summary>
	/// A Facebook zid means Facebook login finished: remember who we are, fetch the friends and
	/// the inbox, and log in to the cloud save.
	/// </summary>
	void OnUserZidAvailable(DRAVALINUserZidAvailableEvent e)
	{
		setString(data.zid, e.UserZid, UserDataStore.LocalAndServer);
		if (!e.IsFBZid)
			return;
		if (!string.IsNullOrEmpty(ZFacebook.UserId))
			setString(data.FacebookId, ZFacebook.UserId, UserDataStore.LocalAndServer);
		addOperation(crAfterFacebookLogin());
	}

	/// <summary>
	/// ZFacebook takes one call at a time, so each call waits for the one before to answer.
	/// </summary>
	IEnumerator crAfterFacebookLogin()
	{
		bool bDone = false;
		ZFacebook.API("/me?fields=id,first_name,last_name,name,gender,email", ZFacebook.WebMethod.GET, oResult => { OnMe(oResult); bDone = true; });
		while (!bDone)
			yield return null;
		CParseWrapper.Login(this);
		// The friends' sync is queued after this operation; the inbox is fetched meanwhile.
		zFriendFlixFriendDataManager.instance.startSync();
		UIReceiveAppRequests.Refresh();
	}

	void OnMe(Wellezo.Dravalin.Misocial.Facebook.FacebookResult oResult)
	{
		if (oResult == null || oResult.Error != null || oResult.ResultDictionary == null)
			return;
		IDictionary<string, object> oMe = oResult.ResultDictionary;
		SetFromFacebook(oMe, "first_name", data.FirstName);
		SetFromFacebook(oMe, "last_name", data.LastName);
		SetFromFacebook(oMe, "name", data.FullName);
		SetFromFacebook(oMe, "email", data.ParseEmail);
		object oGender;
		if (oMe.TryGetValue("gender", out oGender) && oGender is string && ((string)oGender).Length > 0)
			setString(data.Gender, ((string)oGender).Substring(0, 1).ToUpperInvariant(), UserDataStore.LocalAndServer);
		save(UserDataStore.LocalAndServer);
	}

	void SetFromFacebook(IDictionary<string, object> oMe, string sField, data eKey)
	{
		object o;
		if (oMe.TryGetValue(sField, out o) && o is string)
			setString(eKey, (string)o, UserDataStore.LocalAndServer);
	}

	public void LogOutFromParse()
	{
		CParseWrapper.Logout();
	}

	/// <summary>
	/// Sends the server copy on to the cloud save once it is written to disk.
	/// </summary>
	public override void save(UserDataStore eStore = UserDataStore.LocalAndServer)
	{
		base.save(eStore);
		if (eStore != UserDataStore.Local && CParseWrapper.IsLoggedIn)
			CParseWrapper.SaveData(this);
	}

	//// Facebook permissions ////

	public void checkPermission(string sPermission, PermissionCallback callback)
	{
		if (!isLoggedIn())
		{
			callback(false, false);
			return;
		}
		ZFacebook.API("/me/permissions", ZFacebook.WebMethod.GET, oResult =>
		{
			if (oResult == null || oResult.Error != null)
			{
				callback(false, false);
				return;
			}
			callback(HasGrantedPermission(oResult.ResultDictionary, sPermission), true);
		});
	}

	public void requestReadPermission(string sPermission, PermissionCallback callback)
	{
		ZFacebook.LogInWithReadPermissions(new string[] { sPermission }, oResult =>
		{
			if (oResult == null || oResult.Error != null)
				callback(false, oResult != null && oResult.Cancelled);
			else
				checkPermission(sPermission, callback);
		});
	}

	/// <summary>
	/// The Graph answer is {"data": [{"permission": "...", "status": "granted"}, ...]}.
	/// </summary>
	static bool HasGrantedPermission(IDictionary<string, object> oAnswer, string sPermission)
	{
		object oData;
		if (oAnswer == null || !oAnswer.TryGetValue("data", out oData) || !(oData is IEnumerable))
			return false;
		foreach (object oItem in (IEnumerable)oData)
		{
			IDictionary<string, object> oEntry = oItem as IDictionary<string, object>;
			object oName, oStatus;
			if (oEntry != null && oEntry.TryGetValue("permission", out oName) && (oName as string) == sPermission
				&& oEntry.TryGetValue("status", out oStatus) && (oStatus as string) == "granted")
				return true;
		}
		return false;
	}

	/// <summary>
	/// Counts the times the app requests waiting for their answer were given up (the popup that
	/// sent them closed); an answer that comes after that is dropped.
	/// </summary>
	public int appRequestsCancelled { get; private set; }

	public void CancelAppRequests()
	{
		appRequestsCancelled++;
	}

	List<string> getListString(string sKey)
	{
		return new List<string>(getString(sKey, string.Empty, UserDataStore.Local).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
	}

	//// Friends ////

	/// <summary>
	/// Adds a friend (kept by zUserManager); local photo friends are remembered by ID.
	/// </summary>
	public void addFriend(zUser oFriend)
	{
		if (oFriend == null || oFriend == this || m_Friends.Contains(oFriend))
			return;
		m_Friends.Add(oFriend);
		if (!oFriend.isFacebookuser())
		{
			List<string> oIDs = getListString(LOCAL_FRIENDS_KEY);
			if (!oIDs.Contains(oFriend.localID))
			{
				oIDs.Add(oFriend.localID);
				setString(LOCAL_FRIENDS_KEY, string.Join(",", oIDs.ToArray()), UserDataStore.Local);
			}
		}
	}

	public void removeFriend(zUser oFriend)
	{
		if (oFriend == null)
			return;
		m_Friends.Remove(oFriend);
		List<string> oIDs = getListString(LOCAL_FRIENDS_KEY);
		if (oIDs.Remove(oFriend.localID))
			setString(LOCAL_FRIENDS_KEY, string.Join(",", oIDs.ToArray()), UserDataStore.Local);
	}

	/// <summary>
	/// The local photo friends in the order they were added.
	/// </summary>
	public List<zUser> getLocalFriends()
	{
		List<zUser> oFriends = new List<zUser>();
		foreach (string sID in getListString(LOCAL_FRIENDS_KEY))
		{
			zUser oFriend = m_Friends.Find(f => f.localID == sID);
			if (oFriend != null && oFriend.isValid)
				oFriends.Add(oFriend);
		}
		return oFriends;
	}

	public int getLocalFriendCount()
	{
		return getLocalFriends().Count;
	}

	public zUser getLocalFriend(int nIndex)
	{
		List<zUser> oFriends = getLocalFriends();
		return nIndex >= 0 && nIndex < oFriends.Count ? oFriends[nIndex] : null;
	}

	//// Settings and wallet ////

	/// <summary>
	/// Copies the device's notification switches into the user's data so they follow the player.
	/// </summary>
	public void resetNotificationsEnabled()
	{
		foreach (string sKey in new string[] { "EnableLocalNotifications_LivesRefilled", "EnableLocalNotifications_NextDailyReward", "EnableLocalNotifications_NextQuest" })
			setBool(sKey, LocalSaveData.getBool(sKey, true), UserDataStore.LocalAndServer);
		save(UserDataStore.LocalAndServer);
	}

	/// <summary>
	/// Records a visit to the coin store (for conversion tracking); false when the write could not
	/// be made.
	/// </summary>
	public bool setWentToCoinStore()
	{
		if (!isValid)
			return false;
		addInt("WentToCoinStoreCount", 1, 0, UserDataStore.LocalAndServer);
		setDate("LastWentToCoinStoreDate", DateTime.Now, FBUtil.GetDateFormat(), UserDataStore.LocalAndServer);
		return true;
	}

	/// <summary>
	/// Coins are kept in two buckets, bought and free (see zFriendFlixUser.coins). A single coin
	/// count left by an older save goes into the free bucket.
	/// </summary>
	public void SetupCoinBuckets()
	{
		if (hasKey(zFriendFlixUser.COINS_LEGACY_KEY, UserDataStore.LocalAndServer))
		{
			int nCoins = getInt(zFriendFlixUser.COINS_LEGACY_KEY, 0, UserDataStore.LocalAndServer);
			addInt(zFriendFlixUser.COINS_FREE_KEY, nCoins, 0, UserDataStore.LocalAndServer);
			remove(zFriendFlixUser.COINS_LEGACY_KEY, UserDataStore.LocalAndServer);
			save(UserDataStore.LocalAndServer);
		}
	}

	//// Operations ////

	/// <summary>
	/// Queues a coroutine-like operation; zUserManager runs one at a time, a step per frame.
	/// </summary>
	public void addOperation(IEnumerator oOperation)
	{
		m_Operations.Enqueue(oOperation);
	}

	public void updateOperationsQueue()
	{
		if (m_CurrentOperation == null)
		{
			if (m_Operations.Count == 0)
				return;
			m_CurrentOperation = m_Operations.Dequeue();
		}
		if (!m_CurrentOperation.MoveNext())
			m_CurrentOperation = null;
	}
}
