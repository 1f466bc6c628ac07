using UnityEngine;

public class AdProviderAppLovin : ZAdProvider
{
    private class Listener : MonoBehaviour
    {
        /// <summary>
        /// Event handler for when any sort of AppLovin event occurs.
        /// Usually called by the native code.
        /// </summary>
        /// <param name="sEvent">Type of event that just occurred.</param>
        public void onAppLovinEventReceived(string sEvent)
        {
            Provider.HandleAppLovinEvent(sEvent);
        }
        /// <summary>
        /// This must be set before any native event arrives, because the handler dereferences it
        /// without a check.
        /// </summary>
        public AdProviderAppLovin Provider { get; set; }
    }

    private Listener m_oListener;
    private GameObject m_oGameObject;
    private ZProcessor.Delegate m_fnUpdate;
    private bool m_bRewardApproved;
    private bool m_bAppClosedWithVideoPlaying;
    private int m_nFrameDelayForVideo;

    public AdProviderAppLovin(string sName) : base(sName) { }

    public override void Init()
    {
        m_oGameObject = new GameObject("AdProviderAppLovin");
        m_oListener = m_oGameObject.AddComponent<Listener>();
        m_oListener.Provider = this;
        AppLovin.SetSdkKey("YOUR_APPLOVIN_SDK_KEY");
        AppLovin.InitializeSdk();
        // Native events reach the listener through this GameObject's name, so they arrive at
        // onAppLovinEventReceived on the object created above.
        AppLovin.SetUnityAdListener(m_oGameObject.name);
        AppLovin.PreloadInterstitial();
        AppLovin.LoadRewardedInterstitial();
        m_fnUpdate = DelayUpdateVideoState;
    }
    public override bool IsAdAvailable(EAdTypes eType)
    {
        // Standard ads use the preloaded interstitial, and rewarded ads use a separate
        // incentivized load.
        return eType == EAdTypes.Rewarded ? AppLovin.IsIncentInterstitialReady() : AppLovin.HasPreloadedInterstitial();
    }
    public override void Play(EAdTypes eType)
    {
        // Cleared on every play so that an approval from an earlier rewarded ad cannot mark this
        // one as successful.
        m_bRewardApproved = false;
        switch (eType)
        {
        case EAdTypes.Standard:
            AppLovin.ShowInterstitial();
            break;
        case EAdTypes.Rewarded:
            AppLovin.ShowRewardedInterstitial();
            break;
        }
    }
    /// <summary>
    /// Handler for any event sent by AppLovin's back end.
    /// </summary>
    /// <param name="sEvent">Event.</param>
    public void HandleAppLovinEvent(string sEvent)
    {
        switch (sEvent)
        {
        case "CLICKED":
            if (m_fnOnAdClicked != null)
                m_fnOnAdClicked();
            break;
        case "DISPLAYEDINTER":
            break;
        case "HIDDENINTER":
            if (m_fnOnAdEnded != null)
                m_fnOnAdEnded(EAdResults.Success);
            // Preload the next interstitial right after one closes so that IsAdAvailable can
            // become true again.
            AppLovin.PreloadInterstitial();
            break;
        case "LOADFAILED":
            // A failed preload ends no ad (none plays before one is loaded): another is asked for.
            AppLovin.PreloadInterstitial();
            break;
        case "REWARDEDLOADFAILED":
            AppLovin.LoadRewardedInterstitial();
            break;
        case "DISPLAYEDREWARDED":
            break;
        case "HIDDENREWARDED":
            // The result is Success only if REWARDAPPROVED arrived before the ad was hidden.
            ZProcessor.Unregister(m_fnUpdate);
            VideoStoppedPlaying(m_bRewardApproved ? EAdResults.Success : EAdResults.Fail);
            AppLovin.LoadRewardedInterstitial();
            break;
        case "REWARDTIMEOUT":
            break;
        case "REWARDAPPROVED":
            m_bRewardApproved = true;
            break;
        case "VIDEOBEGAN":
            // The countdown starts only when a click callback is set.
            DelayedVideoStoppedPlaying();
            break;
        case "VIDEOSTOPPED":
            ZProcessor.Unregister(m_fnUpdate);
            VideoStoppedPlaying(m_bRewardApproved ? EAdResults.Success : EAdResults.Fail);
            break;
        }
    }

    /// <summary>
    /// Handler for early interruptions in ad playback.
    /// </summary>
    private void DelayUpdateVideoState()
    {
        // Pre-decrement from 10 reaches -1 on the 11th call, so Success is reported about eleven
        // frames after VIDEOBEGAN unless unregistered earlier.
        if (--m_nFrameDelayForVideo < 0)
        {
            if (m_fnOnAdEnded != null)
            {
                VideoStoppedPlaying(EAdResults.Success);
                m_bAppClosedWithVideoPlaying = true;
            }
            ZProcessor.Unregister(m_fnUpdate);
        }
    }

    /// <summary>
    /// Checks if the app is being paused/reset as a result of showing an ad at the end of a video.
    /// </summary>
    private void DelayedVideoStoppedPlaying()
    {
        m_bAppClosedWithVideoPlaying = false;
        if (m_fnOnAdClicked != null)
        {
            m_nFrameDelayForVideo = 10;
            ZProcessor.Register(m_fnUpdate);
        }
    }

    /// <summary>
    /// Handler for when video is played.
    /// </summary>
    /// <param name="eResult">Ad End result.</param>
    private void VideoStoppedPlaying(EAdResults eResult)
    {
        if (m_fnOnAdEnded != null)
        {
            m_fnOnAdEnded(eResult);
        }
    }
}
