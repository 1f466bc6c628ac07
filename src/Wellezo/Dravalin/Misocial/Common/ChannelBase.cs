using System;

using System.Threading.Tasks;
using Wellezo.Core.Util;
using Wellezo.Core.Tasks;
using Wellezo.Core.ZLogger;

using Wellezo.Dravalin.Services.Common;
using Wellezo.Dravalin.Services.Auth;
using Wellezo.Dravalin.Services.Track;

using Wellezo.Dravalin.Misocial.Common;

namespace Wellezo.Dravalin.Misocial.Common {

	/** Base class for an IChannel that establishes a ServiceSession with the backend.

		If you plan on manually manipulating the session on the client, ensure that  the logic is
		thread-safe and that the ServiceSession is in the right state (more specifically, that
		the zid / snid match what you expect it to when doing a lot of session switching).

		Derived classes need to implement \link Wellezo.Dravalin.Misocial.Common.IChannel.Activate() Activate\endlink(),
		\link Wellezo.Dravalin.Misocial.Common.IChannel.Connect() Connect\endlink(), and 
		\link Wellezo.Dravalin.Misocial.Common.IChannel.Disconnect() Disconnect\endlink()
		and related functions as specified by the IChannel interface.
		\sa IChannel
		\sa ServiceSession
	 */
	public abstract class ChannelBase : IChannel {

		private static ZLogger.Logger log = new ZLogger.Logger(typeof(ChannelBase));
		/** The Snid identifier used to identify this IChannel on the backend. */
		public Snid Snid { get; protected set; }

		/** The session for the channel. */
		public ServiceSession Session { get; protected set; }

		/** TaskCompletionSource used to implement WaitForConnect. */
		private TaskCompletionSource<bool> waitForConnectTaskSource;

		private readonly IPlayerIdService playerIdService;
		private readonly IIdentitiesService identitiesService;
		protected readonly ITrackService trackService;

		/** Event that can be subscribed to to be notified when this IChannel's Pid changes. */
		public event EventHandler<PidChangedEventArgs> PidChanged;

		/** Store if the player is connected to the channel. Derived classes must utilize the IsConnected property to set/unset \c waitForConnectTaskSource */
		private bool isConnected;

		/** Create a new ChannelBase instance. */
		public ChannelBase(IPlayerIdService playerIdService, IIdentitiesService identitiesService, ITrackService trackService) {
			this.playerIdService = playerIdService;
			this.identitiesService = identitiesService;
			this.trackService = trackService;
			// Pending until the first change to connected.
			waitForConnectTaskSource = new TaskCompletionSource<bool>();
		}

		public abstract bool IsEnabled { get; protected set; }
		public bool IsConnected {
			get { return isConnected; }
			protected set {
				// Only a false-to-true change completes the source, and only a true-to-false
				// change replaces it. Setting the same value twice does nothing, so SetResult is
				// never called twice on one source.
				bool connected = value && !isConnected;
				bool disconnected = !value && isConnected;
				isConnected = value;

				if (connected) {
					waitForConnectTaskSource.SetResult(true);
				} else if (disconnected) {
					// Tasks handed out before the drop stay completed; later WaitForConnect
					// callers wait for the next connect.
					waitForConnectTaskSource = new TaskCompletionSource<bool>();
				}
			}
		}

		/** Task that completes when this IChannel has a valid ServiceSession.
			\sa ServiceSession
		 */
		public virtual Task WaitForConnect() {
			return waitForConnectTaskSource.Task;
		}

		/** Query the backend - specifically PlayerIdService's GetPidsForPrimaryZids() to retrieve the current
			PID for the session. It doesn't create a PID, it only checks the current snuid/player_id mappings.
			\sa IPlayerIdService.GetPidsForPrimaryZids()

		 */
		public virtual Task<Result> PopulatePlayerId() {
			// Requires Session to be set; its Zid is the lookup key.
			return playerIdService.GetPidsForPrimaryZids(new Zid[] { Session.Zid })
				.CallbackAndForwardErrors(task => {
					if (!task.Result.IsSuccessful) {
						return task.Result.ResetErrorCheck();
					}

					Pid? playerID;

					// A missing mapping leaves the session's current Pid in place rather than
					// clearing it.
					if (task.Result.ZidMappings.ContainsKey(Session.Zid)) {
						PidInfo info = task.Result.ZidMappings[Session.Zid];
						playerID = info.PlayerId;
					} else {
						playerID = null;
						log.Debug("GetPidsForPrimaryZids for " + Session.Zid 
							+ " returned no player ID, PID will need to be assigned.");
					}

					Pid oldPid = Session.PlayerId;

					if (playerID.HasValue) {
						Session.SetPlayerId(playerID.Value);
					}

					// The event fires only when the stored Pid actually changed; a backend mapping
					// equal to the session's Pid raises nothing.
					if (oldPid != Session.PlayerId && PidChanged != null) {
						PidChanged(this, new PidChangedEventArgs(this, oldPid));
					}

					return Result.Success();
				});
		}

		/** Get playerID. Assign a playerID if none exists.
			PopulatePlayerId queries backend for a playerID for current snid. If none exists a new playerID is generated & associated
			with the snid on backend. 
		 */
		public virtual Task<Result> PopulatePlayerIdWithDefault(Pid defaultPid) {
			return PopulatePlayerId().CallbackAndForwardErrors((task) => {
				// A new Pid is assigned only when the lookup succeeded and the session still has
				// none; a failed lookup is passed back without assigning.
				if (task.Result.IsSuccessful && !Session.HasPlayerId) {
					return AssignPlayerId(defaultPid).CallbackAndForwardErrors((assignTask) =>  {
						return (Result)assignTask.Result;
					});
				} else {
					task.Result.ResetErrorCheck();
					return task;
				}
			});
		}

		/** Assign an override playerId. This will replace any existing association on backend */
		public virtual Task<Result<AssignPlayerIdError>> AssignPlayerId(Pid pid) {
			// Captured before the call so a swap can be detected after SetPlayerId overwrites it.
			Pid? oldPid = Session.HasPlayerId ? Session.PlayerId : (Pid?)null;

			if (Session == null || !Session.HasToken) {
				throw new Exception("Cannot assign PlayerID to Channel because Channel's session either does not exist or has no token");
			}

			return playerIdService.Assign(pid, Session)
				.CallbackAndForwardErrors(task => {
					if (task.Result.IsSuccessful) {
						Session.SetPlayerId(pid);

						// A first-time assignment, or reassigning the same Pid, logs nothing and
						// raises no event; only replacing a different earlier Pid does.
						if (oldPid.HasValue && Session.PlayerId != oldPid.Value) {
							// The old Pid is sent as a long, so its string form must parse as one.
							trackService.LogAssociate("snuid_playerid_swap", String.Empty, null, 18L, long.Parse(oldPid.Value.ToString()), null)
								.DiscardErrors();

							if (PidChanged != null) {
								PidChanged(this, new PidChangedEventArgs(this, oldPid.Value));
							}
						}
					}

					return task.Result.ResetErrorCheck();
				});
		}

		/** Associate this IChannel with the given IChannel - used specifically for secondary accounts associating with a primary account.

			This is usually for adding a snid (the other for instance) to the shared parent account.
		 */ 
		public virtual Task<Result<AssociateError>> Associate(IChannel otherChannel) {
			// The other channel's session is sent through this channel's identities service, so
			// call it on the primary with the secondary as argument.
			return identitiesService.Associate(otherChannel.Session);
		}

		/** See \link Wellezo.Dravalin.Misocial.Common.IChannel.Activate Activate\endlink */
		public abstract Task Activate();

		/** See \link Wellezo.Dravalin.Misocial.Common.IChannel.Connect Connect\endlink */
		public abstract Task<ConnectResult> Connect();

		/** See \link Wellezo.Dravalin.Misocial.Common.IChannel.Disconnect Disconnect\endlink */
		public abstract Task Disconnect();

		/** See \link Wellezo.Dravalin.Misocial.Common.IChannel.Disassociate Disassociate\endlink */
		public virtual Task<Result> Disassociate(IChannel otherChannel) {
			// Only the other channel's Zid is used to remove the link.
			return identitiesService.Disassociate(otherChannel.Session.Zid);
		}
	}

}
