using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Achievements and leaderboards on the device's games service (Google Play Games). Unlocks and
/// leaderboard totals are kept in LocalSaveData, so anything earned before sign-in is sent once the
/// player is signed in. Service IDs come from GameConfig ("GameMeta.Achievement.&lt;name&gt;",
/// "GameMeta.Leaderboard.&lt;name&gt;"), defaulting to the name.
/// </summary>
public class GameMetaPlatform
{
	public enum Achievement
	{
		TripleComboGem,
		HighTubeCount,
		CloseCallWin,
		RivalPhoto
	}

	public enum Leaderboard
	{
		TotalPieces,
		TotalCustomers
	}

	private static GameMetaPlatform ms_Instance;
	public static GameMetaPlatform instance
	{
		get
		{
			if (ms_Instance == null)
				ms_Instance = new GameMetaPlatform();
			return ms_Instance;
		}
	}

	private ZGooglePlayGamesPlatform m_Platform;

	public bool m_bAutoAuthenticateRequested { get; private set; }

	/// <summary>
	/// Signs in again at launch when the player signed in before, a frame on: the games client
	/// wakes with the boot objects after the application.
	/// </summary>
	public void Setup()
	{
		if (m_Platform == null)
			m_Platform = new ZGooglePlayGamesPlatform();
		if (LocalSaveData.getBool("GameMetaSignedIn", false))
			zApplication.instance.StartCoroutine(crAutoAuthenticate());
	}

	IEnumerator crAutoAuthenticate()
	{
		yield return null;
		AttemptAutoAuthenticate();
	}

	public void AttemptAutoAuthenticate()
	{
		m_bAutoAuthenticateRequested = true;
		if (m_Platform == null)
			m_Platform = new ZGooglePlayGamesPlatform();
		m_Platform.Authenticate(OnAuthenticated, true);
	}

	void OnAuthenticated(bool bSuccess)
	{
		LocalSaveData.setBool("GameMetaSignedIn", bSuccess);
		if (!bSuccess)
			return;
		foreach (Achievement eAchievement in Enum.GetValues(typeof(Achievement)))
		{
			if (LocalSaveData.getBool(AchievementKey(eAchievement), false))
				m_Platform.UnlockAchievement(ServiceID("Achievement", eAchievement.ToString()));
		}
		foreach (Leaderboard eLeaderboard in Enum.GetValues(typeof(Leaderboard)))
			RequestLeaderboardReport(eLeaderboard);
	}

	public void UnlockAchievement(Achievement eAchievement)
	{
		LocalSaveData.setBool(AchievementKey(eAchievement), true);
		if (m_Platform != null)
			m_Platform.UnlockAchievement(ServiceID("Achievement", eAchievement.ToString()));
	}

	/// <summary>
	/// Adds to the leaderboard's saved total; bReport also sends the new total.
	/// </summary>
	public void IncrementLeaderboardWithSaveData(Leaderboard eLeaderboard, int nAmount, bool bReport)
	{
		LocalSaveData.addInt(LeaderboardKey(eLeaderboard), nAmount);
		if (bReport)
			RequestLeaderboardReport(eLeaderboard);
	}

	public void RequestLeaderboardReport(Leaderboard eLeaderboard)
	{
		if (m_Platform != null)
			m_Platform.ReportScore(ServiceID("Leaderboard", eLeaderboard.ToString()), LocalSaveData.getInt(LeaderboardKey(eLeaderboard), 0));
	}

	static string AchievementKey(Achievement e) { return "GameMetaAchievement_" + e; }
	static string LeaderboardKey(Leaderboard e) { return "GameMetaLeaderboard_" + e; }

	static string ServiceID(string sKind, string sName)
	{
		return GameConfig.GetString("GameMeta." + sKind + "." + sName, sName);
	}
}
