/*
 * Connects the player's Facebook account to a services account. InitFacebook starts the SDK and
 * enables the channel again when the saved flag is set and the SDK still reports a login; Activate
 * sets that flag and Disconnect clears it. Connect refuses to run until the channel is enabled. It
 * then logs in if needed, reads the user from "/me", looks that Facebook id up among the zids, and
 * registers a new account with the access token when there is none. Last, it opens a session whose
 * token is the Facebook access token. Failures that Facebook or the services report come back as a
 * ConnectResult with ServiceLoginFailed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Wellezo.Core.Net;
using Wellezo.Core.Tasks;
using Wellezo.Core.Util;
using Wellezo.Dravalin.Misocial.Common;
using Wellezo.Dravalin.Services.Auth;
using Wellezo.Dravalin.Services.Common;
using Wellezo.Dravalin.Services.Email;
using Wellezo.Dravalin.Services.Track;

namespace Wellezo.Dravalin.Misocial.Facebook
{
    /// <summary>
    /// The player's Facebook account. Activate enables it (and remembers that for later launches);
    /// the auth flow then connects it: Facebook login with the read permissions, the user read from
    /// "/me", and the services' account for that user (registered with the Facebook token when the
    /// services don't know the user yet). The session's token is the Facebook access token. The
    /// user's email, when Facebook gives it, is added as an email contact.
    /// </summary>
    public class FacebookChannel : ChannelBase
    {
        /// <summary>
        /// Preference key that holds 1 while the channel is enabled and 0 after Disconnect, so the
        /// enabled state outlives the app's process.
        /// </summary>
        private const string EnabledKey = "misocial.facebook.enabled";

        private readonly MisocialFacebookSettings settings;
        private readonly IFacebookWrapper fb;
        private readonly IAuthService authService;
        private readonly IZidsService zidsService;
        private readonly IEmailService emailService;
        private readonly IPreferences preferences;

        public FacebookChannel(MisocialFacebookSettings settings, IFacebookWrapper fb, IAuthPackage auth, ITrackService trackService,
            IEmailService emailService, IPreferences preferences)
            : base(auth.PlayerId, auth.Identities, trackService)
        {
            this.settings = settings;
            this.fb = fb;
            this.authService = auth.Auth;
            this.zidsService = auth.Zids;
            this.emailService = emailService;
            this.preferences = preferences;
            Snid = Snid.Facebook;
        }

        /// <summary>
        /// Set to true by Activate and by ResumeIfConnectedBefore and to false only by Disconnect;
        /// Connect answers NotEnabled while it is false.
        /// </summary>
        public override bool IsEnabled { get; protected set; }

        /// <summary>
        /// Starts the Facebook SDK. A player who had connected Facebook and is still logged in to it
        /// gets the channel enabled again.
        /// </summary>
        public void InitFacebook()
        {
            // When the SDK is already initialized the resume check runs at once; otherwise it is
            // handed to Init as its callback, so IsLoggedIn is read only after the SDK is set up.
            if (fb.IsInitialized)
            {
                ResumeIfConnectedBefore();
            }
            else
            {
                fb.Init(settings.AppId, ResumeIfConnectedBefore);
            }
        }

        public override Task Activate()
        {
            IsEnabled = true;
            // Saved at once, so ResumeIfConnectedBefore finds the flag on the next launch.
            preferences.SetInt(EnabledKey, 1);
            preferences.Save();
            return Task.FromResult(true);
        }

        public override Task<ConnectResult> Connect()
        {
            if (!IsEnabled)
            {
                return Task.FromResult(new ConnectResult(ConnectError.NotEnabled, Snid, "Facebook has not been activated."));
            }
            // When the SDK already reports a login, no login dialog is opened and the step yields
            // a completed null result; otherwise the login with the configured read permissions is
            // turned into a task.
            Task<FacebookResult> login = fb.IsLoggedIn ? Task.FromResult<FacebookResult>(null)
                : FacebookTasks.Run(done => fb.LoginWithReadPermissions(settings.ReadPermissions, done));
            return login.CallbackAndForwardErrors(loginTask =>
            {
                FacebookResult result = loginTask.Result;
                // A null result means no login was tried, so only IsLoggedIn decides; a real
                // result must also be successful, which excludes both errors and cancellation.
                // Example: the player closes the dialog, Cancelled is true, and the message ends
                // with "cancelled".
                if (!fb.IsLoggedIn || (result != null && !result.IsSuccessful))
                {
                    return Task.FromResult(new ConnectResult(ConnectError.ServiceLoginFailed, Snid, "Facebook login failed: " + result));
                }
                return ReadUser();
            });
        }

        public override Task Disconnect()
        {
            // Logs out of the SDK and clears the connection, the session and the saved flag
            // together, so a later Connect answers NotEnabled and the next launch does not resume
            // the channel until Activate runs again.
            fb.Logout();
            IsConnected = false;
            IsEnabled = false;
            Session = null;
            preferences.SetInt(EnabledKey, 0);
            preferences.Save();
            return Task.FromResult(true);
        }

        private void ResumeIfConnectedBefore()
        {
            // Needs both the saved flag and a live SDK login. A player who enabled Facebook but
            // whose SDK login is gone stays disabled, and nothing here ever sets the channel back
            // to disabled.
            if (preferences.GetInt(EnabledKey, 0) == 1 && fb.IsLoggedIn)
            {
                IsEnabled = true;
            }
        }

        private Task<ConnectResult> ReadUser()
        {
            // Only id, name and email are requested; email may be missing from the answer, which
            // is handled below.
            var fields = new Dictionary<string, string> { { "fields", "id,name,email" } };
            return FacebookTasks.Run(done => fb.API("/me", WebMethod.Get, done, fields)).CallbackAndForwardErrors(task =>
            {
                FacebookResult me = task.Result;
                object id = me.Get("id");
                // A successful answer with no id also fails the connect, because the id becomes
                // the Snuid that the account lookup and the session need.
                if (!me.IsSuccessful || id == null)
                {
                    return Task.FromResult(new ConnectResult(ConnectError.ServiceLoginFailed, Snid, "Reading the Facebook user failed: " + me));
                }
                object email = me.Get("email");
                return FindAccount(new Snuid(id.ToString()), email == null ? null : email.ToString());
            });
        }

        private Task<ConnectResult> FindAccount(Snuid snuid, string email)
        {
            // Looks up a single Snuid; if the lookup fails, the connect ends with the service's
            // error info attached.
            return zidsService.MapSnuidsToZids(Snid.Facebook, new Snuid[] { snuid }).CallbackAndForwardErrors(task =>
            {
                MapZidsResult map = task.Result;
                if (!map.IsSuccessful)
                {
                    return Task.FromResult(new ConnectResult(ConnectError.ServiceLoginFailed, Snid, "Looking up the Facebook user's account failed.", map.ErrorInfo));
                }
                Zid zid;
                // A mapping means the services already know this Facebook user, so its zid is used
                // and nothing is registered.
                if (map.ZidMappings.TryGetValue(snuid, out zid))
                {
                    return Task.FromResult(Open(zid, snuid, email));
                }
                // An unknown user gets a new account under Snid.Facebook, with the current
                // Facebook access token given as RegisterDevice's password argument.
                return authService.RegisterDevice(Snid.Facebook, fb.AccessToken).CallbackAndForwardErrors(registerTask =>
                {
                    RegisterDeviceResult registered = registerTask.Result;
                    return registered.IsSuccessful ? Open(registered.Zid, snuid, email)
                        : new ConnectResult(ConnectError.ServiceLoginFailed, Snid, "Registering the Facebook user failed.", registered.ErrorInfo);
                });
            });
        }

        private ConnectResult Open(Zid zid, Snuid snuid, string email)
        {
            // The session holds the zid, this channel's Snid, the Facebook id and the Facebook
            // access token with its expiry, so calls made with this session send the Facebook
            // token.
            Session = new ServiceSession(zid, Snid, snuid, fb.AccessToken, fb.AccessTokenExpiresAt);
            IsConnected = true;
            if (!string.IsNullOrEmpty(email))
            {
                // The email contact call is not awaited and its errors are dropped, so a failed
                // contact call never fails the connect.
                emailService.AddContact(Session, email).DiscardErrors();
            }
            return new ConnectResult(Snid);
        }
    }
}
