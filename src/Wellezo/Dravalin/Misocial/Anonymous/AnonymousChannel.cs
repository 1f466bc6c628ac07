/*
 * Connect takes one of three paths. It reuses an unexpired session, logs in with the credentials
 * stored in the preferences, or registers first when none are stored. Register stores the new
 * account, then logs in with mayRegister false. Login replaces the account once when the stored
 * password is rejected. On success it builds the inherited Session and sets IsConnected. The three
 * preference keys are shared by all of these methods.
 */
using System;
using System.Threading.Tasks;
using Wellezo.Core.Tasks;
using Wellezo.Core.Util;
using Wellezo.Dravalin.Misocial.Common;
using Wellezo.Dravalin.Services.Auth;
using Wellezo.Dravalin.Services.Common;
using Wellezo.Dravalin.Services.Track;

namespace Wellezo.Dravalin.Misocial.Anonymous
{
    /// <summary>
    /// The device's own account, needing nothing from the player. The first connect registers the
    /// device with the auth service under a random password and keeps the account in the
    /// preferences; every connect then gets a session token for it. An account the service no
    /// longer accepts is replaced by a new one.
    /// </summary>
    public class AnonymousChannel : ChannelBase
    {
        private readonly IAuthService authService;
        private readonly IPreferences preferences;
        /// <summary>
        /// Keys are prefixed with the session name, so "main" gives "main.zid". Channels with
        /// different session names keep separate accounts.
        /// </summary>
        private readonly string zidKey;
        private readonly string snuidKey;
        private readonly string passwordKey;

        public AnonymousChannel(MisocialAnonymousSettings settings, IAuthPackage auth, ITrackService trackService, IPreferences preferences)
            : base(auth.PlayerId, auth.Identities, trackService)
        {
            this.authService = auth.Auth;
            this.preferences = preferences;
            zidKey = settings.SessionName + ".zid";
            snuidKey = settings.SessionName + ".snuid";
            passwordKey = settings.SessionName + ".password";
            Snid = Snid.Anonymous;
            IsEnabled = true;
            if (settings.NewAccountEachLaunch)
            {
                // Clearing the stored account here makes the first Connect register a new one.
                ForgetAccount();
            }
        }

        public override bool IsEnabled { get; protected set; }

        public override Task Activate()
        {
            IsEnabled = true;
            return Task.FromResult(true);
        }

        public override Task<ConnectResult> Connect()
        {
            // An unexpired token is reused without calling the service. Expires is compared with
            // UTC time.
            if (Session != null && Session.HasToken && Session.Expires > DateTime.UtcNow)
            {
                IsConnected = true;
                return Task.FromResult(new ConnectResult(Snid));
            }
            string zid = preferences.GetString(zidKey, string.Empty);
            // An empty zid means no account was ever stored, or it was forgotten.
            if (string.IsNullOrEmpty(zid))
            {
                return Register();
            }
            // A missing snuid or password is read as empty. Passing true lets a rejected stored
            // account be replaced.
            return Login(new Zid(zid), new Snuid(preferences.GetString(snuidKey, string.Empty)), preferences.GetString(passwordKey, string.Empty), true);
        }

        public override Task Disconnect()
        {
            // Only the flag is cleared and Session is kept, so a later Connect can reuse a token
            // that has not expired.
            IsConnected = false;
            return Task.FromResult(true);
        }

        private Task<ConnectResult> Register()
        {
            // The "N" format gives 32 hex digits without dashes.
            string password = Guid.NewGuid().ToString("N");
            return authService.RegisterDevice(Snid.Anonymous, password).CallbackAndForwardErrors(task =>
            {
                if (!task.Result.IsSuccessful)
                {
                    return Task.FromResult(new ConnectResult(ConnectError.ServiceLoginFailed, Snid, "Registering the device failed.", task.Result.ErrorInfo));
                }
                // The account is saved before logging in, so a failed login still leaves it for
                // the next Connect.
                preferences.SetString(zidKey, task.Result.Zid.ToString());
                preferences.SetString(snuidKey, task.Result.Snuid.ToString());
                preferences.SetString(passwordKey, password);
                preferences.Save();
                // Passing false stops a new account that is rejected from registering again, so
                // each Connect registers at most twice.
                return Login(task.Result.Zid, task.Result.Snuid, password, false);
            });
        }

        private Task<ConnectResult> Login(Zid zid, Snuid snuid, string password, bool mayRegister)
        {
            return authService.IssueToken(zid, snuid, password).CallbackAndForwardErrors(task =>
            {
                IssueTokenResult result = task.Result;
                if (!result.IsSuccessful)
                {
                    // Only InvalidPassword replaces the account. Any other error fails the connect
                    // and keeps the stored credentials.
                    if (mayRegister && result.ErrorInfo.Error == IssueTokenError.InvalidPassword)
                    {
                        ForgetAccount();
                        return Register();
                    }
                    return Task.FromResult(new ConnectResult(ConnectError.ServiceLoginFailed, Snid, "Issuing a token failed.", result.ErrorInfo));
                }
                var session = new ServiceSession(zid, Snid, snuid, result.Token, result.Expires);
                // A new token for the same account keeps the player id already known.
                if (Session != null && Session.Zid == zid && Session.HasPlayerId)
                {
                    session.SetPlayerId(Session.PlayerId);
                }
                Session = session;
                IsConnected = true;
                return Task.FromResult(new ConnectResult(Snid));
            });
        }

        private void ForgetAccount()
        {
            // All three keys go together, then Save writes the change, so a half-deleted account
            // is not left behind.
            preferences.DeleteKey(zidKey);
            preferences.DeleteKey(snuidKey);
            preferences.DeleteKey(passwordKey);
            preferences.Save();
        }
    }
}
