using UnityEngine;
using System;
using Wellezo.ZAP.Unity;
using Wellezo.Dravalin;
using Wellezo.Dravalin.Services.Common;
using Wellezo.Dravalin.Services.Registration;

public class AdProviderZade : ZAdProvider
{
    /// <summary>
    /// Delays are in seconds. A failed load or display waits 10 s before retrying, a finished ad
    /// waits 1 s, and startup waits 0 s.
    /// </summary>
    private const float CACHE_DELAY_FAIL = 10.0f;
    private const float CACHE_DELAY_NORMAL = 1.0f;
    private const float CACHE_DELAY_IMMEDIATE = 0.0f;

    private float m_fTimeSinceLastCacheAttempt;
    private float m_fCacheDelay = CACHE_DELAY_NORMAL;
    private bool m_bRegistered;
    private ZProcessor.Delegate m_fnUpdate;
    private TargetingContext m_oTargetingContext;
    private AdsRunner m_oAdsRunner;
    private InterstitialAd m_oInterstitial;
    private ZEventBank m_oEventBank;
    private string m_sAdSlot;

    public AdProviderZade(string sName, string sAdSlot) : base(sName)
    {
        m_sAdSlot = sAdSlot;
        m_fnUpdate = Process;
    }

    public override void Init()
    {
        int nClientID = zdkinit.GetClientId();
        m_oAdsRunner = new Wellezo.ZAP.Unity.AdsRunner();
        m_oTargetingContext = new TargetingContext();
        // Start runs again from each SetupTargetingContext overload with the updated context.
        m_oAdsRunner.Start(m_oTargetingContext, zdkinit.AppID, nClientID);
        DRAVALINSession oSession = zdkinit.GetSession();
        if (oSession != null)
        {
            SetupTargetingContext(oSession);
        }
        else
        {
            string sFBUserId = ZFacebook.UserId;
            string sFBAuthToken = ZFacebook.AccessToken;
            // The Facebook fallback is used only when both the user id and the token are present.
            if (sFBUserId != null && sFBAuthToken != null)
                SetupTargetingContext(sFBUserId, sFBAuthToken);
        }
        // With zero delay, the first interstitial is created on the first Process tick.
        RequestCache(CACHE_DELAY_IMMEDIATE);
        m_oEventBank = new ZEventBank(
            ZEventBank.Listener<DRAVALINServiceChangeEvent>(OnDRAVALINServiceChangeEvent),
            ZEventBank.Listener<FacebookUserIdAndTokenEvent>(OnFacebookUserIdAndTokenEvent)
        );
    }
    public override bool IsAdAvailable(EAdTypes eType)
    {
        // The ad type is ignored, so one cached interstitial answers for both standard and
        // rewarded.
        return m_oInterstitial != null && m_oInterstitial.Available == true;
    }
    public override void Play(EAdTypes eType)
    {
        switch (eType)
        {
        case EAdTypes.Standard:
            PlayStandard();
            break;
        case EAdTypes.Rewarded:
            PlayRewarded();
            break;
        }
    }
    public override void OnApplicationPause(bool bPaused)
    {
        base.OnApplicationPause(bPaused);
    }

    /// <summary>
    /// Handler for event updates to DRAVALIN Session i.e. login, fb link or unlink.
    /// </summary>
    /// <param name="oEvent">O event.</param>
    private void OnDRAVALINServiceChangeEvent(DRAVALINServiceChangeEvent oEvent)
    {
        SetupTargetingContext(oEvent.Session);
    }

    /// <summary>
    /// Handler for event where Facebook User Id and Auth tokens arrive.
    /// Happens typically late after game launches when it initializes Zade.
    /// </summary>
    /// <param name="oEvent">O event.</param>
    private void OnFacebookUserIdAndTokenEvent(FacebookUserIdAndTokenEvent oEvent)
    {
        SetupTargetingContext(oEvent.UserId, oEvent.Token);
    }

    /// <summary>
    /// Sets up targeting using DRAVALINSession instance.
    /// </summary>
    /// <param name="session">Session.</param>
    private void SetupTargetingContext(DRAVALINSession oSession)
    {
        // Fields are cleared first so that ids from a previous session do not remain when the new
        // session lacks them.
        m_oTargetingContext.PlayerId = null;
        if (oSession.HasPlayerId)
            m_oTargetingContext.PlayerId = oSession.PlayerId.ToString();
        m_oTargetingContext.FacebookId = null;
        m_oTargetingContext.FacebookToken = null;
        if (oSession.SnId == Snid.Facebook && oSession.HasAuthToken)
        {
            m_oTargetingContext.FacebookId = oSession.SnUserId.ToString();
            m_oTargetingContext.FacebookToken = oSession.AuthToken;
        }
        m_oAdsRunner.Start(m_oTargetingContext, zdkinit.AppID, zdkinit.GetClientId());
    }

    /// <summary>
    /// Sets up targeting using Facebook User Id and Token.
    /// </summary>
    /// <param name="sFBUserId">FB user identifier.</param>
    /// <param name="sFBAuthToken">FB auth token.</param>
    private void SetupTargetingContext(string sFBUserId, string sFBAuthToken)
    {
        m_oTargetingContext.FacebookId = sFBUserId;
        m_oTargetingContext.FacebookToken = sFBAuthToken;
        m_oAdsRunner.Start(m_oTargetingContext, zdkinit.AppID, zdkinit.GetClientId());
    }

    /// <summary>
    /// Process cache requests.
    /// </summary>
    private void Process()
    {
        // Unscaled time keeps retries counting while Time.timeScale is 0 during an ad.
        m_fTimeSinceLastCacheAttempt += Time.unscaledDeltaTime;
        if (m_fTimeSinceLastCacheAttempt >= m_fCacheDelay)
        {
            // This is one-shot: it creates one interstitial and then unregisters itself, and
            // further attempts happen only through RequestCache.
            m_fTimeSinceLastCacheAttempt = 0;
            m_oInterstitial = new InterstitialAd(m_sAdSlot);
            m_oInterstitial.AdLoaded += OnLoaded;
            m_oInterstitial.AdDismissed += OnDismissed;
            m_oInterstitial.AdDisplayed += OnDisplayed;
            m_oInterstitial.AdFailedToDisplay += OnFailedToDisplay;
            m_oInterstitial.AdFailedToLoad += OnFailedToLoad;
            m_oInterstitial.AdSkipped += OnSkipped;
            m_oInterstitial.AdClicked += OnClicked;
            m_oInterstitial.Precache();
            ZProcessor.Unregister(m_fnUpdate);
            m_bRegistered = false;
        }
    }

    /// <summary>
    /// Request an ad slot to be cached.
    /// </summary>
    private void RequestCache(float fDelay)
    {
        // This does nothing while a countdown is pending or an interstitial exists, so at most one
        // interstitial is cached. The delay of an ignored call is discarded.
        if (!m_bRegistered && m_oInterstitial == null)
        {
            m_fCacheDelay = fDelay;
            ZProcessor.Register(m_fnUpdate);
            m_bRegistered = true;
        }
    }

    /// <summary>
    /// Destroys interstitial instance while making sure its event delegates are properly removed.
    /// </summary>
    private bool DestroyInterstitial()
    {
        if (m_oInterstitial != null)
        {
            m_oInterstitial.Dispose();
            m_oInterstitial = null;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Tidies AdProvider by disposing AdSlot and letting BaseAdProvider to handle game's callback.
    /// </summary>
    /// <param name="eResult">Ad End result.</param>
    private void HandleAdEnded(EAdResults eResult)
    {
        // The game is notified only if an interstitial was still held. A second end event for the
        // same ad therefore produces no second callback.
        if (DestroyInterstitial() && m_fnOnAdEnded != null)
            m_fnOnAdEnded(eResult);
    }

    /// <summary>
    /// Plays standard ad.
    /// </summary>
    private void PlayStandard()
    {
        // This requires a cached interstitial, and IsAdAvailable is the check for that.
        m_oInterstitial.Show();
    }

    /// <summary>
    /// Plays incentivized ad.
    /// </summary>
    private void PlayRewarded()
    {
        // Rewarded play is reported as Fail at once, and this also drops any cached interstitial.
        HandleAdEnded(EAdResults.Fail);
        RequestCache(CACHE_DELAY_NORMAL);
    }

    /// <summary>
    /// Handler for cache completion event.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">Ad data.</param>
    private void OnLoaded(object sender, EventArgs e)
    {
        // Nothing to do here.
    }
    /// <summary>
    /// Handler for cache failure event.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">Ad data.</param>
    private void OnFailedToLoad(object sender, EventArgs e)
    {
        // The failed instance is dropped first; otherwise RequestCache would skip because an
        // interstitial still exists.
        DestroyInterstitial();
        RequestCache(CACHE_DELAY_FAIL);
    }
    /// <summary>
    /// Handler for display success event.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">Ad data.</param>
    private void OnDisplayed(object sender, EventArgs e)
    {
        // Nothing to do here.
    }
    /// <summary>
    /// Handler for click event.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">Ad data.</param>
    private void OnClicked(object sender, EventArgs e)
    {
        if (m_fnOnAdClicked != null)
            m_fnOnAdClicked();
    }

    /// <summary>
    /// Handler for ad watched event.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">Ad data.</param>
    private void OnDismissed(object sender, EventArgs e)
    {
        // The destroy must happen before RequestCache, because the cache request is ignored while
        // m_oInterstitial is non-null.
        HandleAdEnded(EAdResults.Success);
        RequestCache(CACHE_DELAY_NORMAL);
    }

    /// <summary>
    /// Handler for ad skipped event.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">Ad data.</param>
    private void OnSkipped(object sender, EventArgs e)
    {
        HandleAdEnded(EAdResults.Fail);
        RequestCache(CACHE_DELAY_NORMAL);
    }

    /// <summary>
    /// Handler for display failure event.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">Ad data.</param>
    private void OnFailedToDisplay(object sender, EventArgs e)
    {
        HandleAdEnded(EAdResults.Fail);
        RequestCache(CACHE_DELAY_FAIL);
    }
}
