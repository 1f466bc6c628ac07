/*
 * Builds the current player's view of their Facebook friends: those who play, with zids and
 * furthest level, and those who can be invited. startSync queues crSync on zCurrentUser's
 * operation queue, so the sync runs one step per frame after earlier operations. crSync makes two
 * Graph calls in turn, rebuilds both lists, then steps crFetchProgress to read each playing
 * friend's cloud row. Zids can also arrive through OnZidPairs at any time, filling entries already
 * in the list. The Create methods turn list entries into zUser objects for heads and progress
 * markers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Wellezo.Dravalin.Misocial.Facebook;

/// <summary>
/// The current player's Facebook friends: those who play (with their zids and progress, read from
/// their cloud save rows) and those who can be invited. A sync asks Facebook for both lists, then
/// the cloud for the players' progress.
/// </summary>
public class zFriendFlixFriendDataManager
{
	public class FriendInfo
	{
		public string FacebookID;
		public string FirstName;
		public string FullName;
		public string Zid;
		/// <summary>
		/// -1 means no passed level is known; crFetchProgress sets it to the star count minus one.
		/// </summary>
		public int LastCompletedLevelIndex = -1;
	}

	public class InvitableFriendInfo
	{
		public string ID;
		public string Name;
		public string PictureURL;
	}

	public class FriendProgress
	{
		public zUser User;
		/// <summary>
		/// True when more than one friend stopped at the level; User holds only the first of them.
		/// </summary>
		public bool MultipleUsers;
		public int LastCompletedLevelIndex;
	}

	private static zFriendFlixFriendDataManager ms_Instance;
	/// <summary>
	/// Built on first use, and its constructor registers the zid listener, so zid events raised
	/// before that are not heard here.
	/// </summary>
	public static zFriendFlixFriendDataManager instance
	{
		get
		{
			if (ms_Instance == null)
				ms_Instance = new zFriendFlixFriendDataManager();
			return ms_Instance;
		}
	}

	private List<FriendInfo> m_Friends = new List<FriendInfo>();
	private List<InvitableFriendInfo> m_Invitable = new List<InvitableFriendInfo>();
	/// <summary>
	/// Set by startSync before queuing and cleared at the end of crSync; while set, further
	/// startSync calls fail at once.
	/// </summary>
	private bool m_bSyncing;
	private ZEventBank m_EventBank;

	zFriendFlixFriendDataManager()
	{
		m_EventBank = new ZEventBank(ZEventBank.Listener<ZDKFBiDZidPairsEvent>(OnZidPairs));
	}

	public bool isSyncing() { return m_bSyncing; }
	public bool hasFacebookFriends() { return m_Friends.Count > 0; }
	/// <summary>
	/// A new list, but the FriendInfo objects are shared, so later zid or progress updates show
	/// through it.
	/// </summary>
	public List<FriendInfo> getFriendsWithApp() { return new List<FriendInfo>(m_Friends); }
	public List<InvitableFriendInfo> getInvitableFriends() { return new List<InvitableFriendInfo>(m_Invitable); }

	public FriendInfo findFriendFromFacebookID(string sFacebookID)
	{
		return m_Friends.Find(f => f.FacebookID == sFacebookID);
	}

	public string FindAssociatedZid(string sFacebookID)
	{
		FriendInfo oFriend = findFriendFromFacebookID(sFacebookID);
		return oFriend != null ? oFriend.Zid : null;
	}

	//// Sync ////

	/// <summary>
	/// Fetches both friend lists and the players' progress; done(success) follows.
	/// </summary>
	public void startSync(Action<bool> done = null)
	{
		// Already syncing or not logged in: done(false) is called at once and nothing is queued.
		if (m_bSyncing || !zCurrentUser.instance.isLoggedIn())
		{
			if (done != null) done(false);
			return;
		}
		m_bSyncing = true;
		zCurrentUser.instance.addOperation(crSync(done));
	}

	IEnumerator crSync(Action<bool> done)
	{
		FacebookResult oFriends = null, oInvitable = null;
		bool bAnswered = false;
		// The second call starts only after the first answers, keeping one Graph call in flight at
		// a time.
		ZFacebook.API("/me/friends?fields=id,first_name,name", ZFacebook.WebMethod.GET, r => { oFriends = r; bAnswered = true; });
		while (!bAnswered)
			yield return null;
		bAnswered = false;
		ZFacebook.API("/me/invitable_friends?fields=id,name,picture", ZFacebook.WebMethod.GET, r => { oInvitable = r; bAnswered = true; });
		while (!bAnswered)
			yield return null;

		// Only the friends answer decides success; a failed invitable call just keeps the previous
		// invitable list.
		bool bSuccess = oFriends != null && oFriends.IsSuccessful;
		if (bSuccess)
		{
			List<FriendInfo> oList = new List<FriendInfo>();
			foreach (IDictionary<string, object> oEntry in DataList(oFriends))
			{
				FriendInfo oInfo = new FriendInfo();
				oInfo.FacebookID = Field(oEntry, "id");
				oInfo.FirstName = Field(oEntry, "first_name");
				oInfo.FullName = Field(oEntry, "name");
				// Zid and level from the last sync are carried over by Facebook ID, so a refreshed
				// list does not lose them; entries with no ID are dropped afterwards.
				FriendInfo oOld = findFriendFromFacebookID(oInfo.FacebookID);
				if (oOld != null)
				{
					oInfo.Zid = oOld.Zid;
					oInfo.LastCompletedLevelIndex = oOld.LastCompletedLevelIndex;
				}
				if (!string.IsNullOrEmpty(oInfo.FacebookID))
					oList.Add(oInfo);
			}
			m_Friends = oList;
		}
		if (oInvitable != null && oInvitable.IsSuccessful)
		{
			List<InvitableFriendInfo> oList = new List<InvitableFriendInfo>();
			foreach (IDictionary<string, object> oEntry in DataList(oInvitable))
			{
				InvitableFriendInfo oInfo = new InvitableFriendInfo();
				oInfo.ID = Field(oEntry, "id");
				oInfo.Name = Field(oEntry, "name") ?? string.Empty;
				object oPicture;
				// The picture comes nested as picture, then data, then url; any other shape leaves
				// PictureURL null.
				if (oEntry.TryGetValue("picture", out oPicture) && oPicture is IDictionary<string, object>)
				{
					object oData;
					if (((IDictionary<string, object>)oPicture).TryGetValue("data", out oData) && oData is IDictionary<string, object>)
						oInfo.PictureURL = Field((IDictionary<string, object>)oData, "url");
				}
				oList.Add(oInfo);
			}
			m_Invitable = oList;
		}

		if (bSuccess && m_Friends.Count > 0)
		{
			if (zdkinit.instance != null)
				zdkinit.instance.FetchMatchingZids(m_Friends.Select(f => f.FacebookID).ToList());
			// The operation queue steps one enumerator, so the nested one is stepped here.
			IEnumerator oFetch = crFetchProgress();
			while (oFetch.MoveNext())
				yield return oFetch.Current;
		}
		// Reached on failure too, so the flag is always cleared, the event raised and done called.
		m_bSyncing = false;
		zGameData.lastSyncSucceeded = bSuccess;
		ZEventSystem.Raise(new SyncResultEvent());
		if (done != null)
			done(bSuccess);
	}

	/// <summary>
	/// The furthest level each playing friend passed, from their cloud save's level stars.
	/// </summary>
	IEnumerator crFetchProgress()
	{
		foreach (FriendInfo oFriend in m_Friends)
		{
			// One query per friend, each awaited before the next; a friend with no row or
			// unreadable data keeps its values.
			ZParseOperation oOperation = new ZParseQuery("UserData").WhereEqualTo("fbid", oFriend.FacebookID).RunAsync();
			while (!oOperation.IsDone)
				yield return null;
			Hashtable oRow = oOperation.Results != null && oOperation.Results.Count > 0 ? oOperation.Results[0] as Hashtable : null;
			Hashtable oData = oRow != null ? ZMiniJSON.Decode(oRow["data"] as string) as Hashtable : null;
			if (oData == null)
				continue;
			string sStars = oData["StarCountPerLevel"] as string;
			if (sStars != null)
				oFriend.LastCompletedLevelIndex = sStars.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Length - 1;
			if (string.IsNullOrEmpty(oFriend.Zid))
				oFriend.Zid = oRow["zid"] as string;
		}
	}

	static IEnumerable<IDictionary<string, object>> DataList(FacebookResult oResult)
	{
		// A missing or non-list "data" yields nothing; items that are not objects are skipped.
		IEnumerable oData = oResult.Get("data") as IEnumerable;
		if (oData == null)
			yield break;
		foreach (object o in oData)
		{
			if (o is IDictionary<string, object>)
				yield return (IDictionary<string, object>)o;
		}
	}

	static string Field(IDictionary<string, object> oEntry, string sName)
	{
		object o;
		// Null for a missing key or a null value; numbers and other values come back as their
		// ToString text.
		return oEntry.TryGetValue(sName, out o) && o != null ? o.ToString() : null;
	}

	void OnZidPairs(ZDKFBiDZidPairsEvent e)
	{
		foreach (KeyValuePair<string, string> pair in e.Pairs)
		{
			FriendInfo oFriend = findFriendFromFacebookID(pair.Key);
			if (oFriend != null)
				oFriend.Zid = pair.Value;
		}
	}

	//// Progress ////

	/// <summary>
	/// The friends whose furthest passed level is nLevelIndex; null when none.
	/// </summary>
	public FriendProgress getFriendProgress(int nLevelIndex)
	{
		// An exact match only, so friends with unknown progress (-1) appear only when -1 is asked
		// for.
		List<FriendInfo> oHere = m_Friends.Where(f => f.LastCompletedLevelIndex == nLevelIndex).ToList();
		if (oHere.Count == 0)
			return null;
		FriendProgress oProgress = new FriendProgress();
		oProgress.User = CreateUserFromFriend(oHere[0]);
		oProgress.MultipleUsers = oHere.Count > 1;
		oProgress.LastCompletedLevelIndex = nLevelIndex;
		return oProgress;
	}

	/// <summary>
	/// A friend who has passed every level; bMultiple tells of more than one.
	/// </summary>
	public zUser findFriendFinishedContent(ref bool bMultiple)
	{
		// Example: 20 levels give nLast 19, so friends at 19 or beyond count; with no
		// PuzzleLevelGame, int.MaxValue lets no friend match and null is returned.
		int nLast = PuzzleLevelGame.instance != null ? PuzzleLevelGame.instance.levelCount - 1 : int.MaxValue;
		List<FriendInfo> oDone = m_Friends.Where(f => f.LastCompletedLevelIndex >= nLast).ToList();
		bMultiple = oDone.Count > 1;
		return oDone.Count > 0 ? CreateUserFromFriend(oDone[0]) : null;
	}

	/// <summary>
	/// Copies what is known of the friend onto the user, for a head to be built.
	/// </summary>
	public void SetupHeadData(zUser oUser)
	{
		// Nothing is copied when the user has no Facebook ID or that friend is not in the list.
		FriendInfo oFriend = findFriendFromFacebookID(oUser.getString(zUser.data.FacebookId, null));
		if (oFriend == null)
			return;
		if (!string.IsNullOrEmpty(oFriend.FirstName)) oUser.setString(zUser.data.FirstName, oFriend.FirstName, UserDataStore.Local);
		if (!string.IsNullOrEmpty(oFriend.FullName)) oUser.setString(zUser.data.FullName, oFriend.FullName, UserDataStore.Local);
		if (!string.IsNullOrEmpty(oFriend.Zid)) oUser.setString(zUser.data.zid, oFriend.Zid, UserDataStore.Local);
		oUser.setBool(zUser.data.HasAppInstalled, true, UserDataStore.Local);
	}

	//// Users ////

	/// <summary>
	/// The known user for the Facebook ID, else a new one (not kept by zUserManager).
	/// </summary>
	public static zUser CreateUser(string sFacebookID, string sFullName, string sEmail, bool bHasAppInstalled)
	{
		// A user found here is changed in place, its local name, email and install flag
		// overwritten.
		zUser oUser = zUserManager.instance != null ? zUserManager.instance.getUserByFacebookID(sFacebookID) : null;
		if (oUser == null)
		{
			oUser = new zUser(zFriendFlixUser.getUniqueFacebookUserName(sFacebookID), null);
			oUser.setString(zUser.data.FacebookId, sFacebookID, UserDataStore.Local);
		}
		if (!string.IsNullOrEmpty(sFullName))
		{
			oUser.setString(zUser.data.FullName, sFullName, UserDataStore.Local);
			if (!oUser.hasKey(zUser.data.FirstName.ToString(), UserDataStore.Local))
				oUser.setString(zUser.data.FirstName, sFullName.Split(' ')[0], UserDataStore.Local);
		}
		if (!string.IsNullOrEmpty(sEmail))
			oUser.setString(zUser.data.ParseEmail, sEmail, UserDataStore.Local);
		oUser.setBool(zUser.data.HasAppInstalled, bHasAppInstalled, UserDataStore.Local);
		return oUser;
	}

	public static zUser CreateUserFromFriend(FriendInfo oFriend)
	{
		zUser oUser = CreateUser(oFriend.FacebookID, oFriend.FullName, null, true);
		if (!string.IsNullOrEmpty(oFriend.FirstName))
			oUser.setString(zUser.data.FirstName, oFriend.FirstName, UserDataStore.Local);
		if (!string.IsNullOrEmpty(oFriend.Zid))
			oUser.setString(zUser.data.zid, oFriend.Zid, UserDataStore.Local);
		// Stored even when it is -1, so the user always carries a level value.
		oUser.setInt("LastCompletedLevelIndex", oFriend.LastCompletedLevelIndex, UserDataStore.Local);
		return oUser;
	}

	public static zUser CreateUserFromInvitableFriend(InvitableFriendInfo oFriend)
	{
		zUser oUser = CreateUser(oFriend.ID, oFriend.Name, null, false);
		if (!string.IsNullOrEmpty(oFriend.PictureURL))
			oUser.setString("FacebookIconURL", oFriend.PictureURL, UserDataStore.Local);
		return oUser;
	}
}
