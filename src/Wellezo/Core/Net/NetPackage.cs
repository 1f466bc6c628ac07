/*
 * Bundles the network services: it keeps the given web client and builds a NetStatus from the
 * dispatcher and settings, which reads reachability at once.
 */
using Wellezo.Core.Util;

namespace Wellezo.Core.Net
{
    public class NetPackage : INetPackage
    {
        public NetPackage(IWebClient webClient, IThreadDispatcher threadDispatcher, NetSettings settings)
        {
            WebClient = webClient;
            NetStatus = new NetStatus(threadDispatcher, settings);
        }

        public IWebClient WebClient { get; private set; }

        public INetStatus NetStatus { get; private set; }
    }
}
