// Stand-in for the ZAP ad SDK's AdsRunner (Wellezo.ZAP.Unity): starts the ad service for an app with a targeting context.
namespace Wellezo.ZAP.Unity
{
    public class AdsRunner
    {
        // Whether the ad service has an ad to give, whether the person taps a shown ad, and whether
        // they watch it to the end.
        public static bool HasFill = true;
        public static bool TapAd = false;
        public static bool WatchToEnd = true;

        // The runner last started; ads load only once one has.
        public static AdsRunner Current { get; private set; }

        public TargetingContext Context { get; private set; }
        public string AppId { get; private set; }
        public int ClientId { get; private set; }

        public void Start(TargetingContext context, string appId, int clientId)
        {
            Context = context;
            AppId = appId;
            ClientId = clientId;
            Current = this;
            StandIn.StandInLog.Say("ads", "ZAP started for app " + appId);
        }
    }
}
