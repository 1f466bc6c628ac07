#define DEBUG

using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class CrossPromotionApps : MonoBehaviour
{
	// Map Placement
	public const string MAP_EVENT_NAME = "map_screen";
	// Out of lives placement
	public const string OUT_OF_LIVES_EVENT_NAME = "out_of_lives";
	// Out of content placement
	public const string OUT_OF_CONTENT_EVENT_NAME = "end_of_content";

	// JSON file keys
	private const string TRACKING_URL_PLATFORM_KEY = "URL_Google";
	private const string CROSS_PROMO_NAME_KEY = "Name";
	private const string EVENTS_KEY = "Events";
	private const string EVENT_NAME_KEY = "EventName";
	private const string MAP_ICON_KEY = "MapIcon";
	private const string TITLE_TEXT_KEY = "TitleText";
	private const string TEXT_KEY = "Text";
	private const string POPUP_TYPE_KEY = "PopupType";
	private const string CREATIVES_KEY = "Creatives";
	private const string DISPLAY_NAME_KEY = "DisplayName";
	private const string IMAGE_DOWNLOAD_KEY = "ImageDownload";
	private const string IMAGE_PLAY_KEY = "ImagePlay";
	private const string BUNDLE_ID_KEY = "BundleID";
	private const string ITUNES_STORE_ID_KEY = "iTunesAppStoreID";
	private const string CAN_LAUNCH_APP_KEY = "CanLaunchApp";
	private const string USE_SPECIFIED_URLS_ONLY_KEY = "UseSpecifiedURLsOnly";
	private const string INCENTIVIZED_GIFT_TYPE_KEY = "IncentivizedGiftType";
	private const string INCENTIVIZED_GIFT_QUANTITY_KEY = "IncentivizedGiftQuantity";

	private const string DEFAULT_LANGUAGE = "English";

	public enum EPopupType
	{
		Invalid		= 0,
		Fullsize	= 1,
		Halves		= 2,
		Thirds		= 3,
		ThreeQuarters = 4
	}

	public class CQueuedCrossPromotion
	{
		public CQueuedCrossPromotion(CCrossPromoEventInfo oInfo, string sEvent)
		{
			CrossPromoInfo = oInfo;
			Event = sEvent;
		}

		public CCrossPromoEventInfo CrossPromoInfo { get; private set; }
		public string Event { get; private set; }
	}

	public class CCrossPromoInfo
	{
		public CCrossPromoInfo()
		{
		}

		public string Name { get; private set; }
		public List<CCrossPromoEventInfo> Events { get; private set; }

		public static CCrossPromoInfo Build(Hashtable oHashtable)
		{
			string sName = null;
			List<CCrossPromoEventInfo> oEvents = null;

			// Name
			if (!oHashtable.TryExtractValue(CROSS_PROMO_NAME_KEY, out sName))
			{
				return null;
			}

			// Events
			ArrayList oEventsArray = null;
			if (!oHashtable.TryExtractValue(EVENTS_KEY, out oEventsArray))
			{
				return null;
			}
			oEvents = new List<CCrossPromoEventInfo>();
			for (int i = 0; i < oEventsArray.Count; ++i)
			{
				Hashtable oEventHash = oEventsArray[i] as Hashtable;
				if (oEventHash == null)
				{
					return null;
				}
				CCrossPromoEventInfo oEvent = CCrossPromoEventInfo.Build(sName, oEventHash);
				if (oEvent == null)
				{
					return null;
				}
				oEvents.Add(oEvent);
			}

			CCrossPromoInfo oCrossPromo = new CCrossPromoInfo();
			oCrossPromo.Name = sName;
			oCrossPromo.Events = oEvents;
			return oCrossPromo;
		}
	}

	public class CCrossPromoEventInfo
	{
		private CCrossPromoEventInfo()
		{
		}

		public static CCrossPromoEventInfo Build(string sName, Hashtable oHashtable)
		{
			string sEventName = null;
			string sMapImage = null;
			EPopupType ePopupType = EPopupType.Invalid;
			string sPopupTitle = null;
			string sPopupText = null;
			List<CApp> oApps = null;

			// Event Name
			if (!oHashtable.TryExtractValue(EVENT_NAME_KEY, out sEventName))
			{
				return null;
			}

			// Map Image
			if (!oHashtable.TryExtractValue(MAP_ICON_KEY, out sMapImage) && sEventName == MAP_EVENT_NAME)
			{
				return null;
			}

			// Title text
			if (!TryExtractText(oHashtable, TITLE_TEXT_KEY, out sPopupTitle))
			{
				return null;
			}

			// Popup text
			if (!TryExtractText(oHashtable, TEXT_KEY, out sPopupText))
			{
				return null;
			}

			// Popup type
			ePopupType = ExtractPopupType(oHashtable);
			if (ePopupType == EPopupType.Invalid)
			{
				return null;
			}

			// Creatives
			ArrayList oCreativesArray = null;
			if (!oHashtable.TryExtractValue(CREATIVES_KEY, out oCreativesArray))
			{
				return null;
			}
			oApps = new List<CApp>();
			for (int i = 0; i < oCreativesArray.Count; ++i)
			{
				Hashtable oCreativeHash = oCreativesArray[i] as Hashtable;
				if (oCreativeHash == null)
				{
					return null;
				}
				CApp oApp = CApp.Build(oCreativeHash);
				if (oApp == null)
				{
					return null;
				}
				oApps.Add(oApp);
			}

			if (!ValidateNumberOfCreatives(oApps, ePopupType))
			{
				return null;
			}

			CCrossPromoEventInfo oCrossPromoEvent = new CCrossPromoEventInfo();
			oCrossPromoEvent.Name = sName;
			oCrossPromoEvent.EventName = sEventName;
			oCrossPromoEvent.MapImage = sMapImage;
			oCrossPromoEvent.PopupType = ePopupType;
			oCrossPromoEvent.PopupTitle = sPopupTitle;
			oCrossPromoEvent.PopupDescription = sPopupText;
			oCrossPromoEvent.Apps = oApps;

			return oCrossPromoEvent;
		}

		public string Name { get; private set; }
		public string EventName { get; private set; }
		public string MapImage { get; private set; }
		public EPopupType PopupType { get; private set; }
		public string PopupTitle { get; private set; }
		public string PopupDescription { get; private set; }
		public List<CApp> Apps { get; private set; }

		public void OnClick(string sEvent, CApp oApp)
		{
			PostAnalytics(sEvent, "click", oApp);
		}

		public void OnShown(string sEvent)
		{
			PostAnalytics(sEvent, "open");
		}

		public void OnCancel(string sEvent)
		{
			PostAnalytics(sEvent, "close");
		}

		private void PostAnalytics(string sEvent, string sAction, CApp oApp = null)
		{
			string sBundleIDS = string.Empty;

			// KA 
			SOList soList = new SOList();
			soList.Add("name", Name);
			soList.Add("number_of_apps", Apps.Count);
			for (int i = 0; i < Apps.Count; ++i)
			{
				string sBundleID = Apps[i].BundleID != null ? Apps[i].BundleID : "unknown";
				soList.Add("app" + i, sBundleID);
				sBundleIDS = sBundleID;
			}
			if (oApp != null)
			{
				string sBundleID = oApp.BundleID != null ? oApp.BundleID : "unknown";
				soList.Add("specific_app", sBundleID);
				sBundleIDS = sBundleIDS + (sBundleIDS.Length > 0 ? "_" : string.Empty) + sBundleID;
			}
			Analytics.LogEventUP("CrossPromo", sEvent, PopupType.ToString(), sAction, soList);

			// GA
			Analytics.TrackCount("cross_promo", 1, sEvent, sAction, PopupType.ToString(), Name, /* label */ sBundleIDS, null);
		}
	}

	public class CApp
	{
		public static CApp Build(Hashtable oHashtable)
		{
			string sDisplayName = null;
			string sDownloadImage = null;
			string sPlayImage = null;
			string sTrackingURL = null;
			string sBundleID = null;
			string sITunesAppStoreID = null;
			string sIncentivizedGiftType = null;
			int nIncentivizedGiftQuantity = 0;

			bool bCanLaunchApp = oHashtable.ExtractValue<Hashtable, bool>(CAN_LAUNCH_APP_KEY, false);
			bool bUseSpecifiedOnly = oHashtable.ExtractValue<Hashtable, bool>(USE_SPECIFIED_URLS_ONLY_KEY, true);

			// DisplayName
			if (!TryExtractText(oHashtable, DISPLAY_NAME_KEY, out sDisplayName))
			{
				return null;
			}
			// DownloadImage
			if (!TryExtractText(oHashtable, IMAGE_DOWNLOAD_KEY, out sDownloadImage))
			{
				return null;
			}
			// PlayImage
			if (!TryExtractText(oHashtable, IMAGE_PLAY_KEY, out sPlayImage))
			{
				return null;
			}
			// URL Google
			if (!oHashtable.TryExtractValue(TRACKING_URL_PLATFORM_KEY, out sTrackingURL))
			{
				if (bUseSpecifiedOnly)
				{
					return null;
				}
			}
			// BundleID
			if (!oHashtable.TryExtractValue(BUNDLE_ID_KEY, out sBundleID))
			{
				if (bCanLaunchApp)
				{
					return null;
				}
			}
			// If it is incentivized try to extract the gift identifier(UNITY-686). If this fails we just won't reward the user.
			if (bCanLaunchApp)
			{
				if (!oHashtable.TryExtractValue(INCENTIVIZED_GIFT_TYPE_KEY, out sIncentivizedGiftType) || !oHashtable.TryExtractValue(INCENTIVIZED_GIFT_QUANTITY_KEY, out nIncentivizedGiftQuantity))
				{
					sIncentivizedGiftType = null;
					nIncentivizedGiftQuantity = 0;
				}
			}

			CApp oApp = new CApp();
			oApp.DisplayName = sDisplayName;
			oApp.DownloadImage = sDownloadImage;
			oApp.PlayImage = sPlayImage;
			oApp.URL = sTrackingURL;
			oApp.BundleID = sBundleID;
			oApp.ITunesAppStoreID = sITunesAppStoreID;
			oApp.CanLaunchApp = bCanLaunchApp;
			oApp.UseTrackingURLsOnly = bUseSpecifiedOnly;
			oApp.IncentivizedGiftType = sIncentivizedGiftType;
			oApp.IncentivizedGiftQuantity = nIncentivizedGiftQuantity;

			oApp.PrefillPlaceholders();

			return oApp;
		}


		public string DisplayName { get; private set; }
		public string DownloadImage { get; private set; }
		public string PlayImage { get; private set; }
		public string URL { get; private set; }
		public string BundleID { get; private set; }
		public string ITunesAppStoreID { get; private set; }
		public bool CanLaunchApp { get; private set; }
		public bool UseTrackingURLsOnly { get; private set; }
		public string AppIdentifier { get; private set; }
		public string IncentivizedGiftType { get; private set; }
		public int IncentivizedGiftQuantity { get; private set; }

		public bool IsIncentivized()
		{
			return !string.IsNullOrEmpty(IncentivizedGiftType) && IncentivizedGiftQuantity > 0;
		}

		public bool HasAppInstalled()
		{
			return CrossPromotionApps.instance.HasAppInstalled(BundleID);
		}

		private bool TryLaunchApp(string sEvent)
		{
#if UNITY_ANDROID
			try
			{
				using (AndroidJavaClass oClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
				{
					using (AndroidJavaObject oActivity = oClass.GetStatic<AndroidJavaObject>("currentActivity"))
					{
						using (AndroidJavaObject oPackageManagerObject = oActivity.Call<AndroidJavaObject>("getPackageManager"))
						{
							// Launch the app
							AndroidJavaObject oLaunchIntent = null;
							try
							{
								oLaunchIntent = oPackageManagerObject.Call<AndroidJavaObject>("getLaunchIntentForPackage", BundleID);
							}
							catch (System.Exception) { }
							int FLAG_ACTIVITY_NEW_TASK = 0x10000000; // 268435456 = 0x10000000
							if (oLaunchIntent != null)
							{
								oLaunchIntent.Call<AndroidJavaObject>("addFlags", FLAG_ACTIVITY_NEW_TASK);
								oActivity.Call("startActivity", oLaunchIntent);
								return true;
							}
						}
					}
				}
			}
			catch (System.Exception) { }
#endif
			return false;
		}

		public void LaunchCrossPromotionApp(string sEvent)
		{
			// Try to launch the app if allowed
			if (!CanLaunchApp || !TryLaunchApp(sEvent))
			{
				// Open the URL instead
				OpenAppURL(sEvent);
			}
		}

		private void OpenAppURL(string sCampaign)
		{
			string sClickURL = URL;

			// Fill out missing ids in URL
			sClickURL = FillOutPlaceholders(sClickURL);

			// Default to non-tracking URL if tracking URL is missing
			if (string.IsNullOrEmpty(sClickURL) && !UseTrackingURLsOnly)
			{
				sClickURL = GetNonTrackingAppStoreURL();
			}

			// Open app URL
			if (!string.IsNullOrEmpty(sClickURL))
			{
				UnityEngine.Application.OpenURL(sClickURL);
			}
		}

		private string FillOutPlaceholders(string sURL)
		{
			if (string.IsNullOrEmpty(sURL))
			{ 
				return sURL;
			}

			if (!sURL.Contains("{IDFA}") && !sURL.Contains("{GAID}"))
			{
				return sURL;
			}

			List<KeyValuePair<string, string>> oParameters = new List<KeyValuePair<string, string>>();
			string sBaseURL = sURL;
			string sURI = sURL;
			int nParamStart = sURI.IndexOf("?");
			if (nParamStart >= 0 && nParamStart + 1 < sURI.Length)
			{
				sBaseURL = sURI.Substring(0, nParamStart);
				sURI = sURI.Substring(nParamStart + 1);
			}
			if (string.IsNullOrEmpty(sURI))
			{
				return sBaseURL;
			}

			// Extract parameters from URL
			string[] oParameterPairs = sURI.Split('&');
			foreach (string oParameterPair in oParameterPairs)
			{
				string[] oParameter = oParameterPair.Split('=');
				oParameters.Add(new KeyValuePair<string, string>(oParameter[0], oParameter[1]));
			}

			// Fill out specific ids
			List<KeyValuePair<string, string>> oSubstitutedParameters = new List<KeyValuePair<string, string>>();
			for (int i = 0; i < oParameters.Count; ++i)
			{
				KeyValuePair<string, string> oPair = oParameters[i];
				switch (oPair.Value)
				{
					case "{IDFA}":
						if (zApplication.IDFA != null)
						{
							oSubstitutedParameters.Add(new KeyValuePair<string, string>(oPair.Key, zApplication.IDFA));
						}
						break;
					case "{GAID}":
						{
							ZGooglePlayAdvertisingIdClient.Info oInfo = ZGooglePlayAdvertisingIdClient.AdvertisingIdInfo;
							if (oInfo != null && oInfo.IsValid && oInfo.IsGooglePlayServicesAvailable && !oInfo.IsLimitAdTrackingEnabled)
							{
								oSubstitutedParameters.Add(new KeyValuePair<string, string>(oPair.Key, oInfo.AdvertisingId));
							}
						}
						break;
					default:
						oSubstitutedParameters.Add(oPair);
						break;
				}
			}

			// Reconstruct URL
			for (int i = 0; i < oSubstitutedParameters.Count; ++i)
			{
				if (i == 0)
				{
					sBaseURL = sBaseURL + "?";
				}
				else
				{
					sBaseURL = sBaseURL + "&";
				}
				KeyValuePair<string, string> oPair = oSubstitutedParameters[i];
				sBaseURL = sBaseURL + (oPair.Key + '=' + oPair.Value);
			}

			return sBaseURL;
		}

		private string GetNonTrackingAppStoreURL()
		{
			string sClickURL = null;

#if UNITY_IPHONE
			sClickURL = "itms-apps://itunes.apple.com/app/id" + ITunesAppStoreID;
#elif UNITY_ANDROID
			sClickURL = "market://details?id=" + BundleID;
#endif

			return sClickURL;
		}

		private void PrefillPlaceholders()
		{
			if (URL != null && URL.Contains("{GAID}"))
			{
				ZGooglePlayAdvertisingIdClient.EnableGetAdvertisingInfoLoop();
			}
		}
	}

	// Localization support
	private static string GetLanguageKey()
	{
		string computerName = null;
		zApplication.instance.languages.TryGetValue(zApplication.instance.languageCode, out computerName);
		return computerName;
	}

	// Extract a localized string from a dictionary
	private static bool TryExtractText(Hashtable oHashtable, string sTextKey, out string sText)
	{
		sText = null;

		Hashtable oTextHash = null;
		if (!oHashtable.TryExtractValue(sTextKey, out oTextHash))
		{
			return false;
		}
		string sLanguageKey = GetLanguageKey();
		// Try current language
		if (!oTextHash.TryExtractValue(sLanguageKey, out sText))
		{
			// That didn't work, default to English
			if (sLanguageKey == DEFAULT_LANGUAGE)
			{
				return false;
			}
			if (!oTextHash.TryExtractValue(DEFAULT_LANGUAGE, out sText))
			{
				return false;
			}
		}

		return true;
	}
	//-----------------------------------------------

	[System.Diagnostics.Conditional("DEBUG")]
	private static void OnError(string sError)
	{
	}


	public static CrossPromotionApps instance { get; private set; }
	public CQueuedCrossPromotion QueuedCrossPromotion { get; private set; }

	public void ClearQueuedCrossPromotions()
	{
		QueuedCrossPromotion = null;
	}

	public CCrossPromoEventInfo GetCrossPromotionForEvent(string sEvent)
	{
		switch (sEvent)
		{
			// Map
			case MAP_EVENT_NAME:
				{
					int nMinLevelForCrossPromo = GameConfig.getValue("CrossPromotionAppFirstLevelShown_Map", 0);
					if (!zFriendFlixUser.hasProgressedToLevel(nMinLevelForCrossPromo))
					{
						return null;
					}
				}
				break;
			// Lives
			case OUT_OF_LIVES_EVENT_NAME:
				{
					int nMinLevelForCrossPromo = GameConfig.getValue("CrossPromotionAppFirstLevelShown_OutOfLives", 0);
					if (!zFriendFlixUser.hasProgressedToLevel(nMinLevelForCrossPromo))
					{
						return null;
					}
				}
				break;
		}

		CCrossPromoEventInfo oInfo = null;
		if (m_CrossPromotions.TryGetValue(sEvent, out oInfo))
		{
			if (IsReadyToShowCrossPromotion(oInfo, sEvent))
			{
				return oInfo;
			}
		}

		return null;
	}

	private bool IsReadyToShowCrossPromotion(CCrossPromoEventInfo oInfo, string sEvent)
	{
		if (sEvent == MAP_EVENT_NAME)
		{
			// Ensure the map picture is on disk
			if (!m_ImageCache.IsOnDisk(oInfo.MapImage))
			{
				return false;
			}
		}

		// Ensure the cross promotion app region is ready to be shown
		for (int i = 0; i < oInfo.Apps.Count; ++i)
		{
			if (!m_ImageCache.IsOnDisk(oInfo.Apps[i].PlayImage) ||
				!m_ImageCache.IsOnDisk(oInfo.Apps[i].DownloadImage))
			{
				return false;
			}
		}
		return true;
	}

	public Texture GetAppTexture(string sURL)
	{
		return m_ImageCache.Load(sURL);
	}

	private void Update()
	{
		m_ImageCache.Process();
	}

	private void OnContentPlacementEvent(ContentPlacementEvent e)
	{
		if (e.action == ContentPlacementEvent.EAction.Start)
		{
			CCrossPromoEventInfo oInfo = null;
			if (m_CrossPromotions.TryGetValue(e.placement, out oInfo))
			{
				QueuedCrossPromotion = new CQueuedCrossPromotion(oInfo, e.placement);
			}
		}
	}

	private void Build()
	{
		if (zApplication.instance.languageCode == null) // Hack to get around the languages not being loaded yet
		{
			return;
		}

		m_CrossPromotions.Clear();
		m_ImageCache.ClearInUse();
		Dictionary<string, string> oCrossPromotionConfigs = GameConfig.GetPrefixSet("CrossPromotionAppsDynamic");
		foreach (var oItem in oCrossPromotionConfigs)
		{
			Hashtable oHash = ZMiniJSON.Decode(oItem.Value, ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble) as Hashtable;
			if (oHash != null)
			{
				CCrossPromoInfo oCrossPromoInfo = CCrossPromoInfo.Build(oHash);
				if (oCrossPromoInfo != null)
				{
					int nNumEvents = oCrossPromoInfo.Events.Count;
					for (int eventIndex = 0; eventIndex < nNumEvents; ++eventIndex)
					{
						CCrossPromoEventInfo oEventInfo = oCrossPromoInfo.Events[eventIndex];
						if (!m_CrossPromotions.ContainsKey(oEventInfo.EventName))
						{
							m_CrossPromotions.Add(oEventInfo.EventName, oEventInfo);

							// Download images
							for (int appIndex = 0; appIndex < oEventInfo.Apps.Count; ++appIndex)
							{
								m_ImageCache.Download(oEventInfo.MapImage);
								m_ImageCache.SetImageInUse(oEventInfo.MapImage);
								m_ImageCache.Download(oEventInfo.Apps[appIndex].PlayImage);
								m_ImageCache.SetImageInUse(oEventInfo.Apps[appIndex].PlayImage);
								m_ImageCache.Download(oEventInfo.Apps[appIndex].DownloadImage);
								m_ImageCache.SetImageInUse(oEventInfo.Apps[appIndex].DownloadImage);
							}
						}
					}
				}
			}
		}
		m_ImageCache.CancelDownloadsNotInUse();
	}


	private static bool ValidateNumberOfCreatives(List<CApp> oApps, EPopupType ePopupType)
	{
		switch (ePopupType)
		{
		case EPopupType.Fullsize:
			return oApps.Count == 1;
		case EPopupType.Halves:
			return oApps.Count == 2;
		case EPopupType.Thirds:
			return oApps.Count == 3;
		case EPopupType.ThreeQuarters:
			return oApps.Count == 2;
		}
		return false;
	}

	private static EPopupType ExtractPopupType(Hashtable oHashtable)
	{
		string sPopupType = null;
		EPopupType ePopupType = EPopupType.Invalid;
		if (oHashtable.TryExtractValue(POPUP_TYPE_KEY, out sPopupType))
		{
			try
			{
				ePopupType = (EPopupType)Enum.Parse(typeof(EPopupType), sPopupType);
			}
			catch
			{
			}
		}
		return ePopupType;
	}


	////////////////////////////////////////
	// Incentivized
	////////////////////////////////////////

	private class IncentivizedCrossPromotionAppInfo
	{
		private static readonly string BUNDLE_ID_KEY = "BundleID";
		private static readonly string HAS_SHOWN_KEY = "Shown";
		private static readonly string HAS_GIVEN_KEY = "Given";
		private static readonly string GIFT_TYPE_KEY = "GiftType";
		private static readonly string GIFT_QUANTITY_KEY = "GiftQuantity";
		private static readonly string DISPLAY_NAME_KEY = "DisplayName";

		public IncentivizedCrossPromotionAppInfo(string sBundleID, string sGiftType, int nGiftQuantity, string sDisplayName)
		{
			BundleID = sBundleID;
			HasShownIncentive = false;
			HasGivenIncentive = false;
			GiftType = sGiftType;
			GiftQuantity = nGiftQuantity;
			DisplayName = sDisplayName;
		}

		public IncentivizedCrossPromotionAppInfo(Hashtable oHash)
		{
			BundleID = (string)oHash[BUNDLE_ID_KEY];
			HasShownIncentive = (bool)oHash[HAS_SHOWN_KEY];
			HasGivenIncentive = (bool)oHash[HAS_GIVEN_KEY];
			GiftType = (string)oHash[GIFT_TYPE_KEY];
			GiftQuantity = oHash.ExtractValue<Hashtable, int>(GIFT_QUANTITY_KEY, 0);
			DisplayName = (string)oHash[DISPLAY_NAME_KEY];
		}

		public string BundleID { get; private set; }
		public bool HasShownIncentive { get; set; }
		public bool HasGivenIncentive { get; set; }
		public string GiftType { get; set; }
		public int GiftQuantity { get; set; }
		public string DisplayName { get; set; }

		public Hashtable Serialize()
		{
			Hashtable oHash = new Hashtable();
			oHash.Add(BUNDLE_ID_KEY, BundleID);
			oHash.Add(HAS_SHOWN_KEY, HasShownIncentive);
			oHash.Add(HAS_GIVEN_KEY, HasGivenIncentive);
			oHash.Add(GIFT_TYPE_KEY, GiftType);
			oHash.Add(GIFT_QUANTITY_KEY, GiftQuantity);
			oHash.Add(DISPLAY_NAME_KEY, DisplayName);
			return oHash;
		}
	}

	private List<IncentivizedCrossPromotionAppInfo> m_IncentivizedAppInfo = new List<IncentivizedCrossPromotionAppInfo>();

	public bool HasGivenIncentiveForAppInstall(CApp oApp)
	{
		IncentivizedCrossPromotionAppInfo oInfo = FindIncentivizedAppInfo(oApp.BundleID);
		return oInfo != null && oInfo.HasGivenIncentive;
	}

	public void OnShownIncentiveForApp(CApp oApp)
	{
		IncentivizedCrossPromotionAppInfo oInfo = FindIncentivizedAppInfo(oApp.BundleID);
		if (oInfo == null)
		{
			oInfo = new IncentivizedCrossPromotionAppInfo(oApp.BundleID, oApp.IncentivizedGiftType, oApp.IncentivizedGiftQuantity, oApp.DisplayName);
			m_IncentivizedAppInfo.Add(oInfo);
		}

		if (!oInfo.HasShownIncentive)
		{
			oInfo.HasShownIncentive = true;

			SaveIncentivizedAppInfos();
		}
	}

	private bool HasAppInstalled(string sBundleID)
	{
#if UNITY_ANDROID
		using (AndroidJavaClass oClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject oActivity = oClass.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				using (AndroidJavaObject oPackageManagerObject = oActivity.Call<AndroidJavaObject>("getPackageManager"))
				{
					try
					{
						AndroidJavaObject oLaunchIntent = oPackageManagerObject.Call<AndroidJavaObject>("getLaunchIntentForPackage", sBundleID);
						return oLaunchIntent != null;
					}
					catch (System.Exception)
					{
					}
				}
			}
		}
#endif
		return false;
	}

	private void SaveIncentivizedAppInfos()
	{
		ArrayList oArray = new ArrayList();
		foreach (IncentivizedCrossPromotionAppInfo oInfo in m_IncentivizedAppInfo)
		{
			oArray.Add(oInfo.Serialize());
		}
		string sJSON = ZMiniJSON.Encode(oArray);
		if (sJSON != null)
		{
			LocalSaveData.setString("CrossPromotionAppIncentivationInfo_V2", sJSON);
			LocalSaveData.save();
		}
	}

	private void LoadIncentivizedAppInfos()
	{
		if (LocalSaveData.hasKey("CrossPromotionAppIncentivationInfo"))
		{
			LocalSaveData.deleteKey("CrossPromotionAppIncentivationInfo");
		}

		string sString = null;
		if (LocalSaveData.hasKey("CrossPromotionAppIncentivationInfo_V2"))
		{
			sString = LocalSaveData.getString("CrossPromotionAppIncentivationInfo_V2", null);
		}

		if (!string.IsNullOrEmpty(sString))
		{
			ArrayList oList = ZMiniJSON.Decode(sString, ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble) as ArrayList;
			if (oList != null)
			{
				foreach (Hashtable oHash in oList)
				{
					m_IncentivizedAppInfo.Add(new IncentivizedCrossPromotionAppInfo(oHash));
				}
			}
		}

		// Now iterate over all of the ones the user has actually shown. Test if they have received their reward or not, and if not then test if the app has been installed now.
		bool bShouldSave = false;
		foreach (IncentivizedCrossPromotionAppInfo oInfo in m_IncentivizedAppInfo)
		{
			if (oInfo.HasShownIncentive && !oInfo.HasGivenIncentive)
			{
				if (HasAppInstalled(oInfo.BundleID))
				{
					// Pay it out
					string sDescription = UIGlobal.Localize("#CrossPromotionApp_Reward_Desc", oInfo.DisplayName);
					zCrazyKitchenCredits.Credit oCredit = new zCrazyKitchenCredits.Credit(oInfo.GiftType, oInfo.GiftQuantity, sDescription, "none");
					zCrazyKitchenCredits.instance.AddCredit(oCredit);

					// Mark it as given
					oInfo.HasGivenIncentive = true;

					bShouldSave = true;
				}
			}
		}

		if (bShouldSave)
		{
			SaveIncentivizedAppInfos();
		}
	}

	private void OnGameConfigUpdatedEvent(GameConfigUpdatedEvent oEvent)
	{
		Build();
	}

	private void Start()
	{
		GameConfig.ExecuteAfterLoad(LoadIncentivizedAppInfos);
	}

	private void OnEnable()
	{
		instance = this;

		m_EventBank = new ZEventBank
		(
			ZEventBank.Listener<GameConfigUpdatedEvent>(OnGameConfigUpdatedEvent),
			ZEventBank.Listener<ContentPlacementEvent>(OnContentPlacementEvent)
		);
	}

	private void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	private ZEventBank m_EventBank;

	private Dictionary<string, CCrossPromoEventInfo> m_CrossPromotions = new Dictionary<string, CCrossPromoEventInfo>();

	private ImageCache m_ImageCache = new ImageCache();

	private IncentivizedCrossPromotionAppInfo FindIncentivizedAppInfo(string sBundleID)
	{
		foreach (IncentivizedCrossPromotionAppInfo oInfo in m_IncentivizedAppInfo)
		{
			if (oInfo.BundleID == sBundleID)
			{
				return oInfo;
			}
		}
		return null;
	}

	//////////////////////////////////////
	// Image Caching
	//////////////////////////////////////

	private class ImageCache
	{
		private const string DIR = "CKCrossPromo";

		private const long MAX_CACHE_SIZE = 10485760; // 10Mb

		private List<string> m_InUseImages = new List<string>();

		public ImageCache()
		{
		}
		//--------------------

		public string GetDirectory()
		{
			return Path.Combine(UnityEngine.Application.persistentDataPath, DIR);
		}

		public void Process()
		{
			for (int i = m_Downloads.Count - 1; i >= 0; --i)
			{
				ImageDownloadEntry oEntry = m_Downloads[i];
				if (oEntry.Downloader == null || !oEntry.IsDownloading)
				{
					oEntry.NextAttemptDelay -= UnityEngine.Time.deltaTime;
					if (oEntry.NextAttemptDelay < 0)
					{
						oEntry.IsDownloading = true;
						oEntry.Downloader = new UnityEngine.WWW(oEntry.URL);
					}
				}
				else if (oEntry.IsDownloading && oEntry.Downloader.isDone)
				{
					oEntry.IsDownloading = false;
					if (string.IsNullOrEmpty(oEntry.Downloader.error))
					{
						MakeRoomInCacheIfNecessary();

						PhotoUtils.saveTexture(oEntry.Downloader.texture, GetFullPath(oEntry.URL));
						m_Downloads.RemoveAt(i);
					}
					else
					{
						oEntry.Downloader = null;
						oEntry.NextAttemptDelay = 15f;
					}
				}
			}
		}

		public void ClearInUse()
		{
			m_InUseImages.Clear();
		}

		public void SetImageInUse(string sURL)
		{
			if (string.IsNullOrEmpty(sURL))
			{
				return;
			}

			string sFullPath = GetFullPath(sURL);
			if (!m_InUseImages.Contains(sFullPath))
			{
				m_InUseImages.Add(sFullPath);
			}
		}

		public void Download(string sURL)
		{
			if (string.IsNullOrEmpty(sURL))
			{
				return;
			}

			if (IsOnDisk(sURL))
			{
				return;
			}

			for (int i = 0; i < m_Downloads.Count; ++i)
			{
				if (m_Downloads[i].URL == sURL)
				{
					return;
				}
			}

			ImageDownloadEntry oEntry = new ImageDownloadEntry();
			oEntry.URL = sURL;
			m_Downloads.Add(oEntry);
		}

		public void CancelDownload(string sURL)
		{
			for (int i = 0; i < m_Downloads.Count; ++i)
			{
				if (m_Downloads[i].URL == sURL)
				{
					m_Downloads[i].IsCanceled = true;
				}
			}
		}

		public void CancelDownloadsNotInUse()
		{
			for (int i = 0; i < m_Downloads.Count; ++i)
			{
				if (!m_InUseImages.Contains(m_Downloads[i].URL))
				{
					m_Downloads[i].IsCanceled = true;
				}
			}
		}

		public bool IsOnDisk(string sURL)
		{
			string sFullPath = GetFullPath(sURL);
			return PhotoUtils.IsImageLocallyStored(sFullPath);
		}

		public UnityEngine.Texture Load(string sURL)
		{
			return PhotoUtils.loadTexture(GetFullPath(sURL));
		}

		//------------------

		private string GetFileName(string sURL)
		{
			return sURL.Replace("://", "_").Replace("/", "_");
		}

		private string GetFullPath(string sURL)
		{
			return Path.Combine(GetDirectory(), GetFileName(sURL));
		}

		private void MakeRoomInCacheIfNecessary()
		{
			// If we don't exist, we don't need to make room.
			if (!Directory.Exists(GetDirectory()))
			{
				return;
			}

			// Generate the list of files
			string[] oFiles = Directory.GetFiles(GetDirectory());
			if (oFiles == null || oFiles.Length < 1)
			{
				return; // no files to delete
			}
			FileInfo[] oFileInfos = new FileInfo[oFiles.Length];
			for (int i = 0; i < oFiles.Length; ++i)
			{
				oFileInfos[i] = new FileInfo(oFiles[i]);
			}

			// Verify if we should delete anything more
			long nCacheSize = 0;
			for (int i = 0; i < oFileInfos.Length; ++i)
			{
				nCacheSize += oFileInfos[i].Length;
			}
			if (nCacheSize < MAX_CACHE_SIZE)
			{
				return;
			}

			// Sort files by last access time
			System.Array.Sort(oFileInfos, CompareFiles);

			// Delete until we loose enough volume
			for (int i = 0; i < oFileInfos.Length && nCacheSize > MAX_CACHE_SIZE; ++i)
			{
				if (!m_InUseImages.Contains(oFileInfos[i].FullName))
				{
					nCacheSize -= oFileInfos[i].Length;
					File.Delete(oFileInfos[i].FullName);
				}
			}
		}

		private int CompareFiles(FileInfo f1, FileInfo f2)
		{
			if (f1.LastAccessTime < f2.LastAccessTime)
			{
				return -1;
			}
			else if (f1.LastAccessTime > f2.LastAccessTime)
			{
				return 1;
			}
			return 0;
		}

		private List<ImageDownloadEntry> m_Downloads = new List<ImageDownloadEntry>();

		private class ImageDownloadEntry
		{
			public ImageDownloadEntry()
			{
			}
			//-----------------

			public string URL { get; set; }
			public UnityEngine.WWW Downloader { get; set; }
			public bool IsDownloading { get; set; }
			public float NextAttemptDelay { get; set; }
			public bool IsCanceled { get; set; }
		}
	}
	//-----------------------
}
