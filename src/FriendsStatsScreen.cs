/*
 * Shows a scrolling grid of up to seven friend slots, an info panel for the selected friend, and
 * the player's own level and star totals. Start fills the slots first with friends who have the
 * app and then with local friends, setting each slot's FriendBuilder to the PhotoBoothIn state
 * with the slot index as its counter. When the grid settles on a centre child, that builder's
 * counter selects the matching friend and refreshes the panel. Multi-touch on the primary UI
 * camera is turned off while the screen is enabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FriendsStatsScreen : MonoBehaviour
{
	public GameObject m_ChefPrefab;
	public UICharacterSelectGrid m_Grid;
	public UILabel m_FriendNameLabel;

	public GameObject m_MyInfo;
	public GameObject m_FriendInfo;

	public GameObject m_BankButton;

	private int m_nCurrentSelectedFriend = -1;
	private GameObject m_FriendInfo_Progress;
	private GameObject m_FriendInfo_Invite;
	private GameObject m_FriendInfo_Level;
	private GameObject m_FriendInfo_Stars;

	private List<FriendSlot> m_oFriends = new List<FriendSlot>();

	//////////////////////////////
	void Start()
	{
		InitObjectReferences();
		m_FriendNameLabel.text = string.Empty;

        List<zUser> oFriendsWithCK = zFriendFlixFriendDataManager.instance.getFriendsWithApp().ConvertAll(zFriendFlixFriendDataManager.CreateUserFromFriend);

        // add friends to the list
        int nMaxSlots = 7;
		// Example: with 3 app friends, slots 0-2 take them and up to 4 local friends fill slots
		// 3-6; with 10, only the first 7 are shown and no local friends are added.
		int nFriendsInSlotsWillHapInstall = Math.Min(nMaxSlots, oFriendsWithCK.Count);
		int nFriendsInSlotsWillNotZyncCount = Math.Max(nMaxSlots - nFriendsInSlotsWillHapInstall, 0);
		for (int i = 0; i < nFriendsInSlotsWillHapInstall; i++)
		{
			zUser oUser = oFriendsWithCK[i];
			BuildFriendSlot(i, oUser, true);
		}

		if (nFriendsInSlotsWillNotZyncCount > 0)
		{
            List<zUser> oLocalFriends = zCurrentUser.instance.getLocalFriends();

            // Stops early when there are fewer local friends than free slots, leaving the rest
            // unbuilt.
            for ( int i = 0; i < nFriendsInSlotsWillNotZyncCount && i < oLocalFriends.Count; i++)
            {
                zUser oUser = oLocalFriends[i];
                BuildFriendSlot(nFriendsInSlotsWillHapInstall + i, oUser, false);
            }
        }

		// select the first friend by default
		if (m_oFriends.Count > 0)
		{
			SelectFriend(0);		
		}

		// setup info and stats for self
		SetupMyInfo();

		// default friend info
		DisplayInfoForFriend(zCurrentUser.instance);
	}

	/// <summary>
	/// Relies on a fixed hierarchy under m_FriendInfo: a progress child holding level and stars,
	/// and an invite child.
	/// </summary>
	void InitObjectReferences()
	{
		m_FriendInfo_Progress = m_FriendInfo.transform.Find("progress").gameObject;
		m_FriendInfo_Level = m_FriendInfo_Progress.transform.Find("level").gameObject;
		m_FriendInfo_Stars = m_FriendInfo_Progress.transform.Find("stars").gameObject;
		m_FriendInfo_Invite = m_FriendInfo.transform.Find("invite").gameObject;
	}

	/// <summary>
	/// Slot names are one-based, so index 0 maps to Slot1. A missing slot is skipped without adding
	/// a FriendSlot.
	/// </summary>
	private void BuildFriendSlot(int nSlotIndex, zUser oUser, bool bHasCK)
	{
		// get the slot		
		Transform oSlot = m_Grid.gameObject.transform.FindChild("Slot" + (nSlotIndex + 1));
		if (oSlot != null)
		{
			GameObject oSlotObject = oSlot.gameObject;
			oSlotObject.SetActive(true);

            // add to friends
			m_oFriends.Add(new FriendSlot(oUser, oSlotObject, nSlotIndex));			
		}
	}

	//////////////////////////////
	void OnEnable()
	{
		UIGlobal.instance.m_PrimaryUICamera.allowMultiTouch = false;
		ZEventSystem.AddListener<UIMessageEvent>(OnUIMessageEvent);

		if (m_Grid != null)
		{
			m_Grid.onReposition += OnCharacterSelectGridReposition;
		}
	}

	void OnDisable()
	{
		UIGlobal.instance.m_PrimaryUICamera.allowMultiTouch = true;
		ZEventSystem.RemoveListener<UIMessageEvent>(OnUIMessageEvent);

		if (m_Grid != null)
		{
			m_Grid.onReposition -= OnCharacterSelectGridReposition;
		}
	}

	// triggers an event when the grid has choosen its center most child when the user scrolls it around
	void OnCharacterSelectGridReposition()
	{
		GameObject oCenterChild = m_Grid.GetCenterMostChild();
		if (oCenterChild != null)
		{
			FriendBuilder pFriend = oCenterChild.GetComponentInChildren<FriendBuilder>();
			if (pFriend != null)
			{
				// The counter set in FriendSlot equals the slot index, and it is used here as the
				// list index.
				SelectFriend(pFriend.m_Counter);		
			}
		}
	}

	void OnUIMessageEvent(UIMessageEvent e)
	{
		switch (e.buttonZ.m_ClickCommand)
		{
			case "equipcharacter":
				break;
		}
	}

	//////////////////////////////
	private void SelectFriend(int nIndex)
	{
		// Ignores a repeat of the current selection and any index past the end of the list.
		if (m_nCurrentSelectedFriend != nIndex &&
			m_oFriends != null && nIndex < m_oFriends.Count)
		{
			m_nCurrentSelectedFriend = nIndex;

			// select and display friend
			zUser oFriend = m_oFriends[nIndex].User;
			DisplayInfoForFriend(oFriend);
		}
	}

	private void DisplayInfoForFriend(zUser oFriend)
	{
		// setup whether we should display the stats or the invite
		bool bHasApp = oFriend.getBool(zUser.data.HasAppInstalled, false, UserDataStore.LocalAndServer);

		UIGlobal.setActiveSafe(m_FriendInfo_Progress, bHasApp);
		UIGlobal.setActiveSafe(m_FriendInfo_Invite, !bHasApp);
		
		// info
		m_FriendNameLabel.text = oFriend.getString(zUser.data.FirstName, string.Empty, UserDataStore.LocalAndServer);

		// progress
		UILabel oLevelLabel = m_FriendInfo_Level.GetComponent<UILabel>();
		if (oLevelLabel != null)
		{
			// The stored index is zero-based, so a stored 4 shows "Level: 5" and a missing value
			// shows "Level: 1".
			int nLevel = oFriend.getInt("LastCompletedLevelIndex", 0, UserDataStore.LocalAndServer) + 1;
			string sLevel = "Level: " + nLevel;
			oLevelLabel.text = sLevel;
		}

		UILabel oLevelStarCountLabel = m_FriendInfo_Stars.GetComponent<UILabel>();
		if (oLevelStarCountLabel != null)
		{
			oLevelStarCountLabel.text = "Stars: 50/75"; // don't have ck test account
		}
	}

	//////////////////////////////
	private zUser GetCurrentSelectedFriend()
	{
		if (m_nCurrentSelectedFriend >= 0 &&
			m_nCurrentSelectedFriend < m_oFriends.Count)
		{
			return m_oFriends[m_nCurrentSelectedFriend].User;
		}
		return null;
	}

	// me
	private void SetupMyInfo()
	{
		ProgressTracking oMyProgress = Game.Get.progressTracking;

		Transform oLabelLevel = m_MyInfo.transform.Find("level_label");
		if (oLabelLevel != null)
		{
			UILabel oLevelLabel = oLabelLevel.gameObject.GetComponent<UILabel>();
			if (oLevelLabel != null)
			{
				// The player's own level is the count of entries in the progress level list, not
				// an index.
				int nLevel = oMyProgress.levelList.Count;

				string sLevel = "Level: " + nLevel;
				oLevelLabel.text = sLevel;
			}
		}

		oLabelLevel = m_MyInfo.transform.Find("stars_label");
		if (oLabelLevel != null)
		{
			UILabel oLevelStarCountLabel = oLabelLevel.gameObject.GetComponent<UILabel>();
			if (oLevelStarCountLabel != null)
			{
				int nStars = Game.Get.GetTotalStarCount();
				string sLevel = "Stars: " + nStars;
				oLevelStarCountLabel.text = sLevel;
			}
		}
	}

	//////////////////////////////
	private class FriendSlot
	{
		/// <summary>
		/// Turns the slot's pf_Friend child 180 degrees about y, scales it to (-48, 48, 48), sets
		/// its builder's state and counter, and moves it to the UI2D layer.
		/// </summary>
		public FriendSlot(zUser oUser, GameObject oSlotObject, int nSlot)
		{
			SlotObject = oSlotObject;
			User = oUser;

			GameObject oFriend = GetChildGameObject(oSlotObject, "pf_Friend");

			FriendBuilder pFriend = oFriend.GetComponent<FriendBuilder>();
            oFriend.transform.Rotate(new Vector3(0, 180, 0));

			oFriend.transform.localScale = new Vector3(-48, 48, 48);

			if (pFriend != null)
			{
				pFriend.m_State = Actor.eParams.PhotoBoothIn;
				pFriend.m_Counter = nSlot;
			}
            oFriend.layer = LayerMask.NameToLayer("UI2D");
		}

		public zUser User
		{
			get;
			set;
		}

		public GameObject SlotObject
		{
			get;
			set;
		}

		private GameObject GetChildGameObject(GameObject oParent, string sChildName)
		{
			if (oParent != null && oParent.transform != null)
			{
				Transform oChildTransform = oParent.transform.FindChild(sChildName);
				if (oChildTransform != null)
				{
					return oChildTransform.gameObject;
				}
			}
			return null;
		}
	}
}
