/*
 * Shows an unread-request badge to a logged-in user and a login reminder to a logged-out one. When
 * logged in, a coroutine polls the unread count every ten seconds while the user stays logged in,
 * and it touches the badge only when the count changes. When logged out, the reminder shows once
 * its last dismissal is older than a configured number of hours. Clicking the requests button
 * hides the reminder and saves the time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using zFriendFlix.Data;

public class UIAppRequestsButton : MonoBehaviour {

	public GameObject m_NotificationGroup;
	public UILabel notificationCount;

	public GameObject m_LoginReminderGroup;

	public bool m_puzzleSharing;

	private bool m_ShowingReminder = false;

	protected void OnEnable() {
		ZEventSystem.AddListener<UIMessageEvent>(OnUIMessageEvent);

		m_LoginReminderGroup.SetActive(false);

		if(zCurrentUser.instance.isLoggedIn()) {
			StartCoroutine(crCheckRequests());
		}else {
			// With no saved date the minimum date is used, so the reminder shows the first time.
			DateTime dateLastReceived = LocalSaveData.getDate("LastDismissedMessagesLoginReminderDate", DateTime.MinValue);
			DateTime dateCanReceive = dateLastReceived.AddHours(GameConfig.getValue<int>("MessagesLoginReminderFrequencyHours",48));
			if(DateTime.Now > dateCanReceive) {
				m_LoginReminderGroup.SetActive(true);
				m_ShowingReminder = true;
			}
		}
	}

	protected void OnDisable() {
		ZEventSystem.RemoveListener<UIMessageEvent>(OnUIMessageEvent);
	}

	void OnUIMessageEvent(UIMessageEvent e) {
		switch(e.buttonZ.m_ClickCommand) {
		case "showapprequests":
			if(m_ShowingReminder) {
				m_LoginReminderGroup.SetActive(false);
				m_ShowingReminder = false;
				LocalSaveData.setDate("LastDismissedMessagesLoginReminderDate", DateTime.Now, FBUtil.GetDateFormat());
			}
			break;
		}
	}

	IEnumerator crCheckRequests() {
		// Starting at -1 makes the first poll count as a change, so the badge is set and
		// InboxNotificationEvent is raised at once.
		int prevAppRequests = -1;
		while(zCurrentUser.instance.isLoggedIn()) {
			int nCount = UIReceiveAppRequests.GetNumUnreadAppRequests(m_puzzleSharing);

			if(nCount != prevAppRequests) {
				if(nCount > 0) {
					UIGlobal.setActiveSafe(m_NotificationGroup,true);
					UIGlobal.setLabelTextSafe(notificationCount, nCount.ToString());
				}else {
					UIGlobal.setActiveSafe(m_NotificationGroup,false);
				}
				ZEventSystem.Raise(new InboxNotificationEvent());
				prevAppRequests = nCount;
			}

			yield return new WaitForSeconds(10.0f);
		}
		// After logout the loop ends and the badge is hidden.
		UIGlobal.setActiveSafe(m_NotificationGroup,false);
	}
}
