using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// A puzzle level played through the game's own Puzzle (swaps, matches, refills, moves, score),
/// buying extra moves with coins when out of moves, boosters, and the level goals.
/// </summary>
public class PuzzleTests
{
	/// <summary>
	/// A new player on the map with the first levels won, then the level's pre-game and play, until the round runs.
	/// </summary>
	static Puzzle StartLevel(int nLevel, bool bBoot = true)
	{
		if (bBoot)
			TestGame.Boot();
		OpenPreGame(nLevel);
		TestGame.Tap("PreGame(Clone)/PreGame/PlayButton");
		Assert.True(TestGame.RunUntil(() => Puzzle.get != null && Puzzle.get.PuzzleInitialized && EngineHost.Find("GameHUD(Clone)/PauseButton") != null
			&& Puzzle.get.MatchThree_GetBoardAnalyzer().ArePotentialMatchesReady(), 20f), "the level did not start");
		return Puzzle.get;
	}

	/// <summary>The map with the levels before nLevel won, and nLevel's pre-game opened from its node.</summary>
	static void OpenPreGame(int nLevel)
	{
		zCurrentUser.instance.setListInt("StarCountPerLevel", Enumerable.Repeat(1, nLevel - 1).ToList());
		Game.Get.progressTracking.Load();
		TestGame.Tap("PlayButton");
		string sNode = "Node" + (nLevel - 1).ToString("00") + "/" + nLevel + "/Button";
		Assert.True(TestGame.RunUntil(() => EngineHost.Find(sNode) != null, 10f), "the map did not come");
		TestGame.Tap(sNode);
	}

	/// <summary>A swap the board offers, dragged as a player does; true when the move was played out.</summary>
	static bool PlayMove(Puzzle p)
	{
		MatchThree.CBoardAnalyzer oAnalyzer = p.MatchThree_GetBoardAnalyzer();
		Assert.True(TestGame.RunUntil(() => p.moveCompleteEvent == null && oAnalyzer.ArePotentialMatchesReady() && oAnalyzer.GetPotentialMatches().Count > 0, 10f), "no move to play");
		int nMoves = p.movesEvent.moveCountRaw;
		MatchThree.CBoardAnalyzer.CPotentialMatch oMove = TestGame.PlainMove(p);
		TestGame.DragCells(oMove.m_crFrom, oMove.m_crTo);
		return TestGame.RunUntil(() => p.movesEvent.moveCountRaw > nMoves && p.moveCompleteEvent == null && oAnalyzer.ArePotentialMatchesReady(), 10f);
	}

	static string Label(string sPath)
	{
		GameObject go = EngineHost.Find(sPath);
		return go != null ? go.GetComponent<UILabel>().text : null;
	}

	//// A level played through the game's own Puzzle ////

	[Fact]
	public void ALegalSwapMatchesClearsRefillsAndCostsAMoveAnIllegalSwapIsRefused() => TestGame.InNewWorld(() =>
	{
		Puzzle p = StartLevel(1);
		MatchThree.CBoardAnalyzer oAnalyzer = p.MatchThree_GetBoardAnalyzer();
		Assert.Equal("20", Label("GameHUD(Clone)/Moves"));

		// Two neighbours whose swap makes no match: refused, the pieces stay, no move is spent.
		BoardSpot bsFrom = p.board.First(bs => bs.puzzlePiece != null && p.GetBoardSpot(bs.coordinates.col + 1, bs.coordinates.row) is BoardSpot right
			&& right.puzzlePiece != null && !oAnalyzer.HasMove(bs.coordinates, right.coordinates, null));
		BoardSpot bsTo = p.GetBoardSpot(bsFrom.coordinates.col + 1, bsFrom.coordinates.row);
		PuzzlePiece ppFrom = bsFrom.puzzlePiece, ppTo = bsTo.puzzlePiece;
		TestGame.DragCells(bsFrom.coordinates, bsTo.coordinates);
		TestGame.Run(1.5f);
		Assert.Same(ppFrom, bsFrom.puzzlePiece);
		Assert.Same(ppTo, bsTo.puzzlePiece);
		Assert.Equal(0, p.movesEvent.moveCountRaw);
		Assert.Equal(0, p.progressEvent.score);

		// A legal swap: its match clears, the board refills, a move is spent and the score rises.
		List<PuzzlePiece> aBefore = p.board.Select(bs => bs.puzzlePiece).ToList();
		Assert.True(PlayMove(p), "the move was not played out");
		List<PuzzlePiece> aAfter = p.board.Select(bs => bs.puzzlePiece).ToList();
		Assert.True(aBefore.Count(pp => !aAfter.Contains(pp)) >= 3, "no match cleared");
		Assert.All(p.board, bs => Assert.NotNull(bs.puzzlePiece));
		Assert.Equal(19, p.movesEvent.movesLeft);
		Assert.True(p.progressEvent.score > 0);
		Assert.Equal("19", Label("GameHUD(Clone)/Moves"));
		Assert.Equal(p.progressEvent.score.ToString("N0"), Label("GameHUD(Clone)/Score"));
	});

	/// <summary>
	/// A colour bomb swapped with a line clear turns the line clear's colour into line clears, at rest where they
	/// stand, and sets them off: the board refills and the next swap costs a move.
	/// </summary>
	[Fact]
	public void AColourBombSwappedWithALineClearSetsOffItsColourAndTheRoundGoesOn() => TestGame.InNewWorld(() =>
	{
		Puzzle p = StartLevel(1);
		// The first star out of reach, so the swap's score does not win the round.
		p.puzzleLevelData.puzzleLevel.m_StarScores[0] = 1000000;
		MatchThree.CBoardAnalyzer oAnalyzer = p.MatchThree_GetBoardAnalyzer();
		BoardSpot bsBomb = p.GetBoardSpot(2, 3), bsLine = p.GetBoardSpot(3, 3);
		foreach ((BoardSpot bs, PuzzlePieceMod.eTypes eType) in new[] { (bsBomb, PuzzlePieceMod.eTypes.ColorBomb), (bsLine, PuzzlePieceMod.eTypes.RowClear) })
		{
			GameObject goPrefab = Game.Get.levelSetPrefabs.getPiecePrefab(bsLine.puzzlePiece.m_MatchingPieceType, eType);
			p.ReplacePiece(bs, goPrefab.GetComponent<PuzzlePiece>()).AttachSpecialPiece(PuzzlePieceMod.GetPowerupMod(eType));
		}
		Assert.True(TestGame.RunUntil(() => p.allPieces.All(pp => !pp.IsMoving), 5f), "the board did not settle");

		TestGame.DragCells(bsBomb.coordinates, bsLine.coordinates);
		Assert.True(TestGame.RunUntil(() => p.movesEvent.moveCountRaw == 1 && p.moveCompleteEvent == null && oAnalyzer.ArePotentialMatchesReady(), 20f), "the swap was not played out");
		Assert.All(p.board, bs => Assert.True(bs.puzzlePiece != null && !bs.puzzlePiece.name.StartsWith("Dummy"), "the board was left with a hole at " + bs.coordinates));
		Assert.True(PlayMove(p), "the next move was not played out");
		Assert.Equal(18, p.movesEvent.movesLeft);
	});

	/// <summary>
	/// A player idle for the hint delay is shown a move: the hint is drawn on the piece that moves into the match,
	/// whose kind the pieces it would match with share.
	/// </summary>
	[Fact]
	public void AnIdlePlayerIsShownTheMoveOfAPiece() => TestGame.InNewWorld(() =>
	{
		Puzzle p = StartLevel(1);
		Assert.True(TestGame.RunUntil(() => p.hintManager.mainHintGroup != null, 10f), "no hint");
		PuzzlePiece ppMove = Assert.Single(p.hintManager.mainHintGroup);
		Assert.NotNull(ppMove.transform.Find("Hint(Clone)"));
		Assert.NotEmpty(p.hintManager.subtleHintGroup);
		Assert.All(p.hintManager.subtleHintGroup, pp => Assert.Equal(ppMove.m_MatchingPieceType, pp.m_MatchingPieceType));
	});

	//// Out of moves, extra moves for coins ////

	/// <summary>
	/// The last move spent opens the out-of-moves offer: the intro product (5 coins) to a player who never bought it
	/// and can pay for it, else the regular one (9). Bought, the round goes on with the product's extra moves;
	/// without the coins the coin store opens and nothing is given.
	/// </summary>
	[Theory]
	[InlineData(0, 20, 5)]
	[InlineData(1, 20, 9)]
	[InlineData(0, 3, 9)]
	public void OutOfMovesCoinsBuyExtraMovesAtTheOffersPrice(int nBoughtBefore, int nCoins, int nPrice) => TestGame.InNewWorld(() =>
	{
		Puzzle p = StartLevel(1);
		zCurrentUser.instance.setInt("HasPurchasedMoreMovesIntro", nBoughtBefore);
		zFriendFlixUser.acceptGift(zFriendFlixUser.GiftTypes.Coins, nCoins, true, "test");
		TestGame.LeaveOneLosingMove(p);
		PlayMove(p);
		Assert.True(TestGame.RunUntil(() => Label("OutOfMoves(Clone)/Buy/BuyButton/Cost") == nPrice.ToString(), 10f), "no out-of-moves offer at " + nPrice);

		TestGame.Tap("OutOfMoves(Clone)/Buy/BuyButton");
		if (nCoins >= nPrice)
		{
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("OutOfMoves(Clone)") == null && p.movesEvent.movesLeft == 5, 5f), "no moves were added");
			Assert.Equal(nCoins - nPrice, zFriendFlixUser.coins());
			Assert.Equal(1, zCurrentUser.instance.getInt("HasPurchasedMoreMovesIntro", 0));
			Assert.True(PlayMove(p), "the round did not go on");
			Assert.Equal(4, p.movesEvent.movesLeft);
		}
		else
		{
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("CoinStore(Clone)") != null, 5f), "no coin store");
			Assert.Equal(nCoins, zFriendFlixUser.coins());
			Assert.Equal(0, p.movesEvent.movesLeft);
			// Closing the store comes back to the offer; the round goes on.
			TestGame.Tap("CoinStore(Clone)/CancelButton");
			Assert.NotNull(EngineHost.Find("OutOfMoves(Clone)/QuitButton"));
			Assert.Same(p, Puzzle.get);
		}
	});

	/// <summary>The first-time offer of the config's type 1 holds a hammer with its moves: bought, it opens on the round, which goes on.</summary>
	[Fact]
	public void AFirstTimeOutOfMovesOfferWithAHammerOpensIt() => TestGame.InNewWorld(() =>
	{
		TestGame.Server.Eos.SetAssignment("PuzzleTests", "A", new Dictionary<string, string> { { "FirstTimeOutOfMovesOfferType", "1" } });
		try
		{
			TestGame.Boot();
			Assert.True(TestGame.RunUntil(() => GameConfig.getValue("FirstTimeOutOfMovesOfferType", 0) == 1, 10f), "the server's config did not come");
			Puzzle p = StartLevel(2, false);
			zFriendFlixUser.acceptGift(zFriendFlixUser.GiftTypes.Coins, 100, true, "test");
			TestGame.LeaveOneLosingMove(p);
			PlayMove(p);
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("OutOfMoves(Clone)/Buy/BuyButton") != null, 10f), "no out-of-moves offer");
			TestGame.Tap("OutOfMoves(Clone)/Buy/BuyButton");
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("GiftCollect(Clone)/Collect/DoneButton") != null, 5f), "no gift shown");
			TestGame.Tap("GiftCollect(Clone)/Collect/DoneButton");
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("PowerupActivation(Clone)") != null, 5f), "the hammer did not open");
			TestGame.DragCells(new CRPair(3, 3), new CRPair(3, 3));
			Assert.True(TestGame.RunUntil(() => p.movesEvent.powerupsUsed.Count == 1 && p.moveCompleteEvent == null, 8f), "the hammer was not used");
			Assert.True(PlayMove(p), "the round did not go on");
			Assert.Empty(EngineHost.Exceptions);
		}
		finally
		{
			TestGame.Server.Eos.Assignments.RemoveAll(a => a.Experiment == "PuzzleTests");
		}
	});

	//// Boosters ////

	/// <summary>
	/// An in-game hammer from the HUD (unlocked by level 1, which introduces it): one the player has none of is bought first (its product's
	/// coins for 3), then the piece tapped is hit: it clears, the score rises, no move is spent and one hammer is.
	/// Without the coins the purchase fails and nothing is given.
	/// </summary>
	[Theory]
	[InlineData(1, 0, 1, 0)]
	[InlineData(0, 20, 3, 6)]
	[InlineData(0, 3, 0, 0)]
	public void AHammerFromTheHudIsBoughtIfNeededAndHitsTheTappedPiece(int nOwned, int nCoins, int nAfterBuy, int nPrice) => TestGame.InNewWorld(() =>
	{
		TestGame.Boot();
		zFriendFlixUser.acceptGift(zFriendFlixUser.GiftTypes.PowerupFriend, nOwned, true, "test");
		zFriendFlixUser.acceptGift(zFriendFlixUser.GiftTypes.Coins, nCoins, true, "test");
		Puzzle p = StartLevel(2, false);
		PowerupInventoryEvent.Inventory inv = Game.Get.powerupInventory.getInv("#Powerup_Friend_Title");

		TestGame.Tap("Powerups/PowerupButton(Clone)/Button");
		if (nOwned == 0)
		{
			TestGame.Tap("PowerupConfirm(Clone)/BuyButton");
			Assert.Equal(nAfterBuy, inv.available);
			Assert.Equal(nCoins - nPrice, zFriendFlixUser.coins());
			if (nAfterBuy == 0)
				return;
		}
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("PowerupActivation(Clone)") != null, 3f), "no target to choose");
		CRPair crTarget = new CRPair(3, 3);
		PuzzlePiece ppTarget = p.GetBoardSpot(crTarget).puzzlePiece;
		TestGame.DragCells(crTarget, crTarget);
		Assert.True(TestGame.RunUntil(() => inv.available == nAfterBuy - 1 && p.moveCompleteEvent == null, 8f), "the hammer was not used");
		Assert.NotSame(ppTarget, p.GetBoardSpot(crTarget).puzzlePiece);
		Assert.True(p.progressEvent.score > 0);
		Assert.Equal(0, p.movesEvent.moveCountRaw);
		Assert.Single(p.movesEvent.powerupsUsed);
	});

	/// <summary>
	/// An unlocked start bomb bought on the pre-game screen (its product's coins for 3) and chosen there is put on a piece of
	/// the board as the round starts, and one is spent.
	/// </summary>
	[Fact]
	public void AStartBombBoughtAndChosenBeforeALevelIsOnTheBoardWhenItStarts() => TestGame.InNewWorld(() =>
	{
		TestGame.Boot();
		zFriendFlixUser.acceptGift(zFriendFlixUser.GiftTypes.Coins, 20, true, "test");
		zCurrentUser.instance.setBool("PowerupUnlocked_#Powerup_Start_Bomb", true);
		OpenPreGame(2);
		PowerupInventoryEvent.Inventory inv = Game.Get.powerupInventory.getInv("#Powerup_Start_Bomb");

		TestGame.Tap("PreGame(Clone)/PreGame/StartBomb");
		TestGame.Tap("PowerupConfirm(Clone)/BuyButton");
		Assert.Equal(3, inv.available);
		Assert.Equal(20 - CoinPurchaseProducts.instance.getProduct("poweruphammer").Cost, zFriendFlixUser.coins());
		Assert.Null(EngineHost.Find("PowerupConfirm(Clone)"));
		TestGame.Tap("PreGame(Clone)/PreGame/StartBomb");
		Assert.NotNull(EngineHost.Find("PreGame(Clone)/PreGame/StartBomb/Selected"));

		TestGame.Tap("PreGame(Clone)/PreGame/PlayButton");
		Assert.True(TestGame.RunUntil(() => inv.available == 2, 20f), "the bomb was not used");
		Assert.Single(Puzzle.get.board, bs => bs.puzzlePiece != null && bs.puzzlePiece.HasSPL);
		Assert.False(inv.enabled);
	});

	/// <summary>
	/// The start bomb comes with level 4, the level that introduces it: that level's pre-game unlocks it with its
	/// free ones.
	/// </summary>
	[Fact]
	public void TheStartBombIsUnlockedWithItsFreeOnesOnThePreGameOfTheLevelThatIntroducesIt() => TestGame.InNewWorld(() =>
	{
		TestGame.Boot();
		PowerupInventoryEvent.Inventory inv = Game.Get.powerupInventory.getInv("#Powerup_Start_Bomb");
		Assert.False(inv.unlocked);
		OpenPreGame(4);
		Assert.True(TestGame.RunUntil(() => inv.unlocked && inv.available == 3, 5f), "the start bomb was not unlocked");
	});

	//// Level goals ////

	/// <summary>
	/// A goal level counts what its moves collect, on the HUD too: the jelly under a match (level 2), the pieces a
	/// customer ordered (level 3).
	/// </summary>
	[Theory]
	[InlineData(2)]
	[InlineData(3)]
	public void AGoalLevelCountsWhatItsMovesCollect(int nLevel) => TestGame.InNewWorld(() =>
	{
		TestGame.Boot();
		// The character met before level 3 is met already: its cutscene (a test of its own) does not come between.
		zCurrentUser.instance.setBool(CharacterRes.GetUnlockedSaveDataKeyForType(CharacterType.SousChef), true);
		Puzzle p = StartLevel(nLevel, false);
		Collectible oGoal = p.puzzleLevelData.collectibleManager.collectibles[0];
		int nRequired = oGoal.left;
		Assert.Equal(nRequired.ToString(), Label("GameHUD(Clone)/Goal"));
		Func<MatchThree.CBoardAnalyzer.CPotentialMatch, bool> collects = m => nLevel == 2
			? m.m_pBlock.ToList(p).Any(bs => bs.hasJelly)
			: oGoal.activeSubs.Any(s => s.subRequirement.prefabList.Any(go => go.GetComponent<PuzzlePiece>().m_MatchingPieceType == m.m_pBlock.m_ePieceType));
		Assert.True(TestGame.RunUntil(() => oGoal.activeSubs != null && oGoal.activeSubs.Count > 0, 5f), "no order came");
		if (nLevel == 3)
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("CustomerOrder(Clone)/Slot1/Icon/CherryIcon(Clone)") != null, 5f), "no customer showed the order");
		for (int i = 0; i < 4 && oGoal.collected == 0; i++)
			PlayChosenMove(p, ms => ms.FirstOrDefault(collects) ?? ms[0]);
		Assert.True(oGoal.collected > 0, "nothing was collected");
		Assert.Equal(nRequired - oGoal.collected, oGoal.left);
		Assert.True(TestGame.RunUntil(() => Label("GameHUD(Clone)/Goal") == oGoal.left.ToString(), 2f), "the HUD did not count");
	});
	/// <summary>A level of the second set (past the first quest) opened from its node on the map and played until ready().</summary>
	static Puzzle StartSecondSetLevel(int nLevel, Func<Puzzle, bool> ready)
	{
		TestGame.Boot();
		zCurrentUser.instance.setListInt("StarCountPerLevel", Enumerable.Repeat(1, nLevel - 1).ToList());
		zFriendFlixUser.unlockLevelSet(1);
		Game.Get.progressTracking.Load();
		TestGame.Tap("PlayButton");
		string sNode = "Node" + nLevel.ToString("00") + "/" + nLevel + "/Button";
		Assert.True(TestGame.RunUntil(() => EngineHost.Find(sNode) != null, 10f), "the map did not come");
		TestGame.Tap(sNode);
		Assert.True(TestGame.RunUntil(() => !UIGlobal.instance.isInFTUE(), 5f), "the pre-game's booster unlock did not end");
		TestGame.Tap("PreGame(Clone)/PreGame/PlayButton");
		Assert.True(TestGame.RunUntil(() => Puzzle.get != null && Puzzle.get.PuzzleInitialized && ready(Puzzle.get)
			&& Puzzle.get.MatchThree_GetBoardAnalyzer().ArePotentialMatchesReady(), 20f), "the level did not start");
		return Puzzle.get;
	}

	/// <summary>The swap that choose picks of those the board offers, dragged and played out.</summary>
	static void PlayChosenMove(Puzzle p, Func<List<MatchThree.CBoardAnalyzer.CPotentialMatch>, MatchThree.CBoardAnalyzer.CPotentialMatch> choose)
	{
		MatchThree.CBoardAnalyzer oAnalyzer = p.MatchThree_GetBoardAnalyzer();
		Assert.True(TestGame.RunUntil(() => p.moveCompleteEvent == null && oAnalyzer.ArePotentialMatchesReady() && oAnalyzer.GetPotentialMatches().Count > 0, 10f), "no move to play");
		MatchThree.CBoardAnalyzer.CPotentialMatch oMove = choose(oAnalyzer.GetPotentialMatches());
		int nMoves = p.movesEvent.moveCountRaw;
		TestGame.DragCells(oMove.m_crFrom, oMove.m_crTo);
		TestGame.RunUntil(() => p.movesEvent.moveCountRaw > nMoves && p.moveCompleteEvent == null, 10f);
	}

	/// <summary>The swap whose match clears nearest the aim (the least distance of its cells), dragged and played out.</summary>
	static void PlayMoveNearest(Puzzle p, Func<CRPair, int> fDistance)
	{
		PlayChosenMove(p, ms => ms.OrderBy(m => m.m_pBlock.ToList(p).Min(bs => fDistance(bs.coordinates))).First());
	}

	/// <summary>
	/// A path level: moves lay path under the pieces they clear until the follower has a way to its exit; it walks
	/// there and the path goal counts it.
	/// </summary>
	[Fact]
	public void APathLevelCountsTheFollowerThatWalksToItsExit() => TestGame.InNewWorld(() =>
	{
		Puzzle p = StartSecondSetLevel(6, pz => pz.followers != null && pz.followers.Count == 1);
		Collectible oGoal = p.puzzleLevelData.collectibleManager.collectibles[0];
		Assert.Equal(1, oGoal.left);
		// The swap that clears nearest the gap: on it, or close enough that the gap's piece changes.
		while (p.movesEvent.movesLeft > 1 && !p.followers[0].hasPathToExit)
			PlayMoveNearest(p, cr => Math.Abs(cr.col - 2) + Math.Abs(cr.row - 3));
		Assert.True(p.followers[0].hasPathToExit, "no path was laid to the exit");
		Assert.True(TestGame.RunUntil(() => p.followers[0].arrivedAtExit, 8f), "the follower did not walk to its exit");
		Assert.Equal(1, oGoal.collected);
		Assert.Equal(0, oGoal.left);
	});

	/// <summary>
	/// A climber level: the climber comes on at its spot (its clip breaks the pieces there), climbs as matches clear
	/// its column above it, and at the top leaves the board and counts for the goal, which wins the level.
	/// </summary>
	[Fact]
	public void AClimberLevelCountsTheClimberThatReachesTheTop() => TestGame.InNewWorld(() =>
	{
		Puzzle p = StartSecondSetLevel(7, pz => pz.climbers.Count == 1 && !pz.climbers[0].playingIntro);
		Climber oClimber = p.climbers[0];
		Collectible oGoal = p.puzzleLevelData.collectibleManager.collectibles[0];
		Assert.Equal(1, oGoal.left);
		Assert.True(p.GetBoardSpot(new CRPair(3, 6)).isCustomFilled, "the climber does not stand on its spot");
		// Moves are not counted down (the game's test setting), so no board runs out of them first. Matches in the
		// climber's column, the higher the better.
		TestSetup.get.m_UnlimitedMoves = true;
		for (int i = 0; i < 60 && oGoal.left > 0; i++)
			PlayMoveNearest(p, cr => Math.Abs(cr.col - 3) * 10 + cr.row);
		Assert.Equal(0, oGoal.left);
		Assert.Empty(p.climbers);
		Assert.True(TestGame.RunUntil(() => oClimber == null, 8f), "the climber did not leave");
		Assert.True(p.progressEvent.goalAchieved);
		Assert.Empty(EngineHost.Exceptions);
	});

	/// <summary>
	/// A boss level: every second move the boss throws onto the board and the piece it hits is encased; the level's
	/// jelly goal is played to its end.
	/// </summary>
	[Fact]
	public void ABossLevelEncasesPiecesWhileItsGoalIsPlayed() => TestGame.InNewWorld(() =>
	{
		Puzzle p = StartSecondSetLevel(8, pz => pz.m_pBossManager != null);
		Collectible oGoal = p.puzzleLevelData.collectibleManager.collectibles[0];
		Assert.Equal(7, oGoal.left);
		int nCased = 0;
		// Moves are not counted down (the game's test setting), so no board runs out of them first.
		TestSetup.get.m_UnlimitedMoves = true;
		for (int i = 0; i < 80 && oGoal.left > 0; i++)
		{
			PlayMoveNearest(p, cr => p.GetBoardSpot(cr).hasJelly ? 0 : Math.Abs(cr.row - 3));
			nCased = Math.Max(nCased, p.board.Count(bs => bs.encased));
		}
		Assert.True(nCased > 0, "the boss encased nothing");
		Assert.Equal(0, oGoal.left);
		Assert.True(p.progressEvent.goalAchieved);
		Assert.Empty(EngineHost.Exceptions);
	});
}
