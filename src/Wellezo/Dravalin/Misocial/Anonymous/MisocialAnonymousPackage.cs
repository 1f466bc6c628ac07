/*
 * Builds the anonymous channel from the settings, the auth package, the track package's service
 * and the preferences, and exposes the channel together with the settings.
 */
using Wellezo.Core.Util;
using Wellezo.Dravalin.Misocial.Common;
using Wellezo.Dravalin.Services.Auth;
using Wellezo.Dravalin.Services.Common;
using Wellezo.Dravalin.Services.Track;

namespace Wellezo.Dravalin.Misocial.Anonymous
{
    public class MisocialAnonymousPackage : IMisocialAnonymousPackage
    {
        public MisocialAnonymousPackage(MisocialAnonymousSettings settings, IMisocialCommonPackage misocialCommon, IAuthPackage auth, ITrackPackage track,
            IPreferences preferences, IDeviceInfoDetector deviceInfoDetector)
        {
            Settings = settings;
            // The channel is created here, so a NewAccountEachLaunch setting clears the stored
            // account as soon as the package is built.
            Channel = new AnonymousChannel(settings, auth, track.Service, preferences);
        }

        public MisocialAnonymousSettings Settings { get; private set; }

        public AnonymousChannel Channel { get; private set; }
    }
}
