using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Wellezo.Dravalin.Misocial.Common
{
    /// <summary>
    /// IAuthFlow is a controller which manages logging in and out of the various IChannels that make up an authentication flow. It enforces flow-specific
    /// business rules when attempting to connect or disconnect a particular channel.
    /// </summary>
    public interface IAuthFlow
    {
        /// <summary>
        /// Event fired when any IChannel configured with this flow changes its Pid (primary identifier).
        /// </summary>
        event EventHandler<PidChangedEventArgs> PidChanged;

        /// <summary>
        /// Indicates whether all channels configured with this flow are logged in.
        /// </summary>
        bool AllLoggedIn { get; }

        /// <summary>
        /// All IChannel objects configured with this flow.
        /// </summary>
        IEnumerable<IChannel> Channels { get; }

        /// <summary>
        /// Attempt to connect to the specified channel.
        /// </summary>
        /// <remarks>
        /// This will also check for a valid connection with any channels that are already connected and terminate those
        /// connections if they are no longer valid.
        /// </remarks>
        Task Connect(IChannel channel);

        /// <summary>
        /// Attempt to disconnect from the specified channel.
        /// </summary>
        Task Disconnect(IChannel channel);

        /// <summary>
        /// Checks all channels for valid connections and attempts to connect to them.
        /// </summary>
        Task ReconnectAll();
    }
}
