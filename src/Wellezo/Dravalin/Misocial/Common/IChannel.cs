using System;
using System.Threading.Tasks;
using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Auth;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Misocial.Common
{
    /// <summary>
    /// A channel represents an independent method of authenticating and connecting with Wellezo's service ecosystem. The channel is responsible for connecting,
    /// maintaining the connection and obtaining a service session (that includes a service-specific user ID) throughout the app's session.
    /// </summary>
    public interface IChannel
    {
        /// <summary>
        /// Event fired when this channel changes its Pid (primary identifier).
        /// </summary>
        event EventHandler<PidChangedEventArgs> PidChanged;

        /// <summary>
        /// The snid distinguishing this channel with.
        /// </summary>
        /// 
        /// @sa Wellezo::Dravalin::Services::Common::Snid
        Snid Snid { get; }

        /// <summary>
        /// The service session object for this channel. Includes the current service user's zid, snuid and session token.
        /// </summary>
        ServiceSession Session { get; }

        /// <summary>
        /// Indicates whether or not this channel is currently enabled to be connected to as a User Auth to the compute the game's Pid. Most useful for pruning channels that are
        /// not active, such as expired sessions or sessions from another service user.
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// Indicates whether or not this channel is currently connected.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Activate this channel in a non-user auth way. Shouldn't be used most of the time.
        /// </summary>
        Task Activate();

        /// <summary>
        /// Asynchronously connect this channel.
        /// </summary>
        Task<ConnectResult> Connect();

        /// <summary>
        /// Asynchronously wait for the channel to connect.
        /// </summary>
        Task WaitForConnect();

        /// <summary>
        /// Disconnect this channel.
        /// </summary>
        Task Disconnect();

        /// <summary>
        /// Computes the channel's Pid using data derived from this channel.
        /// </summary>
        Task<Result> PopulatePlayerId();

        /// <summary>
        /// A default implementation that initiates a connection and fetches the Pid from Wellezo.
        /// </summary>
        Task<Result> PopulatePlayerIdWithDefault(Pid defaultPid);

        /// <summary>
        /// Asynchronously assigning.
        /// </summary>
        Task<Result<AssignPlayerIdError>> AssignPlayerId(Pid pid);

        /// <summary>
        /// Associate asynchronously.
        /// </summary>
        Task<Result<AssociateError>> Associate(IChannel otherChannel);

        /// <summary>
        /// Disassociate asynchronously.
        /// </summary>
        Task<Result> Disassociate(IChannel otherChannel);
    }
}
