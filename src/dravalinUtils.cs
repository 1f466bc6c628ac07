///////////////////////////////////////////////////////////////////////////////

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using System.Linq;

using Wellezo.Core.Util;

using Wellezo.Dravalin;
using Wellezo.Dravalin.Misocial;
using Wellezo.Dravalin.Services.Auth;
using Wellezo.Dravalin.Misocial.Common;
using Wellezo.Dravalin.Services.Common;

///////////////////////////////////////////////////////////////////////////////
public static class dravalinUtils
{
	// return the primary zid (either FB or anon)
	// Note: 
	// zdkinit.GetPrimaryZid() is less specific and should NOT be used to grab the zid for friends
	// UNLESS you know those friends are anonymous
	public static string getZid()
	{
		// Uses whatever user is current; if none is set, the lookup falls through to the anonymous
		// primary zid.
		return getZid(zCurrentUser.instance);
	}

	// get the zid for the specified user.
	public static string getZid(zUser user)
	{
		if (user!=null)
		{
			// grab the zid stored for the user
			string sZid = user.getString(zUser.data.zid, String.Empty, UserDataStore.LocalAndServer);
			// A stored zid always wins over the Facebook lookup, even when the player also has a
			// Facebook id.
			if (string.IsNullOrEmpty(sZid) == false)
			{
				// return the zid
				return sZid;
			}
			
			// Only reached when no zid is stored; the Facebook lookup can return null if the
			// friend data has no match.
			string sFacebookID = user.getString(zUser.data.FacebookId, String.Empty, UserDataStore.LocalAndServer);
			if (string.IsNullOrEmpty(sFacebookID) == false)
			{
				// lookup (synchronously) the zid via the "FriendFlix" data
				return getZidFromFacebookID(sFacebookID);
			}
		}

		// if all else fails, just return the primary id.
		return zdkinit.GetPrimaryZid();
	}

	// get zids for a set of users
	public static Zid[] getZids(zUser user)
	{
		// Wraps a single user so it goes through the same filter as a set, which drops users with
		// no zid.
		IEnumerable<zUser> users = new zUser[] { user };
		return getZids(users);
	}

	public static Zid[] getZids(IEnumerable<zUser> users)
	{
		if (users != null)
		{
			// Users whose zid is null or empty are dropped, so the result can be shorter than the
			// input and the positions no longer line up.
			string[] sZids = (from u in users select dravalinUtils.getZid(u) into sZid where (!string.IsNullOrEmpty(sZid)) select sZid).ToArray<string>();
			
			Zid[] zids = (from sZid in sZids select new Zid(sZid)).ToArray<Zid>();
			
			return zids;
		}

		// empty set
		return new Zid[0];
	}
	
	// get the zid associated with a particular FaceBook ID
	// NOTE: IF the information is not available locally this information will be NULL
	public static string getZidFromFacebookID(string sFacebookID)
	{
		// FFDM is local app based "friend flix" data manager
		zFriendFlixFriendDataManager FFDM = zFriendFlixFriendDataManager.instance;

		// With no friend data manager there is nothing to search locally, so the caller gets null
		// and not the primary zid.
		if (FFDM != null)
		{
			// lookup via the friend data the zid associated with a facebook ID
			return FFDM.FindAssociatedZid(sFacebookID);
		}

		// if all else fails, return null
		return null;
	}

	// get zids for a set of facebook IDs
	public static Zid[] getZidsFromFacebookIDs(IEnumerable<string> sFacebookIDs)
	{
		if (sFacebookIDs != null)
		{
			// Unmatched Facebook ids are dropped, so the result does not line up with the input
			// order or count.
			string[] sZids = (from fbid in sFacebookIDs select dravalinUtils.getZidFromFacebookID(fbid) into sZid where (!string.IsNullOrEmpty(sZid)) select sZid).ToArray<string>();
			
			Zid[] zids = (from sZid in sZids select new Zid(sZid)).ToArray<Zid>();
			
			return zids;
		}
		
		// empty set
		return new Zid[0];
	}


	
	// true if online
	public static bool IsOnline
	{
		get
		{
			// Reads as offline until the network package exists, so calling this early is allowed.
			if (zpackages.Net == null)
			{
				return false;
			}

			return zpackages.Net.NetStatus.IsOnline;
		}
	}



};
///////////////////////////////////////////////////////////////////////////////
