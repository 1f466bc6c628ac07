using System;
using System.Threading.Tasks;

namespace Wellezo.Dravalin.Misocial.Common
{
    /// <summary>
    /// A convenience class to help monitor AuthFlow's login state to drive app logic.
    /// </summary>
    /// 
    /// <remarks>
    /// Most of the time, it is not necessary to use this class. However, if you want to, for instance, alert the app via a direct event listener
    /// or block the loading of your app until one channel is able to connect and provide you with a Pid, this can be very handy.
    /// </remarks>
    public interface ILoginMonitor
    {
        /// <summary>
        /// Event fired as soon as an IChannel within the monitored AuthFlow finishes connecting.
        /// </summary>
        event EventHandler LoginCompleted;

        /// <summary>
        /// Event fired when all IChannels within the monitored AuthFlow are finished connecting and have obtained their session tokens.
        /// </summary>
        event EventHandler ServicesAvailable;

        /// <summary>
        /// The AuthFlow object this login monitor is currently monitoring (or null).
        /// </summary>
        IAuthFlow AuthFlow { get; }

        /// <summary>
        /// Begin monitoring the login status of the given AuthFlow.
        /// </summary>
        void BeginMonitoring(IAuthFlow authFlow);

        /// <summary>
        /// End monitoring.
        /// </summary>
        void EndMonitoring();

        /// <summary>
        /// Convenience method to asynchronously wait for services to become available for all registered IChannels.
        /// </summary>
        Task WaitForServices();
    }
}
