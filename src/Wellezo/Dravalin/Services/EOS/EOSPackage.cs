/*
 * Creates the EOS service from the common package's shared client and settings, and hands it the
 * device info detector and the environment name.
 */
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.EOS
{
    public class EOSPackage : IEOSPackage
    {
        public EOSPackage(IServicesCommonPackage servicesCommon, IDeviceInfoDetector deviceInfoDetector, string environment)
        {
            Service = new EOSService(servicesCommon.Client, servicesCommon.Settings, deviceInfoDetector, environment);
        }

        public IEOSService Service { get; private set; }
    }
}
