/*
 * Shows a searchable, checkable list of Facebook friends and sends invites, gift requests or
 * custom app requests to the checked ones. Setup stores the message type and title, then SetupCR
 * fetches friend data once, builds the full or app-installed list, filters it by the search text
 * and sizes the dynamic grid. Grid callbacks fill each visible row and track which users scroll
 * out of view. Rows and the select-all toggle write selection onto shared FriendItem objects.
 * Update unloads surplus icon textures, and SendAllInvites sends to at most 50 checked users.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIInviteFriends : MonoBehaviour {

	/// <summary>
	/// Cap on recipients per send: when more are checked, SendAllInvites keeps only the first 50
	/// after AIUtils.Shuffle, e.g. 120 checked yields 50.
	/// </summary>
	const int MAX_INVITES_TO_SEND = 50;

	/// <summary>
	/// Picks the title in Setup and which send call SendAllInvites makes; Custom needs
	/// customRequest assigned first, as SetupCustom does.
	/// </summary>
	public enum MessageType {
		RequestLife,
		Invite,
		RequestViralGateKey,
		Custom,
	};

	public GameObject friendGiftPrefab;
	public UILabel title;
	public UILabelRenderTexture m_UILabelRT;
	public UIDynamicScrollGrid grid;
	MessageType messageType;
		
	public UIToggle SelectAllToggle;
	public GameObject AllFriendsTab;
	public GameObject GameFriendsButton;
	public GameObject GameFriendsTab;

	public GameObject loadingIcon;

	public UIButtonZ cancelButton;
	public UIButtonZ sendAllButton;

	public UIInput	m_SearchInput;
	public GameObject m_CancelSearchButton;


	/// <summary>
	/// Pairs a user with its checkbox state; the game-friends list holds the same instances as the
	/// all-friends list, so a selection made in one tab shows in the other.
	/// </summary>
	class FriendItem {
		public zUser User { get; set; }
		public bool IsSelected { get; set; }
	};

	public CustomAppRequest customRequest;

	/// <summary>
	/// Together these serialize SetupCR: while one run is going, further Setup calls only set the
	/// pending flag, and the run restarts once at its end with the latest m_bAllFriends.
	/// </summary>
	bool m_bSetupInProcess = false;
	bool m_bSetupPending = false;

	/// <summary>
	/// Listeners are created on each enable and removed in OnDisable, so none stay registered while
	/// the popup is inactive.
	/// </summary>
	void OnEnable() {
		m_EventBank = new ZEventBank(new ZEventBank.ListenerSet[] 
		{
			ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent),
			ZEventBank.Listener<zUserIconUpdated>(OnzUserIconUpdated),
		});
	}

	/// <summary>
	/// Both setup flags are cleared because a SetupCR cut off by deactivation would otherwise leave
	/// m_bSetupInProcess set and turn every later Setup into a pending request that never runs.
	/// </summary>
	void OnDisable() {
		m_EventBank.RemoveAll();
		m_bSetupPending = false;
		m_bSetupInProcess = false;
		zCurrentUser.instance.CancelAppRequests();
	}

	private bool m_bTextureWasLoaded = false;
	/// <summary>
	/// Runs its trim only after a new icon was recorded: when more than 200 users (100 on
	/// low-memory devices) hold icons, each one neither visible now nor in the recently hidden
	/// cache has its icon unloaded and leaves the set.
	/// </summary>
	private void Update()
	{
		if (m_bTextureWasLoaded)
		{
			int nMaxLoadedTextures = (zApplication.isLowMemoryDevice) ? 100 : 200;
			if (m_LoadedTextures.Count > nMaxLoadedTextures)
			{
				// remove anything from textures cache that is not in our nonwvisible yet
				List<zUser> tempList = new List<zUser>();
				
				// Users to drop are collected first because a HashSet cannot be changed while it
				// is being enumerated.
				foreach (zUser oItem in m_LoadedTextures)
				{
					if ((!m_NonVisibleUserCache.Contains(oItem) && !m_CurrentVisibleInvites.Contains(oItem)))
					{
						oItem.unloadIcon(zUser.data.FacebookIcon);
						tempList.Add(oItem);
					}
				}
				
				for (int nItem=0; nItem < tempList.Count; nItem++)
				{
					m_LoadedTextures.Remove(tempList[nItem]);
				}
				
				// Asks Unity to free assets that nothing references any more.
				Resources.UnloadUnusedAssets();
			}
		}

		m_bTextureWasLoaded = false;
	}

	/// <summary>
	/// Records users whose icon texture is now present; only a user not yet in the set raises the
	/// flag, so repeated updates for one user don't trigger another trim.
	/// </summary>
	private void OnzUserIconUpdated(zUserIconUpdated e)
	{
		zUser pUser = e.m_User;
		if (pUser != null)
		{
			Texture2D pTexture = pUser.getTexture2D(zUser.data.FacebookIcon.ToString());
			if (pTexture != null)
			{
				if (!m_LoadedTextures.Contains(pUser))
				{
					m_LoadedTextures.Add(pUser);
					m_bTextureWasLoaded = true;
				}
			}
		}
	}

	/// <summary>
	/// Chooses the list SetupCR shows: true for all invitable friends and friends with the app,
	/// false for those with HasAppInstalled set.
	/// </summary>
	bool m_bAllFriends = true;
	
	/// <summary>
	/// The send button starts hidden until SetupCR, a row toggle or select-all finds something to
	/// send.
	/// </summary>
	void Start() {
		SelectAllToggle.value = true;
		EventDelegate.Add(SelectAllToggle.onChange, onSelectAllToggleChanged);
		grid.Init(friendGiftPrefab);
		grid.OnUpdateStart += OnInviteUpdateStart;
		grid.OnUpdateEnd += OnInviteUpdateEnd;
		grid.OnUpdateItemEvent += OnUpdateItemEvent;

		UIGlobal.setActiveSafe(sendAllButton, false);

		// Inactive children are included so that rows not shown yet also report their toggles.
		UIInviteFriendItem[] items = grid.GetComponentsInChildren<UIInviteFriendItem>(true);
		if (items != null)
		{
			for (int nItem = 0; nItem < items.Length; nItem++)
			{
				items[nItem].ToggleChangedEvent += OnItemToggled;
			}
		}

		if (m_SearchInput != null)
		{
			m_SearchInput.defaultText = Localization.Get("#FB_Search");
		}
	}

	/// <summary>
	/// Double buffer for grid refreshes: OnInviteUpdateStart swaps the two, and OnInviteUpdateEnd
	/// compares them to find users that scrolled out of view.
	/// </summary>
	List<zUser> m_CurrentVisibleInvites = new List<zUser>();
	List<zUser> m_PreviousVisibleInvites = new List<zUser>();
	
	/// <summary>
	/// Users whose icon texture is loaded; Update trims it, and OnDestroy unloads icons for every
	/// friend regardless.
	/// </summary>
	HashSet<zUser> m_LoadedTextures = new HashSet<zUser>();
	
	/// <summary>
	/// Recently hidden users whose icons Update keeps; see Add for how the limit of 50 is applied.
	/// </summary>
	NonVisibleUserCache<zUser> m_NonVisibleUserCache = new NonVisibleUserCache<zUser>(50);

	/// <summary>
	/// Unloads icons for every friend in the full list, building that list if it was never built.
	/// </summary>
	void OnDestroy() {
		// remove icon cache
		List<FriendItem> allFriends = GetAllFriends();
		for (int nIndex = 0; nIndex < allFriends.Count; nIndex++)
		{
			allFriends[nIndex].User.unloadIcon(zUser.data.FacebookIcon);
		}
		
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Swapping reuses both lists without allocating; the current one is emptied so
	/// OnUpdateItemEvent can refill it with the users shown in this pass.
	/// </summary>
	private void OnInviteUpdateStart()
	{
		List<zUser> temp = m_PreviousVisibleInvites;
		m_PreviousVisibleInvites = m_CurrentVisibleInvites;
		m_CurrentVisibleInvites = temp;
		m_CurrentVisibleInvites.Clear();
	}

	/// <summary>
	/// Users visible now leave the hidden cache, and users visible last pass but not now enter it
	/// at the front, e.g. scrolling from rows 0–9 to 5–14 adds the users of rows 0–4.
	/// </summary>
	private void OnInviteUpdateEnd()
	{
		for (int nInvite=0; nInvite < m_CurrentVisibleInvites.Count; nInvite++)
		{
			zUser pInvite = m_CurrentVisibleInvites[nInvite];
			m_NonVisibleUserCache.Remove(pInvite);
		}
		
		// refesh the nonvisible queue
		for (int nItem = 0; nItem < m_PreviousVisibleInvites.Count; nItem++)
		{
			zUser pItem = m_PreviousVisibleInvites[nItem];
			if (!m_CurrentVisibleInvites.Contains(pItem))
			{
				m_NonVisibleUserCache.Add(pItem);
			}
		}
	}

	/// <summary>
	/// Called by the grid for each shown row with its index into m_CurrentFriendList; an index
	/// outside that list leaves the row untouched.
	/// </summary>
	void OnUpdateItemEvent(GameObject go, int nIndex) {
		UIInviteFriendItem friend = go.GetComponent<UIInviteFriendItem>();
		if (friend != null && nIndex >= 0 && nIndex < m_CurrentFriendList.Count) {
			zUser pUser = m_CurrentFriendList[nIndex].User;
			m_CurrentVisibleInvites.Add(pUser);

			friend.SetupInviteItem(pUser, messageType);
			UIToggle toggle = friend.m_Toggle;
			// instantTween is forced on while restoring the stored selection so the row snaps to
			// its state without animating, then the previous setting is put back.
			bool bInstant = toggle.instantTween;
			toggle.instantTween = true;
			toggle.value = m_CurrentFriendList[nIndex].IsSelected;
			toggle.instantTween = bInstant;
		}
	}
	
	/// <summary>
	/// Copies the row's state into the matching FriendItem of the full list and recomputes whether
	/// anything is checked; the loop stops once the row is found and a selection is seen, e.g. a
	/// first friend that is toggled and stays checked ends it after one step.
	/// </summary>
	void OnItemToggled(UIInviteFriendItem oItem) {
		List<FriendItem> allFriends = GetAllFriends();
		bool bAnyFriendsSelected = false;
		bool bWasFound = false;

		for (int nFriend = 0; nFriend < allFriends.Count && (!bWasFound || !bAnyFriendsSelected); ++nFriend)
		{
			if (allFriends[nFriend].User == oItem.friend)
			{
				allFriends[nFriend].IsSelected = oItem.IsSelected;
				bWasFound = true;
			}
			// Read after the update above, so a row that was just unchecked no longer counts.
			bAnyFriendsSelected |= allFriends[nFriend].IsSelected;
		}
		UIGlobal.setActiveSafe(sendAllButton, bAnyFriendsSelected);
	}

	/// <summary>
	/// customRequest must be assigned before Setup, which reads its title now and its recipients
	/// and callback when sending.
	/// </summary>
	public void SetupCustom(CustomAppRequest request) {
		customRequest = request;
		Setup(MessageType.Custom);
	}

	/// <summary>
	/// Only Invite hides the game-friends button; every type ends by showing the all-friends list.
	/// </summary>
	public void Setup(MessageType eMessageType) {
		messageType = eMessageType;
		switch (messageType) {
		case MessageType.Invite:
			SetTitle("#Invite_Your_Friends");
			UIGlobal.setActiveSafe(GameFriendsButton, false);
			break;
		case MessageType.RequestLife:
			SetTitle("#Ask_For_Lives");
			break;
		case MessageType.RequestViralGateKey:
			SetTitle("#Ask_For_Keys");
			break;
		case MessageType.Custom:
			SetTitle(customRequest.title);
			break;
		}
		Setup(true);
	}

	List<FriendItem> m_AllFriends = null;
	/// <summary>
	/// Built once and cached: invitable friends whose name is longer than one character, then
	/// friends with the app, all checked and sorted by first name; a later change of messageType
	/// does not rebuild it.
	/// </summary>
	List<FriendItem> GetAllFriends() {
		if (m_AllFriends == null) {
			m_AllFriends = new List<FriendItem>();

			string debugString = "Invitable Friends:\n";
			List<zFriendFlixFriendDataManager.InvitableFriendInfo> invitableFriends = zFriendFlixFriendDataManager.instance.getInvitableFriends();
			for (int i = 0; i < invitableFriends.Count; i++) {
				zFriendFlixFriendDataManager.InvitableFriendInfo friend = invitableFriends[i];
				if (friend.Name.Length > 1) {
					debugString += friend.Name + " - " + friend.ID + "\n";
					FriendItem item = new FriendItem();
					item.User = zFriendFlixFriendDataManager.CreateUserFromInvitableFriend(friend);
					item.IsSelected = true;
					m_AllFriends.Add(item);
				}
			}

			// For key requests, friends whose Facebook ID is already a key in
			// UnlockedLevelSetGifts are left out.
			Dictionary<string, object> sentGifts = null;
			if (messageType == MessageType.RequestViralGateKey) {
				sentGifts = zCurrentUser.instance.getDictionary("UnlockedLevelSetGifts", UserDataStore.LocalAndServer);
			}
			
			debugString += "\nFriends With App:\n";
			foreach (zFriendFlixFriendDataManager.FriendInfo fdFriend in zFriendFlixFriendDataManager.instance.getFriendsWithApp()) {
				bool bOkToAdd = true;
				if (messageType == MessageType.RequestViralGateKey && sentGifts != null) {
					if (sentGifts.ContainsKey(fdFriend.FacebookID)) {
						bOkToAdd = false;
					}
				}
				
				if (bOkToAdd) {
					debugString += fdFriend.FullName + " - " + fdFriend.FacebookID + "\n";
					FriendItem item = new FriendItem();
					item.User = zFriendFlixFriendDataManager.CreateUserFromFriend(fdFriend);
					item.IsSelected = true;
					m_AllFriends.Add(item);
				}
			}
			SortFriendsList(m_AllFriends);
		}
		return m_AllFriends;
	}
	
	List<FriendItem> m_CKFriends = null;
	/// <summary>
	/// Subset of the cached full list with HasAppInstalled true, sharing the same FriendItem
	/// objects, and cached after the first call.
	/// </summary>
	List<FriendItem> GetCKFriends() {
		if (m_CKFriends == null)
		{
			m_CKFriends = new List<FriendItem>();
			List<FriendItem> allFriends = GetAllFriends();
			for (int i = 0; i < allFriends.Count; ++i)
			{
				FriendItem item = allFriends[i];
				if (item.User.getBool(zUser.data.HasAppInstalled, false, UserDataStore.LocalAndServer) == true)
				{
					m_CKFriends.Add(item);
				}
			}
			SortFriendsList(m_CKFriends);
		}
		return m_CKFriends;
	}

	/// <summary>
	/// Returns a new list in oList's order holding the same FriendItem objects; the search text is
	/// stripped of accents once, each name per user.
	/// </summary>
	private List<FriendItem> FilterFriendsList(List<FriendItem> oList)
	{
		List<FriendItem> items = new List<FriendItem>();
		
		string sSearchString = m_SearchInput.value;
		
		// remove diacritics
		sSearchString = RemoveDiacritics(sSearchString);

		foreach (FriendItem oItem in oList)
		{	
			if (UserPassesFilter(sSearchString, oItem.User) == true)
			{
				items.Add(oItem);
			}
		}
		return items;	
	}

	/// <summary>
	/// Decomposes to Form D, drops the combining marks, then recomposes, e.g. "José" becomes
	/// "Jose", so searches match regardless of accents.
	/// </summary>
	static string RemoveDiacritics(string text) 
	{ 
		string formD = text.Normalize(System.Text.NormalizationForm.FormD); 
		
		System.Text.StringBuilder sb = new System.Text.StringBuilder(); 
		
		for (int ich = 0; ich < formD.Length; ich++) { 
			char ch = formD[ich]; 
			System.Globalization.UnicodeCategory uc = System.Globalization.CharUnicodeInfo.GetUnicodeCategory(ch); 
			if (uc != System.Globalization.UnicodeCategory.NonSpacingMark) { 
				sb.Append(ch); 
			} 
		} 
		
		return(sb.ToString().Normalize(System.Text.NormalizationForm.FormC)); 
	}

	/// <summary>
	/// An empty search passes every user; otherwise the full name, or the first name when the full
	/// name is empty, must contain the search text ignoring case and accents.
	/// </summary>
	bool UserPassesFilter(string sSearchString, zUser oUser)
	{
		if (!string.IsNullOrEmpty(sSearchString))
		{
			string sFirstName = oUser.getString(zUser.data.FirstName, string.Empty, UserDataStore.LocalAndServer);
			string sFullName = oUser.getString(zUser.data.FullName, string.Empty, UserDataStore.LocalAndServer);
			string sNameToCompare = (!string.IsNullOrEmpty(sFullName)) ? sFullName : sFirstName;
			sNameToCompare = RemoveDiacritics(sNameToCompare);
			return StringContainsCaseInsensitive(sNameToCompare, sSearchString);
		}
		return true;
	}

	bool StringContainsCaseInsensitive(string sSource, string sCheckString) 
	{
		return (sSource.IndexOf(sCheckString, System.StringComparison.OrdinalIgnoreCase) >= 0);
	}

	/// <summary>
	/// Orders by first name with culture-sensitive string comparison; a missing first name counts
	/// as empty and sorts ahead of the others.
	/// </summary>
	void SortFriendsList(List<FriendItem> oFriendsList) 
	{
		oFriendsList.Sort(delegate(FriendItem x, FriendItem y) {
			return x.User.getString(zUser.data.FirstName, string.Empty, UserDataStore.LocalAndServer).CompareTo(y.User.getString(zUser.data.FirstName, string.Empty, UserDataStore.LocalAndServer));
		});
	}

	/// <summary>
	/// Entry point for every list refresh; bAllFriends is stored before the busy check, so a
	/// request made during a run is honoured by the rerun.
	/// </summary>
	public void Setup(bool bAllFriends) {
		m_bAllFriends = bAllFriends;
		if (m_bSetupInProcess == false)
		{
			m_bSetupInProcess = true;
			m_bSetupPending = false;
			StartCoroutine(SetupCR());
		}
		else
		{
			m_bSetupPending = true;
		}
	}

	/// <summary>
	/// Does nothing when friend data exists; otherwise checks the user_friends permission, asks for
	/// it if not granted, and runs a full sync only once it is held, waiting on each callback by
	/// polling a flag every frame.
	/// </summary>
	IEnumerator GrabFriendDataIfNecessary()
	{
		// check for stale data
		if (zFriendFlixFriendDataManager.instance.hasFacebookFriends() == false)
		{
			bool bDoFullSync = false;
			// check for read permission
			bool bOperationDone = false;
			bool bOperationSuccess = false;
			bool bOperationHasPermission = false;
			zCurrentUser.instance.checkPermission("user_friends", (bool bHasPermission, bool bCompleted) => {
				// Permission counts only when the operation also completed; an incomplete check
				// takes neither branch below, so there is no prompt and no sync.
				bOperationHasPermission = (bHasPermission) ? bCompleted : false;
				bOperationSuccess = bCompleted;
				bOperationDone = true;
			});

			while (bOperationDone == false)
			{
				yield return null;
			}

			// if we have read permission, we can sync
			if (bOperationSuccess && bOperationHasPermission == true)
			{
				bDoFullSync = true;
			}
			else if (bOperationSuccess && !bOperationHasPermission)
			{
				bOperationDone = false;
				bOperationSuccess = false;
				bOperationHasPermission = false;

				// Waits for the popup animation to end before the permission prompt appears.
				UIPopupAnimator pAnimator = GetComponent<UIPopupAnimator>();
				if (pAnimator != null)
				{
					while (pAnimator.IsAnimating())
					{
						yield return null;
					}
				}				
				zCurrentUser.instance.requestReadPermission("user_friends", (bool bHasPermission, bool bCompleted) => {
					bOperationHasPermission = (bHasPermission) ? bCompleted : false;
					bOperationSuccess = bCompleted;
					bOperationDone = true;
				});

				while (bOperationDone == false)
				{
					yield return null;
				}

				if (bOperationSuccess && bOperationHasPermission == true)
				{
					bDoFullSync = true;
				}
				else if (bOperationSuccess && bOperationHasPermission == false)
				{
					// close this popup
					if (cancelButton != null) {
						// A refused request raises the cancel button's message, as
						// sendAppRequestCallback does after a send.
						ZEventSystem.Raise(new UIMessageEvent(cancelButton, null));
					}
				}
			}

			if (bDoFullSync == true)
			{
				bOperationDone = false;
				// The sync result is ignored; the list is built from whatever data is present
				// afterwards.
				zFriendFlixFriendDataManager.instance.startSync((bool bSuccess) => {
					bOperationDone = true;
				});
				
				while (bOperationDone == false)
				{
					yield return null;
				}
			}
		}
	}

	List<FriendItem> m_CurrentFriendList = null; // updated only in setup

	/// <summary>
	/// Set after the first SetupCR, so later refreshes skip the fetch and select-all acts only once
	/// data is ready.
	/// </summary>
	bool m_bHasFriendData = false;

	public void OnSearchInputChanged()
	{
		if (m_SearchInput != null)
		{
			Setup(m_bAllFriends);
		}
	}

	ZEventBank m_EventBank;

	/// <summary>
	/// Equal means same length and the same FriendItem objects in the same order; because filtering
	/// reuses cached items, an unchanged search yields equal lists.
	/// </summary>
	private bool ListsAreEqual(List<FriendItem> a, List<FriendItem> b)
	{
		if (a == null || b == null)
			return (a == b);

		if (a.Count != b.Count)
			return false;

		for (int nItem = 0; nItem < a.Count; nItem++)
		{
			if (a[nItem] != b[nItem])
				return false;
		}
		return true;
	}

	/// <summary>
	/// The loading icon shows only during the first data fetch. When the filtered list matches the
	/// one shown, the grid is left alone; otherwise it is resized to the new count, but only while
	/// logged in to Facebook.
	/// </summary>
	IEnumerator SetupCR() {
		if (m_bHasFriendData == false)
		{
			UIGlobal.setActiveSafe(loadingIcon, true);
			yield return StartCoroutine(GrabFriendDataIfNecessary());
			UIGlobal.setActiveSafe(loadingIcon, false);
		}
		m_bHasFriendData = true;

		// build our new friends list
		List<FriendItem> oFriendsList = null;
		if (m_bAllFriends)
		{
			oFriendsList = FilterFriendsList(GetAllFriends());
		}
		else
		{
			oFriendsList = FilterFriendsList(GetCKFriends());
		}

		// enable/disable send to all if there are no friends in this list
		UIGlobal.setActiveSafe(sendAllButton, (oFriendsList.Count > 0));

		// if we're the same list as last time, exit this coroutine
		if (ListsAreEqual(oFriendsList, m_CurrentFriendList))
		{
			m_bSetupInProcess = false;
			yield break;
		}
		// set current friend list to this one unless we are same list
		m_CurrentFriendList = oFriendsList;		

		bool bLoggedIn = ZFacebook.IsLoggedIn;
		if (bLoggedIn) {
			// check our search input
			if (m_SearchInput != null)
			{
				bool bSearchEnabled = !string.IsNullOrEmpty(m_SearchInput.value);
				UIGlobal.setActiveSafe(m_CancelSearchButton, bSearchEnabled);
			}

			grid.SetNumChildren(m_CurrentFriendList.Count);
		}

		// Waits one frame before clearing the busy flag, so requests arriving in that frame are
		// folded into a single rerun.
		yield return null;
		
		m_bSetupInProcess = false;
		if (m_bSetupPending)
		{
			Setup(m_bAllFriends);
		}
	}

	/// <summary>
	/// Sets the plain label and queues the same text for the render-texture label; unless both are
	/// assigned, nothing changes.
	/// </summary>
	private void SetTitle(string sTitle)
	{
		if (title != null && m_UILabelRT != null)
		{
			title.text = sTitle;
			if (m_UILabelRT != null)
			{
				m_UILabelRT.RequestTextChange(sTitle);
			}
		}
	}

	/// <summary>
	/// Tab buttons swap the visible tab and rebuild with the matching list; the cancel-search
	/// command only empties the input.
	/// </summary>
	void OnUIMessageEvent(UIMessageEvent e) {
		switch (e.buttonZ.m_ClickCommand) {
		case "sendall_invites":
			SendAllInvites();
			break;
		case "Game_Friends":
			AllFriendsTab.SetActive(false);
			GameFriendsTab.SetActive(true);
			
			Setup(false);
			break;
		case "All_Friends":
			AllFriendsTab.SetActive(true);
			GameFriendsTab.SetActive(false);
			
			Setup(true);
			break;
		case "cancel facebook invite search":
			if (m_SearchInput != null)
			{
				m_SearchInput.value = string.Empty;
			}
			break;
		}
	}
	
	// Invites
	void SendAllInvites() 
	{
		// get selected friends
		List<zUser> selectedFriends = new List<zUser>();
		// Only rows of the current filtered list are sent, so checked friends hidden by the search
		// are skipped.
		for (int nFriend = 0; nFriend < m_CurrentFriendList.Count; nFriend++) 
		{
			if (m_CurrentFriendList[nFriend].IsSelected == true) 
			{
				selectedFriends.Add(m_CurrentFriendList[nFriend].User);
			}
		}

		// cap this at some limit
		if (selectedFriends.Count > MAX_INVITES_TO_SEND)
		{
			List<zUser> oOrigFriends = selectedFriends;
			AIUtils.Shuffle(oOrigFriends);
			
			selectedFriends = new List<zUser>();

			for (int nFriends = 0; nFriends < MAX_INVITES_TO_SEND; nFriends++)
			{
				selectedFriends.Add(oOrigFriends[nFriends]);
			}
		}

		switch (messageType) {
		case MessageType.Invite:	
			zFriendFlixUser.sendInvite(selectedFriends, sendAppRequestInviteCallback, "InviteFriends");
			break;
		case MessageType.RequestLife:
			zFriendFlixUser.sendAppRequestForGift(selectedFriends, zFriendFlixUser.GiftTypes.life, 1, sendAppRequestLifeCallback);
			break;
		case MessageType.RequestViralGateKey:
			zFriendFlixUser.sendAppRequestForGift(selectedFriends, zFriendFlixUser.GiftTypes.unlocklevelset, zFriendFlixUser.getNextLevelSet(), sendAppRequestViralGateKeyCallback);
			break;
		case MessageType.Custom:
			// The custom request receives the capped recipient list just before it is sent.
			customRequest.zUserRecipients = selectedFriends;
			zFriendFlixUser.sendAppRequestCustom(customRequest, sendCustomAppRequestCallback);
			break;
		}
	}

	void sendAppRequestLifeCallback(bool bSucceeded, int nInvited, string sResponse) 
	{		
		sendAppRequestCallback(bSucceeded, nInvited, sResponse);
	}
	
	void sendAppRequestViralGateKeyCallback(bool bSucceeded, int nInvited, string sResponse) 
	{		
		sendAppRequestCallback(bSucceeded, nInvited, sResponse);
	}
	
	/// <summary>
	/// Invites are also logged to analytics with the number actually invited.
	/// </summary>
	void sendAppRequestInviteCallback(bool bSucceeded, int nInvited, string sResponse) 
	{		
		sendAppRequestCallback(bSucceeded, nInvited, sResponse);
		if (nInvited > 0)
		{
			Analytics.LogFriendInvite("InviteFriends", nInvited);
		}
	}

	/// <summary>
	/// The request's own callback runs only on success, after the shared handling has raised the
	/// close message.
	/// </summary>
	void sendCustomAppRequestCallback(bool bSucceeded, int nInvited, string sResponse) 
	{		
		sendAppRequestCallback(bSucceeded, nInvited, sResponse);
		if (customRequest != null)
		{
			if (bSucceeded)
			{
				customRequest.callback(nInvited, customRequest);
			}
		}
	}

	/// <summary>
	/// Any invitee closes the popup through the cancel button's message; zero invitees with failure
	/// shows the connection-required prompt, while zero with success changes nothing.
	/// </summary>
	void sendAppRequestCallback(bool bSucceeded, int nInvited, string sResponse) 
	{
		if (nInvited > 0)
		{
			// close window after successful invite
			if (cancelButton != null) {
				ZEventSystem.Raise(new UIMessageEvent(cancelButton, null));
			}
		}
		else
		{
			if (bSucceeded == false)
			{
				// show facebook connection error
				ZEventSystem.Raise(new ShowConnectionRequiredEvent(null));
			}
		}
	}

	/// <summary>
	/// Applies select-all to every friend in the full list, including those filtered out, then sets
	/// every row toggle; ignored until friend data has loaded.
	/// </summary>
	void onSelectAllToggleChanged() {	
		if (m_bHasFriendData)
		{
			List<FriendItem> items = GetAllFriends();
			int nCount;
			for (nCount = 0; nCount < items.Count; nCount++) {
				items[nCount].IsSelected = SelectAllToggle.value;
			}
			
			UIInviteFriendItem[] inviteFriends = grid.GetComponentsInChildren<UIInviteFriendItem>(true);
			if (inviteFriends != null) {	
				for (int i = 0; i < inviteFriends.Length; i++) {
					inviteFriends[i].m_Toggle.value = SelectAllToggle.value;
				}
			}

			UIGlobal.setActiveSafe(sendAllButton, SelectAllToggle.value && (items.Count > 0));
		}
	}

	// we want to have a coutn of at least 50 at all times (icons/firend data)
	class NonVisibleUserCache<T>
	{
		/// <summary>
		/// Most recently hidden items sit at the front; the dictionary maps each item to its node
		/// so Remove and Contains need no list scan.
		/// </summary>
		private LinkedList<T> m_CacheList = new LinkedList<T>();
		private Dictionary<T, LinkedListNode<T>> m_CacheEntryLookup = new Dictionary<T, LinkedListNode<T>>();
		private int m_nMaxItems = 50;
		
		public NonVisibleUserCache(int nMax)
		{
			m_nMaxItems = nMax;
		}
		
		/// <summary>
		/// Re-adding an item moves it to the front. The size check runs before inserting, so the
		/// cache holds one more than its limit: with 50, an add at 51 drops the back entry and the
		/// count stays 51.
		/// </summary>
		public void Add(T oItem)
		{
			// remove this item if we have it
			Remove(oItem);
			
			if (m_CacheEntryLookup.Count > m_nMaxItems)
			{
				LinkedListNode<T> node = m_CacheList.Last;
				m_CacheList.RemoveLast();
				m_CacheEntryLookup.Remove(node.Value);
			}
			LinkedListNode<T> cacheNode = m_CacheList.AddFirst(oItem);
			m_CacheEntryLookup.Add(oItem, cacheNode);
		}
		
		public void Remove(T oItem)
		{
			LinkedListNode<T> pNodeToRemove = null;
			if (m_CacheEntryLookup.TryGetValue(oItem, out pNodeToRemove))
			{
				m_CacheList.Remove(pNodeToRemove);
				m_CacheEntryLookup.Remove(oItem);
			}
		}
		
		public bool Contains(T oItem)
		{
			return m_CacheEntryLookup.ContainsKey(oItem);
		}
	}
}
