// Stand-in for Facebook.Unity's FB: a sign-in and graph service with no network, answered by FacebookStandIn's in-memory graph.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public static class AppEventName
    {
        public const string ActivatedApp = "fb_mobile_activate_app";
        public const string CompletedTutorial = "fb_mobile_tutorial_completion";
        public const string Purchased = "fb_mobile_purchase";
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static string AppId { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null && AccessToken.CurrentAccessToken.ExpirationTime > DateTime.UtcNow; }
        }

        // Starts with the app id the settings select.
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            Init(FacebookSettings.AppId, onHideUnity: onHideUnity, onInitComplete: onInitComplete);
        }

        public static void Init(string appId, string clientToken = null, bool cookie = true, bool logging = true, bool status = true, bool xfbml = false,
                                bool frictionlessRequests = true, string authResponse = null, string javascriptSDKLocale = "en_US",
                                HideUnityDelegate onHideUnity = null, InitDelegate onInitComplete = null)
        {
            // Only the app id and the init callback are used, and the other arguments are ignored.
            // A null or empty app id is accepted, where the SDK throws ArgumentException. A second
            // call simply starts over. The callback runs at once, while the SDK calls it later,
            // once initialisation completes.
            AppId = appId;
            IsInitialized = true;
            if (onInitComplete != null)
                onInitComplete();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(permissions, callback);
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(permissions, callback);
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            StandInResult oResult = IsInitialized ? FacebookStandIn.Graph(query, method, formData) : NotInitialized();
            if (callback != null)
                callback(oResult);
        }

        // The form's fields are not read: nothing in the game builds one.
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData)
        {
            API(query, method, callback, (IDictionary<string, string>)null);
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
                                      int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            StandInResult oResult = IsInitialized ? FacebookStandIn.SendRequest(message, to, excludeIds, maxRecipients, data, title) : NotInitialized();
            if (callback != null)
                callback(oResult);
        }

        public static void ActivateApp()
        {
            // Events are logged here even before Init, where the SDK throws.
            FacebookStandIn.AddAppEvent(new FacebookStandIn.AppEvent(AppEventName.ActivatedApp, null, null));
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            FacebookStandIn.AddAppEvent(new FacebookStandIn.AppEvent(logEvent, valueToSum, parameters));
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
            Dictionary<string, object> oParams = parameters != null ? new Dictionary<string, object>(parameters) : new Dictionary<string, object>();
            oParams["fb_currency"] = currency;
            FacebookStandIn.AddAppEvent(new FacebookStandIn.AppEvent(AppEventName.Purchased, logPurchase, oParams));
        }

        // The stand-in user accepts at once; the permissions asked are added to those already granted.
        private static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            StandInResult oResult = IsInitialized ? FacebookStandIn.LogIn(permissions) : NotInitialized();
            if (callback != null)
                callback(oResult);
        }

        /// <summary>
        /// Before Init, API, AppRequest and the log-ins hand their callback this failed result,
        /// whereas the SDK throws NullReferenceException.
        /// </summary>
        private static StandInResult NotInitialized()
        {
            return StandInResult.Failed("FB.Init() has not been called");
        }
    }
}
