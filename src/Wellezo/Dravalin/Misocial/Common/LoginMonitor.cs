using Wellezo.Dravalin.Misocial.Common;
using Wellezo.Core.ZLogger;
using Wellezo.Core.Tasks;
using Wellezo.Core.Util;

using Wellezo.Dravalin.Services.Auth;
using Wellezo.Dravalin.Services.Common;
using Wellezo.Dravalin.Services.Track;

using System.Threading.Tasks;

namespace Wellezo.Dravalin.Misocial.Common {

	/** Callback for use - only matters when using the MisocialCommon package/SDK. If your game is using the MisocialCommon SDK do not create an instance of this class. 
		Use the \link Wellezo.Dravalin.Misocial.Common.MisocialCommon MisocialCommon\endlink object instead, which has a LoginMonitor instance.
		If you plan on using the \c MisocialCommon SDK for subscribing to login events use 
		\link Wellezo.Dravalin.Misocial.Common.DravalinPlayerEventsSubscriber.SubscribeDravalinPlayerEvents DravalinPlayerEventsSubscriber\endlink for greatest effect.
	 */
	public class LoginMonitor : ILoginMonitor {

		private static ZLogger.Logger log = new ZLogger.Logger(typeof(LoginMonitor));

		/** Notifier for consumers listening for login events. See \link Wellezo.Dravalin.Misocial.Common.DravalinPlayerEventsSubscriber DravalinPlayerEventsSubscriber\endlink */
		public event System.EventHandler LoginCompleted;

		/** Notifier for consumers listening for service events. See \link Wellezo.Dravalin.Misocial.Common.DravalinPlayerEventsSubscriber DravalinPlayerEventsSubscriber\endlink */
		public event System.EventHandler ServicesAvailable;

		/** The IAuthFlow currently being monitored. */
		public IAuthFlow AuthFlow { get; private set; }

		private readonly IServiceClient serviceClient;
		private readonly ITrackService trackService;
		private readonly Wellezo.Core.Util.IPreferences preferences;
		private readonly IDeviceInfoDetector deviceInfoDetector;
		private readonly MisocialCommonSettings settings;
		private bool isRunning, loggedIn, servicesAvailable;
		private const string InstallFlagKey = "dravalin.track.logInstallCallMade";

		private TaskCompletionSource<bool> servicesReadyTaskSource;

		/** Create LoginMonitor instance. It is not assosicated with any \link Wellezo.Dravalin.Misocial.Common.IAuthFlow IAuthFlow\endlink until you call
			the monitoring function.
		 */
		public LoginMonitor(MisocialCommonSettings settings, IServiceClient serviceClient,
				ITrackService trackService, Wellezo.Core.Util.IPreferences preferences, IDeviceInfoDetector deviceInfoDetector) {
			this.serviceClient = serviceClient;
			this.settings = settings;
			this.trackService = trackService;
			this.preferences = preferences;
			this.deviceInfoDetector = deviceInfoDetector;

			// Pending until services first become available.
			servicesReadyTaskSource = new TaskCompletionSource<bool>();
		}

		/** \link Wellezo.Dravalin.Misocial.Common.IAuthFlow IAuthFlow\endlink reference is attached. \link Wellezo.Dravalin.Misocial.Common.IAuthFlow.AllLoggedIn AllLoggedIn\endlink is checked frequently.
			If it is not logged in, it reconnects all of the \link Wellezo.Dravalin.Misocial.Common.IChannel IChannels\endlink.
			\sa IAuthFlow
		 */
		public void BeginMonitoring(IAuthFlow authFlow) {
			this.AuthFlow = authFlow;
			isRunning = true;
			MonitoringLoop();
		}

		/** Stop monitoring. \link Wellezo.Dravalin.Misocial.Common.IAuthFlow IAuthFlow\endlink reference is detached. \c WaitForServices() will never 
			finish because the services will never be ready (because the IAuthFlow that keeps the services alive disconnecting).
			This should only happen when the player signs out or the DRAVALIN SDK is closed/killed.
		 */
		public void EndMonitoring() {
			if(!isRunning) { return; }

			isRunning = false;
			AuthFlow = null;
			servicesAvailable = false;

			// Tasks handed out earlier keep their state; WaitForServices callers after this wait
			// on the new source.
			servicesReadyTaskSource = new TaskCompletionSource<bool>(); //create new source (since it may have completed).
		}

		/** \link Wellezo.Dravalin.Misocial.Common.IAuthFlow.AllLoggedIn AllLoggedIn\endlink is true, isn't absolute determiner for ServicesAvailable since some services can have their own cached identity even if \link Wellezo.Dravalin.Misocial.Common.IAuthFlow.AllLoggedIn AllLoggedIn\endlink is false.
			
		 */
		public Task WaitForServices() {
			return servicesReadyTaskSource.Task;
		}

		/** \link Wellezo.Dravalin.Misocial.Common.IAuthFlow IAuthFlow\endlink attached. Check \link Wellezo.Dravalin.Misocial.Common.IAuthFlow.AllLoggedIn AllLoggedIn\endlink is true, if not reconnect all. */
		private Task Check() {
			TaskCompletionSource<bool> src = new TaskCompletionSource<bool>();

			// Work is done while something is logged out or login/services are not yet reported;
			// after that, once AllLoggedIn is true, each check completes at once.
			if(!AuthFlow.AllLoggedIn || !loggedIn || !servicesAvailable) {
				AuthFlow.ReconnectAll().Callback(reconnectAllTask => {
					if(AuthFlow == null) { src.SetResult(true); return; }
					// loggedIn and servicesAvailable only become true here, so LoginCompleted fires
					// at most once per instance and ServicesAvailable at most once per monitoring session.
					if(!loggedIn && AuthFlow.AllLoggedIn) {
						loggedIn = true;

						if(LoginCompleted != null) { LoginCompleted(this, System.EventArgs.Empty); }
					}

					// Services count as available once the service client has a session, even if
					// some channels are still logged out.
					if(!servicesAvailable && serviceClient.Session != null) {
						servicesAvailable = true;

						Taxonomy taxonomy = new Taxonomy(settings.GameSkuVersion, deviceInfoDetector.OperatingSystem, deviceInfoDetector.DeviceModel, null, null);

                        trackService.LogAssociate("device_session", deviceInfoDetector.DeviceUniqueIdentifier, taxonomy)
												.DiscardErrors();

						// only log install if it hasn't already been logged (despite event name, it's a once-per-install event)
						int installCalled = preferences.GetInt(InstallFlagKey, 0);

						// The flag is set before logging, so a failed LogInstall is not retried on
						// later runs.
						if (installCalled == 0) {
							preferences.SetInt(InstallFlagKey, 1);

							trackService.LogInstall("direct", null, new Taxonomy(null, null, null, settings.GameSkuVersion, null))
														.DiscardErrors();
						}


						trackService.LogVisit(false, null, "direct")
												.DiscardErrors();

						if (!servicesReadyTaskSource.Task.IsCompleted) {
							servicesReadyTaskSource.SetResult(true);
						}

						if(ServicesAvailable != null) { ServicesAvailable(this, System.EventArgs.Empty); }
					}

					src.SetResult(true);
				});
			} else {
				src.SetResult(true);
			}

			return src.Task;
		}

		/** Run the checks in accordance with the interval specified by settings. */
		private void MonitoringLoop() {
			// EndMonitoring stops the loop at the next pass; a check already running still
			// finishes.
			if(!isRunning) { return; }

			Check().Callback(checkTask => {
				// The delay starts after each check finishes, so checks never overlap. The
				// interval is in seconds: 2.5 gives 2500 ms, and the cast drops fractions of a
				// millisecond.
				Task.Delay((int)(settings.LoginMonitoringInterval * 1000f)).Callback(delayTask => {
					MonitoringLoop();
				});
			});
		}
	}

}
