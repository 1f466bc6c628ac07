using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// This is a simple client for sending requests to report user behavior to Nanigans's
/// website, so that they may track and measure user activity.
/// 
/// Documentation on the API for their website is available at:
/// https://developer.nanigans.com/document/mobile-integration-guide-unity-3d
/// 
/// Specific request format: https://api.nanigans.com/mobile.php?[parameters]
/// 
/// The zNanigansWebClient automatically handles retries when attempting to send
/// requests. If a request fails to make contact, it waits a set amount of time, then
/// tries again. In addition, given the potential volume of requests, the
/// zNanigansWebClient will save requests to the file system until the application is
/// able to send them to the server. This offline storage persists between sessions,
/// with the request URLs stored in the LocalSaveData.
/// 
/// There are currently three public methods available to call:
/// 
/// 1) zNanigansWebClient.LevelUp (call when a user levels up)
/// 2) zNanigansWebClient.Tutorial (call when a user goes through the tutorial)
/// 3) zNanigansWebClient.Purchase (call when a user purchases an item within the app)
/// </summary>
public class zNanigansWebClient : MonoBehaviour 
{
	/// <summary>
	/// Set in Awake, so the last zNanigansWebClient to wake replaces any earlier one; null until
	/// the first Awake runs.
	/// </summary>
	public static zNanigansWebClient instance { get; private set; }
	public string m_ApplicationID;
	
	/// <summary>
	/// Caps the in-memory queue; AddEvent drops new events once 50 URLs are pending, and reports
	/// that by returning false.
	/// </summary>
	private const int MAX_QUEUED_EVENTS = 50;
	/// <summary>
	/// The attribution server's page, at the services' base URL of Resources "Settings/Services".
	/// </summary>
	private static string BASE_URL { get { return new Wellezo.Dravalin.Services.Common.ServicesSettings(null, null).BaseUrl + "nanigans/mobile.php"; } }
	
	private const string APP_LAUNCHED_EVENT_SENT_KEY = "zNanigans_AppLaunchedEventSentKey";
	private const string LAST_DAU_EVENT_SENT_KEY = "zNanigans_LastDAUEventSentSaveKey";
	private const string ADVERTISING_ID_KEY = "nan_advert";
	
	/// <summary>
	/// The advertising ID is fetched again once 600 seconds have passed since the last successful
	/// fetch.
	/// </summary>
	private const int ADVERTISING_ID_REFRESH_SECONDS = 600;
	
	private ZEventBank m_EventBank = null;
	private bool Initialized { get; set; }
	private List<string> m_PendingEvents = new List<string> ();
	private string m_sCustomerID;
	private bool m_bLocalLoaded = false;
	private bool m_bHasBuildType = false;
	/// <summary>
	/// Starts at MinValue so the first DAU check always passes until LoadEvents restores the saved
	/// time.
	/// </summary>
	private DateTime m_LastDAUEventSent = DateTime.MinValue;
	private bool m_bShouldObtainAdvertisingID = true;
	private string m_AdvertisingID = null;
	private DateTime m_ObtainedAdvertisingIDTime = DateTime.MinValue;
	private string m_sCommonUrlPrefix = null;
	
	public void LevelUp()
	{
		// Events raised before Init (config loaded and a live build type seen) are silently
		// ignored, not queued.
		if (Initialized == true)
		{
			Dictionary<string, object> oDict = new Dictionary<string,object>();
			oDict.Add("type", "user");
			oDict.Add ("name", "levelup");
			
			if (m_sCustomerID != null)
			{
				oDict.Add ("user_id", m_sCustomerID);
			}

			AddEvent(oDict);
		}
	}

	public void Tutorial()
	{
		if (Initialized == true)
		{
			Dictionary<string, object> oDict = new Dictionary<string,object>();
			oDict.Add("type", "user");
			oDict.Add ("name", "tutorial");
			
			if (m_sCustomerID != null)
			{
				oDict.Add ("user_id", m_sCustomerID);
			}
			
			AddEvent(oDict);	
		}
	}

	
	public void Purchase(string sSku, int nQuantity, float fValue, string sUniqueID, string sCurrency)
	{
		if (Initialized == true)
		{
			Dictionary<string, object> oDict = new Dictionary<string,object>();
			oDict.Add("type", "purchase");
			oDict.Add ("name", "main");
			oDict.Add ("sku", sSku);
			oDict.Add ("qty", nQuantity);
			oDict.Add ("value", fValue);
			oDict.Add ("currency", sCurrency);
			
			if (m_sCustomerID != null)
			{
				oDict.Add ("user_id", m_sCustomerID);
			}
			
			if (!string.IsNullOrEmpty(sUniqueID))
			{
				oDict.Add("unique", sUniqueID);
			}
			
			AddEvent(oDict);	
		}
	}

	[System.Diagnostics.Conditional ("ZNANIGANS_WEB_CLIENT_DEBUG_ON")]
	private static void DebugLog(string sLog)
	{
	}
	
	// ------
	// UNITY
	// ------

	void Awake ()
	{
		instance = this;
		// The listeners feed the two-flag gate: Init runs only after both the build type and the
		// local config have arrived, in either order.
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<zApplication.BuildTypeEvent>(OnBuildTypeEvent),
			ZEventBank.Listener<ApplicationPauseEvent>(OnApplicationPauseEvent),
			ZEventBank.Listener<ApplicationQuitEvent>(OnApplicationQuitEvent),
			ZEventBank.Listener<AnalyticsEvent>(OnAnalyticsEvent)
		);
		GameConfig.ExecuteAfterLoad(LocalLoad);
	}
	
	void OnDestroy ()
	{
		m_EventBank.RemoveAll();
		m_EventBank = null;
	}
	
	private void OnBuildTypeEvent(zApplication.BuildTypeEvent e)
	{
		m_bHasBuildType = true;
		// Init is reached from here or from LocalLoad, whichever of the two conditions is met
		// last.
		if (m_bLocalLoaded == true && IsEnabledForBuildType(e.buildType) == true)
		{
			Init();
		}
	}
	
	private void OnApplicationPauseEvent(ApplicationPauseEvent e)
	{
		if (Initialized == true)
		{
			if (e.pause == true)
			{
				// Pausing flushes the queue to LocalSaveData and empties it; resuming reloads it,
				// so the queue never lives in both places at once.
				SaveEvents();
				// The ID may have changed while the app was in the background, so it is fetched
				// again on the next loop pass.
				m_bShouldObtainAdvertisingID = true;
			}
			else
			{
				LoadEvents();
			}
		}
	}
	
	private void OnApplicationQuitEvent(ApplicationQuitEvent e)
	{
		if (Initialized == true)
		{
			SaveEvents();
		}
	}
	
	private void OnAnalyticsEvent(AnalyticsEvent e)
	{
		if (e.action == AnalyticsEvent.eActions.setCustomerID)
		{
			m_sCustomerID = Analytics.customerID;
		}
	}
	
	void LocalLoad()
	{
		if (GameConfig.getValue("EnableNanigansClient", true) == true)
		{
			m_bLocalLoaded = true;
			if (m_bHasBuildType == true && IsEnabledForBuildType(zApplication.instance.buildType) == true)
			{
				Init();
			}
		}
	}
	
	private bool IsEnabledForBuildType(zApplication.BuildType eType)
	{
		// Only live builds report; any other build type leaves the client uninitialised.
		return eType == zApplication.BuildType.live;
	}
	
	private void Init()
	{
		this.Initialized = true;
		LoadEvents();
		StartCoroutine(SendEventsCR());
	}
	
	private string CreateAppLaunchURL()
	{
		Dictionary<string, object> oDict = new Dictionary<string, object>();
		oDict.Add("type", "install");
		oDict.Add("name", "main");
		
		return CreateURL(oDict);
	}
	
	private string CreateDauURL()
	{
		Dictionary<string, object> oDict = new Dictionary<string, object>();
		oDict.Add("type", "visit");
		oDict.Add("name", "dau");
		// m_sCustomerID may be null here; the only caller checks it first.
		oDict.Add("user_id", m_sCustomerID);

		return CreateURL(oDict);
	}
	
	private string GetCommonUrlPrefix()
	{
		if (string.IsNullOrEmpty(ZFacebook.AppId))
		{
			return BASE_URL + "?" + "fb_app_id=" + ZFacebook.AppId + "&" + "app_id=" + m_ApplicationID;
		}
		if (m_sCommonUrlPrefix == null)
		{
			// Built once and cached, so a change to ZFacebook.AppId or m_ApplicationID after the
			// first URL with an app id is not picked up.
			m_sCommonUrlPrefix = BASE_URL + "?" + "fb_app_id=" + ZFacebook.AppId + "&" + "app_id=" + m_ApplicationID;
		}
		return m_sCommonUrlPrefix;
	}

	private string CreateURL(Dictionary<string, object> oDict)
	{
		StringBuilder sb = new StringBuilder(GetCommonUrlPrefix());
		
		if (!string.IsNullOrEmpty(m_AdvertisingID))
		{
			sb.Append("&");
			sb.Append(ADVERTISING_ID_KEY);
			sb.Append("=");
			sb.Append(m_AdvertisingID);
		}

		foreach (KeyValuePair<string, object> oPair in oDict)
		{
			sb.Append ("&");
			sb.Append (oPair.Key);
			sb.Append ("=");
			// Values are URL-escaped but keys and the advertising ID are appended raw, so keys
			// must stay URL-safe.
			sb.Append (WWW.EscapeURL(Convert.ToString(oPair.Value, System.Globalization.CultureInfo.InvariantCulture)));
		}
	
		return sb.ToString();
	}
	
	private IEnumerator SendEventsCR()
	{
		while(true)
		{
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				yield return null;
			}
			else if (ZFacebook.AppId == null)
			{
				// If the app id hasn't been defined, we need to wait until it's defined.
				yield return null;
			}
			else
			{
				// With MinValue as the start time this is true on the first pass, forcing an
				// initial fetch.
				if (m_ObtainedAdvertisingIDTime.AddSeconds(ADVERTISING_ID_REFRESH_SECONDS) < DateTime.Now)
				{
					m_bShouldObtainAdvertisingID = true;
				}
				
				if (m_bShouldObtainAdvertisingID || string.IsNullOrEmpty(m_AdvertisingID))
				{
					m_bShouldObtainAdvertisingID = false;
					yield return StartCoroutine(ObtainAdvertisingID());
					if (string.IsNullOrEmpty(m_AdvertisingID))
					{
						// With no usable ID (limit ad tracking on or Play services missing) the
						// client stops for good and later events are dropped.
						this.Initialized = false;
						yield break;
					}
					m_ObtainedAdvertisingIDTime = DateTime.Now;
				}

				if (LocalSaveData.getBool(APP_LAUNCHED_EVENT_SENT_KEY, false) == false)
				{
					string sAppLaunchedURL = CreateAppLaunchURL();
					yield return StartCoroutine(TrySendEvent(sAppLaunchedURL));
					
					// Set after TrySendEvent returns, which only happens on success, so the
					// install event is sent once per device.
					LocalSaveData.setBool(APP_LAUNCHED_EVENT_SENT_KEY, true);
					LocalSaveData.save();
				}
				if (m_sCustomerID != null)
				{
					// Network time is used rather than device time so that changing the clock
					// cannot trigger extra daily visits.
					if (NetworkTime.now != null && NetworkTime.now > m_LastDAUEventSent.AddDays(1))
					{
						DateTime oSentTime = NetworkTime.now.Value;
						
						string sDauURL = CreateDauURL();
						yield return StartCoroutine(TrySendEvent(sDauURL));
						
						// The time is read again after sending, because retries can take a long
						// time and the day should count from delivery.
						if (NetworkTime.now != null)
						{
							oSentTime = NetworkTime.now.Value;
						}
						
						m_LastDAUEventSent = oSentTime;
						LocalSaveData.setString(LAST_DAU_EVENT_SENT_KEY, NetworkTime.DateTimeToString(m_LastDAUEventSent));
						LocalSaveData.save();
					}
				}
			
				string sURL = null;
				
				lock (this)
				{
					if (m_PendingEvents.Count > 0)
					{
						sURL = m_PendingEvents[0];
					}
				}
				
				if (sURL != null)
				{
					yield return StartCoroutine(TrySendEvent(sURL));
					
					lock (this)
					{
						// NOTE: We don't want to dequeue the item until AFTER it has been sent.
						// The reason is that since we're sending, if this client gets destroyed
						// in the middle of sending, then we lose the stored message. By dequeing after
						// sending, we ensure that we either keep the messages available for retry, or
						// (incredibly rarely) have a message sent twice. The second scenario is
						// considered less bad than losing messages.
						if (m_PendingEvents.Count > 0)
						{
							// Removes by value, so if the same URL is queued twice the first copy
							// goes, which is the one just sent.
							m_PendingEvents.Remove(sURL);
						}
					}
				}
				
				// Yielding once per pass keeps the loop from taking more than one step per frame.
				yield return null;
			}
		}
	}
	
	/// <summary>
	/// Never gives up: it retries until the server answers without error. Waits grow 10, 20, 30,
	/// 30… seconds.
	/// </summary>
	private IEnumerator TrySendEvent(string sURL)
	{
		int nAttemptCount = 0;
		const int RETRY_INTERVAL = 10;
		const int MAX_RETRY_WAIT = 30;
		int nRetryWait = 0;
		
		while(true)
		{
			nAttemptCount++;
			while (Application.internetReachability == NetworkReachability.NotReachable)
			{
				yield return null;
			}

			WWW oWWW = new WWW(sURL);
		
			yield return oWWW;

			if (string.IsNullOrEmpty(oWWW.error))
			{
				// The request succeeded.
				break;
			}

			// We want to wait a bit after each failure so that we don't 
			// quickly spam the server if there's an issue. We wait up to 
			// a maximum of 30 seconds on consecutive fails
			nRetryWait += RETRY_INTERVAL;
			if (nRetryWait > MAX_RETRY_WAIT)
			{
				nRetryWait = MAX_RETRY_WAIT;
			}

			yield return new WaitForSeconds(nRetryWait);
		}
	}
	
	private bool AddEvent(Dictionary<string, object> oDict)
	{
		lock (this)
		{
			if (m_PendingEvents.Count < MAX_QUEUED_EVENTS)
			{
				// Creating the URL ahead of time because we want to keep the same URL when we save
				// to local files, so that we have a better chance to prevent duplicate events sent.
				string sURL = CreateURL(oDict);
				m_PendingEvents.Add(sURL);
				return true;
			}
			else
			{
				return false;
			}
		}
	}
	
	private string GetEventNameKey(int i)
	{
		// Keys are zero-padded to four digits, e.g. event 7 becomes "zNanigansWebClientEvent0007".
		return "zNanigansWebClientEvent" + string.Format("{0:D4}", i);
	}
	
	private void LoadEvents()
	{
		lock(this)
		{
			// Wrapping in try catch("losely"), becuase the format could change, and we don't want to revert to an older version of the app and crash loading.
			
			try
			{
				m_LastDAUEventSent = NetworkTime.ParseDateTime(LocalSaveData.getString(LAST_DAU_EVENT_SENT_KEY, String.Empty), DateTime.MinValue);				
				int i = 0;
				while (true)
				{
					string eventNameKey = GetEventNameKey(i);
					
					string sURL = null;
					// Loading stops at the first missing or empty key, so the saved events must be
					// numbered without gaps from 0.
					if (LocalSaveData.hasKey(eventNameKey))
					{
						sURL = LocalSaveData.getString(eventNameKey, string.Empty);
					}
					
					if (string.IsNullOrEmpty(sURL) == true)
					{
						break;
					}
					else
					{
						// Each key is deleted as it is read, so a later save with fewer events
						// leaves no stale entries behind.
						LocalSaveData.deleteKey(eventNameKey);
						m_PendingEvents.Add(sURL);
						i++;
					}
				}
			}
			catch (Exception)
			{
				// Swallow the exception so that if anything goes wrong with loading, we 
				// always allow the app to load without error.
			}
		}
	}
	
	private void SaveEvents()
	{
		lock(this)
		{
			// Keys start at 0 each time; LoadEvents deletes keys as it reads, so no older entries
			// remain to be mixed in.
			for (int i = 0; i < m_PendingEvents.Count; i++)
			{
				string eventNameKey = GetEventNameKey(i);
				string s = m_PendingEvents[i];
				LocalSaveData.setString(eventNameKey, s);
			}
						
			LocalSaveData.save();
			
			// Clearing right after saving keeps the saved copy as the only copy until LoadEvents
			// reads it back.
			m_PendingEvents.Clear();
		}
	}

	private IEnumerator ObtainAdvertisingID()
	{
		while (true)
		{
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				yield return null;
			}
			else
			{
				bool bFinished = false;
				ZGooglePlayAdvertisingIdClient.Info oInfo = null;
				ZGooglePlayAdvertisingIdClient.GetAdvertisingId(
					delegate (ZGooglePlayAdvertisingIdClient.Info info)
					{
						oInfo = info;
						bFinished = true;
					}
				);
		
				// Waits one frame at a time until the callback sets bFinished, so the callback
				// must always fire or the coroutine never ends.
				while (bFinished == false)
				{
					yield return null;
				}
		
				if (oInfo.IsValid == true)
				{
					if (oInfo.IsGooglePlayServicesAvailable == true)
					{
						if (oInfo.IsLimitAdTrackingEnabled == true)
						{
							m_AdvertisingID = null;
						}
						else
						{
							m_AdvertisingID = oInfo.AdvertisingId;
						}
					}
					else
					{
						m_AdvertisingID = null;
					}
					
					yield break;
				}
				else
				{
					// An invalid result is retried every 30 seconds with no limit on attempts.
					yield return new WaitForSeconds(30.0f);
				}
			}
		}
	}
}
