namespace Wellezo.Dravalin.Misocial.Common
{
    public class MisocialCommonSettings
    {
        public MisocialCommonSettings(string gameSkuVersion, float loginMonitoringInterval = 2.5f)
        {
            GameSkuVersion = gameSkuVersion;
            LoginMonitoringInterval = loginMonitoringInterval;
        }

        /// <summary>
        /// The game's version, as the install and device-session track calls report it.
        /// </summary>
        public string GameSkuVersion { get; private set; }

        /// <summary>
        /// Seconds between the login monitor's checks.
        /// </summary>
        public float LoginMonitoringInterval { get; private set; }
    }
}
