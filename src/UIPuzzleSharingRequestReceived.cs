/*
 * Shows one received play-request row. Setup stores the request, and Start fills the message and
 * the sender's head. The row's play button raises an event that launches the shared puzzle for
 * this request. Setup has to run before Start.
 */
using UnityEngine;
using zFriendFlix.Data;
using zFriendFlix.Data.Models;

public class UIPuzzleSharingRequestReceived : MonoBehaviour
{
	public FriendBuilder m_friend;
	public UILabel m_message;

    private string m_messageText;

	private AppRequest m_appRequest;

	private ZEventBank m_EventBank;

	public void Setup(AppRequest appRequest)
	{
		m_appRequest = appRequest;
	}

	void Start()
	{
		zFriendFlix.Data.Models.zUser sender = m_appRequest.m_From;
		int quantity = m_appRequest.m_Quantity;

		if (m_message != null)
		{
			if(m_message != null && m_messageText == null) {
				m_messageText = m_message.text;
			}
			// The first format slot takes the request quantity and the second takes the sender's
			// first name.
			m_message.text = string.Format(Localization.Get(m_messageText), quantity, sender.getString(zUser.data.FirstName));
		}

		if (m_friend != null)
		{
			zFriendFlixFriendDataManager.instance.SetupHeadData(sender);
			m_friend.BuildFriend(null);
			m_friend.RebuildHead(sender);
		}
	}

	void OnEnable() {
		m_EventBank = new ZEventBank
		(
			new ZEventBank.ListenerSet[]
			{
				ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent)
			}
		);
	}

	void OnDisable() {
		m_EventBank.RemoveAll();
	}

	private void OnUIMessageEvent(UIMessageEvent e) {
		// Every event is passed on because ProcessMessage does the row check, unlike the help row,
		// which filters first.
		ProcessMessage(e.buttonZ.m_ClickCommand, e);
	}

	/// <summary>
	/// Only a button inside this row with this command launches this row's request, since every
	/// UIMessageEvent reaches this handler.
	/// </summary>
	void ProcessMessage(string sMsg,  UIMessageEvent e) {
		switch(sMsg) {
		case "play_shared_puzzle":
			// A click from a null button or from one outside this row launches nothing.
			if (e.buttonZ != null && e.buttonZ.transform.IsChildOf(transform))
				ZEventSystem.Raise(new PuzzleSharingLaunchPuzzleEvent(m_appRequest));
			break;
		}
	}
}
