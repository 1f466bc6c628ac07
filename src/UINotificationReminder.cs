/*
 * Reports a reminder offer to analytics when it starts and again when it closes, named "Reminder_"
 * plus the enum value. Accepting the offer turns on all three stored notification flags and saves
 * them. Only the Main type also records that the main prompt was accepted and adds a coin credit.
 */
using UnityEngine;

public class UINotificationReminder : MonoBehaviour
{
	public enum ReminderType
	{
		LivesRefilled,
		NextDailyReward,
		NextQuest,
		Main,
	}

	public ReminderType m_ReminderType;

	/// <summary>
	/// Each key is read with a default of true, so a key that was never written counts as enabled;
	/// Main has no key of its own.
	/// </summary>
	private static string[] ms_pEnableNotificationKeys = new string[] { "EnableLocalNotifications_LivesRefilled", "EnableLocalNotifications_NextDailyReward", "EnableLocalNotifications_NextQuest"};

	public static bool HasEnabledAllLocalNotifications()
	{
		foreach (string sKey in ms_pEnableNotificationKeys)
		{
			if (LocalSaveData.getBool(sKey, true) == false)
				return false;
		}

		return true;
	}

	void Start()
	{
		PostAnalytics(Analytics.eAMOfferAction.presented);
	}

	void PostAnalytics(Analytics.eAMOfferAction eAction)
	{
		Analytics.Offer("Reminder_" + m_ReminderType, eAction);
	}
	
	public void OnClose(bool bAccepted)
	{
		PostAnalytics(bAccepted ? Analytics.eAMOfferAction.accepted : Analytics.eAMOfferAction.declined);

		if (bAccepted)
		{
			foreach (string sKey in ms_pEnableNotificationKeys)
			{
				LocalSaveData.setBool(sKey, true);
			}

			// Only grant a reward for getting them all.
			if (m_ReminderType == ReminderType.Main)
			{
				LocalSaveData.setBool("HasAcceptedMainLocalNotificationPrompt", true);

				// The last argument reuses the analytics offer name, for example "Reminder_Main".
				zCrazyKitchenCredits.Credit oCredit = new zCrazyKitchenCredits.Credit(zFriendFlixUser.GiftTypes.Coins.ToString(), zFriendFlixUser.GetNumCoinsForEnablingLocalNotifications(), Localization.Get("#Notifications_On_Credit_Desc"), "Reminder_" + m_ReminderType);
				zCrazyKitchenCredits.instance.AddCredit(oCredit);
			}

			LocalSaveData.save();
		}
	}
}
