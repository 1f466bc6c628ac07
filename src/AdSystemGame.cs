using UnityEngine;
using System.Runtime.CompilerServices;
using System;

/// <summary>
/// Ad system game provides a higher level interface to various ad providers, enforcing client and server
/// constraints should the game need to granularly control and modify frequency of ad displays for regulating ad fatigue.
/// </summary>
public class AdSystemGame : MonoBehaviour
{
    #region defines and types
    /// <summary>
    /// The enum value is the index into the provider array, and its name is the provider name used
    /// by configuration and by play-by-name.
    /// </summary>
    enum EProviders
    {
        AppLovin,
        Zade,
    }
    /// <summary>
    /// Delegate to fire when ad ended. Use this delegate with 
    /// AdSystemGame.PlayStandard to get called when standard ad play
    /// has ended.
    /// </summary>
    /// <param name="eResult">Ad End result.</param>
    public delegate void OnAdEndedGameFn(ZAdProvider.EAdResults eResult);
    /// <summary>
    /// Delegate to fire when ad ended. Use this delegate with 
    /// AdSystemGame.PlayRewarded to get called when rewarded ad play
    /// has ended.
    /// </summary>
    /// <param name="eResult">Ad End result.</param>
    public delegate void OnAdEndedGameRewardedFn(string sProviderName, int nRewardType, ZAdProvider.EAdResults eResult);
    #endregion

    #region Unity Editor properties
    [SerializeField]
    [Tooltip("Blocks UI input while an ad is playing and dims the background.")]
    private GameObject m_Dimmer;
    [SerializeField]
    private string m_ZadeAdSlot;
    [SerializeField]
    private TextAsset m_DefaultConfig;
    #endregion

    #region private vars
    /// <summary>
    /// This is set in Awake, and every static method dereferences it, so they need Awake to have
    /// run.
    /// </summary>
    private static AdSystemGame ms_oInstance;

    private ZAdSystem m_oSystem;
    private GameObject m_oDimmerInstance;

    private static OnAdEndedGameFn ms_fnOnAdEndedGame;
    private static OnAdEndedGameRewardedFn ms_fnOnAdEndedGameRewarded;
    private bool m_bConfigureAdSelector;
    private ZEventBank m_EventBank;
    #endregion
    #region properties
    /// <summary>
    /// Gets a value indicating whether last ad was clicked or not.
    /// </summary>
    /// <value><c>true</c> if last ad was clicked; otherwise, <c>false</c>.</value>
    public static bool LastAdWasClicked { get; private set; }
    /// <summary>
    /// Gets the reward type requested by code that asks for rewarded ad.
    /// </summary>
    /// <value>The type of the reward.</value>
    public static int RewardType { get; private set; }
    #endregion
    #region unity lifecycle
    void Awake()
    {
        ms_oInstance = this;
        LastAdWasClicked = false;
        RewardType = -1;
        // The array is sized from the enum count, so each new enum member needs a matching entry
        // below.
        ZAdProvider[] aProviders = new ZAdProvider[Enum.GetValues(typeof(EProviders)).Length];
        aProviders[(int)EProviders.AppLovin] = new AdProviderAppLovin(EProviders.AppLovin.ToString());
        aProviders[(int)EProviders.Zade] = new AdProviderZade(EProviders.Zade.ToString(), m_ZadeAdSlot);
        ZAdSelector oSelector = new ZAdSelector(aProviders);
        oSelector.OnSelectionFailed += OnSelectionFailed;
        m_oSystem = new ZAdSystem(oSelector);
        m_oSystem.OnAdStarted += OnAdStarted;
        m_oSystem.OnAdEnded += OnAdEnded;
        // Debug menu setup waits until PlayerPrefs have loaded.
        WelmeRa.PlayerPrefs.ExecuteAfterLoad(OnPlayerPrefsLoaded);
    }
    void OnEnable()
    {
        // A new bank is created on each enable and emptied on disable, so listeners exist only
        // while enabled.
        m_EventBank = new ZEventBank(
            ZEventBank.Listener<GameLoadingScreenEvent>(OnGameLoadingScreenEvent),
            ZEventBank.Listener<GameConfigUpdatedEvent>(OnGameConfigLoaded)
        );
    }
    void OnDisable()
    {
        m_EventBank.RemoveAll();
    }
    void OnApplicationPause(bool bPaused)
    {
        m_oSystem.OnApplicationPause(bPaused);
    }
    #endregion
    /// <summary>
    /// Plays a standard ad.
    /// </summary>
    /// <returns>True if provider exists and play starts. False if play fails before starting.</returns>
    /// <param name="fnOnAdEndedGame">Function to execute when ad session ends.</param>
    public static bool PlayStandard(OnAdEndedGameFn fnOnAdEndedGame = null)
    {
        // -1 marks a standard ad; rewarded plays store the caller's type.
        RewardType = -1;
        // Only one pending callback is kept, so a new call replaces one that has not fired yet.
        ms_fnOnAdEndedGame = fnOnAdEndedGame;
        ZAdProvider oProvider = ms_oInstance.m_oSystem.Play(ZAdProvider.EAdTypes.Standard);
        bool bPlaying = oProvider != null;
        // If play fails before it starts, the caller also receives Fail through the callback, in
        // addition to the false return.
        if (!bPlaying)
            CallOnAdEndedGame(ZAdProvider.EAdResults.Fail);
        return bPlaying;
    }
    /// <summary>
    /// Plays a rewarded ad.
    /// </summary>
    /// <returns>True if provider exists and play starts. False if play fails before starting.</returns>
    /// <param name="fnOnAdEndedGame">Function to execute when ad session ends.</param>
    public static bool PlayRewarded(int nRewardType, OnAdEndedGameRewardedFn fnOnAdEndedGame)
    {
        RewardType = nRewardType;
        ms_fnOnAdEndedGameRewarded = fnOnAdEndedGame;
        ZAdProvider oProvider = ms_oInstance.m_oSystem.Play(ZAdProvider.EAdTypes.Rewarded);
        bool bPlaying = oProvider != null;
        if (!bPlaying)
            CallOnAdEndedGameRewarded(String.Empty, RewardType, ZAdProvider.EAdResults.Fail);
        return bPlaying;
    }

    public static bool IsPlaying()
    {
        return ms_oInstance.m_oSystem.IsPlaying();
    }

    public static bool IsAvailable(ZAdProvider.EAdTypes eType)
    {
        return ms_oInstance.m_oSystem.Selector.CanSelectProvider(eType);
    }

    //=== HANDLING 
    /// <summary>
    /// Calls provide method for the end-of-session callback.
    /// </summary>
    /// <param name="eResult">Result of the session.</param>
    private static void CallOnAdEndedGame(ZAdProvider.EAdResults eResult)
    {
        // The callback is cleared after it is invoked so each one fires at most once.
        if (ms_fnOnAdEndedGame != null)
        {
            ms_fnOnAdEndedGame(eResult);
            ms_fnOnAdEndedGame = null;
        }
    }
    /// <summary>
    /// Calls provide method for the end-of-session callback to send action associated with the finish ad reward.
    /// </summary>
    /// <param name="eResult">Result of the session.</param>
    private static void CallOnAdEndedGameRewarded(string sProviderName, int nRewardType, ZAdProvider.EAdResults eResult)
    {
        if (ms_fnOnAdEndedGameRewarded != null)
        {
            ms_fnOnAdEndedGameRewarded(sProviderName, nRewardType, eResult);
            ms_fnOnAdEndedGameRewarded = null;
        }
    }
    /// <summary>
    /// Handler for ad selection failures.
    /// </summary>
    /// <param name="oProvider">Provider.</param>
    /// <param name="eType">Type.</param>
    /// <param name="eReason">Reason.</param>
    private void OnSelectionFailed(ZAdProvider oProvider, ZAdProvider.EAdTypes eType, ZAdSelector.ESelectionFailedReasons eReason)
    {
        Analytics.Ad(Analytics.eAdAction.fail, eType.ToString(), oProvider.Name, eReason.ToString());
    }
    /// <summary>
    /// Handler for ad begin events. Pauses game audio, dims game screen and blocks input.
    /// </summary>
    /// <param name="oSession">Ad session.</param>
    private void OnAdStarted(ZAdSession oSession)
    {
        RenrobexPlugin.StartKeepAliveService();
        if (m_Dimmer != null)
            m_oDimmerInstance = Instantiate(m_Dimmer);
        Analytics.Ad(Analytics.eAdAction.show, oSession.Type.ToString(), oSession.ProviderName);
        LocalSaveData.addInt("AdsShownCounter", 1);
        // Scaled time freezes during the ad. OnAdEnded restores it to 1, not to any earlier value.
        Time.timeScale = 0;
        UIGlobal.instance.EnableInput(false);
        zAudioController.PauseAll();
        LastAdWasClicked = false;
    }
    /// <summary>
    /// Handler for ad end events. Resumes game audio and restores input for game UI.
    /// </summary>
    /// <param name="oSession">Ad session.</param>
    private void OnAdEnded(ZAdSession oSession)
    {
        LastAdWasClicked = oSession.Clicked;

        Time.timeScale = 1;
        UIGlobal.instance.EnableInput(true);
        zAudioController.UnpauseAll();
        if (LastAdWasClicked)
            Analytics.Ad(Analytics.eAdAction.click, oSession.Type.ToString(), oSession.ProviderName);
        Analytics.Ad(Analytics.eAdAction.exit, oSession.Type.ToString(), oSession.ProviderName);
        if (m_oDimmerInstance != null)
        {
            Destroy(m_oDimmerInstance);
            m_oDimmerInstance = null;
        }
        RenrobexPlugin.StopKeepAliveService();
        // The game callback runs last, after time, input, audio and the dimmer have been restored.
        switch (oSession.Type)
        {
        case ZAdProvider.EAdTypes.Standard:
            CallOnAdEndedGame(oSession.Result);
            break;
        case ZAdProvider.EAdTypes.Rewarded:
            CallOnAdEndedGameRewarded(oSession.ProviderName, RewardType, oSession.Result);
            break;
        }
    }

    /// <summary>
    /// Handler for game each time game config data is updated. Uses the data found to reconfigure ad selector.
    /// </summary>
    /// <param name="e">Event data.</param>
    void OnGameConfigLoaded(GameConfigUpdatedEvent e)
    {
        // This only sets a flag, and the selector is configured at the next loading-screen event.
        // Spenders are skipped unless ShowAdsToSpenders is on.
        if (zGameData.lastSyncSucceeded
            && !m_bConfigureAdSelector)
        {
            bool bIsSpender = zFriendFlixUser.isSpender(zCurrentUser.instance);
            bool bShowAdsToSpenders = GameConfig.getValue<bool>("ShowAdsToSpenders", false);
            if (!bIsSpender || bShowAdsToSpenders)
                m_bConfigureAdSelector = true;
        }
    }

    /// <summary>
    /// Handler for game states as game moves from loading to main. Provides the hook to setup ad selector.
    /// </summary>
    /// <param name="e">Event data.</param>
    void OnGameLoadingScreenEvent(GameLoadingScreenEvent e)
    {
        if (m_bConfigureAdSelector)
        {
            ZAdSelector oSelector = m_oSystem.Selector;
            // Availability is captured before configuring so the values below can tell which
            // providers this configuration newly enabled.
            bool bALStandard = oSelector.IsProviderAvailableForAdType(EProviders.AppLovin.ToString(), ZAdProvider.EAdTypes.Standard);
            bool bALRewarded = oSelector.IsProviderAvailableForAdType(EProviders.AppLovin.ToString(), ZAdProvider.EAdTypes.Rewarded);
            bool bZadeStandard = oSelector.IsProviderAvailableForAdType(EProviders.Zade.ToString(), ZAdProvider.EAdTypes.Standard);
            string sAdConfig = GameConfig.getValue<string>("AdConfig", String.Empty);
            // The bundled default is used when the remote config is empty or fails to configure.
            if (String.IsNullOrEmpty(sAdConfig)
                || !oSelector.Configure(sAdConfig))
                if (m_DefaultConfig != null)
                    oSelector.Configure(m_DefaultConfig.text);
            // This is true only for a newly available provider: false before and true after gives
            // true, while true before gives false.
            bALStandard = !bALStandard && oSelector.IsProviderAvailableForAdType(EProviders.AppLovin.ToString(), ZAdProvider.EAdTypes.Standard);
            bALRewarded = !bALRewarded && oSelector.IsProviderAvailableForAdType(EProviders.AppLovin.ToString(), ZAdProvider.EAdTypes.Rewarded);
            bZadeStandard = !bZadeStandard && oSelector.IsProviderAvailableForAdType(EProviders.Zade.ToString(), ZAdProvider.EAdTypes.Standard);
            SetupDebugMenu(bALStandard, bALRewarded, bZadeStandard);
            // The flag is cleared so each qualifying config update is applied once.
            m_bConfigureAdSelector = false;
        }
    }

    /// <summary>
    /// Handler for PlayerPrefs load notification.
    /// </summary>
    void OnPlayerPrefsLoaded()
    {
        SetupDebugMenu(false, false, false);
    }

    /// <summary>
    /// Setups up debug menu only if the proper values are stored in PlayerPrefs.
    /// </summary>
    /// <param name="bALStandard">If set to <c>true</c> b app lovin standard.</param>
    /// <param name="bALRewarded">If set to <c>true</c> b app lovin rewarded.</param>
    /// <param name="bZadeStandard">If set to <c>true</c> b zade standard.</param>
    void SetupDebugMenu(bool bALStandard, bool bALRewarded, bool bZadeStandard)
    {
    }

    // STATIC launchers
    //=============================================================================

    static void TestAppLovinStandard(int nDummy)
    {
        ms_oInstance.m_oSystem.Play(EProviders.AppLovin.ToString(), ZAdProvider.EAdTypes.Standard);
    }
    static void TestAppLovinRewarded(int nDummy)
    {
        ms_oInstance.m_oSystem.Play(EProviders.AppLovin.ToString(), ZAdProvider.EAdTypes.Rewarded);
    }
    static void TestZadeStandard(int nDummy)
    {
        ms_oInstance.m_oSystem.Play(EProviders.Zade.ToString(), ZAdProvider.EAdTypes.Standard);
    }
    static void TestZadeRewarded(int nDummy)
    {
        ms_oInstance.m_oSystem.Play(EProviders.Zade.ToString(), ZAdProvider.EAdTypes.Rewarded);
    }
    static void TestByConfigStandard(int nDummy)
    {
        // The callback is null, which CallOnAdEndedGame tolerates because it checks for null.
        PlayStandard(null);
    }
    static void TestByConfigRewarded(int nDummy)
    {
        PlayRewarded(-1, null);
    }
}
