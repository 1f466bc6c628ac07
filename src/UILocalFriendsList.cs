/*
 * Runs a local friends screen with a primary stage, which holds the avatar being edited, and a
 * horizontally scrollable row of staging slots for plain local friends, unlocked story characters
 * and the chef. Each slot is keyed by an int index in m_StagingSlots. Start builds every slot,
 * puts the chef on the primary stage and opens a photo booth popup to edit the user behind the
 * active slot. Tapping another slot swaps the two avatars through outro and intro animations,
 * counting animator events before editing resumes. Photo booth results, Facebook and guest head
 * choices, deletions and sharing all arrive through listeners registered in OnEnable, and they
 * work on the shared m_ActiveSlot and mEditinguser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class UILocalFriendsList : MonoBehaviour
{
	/// <summary>
	/// Inspector entry pairing a character type with its avatar prefab; Start copies these into
	/// m_CharacterAvatarPrefabs, where a later entry for the same type overwrites an earlier one.
	/// </summary>
	[Serializable]
	public class CharacterToPrefab
	{
		public CharacterType character;

		public GameObject prefab;
	}

	/// <summary>
	/// Runtime record for one slot's avatar: its GameObject, slot index, character type, the user
	/// shown (null while the slot is empty) and, for plain friend slots, the camera icon on its
	/// head.
	/// </summary>
	private class LocalFriendAvatar
	{
		public zUser user;

		public GameObject avatar;

		public int index;

		public CharacterType identifier;

		public GameObject m_CameraInstance;

		public LocalFriendAvatar(GameObject gameObject, int index, CharacterType identifier)
		{
			avatar = gameObject;
			this.index = index;
			this.identifier = identifier;
		}
	}

	/// <summary>
	/// Wraps an avatar with the local transform it had when the slot was created, so it can be
	/// restored later.
	/// </summary>
	private class StagingSlot
	{
		public LocalFriendAvatar m_pAvatar;

		public Vector3 m_vOriginalAvatarLocalPos;

		public Quaternion m_qOriginalAvatarLocalRot;

		public Vector3 m_vOriginalAvatarLocalScale;

		/// <summary>
		/// Snapshots the avatar's local transform at construction, so pAvatar.avatar must already
		/// exist.
		/// </summary>
		public StagingSlot(LocalFriendAvatar pAvatar)
		{
			m_pAvatar = pAvatar;
			m_vOriginalAvatarLocalPos = pAvatar.avatar.transform.localPosition;
			m_qOriginalAvatarLocalRot = pAvatar.avatar.transform.localRotation;
			m_vOriginalAvatarLocalScale = pAvatar.avatar.transform.localScale;
		}

		/// <summary>
		/// Restores the snapshot, mirroring X scale for avatars that contain a ChefBuilder: an
		/// original scale of (1,1,1) becomes (-1,1,1). Because it mirrors the stored value,
		/// repeated calls give the same result rather than toggling.
		/// </summary>
		public void RepositionToOriginalTransform()
		{
			Vector3 localScale = m_vOriginalAvatarLocalScale;
			if (m_pAvatar.avatar.GetComponentInChildren<ChefBuilder>() != null)
			{
				localScale.x = 0f - localScale.x;
			}
			m_pAvatar.avatar.transform.localPosition = m_vOriginalAvatarLocalPos;
			m_pAvatar.avatar.transform.localRotation = m_qOriginalAvatarLocalRot;
			m_pAvatar.avatar.transform.localScale = localScale;
		}
	}

	/// <summary>
	/// Pseudo slot index of the Facebook avatar; getPositionForIndex maps it to the first position
	/// of the row, ahead of slot 0.
	/// </summary>
	private const int m_FacebookPosition = -10;

	/// <summary>
	/// Static flag that lets an accepted photo earn a one-life gift in ProcessPhotoboothDoneEvent;
	/// it is cleared when the gift is shown and in OnDestroy.
	/// </summary>
	public static bool m_IncentivizedLocalFriend;

	/// <summary>
	/// True while the share screen is up; EnableForShare is the only place that sets it.
	/// </summary>
	public bool m_bIsSharing
	{
		get;
		private set;
	}

	public GameObject m_CameraIcon;

	public GameObject m_PhotoPrefab;

	public GameObject m_PrimaryParent;

	public GameObject m_FriendsParent;

	public GameObject m_FirstFriend;

	public float m_FriendXOffset;

	public float m_FriendZOffset = 0.05f;

    /// <summary>
    /// Unlocked, available story characters in CharacterRes order; they take the slot indices
    /// directly after the plain friend slots.
    /// </summary>
    private List<CharacterType> nonChefStoryCharacterOrder = new List<CharacterType>();

	public GameObject m_PrimarySlotLocation;

	public GameObject m_FacebookAvatarPrefab;

	public GameObject m_FacebookSettingsPopup;

	public UILabel m_FriendCount;

	public GameObject m_FriendReward;

	public List<GameObject> m_DisableForShare;

	public List<GameObject> m_ExitAnimPrefabs;

	public List<CharacterToPrefab> m_CharacterToAvatarMapping = new List<CharacterToPrefab>();

	/// <summary>
	/// Lookup filled in Start; setupFriends and buildFriend index it for Chef and None, so both
	/// types need an entry in m_CharacterToAvatarMapping.
	/// </summary>
	private Dictionary<CharacterType, GameObject> m_CharacterAvatarPrefabs = new Dictionary<CharacterType, GameObject>();

	/// <summary>
	/// Slot index to slot. Indices 0..backgroundFriendCount-1 are plain friends, the next
	/// nonChefStoryCharacterOrder.Count are story characters, and the last is the chef.
	/// </summary>
	private Dictionary<int, StagingSlot> m_StagingSlots = new Dictionary<int, StagingSlot>();

	/// <summary>
	/// Saved local friends that have a usable head texture, collected in setupFriends; buildFriend
	/// hands them out to plain slots in list order.
	/// </summary>
	private List<zUser> m_ExistingLocalFriendAvatars = new List<zUser>();

	public GameObject m_PhotoOpportunityButton;

	public GameObject m_HelpPopupPrefab;

	public GameObject m_Nametag;

	public GameObject m_FacebookFriendSettingsPrefab;

	private GameObject m_FacebookFriendSettingsObject;

	private bool m_bPhotoOpportunityAvailable;

	public GameObject m_FriendReminderPopupPrefab;

	public GameObject m_CameraPopupPrefab;

	/// <summary>
	/// Photo choice recorded when a Facebook friend is picked; UpdateCurrentEditHead uses it when
	/// the booth reports none, then resets it to none.
	/// </summary>
	private PhotoBooth.PhotoChoice m_ePhotoChoiceFromFacebook = PhotoBooth.PhotoChoice.none;

	private bool m_InFacebook;

	private bool m_InGuest;

	private UILocalFriendsListFacebookGuestManager m_Manager;

	private zUser mEditinguser;

	public GameObject m_ShareOptionsPrefab;

	private StagingSlot m_ActiveSlot;

	private GameObject m_CurPopupInstance;

	/// <summary>
	/// Index of the slot that will become active once the running swap animations finish.
	/// </summary>
	private int m_PendingSwapSlot;

	/// <summary>
	/// Number of outro or intro animations still running in a swap; set to 2 for the two avatars
	/// and counted down by OnAnimatorEvent. While above zero, EditUser taps and help are refused.
	/// </summary>
	private int m_PendingSwapAnimReferenceCount;

	/// <summary>
	/// Avatar waiting for its booth exit animation before its user is deleted; non-null means a
	/// deletion is pending.
	/// </summary>
	private LocalFriendAvatar m_DeletingAvatar;

	private ZEventBank m_EventBank;

	private int m_CurrentFriendCount;

	private List<GameObject> m_ShareObjects = new List<GameObject>();

	private PhotoBooth m_CurrentPhotobooth;

	public GameObject m_Dim;

	public GameObject m_Flash;

	public List<GameObject> m_LocalFriendSharePrefabs;

	private PhotoBooth.UserType m_PhotoBoothUserType = PhotoBooth.UserType.none;

	private bool m_bIsShowingHelp;

	/// <summary>
	/// Touch units per world unit when dragging the row: a 400-point drag moves it by 1 world unit.
	/// </summary>
	private float eventPointsPerWorldUnit = 400f;

	private bool m_LoggingIn;

	private zUser m_SavedChosenFacebookFriend;

	/// <summary>
	/// Character whose slot already uses the chosen Facebook friend, held while the overwrite
	/// dialog is open.
	/// </summary>
	private CharacterType m_Collision;

	private bool m_InShare;

	private void OnEnable()
	{
		// Registers every event handler of this screen; OnDisable removes them all again, so
		// handlers run only while the component is enabled.
		m_EventBank = new ZEventBank(ZEventBank.Listener(delegate(InputStartEvent e)
		{
			OnInputStartEvent(e);
		}), ZEventBank.Listener(delegate(InputMoveEvent e)
		{
			OnInputMoveEvent(e);
		}), ZEventBank.Listener(delegate(InputStopEvent e)
		{
			OnInputStopEvent(e);
		}), ZEventBank.Listener(delegate(UIMessageEvent e)
		{
			OnUIMessageEvent(e);
		}), ZEventBank.Listener(delegate(AnimatorEvent e)
		{
			OnAnimatorEvent(e);
		}), ZEventBank.Listener(delegate(GuestSelectionFinishedEvent e)
		{
			OnGuestSelectionFinishedEvent(e);
		}), ZEventBank.Listener(delegate(UIFriendChooseEvent e)
		{
			OnUIFriendChooseEvent(e);
		}), ZEventBank.Listener(delegate(DialogDismissed e)
		{
			OnDialogDismissed(e);
		}), ZEventBank.Listener(delegate(FTUEDimEnd e)
		{
			OnFTUEDimEnd(e);
		}), ZEventBank.Listener(delegate(FTUEDimEvent e)
		{
			OnFTUEDimEvent(e);
		}), ZEventBank.Listener(delegate(PhotoboothDoneEvent e)
		{
			ProcessPhotoboothDoneEvent(e);
		}));
	}

	/// <summary>
	/// Stops listening first, then completes any deletion still waiting on its exit animation,
	/// rebuilding that avatar in the row rather than the primary slot, and saves users.
	/// </summary>
	private void OnDisable()
	{
		m_EventBank.RemoveAll();
		OnReadyToDeleteUser();
		zUserManager.instance.saveUsers();
	}

	/// <summary>
	/// Discards users left incomplete: plain friends whose head texture is not ready and story
	/// character users without a CutsceneCharacterType string. The chef's user is always kept.
	/// </summary>
	private void OnDestroy()
	{
		m_IncentivizedLocalFriend = false;
		DestroyShareObjects();
		foreach (int key in m_StagingSlots.Keys)
		{
			zUser user = m_StagingSlots[key].m_pAvatar.user;
			if (user == null)
			{
				continue;
			}
			switch (m_StagingSlots[key].m_pAvatar.identifier)
			{
			case CharacterType.Chef:
				continue;
			case CharacterType.None:
				if (!zFriendFlixUser.isHeadTextureReadyForUse(user))
				{
					deleteFriend(user);
					m_StagingSlots[key].m_pAvatar.user = null;
				}
				continue;
			}
			if (user.getString("CutsceneCharacterType", string.Empty) == string.Empty)
			{
				deleteFriend(user);
				m_StagingSlots[key].m_pAvatar.user = null;
			}
		}
		zUserManager.instance.saveUsers();
		if (m_CurPopupInstance != null)
		{
			DestroyPopup(false);
		}
	}

	private void CreateLocalFriendShareObjects()
	{
		// Picks one share scene prefab at random; the list must not be empty.
		int index = UnityEngine.Random.Range(0, m_LocalFriendSharePrefabs.Count);
		GameObject oSharePrefab = m_LocalFriendSharePrefabs[index];
		ShareScreenshotHelper shareScreenshotHelper = null;
		// The common scene is built first, so its ShareScreenshotHelper is preferred, and the
		// chosen share scene's helper is used only if the common scene has none. Every built
		// object is recorded in m_ShareObjects for DestroyShareObjects.
		GameObject commonScenePrefab = IntermittentShareManager.instance.GetCommonScenePrefab();
		if (commonScenePrefab != null)
		{
			GameObject oCommonScene = Prefabber.Build(commonScenePrefab, null, false);
			m_ShareObjects.Add(oCommonScene);
			if (shareScreenshotHelper == null)
			{
				shareScreenshotHelper = oCommonScene.GetComponent<ShareScreenshotHelper>();
			}
		}
		if (oSharePrefab != null)
		{
			GameObject oShareScene = Prefabber.Build(oSharePrefab, null, false);
			m_ShareObjects.Add(oShareScene);
			if (shareScreenshotHelper == null)
			{
				shareScreenshotHelper = oShareScene.GetComponent<ShareScreenshotHelper>();
			}
		}
		shareScreenshotHelper.m_Header.text = Localization.Get("#Share_Title_Friends");
		GameObject commonUIPrefab = IntermittentShareManager.instance.GetCommonUIPrefab();
		if (commonUIPrefab != null)
		{
			GameObject oCommonUI = UIPrefabber.Build(commonUIPrefab);
			m_ShareObjects.Add(oCommonUI);
			if (shareScreenshotHelper != null)
			{
				// The share UI is tagged as a photo opportunity and named after the chosen share
				// prefab.
				UIShare pShare = oCommonUI.GetComponent<UIShare>();
				pShare.m_ShareType = UIShare.ShareType.PhotoOp;
				pShare.m_ShareName = oSharePrefab.name;
				pShare.SetupWithHelper(shareScreenshotHelper);
			}
		}
	}

	/// <summary>
	/// Restarts the flash tween from its first frame on each call, so repeated shares replay it.
	/// </summary>
	private void DoFlash()
	{
		if (m_Flash != null)
		{
			m_Flash.SetActive(true);
			UITweener pTweener = m_Flash.GetComponent<UITweener>();
			if (pTweener != null)
			{
				pTweener.ResetToBeginning();
				pTweener.PlayForward();
			}
		}
	}

	/// <summary>
	/// Leaves share mode: destroys the built share objects, shows the hidden UI and photo booth
	/// again, and clears m_InShare.
	/// </summary>
	private void DestroyShare()
	{
		DestroyShareObjects();
		EnableForShare(false);
		m_InShare = false;
	}

	private void DestroyShareObjects()
	{
		foreach (GameObject shareObject in m_ShareObjects)
		{
			ZDestroy.Destroy(shareObject);
		}
	}

	/// <summary>
	/// With bPlayAnim the popup is only popped and left to its close animation; without it the
	/// instance is destroyed at once. The reference is dropped either way.
	/// </summary>
	private void DestroyPopup(bool bPlayAnim = true)
	{
		if (m_CurPopupInstance != null)
		{
			UIGlobal pGlobal = UIGlobal.instance;
			if (pGlobal != null)
			{
				pGlobal.removeModalDialog(m_CurPopupInstance, false);
				pGlobal.popPopup(bPlayAnim);
			}
			if (!bPlayAnim)
			{
				ZDestroy.Destroy(m_CurPopupInstance);
			}
			m_CurPopupInstance = null;
		}
	}

	/// <summary>
	/// Maps a slot index to a world position: -1 is the primary stage, m_FacebookPosition is row
	/// position 0, and slot i is row position i+1. For example, slot 2 with m_FriendXOffset 0.5
	/// lands 1.5 units right of m_FirstFriend, and 3 times m_FriendZOffset deeper.
	/// </summary>
	public Vector3 getPositionForIndex(int index)
	{
		if (index == -1)
		{
			return m_PrimarySlotLocation.transform.position;
		}
		index = ((index != m_FacebookPosition) ? (index + 1) : 0);
		return new Vector3(m_FirstFriend.transform.position.x + index * m_FriendXOffset, m_FirstFriend.transform.position.y, m_FirstFriend.transform.position.z + index * m_FriendZOffset);
	}

	/// <summary>
	/// Puts a fresh blank avatar on the primary stage after the active slot's user was deleted. The
	/// same LocalFriendAvatar record is reused, so the slot keeps its index and identifier.
	/// </summary>
	private void replaceFriendInPrimary()
	{
		LocalFriendAvatar pAvatar = m_ActiveSlot.m_pAvatar;
		pAvatar.avatar = null;
		switch (pAvatar.identifier)
		{
		case CharacterType.None:
			// Plain friend: built with no user, and the existing camera icon is moved onto the new
			// head.
			pAvatar.avatar = NGUITools.AddChild(m_PrimaryParent, m_CharacterAvatarPrefabs[CharacterType.None]);
			pAvatar.avatar.GetComponentInChildren<FriendBuilder>().BuildFriend(null);
			pAvatar.m_CameraInstance.transform.SetParent(pAvatar.avatar.GetComponentInChildren<UserHead>().transform, false);
			break;
		default:
			// Story character: only the cutscene type is set on the builder; BuildFriend is not
			// called here.
			pAvatar.avatar = NGUITools.AddChild(m_PrimaryParent, m_CharacterAvatarPrefabs[CharacterType.None]);
			pAvatar.avatar.GetComponentInChildren<FriendBuilder>().m_CutsceneCharacterType = pAvatar.identifier;
			break;
		}
		pAvatar.avatar.transform.position = getPositionForIndex(-1);
		// Buttons carry the slot index in m_IntData, which OnUIMessageEvent reads as the slot to
		// swap to.
		foreach (UIButtonZ pButton in pAvatar.avatar.GetComponentsInChildren<UIButtonZ>())
		{
			pButton.m_IntData = m_ActiveSlot.m_pAvatar.index;
			pButton.m_Owner = base.gameObject;
		}
		UpdateRenderQueueForAvatar(pAvatar.avatar);
	}

	/// <summary>
	/// Builds the row avatar for slot i and stores a new StagingSlot at that index, replacing any
	/// previous entry; deleteUser relies on this to rebuild an emptied slot.
	/// </summary>
	private void buildFriend(int i)
	{
		GameObject oCameraIcon = null;
		CharacterType characterType = CharacterType.None;
		GameObject oAvatar = NGUITools.AddChild(m_FriendsParent, m_CharacterAvatarPrefabs[CharacterType.None]);
		FriendBuilder pFriendBuilder = oAvatar.GetComponentInChildren<FriendBuilder>();
		if (pFriendBuilder != null)
		{
			// Slots from backgroundFriendCount onward show story characters, e.g. with 5 plain
			// slots, slot 6 shows nonChefStoryCharacterOrder[1].
			if (i >= backgroundFriendCount)
			{
				characterType = nonChefStoryCharacterOrder[i - backgroundFriendCount];
				pFriendBuilder.m_CutsceneCharacterType = characterType;
				pFriendBuilder.m_HeadAccessory = HeadBase.eHeadAccesories.cutscene_character;
			}
			if (i < backgroundFriendCount && i < m_ExistingLocalFriendAvatars.Count)
			{
				// Only the first m_ExistingLocalFriendAvatars.Count plain slots have a saved friend;
				// the rest are built blank.
				pFriendBuilder.m_ForceLocalFriendIndex = m_ExistingLocalFriendAvatars[i].getInt("LocalFriendSlotIndex", -1);
			}
			pFriendBuilder.m_Counter = i;
			pFriendBuilder.BuildFriend(null);
            // Only plain friend slots get a camera icon, scaled by the inverse of the head's local
            // scale: a head scaled 2 gives an icon scale of 0.5.
            if (i < backgroundFriendCount)
            {
                Transform pHead = oAvatar.GetComponentInChildren<UserHead>().transform;
                oCameraIcon = Prefabber.Build(m_CameraIcon, pHead);
                oCameraIcon.transform.localScale = new Vector3(1f / pHead.localScale.x, 1f / pHead.localScale.y, 1f / pHead.localScale.z);
            }
		}
		oAvatar.transform.position = getPositionForIndex(i);
		foreach (UIButtonZ pButton in oAvatar.GetComponentsInChildren<UIButtonZ>())
		{
			pButton.m_IntData = i;
			pButton.m_Owner = base.gameObject;
		}
		m_StagingSlots[i] = new StagingSlot(new LocalFriendAvatar(oAvatar, i, characterType));
		m_StagingSlots[i].m_pAvatar.m_CameraInstance = oCameraIcon;
		// Links the saved user to the slot; friends beyond the first backgroundFriendCount saved
		// ones are not placed in any slot.
		if (i < backgroundFriendCount && i < m_ExistingLocalFriendAvatars.Count)
		{
			m_StagingSlots[i].m_pAvatar.user = m_ExistingLocalFriendAvatars[i];
		}
		UpdateRenderQueueForAvatar(oAvatar);
	}

	/// <summary>
	/// Refreshes the RenderQueueOverride on the avatar's parent, if any. It is called after every
	/// build, rebuild or reparent, so the override sees the new children.
	/// </summary>
	private void UpdateRenderQueueForAvatar(GameObject pAvatar)
	{
		RenderQueueOverride pOverride = pAvatar.transform.parent.gameObject.GetComponent<RenderQueueOverride>();
		if (pOverride != null)
		{
			pOverride.ForceUpdate();
		}
	}

	private void UpdateFriendCount()
	{
		UIGlobal.setLabelTextSafe(m_FriendCount, m_CurrentFriendCount.ToString());
		CheckPhotoOpportunityEnable();
	}

	/// <summary>
	/// Hides the nametag when the active character type has no nametag string.
	/// </summary>
	private void UpdateNametag()
	{
		string sNametag = CharacterRes.GetNametagStringFromType(m_ActiveSlot.m_pAvatar.identifier);
		if (string.IsNullOrEmpty(sNametag))
		{
			m_Nametag.SetActive(false);
			return;
		}
		m_Nametag.SetActive(true);
		m_Nametag.GetComponentInChildren<UILabel>().text = sNametag;
	}

	/// <summary>
	/// Rebuilds all slots from scratch. The chef goes on the primary stage first and becomes the
	/// active slot, then the Facebook avatar and every row slot are built.
	/// </summary>
	private void setupFriends()
	{
		m_StagingSlots = new Dictionary<int, StagingSlot>();
		bool bHasCollectedReward = zCurrentUser.instance.getBool("HasCollectedLocalFriendsReward", false);
		UIGlobal.setActiveSafe(m_FriendReward, false);
		GameObject oChef = NGUITools.AddChild(m_PrimaryParent, m_CharacterAvatarPrefabs[CharacterType.Chef]);
		oChef.transform.position = getPositionForIndex(-1);
		UpdateRenderQueueForAvatar(oChef);
		// The chef takes the index after the last story character, e.g. 5 plain slots and 3 story
		// characters give the chef index 8.
		int nChefSlot = backgroundFriendCount + nonChefStoryCharacterOrder.Count;
		m_StagingSlots[nChefSlot] = new StagingSlot(new LocalFriendAvatar(oChef, nChefSlot, CharacterType.Chef));
		m_StagingSlots[nChefSlot].m_pAvatar.user = zCurrentUser.instance;
		m_StagingSlots[nChefSlot].RepositionToOriginalTransform();
		m_ActiveSlot = m_StagingSlots[nChefSlot];
		UpdateNametag();
		foreach (UIButtonZ pButton in oChef.GetComponentsInChildren<UIButtonZ>())
		{
			pButton.m_IntData = nChefSlot;
			pButton.m_Owner = base.gameObject;
		}
		GameObject oFacebookAvatar = NGUITools.AddChild(m_FriendsParent, m_FacebookAvatarPrefab);
		oFacebookAvatar.transform.position = getPositionForIndex(m_FacebookPosition);
		// Only users without a cutscene character type (a missing key reads as "None") are plain
		// local friends. Those whose head texture is not ready are deleted instead of being shown.
		foreach (zUser user in zCurrentUser.instance.getLocalFriends())
		{
			if (user.getString("CutsceneCharacterType", "None") == "None")
			{
				if (!zFriendFlixUser.isHeadTextureReadyForUse(user))
				{
					deleteFriend(user);
				}
				else
				{
					m_ExistingLocalFriendAvatars.Add(user);
				}
			}
		}
		for (int j = 0; j < backgroundFriendCount + nonChefStoryCharacterOrder.Count; j++)
		{
			buildFriend(j);
		}
	}

	/// <summary>
	/// Turns off the primary avatar's click-me markers one frame later rather than immediately.
	/// </summary>
	private IEnumerator crDelayedTurnOffPrimaryClickMeObjects()
	{
		yield return null;
		EnableClickMeObjectsForAvatar(m_ActiveSlot.m_pAvatar.avatar, false);
	}

	/// <summary>
	/// Drives the two-phase slot swap and the deletion path from animator events.
	/// </summary>
	private void OnAnimatorEvent(AnimatorEvent e)
	{
		string sEvent;
		bool bOutrosDone;
		bool bIntrosDone;
		if ((sEvent = e.animatorEvent) != null)
		{
			switch (sEvent)
			{
			// During a deletion, the exit animation's end deletes the user, rebuilds the primary
			// avatar blank and reopens editing for it.
			case "BoothExitComplete":
				if (m_DeletingAvatar != null)
				{
					OnReadyToDeleteUser(true);
					StartEditActiveSlot();
					StartCoroutine(crDelayedTurnOffPrimaryClickMeObjects());
				}
				else
				{
					bOutrosDone = false;
					m_PendingSwapAnimReferenceCount--;
					if (m_PendingSwapAnimReferenceCount <= 0)
					{
						bOutrosDone = true;
					}
					// Once both outros end, an unsaved new plain friend being edited is discarded,
					// click-me markers switch between the two avatars, and both intros start while
					// SetStagingSlotActive swaps their places.
					if (bOutrosDone)
					{
						if (m_ActiveSlot.m_pAvatar.identifier == CharacterType.None && m_PhotoBoothUserType == PhotoBooth.UserType.newfriend && mEditinguser != null)
						{
							deleteFriend(mEditinguser);
							m_ActiveSlot.m_pAvatar.user = null;
							mEditinguser = null;
						}
						EnableClickMeObjectsForAvatar(m_StagingSlots[m_PendingSwapSlot].m_pAvatar.avatar, false);
						EnableClickMeObjectsForAvatar(m_ActiveSlot.m_pAvatar.avatar, true);
						// Re-armed to 2 so the two BoothEntranceComplete events can be counted
						// next.
						m_PendingSwapAnimReferenceCount = 2;
						StagingSlotDoIntro(m_StagingSlots[m_PendingSwapSlot]);
						StagingSlotDoIntro(m_ActiveSlot);
						SetStagingSlotActive(m_StagingSlots[m_PendingSwapSlot]);
					}
				}
				break;
			// After both intros end, editing starts for the newly active slot.
			case "BoothEntranceComplete":
				if (m_DeletingAvatar == null)
				{
					bIntrosDone = false;
					m_PendingSwapAnimReferenceCount--;
					if (m_PendingSwapAnimReferenceCount <= 0)
					{
						bIntrosDone = true;
					}
					if (bIntrosDone)
					{
						StartEditActiveSlot();
					}
				}
				break;
			}
		}
	}

	private void OnUIMessageEvent(UIMessageEvent e)
	{
		// Index of the slot whose button was pressed, used by EditUser.
		int nSlot = e.buttonZ.m_IntData;
		string sCommand;
		if ((sCommand = e.buttonZ.m_ClickCommand) != null)
		{
			switch (sCommand)
			{
			// Back is handled in priority order: close the share screen, else leave the guest or
			// Facebook mode, else (when not sharing) dismiss the FTUE, else leave the screen.
			case "cancel":
			case "backbutton":
				if (m_InShare)
				{
					DestroyShare();
				}
				else if (m_InGuest || m_InFacebook)
				{
					m_InGuest = false;
					m_InFacebook = false;
				}
				else if (!m_bIsSharing)
				{
					if (UIGlobal.instance.isInFTUE())
					{
						ZEventSystem.Raise(new DismissFTUE());
						m_bIsShowingHelp = false;
					}
					else
					{
						if (m_CurPopupInstance != null)
						{
							if (m_CurrentPhotobooth != null)
							{
								// Back is ignored while the booth is not at its Start state; the
								// break leaves the switch, so the screen stays open.
								if (m_CurrentPhotobooth.PhotoBoothState != PhotoBooth.State.Start)
								{
									break;
								}
								m_CurrentPhotobooth.ClearBackButtonFunctions();
							}
							HidePhotobooth();
						}
						zFriendFlixUser.instance.LifeForPhotoReset();
						ZEventSystem.Raise(new ShareMessageEvent("LocalFriendList", ShareMessageEvent.MsgType.cancel));
						zHelpshift.LeaveBreadcrumb("LeaveLocalFriends");
						// The leaving state depends on whether the screen was opened from the
						// FTUE; the next state is always the map.
						ZEventSystem.Raise(new GameRequestStateEvent((!Map.localFriendsCameFromFTUE) ? Game.eStates.localFriends : Game.eStates.localFriendsFTUE, Game.eStates.map));
						ZDestroy.Destroy(base.gameObject, 0f, true);
					}
				}
				break;
			case "EditUser":
				// Swaps are refused while help, guest or Facebook selection, a swap or a deletion
				// is in progress, and also when the tapped slot is already active or unknown.
				if (m_bIsShowingHelp || m_InGuest || m_InFacebook || m_PendingSwapAnimReferenceCount > 0 || m_DeletingAvatar != null)
				{
					break;
				}
				if (nSlot != m_ActiveSlot.m_pAvatar.index && m_StagingSlots.ContainsKey(nSlot))
				{
					zAudioController.Play("SelectConfirm");
					UIGlobal.setActiveSafe(m_Nametag, false);
					HidePhotobooth();
					// Starts a swap: both avatars play their outro, and OnAnimatorEvent finishes
					// it after two BoothExitComplete events.
					m_PendingSwapSlot = nSlot;
					m_PendingSwapAnimReferenceCount = 2;
					StagingSlotDoOutro(m_StagingSlots[m_PendingSwapSlot]);
					StagingSlotDoOutro(m_ActiveSlot);
				}
				break;
			case "localfriendlistshare":
				if (!m_bIsShowingHelp && !m_InFacebook && !m_InGuest)
				{
					DoShare();
				}
				break;
			case "showHelp":
				if (m_PendingSwapAnimReferenceCount <= 0)
				{
					ShowHelp();
				}
				break;
			case "facebook":
				if (zCurrentUser.instance.isLoggedIn())
				{
					ShowChooseFacebookFriends();
				}
				else
				{
					StartCoroutine(crLoginToFacebook(false));
				}
				break;
			// Characters that offer a guest selection open its menu; the others get their default
			// head at once.
			case "guest":
			{
				CharacterType identifier = m_ActiveSlot.m_pAvatar.identifier;
				if (Cutscene.ShouldShowGuestSelection(identifier))
				{
					m_InGuest = true;
					m_Manager.m_GuestSelection.ShowMenu(identifier);
				}
				else
				{
					SetToGuestHead(CharacterRes.GetCharacterDefaultHead(identifier));
				}
				break;
			}
			// Opens the Facebook friend settings state, after logging in first when needed.
			case "FriendPhotoSettings":
				if (zCurrentUser.instance.isLoggedIn())
				{
					ZEventSystem.Raise(new GameRequestStateEvent(Game.eStates.FacebookFriends, Game.eStates.map));
					ZDestroy.Destroy(base.gameObject, 0f, true);
				}
				else
				{
					StartCoroutine(crLoginToFacebook(true));
				}
				break;
			case "NoThanks":
				DestroyShare();
				break;
			case "photo_picker_finished":
				break;
			}
		}
	}

	/// <summary>
	/// Logs in to Facebook, returning at once if a login is already running. On success it waits
	/// for any login reward display and friend sync, then opens either the settings state or the
	/// friend chooser, depending on tosettings.
	/// </summary>
	private IEnumerator crLoginToFacebook(bool tosettings)
	{
		if (m_LoggingIn)
		{
			yield break;
		}
		m_LoggingIn = true;
		// The helper is disposed as soon as its login coroutine has finished.
		using (UIShare.LoginHelper oLoginHelper = new UIShare.LoginHelper())
		{
			yield return StartCoroutine(oLoginHelper.Login());
		}
		if (zCurrentUser.instance.isLoggedIn())
		{
			while (Login.m_DisplayingLoginReward)
			{
				yield return null;
			}
			if (zFriendFlixFriendDataManager.instance.isSyncing())
			{
				ZEventSystem.Raise(new ShowBusyDialogEvent(true));
				while (zFriendFlixFriendDataManager.instance.isSyncing())
				{
					yield return null;
				}
				ZEventSystem.Raise(new ShowBusyDialogEvent(false));
			}
			if (tosettings)
			{
				ZEventSystem.Raise(new GameRequestStateEvent(Game.eStates.FacebookFriends, Game.eStates.map));
				ZDestroy.Destroy(base.gameObject, 0f, true);
			}
			else
			{
				ShowChooseFacebookFriends();
			}
		}
		else
		{
			ZEventSystem.Raise(new ShowBusyDialogEvent(false));
		}
		m_LoggingIn = false;
	}

	/// <summary>
	/// Falls back to the character's default head when the chosen guest head has no resource.
	/// </summary>
	private void OnGuestSelectionFinishedEvent(GuestSelectionFinishedEvent e)
	{
		m_Manager.m_GuestSelection.HideMenu();
		string sHeadName = CharacterRes.GetCharacterDefaultHead(m_ActiveSlot.m_pAvatar.identifier);
		if (e.success)
		{
			if (ChefGuestHeads.Get.GetGuestHeadResource(e.selection) != null)
			{
				sHeadName = e.selection;
			}
			SetToGuestHead(sHeadName);
			m_InGuest = false;
		}
	}

	/// <summary>
	/// Gives the active slot a guest head. For the chef, the current user's head texture is
	/// cleared. For a Facebook user, a new local user is created and added as a friend to carry the
	/// guest head instead.
	/// </summary>
	private void SetToGuestHead(string sHeadName)
	{
		CharacterType identifier = m_ActiveSlot.m_pAvatar.identifier;
		if (identifier == CharacterType.Chef)
		{
			zCurrentUser.instance.setTexture2D("HeadTexture", null);
		}
		else if (mEditinguser.isFacebookuser())
		{
			mEditinguser = zFriendFlixUser.addNewLocalUser();
			m_ActiveSlot.m_pAvatar.user = mEditinguser;
			zCurrentUser.instance.addFriend(mEditinguser);
		}
		// Clears the stored photo coordinates and camera-photo flag, so the guest head is shown
		// instead of any earlier photo.
		mEditinguser.setString("GuestHeadName", sHeadName);
		mEditinguser.setString("LocalHeadTextureCoordindates", string.Empty, UserDataStore.Local);
		mEditinguser.setString("HeadTextureCoordinates", string.Empty);
		mEditinguser.setBool("HeadTexutreIsCameraPhoto", false);
		UpdateCurrentEditHead();
	}

	/// <summary>
	/// Opens the Facebook friend chooser; its exit callback destroys it again.
	/// </summary>
	private void ShowChooseFacebookFriends()
	{
		m_InFacebook = true;
		m_FacebookFriendSettingsObject = UIPrefabber.Build(m_FacebookFriendSettingsPrefab, null);
		UIFacebookFriendSettings pSettings = m_FacebookFriendSettingsObject.GetComponent<UIFacebookFriendSettings>();
		pSettings.ExitCallback = delegate
		{
			HideChooseFacebookFriends();
		};
	}

	private void HideChooseFacebookFriends()
	{
		if (m_FacebookFriendSettingsObject != null)
		{
			ZDestroy.Destroy(m_FacebookFriendSettingsObject);
			m_FacebookFriendSettingsObject = null;
		}
	}

	/// <summary>
	/// A chosen Facebook friend is applied at once, unless another character's slot already uses
	/// that Facebook ID (a missing ID is checked as "Bad"). In that case the friend is saved and
	/// the overwrite dialog decides.
	/// </summary>
	private void OnUIFriendChooseEvent(UIFriendChooseEvent e)
	{
		m_ePhotoChoiceFromFacebook = PhotoBooth.PhotoChoice.facebook;
		m_InFacebook = false;
		HideChooseFacebookFriends();
		m_Collision = CharacterRes.CheckForFacebookFriendDuplication(e.User.getString(zUser.data.FacebookId, "Bad"));
		if (m_Collision == CharacterType.None)
		{
			SetUser(e.User);
			return;
		}
		m_SavedChosenFacebookFriend = e.User;
		CharacterRes.ShowOverwriteFacebookSettingDialog(m_Collision, AcceptedOverwrite);
	}

	/// <summary>
	/// On acceptance, the first slot of the colliding character is given a new local user with that
	/// character's default guest head, and the saved Facebook friend is then applied to the active
	/// slot. On refusal the chooser reopens. Both paths clear the saved friend and collision.
	/// </summary>
	private void AcceptedOverwrite(bool accepted)
	{
		if (accepted)
		{
			foreach (StagingSlot pSlot in m_StagingSlots.Values)
			{
				if (pSlot.m_pAvatar.identifier == m_Collision)
				{
					zUser user = (pSlot.m_pAvatar.user = zFriendFlixUser.addNewLocalUser());
					zCurrentUser.instance.addFriend(user);
					user.setString("GuestHeadName", CharacterRes.GetCharacterDefaultHead(m_Collision));
					Game.Get.headPool.AddCutsceneCharacterHead(user, pSlot.m_pAvatar.identifier);
					pSlot.m_pAvatar.avatar.GetComponentInChildren<FriendBuilder>().RebuildHead(user);
					break;
				}
			}
			SetUser(m_SavedChosenFacebookFriend);
		}
		else
		{
			ShowChooseFacebookFriends();
		}
		m_SavedChosenFacebookFriend = null;
		m_Collision = CharacterType.None;
	}

	/// <summary>
	/// Replaces the user being edited: the previous one is deleted from the friends and local
	/// users, and then the head is rebuilt and editing restarts.
	/// </summary>
	private void SetUser(zUser user)
	{
		deleteFriend(mEditinguser);
		m_ActiveSlot.m_pAvatar.user = user;
		mEditinguser = user;
		UpdateCurrentEditHead();
		StartEditActiveSlot();
	}

	/// <summary>
	/// Fills the LocalFriends cutscene animation info from the current avatars in shuffled order,
	/// then switches to share mode. The chef uses its own actor ID; plain friends use their actor
	/// ID plus a counter that starts at 1 and grows only when an entry is added, so successive
	/// friends get base+1, base+2, and so on. Story characters add nothing.
	/// </summary>
	private void DoShare()
	{
		Game.Get.ResetCurrentCutsceneAnimInfo("LocalFriends");
		List<StagingSlot> aSlots = new List<StagingSlot>(m_StagingSlots.Values);
		AIUtils.Shuffle(aSlots);
		int nFriendActor = 1;
		foreach (StagingSlot pSlot in aSlots)
		{
			if (pSlot.m_pAvatar == null)
			{
				continue;
			}
			switch (pSlot.m_pAvatar.identifier)
			{
			case CharacterType.Chef:
			{
				ChefBuilder pChefBuilder = pSlot.m_pAvatar.avatar.GetComponentInChildren<ChefBuilder>();
				if (pChefBuilder != null)
				{
					CutsceneAnimInfo.ActorInfo pActorInfo = pChefBuilder.CalcCutsceneAnimActorInfo();
					if (pActorInfo != null)
					{
						Game.Get.m_pCurrentCutsceneAnimInfo.AddActorInfo(pChefBuilder.m_CutsceneActorID, pActorInfo);
					}
				}
				break;
			}
			case CharacterType.None:
			{
				FriendBuilder pFriendBuilder = pSlot.m_pAvatar.avatar.GetComponentInChildren<FriendBuilder>();
				if (pFriendBuilder != null)
				{
					CutsceneAnimInfo.ActorInfo pActorInfo = pFriendBuilder.CalcCutsceneAnimActorInfo();
					if (pActorInfo != null)
					{
						Game.Get.m_pCurrentCutsceneAnimInfo.AddActorInfo(pFriendBuilder.m_CutsceneActorID + nFriendActor, pActorInfo);
						nFriendActor++;
					}
				}
				break;
			}
			}
		}
		m_InShare = true;
		EnableForShare(true);
		DoFlash();
		CreateLocalFriendShareObjects();
	}

	/// <summary>
	/// Sets m_bIsShowingHelp, which OnDialogDismissed or a back press during the FTUE clears again.
	/// </summary>
	private void ShowHelp()
	{
		m_bIsShowingHelp = true;
		zAudioController.Play("FTUEEnter");
		ZEventSystem.Raise(new DisplayFTUEEvent(Localization.Get("#Help_Tip_Desc"), true, null, DisplayFTUEEvent.eParams.Default, true));
	}

	public void OnDialogDismissed(DialogDismissed e)
	{
		m_bIsShowingHelp = false;
	}

	public void OnFTUEDimEvent(FTUEDimEvent e)
	{
		m_Dim.SetActive(true);
	}

	public void OnFTUEDimEnd(FTUEDimEnd e)
	{
		m_Dim.SetActive(false);
	}

	/// <summary>
	/// Only avatars with a LocalFriendBlankHead have click-me markers to switch.
	/// </summary>
	private void EnableClickMeObjectsForAvatar(GameObject oAvatar, bool bEnable)
	{
		LocalFriendBlankHead pBlankHead = oAvatar.GetComponentInChildren<LocalFriendBlankHead>();
		if (pBlankHead != null)
		{
			pBlankHead.EnableClickMeObjects(bEnable);
		}
		UpdateRenderQueueForAvatar(oAvatar);
	}

	/// <summary>
	/// Chooses the user for the photo booth: a plain slot edits its user or creates a new local
	/// friend when it is empty, and the chef edits the current user. A story character slot always
	/// creates a new local friend, even when it already has one.
	/// </summary>
	private void StartEditActiveSlot()
	{
		switch (m_ActiveSlot.m_pAvatar.identifier)
		{
		case CharacterType.None:
		{
			zUser user = m_ActiveSlot.m_pAvatar.user;
			bool bNewUser = user == null;
			if (bNewUser)
			{
				user = (m_ActiveSlot.m_pAvatar.user = zFriendFlixUser.addNewLocalUser());
				zCurrentUser.instance.addFriend(user);
			}
			startEditUser(user, bNewUser ? PhotoBooth.UserType.newfriend : PhotoBooth.UserType.editfriend);
			break;
		}
		case CharacterType.Chef:
			startEditUser(zCurrentUser.instance, PhotoBooth.UserType.editfriend);
			break;
		default:
			m_ActiveSlot.m_pAvatar.user = zFriendFlixUser.addNewLocalUser();
			zCurrentUser.instance.addFriend(m_ActiveSlot.m_pAvatar.user);
			startEditUser(m_ActiveSlot.m_pAvatar.user, PhotoBooth.UserType.newfriend);
			break;
		}
		UpdateNametag();
	}

	/// <summary>
	/// Only sets the outro trigger; the swap continues when the matching BoothExitComplete event
	/// arrives.
	/// </summary>
	private void StagingSlotDoOutro(StagingSlot pSlot)
	{
		Animator pAnimator = pSlot.m_pAvatar.avatar.GetComponentInChildren<Animator>();
		pAnimator.SetTrigger("TriggerLocalFriendOutro");
	}

	private void StagingSlotDoIntro(StagingSlot pSlot)
	{
		StartCoroutine(crStagingSlotIntroHideSequence(pSlot));
	}

	/// <summary>
	/// The avatar stays hidden for 0.1 s, covering the move and reparenting that
	/// SetStagingSlotActive does in the same frame, then it reappears and its intro trigger is set.
	/// </summary>
	private IEnumerator crStagingSlotIntroHideSequence(StagingSlot pSlot)
	{
		pSlot.m_pAvatar.avatar.SetActive(false);
		yield return new WaitForSeconds(0.1f);
		pSlot.m_pAvatar.avatar.SetActive(true);
		Animator pAnimator = pSlot.m_pAvatar.avatar.GetComponentInChildren<Animator>();
		pAnimator.SetTrigger("TriggerLocalFriendIntro");
	}

	/// <summary>
	/// Swaps stages: pSlot moves to the primary position and parent, and the current active avatar
	/// returns to its own row position. Scales are reset to 1 while keeping the X sign, so -0.8
	/// becomes -1. m_ActiveSlot must change last because the lines before still refer to the old
	/// active slot.
	/// </summary>
	private void SetStagingSlotActive(StagingSlot pSlot)
	{
		pSlot.m_pAvatar.avatar.transform.position = getPositionForIndex(-1);
		m_ActiveSlot.m_pAvatar.avatar.transform.position = getPositionForIndex(m_ActiveSlot.m_pAvatar.index);
		pSlot.m_pAvatar.avatar.transform.parent = m_PrimaryParent.transform;
		m_ActiveSlot.m_pAvatar.avatar.transform.parent = m_FriendsParent.transform;
		pSlot.m_pAvatar.avatar.transform.localScale = new Vector3(1f * Mathf.Sign(pSlot.m_pAvatar.avatar.transform.localScale.x), 1f, 1f);
		m_ActiveSlot.m_pAvatar.avatar.transform.localScale = new Vector3(1f * Mathf.Sign(m_ActiveSlot.m_pAvatar.avatar.transform.localScale.x), 1f, 1f);
		UpdateRenderQueueForAvatar(pSlot.m_pAvatar.avatar);
		UpdateRenderQueueForAvatar(m_ActiveSlot.m_pAvatar.avatar);
		// Camera icons show only on row avatars, never on the one on the primary stage.
		if (m_ActiveSlot.m_pAvatar.m_CameraInstance != null)
		{
			m_ActiveSlot.m_pAvatar.m_CameraInstance.SetActive(true);
		}
		if (pSlot.m_pAvatar.m_CameraInstance != null)
		{
			pSlot.m_pAvatar.m_CameraInstance.SetActive(false);
		}
		m_ActiveSlot = pSlot;
	}

	private void SetShareObjectsEnabled(bool bEnable)
	{
		foreach (GameObject oObject in m_DisableForShare)
		{
			oObject.SetActive(bEnable);
		}
	}

	/// <summary>
	/// Plays a random booth exit animation on the avatar's Actor, and the deletion finishes in
	/// OnAnimatorEvent. If no prefab is picked, the user is deleted at once.
	/// </summary>
	private void DeleteUser(LocalFriendAvatar pAvatar)
	{
		GameObject oExitAnimPrefab = AIUtils.RandomElement(m_ExitAnimPrefabs);
		if (oExitAnimPrefab != null)
		{
			UIBoothExitAnim pExitAnim = Prefabber.Build(oExitAnimPrefab, base.transform).GetComponentInChildren<UIBoothExitAnim>();
			pExitAnim.m_Actor = pAvatar.avatar.GetComponentInChildren<Actor>();
		}
		else
		{
			OnReadyToDeleteUser(true);
		}
	}

	/// <summary>
	/// Deletes the slot's user and rebuilds its avatar either on the primary stage or in the row.
	/// The user is cleared afterwards, which also drops any saved friend buildFriend may have
	/// linked to the rebuilt slot.
	/// </summary>
	private void deleteUser(int nStagingSlot, bool bBuildNewFriendInPrimaryStagingSlot = false)
	{
		zUser user = m_StagingSlots[nStagingSlot].m_pAvatar.user;
		if (user != null)
		{
			deleteFriend(user);
			if (bBuildNewFriendInPrimaryStagingSlot)
			{
				replaceFriendInPrimary();
			}
			else
			{
				buildFriend(nStagingSlot);
			}
			m_StagingSlots[nStagingSlot].m_pAvatar.user = null;
		}
		UpdateFriendCount();
		ZEventSystem.Raise(new LocalFriendsListUpdatedEvent());
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Finishes a pending deletion, if any, and clears it so it runs only once.
	/// </summary>
	private void OnReadyToDeleteUser(bool bBuildNewFriendInPrimaryStagingSlot = false)
	{
		if (m_DeletingAvatar != null)
		{
			deleteUser(m_DeletingAvatar.index, bBuildNewFriendInPrimaryStagingSlot);
			m_DeletingAvatar = null;
		}
	}

	/// <summary>
	/// The prefab lookup and story character order must be filled before setupFriends, which reads
	/// both.
	/// </summary>
	private void Start()
	{
		foreach (CharacterToPrefab pMapping in m_CharacterToAvatarMapping)
		{
			m_CharacterAvatarPrefabs[pMapping.character] = pMapping.prefab;
		}
		foreach (CharacterType characterType in CharacterRes.Get.CharacterTypes)
		{
			if (!CharacterRes.Get.IsAvailable(characterType))
			{
				continue;
			}
			if(zCurrentUser.instance.getBool(CharacterRes.GetUnlockedSaveDataKeyForType(characterType), false))
            {
				nonChefStoryCharacterOrder.Add(characterType);
            }
		}
		// The toggle root is active only while the slots are built, and is switched off again
		// below.
		UIToggleObject pToggle = base.gameObject.GetComponentInChildren<UIToggleObject>();
		if (pToggle != null)
		{
			UIGlobal.setActiveSafe(pToggle.m_Root, true);
		}
		setupFriends();
		// Shifts the row left by three slot widths, e.g. 1.5 world units when m_FriendXOffset is
		// 0.5.
		m_FriendsParent.transform.position -= new Vector3(3f * m_FriendXOffset, 0f, 0f);
		m_CurrentFriendCount = m_ExistingLocalFriendAvatars.Count;
		UpdateFriendCount();
		bool bHasSeenFTUE = LocalSaveData.getBool("HasSeenLocalPhotoFriendListFTUE", false);
		// On the first visit, the first plain slot found that is empty or lacks a ready head
		// becomes active instead of the chef, and help is shown after editing starts.
		if (!bHasSeenFTUE)
		{
			LocalSaveData.setBool("HasSeenLocalPhotoFriendListFTUE", true);
			StagingSlot pSlot = null;
			foreach (int key in m_StagingSlots.Keys)
			{
				if (m_StagingSlots[key].m_pAvatar.identifier == CharacterType.None)
				{
					zUser user = m_StagingSlots[key].m_pAvatar.user;
					if (user == null || !zFriendFlixUser.isHeadTextureReadyForUse(user))
					{
						pSlot = m_StagingSlots[key];
						break;
					}
				}
			}
			if (pSlot != null)
			{
				SetStagingSlotActive(pSlot);
			}
		}
		if (pToggle != null)
		{
			UIGlobal.setActiveSafe(pToggle.m_Root, false);
		}
		zHelpshift.LeaveBreadcrumb("EnterLocalFriends");
		Analytics.Click("OpenLocalFriends", string.Empty);
		StartCoroutine(crDelayedTurnOffPrimaryClickMeObjects());
		StartEditActiveSlot();
		if (!bHasSeenFTUE)
		{
			StartCoroutine(ShowInitialHelp());
		}
	}

	/// <summary>
	/// Blocks input for 0.25 s before showing help, and skips the help if this component was
	/// destroyed meanwhile.
	/// </summary>
	private IEnumerator ShowInitialHelp()
	{
		UIGlobal.instance.EnableInput(false);
		yield return new WaitForSeconds(0.25f);
		UIGlobal.instance.EnableInput(true);
		if (this != null && base.gameObject != null)
		{
			ShowHelp();
		}
	}

	/// <summary>
	/// Once the friend count reaches 2, the share button is unlocked and the unlock is saved
	/// locally, so it stays visible even if friends are deleted later.
	/// </summary>
	private void CheckPhotoOpportunityEnable()
	{
		m_bPhotoOpportunityAvailable = LocalSaveData.getBool("ShowLocalFriendsListShareButton", false);
		if (!m_bPhotoOpportunityAvailable && m_CurrentFriendCount >= 2)
		{
			LocalSaveData.setBool("ShowLocalFriendsListShareButton", true);
			m_bPhotoOpportunityAvailable = true;
		}
		if (m_PhotoOpportunityButton != null)
		{
			m_PhotoOpportunityButton.SetActive(m_bPhotoOpportunityAvailable);
		}
	}

	public void ProcessPhotoboothDoneEvent(PhotoboothDoneEvent e)
	{
		if (m_PhotoBoothUserType == PhotoBooth.UserType.newfriend)
		{
			// If a new friend is neither accepted nor changed, the placeholder created by
			// StartEditActiveSlot is removed again.
			if (e.m_eResult != PhotoboothDoneEvent.Result.Accepted && e.m_eResult != PhotoboothDoneEvent.Result.Changed)
			{
				zCurrentUser.instance.removeFriend(mEditinguser);
				zUserManager.instance.removeLocalUser(mEditinguser.localID);
			}
			else
			{
				ZEventSystem.Raise(new LocalFriendsListUpdatedEvent());
				if (m_ActiveSlot.m_pAvatar.identifier == CharacterType.None)
				{
					m_CurrentFriendCount++;
				}
				UpdateFriendCount();
			}
		}
		// Saves the edited user's head icon and all users whatever the result.
		mEditinguser.saveIcon("HeadTexture", false);
		zUserManager.instance.saveUsers();
		string sFriendID = string.Empty;
		if (mEditinguser != null)
		{
			sFriendID = mEditinguser.localID;
		}
		else
		{
			sFriendID = "Unknown friend";
		}
		// Leaves a support breadcrumb only for accepted new friends and for accepted or
		// delete-requested edits.
		if (m_PhotoBoothUserType == PhotoBooth.UserType.newfriend)
		{
			if (e.m_eResult == PhotoboothDoneEvent.Result.Accepted)
			{
				zHelpshift.LeaveBreadcrumb("Photo booth new friend: " + sFriendID);
			}
		}
		else if (m_PhotoBoothUserType == PhotoBooth.UserType.editfriend)
		{
			if (e.m_eResult == PhotoboothDoneEvent.Result.Accepted)
			{
				zHelpshift.LeaveBreadcrumb("Photo booth edit friend: " + sFriendID);
			}
			else if (e.m_eResult == PhotoboothDoneEvent.Result.DeleteRequested)
			{
				zHelpshift.LeaveBreadcrumb("Photo booth delete friend: " + sFriendID);
			}
		}
		switch (e.m_eResult)
		{
		case PhotoboothDoneEvent.Result.Accepted:
		case PhotoboothDoneEvent.Result.Changed:
			UpdateCurrentEditHead();
			// After an accept or change, the booth reopens the same user in edit mode.
			startEditUser(mEditinguser, PhotoBooth.UserType.editfriend);
			break;
		case PhotoboothDoneEvent.Result.DeleteRequested:
			if (!m_bIsShowingHelp)
			{
				// A delete request on an unsaved new friend only switches the booth to edit mode.
				// For an existing friend, the avatar is prepared for exit, the count drops, and
				// the exit animation leads to the real deletion.
				if (m_PhotoBoothUserType == PhotoBooth.UserType.newfriend)
				{
					startEditUser(mEditinguser, PhotoBooth.UserType.editfriend);
					break;
				}
				m_DeletingAvatar = m_ActiveSlot.m_pAvatar;
				Actor pActor = m_ActiveSlot.m_pAvatar.avatar.GetComponentInChildren<Actor>();
				if (pActor != null)
				{
					pActor.ParamSet(Actor.eParams.PrepareExit, true);
				}
				m_CurrentFriendCount--;
				DeleteUser(m_ActiveSlot.m_pAvatar);
			}
			break;
		}
		// The incentive gift is given only when the local friend count now exceeds the number of
		// friends loaded at start, e.g. 4 loaded and 5 now.
		if (e.m_eResult == PhotoboothDoneEvent.Result.Accepted && m_IncentivizedLocalFriend)
		{
			int localFriendCount = zCurrentUser.instance.getLocalFriendCount();
			if (localFriendCount > m_ExistingLocalFriendAvatars.Count)
			{
				m_IncentivizedLocalFriend = false;
				GiftParameters giftParameters = new GiftParameters(zFriendFlixUser.GiftTypes.life, 1, "#IncentivizedLocalFriendTitle");
				giftParameters.m_Source = "incentivized local friend";
				giftParameters.m_Callback = delegate(GiftParameters parameters, bool success)
				{
					LocalFriendIncentivizedCollected(parameters, success);
				};
				StartCoroutine(giftParameters.crShow());
			}
		}
	}

	/// <summary>
	/// Rebuilds the active avatar's head for mEditinguser and runs achievement unlocks with the
	/// photo choice; it does nothing without an active slot or user.
	/// </summary>
	public void UpdateCurrentEditHead()
	{
		if (m_ActiveSlot == null || mEditinguser == null)
		{
			return;
		}
		PhotoBooth.PhotoChoice photoChoice = m_CurrentPhotobooth.GetPhotoChoice();
		if (photoChoice == PhotoBooth.PhotoChoice.none)
		{
			photoChoice = m_ePhotoChoiceFromFacebook;
		}
		Cutscene.AttemptUnlockAchievements(m_ActiveSlot.m_pAvatar.identifier, photoChoice);
		m_ePhotoChoiceFromFacebook = PhotoBooth.PhotoChoice.none;
		switch (m_ActiveSlot.m_pAvatar.identifier)
		{
		case CharacterType.Chef:
		{
			ChefBuilder pChefBuilder = m_ActiveSlot.m_pAvatar.avatar.GetComponentInChildren<ChefBuilder>();
			HeadBase pHead = Game.Get.headPool.GetHeadUser();
			if (pHead != null)
			{
				pHead.GetComponent<UserHead>().setup(mEditinguser);
				// The chef gets the pool head plus the hat of the equipped outfit, or a hat with
				// no prefab when no outfit variation is equipped.
				pChefBuilder.chef.AttachHead(pHead, true);
				GameObject oHatPrefab = null;
				ChefShopManager.ChefOutfit.Variation equippedOutfitVariation = ChefShopManager.Get.GetEquippedOutfitVariation(zCurrentUser.instance);
				if (equippedOutfitVariation != null)
				{
					oHatPrefab = (GameObject)Resources.Load(equippedOutfitVariation.m_HatPrefabName);
				}
				pChefBuilder.chef.ShowChefHat(true, oHatPrefab);
			}
			break;
		}
		case CharacterType.None:
		{
			// The camera icon is a child of the head being replaced, so it is parked under
			// m_FriendsParent during the rebuild and then reattached to the new head with inverse
			// scale.
			m_ActiveSlot.m_pAvatar.m_CameraInstance.transform.SetParent(m_FriendsParent.transform, false);
			FriendBuilder pFriendBuilder = m_ActiveSlot.m_pAvatar.avatar.GetComponentInChildren<FriendBuilder>();
			Transform pHead = pFriendBuilder.RebuildHead(mEditinguser).GetComponent<HeadBase>().transform;
			m_ActiveSlot.m_pAvatar.m_CameraInstance.transform.SetParent(pHead, false);
			m_ActiveSlot.m_pAvatar.m_CameraInstance.transform.localScale = new Vector3(1f / pHead.localScale.x, 1f / pHead.localScale.y, 1f / pHead.localScale.z);
			break;
		}
		default:
		{
			// Story characters first register the user's cutscene head in the pool, then rebuild.
			Game.Get.headPool.AddCutsceneCharacterHead(mEditinguser, m_ActiveSlot.m_pAvatar.identifier);
			m_ActiveSlot.m_pAvatar.avatar.GetComponentInChildren<FriendBuilder>().RebuildHead(mEditinguser);
			break;
		}
		}
	}

	/// <summary>
	/// Records the user and mode, shows the booth, and configures it. Deleting is allowed only for
	/// plain friend slots that have a user, and the booth's share button follows the unlock state.
	/// </summary>
	private void startEditUser(zUser user, PhotoBooth.UserType UserType)
	{
		m_PhotoBoothUserType = UserType;
		mEditinguser = user;
		ShowPhotobooth();
		m_Manager.ConfigureButtons(m_ActiveSlot.m_pAvatar.identifier);
		if (m_CurrentPhotobooth != null)
		{
			m_CurrentPhotobooth.mAllowDeletes = m_ActiveSlot.m_pAvatar.identifier == CharacterType.None && m_ActiveSlot.m_pAvatar.user != null;
			m_PhotoOpportunityButton = m_CurrentPhotobooth.m_FriendPhotoOpportunityButton;
			if (m_PhotoOpportunityButton != null)
			{
				m_PhotoOpportunityButton.SetActive(m_bPhotoOpportunityAvailable);
			}
			m_CurrentPhotobooth.setupUser(user, UserType);
		}
	}

	/// <summary>
	/// Removes a user from the current user's friends and the local users, and blanks its texture
	/// coordinates; null is ignored.
	/// </summary>
	private void deleteFriend(zUser user)
	{
		if (user != null)
		{
			zCurrentUser.instance.removeFriend(user);
			zUserManager.instance.removeLocalUser(user.localID);
			user.setString("LocalHeadTextureCoordindates", string.Empty, UserDataStore.Local);
			user.setString("HeadTextureCoordinates", string.Empty);
		}
	}

	/// <summary>
	/// Hides and unregisters the booth popup but keeps it, so ShowPhotobooth can reuse it.
	/// </summary>
	private void HidePhotobooth()
	{
		if (m_CurPopupInstance != null)
		{
			m_CurPopupInstance.SetActive(false);
			UIGlobal.instance.removeModalDialog(m_CurPopupInstance, false);
		}
	}

	/// <summary>
	/// The first call creates the popup and caches its guest manager and PhotoBooth. Later calls
	/// reactivate it and reset the booth to its start state.
	/// </summary>
	private void ShowPhotobooth()
	{
		if (m_CurPopupInstance == null)
		{
			m_CurPopupInstance = UIGlobal.instance.showModalDialog(m_PhotoPrefab);
			UIGlobal.instance.pushPopup(m_CurPopupInstance, false);
			m_Manager = m_CurPopupInstance.GetComponent<UILocalFriendsListFacebookGuestManager>();
			m_CurrentPhotobooth = m_CurPopupInstance.GetComponentInChildren<PhotoBooth>();
			m_ePhotoChoiceFromFacebook = PhotoBooth.PhotoChoice.none;
		}
		else
		{
			m_CurPopupInstance.SetActive(true);
			UIGlobal.instance.setModalDialog(m_CurPopupInstance);
			m_CurrentPhotobooth.SetStateToStart();
		}
	}

	/// <summary>
	/// Entering share mode hides the share-disabled objects, the nametag and the booth; leaving it
	/// restores all three.
	/// </summary>
	public void EnableForShare(bool bIsSharing)
	{
		m_bIsSharing = bIsSharing;
		SetShareObjectsEnabled(!bIsSharing);
		if (bIsSharing)
		{
			m_Nametag.SetActive(false);
		}
		else
		{
			UpdateNametag();
		}
		if (bIsSharing)
		{
			HidePhotobooth();
		}
		else
		{
			ShowPhotobooth();
		}
	}

	private void LocalFriendIncentivizedCollected(GiftParameters parameters, bool success)
	{
		if (success)
		{
			zFriendFlixUser.instance.LifeForPhotoUse();
			Analytics.Offer("LocalFriendIncentive", Analytics.eAMOfferAction.accepted);
		}
	}

	/// <summary>
	/// Recomputes the drag limits for the row at each touch start: e.g. 5 plain and 3 story slots
	/// with offset 0.5 give min = 0.375 - 10 × 0.5 + 1 = -3.625.
	/// </summary>
	private void OnInputStartEvent(InputStartEvent e)
	{
		this.min = this.max - ((backgroundFriendCount + nonChefStoryCharacterOrder.Count + 2) * m_FriendXOffset) + 1f;
		this.startInput = true;
	}

	private void OnInputMoveEvent(InputMoveEvent e)
	{
		// Dragging works only while the booth is at Start and no Facebook, guest or help overlay
		// is open. The first move after a touch only records the anchors.
		if (e.posTime != null && !m_InFacebook && !m_InGuest && !m_bIsShowingHelp && m_CurrentPhotobooth != null && m_CurrentPhotobooth.PhotoBoothState == PhotoBooth.State.Start)
		{
			if (this.startInput)
			{
				this.startInput = false;
				this.startingTouchX = e.posTime.m_vPos.x;
				this.startingObjectX = this.m_FriendsParent.transform.position.x;
			}
			else
			{
				// Moving the finger 400 points left moves the row 1 unit left, clamped to
				// bounceZone beyond min and max.
				float fTouchDelta = this.startingTouchX - e.posTime.m_vPos.x;
				float fWorldDelta = -(fTouchDelta / this.eventPointsPerWorldUnit);
				this.m_FriendsParent.transform.position = new Vector3(Mathf.Min(Mathf.Max(this.startingObjectX + fWorldDelta, this.min - this.bounceZone), this.max + this.bounceZone), this.m_FriendsParent.transform.position.y, this.m_FriendsParent.transform.position.z);
			}
		}
	}

    private void OnInputStopEvent(InputStopEvent e)
    {
        StartCoroutine(bounceBackCR());
    }

    /// <summary>
    /// Slides the row back into range by bounceUnitsPerFrame each frame and stops when a new touch
    /// begins. From x = 0.5 with max 0.375, it takes 7 frames, ending at 0.36.
    /// </summary>
    private IEnumerator bounceBackCR()
    {
        while (!startInput && m_FriendsParent.transform.position.x > max)
        {
            m_FriendsParent.transform.position = new Vector3(m_FriendsParent.transform.position.x - bounceUnitsPerFrame, m_FriendsParent.transform.position.y, m_FriendsParent.transform.position.z);
            yield return null;
        }
        while (!startInput && m_FriendsParent.transform.position.x < min)
        {
            m_FriendsParent.transform.position = new Vector3(m_FriendsParent.transform.position.x + bounceUnitsPerFrame, m_FriendsParent.transform.position.y, m_FriendsParent.transform.position.z);
            yield return null;
        }
    }

    /// <summary>
    /// Number of plain local friend slots, which come before the story character slots.
    /// </summary>
    public static int backgroundFriendCount = 5;

	private float startingTouchX;
	private float startingObjectX;
	/// <summary>
	/// True from touch start until the first move event records the anchors; while it is true,
	/// bounceBackCR also stops.
	/// </summary>
	private bool startInput;
    private float min;
	private float max = 0.375f;
	/// <summary>
	/// How far past min or max the row may be dragged before bouncing back.
	/// </summary>
	private float bounceZone = 0.25f;
	private float bounceUnitsPerFrame = 0.02f;
}
