using Wellezo.Core.Net;
using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.Track
{
    /// <summary>
    /// Track calls go through the batched service, which keeps them in files under
    /// storagePath/trackCalls (high priority ones in the preferences) until a batch has been sent,
    /// and sends them every few seconds, or at once on SendImmediately, with the JSON track
    /// service. Service and BatchedService are that same batched service, so the game's calls are
    /// queued and flushed together.
    /// </summary>
    public class TrackPackage : ITrackPackage
    {
        public TrackPackage(IServicesCommonPackage servicesCommon, IHeartBeat heartBeat, INetPackage net, IDeviceInfoDetector deviceInfoDetector,
            IThreadDispatcher threadDispatcher, IPreferences preferences, string storagePath)
        {
            var trackService = new TrackServiceJson(servicesCommon.Client, deviceInfoDetector);
            ITrackCallFactory factory = trackService.GetTrackCallFactory();
            var normalPriority = new BatcherSettings(50, 1000, 3, 5f, 3);
            var highPriority = new BatcherSettings(50, 1000, 3, 5f, 3);
            var settings = new BatchedTrackSettings(normalPriority, highPriority);
            var normalStorage = new FileTrackStorage(threadDispatcher, factory, storagePath, normalPriority);
            var highStorage = new PreferencesTrackStorage(preferences, factory, highPriority);
            var batchedService = new BatchedTrackService(trackService, servicesCommon.Client, net.NetStatus, heartBeat, settings, normalStorage, highStorage, null);
            Service = batchedService;
            BatchedService = batchedService;
        }

        public ITrackService Service { get; private set; }

        public IBatchedTrackService BatchedService { get; private set; }
    }
}
