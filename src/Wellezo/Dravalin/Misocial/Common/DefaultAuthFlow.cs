using System.Threading.Tasks;
using System.Collections.Generic;
using Wellezo.Core.Util;
using Wellezo.Core.Tasks;
using Wellezo.Core.ZLogger;

using Wellezo.Dravalin.Services.Common;
using Wellezo.Dravalin.Services.Auth;

namespace Wellezo.Dravalin.Misocial.Common {

	/** Base class that handles authenticating with the DRAVALIN backend. Unless really needed \c IAuthFlow should not be extended directly.  
		Instead, you should inherit from this class so you don't have to reimplement behavior common to all possible cases.
	 */
	public class DefaultAuthFlow : AuthFlowBase {

		private static ZLogger.Logger log = new ZLogger.Logger(typeof(DefaultAuthFlow));
		private readonly IServiceClient serviceClient;

		public DefaultAuthFlow(IChannel primaryChannel, IEnumerable<IChannel> channels, IServiceClient serviceClient)
			: base(primaryChannel, channels) {
			this.serviceClient = serviceClient;
		}

		/** Given a \link Wellezo.Dravalin.Misocial.Common.IChannel IChannel\endlink instance, connect using its session. 
			If the \link Wellezo.Dravalin.Misocial.Common.IChannel IChannel\endlink is not the primary channel attempt to associate
			it with the primary \link Wellezo.Dravalin.Misocial.Common.IChannel IChannel\endlink's snid.

			\c Login accepts the \link Wellezo.Dravalin.Misocial.Common.IChannel IChannel\endlink object and ensures all
			necessary preconditions are actively looking at the state of that particular \link Wellezo.Dravalin.Misocial.Common.IChannel IChannel\endlink.
			Secondary channels will not be able to authenticate until the primary \link Wellezo.Dravalin.Misocial.Common.IChannel IChannel\endlink finishes
			connecting.
		 */
		protected override Task<ConnectResult> Login(IChannel channel) {
			// The primary is picked by reference, matching how AuthFlowBase stores it.
			if (channel == primaryChannel) {
				return LoginPrimary(channel);
			} else {
				return LoginSecondary(channel);
			}
		}

		/** Private method to handle login precondtions for primary channels.
			Essentially the primary channel has no dependency to connect but we apply additonal logic:
					1) upon connection lets assign a player id immediately. If the channel already 
					has a player id no action is taken, else a new player id is generated & assigned.
					2) Can't connect if player id fails to assign.
		 */
		private Task<ConnectResult> LoginPrimary(IChannel channel) {
			// Order matters: activate, then connect, and only after a successful connect make this
			// session the service client's session.
			return channel.Activate().CallbackAndForwardErrors(activateTask => {
				Task<ConnectResult> connectTask = channel.Connect();
				return connectTask.CallbackAndForwardErrors(task => {
					if (!task.Result.IsSuccessful) {
						task.Result.ResetErrorCheck();
						return task;
					} else {
						// A failed connect returns before this, leaving the client's session
						// unchanged.
						serviceClient.SetSession(channel.Session);
						// The default Pid is derived from the session's Zid and is only used when
						// the backend has no mapping.
						return channel.PopulatePlayerIdWithDefault(Pid.FromZid(channel.Session.Zid))
							.CallbackAndForwardErrors(populateTask => {
								// A Pid failure fails the whole login, so the primary is not
								// recorded as logged in.
								return populateTask.Result.IsSuccessful ? new ConnectResult(channel.Snid) 
									: new ConnectResult(ConnectError.InternalError, channel.Snid, "PopulatePlayerIdWithDefault failed.", populateTask.Result.ErrorInfo);
							});
					}
				});
			});
		}

		/** Private method that handles login logic for secondary \link Wellezo.Dravalin.Misocial.Common.IChannel IChannels\endlink.
			Essentially for secondary \link Wellezo.Dravalin.Misocial.Common.IChannel IChannels\endlink we need to ensure:
			1) Primary channel is connected before attempting to associate / connect 
			2) Channel associates successfully with primary \link Wellezo.Dravalin.Misocial.Common.IChannel IChannel\endlink.
			Outside of these conditions we ignore the player ID.
		 */
		private Task<ConnectResult> LoginSecondary(IChannel channel) {
			// The secondary connects on its own first; only association waits for the primary.
			return channel.Connect().CallbackAndForwardErrors(connectTask => {
				if (!connectTask.Result.IsSuccessful) {
					connectTask.Result.ResetErrorCheck();
					return connectTask;
				} else {
					return primaryChannel.WaitForConnect().CallbackAndForwardErrors(waitPrimaryTask => {
						// Being connected is not enough. The primary must also have been recorded
						// as logged in by its own attempt, or this attempt fails with
						// InternalError and is retried on a later round.
						return IsChannelLoggedIn(primaryChannel) ?
							primaryChannel.Associate(channel).CallbackAndForwardErrors(associateTask => {

								return associateTask.Result.IsSuccessful ? new ConnectResult(channel.Snid)
									: new ConnectResult(ConnectError.InternalError, channel.Snid, "Associate failed.", associateTask.Result.ErrorInfo);
							})
                            : Task.FromResult(new ConnectResult(ConnectError.InternalError, channel.Snid, "Primary channel connect failed, cannot connect to secondary."));
					});
				}
			});
		}

	}

	/// <summary>
	/// Raised after the change. OldPid is the value before it, and the new value is read from
	/// Channel.
	/// </summary>
	public class PidChangedEventArgs : System.EventArgs {
		/** The IChannel whose Pid changed. */
		public IChannel Channel { get; private set; }
		/** Old Pid */
		public Pid OldPid { get; private set; }

		/** Initialize event. */
		public PidChangedEventArgs(IChannel channel, Pid oldPid) {
			Channel = channel;
			OldPid = oldPid;
		}
	}

}
