/*
 * A Unity component serves as the app-wide singleton, tracking launch, lifecycle and per-frame
 * state. Awake registers the instance and a thread-error handler, then defers LocalLoad until
 * GameConfig has loaded. LocalLoad runs the stored-data migrations in AppVersionCheck, picks a
 * language and fonts from the system language, counts launches, probes device memory and texture
 * limits, and fills the debug menu. Each Update records real time, frame time and a smoothed delta
 * time that can switch the app into low-performance mode and halve the screen resolution, then
 * raises any pending save or corruption dialog. Pause, focus and quit callbacks flush player prefs
 * and raise app events, and the build type is decided once IAP store info arrives.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

public class zApplication : MonoBehaviour
{
	/// <summary>
	/// Maps language codes to the names assigned to Localization.language in setupLanguage. Only
	/// codes listed here change the localization and fonts; other codes still set languageCode and
	/// locale.
	/// </summary>
	public readonly Dictionary<string, string> languages = new Dictionary<string, string>
	{
		{ "en", "English" },
		{ "fr", "French" },
		{ "de", "German" },
		{ "it", "Italian" },
		{ "ja", "Japanese" },
		{ "ko", "Korean" },
		{ "es", "Spanish" },
		{ "zh-Hans", "Simplified_Chinese" },
		{ "zh-Hant", "Traditional_Chinese" },
        { "pt", "Portuguese" },
        { "ru", "Russian" }
	};

    /// <summary>
    /// Used by LocalLoad when neither the Chinese check nor any association produced a code.
    /// </summary>
    private static readonly string DEFAULT_LANGUAGE_CODE = "en";

    /// <summary>
    /// Set in Awake. The static debug-menu delegates and BuildTypeEvent read it, so they depend on
    /// Awake having run.
    /// </summary>
    public static zApplication instance { get; set; }

	public static bool IsQuitting { get; private set; }
	public static float AppTime { get; private set; }
	public static float FrameTime { get; private set; }
	public static float FrameRate { get; private set; }
	public static bool IsHalfResScreen { get; set; }
	public static bool IsLowPerformance { get; set; }

	public const int THEME_HOLO_DARK = 2;
	public const int THEME_HOLO_LIGHT = 3;

    /// <summary>
    /// Filled on the first read of deviceID and never cleared, so later reads skip the plugin call.
    /// </summary>
    private static string ms_sCachedDeviceID;
    public static string deviceID
    {
        get
        {
            // Because the null check runs before the fallback, a rejected Android ID is replaced
            // before caching. The cache therefore holds the generated ID, not the rejected value.
            if (ms_sCachedDeviceID == null)
            {
                ms_sCachedDeviceID = RenrobexPlugin.GetAndroidID();
                // An empty Android ID and this specific value are both rejected, and a generated
                // per-install ID from WelmeRa.PlayerPrefs is used in their place.
                if (string.IsNullOrEmpty(ms_sCachedDeviceID) || ms_sCachedDeviceID == "9774d56d682e549c")
                    ms_sCachedDeviceID = WelmeRa.PlayerPrefs.GetOrGenerateUniqueUserID();
            }
            return ms_sCachedDeviceID;
        }
    }

    public static bool ms_bPlayerPrefsBootFlow = false;

	public string m_AppStoreLink;
	public string m_iTunesAppStoreId;

    public UIFont m_FontDefault;
    public UIFont m_FontItalic;
    public UIFont m_FontLuckiestGuy;

    /// <summary>
    /// Set by ShowSaveGameError and reset by ShowErrorDialogs when its dialog is raised.
    /// </summary>
    static bool ms_bSaveGameError = false;
    static bool ms_bSaveGameDiskFull = false;
    static bool ms_bDiskFull = false;

    /// <summary>
    /// Filled from serialized data. LocalLoad uses the last entry whose languages contain the
    /// system language. When locale is still null, setupLanguage needs at least one entry because
    /// it reads index 0.
    /// </summary>
    public List<LanguageAssociations> m_LanguageAssociations;

    private ZEventBank m_EventBank;

    public bool m_bFocusStatus { get; private set; }
	public string languageCode { get; private set; }
	public string locale { get; private set; }

    /// <summary>
    /// Starts at about 1/60 second, the delta time at 60 fps, so the moving average in
    /// UpdateFrameTime begins near a normal frame instead of zero.
    /// </summary>
    static float m_fAverageDeltaTime = 0.0166666675f;
    
	[Serializable]
	public class LanguageAssociations
	{
		public string m_Code;
		public string m_Locale;
		public SystemLanguage[] m_Languages;
	}

	/// <summary>
	/// Zero means not yet computed. A version string that parses to 0 is parsed again on every
	/// read.
	/// </summary>
	static double m_fVersion = 0;
    public static double versionNumber
	{ 
        get
        {
            if (m_fVersion == 0)
            {
                string sVersion = getVersion();
                // Unparseable versions fall back to 9999.9. That value is above 100, so
                // OnIAPHasStoreInfoEvent would then pick the test build type.
                m_fVersion = zApplication.ConvertVersionNumber(sVersion, 9999.9);
            }
            return m_fVersion;
        }
        private set { m_fVersion = value; }
    }

    public static string getVersion()
    {
        return TrackedBundleVersion.version;
    }

	void OnEnable()
	{
		// The bank holds the IAP store-info listener while enabled, and OnDisable removes it.
		m_EventBank = new ZEventBank(ZEventBank.Listener<IAPHasStoreInfoEvent>(OnIAPHasStoreInfoEvent));
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	void Awake()
    {
		instance = this;
        ErrorHandler.ThreadHandlers += HandleThreadError;
		m_bFocusStatus = true;
        // LocalLoad and the DeviceSetup it calls read GameConfig values, so they wait for the
        // config to load.
        GameConfig.ExecuteAfterLoad(LocalLoad);
	}

    void LocalLoad()
	{
		DontDestroyOnLoad(gameObject);
        WelmeRa.PlayerPrefs.onAppLaunched();
        // Runs before language setup and the launch counter, so migrations see the data as the
        // previous version left it.
        AppVersionCheck();
		string strLanguageCode = null;

		if (Application.systemLanguage == SystemLanguage.ChineseSimplified)
		{
		    // The platform locale is cut to the length of "zh-Hans" (seven characters). Exact Hong
		    // Kong and Taiwan codes map to traditional Chinese, and anything unrecognised maps to
		    // simplified.
		    string stCode = StringUtils.Truncate(RenrobexPlugin.GetLocale(), "zh-Hans".Length);

		    switch (stCode)
		    {
                case "zh-Hans":
                case "zh-Hant":
		            strLanguageCode = stCode;
		            break;
                case "zh_HK":
                case "zh_TW":
                    strLanguageCode = "zh-Hant";
                    break;
                default:
                    strLanguageCode = "zh-Hans";
                    break;
		    }
		}

		// The loop does not break, so the last matching association wins. A matching entry also
		// overrides the Chinese choice made above.
		foreach (var association in m_LanguageAssociations)
		{
            if (Array.IndexOf(association.m_Languages, Application.systemLanguage) > -1)
            {
                strLanguageCode = association.m_Code;
            }
		}
        strLanguageCode = strLanguageCode ?? DEFAULT_LANGUAGE_CODE;

		setupLanguage(strLanguageCode);

		// Adds one to the counter that appLaunchedCount reads.
		LocalSaveData.addInt("AppLaunchedCount", 1);
		ZEventSystem.Raise(new ApplicationLaunchedEvent());
		zHelpshift.Init();
		zHelpshift.OnAppLaunched();

		DeviceSetup();

        // Written only on the first launch, in round-trip "o" format, and kept after that.
        if (!LocalSaveData.hasKey("FirstLaunchTime"))
            LocalSaveData.setDate("FirstLaunchTime", DateTime.UtcNow, "o");

        GameMetaPlatform.instance.Setup();

		// Uses the light theme constant defined above for native alert dialogs.
		Prime31.EtceteraAndroid.setAlertDialogTheme(zApplication.THEME_HOLO_LIGHT);

		AddDebugMenuItems();
	}

    /// <summary>
    /// Every language action calls instance.setupLanguage, so these entries only work once Awake
    /// has set instance.
    /// </summary>
    private static void AddDebugMenuItems()
    {
        DebugMenu.AddAction("Localization/English", delegate(int n)
            {
                instance.setupLanguage("en");
            });

        DebugMenu.AddAction("Localization/French", delegate(int n)
        {
            instance.setupLanguage("fr");
        });

        DebugMenu.AddAction("Localization/German", delegate(int n)
        {
            instance.setupLanguage("de");
        });

        DebugMenu.AddAction("Localization/Italian", delegate(int n)
        {
            instance.setupLanguage("it");
        });

        DebugMenu.AddAction("Localization/Japanese", delegate(int n)
        {
            instance.setupLanguage("ja");
        });

        DebugMenu.AddAction("Localization/Korean", delegate(int n)
        {
            instance.setupLanguage("ko");
        });

        DebugMenu.AddAction("Localization/SimplifiedChinese", delegate(int n)
        {
            instance.setupLanguage("zh-Hans");
        });

        DebugMenu.AddAction("Localization/Spanish", delegate(int n)
        {
            instance.setupLanguage("es");
        });

        DebugMenu.AddAction("Localization/TraditionalChinese", delegate(int n)
        {
            instance.setupLanguage("zh-Hant");
        });

        DebugMenu.AddAction("Localization/Dutch", delegate(int n)
        {
            // "nl" has no entry in languages. This action changes languageCode and possibly
            // locale, but not Localization.language or the fonts.
            instance.setupLanguage("nl");
        });

        DebugMenu.AddAction("Localization/Portuguese", delegate(int n)
        {
            instance.setupLanguage("pt");
        });

        DebugMenu.AddAction("Localization/Russian", delegate(int n)
        {
            instance.setupLanguage("ru");
        });

        // The toggle overrides the flag DeviceSetup computed. Because DeviceSetup uses |=, a true
        // value set before it runs stays true.
        DebugMenu.AddBool("Device/LowMemorySetup", isLowMemoryDevice, delegate(bool b)
            {
                isLowMemoryDevice = b;
            });

        DebugMenu.AddBool("Device/HalfResScreen", IsHalfResScreen);
        DebugMenu.AddBool("Device/LowPerformance", IsLowPerformance);

        // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, giving 32 or 64.
        int bitCount = IntPtr.Size * 8;

        DebugMenu.AddAction("Device/Exception", ForceException);

        // These entries have no callback. They only display device details as menu labels.
        DebugMenu.AddAction("Device/" + deviceID);
		DebugMenu.AddAction("Device/" + SystemInfo.deviceName);
		DebugMenu.AddAction("Device/" + SystemInfo.deviceModel);
		DebugMenu.AddAction("Device/" + SystemInfo.deviceType);
		DebugMenu.AddAction("Device/" + SystemInfo.operatingSystem);
		DebugMenu.AddAction("Device/CPU: " + bitCount + "-bit");
		DebugMenu.AddAction("Device/CPU Mem: " + SystemInfo.systemMemorySize + " MB");
        DebugMenu.AddAction("Device/Web cams", debugWebCamsInfo);
    }

    public void setupLanguage(string slanguageCode)
	{
        // The first association's locale is the default only when no locale has been set. After
        // that, a code with no association keeps the previous locale; for example, "xx" after "fr"
        // keeps the French locale.
        locale = locale ?? m_LanguageAssociations[0].m_Locale;
        foreach (LanguageAssociations assoc in m_LanguageAssociations)
        {
            if (assoc.m_Code == slanguageCode)
            {
                locale = assoc.m_Locale;
                break;
            }
        }

        // Tracked before languageCode changes.
        Analytics.TrackLanguageChange();

		this.languageCode = slanguageCode;

		if (this.languages.ContainsKey(slanguageCode))
		{
			Localization.language = this.languages[slanguageCode];

            UpdateFonts(slanguageCode);
		}

		// Passed on even when the code is not in languages.
		ZHockeyApp.LanguageCode = languageCode;
    }

    void UpdateFonts(string slanguageCode)
    {
        UIFont dynamicFont = null;
        UIFont dynamicFontItalic = null;
        UIFont dynamicFontLuckiestGuy = null;

        // The Latin-script codes clear the font replacements. Chinese, Korean, Japanese and
        // Russian point all three fonts at one dynamic font. Any other code also ends with null
        // replacements, because the locals start null.
        switch (slanguageCode)
        {
            case "en":
            case "fr":
            case "de":
            case "it":
            case "es":
            case "nl":
            case "pt":
                dynamicFont = dynamicFontItalic = dynamicFontLuckiestGuy = null;
                break;

            case "zh-Hans":
            case "zh-Hant":
            case "ko":
            case "ja":
            case "ru":
                dynamicFont = LoadFont("Fonts/dynamic_font");
                dynamicFontItalic = dynamicFont;
                dynamicFontLuckiestGuy = dynamicFont;
                break;
        }

        // All three UIFont fields must be assigned, or these assignments throw.
        m_FontDefault.replacement = dynamicFont;
        m_FontItalic.replacement = dynamicFontItalic;
        m_FontLuckiestGuy.replacement = dynamicFontLuckiestGuy;
    }

    /// <summary>
    /// Returns null when the resource is missing or has no UIFont component. The explicit cast
    /// throws if the resource exists but is not a GameObject.
    /// </summary>
    private UIFont LoadFont(string sPath)
    {
        UIFont foundFont = null;
        GameObject fontObject = (GameObject)Resources.Load(sPath);
        if (fontObject != null)
        {
            foundFont = fontObject.GetComponent<UIFont>();
        }
        return foundFont;
    }

    public int appLaunchedCount
    {
        get { return LocalSaveData.getInt("AppLaunchedCount", 0);}
    }

    public static double ConvertVersionNumber(string sVersion, double dDefault)
    {
        // Keeps digits and only the first dot. For example, "2.10.5" becomes "2.105" (2.105), "v3"
        // becomes "3", and "" fails to parse and returns dDefault.
        bool bFoundDecimal = false;
        StringBuilder fixedVersionString = new StringBuilder();
        foreach(char c in sVersion)
        {
            if (!bFoundDecimal && c == '.')
            {
                bFoundDecimal = true;
                fixedVersionString.Append(c);
            }
            else if (char.IsDigit(c))
            {
                fixedVersionString.Append(c);
            }
        }
        double dVersionNumber;

        if (double.TryParse(fixedVersionString.ToString(), out dVersionNumber))
        {
           return dVersionNumber;
        }
        return dDefault;
    }

    void OnApplicationQuit()
	{
		// Set before the quit event is raised, so listeners can already see it.
		IsQuitting = true;
		ZEventSystem.Raise(new ApplicationQuitEvent());

        // Prefs are flushed before the quit notification and the user logout.
        WelmeRa.PlayerPrefs.immediateFlush();
        WelmeRa.PlayerPrefs.onAppQuit();
        zCurrentUser.instance.LogOutFromParse();
	}

	void OnApplicationFocus(bool bFocusStatus)
	{
		m_bFocusStatus = bFocusStatus;
	}

	/// <summary>
	/// Null until the first callback, so the first pause state always passes the duplicate check. A
	/// repeated call with the same value is ignored.
	/// </summary>
	private bool? m_bPaused = null;
	void OnApplicationPause(bool bPause)
	{
		if (m_bPaused.HasValue && m_bPaused.Value == bPause) return;
		m_bPaused = bPause;

		ZEventSystem.Raise(new ApplicationPauseEvent(bPause));

		// On pause, queued tracking is sent and prefs are written at once, since a paused Android
		// app can be stopped without further callbacks.
		if (bPause)
		{
			var trackPackage = zpackages.Track;
			if (trackPackage != null)
				trackPackage.BatchedService.SendImmediately();
            WelmeRa.PlayerPrefs.immediateFlush();
		}

		WelmeRa.PlayerPrefs.onAppPaused(bPause);
	}

    private void DeviceSetup()
    {
        int systemMemorySize = SystemInfo.systemMemorySize;
        // Memory is in MB, with GameConfig defaults of 900 and 250. For example, 768 MB marks low
        // memory but not low resolution. The |= operator never clears a flag that is already true.
        isLowMemoryDevice |= systemMemorySize < GameConfig.getValue("AndroidLowMemory", 900);
        isLowResDevice |= systemMemorySize < GameConfig.getValue("AndroidLowResolution", 250);
        // Android-only, because GetMaxTextureSize goes through AndroidJavaClass.
        maxTextureSize = GetMaxTextureSize();
        Game.SetQuality(Game.eQuality.auto, true);
    }

    public static bool isLowMemoryDevice { get; private set; }
    public static bool isLowResDevice { get; private set; }
    public static bool shouldDownRezPhotos { get; private set; }

    public static int maxTextureSize { get; private set; }

    public static int GetMaxTextureSize()
    {
        // Calls GLES20.glGetIntegerv through JNI with a one-int IntBuffer and returns the value
        // written to index 0.
        using (AndroidJavaClass cls_GLES20 = new AndroidJavaClass("android.opengl.GLES20"))
        using (AndroidJavaClass cls_IntBuffer = new AndroidJavaClass("java.nio.IntBuffer"))
        {
            var intBuffer = cls_IntBuffer.CallStatic<AndroidJavaObject>("allocate", 1);
            int GL_MAX_TEXTURE_SIZE = cls_GLES20.GetStatic<int>("GL_MAX_TEXTURE_SIZE");
            cls_GLES20.CallStatic("glGetIntegerv", GL_MAX_TEXTURE_SIZE, intBuffer);
            return intBuffer.Call<int>("get", 0);
        }
    }

    void AppVersionCheck()
    {
        // "no data" marks a first install, since no version has been saved yet.
        string savedVersion = LocalSaveData.getString("AppVersion", "no data");
        string currentVersion = TrackedBundleVersion.version;
        bool bHasBeenUpgraded = LocalSaveData.getBool("HasCorrectedListIntProblem", false);

        // Any difference in the version string, including a downgrade, runs this branch once.
        // AppVersion is updated at the end.
        if (String.Compare(currentVersion, savedVersion) != 0)
        {
            string sData = string.Format("old->{0} new->{1}", savedVersion, currentVersion);
            ZSplunk.Event("VersionChange", sData);
            // InstallID is recorded only on upgrades from a saved version and only if it is
            // missing.
            if (savedVersion != "no data" && LocalSaveData.hasKey("InstallID") == false)
            {
                LocalSaveData.setString("InstallID", deviceID);
            }
            if (savedVersion == "no data")
            {
                LocalSaveData.setDate("LatestInstallDate", System.DateTime.UtcNow, "o");
            }
            // ToList copies the matching keys first, so removing them does not change the
            // collection being enumerated.
            foreach (string sKey in WelmeRa.PlayerPrefs.GetKeys().Where(k => k.StartsWith("MPNT") || k.StartsWith("QEvents")).ToList())
            {
                WelmeRa.PlayerPrefs.Remove(sKey);
            }
        }
        //List<int> fix
        if (!bHasBeenUpgraded)
        {
            // The flag is set before the copy. Each listed key is copied from its bare name to the
            // "zCurrentUser/" rooted key, and the bare key is left in place.
            LocalSaveData.setBool("HasCorrectedListIntProblem", true);
            string[] sIntKeysToCorrect = zFriendFlixUser.instance.m_ListIntKeys.ToArray();
            string sRootKey = "zCurrentUser/";
            foreach (string key in sIntKeysToCorrect)
            {
                string sKeyInPrefs = zUser.getUserDataKey(sRootKey, key);
                if (WelmeRa.PlayerPrefs.HasKey(key))
                {
                    string sListString = WelmeRa.PlayerPrefs.GetString(key);
                    WelmeRa.PlayerPrefs.SetString(sKeyInPrefs, sListString);
                }
            }
        }

        //Golden hearts upgrade to be related to sync time
        if (!LocalSaveData.getBool("HasGoldenHeartsBeenConvertedToSync", false))
        {
            // The local start date is read as local time and stored in UTC under the synced key.
            // The local key is removed, and the server key is blanked rather than removed.
            if (!string.IsNullOrEmpty(zCurrentUser.instance.getString("GoldenHeartStartDate", string.Empty)))
            {
                DateTime goldenHeartStartDate = zCurrentUser.instance.getDate("GoldenHeartStartDate",
                                                        FBUtil.GetDateFormat(), DateTime.Now,
                                                        UserDataStore.Local);
                DateTime utcStartTime = goldenHeartStartDate.ToUniversalTime();

                zCurrentUser.instance.setString("SyncedGoldenHeartStartDate", NetworkTime.DateTimeToString(utcStartTime), UserDataStore.Local);
                zCurrentUser.instance.remove("GoldenHeartStartDate", UserDataStore.Local);

                if (zCurrentUser.instance.hasKey("GoldenHeartStartDate", UserDataStore.Server))
                {
                    zCurrentUser.instance.setString("GoldenHeartStartDate", string.Empty, UserDataStore.Server);
                }
            }

            // Duration here is in days. For example, 2 days adds BypassViralGates and stores 2 *
            // FBUtil.HOURS_IN_A_DAY hours. Setting the flag at the end makes the next block skip
            // this data.
            if (zCurrentUser.instance.hasKey("GoldenHeartDuration", UserDataStore.LocalAndServer))
            {
                int iDuration = zCurrentUser.instance.getInt("GoldenHeartDuration", 0, UserDataStore.LocalAndServer);

                var property = new List<zFriendFlixUser.GoldenHeartProperty>();
                property.Add(zFriendFlixUser.GoldenHeartProperty.UnlimitedLives);
                property.Add(zFriendFlixUser.GoldenHeartProperty.AtLeastOneDayLong);
                if (iDuration > 1)
                {
                    property.Add(zFriendFlixUser.GoldenHeartProperty.BypassViralGates);
                }

                zFriendFlixUser.SetGoldenHeartPropertyMask(zCurrentUser.instance, property);

                iDuration *= FBUtil.HOURS_IN_A_DAY;
                zCurrentUser.instance.setInt("SyncedGoldenHeartDurationHours", iDuration, UserDataStore.LocalAndServer);

                zCurrentUser.instance.remove("GoldenHeartDuration", UserDataStore.Local);
                if (zCurrentUser.instance.hasKey("GoldenHeartDuration", UserDataStore.Server))
                {
                    zCurrentUser.instance.setString("GoldenHeartDuration", string.Empty, UserDataStore.Server);
                }

                LocalSaveData.setBool("HasGoldenHeartsAllowedMultipleAbilities", true);
            }

            LocalSaveData.setBool("HasGoldenHeartsBeenConvertedToSync", true);
        }

        // Converts a day-based SyncedGoldenHeartDuration left by an earlier conversion into hours
        // with the same property mask. The flag is set even when the key is absent, so this runs
        // at most once.
        if (!LocalSaveData.getBool("HasGoldenHeartsAllowedMultipleAbilities", false))
        {
            if (zCurrentUser.instance.hasKey("SyncedGoldenHeartDuration", UserDataStore.LocalAndServer))
            {
                int duration = zCurrentUser.instance.getInt("SyncedGoldenHeartDuration", 0, UserDataStore.LocalAndServer);

                var property = new List<zFriendFlixUser.GoldenHeartProperty>();
                property.Add(zFriendFlixUser.GoldenHeartProperty.UnlimitedLives);
                property.Add(zFriendFlixUser.GoldenHeartProperty.AtLeastOneDayLong);
                if (duration > 1)
                {
                    property.Add(zFriendFlixUser.GoldenHeartProperty.BypassViralGates);
                }
                zFriendFlixUser.SetGoldenHeartPropertyMask(zCurrentUser.instance, property);


                duration *= FBUtil.HOURS_IN_A_DAY;
                zCurrentUser.instance.setInt("SyncedGoldenHeartDurationHours", duration, UserDataStore.LocalAndServer);
                zCurrentUser.instance.remove("SyncedGoldenHeartDuration", UserDataStore.Local);
            }
            LocalSaveData.setBool("HasGoldenHeartsAllowedMultipleAbilities", true);
        }

        // The single legacy notification flag becomes three per-type flags. Only flags not already
        // present are filled, then the legacy local key is dropped.
        if (zCurrentUser.instance.hasKey("EnableLocalNotifications", UserDataStore.Local))
        {
            bool notificationStatus = zCurrentUser.instance.getBool("EnableLocalNotifications", true, UserDataStore.LocalAndServer);

            string[] sKeys = new string[3] 
            {
                "EnableLocalNotifications_LivesRefilled"
                , "EnableLocalNotifications_NextDailyReward"
                , "EnableLocalNotifications_NextQuest"
            };

            foreach (var item in sKeys)
            {
                if (!zCurrentUser.instance.hasKey(item, UserDataStore.LocalAndServer))
                    zCurrentUser.instance.setBool(item, notificationStatus, UserDataStore.LocalAndServer);
            }

            zCurrentUser.instance.remove("EnableLocalNotifications", UserDataStore.Local);
        }

        // AppVersion is written last. If an earlier step throws, the version-change branch runs
        // again on the next launch.
        LocalSaveData.setString("AppVersion", currentVersion);
        LocalSaveData.save();
    }

    public enum BuildType
    {
        /// <summary>
        /// The default value until OnIAPHasStoreInfoEvent sets a build type.
        /// </summary>
        invalid,
        dev,
        test,
        live,
        liveNoIAP
    }

    public BuildType buildType { get; private set; }

    public class BuildTypeEvent : ZGameEvent
    {
        /// <summary>
        /// Reads instance.buildType when accessed, not when the event is raised.
        /// </summary>
        public BuildType buildType
        {
            get { return instance.buildType; }
        }
    }

    void OnIAPHasStoreInfoEvent(IAPHasStoreInfoEvent e)
    {
        // Versions above 100 are treated as test builds; 101.0 and the 9999.9 fallback both
        // qualify. Otherwise, for example 1.23, the build is live or liveNoIAP depending on
        // appStoreExists.
        if (versionNumber > 100)
        {
            buildType = BuildType.test;
        }
        else
        {
            buildType = IAPManager.instance.appStoreExists ? BuildType.live : BuildType.liveNoIAP;
        }
        if(buildType == BuildType.liveNoIAP)
        {
            ZHockeyApp.ExceptionLogging = false;
        }
        ZEventSystem.Raise(new BuildTypeEvent());
    }

    /// <summary>
    /// Keeps only the first message until Update clears it, adding the stack trace of the thread
    /// that reports it.
    /// </summary>
    static void HandleThreadError(string message)
    {
        if (m_sThreadError == null)
            m_sThreadError = message + System.Environment.NewLine + System.Environment.StackTrace;
    }

    static int ms_nFrame = 0;
    static float ms_fLastTime = 0f;
	static string m_sThreadError = null;

    void Update()
    {
        AppTime = Time.realtimeSinceStartup;

        UpdateFrameTime();
        ShowErrorDialogs();

        if (m_sThreadError != null)
            m_sThreadError = null;
    }

    public static float AverageFrameTime { get { return m_fAverageDeltaTime; } }

    static int m_nNextResolutionCheck = 250; // used to ratelimit the res check every frame.

    /// <summary>
    /// Frame time and rate update only when real time has advanced, which keeps 1f / fFrameTime
    /// away from division by zero.
    /// </summary>
    static void UpdateFrameTime()
    {
        ms_nFrame++;
        float fNow = Time.realtimeSinceStartup;
        float fFrameTime = fNow - ms_fLastTime;
        if (fFrameTime > 0)
        {
            FrameTime = fFrameTime;
            FrameRate = 1f / fFrameTime;
            ms_fLastTime = fNow;
            if(Time.timeScale > 0.01f && Time.unscaledDeltaTime < 0.1f) // ignore big jumps at intro
                m_fAverageDeltaTime = 0.01f * Time.unscaledDeltaTime + 0.99f * m_fAverageDeltaTime; // exponential moving average of delta time
            
            // Once IsLowPerformance is true, no more checks run here, so the switch is one-way
            // unless other code resets it.
            if (!IsLowPerformance)
            {
                --m_nNextResolutionCheck;
                if (m_nNextResolutionCheck <= 0)
                {
                    m_nNextResolutionCheck = 250;

                    string mode = GameConfig.getValue<string>("DownresScreenMode", "always");
                    bool bCondition = false;
                    // The mode is compared in lower case. An unrecognised mode leaves bCondition
                    // false, the same as "never".
                    switch (mode.ToLower())
                    {
                        case "never":
                            bCondition = false;
                            break;

                        case "always":
                            bCondition = true;
                            break;

                        case "lowmemory":
                            bCondition = isLowMemoryDevice;
                            break;
                    }

                    if (bCondition)
                    {
                        // With the default of 30, the limit is 1/30 ≈ 0.0333 s, so an average
                        // slower than 30 fps trips it.
                        if (m_fAverageDeltaTime > 1f / GameConfig.getValue("DownresScreenFPS", 30))
                        {
                            IsLowPerformance = true;
                            int width = Screen.width;
                            int height = Screen.height;
                            int targetPixels = GameConfig.getValue("DownresScreenSize", 1280);
                            // Both sides must exceed the target. With 1280, a 1440x2560 screen
                            // drops to 720x1280 at 60 Hz, while 1080x1920 is only marked low
                            // performance.
                            if (width > targetPixels && height > targetPixels)
                            {
                                Screen.SetResolution(width / 2, height / 2, true, 60);
                                IsHalfResScreen = true;
                            }
                            Analytics.TrackPerformance(1, "low_performance");
                        }
                    }
                    else
                    {
                        if (m_fAverageDeltaTime > 1f / GameConfig.getValue("DownresScreenFPS", 30))
                        {
                            IsLowPerformance = true;
                            Analytics.TrackPerformance(1, "low_performance");
                        }
                    }
                }
            }
        }
    }

    void ShowErrorDialogs()
    {
        // While a system dialog is showing, nothing is raised and the save-error flag stays set
        // for a later frame.
        if (UIGlobal.IsSystemDialogShowing)
            return;
		// Takes priority over save errors. This flag is not cleared here, so the dialog is raised
		// again on any frame where no system dialog is showing.
		if (ZHockeyApp.IsGameCorrupt)
		{
			ZEventSystem.Raise(
				new DisplayOkSystemDialog(
					Localization.Get("#Game_Corrupt_Title"),
					Localization.Get("#Game_Corrupt_Desc")
				)
			);
		}
        else if (ms_bSaveGameError)
        {
            ms_bSaveGameError = false;
            // The disk-full variant uses the save-problem description as its title and the
            // disk-full message as its body.
            if (ms_bSaveGameDiskFull)
            {
                ZEventSystem.Raise(
				    new DisplayOkSystemDialog(
					    Localization.Get("#Save_Game_Problem_Desc"),
                        Localization.Get("#UI_DISKFULL_MSG")
				    )
			    );
            }
            else
            {
                ZEventSystem.Raise(
                    new DisplayOkSystemDialog(
                        Localization.Get("#Save_Game_Problem_Title"),		// "Problem saving game"
                        Localization.Get("#Save_Game_Problem_Desc"),		// "The game was unable to save game state. Please restart the game."
                        "",
                        null
                    )
                );
            }
        }
    }

    public static void DeclareAsUsed<T>(T value)
    {
    }

    static void debugWebCamsInfo(int n)
    {
        // Builds one line per camera, naming it and marking it front or back facing, then closes
        // the debug menu.
        string str0 = "Web cams: " + ZWebCam.NumDevices;
        string str1 = string.Empty;
        for (int i = 0; i < ZWebCam.NumDevices; i++)
        {
            WebCamDevice device = ZWebCam.GetDevice(i);
            str1 = str1 + device.name + " -> " + (device.isFrontFacing ? "front\n" : "back\n");
        }
        ZEventSystem.Raise(new DisplayOkSystemDialog(str0, str1));
        UIGlobal.instance.CloseDebugMenu();
    }

    static void ForceException(int n)
    {
        // Throws on purpose from the debug menu to exercise the thread-error handling and
        // exception reporting.
        throw new Exception("Forced Exception!");
    }

    public static string IDFA
    {
        get
        {
            return null;
        }
    }

    public static void ShowSaveGameError()
    {
        // Only records the request. The dialog appears in a later Update, and the disk-full state
        // is sampled now.
        ms_bSaveGameError = true;
        ms_bSaveGameDiskFull = WelmeRa.PlayerPrefs.DiskFull;
    }
}
