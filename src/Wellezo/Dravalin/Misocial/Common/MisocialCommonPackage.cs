/*
 * Builds the one login monitor shared through this package from the common settings, the services
 * client, the track service, the preferences and the device info detector. It keeps the settings
 * next to the monitor so other packages can read the game version and the check interval from the
 * same object.
 */
using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Common;
using Wellezo.Dravalin.Services.Track;

namespace Wellezo.Dravalin.Misocial.Common
{
    public class MisocialCommonPackage : IMisocialCommonPackage
    {
        public MisocialCommonPackage(MisocialCommonSettings settings, IServicesCommonPackage servicesCommon, ITrackPackage track,
            IPreferences preferences, IDeviceInfoDetector deviceInfoDetector)
        {
            Settings = settings;
            // The monitor takes the client and the track service from their packages here, once,
            // so every user of this package shares the same monitor instance.
            LoginMonitor = new LoginMonitor(settings, servicesCommon.Client, track.Service, preferences, deviceInfoDetector);
        }

        public MisocialCommonSettings Settings { get; private set; }

        public ILoginMonitor LoginMonitor { get; private set; }
    }
}
