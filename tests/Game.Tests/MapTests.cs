/*
 * Plays the map, the screens around a level, and lives, through taps and drags in a fresh world
 * per test. EnterMap, StartLevel1, PlayMove and Quit chain the usual path: boot, the title's play
 * button, level 1's node, its pre-game, a legal swap, and the pause menu with its confirm. Several
 * tests write StarCountPerLevel or CollectedMapRewards and then call progressTracking.Load so the
 * game reads them. Others call CustomLevelProgression or the life counter directly with worked
 * values.
 */
using System;
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// The map (levels, unlocks, map rewards, event maps), the screens before and after a level,
/// and lives.
/// </summary>
public class MapTests
{
	/// <summary>
	/// Level nodes are named by a 0-based NodeNN with the 1-based level number below them, so level
	/// 1 is Node00/1 and level 2 is Node01/2.
	/// </summary>
	const string Node1 = "Node00/1/Button";

	/// <summary>
	/// A new player on the map.
	/// </summary>
	static void EnterMap()
	{
		TestGame.Boot();
		TestGame.Tap("PlayButton");
		// The wait is on level 1's button, not on Map.Get, so the node can be tapped when this
		// returns.
		Assert.True(TestGame.RunUntil(() => EngineHost.Find(Node1) != null, 10f), "the map did not come");
	}

	/// <summary>
	/// Read through Game.Get on each use, so it follows the current world's game.
	/// </summary>
	static ProgressTracking.Life life { get { return Game.Get.progressTracking.life; } }

	/// <summary>
	/// From the map: level 1's pre-game, play, until the round runs.
	/// </summary>
	static void StartLevel1()
	{
		TestGame.Tap(Node1);
		TestGame.Tap("PreGame(Clone)/PreGame/PlayButton");
		// Twenty seconds cover the level load; the round counts as started once the puzzle is
		// initialized and the HUD's pause button exists.
		Assert.True(TestGame.RunUntil(() => Puzzle.get != null && Puzzle.get.PuzzleInitialized && EngineHost.Find("GameHUD(Clone)/PauseButton") != null, 20f), "the level did not start");
		// The analyzer's potential matches must be ready too, since PlayMove and
		// LeaveOneLosingMove work from them.
		Assert.True(TestGame.RunUntil(() => Puzzle.get.MatchThree_GetBoardAnalyzer().ArePotentialMatchesReady(), 5f));
	}

	/// <summary>
	/// A swap the board offers, dragged as a player does.
	/// </summary>
	static void PlayMove()
	{
		MatchThree.CBoardAnalyzer oAnalyzer = Puzzle.get.MatchThree_GetBoardAnalyzer();
		Assert.True(TestGame.RunUntil(() => Puzzle.get.moveCompleteEvent == null && oAnalyzer.ArePotentialMatchesReady() && oAnalyzer.GetPotentialMatches().Count > 0, 10f), "no move to play");
		// PlainMove picks a swap from the analyzer's matches, and DragCells drags from its from
		// cell to its to cell as a finger would.
		MatchThree.CBoardAnalyzer.CPotentialMatch oMove = TestGame.PlainMove(Puzzle.get);
		TestGame.DragCells(oMove.m_crFrom, oMove.m_crTo);
	}

	/// <summary>
	/// sChoice names both the pause screen's button and the confirm group. Retry, for example, taps
	/// PauseScreen(Clone)/RetryButton and then QuitConfirm(Clone)/Retry/ConfirmButton.
	/// </summary>
	static void Quit(string sChoice)
	{
		TestGame.Tap("GameHUD(Clone)/PauseButton");
		TestGame.Tap("PauseScreen(Clone)/" + sChoice + "Button");
		TestGame.Tap("QuitConfirm(Clone)/" + sChoice + "/ConfirmButton");
	}

	//// The map ////

	[Fact]
	public void ALevelChosenOnTheMapOpensItsPreGameAndPlayStartsIt()
	{
		TestGame.InNewWorld(() =>
		{
			EnterMap();
			// Only the first level is open: the second node shows its lock and no button.
			Assert.NotNull(EngineHost.Find("Node01/2/Lock"));
			Assert.Null(EngineHost.Find("Node01/2/Button"));

			TestGame.Tap(Node1);
			Assert.NotNull(EngineHost.Find("PreGame(Clone)/PreGame/PlayButton"));
			// The selected index is 0-based: level 1 is index 0.
			Assert.Equal(0, Game.Get.selectedLevelIndex);
			// A level never played shows no earned star on its pre-game.
			Assert.Null(EngineHost.Find("PreGame(Clone)/Stars/Star1/StarEarned(Clone)"));

			TestGame.Tap("PreGame(Clone)/PreGame/PlayButton");
			Assert.True(TestGame.RunUntil(() => Puzzle.get != null && Puzzle.get.PuzzleInitialized, 20f), "the level did not start");
			// Play closes the pre-game once the round is up.
			Assert.Null(EngineHost.Find("PreGame(Clone)"));
			Assert.Empty(EngineHost.Exceptions);
		});
	}

	/// <summary>
	/// Level rewards come first (level 3's needs level 3 passed), then the chapter's (10 stars); a collected
	/// reward is not offered again.
	/// </summary>
	[Theory]
	[InlineData(new[] { 3, 3 }, new int[0], 0)]
	[InlineData(new[] { 1, 1, 1 }, new int[0], 3)]
	[InlineData(new[] { 3, 3, 3 }, new[] { 2 }, 0)]
	[InlineData(new[] { 2, 2, 2, 2, 2 }, new[] { 2 }, 5)]
	public void AMapRewardIsReadyWhenItsRequirementsAreMet(int[] aStars, int[] aCollected, int nRewardLevel)
	{
		TestGame.InNewWorld(() =>
		{
			EnterMap();
			zCurrentUser.instance.setListInt("StarCountPerLevel", new List<int>(aStars));
			zCurrentUser.instance.setListInt("CollectedMapRewards", new List<int>(aCollected));
			// The stars and the collected rewards are written after the map opens and then
			// reloaded into progressTracking, so FindFirstReadyMapReward sees them.
			Game.Get.progressTracking.Load();

			MapReward oReward;
			int nLevel;
			// In these cases, collected entry 2 is the one the chest test stores after level 3's
			// reward. Stars 3,3 have not passed level 3, so nothing is ready; 1,1,1 makes level 3
			// ready; with 2 collected, three 3-star levels leave nothing; five 2-star levels, 10
			// stars, make level 5 ready.
			bool bReady = MapRewards.instance.FindFirstReadyMapReward(out oReward, out nLevel);

			Assert.Equal(nRewardLevel != 0, bReady);
			if (bReady)
				Assert.Equal(nRewardLevel, nLevel);
		});
	}

	[Fact]
	public void TheEventMapOpensTheLevelsItsProgressionAllowsAndPlaysThem()
	{
		TestGame.InNewWorld(() =>
		{
			EnterMap();
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("EventLaunchPopup(Clone)/EventPlayButton") != null, 10f), "no event");
			// The event's first level was won before.
			List<LevelProgress> aLevels = GameEventManager.get.availableEvent.m_Progress.levels;
			// A new player's list of event levels may be shorter than one, so an entry is added
			// before the first level gets two stars.
			while (aLevels.Count < 1)
				aLevels.Add(new LevelProgress());
			aLevels[0].stars = 2;

			TestGame.Tap("EventLaunchPopup(Clone)/EventPlayButton");
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("EventPoints/Node01/2/Button") != null, 5f), "level 2 did not open");
			// Level 1 shows its two stars; level 3 stays locked, since only level 1 is won.
			Assert.NotNull(EngineHost.Find("EventPoints/Node00/1/Stars/Star2"));
			Assert.NotNull(EngineHost.Find("EventPoints/Node02/3/Lock"));
			// The chef walks on from the last level won to the one it opened.
			CustomLevelMap oMap = EngineHost.Find("LevelMap").GetComponent<CustomLevelMap>();
			// m_NextChefNode is 0-based, so 1 is level 2's node; m_CurrChefPos reaching 1 means
			// the walk has arrived there.
			Assert.Equal(1, oMap.m_NextChefNode);
			Assert.True(TestGame.RunUntil(() => oMap.m_CurrChefPos >= 1f, 4f), "the chef did not walk");

			TestGame.Tap("EventPoints/Node01/2/Button");
			Assert.True(TestGame.RunUntil(() => Puzzle.get != null && Puzzle.get.PuzzleInitialized, 20f), "the event level did not start");
			// levelIndex is 0-based: 1 is the event's second level.
			Assert.Equal(1, Game.Get.puzzleContext.activeCustomLevelInfo.levelIndex);
		});
	}

	[Fact]
	public void AMapChestOpensOnTheMapAndGivesItsReward()
	{
		TestGame.InNewWorld(() =>
		{
			TestGame.Boot();
			// Three 3-star levels make level 3's chest ready; they are loaded before play so the
			// map shows the chest when it opens.
			zCurrentUser.instance.setListInt("StarCountPerLevel", new List<int> { 3, 3, 3 });
			Game.Get.progressTracking.Load();
			TestGame.Tap("PlayButton");
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("GiftCollect(Clone)/Collect/DoneButton") != null, 10f), "no chest");
			Assert.Equal("x100", EngineHost.Find("GiftCollect(Clone)/Collect/Display/GiftItem(Clone)/Quantity").GetComponent<UILabel>().text);

			TestGame.Tap("GiftCollect(Clone)/Collect/DoneButton");
			// A new player has no coins, so the balance after collecting equals the chest's 100,
			// and the reward is recorded as collected entry 2.
			Assert.Equal(100, zFriendFlixUser.coins());
			Assert.Equal(new List<int> { 2 }, zCurrentUser.instance.getListInt("CollectedMapRewards"));
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("GiftCollect(Clone)") == null, 3f), "the chest stayed");
		});
	}

	/// <summary>
	/// An event level opens when its required levels (1-based, from the event's data) have stars: all of them,
	/// or any one with requireAny.
	/// </summary>
	[Theory]
	[InlineData("", false, new[] { 0, 0 }, true)]
	[InlineData("1,2", false, new[] { 2, 0 }, false)]
	[InlineData("1,2", false, new[] { 2, 1 }, true)]
	[InlineData("1,2", true, new[] { 0, 3 }, true)]
	[InlineData("1,2", true, new[] { 0, 0 }, false)]
	public void AnEventLevelOpensWhenItsRequiredLevelsAreWon(string sRequired, bool bAny, int[] aStars, bool bUnlocked)
	{
		TestGame.InNewWorld(() =>
		{
			GameObject go = new GameObject("Progression");
			// The object is made inactive before the component is added, so Unity does not run the
			// component's Awake; it is set up only through the list assigned here and FromJSON.
			go.SetActive(false);
			CustomLevelProgression oProgression = go.AddComponent<CustomLevelProgression>();
			oProgression.levelList = new List<CustomLevelInfo>();
			// One level entry with levelIndex 3, whose requiredLevels is a comma-separated list of
			// 1-based levels, plus the requireAny flag.
			string sJson = "{\"levelList\": [{\"levelIndex\": 3, \"requiredLevels\": \"" + sRequired + "\", \"requireAny\": " + (bAny ? "true" : "false") + "}]}";
			oProgression.FromJSON((System.Collections.Hashtable)ZMiniJSON.Decode(sJson));
			List<LevelProgress> aProgress = new List<LevelProgress>();
			foreach (int nStars in aStars)
				aProgress.Add(new LevelProgress { stars = nStars });

			// CalcIsUnlocked is asked about index 2, with aStars[0] as level 1 and aStars[1] as
			// level 2. Traced: "1,2" with 2,0 fails because level 2 has no stars; with requireAny,
			// 0,3 passes on level 2 alone; an empty list unlocks with no stars at all.
			Assert.Equal(bUnlocked, oProgression.CalcIsUnlocked(2, aProgress));
		});
	}

	//// Before and after a level ////

	[Fact]
	public void AWonLevelShowsItsStarsAndScoreAndTheMapOpensTheNext()
	{
		TestGame.InNewWorld(() =>
		{
			EnterMap();
			StartLevel1();
			// The level's last move, with two stars' score made before it (moves left at the end add score).
			Puzzle.get.movesEvent.AddMoves(1 - Puzzle.get.movesEvent.movesLeft);
			// The AddMoves call above takes a difference, so 20 moves left gives AddMoves(-19) and
			// one move remains. The score is then raised to the two-star mark before the last
			// swap.
			Puzzle.get.progressEvent.AdjustScoreToHitStarLevel(2);
			PlayMove();

			Assert.True(TestGame.RunUntil(() => EngineHost.Find("RoundOver(Clone)/Success/NextButton") != null, 40f), "no post-game screen");
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("RoundOver(Clone)/Stars/Star2/StarEarned(Clone)") != null, 5f), "the stars were not shown");
			// With no moves left, no end bonus lifts the score to three stars.
			Assert.Null(EngineHost.Find("RoundOver(Clone)/Stars/Star3/StarEarned(Clone)"));
			int nScore = Puzzle.get.progressEvent.score;
			// The label counts up to the final score, which is written with N0: group separators
			// of the current culture and no decimals.
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("RoundOver(Clone)/Score").GetComponent<UILabel>().text == nScore.ToString("N0"), 3f), "the score was not counted up");
			// Stars are stored per level in order, so the list holds one entry, 2, for level 1.
			Assert.Equal(new List<int> { 2 }, zCurrentUser.instance.getListInt("StarCountPerLevel"));

			TestGame.Tap("RoundOver(Clone)/Success/RateThisLevel/Ask/YesButton");
			Assert.NotNull(EngineHost.Find("RoundOver(Clone)/Success/RateThisLevel/Thanks"));
			TestGame.Tap("RoundOver(Clone)/Success/NextButton");
			// Back on the map, the chef walks on to level 2, which is open now.
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("Node01/2/Button") != null && Map.Get.m_fChefPos == 1f, 15f), "level 2 did not open");
			// In the wait above, m_fChefPos of 1 means the chef stands on level 2's node, index 1.
			// The post-game screen is gone by then.
			Assert.Null(EngineHost.Find("RoundOver(Clone)"));
			Assert.NotNull(EngineHost.Find("Node00/1/Stars/Star2"));
		});
	}

	/// <summary>
	/// The level set's last quest won opens the next level set.
	/// </summary>
	[Fact]
	public void WinningTheGatesQuestOpensTheNextLevelSet()
	{
		TestGame.InNewWorld(() =>
		{
			TestGame.Boot();
			// Five 3-star levels and collected rewards 3 and 5 are loaded before play; the gates
			// quest sits at Node05, after those levels.
			zCurrentUser.instance.setListInt("StarCountPerLevel", new List<int> { 3, 3, 3, 3, 3 });
			zCurrentUser.instance.setListInt("CollectedMapRewards", new List<int> { 3, 5 });
			Game.Get.progressTracking.Load();
			TestGame.Tap("PlayButton");
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("Node05/MapNode/Button") != null, 10f), "no quest on the map");
			Assert.False(zFriendFlixUser.isLevelSetUnlocked(1));
			TestGame.Tap("Node05/MapNode/Button");
			TestGame.Tap("QuestPreGame(Clone)/PreGame/PlayButton");
			Assert.True(TestGame.RunUntil(() => Puzzle.get != null && Puzzle.get.PuzzleInitialized && EngineHost.Find("GameHUD(Clone)/PauseButton") != null, 20f), "the quest did not start");
			Assert.True(Game.Get.selected.isQuest);
			// The quest's goal met on its last move.
			Puzzle.get.movesEvent.AddMoves(1 - Puzzle.get.movesEvent.movesLeft);
			// With one move left, forceSuccess is set so that the round succeeds on that move.
			Puzzle.get.progressEvent.forceSuccess = true;
			PlayMove();

			Assert.True(TestGame.RunUntil(() => EngineHost.Find("QuestsCompleted(Clone)/Success/MapButton") != null, 40f), "no quests-completed screen");
			// Level set 1 counts from 0, so it is the next set, and it is unlocked by the time the
			// quests-completed screen shows, before its map button is tapped.
			Assert.True(zFriendFlixUser.isLevelSetUnlocked(1));
			TestGame.Tap("QuestsCompleted(Clone)/Success/MapButton");
			Assert.True(TestGame.RunUntil(() => Game.Get.gameState == Game.eStates.map, 10f), "the map did not come back");
			// Level 6, on Node06, is the first level of the opened set.
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("Node06/6/Button") != null, 10f), "the next set's level did not open");
		});
	}

	[Fact]
	public void ARetryCostsALifeAndShowsThePreGameBeforeTheRoundStartsAgain()
	{
		TestGame.InNewWorld(() =>
		{
			EnterMap();
			StartLevel1();
			// The first puzzle is kept, to show that the retry builds a new Puzzle.
			Puzzle oFirst = Puzzle.get;
			Quit("Retry");

			Assert.True(TestGame.RunUntil(() => EngineHost.Find("RetryPregame(Clone)/PreGame/PlayButton") != null, 20f), "no retry pre-game");
			Assert.NotSame(oFirst, Puzzle.get);
			// The retry's life is spent before the pre-game shows, which leaves one below
			// maxLives.
			Assert.Equal(life.maxLives - 1, life.lives);
			TestGame.Tap("RetryPregame(Clone)/PreGame/PlayButton");
			Assert.Null(EngineHost.Find("RetryPregame(Clone)"));
			// The new round is no longer flagged as a retry once play is tapped on its pre-game.
			Assert.False(Puzzle.get.isRetry);
			PlayMove();
			// A move count of 1 after a single swap shows the count started again from zero.
			Assert.True(TestGame.RunUntil(() => Puzzle.get.movesEvent.moveCount == 1, 5f), "the round did not start again");
		});
	}

	//// Lives ////

	[Fact]
	public void QuittingALevelCostsALife()
	{
		TestGame.InNewWorld(() =>
		{
			EnterMap();
			StartLevel1();
			Quit("Quit");

			Assert.True(TestGame.RunUntil(() => EngineHost.Find(Node1) != null, 10f), "the map did not come back");
			Assert.Equal(life.maxLives - 1, life.lives);
			// A quit stores no stars, so the per-level list stays empty.
			Assert.Empty(zCurrentUser.instance.getListInt("StarCountPerLevel"));
		});
	}

	[Fact]
	public void LosingTheLastLifeLeadsToTheRefillAndTheUpsellThatBuysLivesAndRetries()
	{
		TestGame.InNewWorld(() =>
		{
			EnterMap();
			// Lives are brought down to one, so losing the round spends the last of them.
			while (life.lives > 1)
				life.LostLife("test");
			// Twenty coins are given to pay for the upsell.
			zFriendFlixUser.acceptGift(zFriendFlixUser.GiftTypes.Coins, 20, true, "test");
			StartLevel1();
			// The level's last move.
			TestGame.LeaveOneLosingMove(Puzzle.get);
			PlayMove();
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("OutOfMoves(Clone)/QuitButton") != null, 20f), "no out-of-moves offer");
			TestGame.Tap("OutOfMoves(Clone)/QuitButton");
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("Fail(Clone)/Fail/RetryButton") != null, 10f), "no fail screen");
			// The last life is gone by the time the fail screen shows.
			Assert.Equal(0, life.lives);

			TestGame.Tap("Fail(Clone)/Fail/RetryButton");
			TestGame.Tap("OutOfLives(Clone)/MainBoard/CloseButton");
			// Buying from the upsell restores maxLives, takes the livesupsell product's cost from
			// the 20 coins and goes straight to a retry pre-game.
			TestGame.Tap("OutOfLivesUpsell(Clone)/HasCoins/BuyButton");
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("RetryPregame(Clone)/PreGame/PlayButton") != null, 20f), "no retry after the upsell");
			Assert.Equal(life.maxLives, life.lives);
			Assert.Equal(20 - CoinPurchaseProducts.instance.getProduct("livesupsell").Cost, zFriendFlixUser.coins());
		});
	}


	[Fact]
	public void WithNoLivesALevelOffersARefillThatCoinsBuy()
	{
		TestGame.InNewWorld(() =>
		{
			EnterMap();
			// Losing maxLives lives from a full count leaves 0.
			for (int i = 0; i < life.maxLives; i++)
				life.LostLife("test");
			zFriendFlixUser.acceptGift(zFriendFlixUser.GiftTypes.Coins, 20, true, "test");

			TestGame.Tap(Node1);
			Assert.Null(EngineHost.Find("PreGame(Clone)"));
			// Tapping a level with no lives opens the out-of-lives popup instead of the pre-game,
			// and its label reads 0.
			Assert.Equal("0", EngineHost.Find("OutOfLives(Clone)/MainBoard/Heart/Lives").GetComponent<UILabel>().text);

			TestGame.Tap("OutOfLives(Clone)/MainBoard/NotFullLives/BuyLivesButton");
			Assert.Equal(life.maxLives, life.lives);
			// The refilllives product's cost leaves the 20 coins, the lives are full again, and
			// the popup closes within two seconds.
			Assert.Equal(20 - CoinPurchaseProducts.instance.getProduct("refilllives").Cost, zFriendFlixUser.coins());
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("OutOfLives(Clone)") == null, 2f), "the popup stayed");
		});
	}

	[Fact]
	public void ARefillWithoutEnoughCoinsOpensTheCoinStoreAndGivesNothing()
	{
		TestGame.InNewWorld(() =>
		{
			EnterMap();
			for (int i = 0; i < life.maxLives; i++)
				life.LostLife("test");

			TestGame.Tap(Node1);
			TestGame.Tap("OutOfLives(Clone)/MainBoard/NotFullLives/BuyLivesButton");

			Assert.NotNull(EngineHost.Find("CoinStore(Clone)"));
			Assert.Equal(0, life.lives);
			// A new player starts with 0 coins, so the refill cannot be paid, and no coins or
			// lives change.
			Assert.Equal(0, zFriendFlixUser.coins());
			// Closing the store comes back to the popup.
			TestGame.Tap("CoinStore(Clone)/CancelButton");
			// Cancelling the store leaves the out-of-lives popup open with its buy button.
			Assert.NotNull(EngineHost.Find("OutOfLives(Clone)/MainBoard/NotFullLives/BuyLivesButton"));
		});
	}

	/// <summary>
	/// One life comes back every LifeRegenMinutes (30) up to MaxLives (5), counted from when the refill began.
	/// </summary>
	[Theory]
	[InlineData(4, 29, 4)]
	[InlineData(3, 65, 5)]
	[InlineData(0, 61, 2)]
	[InlineData(0, 600, 5)]
	public void LivesRefillOverTime(int nLives, int nMinutesAgo, int nExpected)
	{
		TestGame.InNewWorld(() =>
		{
			EnterMap();
			zCurrentUser.instance.setInt("Lives", nLives);
			// The stored lives and regen start are written under the open map; the regen start is
			// taken from NetworkTime.nowFallbackPV.
			zCurrentUser.instance.setString("LivesRegenStartUTC", NetworkTime.DateTimeToString(NetworkTime.nowFallbackPV.AddMinutes(-nMinutesAgo)));

			// Worked cases: 4 lives after 29 minutes is short of one 30-minute step, so 4 remain.
			// 3 lives after 65 minutes gain two steps, making 5. 0 lives after 61 minutes gain
			// two, making 2. 0 lives after 600 minutes gain twenty steps but stop at 5.
			Assert.Equal(nExpected, life.lives);
			// The out-of-lives flag follows the count, so it is set only when no life has come
			// back.
			Assert.Equal(nExpected == 0, life.outOfLives);
		});
	}
}
