/*
 * Builds the game's service stack once in Awake and publishes it through static properties. The
 * Facebook app id selected in the SDK settings picks the matching GameAppIds entry, which supplies
 * the app id and environment. The packages are then built in dependency order on a shared thread
 * dispatcher, preferences store and device detector, logging is configured, and the in-app
 * purchase and EOS packages are created last. Other components, such as zmeco, read these statics
 * afterwards.
 */
using Facebook.Unity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Wellezo.Core.CustomCoroutines;
using Wellezo.Core.Net;
using Wellezo.Core.UnityUtil;
using Wellezo.Core.Util;
using Wellezo.Core.ZLogger;
using Wellezo.Payments.IAP;
using Wellezo.Dravalin.Misocial.Anonymous;
using Wellezo.Dravalin.Misocial.Common;
using Wellezo.Dravalin.Misocial.Facebook;
using Wellezo.Dravalin.Services.Auth;
using Wellezo.Dravalin.Services.Common;
using Wellezo.Dravalin.Services.EOS;
using Wellezo.Dravalin.Services.Email;
using Wellezo.Dravalin.Services.Log;
using Wellezo.Dravalin.Services.Track;

public class zpackages : MonoBehaviour
{
	/// <summary>
	/// Purchase setup filled in from the inspector; GameCode, ClientSharedKey and GoolgePublicKey
	/// are copied into the in-app purchase settings, and GameCode also becomes the static GameCode.
	/// </summary>
	[System.Serializable]
	public struct SMecoSetup
	{
		public string GameCode;

		public string ClientSharedKey;

		public string GoolgePublicKey;

		public string CallbackGameObjectName;
	}

	/// <summary>
	/// Maps a Facebook app id to the app id and environment that apply when that Facebook app is
	/// the one selected.
	/// </summary>
	[System.Serializable]
	public struct SWellezoGameApp
	{
		public string AppName;

		public string AppID;

		public string FacebookAppID;

		public EAppEnvironment AppEnv;
	}

	public enum EAppEnvironment
	{
		Dev,
		Prod
	}

	private static readonly Wellezo.Core.ZLogger.Logger log = new Wellezo.Core.ZLogger.Logger(typeof(zpackages));

	private readonly ILogService logService;

	private NetSettings netSettings;

	private ServicesSettings servicesSettings;

	private MisocialCommonSettings misocialCommonSettings;

	private MisocialAnonymousSettings anonymousSettings;

	private MisocialFacebookSettings facebookSettings;

	public SMecoSetup MecoSetup;

	public List<SWellezoGameApp> GameAppIds;

	/// <summary>
	/// Stays Dev unless the matched entry says otherwise, and Prod switches the EOS environment to
	/// production.
	/// </summary>
	public static EAppEnvironment AppEnv
	{
		get;
		private set;
	}

	public static Coroutines Coroutines
	{
		get;
		set;
	}

	public static INetPackage Net
	{
		get;
		set;
	}

	public static IServicesCommonPackage ServicesCommon
	{
		get;
		set;
	}

	public static IAuthPackage Auth
	{
		get;
		set;
	}

	public static ITrackPackage Track
	{
		get;
		set;
	}

	public static IMisocialCommonPackage MisocialCommon
	{
		get;
		set;
	}

	public static IMisocialAnonymousPackage MisocialAnonymous
	{
		get;
		set;
	}

	public static IMisocialFacebookPackage MisocialFacebook
	{
		get;
		set;
	}

	public static InAppPurchasePackage IAPPackage
	{
		get;
		set;
	}

	public static IEmailPackage Email
	{
		get;
		set;
	}

	public static IEOSPackage EOS
	{
		get;
		private set;
	}

	public static ILogServicePackage Log
	{
		get;
		set;
	}

	public static IDeviceInfoDetector DeviceInfoDetector
	{
		get;
		set;
	}

	/// <summary>
	/// Stays null when no GameAppIds entry matches the selected Facebook app id.
	/// </summary>
	public static string AppID
	{
		get;
		private set;
	}

	public static string GameCode
	{
		get;
		private set;
	}

	private void Awake()
	{
		int selectedAppIndex = FacebookSettings.SelectedAppIndex;
		// The SDK's app id list is indexed directly, so a selected index that is out of range
		// throws here.
		string text = FacebookSettings.AppIds[selectedAppIndex];
		GameCode = MecoSetup.GameCode;
		AppID = null;
		AppEnv = EAppEnvironment.Dev;
		// The first match wins, so when Facebook ids repeat, later entries are ignored.
		for (int i = 0; i < GameAppIds.Count; i++)
		{
			if (GameAppIds[i].FacebookAppID == text)
			{
				AppID = GameAppIds[i].AppID;
				AppEnv = GameAppIds[i].AppEnv;
				break;
			}
		}
		if (AppID == null)
		{
			Application.Quit();
		}
		netSettings = new NetSettings();
		servicesSettings = new ServicesSettings(AppID, "https://api.publisher.example/");
		misocialCommonSettings = new MisocialCommonSettings(zApplication.getVersion());
		anonymousSettings = new MisocialAnonymousSettings("DefaultAnonymousSession", false);
		facebookSettings = new MisocialFacebookSettings(text, "public_profile,user_friends,email");
		IThreadDispatcher threadDispatcher = new UnityThreadDispatcher();
		IHeartBeat iHeartBeat = threadDispatcher.GenerateHeartBeat();
		// The same dispatcher serves coroutines, networking, tracking and the exception hooks
		// below, and one preferences object is shared by every package that takes one.
		CoroutinesPackage coroutinesPackage = new CoroutinesPackage(threadDispatcher, UnityCoroutines.CreateAdapter());
		IPreferences preferences = new UnityPreferences();
		Coroutines = coroutinesPackage.Coroutines;
		Net = new NetPackage(new UnityWebClient(netSettings), threadDispatcher, netSettings);
		// Order matters because each package receives earlier ones: ServicesCommon needs Net, and
		// Auth, Track, Email and Log need ServicesCommon.
		ServicesCommon = new ServicesCommonPackage(Net, servicesSettings);
		DeviceInfoDetector = new RenrobexDeviceInfoDetector(preferences);
		Auth = new AuthPackage(ServicesCommon);
		Track = new TrackPackage(ServicesCommon, threadDispatcher.GenerateHeartBeat(), Net, DeviceInfoDetector, threadDispatcher, preferences, Application.persistentDataPath);
		Email = new EmailPackage(ServicesCommon);
		Log = new LogServicePackage(ServicesCommon, iHeartBeat, DeviceInfoDetector);
		// The log-service appender is registered under the name that the second config entry
		// routes to, before that config is built.
		Config.RegisterAppender("splunk", new LogServiceAppender(null, Log.Service));
		// Three rules: Info and above from every logger goes to the console, Error and above goes
		// to the log service, and a third entry, with its first flag false, covers console output
		// from ServiceClient.
		Config.Current = new Config(new Config.LogConfig[3]
		{
			new Config.LogConfig(true, LogLevel.Info, ".*", new HashSet<string>
			{
				"console"
			}),
			new Config.LogConfig(true, LogLevel.Error, ".*", new HashSet<string>
			{
				"splunk"
			}),
			new Config.LogConfig(false, LogLevel.Info, "Wellezo.Dravalin.Services.Common.ServiceClient", new HashSet<string>
			{
				"console"
			})
		});
		Net.NetStatus.StartPeriodicCheck();
		MisocialCommon = new MisocialCommonPackage(misocialCommonSettings, ServicesCommon, Track, preferences, DeviceInfoDetector);
		MisocialAnonymous = new MisocialAnonymousPackage(anonymousSettings, MisocialCommon, Auth, Track, preferences, DeviceInfoDetector);
		IFacebookWrapper zFacebook = ZFacebookWrapper.GetZFacebook();
		MisocialFacebook = new MisocialFacebookPackage(facebookSettings, zFacebook, Auth, Track, Email, preferences);
		// The keys and game code come from MecoSetup, the app id from the matched entry, and the
		// locale, currency and version from RenrobexPlugin.
		InAppPurchaseSettings settings = new InAppPurchaseSettings
		{
			GameCode = MecoSetup.GameCode,
			WellezoAppId = AppID,
			CallbackGameObjectName = "zdkinit",
			ClientSharedKey = MecoSetup.ClientSharedKey,
			GooglePublicKey = MecoSetup.GoolgePublicKey,
			Locale = RenrobexPlugin.GetLocale(),
			Currency = RenrobexPlugin.GetCurrencyCode(),
			GameVersion = RenrobexPlugin.GetBundleVersion()
		};
		IAPPackage = new InAppPurchasePackage(Net, ServicesCommon, Track, coroutinesPackage, servicesSettings, settings, DeviceInfoDetector);
		// Dev maps to "development" and Prod maps to "production".
		string eosEnvironment = "development";
		if (AppEnv == EAppEnvironment.Prod)
		{
			eosEnvironment = "production";
		}
		EOS = new EOSPackage(ServicesCommon, DeviceInfoDetector, eosEnvironment);
		TaskScheduler.UnobservedTaskException += delegate
		{
			threadDispatcher.Invoke(delegate
			{
			});
		};
		Wellezo.Core.Util.Result.UncheckedError += delegate
		{
			threadDispatcher.Invoke(delegate
			{
			});
		};
	}
}
