/*
 * Covers live game events and the daily scratcher, played against the test server. One test
 * launches the seeded KitchenEvent from the map and quits its level; another stores star progress
 * that opens the halfway and grand chests. Others check which server event rows count as available
 * or over, scratch cards until three revealed cards share a reward set, and check the daily card's
 * timing, its streak reset and MecanimEvent's condition check. Event progress is written as the
 * GameEventProgress JSON string before the map opens. BootToMap is also used by ChefShopTests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>Live game events and the daily scratcher.</summary>
public class EventsTests
{
	/// <summary>
	/// Boots, taps play on the title screen and waits up to ten seconds for the map singleton; the
	/// map's nodes may not be tappable yet when this returns.
	/// </summary>
	internal static void BootToMap()
	{
		TestGame.Boot();
		TestGame.Tap("PlayButton");
		Assert.True(TestGame.RunUntil(() => Map.Get != null, 10f), "the map did not come");
	}

	internal static T Find<T>() where T : Component
	{
		// Walks every object from EngineHost.AllObjects(false) in order and returns the first
		// component of type T, or null when no object has one.
		return EngineHost.AllObjects(false).Select(go => go.GetComponent<T>()).FirstOrDefault(c => c != null);
	}

	/// <summary>
	/// Looked up by name on each read, so it follows the manager's current list and is null while
	/// no KitchenEvent has been fetched.
	/// </summary>
	static GameEvent kitchenEvent { get { return GameEventManager.get.events.FirstOrDefault(e => e.m_Data.m_Name == "KitchenEvent"); } }

	/// <summary>Stores progress of the seeded event: stars a level, whether the first reward was collected.</summary>
	static void StoreEventProgress(bool bFirstRewardCollected, params int[] stars)
	{
		// Each star count becomes one level entry with zero high score and fail count, in level
		// order; the stars 1, 2, 0 give three entries with 1, 2 and 0 stars.
		string levels = string.Join(",", stars.Select(s => "{\"highScore\":0,\"stars\":" + s + ",\"failCount\":0}"));
		// Stored in both local and server data, with the launch popup marked as surfaced, no
		// completions and a single reward entry whose collected flag comes from
		// bFirstRewardCollected.
		zCurrentUser.instance.setString("GameEventProgress", "{\"eventID\":\"KitchenEvent\",\"completedCount\":0,\"launchPopupSurfaced\":true,\"levels\":[" + levels
			+ "],\"rewards\":[{\"collected\":" + (bFirstRewardCollected ? "true" : "false") + "}]}", UserDataStore.LocalAndServer);
	}

	[Fact]
	public void TheServersEventIsLaunchedFromTheMapAndBooksItsLevelsRounds() => TestGame.InNewWorld(() =>
	{
		BootToMap();
		// A new player's progress has not surfaced the popup yet, so it opens on the map by itself
		// and sets the flag in the progress.
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("EventLaunchPopup(Clone)") != null, 10f), "the launch popup did not surface");
		Assert.True(kitchenEvent.m_Progress.launchPopupSurfaced);
		// The rewards of the event's data, through UIGameEventReward, and its timer.
		Assert.Equal(1, EngineHost.Find("EventLaunchPopup(Clone)/FirstReward").transform.childCount);
		Assert.Equal(2, EngineHost.Find("EventLaunchPopup(Clone)/GrandReward").transform.childCount);
		Assert.NotEqual("", EngineHost.Find("EventLaunchPopup(Clone)/Timer").GetComponent<UILabel>().text);

		TestGame.Tap("EventPlayButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("EventPoints/Node00/1/Button") != null, 10f), "the event's map did not come");
		Assert.Equal(Game.eStates.gameEvent, Game.Get.gameState);
		// At the start only the event's first level is open, so level 2's node has no button.
		Assert.Null(EngineHost.Find("EventPoints/Node01/2/Button"));
		// Lives are read before the round, since quitting it costs one.
		int nLives = Game.Get.progressTracking.life.lives;

		TestGame.Tap("EventPoints/Node00/1/Button");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("PauseButton") != null, 15f), "the event's level did not open");
		// The puzzle context carries the event as the active one and the custom level's path for
		// the event's first node.
		Assert.Same(kitchenEvent, Game.Get.puzzleContext.activeEvent);
		Assert.Equal("Levels/Set01/Level01", Game.Get.puzzleContext.activeCustomLevelInfo.levelPath);

		// The player quits the round.
		TestGame.Tap("PauseButton");
		TestGame.Tap("QuitButton");
		TestGame.Tap("Quit/ConfirmButton");
		Assert.True(TestGame.RunUntil(() => Game.Get.gameState == Game.eStates.gameEvent && EngineHost.Find("EventPoints/Node00/1/Button") != null, 10f), "the event's map did not come back");
		// The quit is counted as one failure on the event's first level, both in memory and in the
		// stored JSON string, and it costs a life as a quit on the main map does.
		Assert.Equal(1, kitchenEvent.m_Progress.levels[0].failCount);
		Assert.Equal(nLives - 1, Game.Get.progressTracking.life.lives);
		Assert.Contains("\"failCount\":1", zCurrentUser.instance.getString("GameEventProgress", "", UserDataStore.LocalAndServer));

		TestGame.Tap("EventBackButton");
		Assert.True(TestGame.RunUntil(() => Game.Get.gameState == Game.eStates.map, 5f));
		// Leaving the event's map clears the manager's active event.
		Assert.Null(GameEventManager.get.activeEvent);
	});

	[Fact]
	public void StarredLevelsOpenTheirRewardsAndTheLastRewardCompletesTheEvent() => TestGame.InNewWorld(() =>
	{
		TestGame.Boot();
		// Two of the three levels are starred and the first reward is uncollected; this is stored
		// after boot but before play is tapped.
		StoreEventProgress(false, 1, 2, 0);
		TestGame.Tap("PlayButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("EventLaunchIcon(Clone)") != null, 10f), "no event icon on the map");
		// Coins and hammers are read before the event opens, so the chests' payouts can be checked
		// as differences.
		int nCoins = zFriendFlixUser.coins();
		int nHammers = zCurrentUser.instance.getInt(zFriendFlixUser.getInventoryKey(zFriendFlixUser.GiftTypes.PowerupHammer), 0);
		TestGame.Tap("EventLaunchIcon(Clone)");
		TestGame.Tap("EventPlayButton");

		// Levels 1 and 2 starred: the halfway chest opens, the grand one stays shut.
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("EventRewardCollectButton") != null, 10f), "the halfway chest did not open");
		// The halfway chest pays its 100 coins as soon as it opens, before its collect button is
		// tapped.
		Assert.Equal(nCoins + 100, zFriendFlixUser.coins());
		TestGame.Tap("EventRewardCollectButton");
		TestGame.Run(1f);
		Assert.Null(EngineHost.Find("EventRewardCollectButton"));
		Assert.NotNull(EngineHost.Find("GrandChest/Closed"));
		TestGame.Tap("EventBackButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("EventLaunchIcon(Clone)") != null, 5f), "the map did not come back");

		// Level 3 starred too: the grand chest opens and completes the event.
		StoreEventProgress(true, 1, 2, 3);
		// This time the first reward is stored as collected, so only the grand chest is due.
		TestGame.Tap("EventLaunchIcon(Clone)");
		TestGame.Tap("EventPlayButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("EventRewardCollectButton") != null, 10f), "the grand chest did not open");
		// The grand chest adds 300 coins on top of the earlier 100, which makes 400 counted from
		// nCoins, and it adds two hammers.
		Assert.Equal(nCoins + 400, zFriendFlixUser.coins());
		Assert.Equal(nHammers + 2, zCurrentUser.instance.getInt(zFriendFlixUser.getInventoryKey(zFriendFlixUser.GiftTypes.PowerupHammer), 0));
		TestGame.Tap("EventRewardCollectButton");
		Assert.True(TestGame.RunUntil(() => Game.Get.gameState == Game.eStates.map && Map.Get != null, 10f), "the completed event did not close");
		// Collecting the grand reward records one completion. The manager then drops the event as
		// no longer available, so its launch icon leaves the map.
		Assert.Equal(1, kitchenEvent.m_Progress.completedCount);
		Assert.True(TestGame.RunUntil(() => GameEventManager.get.availableEvent == null, 2f));
		Assert.Null(EngineHost.Find("EventLaunchIcon(Clone)"));
	});

	[Fact]
	public void AnEventIsAvailableOnlyWhenActiveInItsDatesQualifiedAndAtItsLevel() => TestGame.InNewWorld(() =>
	{
		// The server's Events rows are copied, cleared and replaced by seven test rows; the
		// finally block puts the copy back even when an assert fails, so later tests see the
		// original rows.
		var rows = TestGame.Server.Parse.Rows("Events");
		var seed = rows.ToList();
		rows.Clear();
			// Builds one row: the name goes into the Data JSON with the event_kitchen bundle and
			// empty strings, and MinLevel is stored as a long.
			Func<string, string, string, bool, int, string, Dictionary<string, object>> row = (name, start, end, active, minLevel, qualification) => new Dictionary<string, object>
		{
			{ "Qualification", qualification }, { "StartDate", start }, { "EndDate", end }, { "Active", active }, { "MinLevel", (long)minLevel },
			{ "Data", "{\"Name\":\"" + name + "\",\"AssetBundles\":[\"event_kitchen\"],\"Strings\":{}}" }
		};
		// Dates use the sortable "s" format; past and soon lie two days either side of now.
		string past = DateTime.Now.AddDays(-2).ToString("s"), soon = DateTime.Now.AddDays(2).ToString("s");
		try
		{
			TestGame.Server.Parse.Add("Events", row("Open", past, soon, true, 1, ""));
			// Each row after Open breaks one rule. Ended closed a minute ago, NotYet starts in
			// five minutes, Inactive is switched off, HighLevel needs level 5, and Unqualified
			// names a qualification group the new player is not in.
			TestGame.Server.Parse.Add("Events", row("Ended", past, DateTime.Now.AddMinutes(-1).ToString("s"), true, 1, ""));
			TestGame.Server.Parse.Add("Events", row("NotYet", DateTime.Now.AddMinutes(5).ToString("s"), soon, true, 1, ""));
			TestGame.Server.Parse.Add("Events", row("Inactive", past, soon, false, 1, ""));
			TestGame.Server.Parse.Add("Events", row("HighLevel", past, soon, true, 5, ""));
			TestGame.Server.Parse.Add("Events", row("Unqualified", past, soon, true, 1, "NoSuchGroup"));
			// NoBundles has no AssetBundles entry at all, and the test still expects it to be
			// available.
			TestGame.Server.Parse.Add("Events", new Dictionary<string, object> { { "Qualification", "" }, { "StartDate", past }, { "EndDate", soon }, { "Active", true }, { "MinLevel", 1L }, { "Data", "{\"Name\":\"NoBundles\",\"Strings\":{}}" } });
			TestGame.Boot();
			// Waits for all seven events and for the event_kitchen bundle, so availability is not
			// judged before the bundle is fetched.
			Assert.True(TestGame.RunUntil(() => GameEventManager.get.events.Count == 7 && ZAssetBundleSystem.IsFetched("event_kitchen"), 10f), "the events were not fetched");
			// Available events keep the server's order. HighLevel is missing here because a new
			// player is below level 5, yet the next assert does not count it as over.
			Assert.Equal(new[] { "Open", "NoBundles" }, GameEventManager.get.events.Where(e => e.IsAvailable()).Select(e => e.m_Data.m_Name));
			Assert.Empty(EngineHost.Exceptions);
			// A running event ends with its dates, its switch or its qualification, not with the level.
			Assert.Equal(new[] { "Ended", "NotYet", "Inactive", "Unqualified" }, GameEventManager.get.events.Where(e => e.IsOver()).Select(e => e.m_Data.m_Name));
		}
		finally
		{
			rows.Clear();
			rows.AddRange(seed);
		}
	});

	/// <summary>A finger dragged across a scratcher card, from its left edge to its right.</summary>
	static void Scratch(UIScratcherNode card)
	{
		// The card's Left and Right children are turned into screen points through the primary UI
		// camera, so the drag crosses the card wherever the layout places it.
		Camera cam = UIGlobal.instance.m_PrimaryUICamera.cachedCamera;
		Vector3 from = cam.WorldToScreenPoint(card.transform.Find("Left").position);
		Vector3 to = cam.WorldToScreenPoint(card.transform.Find("Right").position);
		EngineHost.Drag(new Vector2(from.x, from.y), new Vector2(to.x, to.y));
		// A fifth of a second lets the game handle the drag before the caller checks the card.
		TestGame.Run(0.2f);
	}

	/// <summary>
	/// Gives the player's current amount of a gift type: coins and lives from their own counters,
	/// and every other type from its inventory key in local and server data, with 0 when the key is
	/// unset.
	/// </summary>
	static int Count(zFriendFlixUser.GiftTypes type)
	{
		switch (type)
		{
			case zFriendFlixUser.GiftTypes.Coins: return zFriendFlixUser.coins();
			case zFriendFlixUser.GiftTypes.life: return Game.Get.progressTracking.life.lives;
			default: return zCurrentUser.instance.getInt(zFriendFlixUser.getInventoryKey(type), 0, UserDataStore.LocalAndServer);
		}
	}

	[Fact]
	public void DailyScratcherPaysTheSetRevealedThreeTimes() => TestGame.InNewWorld(() =>
	{
		BootToMap();
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("DailyScratcherButton") != null, 10f), "no daily scratcher on the map");
		TestGame.Tap("DailyScratcherButton");
		UIScratcherPopup popup = Find<UIScratcherPopup>();
		Assert.NotNull(popup);
		// Six cards are expected. Amounts are recorded for every gift type on any card; a type
		// seen twice just records the same value again.
		UIScratcherNode[] cards = popup.GetComponentsInChildren<UIScratcherNode>();
		Assert.Equal(6, cards.Length);
		var before = new Dictionary<zFriendFlixUser.GiftTypes, int>();
		foreach (var item in cards.SelectMany(c => c.m_pRewardSet.m_RewardItemList))
			before[item.m_GiftType] = Count(item.m_GiftType);

		int nCollected = ScratcherRewards.instance.GetDailyRewardsCollected();
		ScratcherRewards.RewardSet won = null;
		foreach (UIScratcherNode card in cards)
		{
			Scratch(card);
			Assert.True(card.BelieveRevealed(), "a card scratched across was not revealed");
			// After each scratch, revealed cards are grouped by reward set, and the first set with
			// three or more revealed cards is the win, which ends the scratching. If no set
			// reaches three by the sixth card, won stays null and the next assert fails.
			won = cards.Where(c => c.BelieveRevealed()).GroupBy(c => c.m_pRewardSet).Where(g => g.Count() >= 3).Select(g => g.Key).FirstOrDefault();
			if (won != null)
				break;
		}
		Assert.NotNull(won);
		// The null check relies on the equality of Unity objects, which counts a destroyed popup
		// as null.
		Assert.True(TestGame.RunUntil(() => popup == null, 5f), "the scratcher did not close");
		foreach (ScratcherRewards.RewardItem item in won.allowedItems)
			Assert.Equal(before[item.m_GiftType] + item.m_Quantity, Count(item.m_GiftType));
		// A paid card adds one to the collected count, and the map's scratcher button then goes
		// away.
		Assert.Equal(nCollected + 1, ScratcherRewards.instance.GetDailyRewardsCollected());
		TestGame.Run(0.5f);
		Assert.Null(EngineHost.Find("DailyScratcherButton"));
	});

	[Theory]
	[InlineData(2, 3, false, 3)]     // collected today: the next card waits
	[InlineData(25, 3, true, 3)]     // a day later: today's card, the streak goes on
	[InlineData(35, 3, true, 3)]     // late, within the limit (1.5 times the day): the streak goes on
	[InlineData(37, 3, true, 0)]     // past the late limit: the streak starts again
	public void TheDailyCardComesADayAfterTheLastAndTheStreakBreaksAfterADayAndAHalf(int nHoursAgo, int nStreak, bool bAvailable, int nStreakAfterCheck) => TestGame.InNewWorld(() =>
	{
		TestGame.Boot();
		ScratcherRewards rewards = ScratcherRewards.instance;
		// Waits for the scratcher to surface and for network time, because the last card's date is
		// written relative to NetworkTime.now.
		Assert.True(TestGame.RunUntil(() => rewards.IsDailyRewardsSurfaced() && NetworkTime.now != null, 10f));
		// The streak and the date of the last card are written after boot, into both local and
		// server data.
		zCurrentUser.instance.setInt("DailyScratcherRewardsCollected", nStreak, UserDataStore.LocalAndServer);
		zCurrentUser.instance.setString("LastConsecutiveDailyScratcherRewardDate", NetworkTime.DateTimeToString(NetworkTime.now.Value.AddHours(-nHoursAgo)), UserDataStore.LocalAndServer);

		// DailyRewardsCheckReset returns true only when it resets the streak. By the cases, 2
		// hours ago is too soon while 25 hours is available, 35 hours keeps the streak of 3, and
		// 37 hours drops it to 0.
		Assert.Equal(bAvailable, rewards.IsDailyScratcherAvailable());
		Assert.Equal(nStreakAfterCheck != nStreak, rewards.DailyRewardsCheckReset());
		Assert.Equal(nStreakAfterCheck, rewards.GetDailyRewardsCollected());
	});

	[Theory]
	[InlineData(EventConditionParamTypes.Int, EventConditionModes.GreaterEqualThan, 3, true)]
	[InlineData(EventConditionParamTypes.Int, EventConditionModes.LessThan, 3, false)]
	[InlineData(EventConditionParamTypes.Float, EventConditionModes.Equal, 9, true)]      // float entries check only > and <
	[InlineData(EventConditionParamTypes.Float, EventConditionModes.GreaterThan, 9, false)]
	[InlineData(EventConditionParamTypes.Boolean, EventConditionModes.NotEqual, 1, true)] // booleans compare whatever the mode
	public void AnAnimationEventIsSentOnlyWhenItsConditionHolds(EventConditionParamTypes type, EventConditionModes mode, int nValue, bool bSent) => TestGame.InNewWorld(() =>
	{
		// Points the host at the source Resources folder and a fresh temp directory named by a new
		// GUID; this test does not boot the game.
		EngineHost.Reset(System.IO.Path.Combine(TestGame.Root, "src", "Resources"), System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")));
		GameObject go = new GameObject("Actor");
		Animator animator = go.AddComponent<Animator>();
		// The animator holds Int 3, Float 3 and Boolean true. Each case names the parameter after
		// its type and compares it with nValue.
		animator.SetInteger("Int", 3);
		animator.SetFloat("Float", 3f);
		animator.SetBool("Boolean", true);
		MecanimEvent evt = new MecanimEvent { functionName = "OnStep", normalizedTime = 0f };
		// The same nValue fills the int, float and bool fields; the bool is true for any nonzero
		// value. For example, Float 3 against 9 fails GreaterThan, while Equal is not among the
		// checked modes and lets the event through.
		evt.condition.conditions.Add(new EventConditionEntry { conditionParam = type.ToString(), conditionParamType = type, conditionMode = mode, intValue = nValue, floatValue = nValue, boolValue = nValue != 0 });
		MecanimEventData data = go.AddComponent<MecanimEventData>();
		// The entry is keyed by the animator and the hash of its current state on layer 0, so
		// GetEvents can match it to the state the animator is in.
		data.data = new[] { new MecanimEventDataEntry { animatorController = animator, layer = 0, stateNameHash = animator.GetCurrentAnimatorStateInfo(0).nameHash, events = new[] { evt } } };

		var table = MecanimEventManager.LoadData(data);
		// GetEvents gets an empty dictionary of earlier state infos and the animator's instance
		// id; the test only checks whether the built event is in the result.
		MecanimEvent[] due = MecanimEventManager.GetEvents(table, new Dictionary<int, Dictionary<int, AnimatorStateInfo>>(), animator.GetInstanceID(), animator);
		Assert.Equal(bSent, due.Contains(evt));
	});
}
