using System;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

// Job 11: the rewarded video the out-of-lives popup offers, through AdSystemGame and the AppLovin
// stand-in.
public class AdsTests
{
	static int ExperimentFetches
	{
		get { return TestGame.Server.Renrobex.Reports.Count(r => r.Path.EndsWith("Experiments")); }
	}

	// A player who never bought (the player's data outlives a re-boot in one process) on the map
	// with no lives, having watched nWatched videos in a session that began nHoursAgo.
	static void OutOfLivesOnTheMap(int nWatched, int nHoursAgo)
	{
		if (zCurrentUser.instance != null)
			zCurrentUser.instance.setInt("IAPCount", 0);
		int nFetches = ExperimentFetches;
		TestGame.Boot();
		// The ads are set up at the first change of screen after the game config's sync.
		Assert.True(TestGame.RunUntil(() => ExperimentFetches > nFetches, 10f), "no game config sync");
		TestGame.Run(0.5f);
		TestGame.Tap("PlayButton");
		Assert.True(TestGame.RunUntil(() => AdSystemGame.IsAvailable(ZAdProvider.EAdTypes.Rewarded), 10f), "no rewarded ad");

		LocalSaveData.setInt("VideoForLifeVideosThisSession", nWatched);
		LocalSaveData.setDate("VideoForLifeLastSessionStart", DateTime.Now.AddHours(-nHoursAgo), FBUtil.GetDateFormat());
		for (int i = 0; i < 10 && !Game.Get.progressTracking.life.outOfLives; i++)
			Game.Get.progressTracking.life.LostLife("FailLevel");
		TestGame.Tap("Node00/1/Button");
		Assert.NotNull(EngineHost.Find("OutOfLives(Clone)/MainBoard"));
	}

	[Theory]
	[InlineData(true, 1)]
	[InlineData(false, 0)]
	public void TheOutOfLivesVideoGivesALifeWhenWatchedToTheEnd(bool bWatchToEnd, int nLives)
	{
		OutOfLivesOnTheMap(0, 0);
		AppLovin.WatchRewardedToEnd = bWatchToEnd;
		try
		{
			TestGame.Tap("WatchVideo/VideoButton");

			Assert.Equal(nLives, Game.Get.progressTracking.life.lives);
			Assert.Equal(nLives, LocalSaveData.getInt("VideoForLifeVideosThisSession", 0));
			Assert.Equal(bWatchToEnd, EngineHost.Find("HeartConfirm/OkButton") != null);
			// The game runs on after the ad, whatever its end.
			Assert.Equal(1f, Time.timeScale);
			Assert.True(UIGlobal.instance.inputEnabled);
		}
		finally
		{
			AppLovin.WatchRewardedToEnd = true;
		}
	}

	[Theory]
	[InlineData(1, 1, true)]
	[InlineData(2, 1, false)] // the session's two videos are watched
	[InlineData(2, 7, true)] // that session (3 h and 3 h of cooldown) is over
	public void TheVideoIsOfferedWhileTheSessionHasVideosLeft(int nWatched, int nHoursAgo, bool bOffered)
	{
		OutOfLivesOnTheMap(nWatched, nHoursAgo);

		Assert.Equal(bOffered, EngineHost.Find("WatchVideo/VideoButton") != null);
		Assert.Equal(!bOffered, EngineHost.Find("Default/AskFriendsButton") != null);
	}
}
