/*
 * Calls the auth service's registerDevice and issueToken endpoints with JSON POST bodies.
 * ServiceUtils.ExtractResponse handles each answer using that call's table of error codes and its
 * Unknown and InternalError values. A good answer is parsed into the result type, and an error
 * into the same type's error form. The services client is the only state, shared by both calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Wellezo.Core.Net;
using Wellezo.Core.Tasks;
using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.Auth
{
    /// <summary>
    /// Accounts and session tokens from the auth service.
    /// </summary>
    public class AuthService : IAuthService
    {
        /// <summary>
        /// The registerDevice error codes and the RegisterDeviceError value that each one maps to;
        /// the table is passed to ExtractResponse together with Unknown and InternalError.
        /// </summary>
        private static readonly Dictionary<string, object> registerErrors = new Dictionary<string, object>
        {
            { "auth.password_too_short", RegisterDeviceError.PasswordTooShort },
            { "auth.internal", RegisterDeviceError.InternalError }
        };

        /// <summary>
        /// The issueToken error codes, used in the same way with the IssueTokenError values.
        /// </summary>
        private static readonly Dictionary<string, object> issueTokenErrors = new Dictionary<string, object>
        {
            { "auth.invalid_password", IssueTokenError.InvalidPassword },
            { "auth.internal", IssueTokenError.InternalError }
        };

        private readonly IServiceClient serviceClient;

        public AuthService(IServiceClient serviceClient)
        {
            this.serviceClient = serviceClient;
        }

        /// <summary>
        /// Makes a new account on the network snid that the password opens.
        /// </summary>
        public Task<RegisterDeviceResult> RegisterDevice(Snid snid, string password)
        {
            // The network is sent as the enum's integer value.
            var body = new Dictionary<string, object>
            {
                { "snid", (int)snid },
                { "password", password }
            };
            return serviceClient.RequestJson("auth/v1/registerDevice", WebMethod.Post, body).CallbackAndForwardErrors(task =>
            {
                return ServiceUtils.ExtractResponse(task.Result, registerErrors, RegisterDeviceError.Unknown, RegisterDeviceError.InternalError, json =>
                {
                    // The answer must hold zid and snuid as strings; they become the new account's
                    // ids.
                    return new RegisterDeviceResult(new Zid(json.GetStringOrThrow("zid")), new Snuid(json.GetStringOrThrow("snuid")));
                }, error => new RegisterDeviceResult(error));
            });
        }

        /// <summary>
        /// A session token for the account zid (user snuid), given its password.
        /// </summary>
        public Task<IssueTokenResult> IssueToken(Zid zid, Snuid snuid, string password)
        {
            var body = new Dictionary<string, object>
            {
                { "zid", zid.ToString() },
                { "snuid", snuid.ToString() },
                { "password", password }
            };
            return serviceClient.RequestJson("auth/v1/issueToken", WebMethod.Post, body).CallbackAndForwardErrors(task =>
            {
                return ServiceUtils.ExtractResponse(task.Result, issueTokenErrors, IssueTokenError.Unknown, IssueTokenError.InternalError, json =>
                {
                    // The expiry is parsed with the invariant culture, so the device locale does
                    // not matter. AssumeUniversal reads a time without a zone as UTC, and
                    // AdjustToUniversal returns the value converted to UTC.
                    DateTime expires = DateTime.Parse(json.GetStringOrThrow("expires"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                    return new IssueTokenResult(json.GetStringOrThrow("token"), expires);
                }, error => new IssueTokenResult(error));
            });
        }
    }
}
