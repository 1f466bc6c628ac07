/*
 * Schedules device local notifications from config-defined groups when the app pauses or quits. On
 * the next load or resume it credits rewards for notifications whose time has passed and cancels
 * the rest. Post gathers candidates from the active group, the current puzzle level and the latest
 * map reward. Notification.ShouldPost gives each candidate a fire date, two prune passes drop
 * colliding and excluded entries, and the native plugin schedules what remains while a record list
 * is saved. CreditAndClearAll reads that list back, grants rewards, remembers one-time IDs and
 * cancels everything. Neither runs until LocalLoad has set bLocalLoaded and the game config is
 * loaded.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Prime31;

/// <summary>
/// Expects one active component: OnEnable stores it in instance, which ShouldPost and
/// PostPotentialList read for sessionStart and the icon names.
/// </summary>
public class zLocalNotification : MonoBehaviour 
{
	/// <summary>
	/// One config-defined notification: ShouldPost decides whether and when it fires,
	/// FormatDisplayData builds its text, and CreditAndClearAll later grants its rewards once its
	/// fire time has passed.
	/// </summary>
	[System.Serializable]
	public class Notification
	{
		/// <summary>
		/// Picks the base time ShouldPost starts from before AddDays and MinHoursLater are applied.
		/// </summary>
		public enum eEvent
		{
			LapsedOnSessionStart,
			LapsedOnSessionEnd,
			NextQuest,
			NextDailyReward,
			LivesRefilled,
			LastIAP
		};

		public Notification()
		{
		}

		/// <summary>
		/// Deep copy used for per-level notifications: lists, display data and reward sets are
		/// rebuilt, so the copy shares no list with pOther. Every list field of pOther must be
		/// non-null, since each is read through Count or a list constructor.
		/// </summary>
		public Notification( Notification pOther)
		{
			m_ID = pOther.m_ID;

			m_DisplayDataList = new List<DisplayData>(pOther.m_DisplayDataList.Count);
			for (int i = 0; i < pOther.m_DisplayDataList.Count; ++i)
			{
				m_DisplayDataList.Add(new DisplayData( pOther.m_DisplayDataList[i]));
			}

			m_Event = pOther.m_Event;
			m_EventMatchPriority = pOther.m_EventMatchPriority;
			m_AddDays = pOther.m_AddDays;
			m_MinHoursLater = pOther.m_MinHoursLater;
			m_OneTimeOnly = pOther.m_OneTimeOnly;
			m_ExclusiveHours = pOther.m_ExclusiveHours;
			m_CurrentLevelFailCount = pOther.m_CurrentLevelFailCount;
			m_DayWinCount = pOther.m_DayWinCount;
			m_ExcludedIDs = new List<string>( pOther.m_ExcludedIDs );
			m_Qualifications = new List<string>( pOther.m_Qualifications );
			m_Rewards = new RewardSet( pOther.m_Rewards );
			m_OverrideRewards = new List<QualifiedRewardSet>( pOther.m_OverrideRewards.Count );
			for (int i = 0; i < pOther.m_OverrideRewards.Count; ++i)
			{
				m_OverrideRewards.Add(new QualifiedRewardSet( pOther.m_OverrideRewards[i] ));
			}
			m_BadgeIcon = pOther.m_BadgeIcon;
		}

		/// <summary>
		/// Returns false to drop the notification; otherwise it sets fireDate from the event's base
		/// time, adds AddDays, and pushes the result to no earlier than MinHoursLater from now. The
		/// checks run in order: display data, qualifications, unusable rewards, then the fail and
		/// win thresholds, where a threshold of zero or less disables its check. Example:
		/// LapsedOnSessionEnd with AddDays 2 fires two days from now.
		/// </summary>
		public bool ShouldPost( ref DateTime fireDate, ProgressTracking.Level pMaxLevel, int nCurrentLevelFail, int nDayWinCount)
		{
			if (m_DisplayDataList.Count <= 0)
			{
				zLocalNotification.DebugLog( string.Format( "Notification '{0}' not posted.  Reason: no display data specified", m_ID ) );
				return false;
			}

			if (!GameConfig.Get.qualifies( m_Qualifications ))
			{
				zLocalNotification.DebugLog( string.Format( "Notification '{0}' not posted.  Reason: Does not qualify", m_ID ) );
				return false;
			}

			if (m_Rewards.unusable)
			{
				zLocalNotification.DebugLog( string.Format( "Notification '{0}' not posted.  Reason: Rewards unusable", m_ID ) );
				return false;
			}

			// Posts only once the player has failed the current level at least this many times;
			// threshold 3 with 2 fails drops it.
			if (m_CurrentLevelFailCount > 0 && nCurrentLevelFail < m_CurrentLevelFailCount)
			{
				return false;
			}

			if (m_DayWinCount > 0 && nDayWinCount < m_DayWinCount)
			{
				return false;
			}

			switch (m_Event)
			{
				case eEvent.LapsedOnSessionStart:
				{
					// Session start is in the past, so without AddDays the clamp below moves it to
					// MinHoursLater from now.
					fireDate = zLocalNotification.instance.sessionStart;
				}
				break;

				case eEvent.LapsedOnSessionEnd:
				{
					fireDate = DateTime.Now;
				}
				break;

				case eEvent.NextQuest:
				{
					// Player setting, treated as enabled when it was never saved.
					if (!LocalSaveData.getBool("EnableLocalNotifications_NextQuest", true))
					{
						return false;
					}

					bool bUserQualifies = false;
					// Quest notifications need a max level that has quests and whose main goal is
					// passed.
					if (pMaxLevel != null && pMaxLevel.levelInfo.hasQuests && pMaxLevel.mainPassed)
					{
						bUserQualifies = true;
					}

					if (!bUserQualifies)
					{
						return false;
					}

					fireDate = zFriendFlixUser.getQuestNextTime(zCurrentUser.instance);
					// MinValue means no next quest time is known; a time already past is also
					// dropped rather than clamped.
					if (fireDate == DateTime.MinValue)
					{
						return false;
					}

					if (fireDate < DateTime.Now)
					{
						return false;
					}
				}
				break;

				case eEvent.NextDailyReward:
				{
					// This event drops the notification before any date is set.
					return false;
				}

				case eEvent.LivesRefilled:
				{
					if (!LocalSaveData.getBool("EnableLocalNotifications_LivesRefilled", true))
					{
						return false;
					}

					Game pGame = Game.Get;
					if (pGame == null)
					{
						return false;
					}
					
					ProgressTracking pProgressTracking = pGame.progressTracking;
					if (pProgressTracking == null)
					{
						return false;
					}
					
					ProgressTracking.Life pLife = pProgressTracking.life;
					// Posts only when lives are at zero.
					if (pLife == null  || pLife.lives > 0)
					{
						return false;
					}

					// Converts the UTC full-lives time to local time by adding the remaining span
					// to local now: full at 12:30 UTC when it is 12:00 UTC gives local now plus 30
					// minutes.
					fireDate = DateTime.Now + (pLife.DateTimeFullUTC - DateTime.UtcNow);
				}
				break;
				
				case eEvent.LastIAP:
				{
					// Fires relative to the saved last purchase date; with AddDays 3 and a
					// purchase five days ago, the result is two days ago and gets clamped to the
					// minimum below.
					fireDate = LocalSaveData.getDate("IAPLastDate", DateTime.MinValue);
					if (fireDate == DateTime.MinValue)
					{
						return false;
					}
				}
				break;
			}

			// Negative AddDays counts as zero, so this step never moves a date earlier.
			fireDate = fireDate.AddDays( Mathf.Max(0, m_AddDays) );

			DateTime minDate = DateTime.Now.AddHours( Mathf.Max( 0.01f, m_MinHoursLater) ); // 36 seconds.  Don't post something that will be immediately be delivered.
			// Clamping instead of rejecting keeps past base times, such as session start,
			// postable.
			if (fireDate < minDate)
			{
				fireDate = minDate;
			}

			return true;
		}

		/// <summary>
		/// Picks one display entry at random and localizes each field through Localize, so text
		/// overrides win over the localization table. Range's upper bound is exclusive, so the
		/// index runs from 0 to Count-1. Callers reach this only after ShouldPost has confirmed the
		/// list is non-empty.
		/// </summary>
		public virtual DisplayData FormatDisplayData()
		{
			int nIndex = UnityEngine.Random.Range( 0, m_DisplayDataList.Count );
			DisplayData pChosen = m_DisplayDataList[nIndex];

			DisplayData pFormatted = new DisplayData();
			pFormatted.m_Msg = Localize( pChosen.m_Msg );
			pFormatted.m_TitleAndroid = Localize( pChosen.m_TitleAndroid );
			pFormatted.m_TickerAndroid = Localize( pChosen.m_TickerAndroid );
			pFormatted.m_ActionIOS = Localize( pChosen.m_ActionIOS );

			return pFormatted;
		}

		/// <summary>
		/// Key used for blocking, exclusion, one-time tracking and the saved record; an empty ID
		/// makes TryAdd skip the notification.
		/// </summary>
		public string m_ID;

		public List<DisplayData> m_DisplayDataList;

		public eEvent m_Event;
		/// <summary>
		/// Higher value wins when two notifications of the same event fall within the same minute.
		/// </summary>
		public int m_EventMatchPriority;
		public float m_AddDays;
		/// <summary>
		/// Minimum hours from now; values under 0.01 are raised to 0.01 in ShouldPost.
		/// </summary>
		public float m_MinHoursLater;
		/// <summary>
		/// When credited, the ID is added to LocalNotificationsUsed, which puts it in the blocked
		/// set of every later Post.
		/// </summary>
		public bool m_OneTimeOnly;
		/// <summary>
		/// Width in hours of a window centred on this fire time in which other notifications are
		/// dropped; zero or less disables it.
		/// </summary>
		public float m_ExclusiveHours;
		public int m_CurrentLevelFailCount;
		public int m_DayWinCount;
		/// <summary>
		/// IDs removed from the posting list whenever this notification survives priority pruning.
		/// </summary>
		public List<string> m_ExcludedIDs;
		public List<string> m_Qualifications;
		
		public RewardSet m_Rewards;
		/// <summary>
		/// Checked in order at credit time; the first set whose qualifications pass replaces
		/// m_Rewards.
		/// </summary>
		public List<QualifiedRewardSet> m_OverrideRewards;

		public bool m_BadgeIcon;
	}

	/// <summary>
	/// Display strings are format strings whose argument 0 is the chapter number, which Post sets
	/// just before TryAdd.
	/// </summary>
	[System.Serializable]
	public class MapRewardNotification : Notification
	{
		public MapRewardNotification() {}

		public void SetChapterNumber( int nChapterNumber) { m_nChapterNumber = nChapterNumber; }

		public override DisplayData FormatDisplayData()
		{
			DisplayData pFormatted = base.FormatDisplayData();

			// Localized text is used as a format string, so any literal brace in it must be
			// doubled.
			pFormatted.m_Msg = string.Format( pFormatted.m_Msg, m_nChapterNumber );
			pFormatted.m_TitleAndroid = string.Format( pFormatted.m_TitleAndroid, m_nChapterNumber );
			pFormatted.m_TickerAndroid = string.Format( pFormatted.m_TickerAndroid, m_nChapterNumber );
			pFormatted.m_ActionIOS = string.Format( pFormatted.m_ActionIOS, m_nChapterNumber );

			return pFormatted;
		}

		/// <summary>
		/// Stays zero until SetChapterNumber runs.
		/// </summary>
		private int m_nChapterNumber;
	}

	[System.Serializable]
	public class MapRewardNotificationData
	{
		/// <summary>
		/// Passed to MapRewards to find the latest uncompleted end-of-chapter reward.
		/// </summary>
		public int m_StarsRemainingThreshold;
		public MapRewardNotification m_Notification;
	}

	/// <summary>
	/// Reward alternative granted instead of the base rewards when its qualifications pass at
	/// credit time.
	/// </summary>
	[System.Serializable]
	public class QualifiedRewardSet
	{
		public QualifiedRewardSet() {}
		public QualifiedRewardSet( QualifiedRewardSet pOther)
		{
			m_Qualifications = new List<string>( pOther.m_Qualifications );
			m_Rewards = new RewardSet( pOther.m_Rewards );
		}

		public List<string> m_Qualifications;
		public RewardSet m_Rewards;
	}
	
	/// <summary>
	/// Holds localization tags in config and resolved text after FormatDisplayData.
	/// </summary>
	[System.Serializable]
	public class DisplayData
	{
		public DisplayData() {}
		
		public DisplayData( DisplayData pOther)
		{
			m_Msg = pOther.m_Msg;
			m_TitleAndroid = pOther.m_TitleAndroid;
			m_TickerAndroid = pOther.m_TickerAndroid;
			m_ActionIOS = pOther.m_ActionIOS;
		}
		
		public string m_Msg;
		public string m_TitleAndroid;
		public string m_TickerAndroid;
		public string m_ActionIOS;
	}

	/// <summary>
	/// Notifications selected by matching m_GroupType against the LocalNotificationGroupType config
	/// value; only one group is used per Post.
	/// </summary>
	[System.Serializable]
	public class NotificationGroup
	{
		public string m_GroupType;
		public List<Notification> m_Notifications;
		public MapRewardNotificationData m_LatestMapRewardNotificationData;
	}
	
	public string m_SmallIcon;
	public string m_LargeIcon;
	public List<NotificationGroup> m_NotificationGroupList;
	/// <summary>
	/// Reset on enable and on resume; LapsedOnSessionStart bases its fire date on it.
	/// </summary>
	public DateTime sessionStart
	{
		get;
		private set;
	}

	public static zLocalNotification instance
	{
		get;
		private set;
	}
	
	// Use this for initialization
	void Start() 
	{
		// Gives the native plugin the game title and icons before anything is scheduled.
		RenrobexPlugin.SetKeepAliveNotificationData( Localization.Get("#UI_GameTitle"), Localization.Get("#UI_GameTitlePlay"), m_SmallIcon, m_LargeIcon );
		
		// Defers LocalLoad until config is ready, since crediting needs the notification groups
		// and qualifications.
		GameConfig.ExecuteAfterLoad( LocalLoad );

		EtceteraAndroidManager.notificationReceivedEvent += OnAndroidNotificationReceievedEvent;
		EtceteraAndroid.checkForNotifications();

		// Covers cold starts; OnApplicationPauseEvent does the same on resume.
		CheckLaunchedFromLocalNotification();
	}

	void OnEnable()
	{
		sessionStart = DateTime.Now;
		// ShouldPost and PostPotentialList read instance, so it must be set before any Post.
		instance = this;
		
		m_EventBank = new ZEventBank( new ZEventBank.ListenerSet[] {
		    ZEventBank.Listener<ApplicationPauseEvent>( OnApplicationPauseEvent ),
		    ZEventBank.Listener<ApplicationQuitEvent>( OnApplicationQuitEvent ) } );
	}
	
	void OnDisable()
	{
		if (m_EventBank != null)
		{
			// Unhooks the pause and quit listeners so a disabled component stops posting.
			m_EventBank.RemoveAll();
		}
	}

	void OnApplicationQuitEvent( ApplicationQuitEvent e)
	{
		// A pause normally posts first, so quit posts only when nothing is pending; text overrides
		// are rebuilt only on this path.
		if (!m_bPosted)
		{
			HackBuildLocalizationOverrides();
			Post();
		}
	}

	void OnApplicationPauseEvent( ApplicationPauseEvent e)
	{
		// Post when going to the background; on resume, restart the session clock, credit fired
		// notifications, cancel the rest and report a launch from a notification.
		if (e.pause)
		{
			Post();
		}
		else
		{
			sessionStart = DateTime.Now;
			CreditAndClearAll();
			CheckLaunchedFromLocalNotification();
		}
	}
	
	void CheckLaunchedFromLocalNotification()
	{
		// Reading clears the data, so each launch is reported to analytics once.
		string sData = RenrobexPlugin.getAndClearNotificationData();
		if (!string.IsNullOrEmpty( sData ))
		{
			SendLaunchedFromAnalytics( sData );
		}
	}
	
	void SendLaunchedFromAnalytics( string sData)
	{
		Analytics.LogEventUP( "Engagement", "LocalNotifications", null, "LaunchedFrom", null );
		Analytics.TrackLocalNotifClick( sData );
	}

	void OnAndroidNotificationReceievedEvent( string sData )
	{
		DebugLog( "Android Notification Received: " + sData );
	}

	static void HackBuildLocalizationOverrides()
	{
		// Cleared first so a language change or removed config leaves no stale overrides; only
		// English uses them.
		m_HackNotificationTextOverrides.Clear();
		if (zApplication.instance.languageCode != "en")
		{
			return;
		}

		string sTestString;
		if (GameConfig.TryGetValue( "LocalNotificationTextOverridesABTest", out sTestString ))
		{
			// Config format is 'tag:text' pairs separated by commas. A pair that doesn't split
			// into exactly two parts, such as text containing a colon, is skipped. Tags must be
			// unique, since Add throws on a repeated key.
			string[] sOverrides = sTestString.Split( new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
			if (sOverrides != null)
			{
				foreach (string sOverride in sOverrides)
				{
					string[] sOverrideValue = sOverride.Split( new char[] {':'}, StringSplitOptions.RemoveEmptyEntries);
					if (sOverrideValue != null && sOverrideValue.Length == 2)
					{
						m_HackNotificationTextOverrides.Add( sOverrideValue[ 0 ], sOverrideValue[ 1 ] );
					}
				}
			}
		}
	}

	public static string Localize(string sTag)
	{
		// A tag with no override leaves sResult null, so the localization table is the fallback.
		string sResult = null;
		m_HackNotificationTextOverrides.TryGetValue( sTag, out sResult );
		if (sResult == null)
		{
			sResult = Localization.Get( sTag ); 
		}
		return sResult;
	}

	const string OLD_GROUP_TYPE = "Old";
	/// <summary>
	/// Group name shared by Post and UpdateForCurrentPuzzleLevel; 'Old' is also the fallback when
	/// saved records are read back.
	/// </summary>
	static string GetGroupType()
	{
		return GameConfig.GetString( "LocalNotificationGroupType", OLD_GROUP_TYPE );
	}

	/// <summary>
	/// Requires the local load and a valid config. Notifications still scheduled by an earlier Post
	/// are credited and cancelled first, so scheduling never doubles up. Candidates are pruned by
	/// priority before denials, so the loser of a same-minute collision contributes no exclusions.
	/// m_bPosted is set only when the active group exists.
	/// </summary>
	void Post()
	{			
		if (!bLocalLoaded || !GameConfig.isLoaded || !GameConfig.isValid)
		{
			return;
		}

		if (m_bPosted)
		{
			CreditAndClearAll();
		}

		GameConfig.Get.BuildAll();

		char[] comma = new char[] {','};

		// IDs blocked by config plus one-time IDs already credited; TryAdd checks this set before
		// computing a fire date.
		HashSet<string> pInitialBlockedSet = new HashSet<string>( GameConfig.getValue<string>( "NotificationsBlocked", string.Empty ).Split( comma, System.StringSplitOptions.RemoveEmptyEntries ) );
		pInitialBlockedSet.UnionWith( LocalSaveData.getString( "LocalNotificationsUsed", string.Empty ).Split( comma, System.StringSplitOptions.RemoveEmptyEntries ) );

		ProgressTracking.Level pMaxLevel = null;
		if (Game.Get != null && Game.Get.progressTracking != null)
		{
			pMaxLevel = Game.Get.progressTracking.maxLevel;
		}

		int nCurrentLevelFail = LocalSaveData.getInt( "FailedCurrentLevelCount" );
		int nDayWinCount = LocalSaveData.getInt( "DayWinCount" );

		m_pPotentialNotificationList.Clear();
		string sGroup = GetGroupType();
		NotificationGroup pGroup = m_NotificationGroupList.Find( (NotificationGroup g) => { return g.m_GroupType == sGroup; } );
		if (pGroup != null)
		{
			pGroup.m_Notifications.ForEach( (Notification n) => { TryAdd(n, pInitialBlockedSet, pMaxLevel, nCurrentLevelFail, nDayWinCount); } );
		
			// Per-level notifications apply only while the stored level is still the max level and
			// its main goal isn't passed.
			if (pMaxLevel != null && !pMaxLevel.mainPassed && m_nCurrentPuzzleLevelIndex == pMaxLevel.levelInfo.levelIndex)
			{
				m_pCurrentPuzzleLevelNotifications.ForEach( (Notification n) => { TryAdd(n, pInitialBlockedSet, pMaxLevel, nCurrentLevelFail, nDayWinCount); } );
			}

			int nRewardsRemaining;
			int nBuildingIndex;
			int nProgressIndex;
			if (MapRewards.instance.FindLatestUncompletedEndChapterReward( pGroup.m_LatestMapRewardNotificationData.m_StarsRemainingThreshold, out nRewardsRemaining, out nBuildingIndex, out nProgressIndex ))
			{
				// The chapter number, nRewardsRemaining plus one (2 remaining shows 3), is written
				// into the group's shared instance, which FormatDisplayData reads later in this
				// Post.
				pGroup.m_LatestMapRewardNotificationData.m_Notification.SetChapterNumber( nRewardsRemaining + 1 );
				TryAdd( pGroup.m_LatestMapRewardNotificationData.m_Notification, pInitialBlockedSet, pMaxLevel, nCurrentLevelFail, nDayWinCount );
			}

			PrunePotentialListForPriority();
			PrunePotentialListForDenials();
			
			bool bBadgingEnabled = GameConfig.getValue<bool>( "EnableAppBadgeIcons", true );
			PostPotentialList( sGroup, bBadgingEnabled );

			m_bPosted = true;
		}
	}
	
	/// <summary>
	/// Appends a candidate with its computed fire date; an empty ID or one in the blocked set is
	/// skipped before ShouldPost runs. fireDate starts at MinValue and is kept only if ShouldPost
	/// returns true.
	/// </summary>
	void TryAdd( Notification pNotification, HashSet<string> pInitialBlockedSet, ProgressTracking.Level pMaxLevel, int nCurrentLevelFail, int nDayWinCount )
	{
		if (string.IsNullOrEmpty( pNotification.m_ID ))
		{
			return;
		}
		
		if (pInitialBlockedSet.Contains( pNotification.m_ID ))
		{
			zLocalNotification.DebugLog( string.Format( "Notification '{0}' not posted.  Reason: Blocked", pNotification.m_ID ) );
			return;
		}
		
		DateTime fireDate = DateTime.MinValue;
		if (pNotification.ShouldPost( ref fireDate, pMaxLevel, nCurrentLevelFail, nDayWinCount ))
		{
			PotentialNotificationData pData = new PotentialNotificationData();
			pData.m_pNotification = pNotification;
			pData.m_oFireDate = fireDate;
			m_pPotentialNotificationList.Add( pData );
		}
	}

	/// <summary>
	/// A candidate notification paired with the fire date ShouldPost computed for it.
	/// </summary>
	private class PotentialNotificationData
	{
		public Notification m_pNotification;
		public DateTime m_oFireDate;
	}
	
	/// <summary>
	/// Among same-event candidates whose fire dates differ by under one minute, keeps only the one
	/// with the higher m_EventMatchPriority; equal priorities both stay. Example: two LivesRefilled
	/// entries ten seconds apart with priorities 1 and 3 sort as [1, 3]. The walk starts with 3 as
	/// prior, finds that 1 collides and is lower, and removes it.
	/// </summary>
	void PrunePotentialListForPriority()
	{
		if (m_pPotentialNotificationList.Count <= 1)
		{
			return;
		}
		
		m_pPotentialNotificationList.Sort( (PotentialNotificationData pData1, PotentialNotificationData pData2) => 
		                                  {
			int nCompare = pData1.m_pNotification.m_Event.CompareTo( pData2.m_pNotification.m_Event );
			if (nCompare == 0)
			{
				nCompare = pData1.m_oFireDate.CompareTo( pData2.m_oFireDate );
				if (nCompare == 0)
				{
					return pData1.m_pNotification.m_EventMatchPriority.CompareTo( pData2.m_pNotification.m_EventMatchPriority );
				}
				return nCompare;
			}
			return nCompare;
		} );
		
		// The list is sorted ascending by event, then fire date, then match priority, and the last
		// entry seeds the backward walk.
		PotentialNotificationData pPriorData = m_pPotentialNotificationList.Last(0);
		int nPriorIndex = m_pPotentialNotificationList.Count-1;
		Notification.eEvent nPriorEvent = pPriorData.m_pNotification.m_Event;
		DateTime oPriorFireDate = pPriorData.m_oFireDate;
		Notification pPriorNotification = pPriorData.m_pNotification;
		int nPriorEventMatchPriority = pPriorNotification.m_EventMatchPriority;
		for (int i = m_pPotentialNotificationList.Count-1; i >= 0; --i)
		{
			PotentialNotificationData pCurrentData = m_pPotentialNotificationList[i];
			bool bCollides = false;
			if( pCurrentData.m_pNotification.m_Event == nPriorEvent )
			{
				TimeSpan tsDiff = (pCurrentData.m_oFireDate - oPriorFireDate).Duration();
				// Duration makes the check symmetric; all three components zero means the dates
				// are under 60 seconds apart.
				if (tsDiff.Days == 0 && tsDiff.Hours == 0 && tsDiff.Minutes == 0 )
				{
					bCollides = true;
				}
			}

			if (bCollides)
			{
				if (pCurrentData.m_pNotification.m_EventMatchPriority < nPriorEventMatchPriority)
				{
					zLocalNotification.DebugLog( string.Format( "Excluded notification '{0}' due to lower event match priority. Overriden by notification '{1}'", pCurrentData.m_pNotification.m_ID, pPriorNotification.m_ID ) );
					m_pPotentialNotificationList.RemoveAt( i );
					// Removing an entry below the prior shifts the prior down one index.
					nPriorIndex--;
				}
				else if (pCurrentData.m_pNotification.m_EventMatchPriority > nPriorEventMatchPriority)
				{
					zLocalNotification.DebugLog( string.Format( "Excluded notification '{0}' due to lower event match priority. Overriden by notification '{1}'", pPriorNotification.m_ID, pCurrentData.m_pNotification.m_ID ) );
					// The prior sits above i, so removing it leaves i valid, and the current entry
					// becomes the prior.
					m_pPotentialNotificationList.RemoveAt( nPriorIndex );
					nPriorIndex = i;
					oPriorFireDate = pCurrentData.m_oFireDate;
					pPriorNotification = pCurrentData.m_pNotification;
					nPriorEventMatchPriority = pPriorNotification.m_EventMatchPriority;
				}
			}
			else
			{
				// A different event or a gap of a minute or more starts a new comparison anchor.
				nPriorIndex = i;
				nPriorEvent = pCurrentData.m_pNotification.m_Event;
				oPriorFireDate = pCurrentData.m_oFireDate;
				pPriorNotification = pCurrentData.m_pNotification;
				nPriorEventMatchPriority = pPriorNotification.m_EventMatchPriority;
			}
		}
	}
	
	/// <summary>
	/// One edge of an exclusion window, tagged with the owning notification's ID; windows are
	/// stored as consecutive lower and upper entries.
	/// </summary>
	public class ExclusionTime
	{
		public ExclusionTime( string id, DateTime time )
		{
			ID = id;
			Time = time;
		}
		public string ID
		{
			get;
			private set;
		}
		public DateTime Time
		{
			get;
			private set;
		}
	}
	
	/// <summary>
	/// Drops candidates whose ID any candidate lists in m_ExcludedIDs, and candidates whose fire
	/// date falls strictly inside another candidate's exclusive window. Windows and denied IDs are
	/// collected from the full list before any removal, so a candidate removed here still excludes
	/// others. Example: ExclusiveHours 4 at 20:00 spans 1.96 hours each side, about 18:02 to 21:58,
	/// so another notification at 21:00 is dropped.
	/// </summary>
	void PrunePotentialListForDenials()
	{
		HashSet<string> deniedIDs = new HashSet<string>();
		List<ExclusionTime> exclusionTimes = new List<ExclusionTime>();
		for( int i = 0; i < m_pPotentialNotificationList.Count; i++ )
		{
			Notification notification = m_pPotentialNotificationList[ i ].m_pNotification;
			deniedIDs.UnionWith( notification.m_ExcludedIDs );
			
			if( notification.m_ExclusiveHours > 0 )
			{
				// the .49 is to stay just within the exclusion time to get around simple
				// rounding errors with the doubles representing time.
				DateTime fireTime = m_pPotentialNotificationList[ i ].m_oFireDate;
				exclusionTimes.Add( new ExclusionTime( notification.m_ID, fireTime.AddHours( -0.49f * notification.m_ExclusiveHours ) ) );
				exclusionTimes.Add( new ExclusionTime( notification.m_ID, fireTime.AddHours( 0.49f * notification.m_ExclusiveHours ) ) );
			}
		}
		
		for (int i = m_pPotentialNotificationList.Count-1; i >= 0; --i )
		{
			PotentialNotificationData pData = m_pPotentialNotificationList[i];
			bool bRemove = false;
			
			if (deniedIDs.Contains(pData.m_pNotification.m_ID))
			{
				zLocalNotification.DebugLog( string.Format( "Notification '{0}' not posted.  Reason: Blocked", pData.m_pNotification.m_ID ) );
				bRemove = true;
			}
			else
			{
				// Steps over lower and upper pairs; a notification's own window is skipped by
				// comparing the lower entry's ID.
				for( int j = 0; j < exclusionTimes.Count - 1; j += 2 )
				{
					ExclusionTime lowerTime = exclusionTimes[ j ];
					if( lowerTime.ID == pData.m_pNotification.m_ID )
						continue;
					ExclusionTime upperTime = exclusionTimes[ j + 1 ];
					if( pData.m_oFireDate > lowerTime.Time && pData.m_oFireDate < upperTime.Time )
					{
						bRemove = true;
						zLocalNotification.DebugLog( string.Format( "Excluded notification '{0}' due to collision with '{1}'", pData.m_pNotification.m_ID, lowerTime.ID ) );
					}
				}
			}
			
			if (bRemove)
			{
				m_pPotentialNotificationList.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Android fields for one entry of the combined stacked notification.
	/// </summary>
	public class StackedNotificationItem
	{
		public StackedNotificationItem() {}
		public string Title{get;set;}
		public string Message{get;set;}
		public string Ticker{get;set;}
		public string NotificationData{ get; set; }
		public long SecondsFromNow{get;set;}
	}

	/// <summary>
	/// Fixed ID for the whole stack, so CreditAndClearAll can cancel it without a saved per-item
	/// ID.
	/// </summary>
	readonly static int ANDROID_STACKED_NOTIFICATION_ID = 1234;
	/// <summary>
	/// Schedules the surviving candidates and saves one record per candidate, joined with '|'. A
	/// record is 'id,utcDate' when stacked or 'id,utcDate,androidId' when scheduled singly.
	/// CreditAndClearAll parses this format, so both methods must change together.
	/// </summary>
	void PostPotentialList(string sGroup, bool bBadgingEnabled)
	{
		List<StackedNotificationItem> stacked = null;
		List<string> sPostData = new List<string>();
		int nPostCount = 0;

		if (GameConfig.getValue<bool>("StackAndroidLocalNotifications", true))
		{
			stacked = new List<StackedNotificationItem>();
		}

		for (int i = 0; i < m_pPotentialNotificationList.Count; ++i)
		{
			PotentialNotificationData pData = m_pPotentialNotificationList[i];
			
			// POST
			Notification pNotification = pData.m_pNotification;
			zLocalNotification.DebugLog( "Posted notification: " + pNotification.m_ID + " at: " + pData.m_oFireDate );
			// Stored as UTC in the universal sortable format, which DateTime.TryParse converts
			// back to local time when read.
			string sFireDate = pData.m_oFireDate.ToUniversalTime().ToString("u");

			DisplayData pDisplayData = pNotification.FormatDisplayData();

			if (bBadgingEnabled && pNotification.m_BadgeIcon)
			{
				++nPostCount;
			}

			string sMsg = pDisplayData.m_Msg;
			// Truncated to whole seconds.
			long lSecondsFromNow = (long)pData.m_oFireDate.Subtract( DateTime.Now ).TotalSeconds;

			if (stacked != null)
			{
				StackedNotificationItem item = new StackedNotificationItem();
				item.Title = pDisplayData.m_TitleAndroid;
				item.Message = sMsg;
				item.Ticker = pDisplayData.m_TickerAndroid;
				item.NotificationData = pNotification.m_ID;
				item.SecondsFromNow = lSecondsFromNow;
				stacked.Add(item);
				sPostData.Add(pNotification.m_ID + "," + sFireDate);
			}
			else
			{
				int nAndroidID = RenrobexPlugin.scheduleNotification(lSecondsFromNow, pDisplayData.m_TitleAndroid, sMsg, pDisplayData.m_TickerAndroid, string.Empty, instance.m_SmallIcon, instance.m_LargeIcon, -1);
				sPostData.Add(pNotification.m_ID + "," + sFireDate + "," + nAndroidID.ToString());
			}
		}

		if (stacked != null && stacked.Count > 0)
		{
			// Sorted soonest first so the first entry keeps its own title and later entries show a
			// running count.
			stacked.Sort( (StackedNotificationItem n1, StackedNotificationItem n2) => { return (int)(n1.SecondsFromNow - n2.SecondsFromNow); } );
			long[] secondsFromNow = new long[stacked.Count];
			string[] titles = new string[stacked.Count];
			string[] msgs = new string[stacked.Count];
			string[] tickers = new string[stacked.Count];
			string[] notificationData = new string[stacked.Count];
			for (int j = 0; j < stacked.Count; ++j)
			{
				secondsFromNow[j] = stacked[j].SecondsFromNow;
				if (j == 0)
				{
					titles[j] = stacked[j].Title;
				}
				else
				{
					string sNewMessageFormat =  Localization.Get("#New_Messages");
					// The third item, for example, uses '#New_Messages' formatted with 3.
					titles[j] = string.Format(sNewMessageFormat, (j + 1));
				}				
				msgs[j] = stacked[j].Message;
				tickers[j] = stacked[j].Ticker;
				notificationData[j] = stacked[j].NotificationData;
			}
			RenrobexPlugin.scheduleStackedNotifications(secondsFromNow, titles, msgs, tickers, notificationData, instance.m_SmallIcon, instance.m_LargeIcon, ANDROID_STACKED_NOTIFICATION_ID);
		}
		
		// The group is saved so crediting looks up IDs in the group that posted them, even if
		// config switches groups meanwhile.
		LocalSaveData.setString( "PostedLocalNotificationsGroup", sGroup );
		LocalSaveData.setString( "PostedLocalNotifications", string.Join( "|", sPostData.ToArray() ) );
		zLocalNotification.DebugLog("Local Notifications Save. Group = " + sGroup + ". Notifs = " + LocalSaveData.getString( "PostedLocalNotifications" ) );
	}
		
	/// <summary>
	/// Runs once config is loaded; opens the gate for Post and CreditAndClearAll and settles
	/// records left by the previous session.
	/// </summary>
	void LocalLoad()
	{
		bLocalLoaded = true;
		CreditAndClearAll();
	}
		
	/// <summary>
	/// Treats each saved record whose fire time has passed as delivered: it logs analytics, grants
	/// the first qualifying override reward set or else the base rewards, and collects one-time
	/// IDs. Every record is then cancelled, and future ones get no credit. Finally the saved keys
	/// are deleted and m_bPosted is cleared so the next Post starts fresh.
	/// </summary>
	void CreditAndClearAll()
	{
		if (!bLocalLoaded || !GameConfig.isLoaded)
		{
			return;
		}

		HashSet<string> pUsed = new HashSet<string>();
		
		string sGroup = LocalSaveData.getString( "PostedLocalNotificationsGroup", OLD_GROUP_TYPE );
		NotificationGroup pGroup = m_NotificationGroupList.Find( (NotificationGroup g) => { return g.m_GroupType == sGroup; } );

		char[] comma = new char[] { ',' };
		string sData = LocalSaveData.getString( "PostedLocalNotifications", string.Empty );
		// An empty saved string splits into one empty entry, which the field-count check skips.
		foreach( string sNotification in sData.Split( '|' ))
		{
			zLocalNotification.DebugLog( "Notification from prior session: " + sNotification );
			string[] sFields = sNotification.Split( comma );
			if (sFields.Length < 2)
			{
				continue;
			}
			
			// CREDIT
			if (pGroup != null)
			{
				DateTime postedDateTime;
				if (DateTime.TryParse( sFields[1], out postedDateTime) )
				{
					// Positive hours means the fire time has passed; a record for 09:00 read at
					// 12:30 gives 3.5 hours.
					float fHoursAgo = (float)(DateTime.Now - postedDateTime).TotalHours;
					if (fHoursAgo > 0)
					{
						// Only IDs in the saved group's m_Notifications are credited; records with
						// other IDs are still cancelled below.
						Notification pNotification = pGroup.m_Notifications.Find( (Notification n) => { return n.m_ID == sFields[0]; } );
						if (pNotification != null)
						{
							zLocalNotification.DebugLog( "Notification Fired: " + pNotification.m_ID + ", hours ago: " + fHoursAgo );
							SOList pParams = new SOList();
							pParams.Add( "hours_ago", fHoursAgo );
							Analytics.LogEventUP( "Engagement", "LocalNotifications", pNotification.m_ID, "Fired", pParams );
							Analytics.TrackMessage( null, "local_notif", "fired", pNotification.m_ID, null, null, null, null );

							bool bAnyOverride = false;
							// The first qualifying override wins, and the base rewards are then
							// skipped.
							foreach (QualifiedRewardSet pORewards in pNotification.m_OverrideRewards)
							{
								if( GameConfig.Get.qualifies( pORewards.m_Qualifications ) )
								{
									zCrazyKitchenCredits.AddCredit( pORewards.m_Rewards, "LocalNotification_" + pNotification.m_ID );
									bAnyOverride = true;
									break;
								}
							}

							if (!bAnyOverride)
							{
								zCrazyKitchenCredits.AddCredit( pNotification.m_Rewards, "LocalNotification_" + pNotification.m_ID );
							}
							
							if (pNotification.m_OneTimeOnly)
							{
								pUsed.Add( pNotification.m_ID );
							}
						}
					}
				}
			}
			
			// CLEAR
			if (sFields.Length > 2)
			{
				int nAndroidID;
				if (int.TryParse( sFields[2], out nAndroidID) )
				{
					RenrobexPlugin.cancelNotification( nAndroidID );
				}
			}
		}

		RenrobexPlugin.cancelNotification( ANDROID_STACKED_NOTIFICATION_ID );

		LocalSaveData.deleteKey( "PostedLocalNotifications" );
		LocalSaveData.deleteKey( "PostedLocalNotificationsGroup" );

		if (pUsed.Count > 0)
		{
			// Merged with earlier one-time IDs so the stored list only grows; Post reads it into
			// the blocked set.
			pUsed.UnionWith( LocalSaveData.getString( "LocalNotificationsUsed", string.Empty ).Split( comma, System.StringSplitOptions.RemoveEmptyEntries ) );
			LocalSaveData.setString( "LocalNotificationsUsed", string.Join( ",", pUsed.ToArray() ) );
			zLocalNotification.DebugLog( "LocalNotificationsUsed updated: " + LocalSaveData.getString( "LocalNotificationsUsed" ) );
		}

		m_bPosted = false;
	}

	/// <summary>
	/// Replaces the per-level candidates with copies from the level's group that matches the active
	/// group type. It also records the level index that Post compares with the max level. With no
	/// matching group the list stays empty.
	/// </summary>
	public void UpdateForCurrentPuzzleLevel( PuzzleLevel pPuzzleLevel, int nCurrentPuzzleLevelIndex)
	{
		m_pCurrentPuzzleLevelNotifications.Clear();
		m_nCurrentPuzzleLevelIndex = nCurrentPuzzleLevelIndex;

		string sGroup = GetGroupType();
		PuzzleLevel.NotificationGroup pGroup = pPuzzleLevel.m_AsCurrentNotificationGroupList.Find( (PuzzleLevel.NotificationGroup g) => { return g.m_GroupType == sGroup; } );
		if (pGroup != null)
		{
			for (int i = 0; i < pGroup.m_Notifications.Count; ++i)
			{
				m_pCurrentPuzzleLevelNotifications.Add( new Notification( pGroup.m_Notifications[i] ) );
			}
		}
	}

	static void DebugLog( string s )
	{
	}

	/// <summary>
	/// Set by LocalLoad; Post and CreditAndClearAll do nothing before it.
	/// </summary>
	bool bLocalLoaded = false;

	private ZEventBank m_EventBank;
	
	List<Notification> m_pCurrentPuzzleLevelNotifications = new List<Notification>();
	/// <summary>
	/// -1 matches no level until UpdateForCurrentPuzzleLevel runs.
	/// </summary>
	int m_nCurrentPuzzleLevelIndex = -1;
	/// <summary>
	/// Rebuilt on each Post and consumed by the two prune passes and PostPotentialList.
	/// </summary>
	List<PotentialNotificationData> m_pPotentialNotificationList = new List<PotentialNotificationData>();
	char[] m_comma = new char[] { ',' };
	
	/// <summary>
	/// True while notifications from this component are scheduled and not yet credited or
	/// cancelled.
	/// </summary>
	bool m_bPosted = false;
	
	/// <summary>
	/// Static, so overrides built on quit are shared by every Localize call.
	/// </summary>
	static Dictionary<string, string> m_HackNotificationTextOverrides = new Dictionary<string, string>();
}
