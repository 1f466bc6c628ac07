using System;
using System.Collections.Generic;
using Wellezo.Core.Net;

namespace Wellezo.Dravalin.Misocial.Facebook
{
    /// <summary>
    /// Provides interface for Facebook API calls.
    /// </summary>
    public interface IFacebookWrapper
    {
        /// <summary>
        /// Determines whether the current session has been initialized.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Determines whether the current session has active user identity (logged in).
        /// </summary>
        bool IsLoggedIn { get; }

        /// <summary>
        /// The access token used to authenticate API calls, as well as potentially shared across other FacebookWrapper implementations.
        /// </summary>
        string AccessToken { get; }

        /// <summary>
        /// The time the access token can no longer be used to make calls.
        /// </summary>
        DateTime AccessTokenExpiresAt { get; }

        /// <summary>
        /// Initialize Facebook with the specified app ID.
        /// </summary>
        void Init(string appId, Action onInitComplete = null);

        /// <summary>
        /// Logs the player into Facebook with the given read permissions.
        /// </summary>
        void LoginWithReadPermissions(List<string> oPermissions, Action<FacebookResult> onLoginComplete = null);

        /// <summary>
        /// Logs the player into Facebook with the given publish permissions.
        /// </summary>
        void LoginWithPublishPermissions(List<string> oPermissions, Action<FacebookResult> onLoginComplete = null);

        /// <summary>
        /// Calls the Facebook API with the given endpoint, method and query parameters.
        /// </summary>
        void API(string endpoint, WebMethod method, Action<FacebookResult> onComplete = null, Dictionary<string, string> arguments = null);

        /// <summary>
        /// Show the App Requests modal.
        /// </summary>
        void AppRequest(string message, string[] recipients = null, string data = null, Action<FacebookResult> onComplete = null, string title = null, int? maxRecipients = null, string[] excludeIds = null);

        /// <summary>
        /// Shows the Feed modal.
        /// </summary>
        void Feed(
            string toId = "",
            string link = "",
            string linkName = "",
            string linkCaption = "",
            string linkDescription = "",
            string picture = "",
            string mediaSource = "",
            string actionName = "",
            string actionLink = "",
            string reference = "",
            Action<FacebookResult> onComplete = null
            );

        /// <summary>
        /// Logs the player out of Facebook, clearing any session tokens.
        /// </summary>
        void Logout();
    }
}
