// Stand-in for the ZAP ad SDK's InterstitialAd: caches an ad for a slot, shows it and raises its events on later frames.
using System;

namespace Wellezo.ZAP.Unity
{
    public class InterstitialAd : IDisposable
    {
        public event EventHandler AdLoaded;
        public event EventHandler AdFailedToLoad;
        public event EventHandler AdDisplayed;
        public event EventHandler AdFailedToDisplay;
        public event EventHandler AdDismissed;
        public event EventHandler AdSkipped;
        public event EventHandler AdClicked;

        private bool m_bDisposed;

        public InterstitialAd(string adSlot)
        {
            AdSlot = adSlot;
        }

        public string AdSlot { get; private set; }
        public bool Available { get; private set; }

        public void Precache()
        {
            StandIn.VendorLoop.Post(delegate
            {
                Available = AdsRunner.Current != null && AdsRunner.HasFill;
                Say(Available ? "loaded" : "failed to load: " + (AdsRunner.Current == null ? "not started" : "no fill"));
                Raise(Available ? AdLoaded : AdFailedToLoad);
            });
        }

        // Displayed (and tapped, if the person does), then on the next frame watched to the end
        // (dismissed) or skipped.
        public void Show()
        {
            bool bShown = Available;
            Available = false;
            StandIn.VendorLoop.Post(delegate
            {
                if (!bShown)
                {
                    Say("failed to show: none loaded");
                    Raise(AdFailedToDisplay);
                    return;
                }
                Say("shown");
                Raise(AdDisplayed);
                if (AdsRunner.TapAd)
                {
                    Say("tapped");
                    Raise(AdClicked);
                }
                StandIn.VendorLoop.Post(delegate
                {
                    Say(AdsRunner.WatchToEnd ? "watched to the end, closed" : "skipped, closed");
                    Raise(AdsRunner.WatchToEnd ? AdDismissed : AdSkipped);
                });
            });
        }

        // Drops the handlers; a disposed ad raises nothing more.
        public void Dispose()
        {
            m_bDisposed = true;
            Available = false;
            AdLoaded = AdFailedToLoad = AdDisplayed = AdFailedToDisplay = AdDismissed = AdSkipped = AdClicked = null;
        }

        // Only while the ad is in the game's hands: a disposed ad does nothing more.
        private void Say(string sWhat)
        {
            if (!m_bDisposed)
                StandIn.StandInLog.Say("ads", "ZAP " + AdSlot + " " + sWhat);
        }

        private void Raise(EventHandler oHandler)
        {
            if (!m_bDisposed && oHandler != null)
                oHandler(this, EventArgs.Empty);
        }
    }
}
