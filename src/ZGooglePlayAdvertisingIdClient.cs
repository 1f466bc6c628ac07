/*
 * Obtains the device's Google Play advertising id through an Android plugin and keeps the results
 * in static properties. GetAdvertisingId sends at most one request to the Java side at a time and
 * collects each caller's callback until an answer reaches OnGetAdvertisingId as a JSON string.
 * That method parses the answer into an Info and calls every collected callback. Awake names the
 * GameObject after the type, keeps it across scenes and starts a coroutine that reports one valid
 * id to ZSplunk. EnableGetAdvertisingInfoLoop starts a second coroutine that refreshes
 * AdvertisingIdInfo ten minutes after each successful fetch.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ZGooglePlayAdvertisingIdClient : MonoBehaviour
{
    /// <summary>
    /// Immutable result. IsValid depends only on Error being null or empty, not on AdvertisingId; a
    /// response with an id and an "error" string is invalid.
    /// </summary>
    public class Info
    {
        public Info(bool bIsGooglePlayServicesAvailable, string sAdvertisingId, bool bIsLimitAdTrackingEnabled, string sError)
        {
            IsGooglePlayServicesAvailable = bIsGooglePlayServicesAvailable;
            AdvertisingId = sAdvertisingId;
            IsLimitAdTrackingEnabled = bIsLimitAdTrackingEnabled;
            Error = sError;
        }

        public bool IsGooglePlayServicesAvailable { get; private set; }
        public string AdvertisingId { get; private set; }
        public bool IsLimitAdTrackingEnabled { get; private set; }
        public string Error { get; private set; }
        public bool IsValid { get { return string.IsNullOrEmpty(Error); } }
    }

    public delegate void GetAdvertisingIdCallback(Info oInfo);

    public static bool SplunkEventReporting { get; set; }
    /// <summary>
    /// Set by the reporting coroutine to the last result it received, valid or not.
    /// AdvertisingIdInfo only ever holds a valid one.
    /// </summary>
    public static ZGooglePlayAdvertisingIdClient.Info adidInfo { get; private set; }
    /// <summary>
    /// The last component to run Awake; EnableGetAdvertisingInfoLoop runs its coroutine on it.
    /// </summary>
    private static ZGooglePlayAdvertisingIdClient instance { get; set; }

    void Awake()
    {
        instance = this;
        gameObject.name = this.GetType().ToString();
        GameObject.DontDestroyOnLoad(this);

        StartCoroutine(SendAdvertisingIdAnalytics());
    }

    /// <summary>
    /// Does nothing when Play services are unavailable. Offline frames wait without counting a try.
    /// Each online pass counts one, and the sixth pass exits before requesting, so there are at
    /// most five requests, spaced at least 30 s apart after failures.
    /// </summary>
    IEnumerator SendAdvertisingIdAnalytics()
    {
        if (IsGooglePlayServicesAvailable() == true)
        {
            int nCurrentRetries = 0;
            while (true)
            {
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    yield return null;
                }
                else
                {
                    nCurrentRetries++;

                    // Do not send too many analytics or GPLay may ban us.
                    if (nCurrentRetries > 5)
                        break;

                    // Captured by the delegate and polled each frame below. When offline the
                    // callback may already have run before the polling loop starts.
                    bool bFinished = false;
                    GetAdvertisingId(
                    delegate(Info info)
                    {
                        adidInfo = info;
                        bFinished = true;
                    });

                    while (bFinished == false)
                    {
                        yield return null;
                    }

                    if (adidInfo.IsValid == true)
                    {
                        if (SplunkEventReporting)
                        {
                            Hashtable oParams = new Hashtable();
                            oParams.Add("advertising_id", adidInfo.AdvertisingId);
                            oParams.Add("is_limit_ad_tracking_enabled", adidInfo.IsLimitAdTrackingEnabled);
                            ZSplunk.Event("GooglePlayServices", "AdvertisingId", oParams);
                        }

                        break;
                    }
                    else
                    {
                        // Don't hammer the failure case.
                        yield return new WaitForSeconds(30.0f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Asks GooglePlayServicesUtil through JNI; a result of 0 (ConnectionResult.SUCCESS) means
    /// usable. Any exception, such as off Android or a missing class, yields false. The Java
    /// handles are disposed in reverse order of creation.
    /// </summary>
    public static bool IsGooglePlayServicesAvailable()
    {
        bool bIsAvailable = false;
      
        try
        {
            AndroidJavaClass oUnityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            try
            {
                AndroidJavaObject oCurrentActivity = oUnityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
                try
                {
                    AndroidJavaClass oGoogleApiAvailabilityClass = new AndroidJavaClass("com.google.android.gms.common.GooglePlayServicesUtil");
                    try
                    {
                        int nIsGooglePlayServicesAvailable = oGoogleApiAvailabilityClass.CallStatic<int>("isGooglePlayServicesAvailable", oCurrentActivity);
                        bIsAvailable = (nIsGooglePlayServicesAvailable == 0);
                    }
                    finally
                    {
                        oGoogleApiAvailabilityClass.Dispose();
                    }
                }
                finally
                {
                    oCurrentActivity.Dispose();
                }
            }
            finally
            {
                oUnityPlayerClass.Dispose();
            }
        }
        catch (Exception)
        {
        }

        return bIsAvailable;
    }

    /// <summary>
    /// Callbacks waiting for the pending plugin answer; they, the pending flag and their changes
    /// are guarded by ms_oLockObject.
    /// </summary>
    private static List<GetAdvertisingIdCallback> ms_oOnGetAdvertisingIdCallbacks = new List<GetAdvertisingIdCallback>();
    private static bool ms_bObtainingAdvertisingId = false;
    private static object ms_oLockObject = new object();
    /// <summary>
    /// Shared invalid result returned when offline or when the answer does not parse as a JSON
    /// object.
    /// </summary>
    private static readonly Info ms_oInvalidInfo = new Info(false, null, false, "Unknown Error");
    /// <summary>
    /// A null callback is ignored. While a request is pending, new callbacks join the list and no
    /// new plugin call is made. When offline with nothing pending, the callback runs at once,
    /// inside the lock, with the invalid result. Otherwise the plugin is called, and the answer
    /// comes later through OnGetAdvertisingId.
    /// </summary>
    public static void GetAdvertisingId(GetAdvertisingIdCallback oCallback)
    {
        if (oCallback != null)
        {
            lock (ms_oLockObject)
            {
                if (ms_bObtainingAdvertisingId == true)
                {
                    ms_oOnGetAdvertisingIdCallbacks.Add(oCallback);
                    return;
                }
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    oCallback(ms_oInvalidInfo);
                    return;
                }

                ms_oOnGetAdvertisingIdCallbacks.Add(oCallback);
                ms_bObtainingAdvertisingId = true;

                AndroidJavaClass oGooglePlayAdvertisingIdClientClass = new AndroidJavaClass("com.renrobexplugin.GooglePlayAdvertisingIdClient");
                try
                {
                    oGooglePlayAdvertisingIdClientClass.CallStatic("GetAdvertisingId");
                }
                finally
                {
                    oGooglePlayAdvertisingIdClientClass.Dispose();
                }
            }
        }
    }

    public void OnGetAdvertisingId(string sResponse)
    {
        Info oInfo = ms_oInvalidInfo;
        // Numbers decode as double, so ParseValue only accepts JSON true/false for the bool keys
        // and strings for the string keys.
        Hashtable oResponse = ZMiniJSON.Decode(sResponse, ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble) as Hashtable;
        if (oResponse != null)
        {
            bool bIsGooglePlayServicesAvailable = ParseValue<bool>(oResponse, "GooglePlayServicesAvailable", false);
            string sAdvertisingId = ParseValue<string>(oResponse, "AdvertisingId", null);
            bool bIsLimitAdTrackingEnabled = ParseValue<bool>(oResponse, "IsLimitAdTrackingEnabled", false);
            string sError = ParseValue<string>(oResponse, "error", null);
            oInfo = new Info(bIsGooglePlayServicesAvailable, sAdvertisingId, bIsLimitAdTrackingEnabled, sError);
        }

        List<GetAdvertisingIdCallback> oOnGetAdvertisingIdCallbacks = null;
        lock (ms_oLockObject)
        {
            // The list is copied and cleared under the lock, and the copy is called outside it. A
            // callback that calls GetAdvertisingId therefore starts a new request instead of
            // joining the batch being dispatched.
            oOnGetAdvertisingIdCallbacks = new List<GetAdvertisingIdCallback>(ms_oOnGetAdvertisingIdCallbacks);
            ms_oOnGetAdvertisingIdCallbacks.Clear();
            ms_bObtainingAdvertisingId = false;
        }

        foreach (GetAdvertisingIdCallback oCallback in oOnGetAdvertisingIdCallbacks)
        {
            if (oCallback != null)
            {
                oCallback(oInfo);
            }
        }
    }

    /// <summary>
    /// Returns the stored value only when its runtime type is T. A missing key, a value of another
    /// type such as a number for a bool key, or an exception all give defaultValue.
    /// </summary>
    private T ParseValue<T>(Hashtable oHashtable, string sKey, T defaultValue)
    {
        try
        {
            if (oHashtable.ContainsKey(sKey) == true)
            {
                object oValue = oHashtable[sKey];
                if (oValue is T)
                {
                    return (T)oValue;
                }
            }
        }
        catch (Exception)
        {
        }
        return defaultValue;
    }



    public static ZGooglePlayAdvertisingIdClient.Info AdvertisingIdInfo { get; private set; }
    private static bool ms_bEnableGetAdvertisingInfoLoop = false;
    /// <summary>
    /// Only the first call made while an instance exists starts the loop. A call before Awake does
    /// nothing and leaves the flag false.
    /// </summary>
    public static void EnableGetAdvertisingInfoLoop()
    {
        if (instance != null && ms_bEnableGetAdvertisingInfoLoop == false)
        {
            ms_bEnableGetAdvertisingInfoLoop = true;
            instance.StartCoroutine(instance.UpdateAdvertisingID());
        }
    }

    private IEnumerator UpdateAdvertisingID()
    {
        // MinValue makes the first pass fetch at once. The next refresh is set ten minutes after a
        // fetch completes, not after it starts.
        DateTime oNextRefresh = DateTime.MinValue;

        while (true)
        {
            if (DateTime.Now >= oNextRefresh)
            {
                yield return StartCoroutine(ObtainAdvertisingID());
                oNextRefresh = DateTime.Now.AddMinutes(10);
            }
            else
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Unlike the reporting coroutine, there is no try limit: it retries every 30 s until a valid
    /// result is stored.
    /// </summary>
    private IEnumerator ObtainAdvertisingID()
    {
        while (true)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                yield return null;
            }
            else
            {
                bool bFinished = false;
                ZGooglePlayAdvertisingIdClient.Info oInfo = null;
                ZGooglePlayAdvertisingIdClient.GetAdvertisingId(
                delegate(ZGooglePlayAdvertisingIdClient.Info info)
                {
                    oInfo = info;
                    bFinished = true;
                });

                while (bFinished == false)
                {
                    yield return null;
                }

                if (oInfo.IsValid == true)
                {
                    AdvertisingIdInfo = oInfo;
                    break;
                }
                else
                {
                    // Don't hammer the failure case.
                    yield return new WaitForSeconds(30.0f);
                }
            }
        }
    }
}
