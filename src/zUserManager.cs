/*
 * Unity component that keeps the app's users in a dictionary keyed by local ID, with the current
 * user under a fixed key. Awake publishes the singleton and registers the current user. Start
 * defers loadUsers until the prefs store has loaded, and Update pumps the current user's operation
 * queue each frame. Users are saved as one JSON object in a prefs key, with a version number in
 * LocalSaveData. A missing version triggers migration from the first layout, which assigns new IDs
 * and renames icon files.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class zUserManager : MonoBehaviour
{
    public static zUserManager instance { get; private set; }

    /// <summary>
    /// Awake runs before Start, so instance and the current user's entry exist before loadUsers is
    /// scheduled.
    /// </summary>
    void Awake()             {
		instance = this;

		if (!m_Users.ContainsKey(CURRENT_USER_ID))
		{
			// Create a current user
			zCurrentUser oCurrentUser = new zCurrentUser(CURRENT_USER_ID);
			
			addUser(oCurrentUser);
		}
	}

    void Start()             {
		DontDestroyOnLoad(gameObject);
        // Profiles are read only after WelmeRa.PlayerPrefs has loaded its data.
        WelmeRa.PlayerPrefs.ExecuteAfterLoad(loadUsers);
	}

	void Update()
	{
		if(currentUser != null)
			currentUser.updateOperationsQueue();
        CParseWrapper.Update();
	}

    public zCurrentUser currentUser
    {
        get
        {
            return zCurrentUser.instance;
        }
    }

    //------------------------------------------------------------------------------
    private void addUser(zUser user)
    {
        // Duplicates are ignored, so the first user registered under a local ID is kept.
        if (m_Users.ContainsKey(user.localID))
        {
            return;
        }
        
        m_Users.Add(user.localID, user);
    }

    public zUser getUser(string sLocalID)
    {
        if (m_Users.ContainsKey(sLocalID))
        {
            return m_Users[sLocalID];
        }

        return null;
    }

	/// <summary>
	/// Scans in dictionary enumeration order and returns the first user whose stored FacebookId
	/// equals the argument, or null if none matches.
	/// </summary>
	public zUser getUserByFacebookID(string sFacebookID)
	{
		foreach( KeyValuePair<string, zUser> kvp in m_Users )
		{
			if(kvp.Value.getString(zUser.data.FacebookId, "", UserDataStore.LocalAndServer) == sFacebookID)
			{
				return kvp.Value;
			}
		}

		return null;
	}

	public zUser addNewUser(string sID)
	{
		zUser newUser = new zUser(sID, null);
		
		addUser(newUser);

		return newUser;
	}

    /// <summary>
    /// Null or unknown IDs are ignored; a user that is found is invalidated before it leaves the
    /// table.
    /// </summary>
    public void removeLocalUser(string sLocalID)
    {
        if (sLocalID == null)
            return;

        zUser user = getUser(sLocalID);
        if (user != null)
        {
            user.invalidate();

            m_Users.Remove(sLocalID);
        }
    }

    /// <summary>
    /// Rebuilds the saved prefs entry from the remaining table but does not flush it; saveUsers is
    /// the path that also flushes.
    /// </summary>
    public void removeAllButCurrentUsers()
    {
		m_Users.Clear();

        addUser(zCurrentUser.instance);

        setupSaveData();
    }

    private const string CURRENT_USER_ID = "zCurrentUser";
    private const string UserDBPlayerPrefsKey = "zUserDB";

    private Dictionary<string, zUser> m_Users = new Dictionary<string, zUser>();
    public int INVALID_USER_ID = -1;

    private static readonly int SaveDataVersion = 2;

    public void loadUsers()
    {
        const string szPlayerPrefs = UserDBPlayerPrefsKey;

		// Coin buckets are set up on every call, before the early returns for missing or empty
		// data.
		zCurrentUser.instance.SetupCoinBuckets();

        if (WelmeRa.PlayerPrefs.HasKey(szPlayerPrefs) == true)
        {
            string szSaveData = WelmeRa.PlayerPrefs.GetString(szPlayerPrefs);

			if(szSaveData.Length == 0)
			{
				return;
			}

			// Numbers decode as doubles. Each top-level key is a local user ID and each value is
			// that user's JSON.
			Hashtable oHashData = (Hashtable)ZMiniJSON.Decode(szSaveData, ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble);

            if (oHashData != null)
            {
                int nSaveDataVersion = LocalSaveData.getInt("FriendDataManagerSaveDataVersion", -1);

                if (nSaveDataVersion != SaveDataVersion)
                {
                    // Only a missing version (-1) migrates entries. Any other mismatch loads
                    // nothing from the data, and saveUsers then rewrites the key from the current
                    // table.
                    if (nSaveDataVersion == -1)
                    {
                        // this is upgrade from the original version of the save data, version 1
                        LoadFromOriginalVersion(oHashData);
                    }

                    LocalSaveData.setInt("FriendDataManagerSaveDataVersion", SaveDataVersion);
                    saveUsers();
                }
                else
                {
                    // On the current-version path, every stored user is registered and added as a
                    // friend of the current user.
                    foreach (DictionaryEntry oEntry in oHashData)
                    {
                        string sLocalID = oEntry.Key.ToString();

                        zUser oUserObject = zUser.loadFromJSON(oEntry.Value.ToString(), sLocalID, null);

                        addUser(oUserObject);
                        currentUser.addFriend(oUserObject);
                    }
                }
            }
        }
    }

    private void setupSaveData()
        {
        Hashtable oHashData = new Hashtable();

        const string szPlayerPrefs = UserDBPlayerPrefsKey;

        bool bIsPopulated = false;

        // The current user's entry is skipped. The rest are keyed by localID, which matches their
        // dictionary key because addUser stores them that way.
        foreach (KeyValuePair<string, zUser> oUserPair in m_Users)
        {
            string sKey = oUserPair.Key;

            if (sKey != CURRENT_USER_ID)
            {
                zUser oUserObject = oUserPair.Value;

                bIsPopulated = true;

                oHashData.Add(oUserObject.localID, oUserObject.toJSON(false));
        }
        }

        // don't save out the zUserManager at all if all it contains is the zCurrentUser

        if (bIsPopulated == true)
            {
            string szSaveData = ZMiniJSON.Encode(oHashData, false);
                
            WelmeRa.PlayerPrefs.SetString(szPlayerPrefs, szSaveData);
            }
        else
        {
            // An empty string means no users are stored, and loadUsers returns early on it.
            WelmeRa.PlayerPrefs.SetString(szPlayerPrefs, "");
        }

        LocalSaveData.setInt("FriendDataManagerSaveDataVersion", SaveDataVersion);
    }

    public void saveUsers()
    {
        setupSaveData();
        WelmeRa.PlayerPrefs.Flush();
    } 

//----------------------------------------------------------------------------------

    private void UpdateUserIconsFromOriginalVersion(zUser oUser, string sOriginalLocalID)
    {
		// Two icon kinds are moved: the head texture and the one named by zUser.data.FacebookIcon.
		string[] aIconBases = { "HeadTexture", zUser.data.FacebookIcon.ToString() };

		foreach(string sIconBase in aIconBases)
		{
            string sOldFilename = string.Format("{0}/zUser_{1}_{2}.png", Application.persistentDataPath, sOriginalLocalID, sIconBase);
            string sNewFilename = oUser.getLocalIconFilename(sIconBase);

            try
            {
                // Moves a file only when the old one exists and the new one does not, so reruns
                // leave existing files alone. File errors are swallowed so that one failed move
                // does not stop the others.
                if (System.IO.File.Exists(sOldFilename) && !System.IO.File.Exists(sNewFilename))
                {
                    System.IO.File.Move(sOldFilename, sNewFilename);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Each entry is reloaded under a new ID built from its FacebookId or its LocalFriendSlotIndex,
    /// and its icons are moved to the new name. Only slot users whose head texture exists after the
    /// move are registered and befriended; other entries are not added to the table here.
    /// </summary>
    private void LoadFromOriginalVersion(Hashtable oHashData)
    {
        foreach (DictionaryEntry oEntry in oHashData)
        {
            string sOriginalLocalID = oEntry.Key.ToString();

            zUser oUserObject = zUser.loadFromJSON(oEntry.Value.ToString(), sOriginalLocalID, null);

            if (oUserObject.isFacebookuser() == true)
            {
                // this is a facebook user, give it a new unique ID

                string sFacebookId = oUserObject.getString(zUser.data.FacebookId, "", UserDataStore.LocalAndServer);

                string sNewLocalID = zFriendFlixUser.getUniqueFacebookUserName(sFacebookId);

                oUserObject = zUser.loadFromJSON(oEntry.Value.ToString(), sNewLocalID, null);

                UpdateUserIconsFromOriginalVersion(oUserObject, sOriginalLocalID);

            }
            else if (oUserObject.hasKey("LocalFriendSlotIndex", UserDataStore.LocalAndServer))
            {
                int nLocalSlotIndex = oUserObject.getInt("LocalFriendSlotIndex", -1, UserDataStore.LocalAndServer);

                if (nLocalSlotIndex >= 0)
                {
                    // this is a local user, give it a new unique ID

	                string sNewLocalID = zFriendFlixUser.getUniqueLocalUserName(nLocalSlotIndex);

                    oUserObject = zUser.loadFromJSON(oEntry.Value.ToString(), sNewLocalID, null);

                    UpdateUserIconsFromOriginalVersion(oUserObject, sOriginalLocalID);

                    oUserObject.setBool(zUser.data.HasAppInstalled, true, UserDataStore.LocalAndServer);

                    if (System.IO.File.Exists(oUserObject.getLocalIconFilename("HeadTexture")) == true)
                    {
                        addUser(oUserObject);
                        currentUser.addFriend(oUserObject);
                    }
                }
            }
        }
        // The current user's old icons are looked up under the ID "0".
        UpdateUserIconsFromOriginalVersion(zCurrentUser.instance, "0");
    }
}
