// Stand-in for the ZAP ad SDK's TargetingContext: who the ads are for.
namespace Wellezo.ZAP.Unity
{
    public class TargetingContext
    {
        public string PlayerId { get; set; }
        public string FacebookId { get; set; }
        public string FacebookToken { get; set; }
    }
}
