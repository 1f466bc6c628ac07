using System;

namespace Wellezo.Core.Util
{
    /// <summary>
    /// Usually added to a ThreadDispatcher, this will fire every frame,
    /// so long as it is active (not disposed of).
    /// </summary>
    public interface IHeartBeat : IDisposable
    {
        /// <summary>
        /// Raised every frame for as long as the heartbeat has not been disposed.
        /// </summary>
        event Action HeartBeat;
    }
}
