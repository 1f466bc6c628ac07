using UnityEngine;
using System;

public class UINotificationSetting : MonoBehaviour
{
	public enum NotificationType
	{
		LivesRefilled,
		NextQuest,
		NextDailyReward
	}

	public NotificationType m_NotificationType;
	
	public UIToggle m_CheckBox;

	// Update state that might have changed while this was off-screen (such as quest completion, forcing the time to reset on next quest toggle).
	void OnEnable()
	{
		if (m_CheckBox != null)
		{
			string sKey = GetNotificationString();
			if (!string.IsNullOrEmpty(sKey))
			{
				m_CheckBox.value = LocalSaveData.getBool(sKey, true);
			}
			
			EventDelegate.Add(m_CheckBox.onChange, OnCheckBoxToggled);
		}
	}

	void OnDisable()
	{
		if (m_CheckBox != null)
		{
			EventDelegate.Remove(m_CheckBox.onChange, OnCheckBoxToggled);
		}
	}

	public void OnCheckBoxToggled()
	{
		string sKey = GetNotificationString();
		if (!string.IsNullOrEmpty(sKey))
		{
			if (!m_CheckBox.value)
			{
				// The user has now disabled a setting, so don't show the notification prompt again before this date + 1 month
				LocalSaveData.setDate("LastSeenMainLocalNotificationPromptDate", DateTime.Now, FBUtil.GetDateFormat());
			}

			LocalSaveData.setBool(sKey, m_CheckBox.value);
			LocalSaveData.save();

			zCurrentUser.instance.resetNotificationsEnabled();
		}
	}

	private string GetNotificationString()
	{
		switch (m_NotificationType)
		{
			case NotificationType.LivesRefilled:
				return "EnableLocalNotifications_LivesRefilled";
			case NotificationType.NextDailyReward:
				return "EnableLocalNotifications_NextDailyReward";
			case NotificationType.NextQuest:
				return "EnableLocalNotifications_NextQuest";
		}

		// Unmapped types return null, which makes both the load and the toggle skip saving.
		return null;
	}
}
