using UnityEngine;

/// <summary>
/// A row of the invite list: the friend's picture and name, and a toggle that selects them.
/// ToggleChangedEvent tells the list when the toggle changes.
/// </summary>
public class UIInviteFriendItem : UIFacebookFriend
{
	public UIToggle m_Toggle;

	public event System.Action<UIInviteFriendItem> ToggleChangedEvent;

	public UIInviteFriends.MessageType messageType { get; private set; }

	public bool IsSelected
	{
		get { return m_Toggle != null && m_Toggle.value; }
	}

	public void SetupInviteItem(zUser user, UIInviteFriends.MessageType eMessageType)
	{
		messageType = eMessageType;
		Setup(user);
	}

	void OnEnable()
	{
		if (m_Toggle != null)
			EventDelegate.Add(m_Toggle.onChange, OnToggleChanged);
	}

	void OnDisable()
	{
		if (m_Toggle != null)
			EventDelegate.Remove(m_Toggle.onChange, OnToggleChanged);
	}

	void OnToggleChanged()
	{
		if (ToggleChangedEvent != null)
			ToggleChangedEvent(this);
	}
}
