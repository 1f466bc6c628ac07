/*
 * Builds one ServiceClient from the net package's web client and the settings, and exposes both,
 * so other service packages send through that single client.
 */
using Wellezo.Core.Net;

namespace Wellezo.Dravalin.Services.Common
{
    public class ServicesCommonPackage : IServicesCommonPackage
    {
        public ServicesCommonPackage(INetPackage net, ServicesSettings settings)
        {
            Settings = settings;
            Client = new ServiceClient(net.WebClient, settings);
        }

        public ServicesSettings Settings { get; private set; }

        public IServiceClient Client { get; private set; }
    }
}
