/*
 * Shows one received help-gift row. Setup stores the request, and Start fills the message with the
 * quantity and the sender's first name and then builds the sender's head. The row's accept button
 * takes the gift and removes the request. Setup has to run before Start, because Start reads the
 * stored request.
 */
using System.Collections.Generic;
using UnityEngine;
using zFriendFlix.Data;
using zFriendFlix.Data.Models;

public class UIPuzzleSharingHelpReceived : MonoBehaviour
{
	public UIButtonZ m_cancelButton;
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
			// The label's authored text is saved once as the localization key, so formatted text
			// is never used as a key.
			if(m_message != null && m_messageText == null) {
				m_messageText = m_message.text;
			}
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
		// Every row hears every UIMessageEvent, so clicks from buttons outside this row are
		// dropped here.
		if (!e.buttonZ.transform.IsChildOf(transform)) {
			return;
		}
		ProcessMessage(e.buttonZ.m_ClickCommand, e);
	}

	/// <summary>
	/// This receives only UIMessageEvents from buttons under this row, so only this row's own
	/// button with this command accepts this row's request.
	/// </summary>
	void ProcessMessage(string sMsg,  UIMessageEvent e) {
		switch(sMsg) {
		case "accept_shared_puzzle_help":
			m_appRequest.acceptGift();
			// Raises a message as if the cancel button had been clicked.
			ZEventSystem.Raise(new UIMessageEvent(m_cancelButton));
			List<AppRequest> requests = new List<AppRequest>(1);
			requests.Add(m_appRequest);
			// The accepted request is passed as a one-item list to remove it from the user's
			// requests.
			zFriendFlixUser.removeAppRequests(requests);
			break;
		}
	}
}
