/*
 * Wraps the Facebook Unity SDK as a static facade that lets only one SDK request be in flight at a
 * time. Each request method first calls HandleBusy. That either fails the caller at once with a
 * "busy!" result, or stores the caller's callback, arms a 15-second deadline and registers Process
 * with ZProcessor. The SDK always answers into Callback, which clears the busy state and passes
 * the result to the stored callback wrapped in FacebookResult. If the deadline passes first,
 * Process sends "timed out!" and marks the request timed out for Callback. App-request deletions
 * can also be queued and run one at a time through the same busy gate, with results reported via
 * ZSplunk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Wellezo.Dravalin.Misocial.Facebook;
using Facebook.Unity;
using UnityEngine;

public static class ZFacebook
{
    /// <summary>
    /// LogAppEvent maps these values to SDK predefined event names; a value with no case there is
    /// not logged.
    /// </summary>
    public enum EAppEvent
    {
        CompletedTutorial,
    };

	/// <summary>
	/// IsInitialized
	/// </summary>
	public static bool IsInitialized
	{
		get { return FB.IsInitialized; }
	}

	/// <summary>
	/// IsLoggedIn
	/// </summary>
	public static bool IsLoggedIn
	{
		get { return FB.IsLoggedIn; }
	}

	/// <summary>
	/// AppId
	/// </summary>
	public static string AppId
	{
		get { return FB.AppId; }
	}


    /// <summary>
	/// SplunkEventReporting
    /// </summary>
    public static bool SplunkEventReporting { get; set; }

	/// <summary>
	/// AccessToken
	/// </summary>
    public static string AccessToken
	{
		// Null when the SDK holds no current access token, otherwise that token's string.
		get { return Facebook.Unity.AccessToken.CurrentAccessToken == null ? null : Facebook.Unity.AccessToken.CurrentAccessToken.TokenString; }
	}

	/// <summary>
	/// UserId
	/// </summary>
    public static string UserId
	{
		// Null in the same case as AccessToken, otherwise the user id carried by the current
		// token.
		get { return Facebook.Unity.AccessToken.CurrentAccessToken == null ? null : Facebook.Unity.AccessToken.CurrentAccessToken.UserId; }
	}

	/// <summary>
	/// API
	/// </summary>
    public static void API(string endpoint, WebMethod method, Action<FacebookResult> onComplete = null, Dictionary<string, string> arguments = null)
	{
		// A true return means another request is pending and onComplete has already received a
		// "busy!" result, so the SDK is not called. Otherwise onComplete is stored and the SDK
		// replies into Callback, never into onComplete directly.
		if (!HandleBusy(onComplete))
		{
			Facebook.Unity.HttpMethod fbMethod = ConvertMethod(method);
			FB.API(endpoint, fbMethod, Callback, arguments);
		}
	}

	/// <summary>
	/// API
	/// </summary>
    public static void API(string endpoint, WebMethod method, Action<FacebookResult> onComplete, WWWForm oForm)
    {
        if (!HandleBusy(onComplete))
        {
            Facebook.Unity.HttpMethod fbMethod = ConvertMethod(method);
            // Same gate as the dictionary overload, but the request body comes from the form.
            FB.API(endpoint, fbMethod, Callback, oForm);
        }
    }

	/// <summary>
	/// AppRequest
	/// </summary>
    public static void AppRequest(string message, string[] recipients = null, string[] filters = null, string[] excludeIds = null, int? maxRecipients = null, string data = null, string title = null, Action<FacebookResult> onComplete = null)
	{
		if (!HandleBusy(onComplete))
		{
			FB.AppRequest(message, recipients, null, excludeIds, maxRecipients, data, title, Callback);
		}
	}

    private static string ms_sDeleteAppRequest;
    /// <summary>
    /// DeleteAppRequest deletes the given request
    /// </summary>
    public static void DeleteAppRequest(string sRequestID, Action<FacebookResult> pfnCallback)
    {
        if (!HandleBusy(pfnCallback))
        {
            // Deletion is a Graph DELETE on "/" plus the request id, gated like every other
            // request.
            FB.API("/" + sRequestID, HttpMethod.DELETE, Callback);
        }
    }

    /// <summary>
    /// FIFO of request ids waiting to be deleted. ProcessDeleteAppRequests stays registered with
    /// ZProcessor while the list is non-empty. Duplicate ids are queued and deleted twice.
    /// </summary>
    private static List<string> ms_oDeleteAppRequests = new List<string>();
    private static bool ms_bProcessingDeleteAppRequest = false;
    public static void DeleteAppRequestAsync(string sRequestID)
    {
        lock (ms_oDeleteAppRequests)
        {
            // Registering only when the list goes from empty to non-empty keeps a single
            // registration; DeleteAppRequestCallback unregisters when it empties again.
            if (ms_oDeleteAppRequests.Count == 0)
            {
                ZProcessor.Register(ProcessDeleteAppRequests);
            }
            ms_oDeleteAppRequests.Add(sRequestID);
        }
    }

    /// <summary>
    /// Runs on each ZProcessor tick and starts the head of the queue only when no facade request is
    /// in flight, no deletion is already running and the device is online. The head stays queued
    /// until a deletion succeeds.
    /// </summary>
    private static void ProcessDeleteAppRequests()
    {
        if (!ms_bBusy && !ms_bProcessingDeleteAppRequest && dravalinUtils.IsOnline)
        {
            ms_bProcessingDeleteAppRequest = true;
            ms_sDeleteAppRequest = ms_oDeleteAppRequests[0];
            ZFacebook.DeleteAppRequest(ms_sDeleteAppRequest, ZFacebook.DeleteAppRequestCallback);
        }
    }

    private static void DeleteAppRequestCallback(FacebookResult oResult)
    {
        string sType = "DeleteAppRequest";
        Hashtable oParams = new Hashtable();
        oParams.Add("facebook_id", UserId);
        oParams.Add("request_id", ms_sDeleteAppRequest);
        // A timeout from Process also arrives here as an error, so it takes the else branch.
        if (oResult.Error == null)
        {
            if (ZFacebook.SplunkEventReporting)
            {
                oParams.Add("response", oResult.Text);
                ZSplunk.Event("Facebook", sType, oParams);
            }
            // The head is removed only on success. On error it stays first, and the next tick
            // retries the same id.
            lock (ms_oDeleteAppRequests)
            {
                ms_oDeleteAppRequests.PopFirst();
                if (ms_oDeleteAppRequests.Count == 0)
                {
                    ZProcessor.Unregister(ProcessDeleteAppRequests);
                }
            }
        }
        else
        {
            oParams.Add("class", "Facebook");
            oParams.Add("type", sType);
            ZSplunk.Error(oResult.Error, oParams);
        }
        // Cleared on both paths so the next tick can start the next id, or retry the same one.
        ms_bProcessingDeleteAppRequest = false;
    }

	/// <summary>
	/// LogInWithReadPermissions gets user data with generic read permissions
	/// </summary>
    public static void LogInWithReadPermissions(string[] aPermissions, Action<FacebookResult> onLoginComplete = null)
    {
        if (!HandleBusy(onLoginComplete))
        {
			FB.LogInWithReadPermissions(aPermissions, Callback);
        }
    }

	/// <summary>
	/// LogInWithPublishPermissions gets user data with generic publish permissions
	/// </summary>
    public static void LogInWithPublishPermissions(string[] aPermissions, Action<FacebookResult> onLoginComplete = null)
    {
        if (!HandleBusy(onLoginComplete))
        {
			FB.LogInWithPublishPermissions(aPermissions, Callback);
        }
    }

	/// <summary>
	/// LogOut
	/// </summary>
    public static void LogOut()
	{
		if (IsLoggedIn)
		{
			FB.LogOut();
		}
	}

	/// <summary>
	/// FeedShare ("share" in facebook's UI)
	/// </summary>
    public static void FeedShare(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "", string picture = "", string mediaSource = "", Action<FacebookResult> onComplete = null)
    {
        // Facebook.FeedShare doesn't exist anymore
    }

    #region Internal methods
	/// <summary>
	/// Paused - activates the app again when it is resumed
	/// </summary>
    public static void Paused(bool bPaused)
	{
        // Only a resume (bPaused false) of an initialized SDK reactivates the app; pausing does
        // nothing.
        if (!bPaused && IsInitialized)
		{
            ActivateApp();
		}
	}

    public static void ActivateApp()
    {
        FB.ActivateApp();
    }

    /// <summary>
    /// Goes straight to the SDK, without HandleBusy, so it never waits for or blocks other
    /// requests.
    /// </summary>
    public static void LogPurchase(float fAmount, string sCurrency)
    {
        FB.LogPurchase(fAmount, sCurrency);
    }

    public static void LogAppEvent(ZFacebook.EAppEvent eAppEvent)
    {
        string sPredefinedEvent   = null;

        switch (eAppEvent)
        {
            case ZFacebook.EAppEvent.CompletedTutorial:     sPredefinedEvent = Facebook.Unity.AppEventName.CompletedTutorial;  break;
        }

        // Stays null for enum values without a case above, and then nothing is sent.
        if (sPredefinedEvent != null)
        {
            FB.LogAppEvent(sPredefinedEvent);
        }
    }

    // ------------------------------------------------------------------------
	/// <summary>
	/// ConvertMethod - helper
	/// </summary>
	private static Facebook.Unity.HttpMethod ConvertMethod(WebMethod eRenrobexMethod)
	{
		Facebook.Unity.HttpMethod ms_eFBMethod;
		// POST and DELETE map directly; GET and any other value become an SDK GET.
		switch (eRenrobexMethod)
		{
            case WebMethod.POST:            ms_eFBMethod = Facebook.Unity.HttpMethod.POST;        break;
			case WebMethod.DELETE:			ms_eFBMethod = Facebook.Unity.HttpMethod.DELETE;	  break;
            default:                        ms_eFBMethod = Facebook.Unity.HttpMethod.GET;  break;
		}
		return ms_eFBMethod;
	}
    #endregion //~Internal Methods

	#region calling SDK helpers
	/// <summary>
	/// A minimal IResult carrying only an Error string; ResultDictionary and RawResult stay null
	/// and Cancelled stays false. Used to build the local "busy!" and "timed out!" results.
	/// </summary>
	private class FBError : Facebook.Unity.IResult
	{
		public FBError(string sError)
		{
			Error = sError;
		}

		public string Error { get; private set; }
		public IDictionary<string, object> ResultDictionary { get; private set; }
		public string RawResult { get; private set; }
		public bool Cancelled { get; private set; }
	}

	/// <summary>
	/// Deadline on the realtimeSinceStartup clock, which ignores Time.timeScale. Example: a request
	/// started at 100.0 s times out once Process sees 115.0 s or later.
	/// </summary>
	static float ms_fEndTime;
	static float ms_fTimeOut = 15.0f;
	static bool ms_bTimedOut = false;
	/// <summary>
	/// The single-flight flag. It and the fields beside it are read and written under ms_oLock.
	/// </summary>
	static bool ms_bBusy = false;
	/// <summary>
	/// Whether Process is currently registered with ZProcessor, so it is never registered twice.
	/// </summary>
	static bool ms_bProcessing = false;
    /// <summary>
    /// Callback of the pending request. It is cleared by whichever of Callback or Process finishes
    /// the request first.
    /// </summary>
    static Action<FacebookResult> ms_pfnCallback = null;
	static object ms_oLock = new object();

	/// <summary>
	/// True means rejected. The "busy!" callback runs synchronously, still inside the lock; a null
	/// callback is rejected silently. False means the request is now owned by the caller, who must
	/// then call the SDK with Callback as the completion handler.
	/// </summary>
	static Boolean HandleBusy(Action<FacebookResult> pfnCallback)
	{
		lock (ms_oLock)
		{
			if (ms_bBusy)
			{
				if (pfnCallback != null)
				{
					FBError error = new FBError("busy!");
					FacebookResult result = new FacebookResult(error);
					pfnCallback(result);
				}
				return true;
			}

			ms_bBusy = true;
			ms_pfnCallback = pfnCallback;
			ms_bTimedOut = false;
			ms_fEndTime = Time.realtimeSinceStartup + ms_fTimeOut;
			RegisterProcess();
			return false;
		}
	}

	/// <summary>
	/// The completion handler for every gated SDK call. It clears the busy flag and the timeout
	/// watcher under the lock, and runs the caller's callback only after the lock is released.
	/// </summary>
	static void Callback(Facebook.Unity.IResult oResult)
	{
		Action<FacebookResult> pfnToCall = null;
		lock (ms_oLock)
		{
			ms_bBusy = false;
			UnregisterProcess();
			// If the request is marked timed out, Process has already delivered "timed out!", so
			// this result is not forwarded.
			if (!ms_bTimedOut)
			{
				pfnToCall = ms_pfnCallback;
				ms_pfnCallback = null;
			}
		}

		if(pfnToCall != null)
	    {
			FacebookResult oFBResult = new FacebookResult(oResult);
		    pfnToCall(oFBResult);
	    }
	}

	/// <summary>
	/// Process
    /// Checks for timeout on process requests
    /// The Facebook sdk can timeout on some requests that never returns so this calls back locally with a timeout condition to the caller
	/// </summary>
	private static void Process()
	{
		// Runs each ZProcessor tick while registered and does nothing until the deadline is
		// reached.
		lock (ms_oLock)
		{
			if (Time.realtimeSinceStartup >= ms_fEndTime)
			{
				// Setting this before the callback runs makes a late SDK answer be swallowed in
				// Callback while no new call has started. ms_bBusy is released so later calls can run.
				ms_bTimedOut = true;
				ms_bBusy = false;
				UnregisterProcess();
				Action<FacebookResult> pfnToCall = ms_pfnCallback;
				ms_pfnCallback = null;
                if (pfnToCall != null)
				{
                    FacebookResult err = new FacebookResult(new FBError("timed out!"));
                    pfnToCall(err);
				}
			}
		}
	}

	/// <summary>
	/// RegisterProcess - Maintains a single process registration for ZFacebook to process timeouts
	/// </summary>
	private static void RegisterProcess()
	{
		if (!ms_bProcessing)
		{
			ms_bProcessing = true;
			ZProcessor.Register(Process);
		}
	}
	/// <summary>
	/// Does nothing when Process is not registered, so both Callback and Process may call it.
	/// </summary>
	private static void UnregisterProcess()
	{
		if (ms_bProcessing)
		{
			ms_bProcessing = false;
			ZProcessor.Unregister(Process);
		}
	}
	#endregion //~calling SDK helpers

	#region WebRequest
	/// <summary>
	/// The facade's own method enum; ConvertMethod turns it into the SDK's HttpMethod.
	/// </summary>
	public enum WebMethod
	{
        GET,
		POST,
		DELETE
	}

	#endregion //~WebRequest

	public enum PermissionType
	{
		Read,
		Publish
	}
}
