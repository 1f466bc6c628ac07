/*
 * Adapts ZGooglePlayGamesPlatform to Unity's ILocalUser: both Authenticate overloads and
 * authenticated go to the platform, while every other member returns a fixed value.
 */
using UnityEngine;
using System;
using UnityEngine.SocialPlatforms;


public class ZGooglePlayGamesLocalUser : ILocalUser 
{
    private ZGooglePlayGamesPlatform m_pPlatform;

    internal ZGooglePlayGamesLocalUser(ZGooglePlayGamesPlatform pPlatform)
    {
        m_pPlatform = pPlatform;
    }
    
    public void Authenticate(Action<bool> callback)
    {
        m_pPlatform.Authenticate(callback);
    }
    
    public void Authenticate(Action<bool> callback, bool silent)
    {
        m_pPlatform.Authenticate(callback, silent);
    }

    public bool authenticated
    {
        get
        {                
            return m_pPlatform.IsAuthenticated();
        }
    }
    
    public IUserProfile[] friends
    {
        get
        {
            // A new empty array on each read.
            return new IUserProfile[]{};
        }
    }
    
    // The rest -- Dummy values, no implementation
    public void LoadFriends(Action<bool> callback) 
    {
        // Reports failure to the callback at once and loads nothing.
        if (callback != null)
        {
            callback(false);   
        }
    }
    
    /// <summary>
    /// Always true, like isFriend; userName and id are always empty strings.
    /// </summary>
    public bool underage    
    {
        get { return true; }
    }
    
    public string userName
    {
        get { return string.Empty; }
    }
    
    public string id    
    {
        get { return string.Empty; }
    }
    
    public bool isFriend
    {
        get { return true;  }
    }
    
    public UserState state  
    {
        get { return UserState.Online;  }
    }
    
    public Texture2D image  
    {
        get { return null;  }   
    }
}
