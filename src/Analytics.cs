/*
 * Collects game analytics and sends it two ways: local events raised as AnalyticsEvent through
 * ZEventSystem (LogEventUP), and counters, associations, payments, economy, message and
 * demographic records sent to an ITrackService. OnEnable registers event listeners and, once
 * player prefs have loaded, starts crZtrackLoad, which waits for the track service and stores it
 * with the device detector in static fields. The static Init starts crInit, which settles the
 * customer ID, waits for the first boot date, raises the ready events and then starts crZTrackInit
 * to open the cold-start session and send one-time and per-launch device data. Most static Track
 * wrappers return without sending until zTrackReady holds, so earlier calls are dropped, not
 * queued. Session counts live in LocalSaveData: pausing ends a session, and resuming counts and
 * starts a warm one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wellezo.Dravalin.Services.Common;
using Wellezo.Dravalin.Services.Track;
using Gender = Wellezo.Dravalin.Services.Track.Gender;

public partial class Analytics : MonoBehaviour
{
	/// <summary>
	/// Holds the listener registrations made in OnEnable; OnDisable removes them all, so each
	/// enable registers a fresh set.
	/// </summary>
	private ZEventBank m_EventBank;
	/// <summary>
	/// Makes repeated Init calls run the body of crInit only once; nothing resets it.
	/// </summary>
	private bool m_bInitStarted = false;
	/// <summary>
	/// Stays null until crZtrackLoad assigns it; m_bZTrackInitialized is simply a non-null test on
	/// this shared static.
	/// </summary>
	private static ITrackService m_iTrack = null;

	/// <summary>
	/// Wall-clock start, used only as the session timestamp passed to LogSession.
	/// </summary>
	private System.DateTime m_sessionStart;
	/// <summary>
	/// Realtime seconds at session start; SessionEnd subtracts this to get the session length.
	/// </summary>
	private float m_sessionStartSeconds;
	/// <summary>
	/// Assigned in crZtrackLoad just before m_iTrack, so TrackAssociate and the sku counter can
	/// read it once the service is set.
	/// </summary>
	private static IDeviceInfoDetector m_deviceInfoDetector;
	
	/// <summary>
	/// -1 means the title screen has not been reached; otherwise rounded seconds since startup,
	/// e.g. 7.6 becomes 8, later reported as load time.
	/// </summary>
	private int m_nSecondsToTitleScreen = -1;
	
	/// <summary>
	/// Names of FTUE events already sent on this install, loaded from the comma list that TrackFTUE
	/// saves.
	/// </summary>
	private static HashSet<string> m_FirstTimeEvents;
	
	/// <summary>
	/// Cache for the Android ID, filled on the first read of IDFA_AndroidID.
	/// </summary>
	private string m_sIDFA_AndroidID = null;
	
	/// <summary>
	/// Turns true at the first SessionStart(true) and stays true; before that, warm starts and
	/// session ends are ignored.
	/// </summary>
	private bool m_bHasColdStart = false;
	
#region Public Properties
	private static string sZSTATS = sZSTATS = "<b><color=blue>ZStats</color></b>: ";
	/// <summary>
	/// Set in OnEnable; static members that need coroutines reach the component through it.
	/// </summary>
	private static Analytics instance { get; set; }
	public static string customerID { get; private set; }
#endregion

#region Initialization
	private void OnEnable()
	{
		instance = this;
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<CParseMergeServerToLocalEvent>(OnParseEvent),
			ZEventBank.Listener<ApplicationPauseEvent>(OnApplicationPauseEvent),
			ZEventBank.Listener<EnterTitleScreen>(OnEnterTitleScreen),
			ZEventBank.Listener<IPLookupEvent>(OnIPLookupEvent),
			ZEventBank.Listener<GameConfigUpdatedEvent>(OnGameConfigUpdatedEvent)
		);
		// Defers the service load until WelmeRa.PlayerPrefs reports that it has loaded.
		WelmeRa.PlayerPrefs.ExecuteAfterLoad(LocalLoad);
	}
	
	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	private void LocalLoad()
	{
		StartCoroutine(crZtrackLoad());
	}

	/// <summary>
	/// Returns silently if no instance is enabled yet. The debug toggle's callback rebuilds config
	/// groups whatever value it is switched to.
	/// </summary>
	public static void Init()
	{
		if (instance == null)
			return;
		instance.StartCoroutine(instance.crInit());
		
		string sPath = "Feedback Group";
		bool bValue = false;
		DebugMenu.AddBool(sPath, bValue, b => { GameConfig.BuildGroups(); });
	}
	
	private IEnumerator crInit()
	{
		if (m_bInitStarted)
			yield break;
		m_bInitStarted = true;

		// Waits one frame before building the customer ID.
		yield return null;
		SetCustomerID(BuildCustomerID());
		// Blocks until the first boot date exists; crZTrackInit later reads its Value for the
		// transition record.
		while (GameConfig.Get.firstBootDate == null)
			yield return null;

		int nCount = zApplication.instance.appLaunchedCount;
		ZEventSystem.Raise(new AnalyticsEvent(AnalyticsEvent.eActions.init));
		// A launch count of 1 marks the very first launch.
		if (nCount == 1)
			LogEventUP("FTUE", "FirstTime", "", "FirstBoot");
		LogEventUP("Engagement", "", "", "AppLaunched", new SOList {
			{"count", nCount}
		});
		// Ready is announced before the queued local events are asked to flush.
		ZEventSystem.Raise(new AnalyticsReadyEvent());
		ZEventSystem.Raise(new AnalyticsEvent(AnalyticsEvent.eActions.sendQueued));

		// Started here, not in OnEnable, so the customer ID and first boot date it sends are
		// already set.
		instance.StartCoroutine(crZTrackInit(nCount));
	}

	/// <summary>
	/// Resuming counts a new session before starting it; SessionStart(false) does nothing until a
	/// cold start has happened.
	/// </summary>
	private void OnApplicationPauseEvent(ApplicationPauseEvent e)
	{
		if (e.pause)
			SessionEnd();
		else
		{
			SessionInc();
			SessionStart(false);
		}
	}

	private bool enteredTitleScreen { get { return m_nSecondsToTitleScreen >= 0; } }
	/// <summary>
	/// Only the first entry is recorded. If the service is not set yet, FirstScreen sends nothing
	/// now and crZTrackInit calls it again once ready.
	/// </summary>
	private void OnEnterTitleScreen(EnterTitleScreen e)
	{
		if (enteredTitleScreen)
			return;
		m_nSecondsToTitleScreen = Mathf.RoundToInt(Time.realtimeSinceStartup);
		FirstScreen();
	}
#endregion
	
#region Facebook
	private void RebuildID()
	{
		string sID = BuildCustomerID();
		if (sID != customerID)
		{
			LogEventUP("Social", "Facebook", "CustomerID", "Changed", new SOList {
				{"prev_id", customerID},
				{"new_id", sID}
			});
			SetCustomerID(sID);
			LogEventUP("Social", "Facebook", "CustomerID", "JoinAccount", new SOList {
				{"prev_id", customerID},
				{"new_id", sID}
			});
		}
	}

	/// <summary>
	/// Prefers the first, trimmed entry of the comma-separated DeviceList, e.g. "abc , def" gives
	/// "abc"; otherwise the saved InstallID; otherwise a new "IID-" GUID.
	/// </summary>
	private string BuildCustomerID()
	{
		string sID = (zCurrentUser.instance.getString("DeviceList", "", UserDataStore.LocalAndServer).Split(','))[0].Trim();
		if (string.IsNullOrEmpty(sID))
		{
			sID = LocalSaveData.getString("InstallID", "");
			if (string.IsNullOrEmpty(sID))
				sID = "IID-" + System.Guid.NewGuid();
		}
		return sID;
	}

	private void SetCustomerID(string sID)
	{
		customerID = sID;
		// Saving it as InstallID makes BuildCustomerID fall back to the same ID on later launches.
		LocalSaveData.setString("InstallID", customerID);
		ZEventSystem.Raise(new AnalyticsEvent(AnalyticsEvent.eActions.setCustomerID));
		ZEventSystem.Raise(new UserProgressUpdatedEvent());
	}
	
	/// <summary>
	/// Rebuilds the ID only when logged in, so a merge while logged out keeps the current ID.
	/// </summary>
	private void OnParseEvent(CParseMergeServerToLocalEvent e)
	{
		if (CParseWrapper.IsLoggedIn)
			RebuildID();
	}
#endregion
	
#region ZTrack Initialization
	private static bool zTrackReady
	{
		get
		{
			if ((instance == null) || (instance.m_bZTrackReady == false))
				return false;
			return true;
		}
	}
	
	private bool m_bZTrackInitialized { get { return m_iTrack != null; } }
	
	private bool m_bZTrackEnabled
	{
		get
		{
			// Read from GameConfig on every access, so a config change can switch all guarded
			// wrappers off later.
			return GameConfig.getValue<bool>("ZTrackEnabled", true);
		}
	}
	private bool m_bZTrackReady { get { return m_bZTrackEnabled && m_bZTrackInitialized; } }

	private IEnumerator crZtrackLoad()
	{
		if (!m_bZTrackEnabled)
			yield break;
		while (zpackages.Track.Service == null)
			yield return null;
		// Counts this launch as a session before the service is stored.
		SessionInc();
		m_FirstTimeEvents = new HashSet<string>(LocalSaveData.getString("FirstTimeEventsZS", "").Split(','));
		m_deviceInfoDetector = zpackages.DeviceInfoDetector;
		// Assigned last, so once m_iTrack is non-null the detector and first-time set are ready
		// too.
		m_iTrack = zpackages.Track.Service;
	}
	
	private IEnumerator crZTrackInit(int nBootCount)
	{
		if (!m_bZTrackEnabled)
			yield break;
		while (!m_bZTrackReady)
			yield return null;
		// The cold start opens session tracking; warm starts only work after this.
		SessionStart(true);
		if (nBootCount == 1)
			TrackFTUE("FirstBoot");
		// One-time per install. On a later launch without the flag, past first boot time and IAP
		// totals are sent as a transition record; on first boot there is nothing to carry over.
		if (!LocalSaveData.getBool("ZtrackEquipped"))
		{
			LocalSaveData.setBool("ZtrackEquipped", true);
			if (nBootCount > 1)
			{
				TrackAssociate("ztrack_transition", IDFA_AndroidID, customerID, AIUtils.ToUnixTime(GameConfig.Get.firstBootDate.Value));
				TrackCount("iap_cents", zCurrentUser.instance.getInt(zUser.data.IAPCents, 0, UserDataStore.LocalAndServer), "ztrack_transition");
				TrackCount("iap_count", zCurrentUser.instance.getInt(zUser.data.IAPCount, 0, UserDataStore.LocalAndServer), "ztrack_transition");
				System.DateTime IAPdt;
				if (LocalSaveData.tryGetDate("IAPLastDate", out IAPdt))
					TrackCount("iap_lastdate", (int)AIUtils.ToUnixTime(IAPdt), "ztrack_transition");
			}
			TrackLanguageChange();
		}
		
		// Runs alongside the rest of this coroutine rather than blocking it.
		StartCoroutine(crTrackAdjust());

		TrackAssociate("device_launch", IDFA_AndroidID);
		TrackQualifications();

		// Catches up when the title screen was reached before the service was ready.
		if (enteredTitleScreen)
			FirstScreen();
		
		string internetConnection;
		// Any state other than carrier or LAN, including not reachable, is reported as noInfo.
		switch (Application.internetReachability)
		{
			case NetworkReachability.ReachableViaCarrierDataNetwork:
				internetConnection = "carrier";
				break;
			case NetworkReachability.ReachableViaLocalAreaNetwork:
				internetConnection = "wifi";
				break;
			default:
				internetConnection = "noInfo";
				break;
		}
		TrackCount("sku", 1, zApplication.getVersion(), m_deviceInfoDetector.OperatingSystem, m_deviceInfoDetector.DeviceModel, internetConnection, zApplication.instance.buildType.ToString(), sSessions);
		
		// Called with null to try sending demographics now; the handler does not read its
		// argument.
		OnIPLookupEvent(null);
		while (dravalinUtils.getZid() == null)
			yield return null;
		DebugMenu.AddString("Device/ZID", dravalinUtils.getZid(), null);

		// Waits for crash logs to be processed, then reports a crash from the previous run with
		// its reason and header line cut to 44 characters.
		while (!ZHockeyApp.HasProcessedLogs)
			yield return null;
		if (ZHockeyApp.DidCrash)
			TrackCount("performance", Mathf.RoundToInt(ZHockeyApp.CrashSessionLength), "error", ZHockeyApp.CrashReason.Truncate(44), ZHockeyApp.CrashAppState, ZHockeyApp.CrashLastHeaderLine.Truncate(44), ZHockeyApp.CrashVersion);
	}

	/// <summary>
	/// Runs once per install: ZtrackAdjust is set only at the end, so an interrupted run is
	/// repeated next launch.
	/// </summary>
	private IEnumerator crTrackAdjust()
	{
		if (LocalSaveData.getBool("ZtrackAdjust"))
			yield break;
		while (!com.adjust.sdk.Adjust.adjustSetup)
			yield return null;
		
		string osVersion = "1.0";
		string os = "Non-mobile";
		os = "Android";
		string fullOsString = SystemInfo.operatingSystem;
		// The OS version is taken from the space-separated parts of SystemInfo.operatingSystem.
		string[] separatedOsString = fullOsString.Split(' ');
		osVersion = AIUtils.Clamp(separatedOsString, 2);
		string sIDFA_GPSadid = IDFA_GPSadid;
		string sIDFA_AndroidID = IDFA_AndroidID;
		string sDeviceType = m_deviceInfoDetector.DeviceModel;
		string sAppVersion = zApplication.getVersion();
		// Holds the Adjust environment name, or "disabled".
		string adjState = !com.adjust.sdk.Adjust.adjustDisabled ? com.adjust.sdk.Adjust.adjustEnv.ToString() : "disabled";
		var taxonomy = new Taxonomy(osVersion, os, sDeviceType, sAppVersion, adjState);
		// The advertising ID is preferred; without a valid one the Android ID is used as the
		// value.
		m_iTrack.LogAssociate("adjust_device_tracking", sIDFA_GPSadid ?? sIDFA_AndroidID, taxonomy, null, null, sIDFA_AndroidID);
		
		com.adjust.sdk.Adjust.ZGtrackEvent("NewDeviceID", new Dictionary<string, string>
		{
			{ "device_id", sIDFA_GPSadid },
			{ "device_type", sDeviceType },
			{ "os", os },
			{ "os_version", osVersion },
			{ "app_version", sAppVersion },
			{ "client_device_ts", System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) },
			{ "idfa_android_id", sIDFA_AndroidID },
		});
		
		LocalSaveData.setBool("ZtrackAdjust", true);
	}
	
	private string IDFA_AndroidID
	{
		get
		{
			if (m_sIDFA_AndroidID == null)
				m_sIDFA_AndroidID = RenrobexPlugin.GetAndroidID();
			return m_sIDFA_AndroidID;
		}
	}
	
	/// <summary>
	/// Read fresh each time; null when no valid advertising ID info is available.
	/// </summary>
	private string IDFA_GPSadid
	{
		get
		{
			var info = ZGooglePlayAdvertisingIdClient.adidInfo;
			if (info != null && info.IsValid)
				return info.AdvertisingId;
			return null;
		}
	}
	
	private void FirstScreen()
	{
		// Requires only that the service is set, not the enabled flag.
		if (m_bZTrackInitialized)
		{
			string sAdvertisingID = null;
			var info = ZGooglePlayAdvertisingIdClient.adidInfo;
			if ((info != null) && info.IsValid)
				sAdvertisingID = info.AdvertisingId;
			TrackAssociate("device_start", IDFA_AndroidID, sAdvertisingID);
			TrackPerformance(m_nSecondsToTitleScreen, "load_time", "load_screen");
		}
	}
#endregion

#region Sessions
	/// <summary>
	/// Daily and total session counts, each kept with a string copy used as a taxonomy attribute.
	/// </summary>
	public static int nSessionsToday { get; private set; }
	public static string sSessionsToday { get; private set; }
	public static int nSessions { get; private set; }
	public static string sSessions { get; private set; }

	private void SessionInc()
	{
		// nSessions takes the value returned by LocalSaveData.addInt for SessionCount.
		nSessions = LocalSaveData.addInt("SessionCount", 1);
		sSessions = nSessions.ToString();
	}

	private void SessionStart(bool bColdStart)
	{
		m_bHasColdStart |= bColdStart;
		if (!m_bHasColdStart) // Don't SessionStart on first boot prior to valid GameConfig
			return;
		
		m_sessionStartSeconds = Time.realtimeSinceStartup;
		m_sessionStart = NetworkTime.nowFallback.ToLocalTime();
		// Same local calendar date as the last session continues the daily count, e.g. 3 becomes
		// 4; a new date restarts it at 1.
		System.DateTime dtLastSessionDate = LocalSaveData.getDate("LastSessionDate");
		LocalSaveData.setDate("LastSessionDate", m_sessionStart);
		nSessionsToday = 0;
		if (m_sessionStart.Date.CompareTo(dtLastSessionDate.Date) == 0)
			nSessionsToday = LocalSaveData.getInt("SessionCountToday");
		++nSessionsToday;
		LocalSaveData.setInt("SessionCountToday", nSessionsToday);
		sSessionsToday = nSessionsToday.ToString();
		
		// On each started session, sends a snapshot of level, wallets, friends, owned outfits and
		// powerups in stock.
		if (m_bZTrackReady)
		{
			TrackLanguageChange();
			TrackCount("session", 1, "started", bColdStart ? "cold_start" : "warm_start");
			if (zApplication.isLowMemoryDevice)
				TrackPerformance(1, "low_memory");
			if (zApplication.isLowResDevice)
				TrackPerformance(1, "low_res");
			if (zApplication.IsLowPerformance)
				TrackPerformance(1, "low_performance");
			TrackGameStat(zFriendFlixUser.lastCompletedLevel, "level");
			TrackGameStat(Game.Get.progressTracking.life.lives, "life_wallet");
			TrackGameStat(zFriendFlixUser.coins(), "coin_wallet");
			TrackGameStat(zCurrentUser.instance.getLocalFriendCount(), "local_friends");
			foreach (var outfit in zFriendFlixUser.GetOwnedOutfits(zCurrentUser.instance))
				TrackGameStat(1, "outfit", ChefShopManager.Get.GetOutfit(outfit).m_DisplayName);
			foreach (var powerup in Game.Get.powerupInventory.invList)
			{
				int qty = powerup.available;
				// Powerups with zero in stock are not reported.
				if (qty > 0)
					TrackGameStat(qty, "powerup", powerup.getPowerup.m_CoinProductID);
			}
		}
	}

	/// <summary>
	/// Uses today's session count as the attribute, so stats can be grouped by session of the day.
	/// </summary>
	public static void TrackGameStat(int n, string s1, string s2 = null)
	{
		TrackCount("game_stats", n, "session_start", s1, s2, sSessionsToday);
	}

	/// <summary>
	/// Sends "language" the first time a locale is seen and "language_change" when it differs from
	/// the stored one; an empty locale is ignored.
	/// </summary>
	public static void TrackLanguageChange()
	{
		if (!zTrackReady)
			return;
		
		string sLocale = zApplication.instance.locale;
		if (string.IsNullOrEmpty(sLocale))
			return;
		
		string sPrevLocale = LocalSaveData.getString("InGameLocale");
		if (sPrevLocale == sLocale)
			return;
		
		LocalSaveData.setString("InGameLocale", sLocale);
		TrackAssociate(!string.IsNullOrEmpty(sPrevLocale) ? "language_change" : "language", sLocale);
	}
	
	private void SessionEnd()
	{
		if (m_bZTrackReady && m_bHasColdStart)
		{
			// Session length rounded to whole seconds; LogSession gets start and start plus that
			// length.
			int nSeconds = Mathf.RoundToInt(Time.realtimeSinceStartup - m_sessionStartSeconds);
			TrackCount("session", nSeconds, "ended");
			m_iTrack.LogSession(m_sessionStart, m_sessionStart.AddSeconds(nSeconds), null, new Taxonomy(null, null, null, zApplication.getVersion(), null), sSessions);
		}
	}
#endregion

#region Ztrack wrapper
	/// <summary>
	/// Has no readiness check; each caller here runs only after zTrackReady or m_bZTrackInitialized
	/// has been confirmed.
	/// </summary>
	private static void TrackAssociate(string s1, string sValue1, string sValue4 = null, long? nValue2 = null)
	{
		var taxonomy = new Taxonomy(zApplication.getVersion(), m_deviceInfoDetector.OperatingSystem, m_deviceInfoDetector.DeviceModel);
		m_iTrack.LogAssociate(s1, sValue1, taxonomy, nValue2, null, sValue4);
	}
	
	public static void TrackFTUE(string sEvent)
	{
		if (!zTrackReady)
			return;
		// Each FTUE name is sent once per install; the saved list is extended so this survives
		// restarts.
		if (m_FirstTimeEvents.Contains(sEvent))
			return;
		m_FirstTimeEvents.Add(sEvent);
		string sList = LocalSaveData.getString("FirstTimeEventsZS");
		if (string.IsNullOrEmpty(sList))
			sList = sEvent;
		else
			sList = sList + "," + sEvent;
		LocalSaveData.setString("FirstTimeEventsZS", sList);
		TrackCount("ftue", 1, sEvent);
	}

	public static void TrackPerformance(int nValue, string s1, string s2 = null)
	{
		TrackCount("performance", nValue, s1, s2, SystemInfo.deviceModel, SystemInfo.operatingSystem, zApplication.getVersion());
	}

	public static void TrackException(string s1, string s2 = null, string s3 = null)
	{
		TrackCount("exception", 1, s1, s2, s3);
	}

	/// <summary>
	/// Unset family defaults to the last completed level, genus to the current location and
	/// attribute to the session count. Example: TrackCount("ftue", 1, "FirstBoot") sends kingdom
	/// FirstBoot with those defaults.
	/// </summary>
	public static void TrackCount(string counter, int? value = null, string sKingdom = null, string sPhylum = null, string sClass = null, string sFamily = null, string sGenus = null, string sAttribute = null)
	{
		if (!zTrackReady)
			return;
		
		var taxonomy = new Taxonomy(sKingdom, sPhylum, sClass, sFamily ?? zFriendFlixUser.lastCompletedLevel.ToString(), sGenus ?? Game.Get.currentLocation);
		m_iTrack.LogCount(counter, value, taxonomy, sAttribute ?? sSessions);
	}

	public static void TrackPayment(IAPManager.zIAPProduct oProduct, string sOrderID, double fAmount, int nPriceInCents)
	{
		if (!zTrackReady)
			return;
		
		Provider provider = Provider.Android;
		// Provider is fixed to Android; the amount is sent with two decimals, e.g. 5 becomes
		// "5.00".
		m_iTrack.LogPayment(oProduct.quantityTotal, "coin", provider, sOrderID, null, oProduct.m_Identifier, fAmount.ToString("F2"), nPriceInCents);
	}
	
	public enum eEconomyCurrency
	{
		coin,
		life,
		powerup,
		outfit,
	}

	public static void TrackEconomy(eEconomyCurrency eCurrency, int nCurrencyDelta, int nCurrencyTotalPost, int nTotalPurchaseCents, int? nValue2, string sDesc1, string sDesc2 = null)
	{
		if (!zTrackReady)
			return;
		
		var taxonomy = new Taxonomy(sDesc1, sDesc2, Game.Get.currentLocation, zFriendFlixUser.lastCompletedLevel.ToString(), LocalSaveData.getInt("PuzzleID").ToString());
		string sTranType;
		// Non-zero purchase cents mean paid_credit for a positive delta, else paid_spend; without
		// cents, a negative delta is free_spend and zero or positive is free_credit.
		if (nTotalPurchaseCents != 0)
			sTranType = (nCurrencyDelta > 0) ? "paid_credit" : "paid_spend";
		else
			sTranType = (nCurrencyDelta < 0) ? "free_spend" : "free_credit";
		m_iTrack.LogEconomy(nCurrencyDelta, eCurrency.ToString(), taxonomy, null, null, null, sTranType, nValue2, nTotalPurchaseCents, null, nCurrencyTotalPost);
	}
	
	public static void TrackMilestone(string sMilestone, string sValue)
	{
		if (!zTrackReady)
			return;
		m_iTrack.LogMilestone(sMilestone, sValue);
	}
	
	public static void TrackLevel(int nValue)
	{
		TrackMilestone("level_up", nValue.ToString());
	}
	
	public static void TrackMessage(Zid[] toZids, string sChannel, string sStatus, string sCategory, string sSubCategory = null, string sCreative = null, string sFamily = null, string sGenus = null)
	{
		if (!zTrackReady)
			return;
		
		// With no recipients, the player's own ID stands in, and family defaults to the recipient
		// count.
		if ((toZids == null) || (toZids.Length == 0))
			toZids = new Zid[] { new Zid(dravalinUtils.getZid()) };
		sFamily = sFamily ?? toZids.Length.ToString();
		sGenus = sGenus ?? Game.Get.currentLocation;
		m_iTrack.LogMessage(toZids, sChannel, null, null, null, null, null, null, null, null, new Taxonomy(sCategory, sSubCategory, sCreative, sFamily, sGenus), null, null, null, sStatus);
	}

	public static void TrackLocalNotifClick(string sNotif)
	{
		if (!zTrackReady)
			return;
		m_iTrack.LogMessageClick(null, "local_notif", null, null, null, null, null, null, null, null, new Taxonomy(sNotif), null, null, new Zid(dravalinUtils.getZid()));
	}

	public static void TrackMessageClick(string sChannel, string sCategory, string sSubCategory = null, string sCreative = null, string sFamily = null, string sGenus = null, string sFromZid = null)
	{
		if (!zTrackReady)
			return;
		
		sFamily = sFamily ?? sFamily ?? zFriendFlixUser.lastCompletedLevel.ToString();
		sGenus = sGenus ?? Game.Get.currentLocation;
		// The sender defaults to the player's own ID.
		var fromZid = new Zid(sFromZid ?? dravalinUtils.getZid());
		m_iTrack.LogMessageClick(null, sChannel, null, null, null, null, null, null, null, null, new Taxonomy(sCategory, sSubCategory, sCreative, sFamily, sGenus), null, null, fromZid);
	}
	
	private Dictionary<string, object> m_IPLookupData;
	private void OnIPLookupEvent(IPLookupEvent e)
	{
		System.Collections.Hashtable hash = Startup.RegionInfo;
		// Copies the region table once, keeping only string keys; later lookup events reuse this
		// copy.
		if ((hash != null) && (m_IPLookupData == null))
			m_IPLookupData = hash.Cast<System.Collections.DictionaryEntry>().Where(de => de.Key as string != null).ToDictionary(d => d.Key.ToString(), d => d.Value);

		if (zTrackReady && (m_IPLookupData != null))
		{
			zCurrentUser user = zCurrentUser.instance;
			
			Gender eGender = Gender.Unknown;
			string sGender = user.getString(zUser.data.Gender, "", UserDataStore.LocalAndServer);
			if (sGender != null)
			{
				// "M" and "F" map to genders; anything else stays Unknown.
				switch (sGender)
				{
					case "M":
						eGender = Gender.Male;
						break;
					case "F":
						eGender = Gender.Female;
						break;
				}
			}
			
			// Country falls back to "??" and is sent in two fields.
			string sCountry = AIUtils.GetOrDefault(m_IPLookupData, "countryCode") as string ?? "??";
			
			m_iTrack.LogDemographic(
				0, user.getString(zUser.data.FirstName, "", UserDataStore.LocalAndServer),
				user.getString(zUser.data.LastName, "", UserDataStore.LocalAndServer),
				user.getString(zUser.data.username, "", UserDataStore.LocalAndServer),
				eGender,
				user.getString(zUser.data.ParseEmail, "", UserDataStore.LocalAndServer),
				RenrobexPlugin.GetLocale(),
				null, null, null, null,
				AIUtils.GetOrDefault(m_IPLookupData, "city") as string,
				AIUtils.GetOrDefault(m_IPLookupData, "region") as string,
				sCountry,
				AIUtils.GetOrDefault(m_IPLookupData, "postalCode") as string,
				AIUtils.GetOrDefault(m_IPLookupData, "ip") as string, sCountry,
				null, null, null, null);
		}
	}

	private void OnGameConfigUpdatedEvent(GameConfigUpdatedEvent e)
	{
		if (zTrackReady)
			TrackQualifications();
	}
	
	/// <summary>
	/// Starts empty, so the first successful call reports every current qualification as gained.
	/// </summary>
	private HashSet<string> m_PrevQualifications = new HashSet<string>();
	private void TrackQualifications()
	{
		if (!GameConfig.isValid)
			return;
		HashSet<string> setGameConfigQual = GameConfig.Get.qualifications;
		if (setGameConfigQual == null)
			return;

		bool bChanged = false;
		// Lost qualifications count -1 and new ones +1; the baseline is copied only on change, so
		// later edits to the config's set don't move it.
		foreach (string sLost in m_PrevQualifications.Except(setGameConfigQual))
		{
			bChanged = true;
			TrackCount("qualification", -1, sLost);
		}
			
		foreach (string sGained in setGameConfigQual.Except(m_PrevQualifications))
		{
			bChanged = true;
			TrackCount("qualification", 1, sGained);
		}
		
		if (bChanged)
			m_PrevQualifications = new HashSet<string>(setGameConfigQual);
	}
#endregion

#region Local Events
	public static void LogEventUP(string st1, string st2, string st3, string n, SOList soList = null)
	{
		// Keys are added to the caller's list itself when one is given.
		SOList soAll = soList ?? new SOList();
		soAll.Add("st1", st1);
		soAll.Add("st2", st2);
		soAll.Add("st3", st3);
		soAll.Add("n", n);
		LogEventUP(soAll);
	}

	public static void LogEventUP(SOList data)
	{
		ZEventSystem.Raise(new AnalyticsEvent(data));
	}

	public static bool InitNotifications()
	{
		return false;
	}

	public static void Click(string sItem, string sInfo = "")
	{
		LogEventUP("Engagement", "Click", "", sItem, new SOList { {"info", sInfo} });
		TrackCount("ui_nav", 1, "click", sItem, sInfo);
	}
	
	public static void LogFriendInvite(string sLocation, int nInvited)
	{
		LogEventUP("Social", "Facebook", "Friend", "Invite", new SOList {
			{ "v", nInvited },
			{ "inv_location", sLocation }
		});
		com.adjust.sdk.Adjust.ZGtrackEvent("FacebookFriendInvite", new Dictionary<string, string>
		{
			{ "location", sLocation },
			{ "count", nInvited.ToString() },
		});
		TrackCount("invite_fb", nInvited, sLocation);
	}
	
	public static void CoinTransaction(int nQuantity, string sItem, int nCoins, int nTotalPurchaseCents)
	{
		// Zero coins is logged as Acquire.
		LogEventUP("Economy", "Coins", nCoins >= 0 ? "Acquire" : "Spend", sItem, new SOList {
			{ "v", nCoins },
			{ "quantity", nQuantity },
			{ "purchasecents", nTotalPurchaseCents },
		});
	}
	
	public static void PowerupUpdate(string sName, int nDelta, int nCurrent)
	{
		// Zero deltas are not logged.
		if (nDelta != 0)
			LogEventUP("Economy", "Powerup", nDelta >= 0 ? "Acquire" : "Spend", sName, new SOList {
				{ "delta", nDelta },
				{ "current", nCurrent }
			});
	}
	
	public enum eAMOfferAction
	{
		invalid,
		presented,
		step1,
		step2,
		accepted,
		declined,
		buy_now,
	};
	public static void Offer(string sOffer, eAMOfferAction eOfferAction)
	{
		LogEventUP("Engagement", "Offer", sOffer, eOfferAction.ToString());
		TrackCount("dialog", 1, sOffer, eOfferAction.ToString());
	}
	
	public enum eAdAction
	{
		show,
		fail,
		click,
		exit,
		rewarded,
	};
	public static void Ad(eAdAction eAction, string sAdType, string sAdProviderName, string sInfo = "", string sLocation = "", string sReward = "")
	{
		LogEventUP("Ads", sAdType, sAdProviderName, eAction.ToString(), new SOList {
			{ "info", sInfo },
			{ "ad_location", sLocation},
			{ "ad_reward", sReward }
		});
		// Provider and ad type are joined as kingdom; the location is prefixed with the current
		// game location.
		TrackCount("ads", 1, sAdProviderName + "_" + sAdType, eAction.ToString(), sInfo, sReward, Game.Get.currentLocation + "." + sLocation);
	}
	
	public static void IAP(IAPManager.zIAPProduct oProduct, IAPManager.PurchaseStatus eStatus, string sOrderID, string sError, string sInfo)
	{
		// Both synchronous and asynchronous completion count as success.
		bool bSuccess = eStatus == IAPManager.PurchaseStatus.Completed || eStatus == IAPManager.PurchaseStatus.CompletedAsync;
		LogEventUP("IAP", "Coins", oProduct.friendlyNameAN, eStatus.ToString(), new SOList {
			{ "v", oProduct.priceCents },
			{ "product_id", oProduct.m_Identifier },
			{ "usd", oProduct.dollars },
			{ "native_price", oProduct.m_Price },
			{ "currency", oProduct.m_CurrencyCode },
			{ "status", eStatus.ToString() },
			{ "order_id", sOrderID },
			{ "error", sError },
			{ "info", sInfo },
			{ "success", bSuccess }
		});
	}
	
	public static void TrackPopup(GameObject go, string sName)
	{
		// Uses instance with no null check, so it needs an enabled component.
		instance.StartCoroutine(instance.crTrackPopup(go, sName));
	}
	/// <summary>
	/// Waits until the popup is destroyed or inactive, then reports how long it was open in scaled
	/// game time, rounded to seconds.
	/// </summary>
	private IEnumerator crTrackPopup(GameObject go, string sName)
	{
		var fOpenTime = Time.time;
		ZEventSystem.Raise(new ContentPlacementEvent("enter_popup_" + sName));
		while ((go != null) && go.activeInHierarchy)
			yield return null;
		ZEventSystem.Raise(new ContentPlacementEvent("exit_popup_" + sName));
		int nSeconds = Mathf.RoundToInt(Time.time - fOpenTime);
		TrackCount("ui_nav", nSeconds, "popup_time", sName);
	}
#endregion
}
