///////////////////////////////////////////////////////////////////////////////

using System.Collections.Generic;
using UnityEngine;

using Wellezo.Core.Util;

using Wellezo.Dravalin;
using Wellezo.Dravalin.Misocial;
using Wellezo.Dravalin.Services.Auth;
using Wellezo.Dravalin.Misocial.Common;
using Wellezo.Dravalin.Services.Common;

///////////////////////////////////////////////////////////////////////////////

// Helper to wrap the session and have a standard interface for all managed components
public class DRAVALINSession
{
	/// <summary>
	/// Every property reads through to this session, so a null session passed in fails only when a
	/// property is read.
	/// </summary>
	Wellezo.Dravalin.Services.Common.ServiceSession m_oSession;

	public DRAVALINSession(Wellezo.Dravalin.Services.Common.ServiceSession oSession)
	{
		m_oSession = oSession;
	}

	public Zid Zid
	{
		get
		{
			return m_oSession.Zid;
		}
	}

	public Snid SnId
	{
		get
		{
			return m_oSession.Snid;
		}
	}

	public Snuid SnUserId
	{
		get
		{
			return m_oSession.Snuid;
		}
	}

	/// <summary>
	/// Check this before reading PlayerId; the wrapper adds no guard of its own.
	/// </summary>
	public bool HasPlayerId
	{
		get
		{
			return m_oSession.HasPlayerId;
		}
	}

	public  Pid PlayerId
	{
		get
		{
			return m_oSession.PlayerId;
		}
	}

	/// <summary>
	/// Check this before sending AuthToken; the wrapper passes the value through as it is.
	/// </summary>
	public bool HasAuthToken {
		get {
			return m_oSession.HasToken;
		}
	}

	public string AuthToken {
		get {
			return m_oSession.Token;
		}
	}
};

// An event to indicate a DRAVALIN Service has changed
public class DRAVALINServiceChangeEvent: ZGameEvent
{
	public DRAVALINServiceChangeEvent(DRAVALINSession oSession)
	{
		Session = oSession;
	}
	
	/// <summary>
	/// The wrapper is built fresh on each login change, so handlers should keep this reference
	/// rather than caching older ones.
	/// </summary>
	public DRAVALINSession Session { get; private set; }
};

// An event carrying facebook id -> zid pairs
public class ZDKFBiDZidPairsEvent : ZGameEvent
{
	public ZDKFBiDZidPairsEvent(Dictionary<string,string> oDict)
	{
		Pairs = oDict;
	}

	/// <summary>
	/// Keys are Facebook ids and values are zids, both as strings; only ids that were matched are
	/// present.
	/// </summary>
	public Dictionary<string, string> Pairs { get; private set;}
};

// An event that indicates a user zid has become available
public class DRAVALINUserZidAvailableEvent : ZGameEvent
{
	public DRAVALINUserZidAvailableEvent(Zid oUserZid, bool bIsFBZid)
	{
		// Stored as a string so handlers can compare it with the string zids that dravalinUtils
		// returns.
		UserZid		= oUserZid.ToString();
		IsFBZid		= bIsFBZid;
	}

	public string UserZid { get; private set;}
	public bool IsFBZid { get; private set;}
};

///////////////////////////////////////////////////////////////////////////////
