// Stand-in for the AppLovin ad network plug-in: loads, shows and closes ads, telling the listener object by message as the native side does.
public static class AppLovin
{
    // Whether the network has an ad to give, whether the person taps a shown ad, and whether they
    // watch a rewarded ad to the end.
    public static bool HasFill = true;
    public static bool TapAd = false;
    public static bool WatchRewardedToEnd = true;

    public static string SdkKey { get; private set; }
    public static bool Initialized { get; private set; }
    private static string ms_sListener;
    private static bool ms_bInterstitialReady;
    private static bool ms_bRewardedReady;

    public static void SetSdkKey(string sdkKey)
    {
        SdkKey = sdkKey;
    }

    public static void InitializeSdk()
    {
        Initialized = true;
        Say("started");
    }

    // Events go to onAppLovinEventReceived on the GameObject of this name.
    public static void SetUnityAdListener(string gameObjectName)
    {
        ms_sListener = gameObjectName;
    }

    public static void PreloadInterstitial()
    {
        Load(false);
    }

    public static void LoadRewardedInterstitial()
    {
        Load(true);
    }

    public static bool HasPreloadedInterstitial()
    {
        return ms_bInterstitialReady;
    }

    public static bool IsIncentInterstitialReady()
    {
        return ms_bRewardedReady;
    }

    // Shown (and tapped, if the person does), then closed by the person on the following frame.
    public static void ShowInterstitial()
    {
        if (!ms_bInterstitialReady)
            return;
        ms_bInterstitialReady = false;
        Say("interstitial shown");
        Send("DISPLAYEDINTER");
        if (TapAd)
            Click();
        StandIn.VendorLoop.Post(delegate
        {
            Say("interstitial closed");
            Send("HIDDENINTER");
        });
    }

    public static void ShowRewardedInterstitial()
    {
        if (!ms_bRewardedReady)
            return;
        ms_bRewardedReady = false;
        Say("rewarded video shown");
        Send("DISPLAYEDREWARDED");
        if (TapAd)
            Click();
        StandIn.VendorLoop.Post(delegate
        {
            Say("rewarded video " + (WatchRewardedToEnd ? "watched to the end, reward approved" : "skipped") + ", closed");
            if (WatchRewardedToEnd)
                Send("REWARDAPPROVED");
            Send("HIDDENREWARDED");
        });
    }

    private static void Load(bool bRewarded)
    {
        if (!Initialized)
            return;
        StandIn.VendorLoop.Post(delegate
        {
            Say((bRewarded ? "rewarded video" : "interstitial") + (HasFill ? " loaded" : " failed to load: no fill"));
            if (!HasFill)
                Send(bRewarded ? "REWARDEDLOADFAILED" : "LOADFAILED");
            else if (bRewarded)
                ms_bRewardedReady = true;
            else
                ms_bInterstitialReady = true;
        });
    }

    private static void Click()
    {
        Say("ad tapped");
        Send("CLICKED");
    }

    private static void Say(string sWhat)
    {
        StandIn.StandInLog.Say("ads", "AppLovin " + sWhat);
    }

    private static void Send(string sEvent)
    {
        if (ms_sListener != null)
            StandIn.VendorLoop.Send(ms_sListener, "onAppLovinEventReceived", sEvent);
    }
}
