using System;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

// The rewarded video the out-of-lives popup offers and the interstitial after a lost
// level's last life, through AdSystemGame and the AppLovin stand-in.
public class AdsTests
{
	static int ExperimentFetches
	{
		get { return TestGame.Server.Renrobex.Reports.Count(r => r.Path.EndsWith("Experiments")); }
	}

	// A new player on the map with no lives, having watched nWatched videos in a session that
	// began nHoursAgo.
	static void OutOfLivesOnTheMap(int nWatched, int nHoursAgo)
	{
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
	public void TheOutOfLivesVideoGivesALifeWhenWatchedToTheEnd(bool bWatchToEnd, int nLives) => TestGame.InNewWorld(() =>
	{
		OutOfLivesOnTheMap(0, 0);
		AppLovin.WatchRewardedToEnd = bWatchToEnd;
		TestGame.Tap("WatchVideo/VideoButton");

		Assert.Equal(nLives, Game.Get.progressTracking.life.lives);
		Assert.Equal(nLives, LocalSaveData.getInt("VideoForLifeVideosThisSession", 0));
		Assert.Equal(bWatchToEnd, EngineHost.Find("HeartConfirm/OkButton") != null);
		// The game runs on after the ad, whatever its end.
		Assert.Equal(1f, Time.timeScale);
		Assert.True(UIGlobal.instance.inputEnabled);
	});

	// Ads that found no fill are asked for again, and come once the network has some.
	[Fact]
	public void AnAdThatFailedToLoadIsAskedForAgain() => TestGame.InNewWorld(() =>
	{
		AppLovin.HasFill = false;
		TestGame.Boot();
		Assert.True(TestGame.RunUntil(() => ExperimentFetches > 0, 10f), "no game config sync");
		TestGame.Run(0.5f);
		TestGame.Tap("PlayButton");
		TestGame.Run(1f);
		Assert.False(AdSystemGame.IsAvailable(ZAdProvider.EAdTypes.Rewarded));

		AppLovin.HasFill = true;
		Assert.True(TestGame.RunUntil(() => AdSystemGame.IsAvailable(ZAdProvider.EAdTypes.Rewarded) && AppLovin.HasPreloadedInterstitial(), 5f), "no ad after the failure");
	});

	[Theory]
	[InlineData(1, 1, true)]
	[InlineData(2, 1, false)] // the session's two videos are watched
	[InlineData(2, 7, true)] // that session (3 h and 3 h of cooldown) is over
	public void TheVideoIsOfferedWhileTheSessionHasVideosLeft(int nWatched, int nHoursAgo, bool bOffered) => TestGame.InNewWorld(() =>
	{
		OutOfLivesOnTheMap(nWatched, nHoursAgo);

		Assert.Equal(bOffered, EngineHost.Find("WatchVideo/VideoButton") != null);
		Assert.Equal(!bOffered, EngineHost.Find("Default/AskFriendsButton") != null);
	});

	// A level lost with the last life, its out-of-lives popup and lives upsell closed: a player who
	// never bought sees an interstitial, unless one was seen nSecondsSinceAd ago (180 s cooldown).
	[Theory]
	[InlineData(false, 3600, true)]
	[InlineData(true, 3600, false)]
	[InlineData(false, 60, false)]
	public void ClosingTheLastLifesOffersShowsAnInterstitialToNonSpenders(bool bSpender, int nSecondsSinceAd, bool bAd) => TestGame.InNewWorld(() =>
	{
		TestGame.Boot();
		TestGame.Tap("PlayButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("Node00/1/Button") != null, 10f), "the map did not come");
		while (Game.Get.progressTracking.life.lives > 1)
			Game.Get.progressTracking.life.LostLife("FailLevel");
		PlayLevel1sLastMove();
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("OutOfMoves(Clone)/QuitButton") != null, 20f), "no out-of-moves offer");
		TestGame.Tap("OutOfMoves(Clone)/QuitButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("Fail(Clone)/Fail/RetryButton") != null, 10f), "no fail screen");
		TestGame.Tap("Fail(Clone)/Fail/RetryButton");
		TestGame.Tap("OutOfLives(Clone)/MainBoard/CloseButton");

		zCurrentUser.instance.setInt("IAPCount", bSpender ? 1 : 0);
		LocalSaveData.setDate("LastSeenOutOfLivesAdDateTime", DateTime.Now.AddSeconds(-nSecondsSinceAd), FBUtil.GetDateFormat());
		Assert.True(TestGame.RunUntil(() => AdSystemGame.IsAvailable(ZAdProvider.EAdTypes.Standard), 10f), "no interstitial");
		int nShown = LocalSaveData.getInt("AdsShownCounter", 0);
		TestGame.Tap("OutOfLivesUpsell(Clone)/CloseButton");

		Assert.Equal(bAd ? nShown + 1 : nShown, LocalSaveData.getInt("AdsShownCounter", 0));
		Assert.False(AdSystemGame.IsPlaying());
		Assert.Equal(1f, Time.timeScale);
		Assert.True(UIGlobal.instance.inputEnabled);
	});

	/// <summary>From the map: level 1 started, its moves cut to one and that move played.</summary>
	internal static void PlayLevel1sLastMove()
	{
		TestGame.Tap("Node00/1/Button");
		TestGame.Tap("PreGame(Clone)/PreGame/PlayButton");
		Assert.True(TestGame.RunUntil(() => Puzzle.get != null && Puzzle.get.PuzzleInitialized && EngineHost.Find("GameHUD(Clone)/PauseButton") != null, 20f), "the level did not start");
		TestGame.LeaveOneLosingMove(Puzzle.get);
		MatchThree.CBoardAnalyzer oBoard = Puzzle.get.MatchThree_GetBoardAnalyzer();
		Assert.True(TestGame.RunUntil(() => oBoard.ArePotentialMatchesReady() && oBoard.GetPotentialMatches().Count > 0, 10f), "no move to play");
		MatchThree.CBoardAnalyzer.CPotentialMatch oMove = TestGame.PlainMove(Puzzle.get);
		TestGame.DragCells(oMove.m_crFrom, oMove.m_crTo);
	}
}
