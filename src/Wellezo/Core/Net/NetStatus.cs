/*
 * Keeps an online flag from the engine's reachability. The constructor takes a first reading, and
 * StartPeriodicCheck starts one dispatcher timer that takes a new reading and restarts itself with
 * the configured interval. IsOnline returns the last reading.
 */
using UnityEngine;
using Wellezo.Core.Util;

namespace Wellezo.Core.Net
{
    /// <summary>
    /// Network status from the engine's reachability, checked at creation and then, once started,
    /// every StatusCheckIntervalSeconds on the main thread.
    /// </summary>
    public class NetStatus : INetStatus
    {
        private readonly IThreadDispatcher threadDispatcher;
        private readonly NetSettings settings;
        private ITimer timer;
        /// <summary>
        /// Volatile so that a read on another thread sees the value most recently written by a
        /// check.
        /// </summary>
        private volatile bool isOnline;

        public NetStatus(IThreadDispatcher threadDispatcher, NetSettings settings)
        {
            this.threadDispatcher = threadDispatcher;
            this.settings = settings;
            Check();
        }

        public bool IsOnline
        {
            get { return isOnline; }
        }

        public void StartPeriodicCheck()
        {
            // A second call leaves the existing timer running, so there is only one periodic
            // check.
            if (timer == null)
            {
                timer = threadDispatcher.StartTimer(settings.StatusCheckIntervalSeconds, PeriodicCheck);
            }
        }

        private void PeriodicCheck()
        {
            Check();
            timer.RestartWithTime(settings.StatusCheckIntervalSeconds);
        }

        private void Check()
        {
            // Any reachability other than NotReachable, carrier or local network, counts as
            // online; it says nothing about whether a given server answers.
            isOnline = Application.internetReachability != NetworkReachability.NotReachable;
        }
    }
}
