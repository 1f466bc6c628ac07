namespace Wellezo.Core.Net
{
    public class NetSettings
    {
        public NetSettings()
        {
            RequestTimeoutSeconds = 30;
            StatusCheckIntervalSeconds = 10f;
        }

        /// <summary>
        /// Timeout a new web request starts with.
        /// </summary>
        public int RequestTimeoutSeconds { get; set; }

        /// <summary>
        /// How often the network status is checked once the periodic check has begun.
        /// </summary>
        public float StatusCheckIntervalSeconds { get; set; }
    }
}
