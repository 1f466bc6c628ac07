using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The list of the player's Facebook friends who have the game, to pick one for a character: a
/// row's button ("choosefriend") raises UIFriendChooseEvent with that friend. "cancel" or the back
/// button leave through ExitCallback.
/// </summary>
public class UIFacebookFriendSettings : MonoBehaviour
{
	public Transform m_Grid;
	/// <summary>
	/// A row: a UIFacebookFriend with a UIButtonZ.
	/// </summary>
	public GameObject m_FriendRowPrefab;
	public GameObject m_NoFriendsGroup;

	public System.Action ExitCallback;

	private Dictionary<GameObject, zUser> m_Rows = new Dictionary<GameObject, zUser>();
	private ZEventBank m_EventBank;

	void Start()
	{
		Transform tParent = m_Grid != null ? m_Grid : transform;
		if (zFriendFlixFriendDataManager.instance != null && m_FriendRowPrefab != null)
		{
			foreach (zFriendFlixFriendDataManager.FriendInfo friend in zFriendFlixFriendDataManager.instance.getFriendsWithApp())
			{
				zUser user = zFriendFlixFriendDataManager.CreateUserFromFriend(friend);
				GameObject row = Prefabber.Build(m_FriendRowPrefab, tParent, true, false);
				UIFacebookFriend rowFriend = row.GetComponent<UIFacebookFriend>();
				if (rowFriend != null)
					rowFriend.Setup(user);
				foreach (UIButtonZ button in row.GetComponentsInChildren<UIButtonZ>(true))
				{
					button.m_Owner = row;
					button.m_ClickCommand = "choosefriend";
				}
				m_Rows[row] = user;
			}
		}
		UIGlobal.setActiveSafe(m_NoFriendsGroup, m_Rows.Count == 0);
		UIGrid grid = tParent.GetComponent<UIGrid>();
		if (grid != null)
			grid.repositionNow = true;
	}

	void OnEnable()
	{
		m_EventBank = new ZEventBank(ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent));
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	void OnUIMessageEvent(UIMessageEvent e)
	{
		switch (e.buttonZ.m_ClickCommand)
		{
		case "choosefriend":
			zUser user;
			if (e.buttonZ.m_Owner != null && m_Rows.TryGetValue(e.buttonZ.m_Owner, out user))
				ZEventSystem.Raise(new UIFriendChooseEvent(user));
			break;
		case "cancel":
		case "backbutton":
			if (ExitCallback != null)
				ExitCallback();
			break;
		}
	}
}
