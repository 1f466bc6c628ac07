using System;
using System.Collections.Generic;

/// <summary>
/// Google Play Games sign-in over ZGooglePlayGamesClient. Authenticate answers once the client
/// reports the outcome; with no client or no plugin it answers false at once.
/// </summary>
public class ZGooglePlayGamesPlatform
{
	private List<Action<bool>> m_PendingCallbacks = new List<Action<bool>>();

	public ZGooglePlayGamesPlatform()
	{
		localUser = new ZGooglePlayGamesLocalUser(this);
		ZGooglePlayGamesClient.ServiceConnectedEvent += () => Finish(true);
		ZGooglePlayGamesClient.ServiceNotConnectedEvent += bDeclined => Finish(false);
	}

	public ZGooglePlayGamesLocalUser localUser { get; private set; }

	public bool IsAuthenticated()
	{
		return ZGooglePlayGamesClient.instance != null && ZGooglePlayGamesClient.instance.IsConnected();
	}

	public void Authenticate(Action<bool> callback)
	{
		Authenticate(callback, false);
	}

	/// <summary>
	/// bSilent signs in only when no prompt is needed; the client makes that call, so it is the
	/// same request here.
	/// </summary>
	public void Authenticate(Action<bool> callback, bool bSilent)
	{
		ZGooglePlayGamesClient oClient = ZGooglePlayGamesClient.instance;
		if (IsAuthenticated())
		{
			if (callback != null) callback(true);
			return;
		}
		if (oClient == null)
		{
			if (callback != null) callback(false);
			return;
		}
		if (!oClient.IsInited())
			oClient.InitPlayServices();
		if (!oClient.IsInited())
		{
			if (callback != null) callback(false);
			return;
		}
		if (callback != null)
			m_PendingCallbacks.Add(callback);
		oClient.SignIn();
	}

	void Finish(bool bSuccess)
	{
		List<Action<bool>> oCallbacks = m_PendingCallbacks;
		m_PendingCallbacks = new List<Action<bool>>();
		foreach (Action<bool> callback in oCallbacks)
			callback(bSuccess);
	}

	public void UnlockAchievement(string sID)
	{
		if (IsAuthenticated())
			ZGooglePlayGamesClient.instance.UnlockAchievement(sID);
	}

	public void ReportScore(string sLeaderboardID, long nScore)
	{
		if (IsAuthenticated())
			ZGooglePlayGamesClient.instance.SubmitLeaderboardScore(sLeaderboardID, nScore);
	}
}
