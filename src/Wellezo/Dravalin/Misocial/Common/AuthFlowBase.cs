using System.Threading.Tasks;
using System.Collections.Generic;
using Wellezo.Core.ZLogger;
using Wellezo.Core.Tasks;
using Wellezo.Core.Util;

namespace Wellezo.Dravalin.Misocial.Common {

	/** Base for any custom Auth flow implementations. Derives from IAuthFlow and inherits all its documentation.

		Also keeps track of a list of running login attempts stored in a dictionary. Use \link WaitForConnectAttempt\endlink 
		to get the running login attempt Task or make one for an ongoing attempt to connect to complete.
		\sa IAuthFlow
		\sa AuthFlowState
	 */
	public abstract class AuthFlowBase : IAuthFlow {

		/** The primary channel for the auth flow */
		protected readonly IChannel primaryChannel;

		/** Full list of all Channels \c IAuthFlow manages. */
		protected readonly List<IChannel> channels;

		/** The list of currently authenticated \link Wellezo.Dravalin.Misocial.Common.IChannel IChannels\endlink */
		protected readonly HashSet<IChannel> loggedInChannels;

		private static ZLogger.Logger log = new ZLogger.Logger(typeof(AuthFlowBase));

		/** Notifier for consumers listening for this AuthFlow's channels changed player id. See \link Wellezo.Dravalin.Misocial.Common.DravalinPlayerEventsSubscriber DravalinPlayerEventsSubscriber\endlink */
		public event System.EventHandler<PidChangedEventArgs> PidChanged;

		/** The list of all \link Wellezo.Dravalin.Misocial.Common.IChannel IChannels\endlink managed by this IAuthFlow */
		public IEnumerable<IChannel> Channels {
			get { return channels; }
		}

		/** Dictonary that keeps track of the current running login attempts. */
		private Dictionary<IChannel, Task<ConnectResult>> runningLoginAttempts = new Dictionary<IChannel, Task<ConnectResult>>();

		/** Create a new AuthFlowBase instance that uses the given channels. */
		public AuthFlowBase(IChannel primaryChannel, IEnumerable<IChannel> channels) {
			// The channels are copied into a new list, so later changes to the caller's collection
			// have no effect. A null collection gives a list holding only the primary.
			this.primaryChannel = primaryChannel;

			loggedInChannels = new HashSet<IChannel>();
			this.channels = channels != null ? new List<IChannel>(channels) : new List<IChannel>();

			// The primary is always in the list. If it is absent it goes first; if the caller
			// included it, it keeps the caller's position.
			if (!this.channels.Contains(primaryChannel)) {
				this.channels.Insert(0, primaryChannel);
			}

			// Every channel's PidChanged is forwarded, so consumers subscribe once to the flow
			// instead of to each channel.
			foreach (IChannel channel in this.channels) {
				channel.PidChanged += HandlePidChanged;
			}
		}

		public virtual bool AllLoggedIn {
			get {
				// The primary is required even when its IsEnabled is false, matching ReconnectAll,
				// which always retries it. With no secondaries the result depends on the primary
				// alone.
				if (!IsChannelLoggedIn(primaryChannel)) { return false; }

				foreach (IChannel channel in channels) {
					if (channel.IsEnabled && !IsChannelLoggedIn(channel)) { return false; }
				}

				return true;
			}
		}

		/** Does nothing except activate the \link Wellezo.Dravalin.Misocial.Common.IChannel IChannel\endlink.
			\sa IAuthFlow
		 */
		public virtual Task Connect(IChannel channel) {
			return channel.Activate();
		}

		/** Disconnects and disassociate the given \link Wellezo.Dravalin.Misocial.Common.IChannel IChannel\endlink if it is not the primary channel.
			In the case of the primary channel being passed as the argument, this function will only return with no action.
			\sa IAuthFlow
		 */
		public virtual Task Disconnect(IChannel channel) {
			// The primary is never disassociated or disconnected here; the returned task is
			// already complete.
			if (channel == primaryChannel) {
				return Task.FromResult(true);
			}

			// A failed disassociation is only logged; the channel is disconnected either way.
			return primaryChannel.Disassociate(channel).CallbackAndForwardErrors(task => {
				if (!task.Result.IsSuccessful) {
					log.Warn("An error occured while disassociating " + channel.Snid);
				}

				return channel.Disconnect();
			});
		}

		/** Given an IChannel, return its running login attempt. Otherwise, return a dummy ConnectResult. */
		protected Task<ConnectResult> WaitForConnectAttempt(IChannel channelToWait) {
			Task<ConnectResult> runningAttempt;

			// With no attempt in flight this returns an already completed success result, so
			// callers cannot tell it apart from a finished successful attempt.
			if (!runningLoginAttempts.TryGetValue(channelToWait, out runningAttempt)) {
				return Task.FromResult(new ConnectResult(channelToWait.Snid));
			} else {
				return runningAttempt;
			}
		}

		protected bool IsChannelLoggedIn(IChannel channel) {
			// Both checks are needed. loggedInChannels is only ever added to, so IsConnected
			// screens out channels that dropped since. A connected channel counts only after its
			// Login succeeded.
			return channel.IsConnected && loggedInChannels.Contains(channel);
		}

		/** Hook up running login attempts, decides what unauthenticated IChannels to reconnect. Global success criteria is determined by \link Wellezo.Dravalin.Misocial.Common.IAuthFlow.AllLoggedIn AllLoggedIn\endlink 
		 */
		public virtual Task ReconnectAll() {
			TaskCompletionSource<bool> src = new TaskCompletionSource<bool>();
			// Entries from an earlier round are dropped; each attempt removes its own entry when
			// it finishes.
			runningLoginAttempts.Clear();

			foreach (IChannel channel in channels) {
				if (channel == primaryChannel || channel.IsEnabled) {
					if (!IsChannelLoggedIn(channel)) {
						// Per-iteration copy for the callback, which runs after the loop has moved
						// on.
						IChannel curChannel = channel;
						Task<ConnectResult> connectAttempt = Login(channel).Callback(task => {
							ConnectResult result;

							// Faults and cancellations become error results, so the entry is still
							// removed and the returned task still completes.
							if (task.IsFaulted) {
								result = new ConnectResult(ConnectError.InternalError, curChannel.Snid,
									"Exception while attempting to reconnect.", null, task.Exception.InnerException);
							} else if (task.IsCanceled) {
								result = new ConnectResult(ConnectError.Unknown, curChannel.Snid, "Attempt to login was canceled.");
							} else {
								if (!task.Result.IsSuccessful) {
									log.Error("A Login error occurred while reconnecting. Snid - "
										+ curChannel.Snid + " error - " + task.Result.ErrorInfo.ErrorString);
								} else {
									loggedInChannels.Add(curChannel);
								}

								result = task.Result;
							}

							runningLoginAttempts.Remove(curChannel);

							// The last attempt to finish completes the round, always with true;
							// whether the round worked is judged afterwards through AllLoggedIn.
							if (runningLoginAttempts.Count == 0) {
								src.SetResult(true);
							}

							return result;
						});

						runningLoginAttempts[channel] = connectAttempt;
					}
				}
			}

			if (runningLoginAttempts.Count == 0) {
				src.TrySetResult(true);
			}

			return src.Task;
		}

		/** Override to specify how to login to each \link Wellezo.Dravalin.Misocial.Common.IChannel IChannel\endlink. 

			This method is generally called when a \link Wellezo.Dravalin.Misocial.Common.IChannel IChannel\endlink loses its authentication
			or if its the first-time authenticating.
			Each \link Wellezo.Dravalin.Misocial.Common.IChannel IChannel\endlink should have its own connection routine. Ex. Secondary IChannels
			usually wait for a primary login to succeed before attempting any kind of assocation.
		 */
		protected abstract Task<ConnectResult> Login(IChannel channel);

		private void HandlePidChanged(object sender, PidChangedEventArgs args) {
			// Re-raised with the flow as sender; the args still name the originating channel.
			if (PidChanged != null) {
				PidChanged(this, args);
			}
		}

	}

}
