///////////////////////////////////////////////////////////////////////////////

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Wellezo.Core.Util;

using Wellezo.Dravalin;
using Wellezo.Dravalin.Services.Auth;
using Wellezo.Dravalin.Services.Common;
using Wellezo.Dravalin.Misocial;
using Wellezo.Dravalin.Misocial.Common;
/*
 * Tracking
 */
using Wellezo.Dravalin.Services.Track;

/*
 * Chat
 */
using Wellezo.Dravalin.Services.Chat;
using Wellezo.Dravalin.Services.Chat.Chatroom;
///////////////////////////////////////////////////////////////////////////////

/*
 * Keeps the DRAVALIN Initialized and handles auth flow
 */
public class zdkinit : MonoBehaviour
{
	/// <summary>
	/// Only the first instance to wake is stored; later copies leave this as it is.
	/// </summary>
	public static zdkinit instance;
	
	public static string AppID
	{
		get
		{
			return zpackages.AppID;
		}
	}
	
	public bool AreServicesAvailabe { get; private set; }
	
	public bool DRAVALINInitDone{ get; private set; }
	
	public DRAVALINSession Session{ get; private set; }
	
	ITrackService           trackService;
	
	IAuthService            authService;
	
	IServiceClient          serviceClient;
	
	ILoginMonitor           loginMonitor;
	
	public static int GetClientId()
	{
		// A fixed client id; the device detector reports ClientId.AndroidPhone on its own account.
		return 3;
	}
	
	Wellezo.Core.CustomCoroutines.Coroutines coroutines;
	
	Wellezo.Dravalin.Misocial.Common.IAuthFlow authFlow;
	
	public static DRAVALINSession GetSession()
	{
		if (instance == null)
		{
			return null;
		}
		
		return instance.Session;
	}
	
	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
		
		// Renames the GameObject to the type name so that it is easy to find in the scene.
		name = GetType().ToString();
	}
	
	/*
	 * Sets up the services and starts monitoring the login.
	 */
	public void Start()
	{
		AreServicesAvailabe = false;
		
		// Get a reference to the service client.
		serviceClient = zpackages.ServicesCommon.Client;
		loginMonitor = zpackages.MisocialCommon.LoginMonitor;
		
		coroutines = zpackages.Coroutines;
		
		Wellezo.Dravalin.Misocial.Facebook.FacebookChannel facebook = zpackages.MisocialFacebook.Channel;
		
		Wellezo.Dravalin.Misocial.Anonymous.AnonymousChannel anon = zpackages.MisocialAnonymous.Channel;
		
		List<IChannel> channels = new List<IChannel>();
		
		channels.Add(facebook);
		channels.Add(anon);
		
		Wellezo.Dravalin.Misocial.Anonymous.AnonymousChannel anonymousChannel = anon;
		trackService = zpackages.Track.Service;
		authService = zpackages.Auth.Auth;

		// Both handlers must be attached before BeginMonitoring, or an early ServicesAvailable
		// event would miss them.
		loginMonitor.ServicesAvailable += HandleServicesAvailable;
		loginMonitor.ServicesAvailable += zmeco.HandleServicesAvailable;
		
		// The anonymous channel is the default, so the game signs in with no Facebook action and
		// FBLoginCR can later link the two.
		authFlow = new DefaultAuthFlow(anonymousChannel, channels, serviceClient);
		loginMonitor.BeginMonitoring(authFlow);
		
		// This is set once monitoring has started, not when the services become available.
		DRAVALINInitDone = true;
	}
	
	public void FetchMatchingZids(List<string> oListOfZidsToFind)
	{
		// The entries are Facebook ids; they are sent as Snuids under Snid.Facebook.
		int numFriends = oListOfZidsToFind.Count;
		// make sure we have friends to request
		
		if (numFriends == 0)
		{
			return;
		}

		Snuid[] allSnuids = new Snuid[numFriends];

		for (int i = 0; i < numFriends; ++i)
		{
			allSnuids[i] = new Snuid(oListOfZidsToFind[i]);
		}
		
		IZidsService zidService = zpackages.Auth.Zids;

		// The continuation may run off the main thread; the ZEventSystem raises it starts are the
		// game's only way back.
		zidService.MapSnuidsToZids(Snid.Facebook, allSnuids).ContinueWith(mapTask => {
			// ensure that task is succcessful
			if (!mapTask.Result.IsSuccessful)
			{
				// A failed mapping raises no event, so listeners cannot tell a failure apart from
				// having no matches.
				return;
			}
			
			// convert into dictionary of snuid->zid
			Dictionary<Snuid, Zid> zidMappings = mapTask.Result.ZidMappings;
			
			Dictionary<string, string> oRetDict = new Dictionary<string, string>();
			
			// Match up query with result Zids - back in FB IDs so that we
			// know who we're mapping to
			for (int i = 0; i < numFriends; ++i)
			{
				Snuid snuid = allSnuids[i];

				Zid zid;
				
				// If we have it, add it to our query
				if (zidMappings.TryGetValue(snuid, out zid))
				{
					// Keys are the Snuid strings, which were built from the caller's Facebook ids,
					// so results map back to the ids that were asked for.
					oRetDict.Add(snuid.ToString(), zid.ToString());
				}
			}
			
			// And submit the event to the game loop.
			if (oRetDict.Count > 0)
			{
				ZEventSystem.Raise(new ZDKFBiDZidPairsEvent(oRetDict));
			}
		});
	}
	
	
	protected void HandleServicesAvailable(object sender, EventArgs args)
	{
		AreServicesAvailabe = true;
		
		IServiceClient serviceClient = zpackages.ServicesCommon.Client;
		
		// Update the session.
		Session = new DRAVALINSession(serviceClient.Session);
		
		// Notify the rest of the game of a service change.
		
		ZEventSystem.Raise(new DRAVALINServiceChangeEvent(Session));
		
		// Raised with false because this session comes from the service client, not from the
		// Facebook flow.
		ZEventSystem.Raise(new DRAVALINUserZidAvailableEvent(Session.Zid, false));
		
	}
	
	// Is the anon session available?
	public static bool IsAnonSessionValid()
	{
		if (instance == null)
		{
			return false;
		}
		
		Wellezo.Dravalin.Misocial.Anonymous.AnonymousChannel anonChan = zpackages.MisocialAnonymous.Channel;
		
		if (anonChan.Session == null)
		{
			return false;
		}
		
		// An expired anonymous session counts as invalid, so GetPrimaryZid returns null until it
		// is renewed.
		if (anonChan.Session.Expires < System.DateTime.UtcNow)
		{
			return false;
		}
		
		return true;
	}
	
	// Get the current primary player id.  Not valid until services are available.
	public static string GetPrimaryZid()
	{
		// Returns null before the services exist or after the session expires; callers must handle
		// null.
		if (IsAnonSessionValid() == false)
		{
			return null;
		}

		Wellezo.Dravalin.Misocial.Anonymous.AnonymousChannel anonChan = zpackages.MisocialAnonymous.Channel;

		return anonChan.Session.Zid.ToString();
	}
	
	public void InitFBSdk()
	{
		Wellezo.Dravalin.Misocial.Facebook.FacebookChannel facebook = zpackages.MisocialFacebook.Channel;
		
		facebook.InitFacebook();		
	}
	
	public bool isSnidFB( Wellezo.Dravalin.Services.Common.Snid eSnid )
	{
		return eSnid == Snid.Facebook;
		
		
	}
	
	IEnumerator FBLoginCR()
	{
		Wellezo.Dravalin.Misocial.Facebook.FacebookChannel facebook = zpackages.MisocialFacebook.Channel;
		
		Wellezo.Dravalin.Misocial.Anonymous.AnonymousChannel Anon = zpackages.MisocialAnonymous.Channel;
		
		// do the FB Connect flow
		authFlow.Connect(facebook);
		
		// wait for login to finish, but expire after 600(s)
		System.DateTime oStart = DateTime.Now;	
		
		// Store elapsed time
		int nElapsedSeconds = 0;
		const int nTimeOutInSeconds = 600;
		
		// Polled once per frame; the timeout uses wall-clock seconds, so a long pause of the app
		// can use it up.
		while (false == facebook.IsConnected && nElapsedSeconds < nTimeOutInSeconds)
		{
			yield return null;
			
			// look at elapsed time
			nElapsedSeconds = (int)DateTime.Now.Subtract(oStart).TotalSeconds;
		}
		
		if (facebook.IsConnected == false)
		{
			// not connected, so don't upload player info
			yield break;
		}
		
		
		// Merge Facebook session into anonymous storage

		Wellezo.Dravalin.Services.Common.Pid FBPlayerPID = facebook.Session.PlayerId;
		// Assumes the anonymous session exists; it is started by the default flow before this
		// coroutine runs.
		Wellezo.Dravalin.Services.Common.Pid AnonPlayerPID = Anon.Session.PlayerId;
		
		Wellezo.Dravalin.Services.Common.Zid FBPlayerZID = facebook.Session.Zid;
		Wellezo.Dravalin.Services.Common.Zid AnonPlayerZID = Anon.Session.Zid;
		
		// if FB Player PID is zero, we need to assign it
		var oPiDTask = facebook.PopulatePlayerIdWithDefault(AnonPlayerPID);
		// Lets a Facebook session with no player id take the anonymous player's id, so both end up
		// on one player.
		while (!oPiDTask.IsCompleted)
		{
			yield return null;
		}
		
		
		// Read again after the task, because the populate call may have changed the Facebook
		// player id.
		FBPlayerPID = facebook.Session.PlayerId;
		AnonPlayerPID = Anon.Session.PlayerId;
		
		FBPlayerZID = facebook.Session.Zid;
		AnonPlayerZID = Anon.Session.Zid;

		// When the ids still differ, the anonymous channel takes the Facebook player id, so the
		// Facebook account wins.
		if (FBPlayerPID != AnonPlayerPID)
		{
			var AssingTask = Anon.AssignPlayerId(FBPlayerPID);
			
			while (!AssingTask.IsCompleted)
			{
				yield return null;
			}
		}

		// raise user changes
		ZEventSystem.Raise(new DRAVALINUserZidAvailableEvent(facebook.Session.Zid, true));
		
		// From here on Session wraps the Facebook session in place of the service client session.
		Session = new DRAVALINSession(facebook.Session);
		
		ZEventSystem.Raise(new DRAVALINServiceChangeEvent(Session));   
	}
	
	// start facebook-specific login for player, returns session
	public void StartFBLogin()
	{
		// hand off to coroutine
		StartCoroutine(FBLoginCR());
	}
	
};
///////////////////////////////////////////////////////////////////////////////
