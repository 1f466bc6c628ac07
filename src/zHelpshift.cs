/*
 * Wraps the Helpshift SDK in static calls that do nothing until Init has run. Init builds a
 * persistent GameObject carrying this component, whose Awake stores the static instance that Init
 * then uses to start a coroutine. Init also registers session delegates, installs the SDK, queues
 * debug menu actions and waits for an id to use as the user identifier. The public instance
 * methods named after SDK events turn session and notification-count events into ZEventSystem
 * events, and updateMetaData sends whatever dictionary the registered delegate builds.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

/// <summary>
/// Helpshift wrappers functions.
/// </summary>
public class zHelpshift : MonoBehaviour
{

    /// <summary>
    /// Builds the meta data dictionary sent by updateMetaData; a null result means no update is
    /// sent.
    /// </summary>
    public delegate Dictionary<string, System.Object> CreateMetaDataDelegate();

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    public static void Init()
    {
        // Initialized is set only after every step below has run, so once Init has completed,
        // later calls do nothing.
        if (!Initialized)
        {
            GameObject oHelpshift = new GameObject("zHelpshift");
            // AddComponent runs Awake at once on this new active object, which sets instance
            // before the StartCoroutine call below; reordering would leave instance null there.
            oHelpshift.AddComponent<zHelpshift>();
            GameObject.DontDestroyOnLoad(oHelpshift);

            // tell the Helpshift SDK we have session delegates
            Helpshift.HelpshiftSdk.getInstance().registerSessionDelegates();
            // install Helpshift
            Helpshift.HelpshiftSdk.getInstance().install();

            // The debug menu entries are queued through ExecuteAfterLoad rather than added here
            // directly.
            WelmeRa.PlayerPrefs.ExecuteAfterLoad(LocalLoad);

            instance.StartCoroutine(WaitForZid());

            Initialized = true;
        }
    }

    /// <summary>
    /// Polls once per frame with no timeout until getZid is non-null, then sets the user identifier
    /// a single time.
    /// </summary>
    private static IEnumerator WaitForZid()
    {
        while (dravalinUtils.getZid() == null)
        {
            yield return null;
        }

        Helpshift.HelpshiftSdk.getInstance().setUserIdentifier(dravalinUtils.getZid());
    }

    /// <summary>
    /// Replaces any earlier delegate; passing null stops meta data updates.
    /// </summary>
    public static void SetCreateMetaDataDelegate(CreateMetaDataDelegate oDelegate)
    {
        ms_CreateMetaDataDelegate = oDelegate;
    }

    private static void LocalLoad()
    {
        DebugMenu.AddAction("Helpshift/Show FAQ", OnDebugShowFAQ);
        DebugMenu.AddAction("Helpshift/Show Conversation", OnDebugShowConversation);
        DebugMenu.AddAction("Helpshift/Show Alert To Rate App", OnDebugShowAlertToRateApp);
    }

    /// <summary>
    /// The int argument is unused; it only matches the DebugMenu action signature.
    /// </summary>
    private static void OnDebugShowFAQ(int i)
    {
        zHelpshift.ShowFAQ();
    }

    private static void OnDebugShowConversation(int i)
    {
        zHelpshift.ShowConversation();
    }

    private static void OnDebugShowAlertToRateApp(int i)
    {
        zHelpshift.ShowAlertToRateApp();
    }

    public static string GetPlatformTag()
    {
        // The initial value is overwritten, so the method returns "android".
        string sTag = "<unknown>";

        sTag = "android";

        return sTag;
    }

    /// <summary>
    /// Gets the number of new notifications.
    /// </summary>
    /// <returns>The get notification count.</returns>
    public static int GetNotificationCount()
    {
        // Before Init this returns 0, which looks the same as having no notifications.
        if (Initialized == true)
        {
            return Helpshift.HelpshiftSdk.getInstance().getNotificationCount(false);
        }

        return 0;
    }

    /// <summary>
    /// Gets the number of new notifications asynchronously
    /// </summary>
    public static void GetNotificationCountAsync()
    {
        if (Initialized == true)
        {
            // The return value is ignored; passing true selects the asynchronous form.
            Helpshift.HelpshiftSdk.getInstance().getNotificationCount(true);
        }
    }

    /// <summary>
    /// Shows the FAQ.
    /// </summary>
    public static void ShowFAQ()
    {
        if (Initialized == true)
        {
            Helpshift.HelpshiftSdk.getInstance().showFAQs();
        }
    }

    /// <summary>
    /// Shows the conversation.
    /// </summary>
    public static void ShowConversation()
    {
        if (Initialized == true)
        {
            Helpshift.HelpshiftSdk.getInstance().showConversation();
        }
    }

    /// <summary>
    /// Helpshift bread crumb.
    /// </summary>
    public static void LeaveBreadcrumb(string sData)
    {
        if (Initialized == true)
        {
            Helpshift.HelpshiftSdk.getInstance().leaveBreadCrumb(sData);
        }
    }

    /// <summary>
    /// Joins the event and JSON-encoded data, e.g. "Buy" with {item: "gem"} becomes "Buy -
    /// {"item":"gem"}", then goes through the one-argument overload.
    /// </summary>
    public static void LeaveBreadcrumb(string sEvent, Hashtable oData)
    {
        if (Initialized == true)
        {
            string sJSONData = ZMiniJSON.Encode(oData);
            zHelpshift.LeaveBreadcrumb(sEvent + " - " + sJSONData);
        }
    }

    /// <summary>
    /// Shows the alert to rate app.
    /// </summary>
    public static void ShowAlertToRateApp()
    {
        if (Initialized == true)
        {
            string sAppStoreURL = GetAppStoreURL();

            // GetAppStoreURL builds a non-empty string from a prefix, so this check passes
            // whenever that method is unchanged.
            if (string.IsNullOrEmpty(sAppStoreURL) == false)
            {
                Helpshift.HelpshiftSdk.getInstance().showAlertToRateAppWithURL(sAppStoreURL);
            }
        }
    }

    public static void OnAppLaunched()
    {
        LeaveBreadcrumb("App Launched");
    }

    private static string GetAppStoreURL()
    {
        string sURL = null;

        sURL = "market://details?id=" + TrackedBundleVersion.identifier;
        
        return sURL;
    }

    /// <summary>
    /// Raises the session began event.
    /// </summary>
    /// <param name="s">S.</param>
    public void helpshiftSessionBegan(string s)
    {
        ZEventSystem.Raise(new SessionBeganEvent());
    }

    /// <summary>
    /// Raises the session ended event.
    /// </summary>
    /// <param name="s">S.</param>
    public void helpshiftSessionEnded(string s)
    {
        ZEventSystem.Raise(new SessionEndedEvent());

        // Ending a session also asks for a fresh notification count.
        GetNotificationCountAsync();
    }

    public void newConversationStarted(string sMessage)
    {
    }

    public void userRepliedToConversation(string sMessage)
    {
    }

    public void userCompletedCustomerSatisfactionSurvey(string sJSON)
    {
    }

    /// <summary>
    /// Raises the did receive notification count event.
    /// </summary>
    /// <param name="sMessage">The message.</param>
    public void didReceiveNotificationCount(string sMessage)
    {
        // The message is ignored; the count is read again synchronously and is 0 if Init has not
        // run.
        ZEventSystem.Raise(new NotificationCountUpdateEvent(GetNotificationCount()));
    }

    /// <summary>
    /// Updates the meta data.
    /// </summary>
    /// <param name="s">S.</param>
    public void updateMetaData(string s)
    {
        if (ms_CreateMetaDataDelegate != null)
        {
            // Uses a local copy of the delegate, so the call goes to the delegate that passed the
            // null check.
            var oCreateStoreDelegate = ms_CreateMetaDataDelegate;

            Dictionary<string, System.Object> metaData = oCreateStoreDelegate();

            if (metaData != null)
            {
                Helpshift.HelpshiftSdk.getInstance().updateMetaData(metaData);
            }
        }
    }

    public void alertToRateAppAction(string sMessage)
    {
    }

    /// <summary>
    /// Carries the count read when the event was raised; it cannot change afterwards.
    /// </summary>
    public class NotificationCountUpdateEvent : ZGameEvent
    {
        public NotificationCountUpdateEvent(int nCount)
        {
            Count = nCount;
        }

        public int Count { get; private set; }
    }

    /// <summary>
    /// The session began event.
    /// </summary>
    public class SessionBeganEvent : ZGameEvent
    {
    }

    /// <summary>
    /// The session ended event.
    /// </summary>
    public class SessionEndedEvent : ZGameEvent
    {
    }

    #region Private Variables

    private static CreateMetaDataDelegate ms_CreateMetaDataDelegate;

    #endregion

    #region Public properties

    public static bool Initialized { get; private set; }

    /// <summary>
    /// Set in Awake; if a second zHelpshift component wakes, it replaces this reference.
    /// </summary>
    private static zHelpshift instance { get; set; }

    #endregion

    #region Private Methods

    void Awake()
    {
        instance = this;
    }

    #endregion
}
