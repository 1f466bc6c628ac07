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
        Send("DISPLAYEDINTER");
        if (TapAd)
            Send("CLICKED");
        StandIn.VendorLoop.Post(() => Send("HIDDENINTER"));
    }

    public static void ShowRewardedInterstitial()
    {
        if (!ms_bRewardedReady)
            return;
        ms_bRewardedReady = false;
        Send("DISPLAYEDREWARDED");
        if (TapAd)
            Send("CLICKED");
        StandIn.VendorLoop.Post(delegate
        {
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
            if (!HasFill)
                Send(bRewarded ? "REWARDEDLOADFAILED" : "LOADFAILED");
            else if (bRewarded)
                ms_bRewardedReady = true;
            else
                ms_bInterstitialReady = true;
        });
    }

    private static void Send(string sEvent)
    {
        if (ms_sListener != null)
            StandIn.VendorLoop.Send(ms_sListener, "onAppLovinEventReceived", sEvent);
    }
}
