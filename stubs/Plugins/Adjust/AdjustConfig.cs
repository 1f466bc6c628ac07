// Stand-in for the Adjust SDK's AdjustConfig: the app token and environment the SDK starts with.
namespace com.adjust.sdk
{
    public class AdjustConfig
    {
        public AdjustConfig(string appToken, string environment)
        {
            AppToken = appToken;
            Environment = environment;
        }

        public string AppToken { get; private set; }
        public string Environment { get; private set; }
    }
}
