using Wellezo.Core.CustomCoroutines;
using Wellezo.Core.Net;
using Wellezo.Dravalin.Services.Common;
using Wellezo.Dravalin.Services.Track;
using Wellezo.Payments.IAP.Impl;

namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// Builds the purchase client: the catalog download, the purchase services, the game's
    /// transaction queue and the store. The last package built is the one native callbacks reach.
    /// </summary>
    public class InAppPurchasePackage : IInAppPurchasePackage
    {
        /// <summary>
        /// The signed catalog of this app, on the services host.
        /// </summary>
        private const string CatalogResource = "meco/v3/catalogs/";

        private const int CatalogTimeout = 10;

        public static InAppPurchasePackage instance { get; private set; }

        public InAppPurchasePackage(INetPackage net, IServicesCommonPackage servicesCommon, ITrackPackage track, CoroutinesPackage coroutinesPackage,
                                    ServicesSettings servicesSettings, InAppPurchaseSettings settings, IDeviceInfoDetector deviceInfoDetector)
        {
            Settings = settings;
            Coroutines coroutines = coroutinesPackage.Coroutines;
            IServiceClient serviceClient = servicesCommon.Client;

            LogService.Initialize(serviceClient, coroutines, settings);

            string catalogUrl = servicesSettings.BaseUrl.TrimEnd('/') + "/" + CatalogResource + settings.WellezoAppId;
            var catalogService = new CatalogService(net.WebClient, catalogUrl, CatalogTimeout, settings.ClientSharedKey);
            var inAppPurchaseService = new InAppPurchaseService(net.WebClient, serviceClient, servicesSettings, settings, deviceInfoDetector);
            var transactionQueue = new TransactionQueue(coroutines, settings);

            InAppPurchase = new InAppPurchase(catalogService, inAppPurchaseService, serviceClient, coroutines, track.Service, settings, transactionQueue);
            instance = this;
        }

        public IInAppPurchase InAppPurchase { get; private set; }

        public InAppPurchaseSettings Settings { get; private set; }
    }
}
