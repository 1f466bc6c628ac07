/*
 * Bridges Unity to a Java-side Google Play Games client manager that Awake obtains once on
 * Android. Every public method calls the Java object by method name and does nothing when that
 * object could not be obtained, as on other platforms or when the Java class is missing, so
 * callers need no platform checks. Connection results come back as string-taking methods such as
 * ServiceConnected, which raise static events for subscribers.
 */
using UnityEngine;
using System;


public class ZGooglePlayGamesClient : MonoBehaviour
{
    /// <summary>
    /// Null off Android or when the proxy class cannot be found; every method checks it first.
    /// </summary>
    AndroidJavaObject m_pAndroidPlugin;
    /// <summary>
    /// Set only by InitPlayServices and only when the plugin exists; nothing here resets it.
    /// </summary>
    bool m_bInited;
    private static readonly string PROXY_CLASS_NAME = "com.renrobexplugin.gpg.core.ClientManager";
    
    
    /// <summary>
    /// Gets the singleton instance.
    /// </summary>
    /// <value>The instance.</value>
    public static ZGooglePlayGamesClient instance { get; private set; }
    
    void Awake()
    {
        instance = this;
        gameObject.name = this.GetType().ToString();
        GameObject.DontDestroyOnLoad (this);
        
        if (Application.platform == RuntimePlatform.Android && m_pAndroidPlugin == null)
        {
            using ( var oAndroidProxy = new AndroidJavaClass(PROXY_CLASS_NAME) )
            {
                // A zero raw class means the Java class was not found; returning leaves the plugin
                // null.
                if(oAndroidProxy.GetRawClass() == IntPtr.Zero) 
                {
                    return;
                }

                m_pAndroidPlugin = oAndroidProxy.CallStatic<AndroidJavaObject> ("GetInstance");
            }
        }
    }
    
    public bool IsInited()
    {
        return m_bInited;
    }

    public void InitPlayServices()
    {
        if (m_pAndroidPlugin != null)
        {
            // Set before the Java call, so it reads true even if that call throws.
            m_bInited = true;
            m_pAndroidPlugin.Call("initPlayServices");
        }
    }

    public void SignIn()
    {
        if (m_pAndroidPlugin != null)
        {
            m_pAndroidPlugin.Call("signIn");
        }
    }

    public void Disconnect()
    {
        if (m_pAndroidPlugin != null)
        {
            m_pAndroidPlugin.Call("disconnectService");
        }
    }
    
    public bool IsConnected()
    {
        // False without the plugin; otherwise the Java side is asked on each call.
        return (m_pAndroidPlugin != null && m_pAndroidPlugin.Call<bool>("isConnected"));
    }

    public void UnlockAchievement(string sAchievementID)
    {
        if (m_pAndroidPlugin != null)
        {
            m_pAndroidPlugin.Call("unlockAchievement", sAchievementID);
        }       
    }
    
    public void RevealAchievement(string sAchievementID)
    {
        if (m_pAndroidPlugin != null)
        {
            m_pAndroidPlugin.Call("revealAchievement", sAchievementID);
        }       
        
    }
    
    public void IncrementAchievement(string sAchievementID, int nNumSteps)
    {
        if (m_pAndroidPlugin != null)
        {
            // Adds nNumSteps to the achievement's progress, while SetAchievementSteps sends an
            // absolute step count.
            m_pAndroidPlugin.Call("incrementAchievement", sAchievementID, nNumSteps);
        }       
        
    }
    
    public void SetAchievementSteps(string sAchievementID, int nNumSteps)
    {
        if (m_pAndroidPlugin != null)
        {
            m_pAndroidPlugin.Call("setAchievementSteps", sAchievementID, nNumSteps);
        }       
        
    }
    
    public void ShowAchievementsUI()
    {
        if (m_pAndroidPlugin != null)
        {
            m_pAndroidPlugin.Call("showAchievementsUI");
        }   
    }
    
    public void SubmitLeaderboardScore(string sLeaderboardID, long nScore)
    {      
        if (m_pAndroidPlugin != null)
        {
            m_pAndroidPlugin.Call("submitLeaderboardScore", sLeaderboardID, nScore);
        }
    }
    
    public void ShowLeaderboardsUI() 
    {
        if (m_pAndroidPlugin != null)
        {
            m_pAndroidPlugin.Call("showLeaderboardsUI");
        }
        
    }
    
    // Callback listeners for Google Play Services
    #region Google Play Services Messaging Hub Callbacks
    public static event Action ServiceConnectedEvent;
    /// <summary>
    /// The bool says whether the user declined sign-in; plain connection failures always pass true.
    /// </summary>
    public static event Action<bool> ServiceNotConnectedEvent;
    public static event Action ServiceManualSignoutDetectedEvent;
    
    // Messages from Android
    public void ServiceConnected(string param)
    {        
        // Each message is dropped when nobody is subscribed to its event.
        if (ZGooglePlayGamesClient.ServiceConnectedEvent != null)
        {
            ZGooglePlayGamesClient.ServiceConnectedEvent();
        }
    }

    public void ServiceConnectionResolutionFailed(string sManuallyDeclined)
    {       
        if (ZGooglePlayGamesClient.ServiceNotConnectedEvent != null)
        {
            bool bManuallyDeclined = true;
            // TryParse sets the out value to false on failure, so any text other than "true" or
            // "false" (case-insensitive) reports false despite the initial true. For example
            // "True" gives true and "" gives false.
            bool.TryParse(sManuallyDeclined, out bManuallyDeclined);        
            ZGooglePlayGamesClient.ServiceNotConnectedEvent(bManuallyDeclined);
        }
    }
    
    public void ServiceConnectionFailed(string errorMsg)
    {       
        if (ZGooglePlayGamesClient.ServiceNotConnectedEvent != null)
        {       
            // errorMsg is ignored and the failure always reports true.
            ZGooglePlayGamesClient.ServiceNotConnectedEvent(true);
        }
    }
    
    public void ServiceManualSignoutDetected(string param)
    {
        if (ZGooglePlayGamesClient.ServiceManualSignoutDetectedEvent != null)
        {
            ZGooglePlayGamesClient.ServiceManualSignoutDetectedEvent();
        }
    }

    #endregion
}
