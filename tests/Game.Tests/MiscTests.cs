/*
 * Tests a booted game through its test host and fake server, covering languages and server
 * strings, the debug menu, cross promotion, support, achievements, CDN content, the update prompt
 * and the first level's tutorial. Each test runs in a fresh TestGame.InNewWorld. Server config,
 * CDN files and the system language are set before TestGame.Boot, and each change is undone in a
 * finally block. The tests then poll with TestGame.RunUntil under a time limit rather than
 * asserting at once. DebugItem drives debug-menu entries by their key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// Languages and dynamic strings, cross promotion, support, achievements, the debug menu, CDN
/// content updates, the app update prompt and the first level's tutorial.
/// </summary>
public class MiscTests
{
	// Config values the server hands out to every player, as the game's experiments do; taken back after the test.
	static void WithServerConfig(Dictionary<string, string> values, Action body)
	{
		// The values go under experiment "MiscTest", variant "A". The finally block removes every
		// assignment of that experiment even when body throws, so later tests on the same server
		// see none of this config.
		TestGame.Server.Eos.SetAssignment("MiscTest", "A", values);
		try { body(); }
		finally { TestGame.Server.Eos.Assignments.RemoveAll(a => a.Experiment == "MiscTest"); }
	}

	/// <summary>
	/// Lists the items of directory sDir and returns the one keyed sDir + "/" + sName, e.g.
	/// ("Localization", "German") gives "Localization/German". Single throws, failing the test,
	/// when there is no such item or more than one.
	/// </summary>
	static DebugMenuItem DebugItem(string sDir, string sName)
	{
		List<DebugMenuItem> items = new List<DebugMenuItem>();
		Dictionary<string, string> dirs = new Dictionary<string, string>();
		DebugMenu.GetDebugMenuItems(sDir, ref items, ref dirs);
		return items.Single(i => i.Key == sDir + "/" + sName);
	}

	// ---- 28, 32: languages, dynamic strings, the debug menu

	[Fact]
	public void ServerStringsShowInThePlayersLanguageAndTheDebugMenuSwitchesIt() => TestGame.InNewWorld(() =>
	{
		// A version 1 string table: #Update has English and French texts, #FTUE_Swap only English,
		// so a French player is expected to get the English text for it.
		string sStrings = "{\"StringVersionID\": 1, \"Strings\": ["
			+ "{\"StringID\": \"#Update\", \"NewString\": {\"English\": \"Get the new version\", \"French\": \"Nouvelle version\"}},"
			+ "{\"StringID\": \"#FTUE_Swap\", \"NewString\": {\"English\": \"Swap two pieces\"}}]}";
		WithServerConfig(new Dictionary<string, string> { { "DynamicString.Update", sStrings } }, () =>
		{
			// Set before Boot so the game starts in French.
			EngineHost.SystemLanguage = SystemLanguage.French;
			TestGame.Boot();
			Assert.True(TestGame.RunUntil(() => Localization.Get("#Update") == "Nouvelle version", 15f));
			Assert.Equal("Swap two pieces", Localization.Get("#FTUE_Swap"));

			// Activate(0) switches the language, and the code and name are read back at once.
			DebugItem("Localization", "German").Activate(0);
			Assert.Equal("de", zApplication.instance.languageCode);
			Assert.Equal("German", Localization.language);
			Assert.Empty(EngineHost.Exceptions);
		});
	});

	[Fact]
	public void AHigherStringVersionReplacesALowerOneAndNotTheOtherWayRound() => TestGame.InNewWorld(() =>
	{
		EngineHost.SystemLanguage = SystemLanguage.English;
		TestGame.Boot();
		DynamicStringSystem strings = DynamicStringSystem.instance;
		// The versions come as 2, 3, 1: version 3 replaces version 2, and the later version 1 must
		// not replace version 3, so "three" stays.
		foreach (var (nVersion, sText) in new[] { (2, "two"), (3, "three"), (1, "one") })
			strings.TryAddString((Hashtable)ZMiniJSON.Decode("{\"StringVersionID\": " + nVersion + ", \"Strings\": [{\"StringID\": \"#X\", \"NewString\": {\"English\": \"" + sText + "\"}}]}", ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble));
		Assert.Equal("three", strings.m_oDynamicStrings["#X"].StringText);
	});

	[Theory]
	[InlineData(0, "")]
	[InlineData(1, "1 coin")]
	[InlineData(5, "5 coins")]
	[InlineData(10, "lots: 10")]
	public void QuantityRangesPickTheFirstRangeHoldingTheQuantity(int nQuantity, string sExpected)
	{
		// The ranges are 1..1 "{0} coin", 1..9 "{0} coins" and 5 upward with no max "lots: {0}".
		// Tracing: 1 hits the first range; 5 hits the second before the third; 10 fits only the
		// third; 0 fits none and gives "".
		QuantityRangeStrings ranges = new QuantityRangeStrings { m_Strings = new List<QuantityRangeStrings.QuantityRangeString> {
			new QuantityRangeStrings.QuantityRangeString { m_MinQuantity = 1, m_HasMax = true, m_MaxQuantity = 1, m_Message = "{0} coin" },
			new QuantityRangeStrings.QuantityRangeString { m_MinQuantity = 1, m_HasMax = true, m_MaxQuantity = 9, m_Message = "{0} coins" },
			new QuantityRangeStrings.QuantityRangeString { m_MinQuantity = 5, m_Message = "lots: {0}" } } };
		Assert.Equal(sExpected, ranges.GetString(nQuantity));
	}

	[Fact]
	public void ObjectsForTheLanguageShowAndTheDefaultOnlyWhenNoneMatches() => TestGame.InNewWorld(() =>
	{
		EngineHost.SystemLanguage = SystemLanguage.French;
		TestGame.Boot();
		foreach (var (sLanguage, sShown) in new[] { ("French", "fr"), ("Korean", "default") })
		{
			DebugItem("Localization", sLanguage).Activate(0);
			// The root stays inactive while its children and list are filled, so the component's
			// start-up sees the whole list only when the root is activated below.
			GameObject root = new GameObject("Toggle");
			root.SetActive(false);
			ToggleForLanguage toggle = root.AddComponent<ToggleForLanguage>();
			foreach (string sCode in new[] { "fr", "", "de" })
			{
				// The empty language code is the default entry; naming the child "default" lets
				// the assertion read it. Korean has no entry of its own, so only the default
				// shows.
				GameObject child = new GameObject(sCode == "" ? "default" : sCode);
				child.transform.parent = root.transform;
				toggle.m_MutualExclusionObjectInfoList.Add(new ToggleForLanguage.ObjectInfo { m_Object = child, m_LanguageCode = sCode });
			}
			root.SetActive(true);
			TestGame.Run(0.1f);
			Assert.Equal(new[] { sShown }, toggle.m_MutualExclusionObjectInfoList.Where(i => i.m_Object.activeSelf).Select(i => i.m_Object.name));
		}
	});

	[Fact]
	public void OnlyOneRadioButtonOfAGroupIsOn() => TestGame.InNewWorld(() =>
	{
		TestGame.Boot();
		List<string> changes = new List<string>();
		// Group A, B, C with A on at the start, and every change logged. Setting C logs A on (the
		// initial state), then A off, then C on; B is never logged because it was never on.
		DebugMenu.AddRadioButtons(new[] { "Test/A", "Test/B", "Test/C" }, "Test/A", (sKey, bOn) => changes.Add(sKey + "=" + bOn));
		DebugMenu.SetBool("Test/C", true);
		Assert.Equal(new[] { false, false, true }, new[] { "Test/A", "Test/B", "Test/C" }.Select(k => DebugMenu.GetBool(k)));
		Assert.Equal(new[] { "Test/A=True", "Test/A=False", "Test/C=True" }, changes);
	});

	// ---- 29: cross promotion

	static string Promo(string sEvent, string sPopupType, int nApps)
	{
		// Builds a one-event promotion with nApps creatives, each with a name, two images, a store
		// URL and bundle id "app{i}". All URLs point under the fake server's cdn/promo/.
		string sCdn = TestGame.Server.BaseUrl + "cdn/promo/";
		string sApps = string.Join(",", Enumerable.Range(0, nApps).Select(i =>
			"{\"DisplayName\": {\"English\": \"App" + i + "\"}, \"ImageDownload\": {\"English\": \"" + sCdn + "get" + i + ".png\"}, "
			+ "\"ImagePlay\": {\"English\": \"" + sCdn + "play" + i + ".png\"}, \"URL_Google\": \"" + sCdn + "store" + i + "\", \"BundleID\": \"app" + i + "\"}"));
		// The title has English and French, the text only English, so a French player gets "Titre"
		// and "Text".
		return "{\"Name\": \"Promo\", \"Events\": [{\"EventName\": \"" + sEvent + "\", \"MapIcon\": \"" + sCdn + "map.png\", "
			+ "\"TitleText\": {\"English\": \"Title\", \"French\": \"Titre\"}, \"Text\": {\"English\": \"Text\"}, "
			+ "\"PopupType\": \"" + sPopupType + "\", \"Creatives\": [" + sApps + "]}]}";
	}

	[Fact]
	public void ACrossPromotionFromTheConfigIsReadyOnceItsImagesAreDownloaded() => TestGame.InNewWorld(() =>
	{
		// Any valid PNG serves; one 4x4 encoded texture is put under all five names.
		byte[] png = new Texture2D(4, 4).EncodeToPNG();
		foreach (string sFile in new[] { "map", "get0", "play0", "get1", "play1" })
			TestGame.Server.Cdn.Put("promo/" + sFile + ".png", png);
		try
		{
			WithServerConfig(new Dictionary<string, string> { { "CrossPromotionAppsDynamic.Test", Promo("map_screen", "Halves", 2) } }, () =>
			{
				EngineHost.SystemLanguage = SystemLanguage.French;
				TestGame.Boot();
				CrossPromotionApps.CCrossPromoEventInfo info = null;
				// The lambda assigns info, so it holds the event once it is non-null.
				Assert.True(TestGame.RunUntil(() => (info = CrossPromotionApps.instance.GetCrossPromotionForEvent("map_screen")) != null, 15f));
				Assert.Equal("Titre", info.PopupTitle);
				Assert.Equal("Text", info.PopupDescription);
				Assert.Equal(new[] { "app0", "app1" }, info.Apps.Select(a => a.BundleID));
				// Five files: the map icon plus two images for each of the two apps.
				Assert.Equal(5, Directory.GetFiles(Path.Combine(Application.persistentDataPath, "CKCrossPromo")).Length);
				Assert.NotNull(CrossPromotionApps.instance.GetAppTexture(info.MapImage));
			});
		}
		finally
		{
			foreach (string sFile in new[] { "map", "get0", "play0", "get1", "play1" })
				TestGame.Server.Cdn.Remove("promo/" + sFile + ".png");
		}
	});

	[Fact]
	public void APromotionWhoseAppsDoNotFitItsPopupIsRefused() => TestGame.InNewWorld(() =>
	{
		TestGame.Boot();
		// Each row is popup type, app count and whether Build returns an object. The rows accept
		// Fullsize with 1, Halves with 2, Thirds with 3 and ThreeQuarters with 2, and refuse the
		// other counts and the unknown type.
		foreach (var (sType, nApps, bBuilt) in new[] { ("Fullsize", 1, true), ("Fullsize", 2, false), ("Halves", 2, true), ("Halves", 3, false),
			("Thirds", 3, true), ("ThreeQuarters", 2, true), ("ThreeQuarters", 1, false), ("Unknown", 1, false) })
		{
			Hashtable promo = (Hashtable)ZMiniJSON.Decode(Promo("out_of_lives", sType, nApps), ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble);
			Assert.True(bBuilt == (CrossPromotionApps.CCrossPromoInfo.Build(promo) != null), sType + " with " + nApps);
		}
	});

	// ---- 30: customer support

	[Fact]
	public void SupportKnowsThePlayerAndAConversationReadsTheReplies() => TestGame.InNewWorld(() =>
	{
		TestGame.Boot();
		Helpshift.HelpshiftSdk sdk = Helpshift.HelpshiftSdk.getInstance();
		// The SDK learns the user after boot, and the identifier must equal the player's zid.
		Assert.True(TestGame.RunUntil(() => sdk.UserIdentifier != null, 5f));
		Assert.Equal(dravalinUtils.getZid(), sdk.UserIdentifier);
		Assert.Contains("App Launched", sdk.Breadcrumbs);

		List<string> events = new List<string>();
		ZEventSystem.AddListener<zHelpshift.SessionBeganEvent>(e => events.Add("began"));
		ZEventSystem.AddListener<zHelpshift.SessionEndedEvent>(e => events.Add("ended"));
		ZEventSystem.AddListener<zHelpshift.NotificationCountUpdateEvent>(e => events.Add("unread " + e.Count));
		// The fake SDK's unread count of 2 is read back through GetNotificationCount.
		sdk.UnreadCount = 2;
		Assert.Equal(2, zHelpshift.GetNotificationCount());
		DebugItem("Helpshift", "Show Conversation").Activate(0);
		// Showing the conversation must raise exactly three events in this order: began, ended,
		// then the unread count reset to 0.
		Assert.True(TestGame.RunUntil(() => events.Count == 3, 5f));
		Assert.Equal(new[] { "began", "ended", "unread 0" }, events);

		DebugItem("Helpshift", "Show Alert To Rate App").Activate(0);
		// The rate link is the market scheme plus the bundle identifier.
		Assert.Equal("market://details?id=" + TrackedBundleVersion.identifier, sdk.RateAppUrl);
	});

	// ---- 31: achievements and leaderboards

	// A new player with no face of their own plays level 1: the chef's first cinema comes, and its booth asks for the
	// games service. What was earned before the sign-in is kept and sent once the service answers; the next start of
	// the device signs in at launch.
	[Fact]
	public void TheChefsCutsceneSignsInToTheGamesServiceWhichGetsWhatWasEarnedBefore()
	{
		// A fresh temporary directory serves as the device's storage, so the second world boots on
		// the data the first one saved.
		string device = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		TestGame.InNewWorld(() =>
		{
			TestGame.Boot(device, bWithoutFace: true);
			// A premade photo earns nothing; the real photo earns the achievement, but nothing
			// reaches the games service before sign-in.
			Cutscene.AttemptUnlockAchievements(CharacterType.Rival, PhotoBooth.PhotoChoice.premade);
			Assert.False(LocalSaveData.getBool("GameMetaAchievement_RivalPhoto"));
			Cutscene.AttemptUnlockAchievements(CharacterType.Rival, PhotoBooth.PhotoChoice.photo);
			GameMetaPlatform.instance.IncrementLeaderboardWithSaveData(GameMetaPlatform.Leaderboard.TotalPieces, 42, true);
			Assert.Empty(StandIn.Renrobex.ClientManager.Unlocked);
			Assert.Empty(StandIn.Renrobex.ClientManager.Scores);

			TestGame.Tap("PlayButton");
			// The map node of level 1 is named by its index and level number.
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("Node00/1/Button") != null, 10f), "the map did not come");
			TestGame.Tap("Node00/1/Button");
			TestGame.Tap("PreGame(Clone)/PreGame/PlayButton");
			Assert.True(TestGame.RunUntil(() => Game.Get.gameState == Game.eStates.cutscene, 5f), "no cutscene");
			Assert.Equal(CharacterType.Chef, EngineHost.Find("Cutscene").GetComponent<Cutscene>().m_Type);
			// The cutscene's clip opens its booth.
			Assert.True(TestGame.RunUntil(() => LocalSaveData.getBool("GameMetaSignedIn", false), 5f), "the games service did not sign in");
			// After sign-in the achievement and the 42 points earned earlier are delivered; the
			// later 8 are added directly, giving 50.
			Assert.Equal(new[] { "RivalPhoto" }, StandIn.Renrobex.ClientManager.Unlocked);
			Assert.Equal(42, StandIn.Renrobex.ClientManager.Scores["TotalPieces"]);
			GameMetaPlatform.instance.IncrementLeaderboardWithSaveData(GameMetaPlatform.Leaderboard.TotalPieces, 8, true);
			Assert.Equal(50, StandIn.Renrobex.ClientManager.Scores["TotalPieces"]);

			// A guest head becomes the player's own face; the cinema ends in level 1's puzzle and is no longer due.
			TestGame.Tap("PhotoBooth(Clone)/StartGroup/GuestFemale01");
			TestGame.Tap("GuestSelection(Clone)/GuestMale01");
			Assert.True(TestGame.RunUntil(() => Game.Get.gameState == Game.eStates.puzzle, 8f), "the cutscene did not end");
			Assert.Equal("GuestMale01", zCurrentUser.instance.getString("GuestHeadName", string.Empty, UserDataStore.LocalAndServer));
			Assert.Equal(CharacterType.None, Game.GetDueCutscene(Game.Get.selected));
			Assert.Empty(EngineHost.Exceptions);
			// Quit closes the first run before the second world boots on the same device
			// directory.
			EngineHost.Quit();
		});
		TestGame.InNewWorld(() =>
		{
			TestGame.Boot(device, bWithoutFace: true);
			// Without any cutscene, the score of 50 must reach the games service at launch.
			Assert.True(TestGame.RunUntil(() => StandIn.Renrobex.ClientManager.Scores.ContainsKey("TotalPieces"), 5f), "no sign-in at launch");
			Assert.Equal(50, StandIn.Renrobex.ClientManager.Scores["TotalPieces"]);
		});
	}

	// ---- 33: content updates from the CDN

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void CharactersFromTheCdnTakeThePlaceOfTheBuiltInOnes(bool bOnCdn) => TestGame.InNewWorld(() =>
	{
		// The CDN bundle holds one Rival character with its own default head, plus a string table
		// that the character file references as "@characters/strings".
		if (bOnCdn)
		{
			TestGame.Server.Cdn.Put("characters/CharacterRes.json", "{\"type\": \"CharacterRes\", \"fields\": {\"m_Characters\": [{\"m_Type\": \"Rival\", "
				+ "\"m_UniqueIdentifier\": \"Rival\", \"m_DefaultHead\": {\"m_Name\": \"CdnRival\", \"m_ResourceName\": \"CharHeads/Guest_Female01\"}, "
				+ "\"m_BodyResource\": \"CharBodies/Body_Guest\", \"m_StringPath\": \"@characters/strings\"}]}}");
			TestGame.Server.Cdn.Put("characters/strings.txt", "{\"StringVersionID\": 1, \"Strings\": [{\"StringID\": \"#Rival_Name\", \"NewString\": {\"English\": \"Rosa\"}}]}");
		}
		try
		{
			EngineHost.SystemLanguage = SystemLanguage.English;
			TestGame.Boot();
			// Without the CDN files the condition must not come true, and a shorter limit of 3 s
			// keeps that case brief.
			bool bImported = TestGame.RunUntil(() => CharacterRes.instance != null && CharacterRes.instance.m_Characters.Count == 1, bOnCdn ? 10f : 3f);
			Assert.Equal(bOnCdn, bImported);
			Assert.Equal(bOnCdn, ZAssetBundleSystem.IsFetched("characters"));
			Assert.Equal(bOnCdn ? "CdnRival" : "Rival", CharacterRes.Get.GetCharacter(CharacterType.Rival).m_DefaultHead.m_Name);
			GameConfig.BuildGroups();  // a config update, as each experiments fetch brings: the bundle's strings stay
			// Without the bundle, the key itself comes back.
			Assert.Equal(bOnCdn ? "Rosa" : "#Rival_Name", Localization.Get("#Rival_Name"));
		}
		finally
		{
			TestGame.Server.Cdn.Remove("characters/CharacterRes.json");
			TestGame.Server.Cdn.Remove("characters/strings.txt");
		}
	});

	// ---- 34: app update prompt

	[Theory]
	[InlineData("1.0", "", "", false, false, "")]
	[InlineData("1.1", "", "", true, true, "Update")]
	[InlineData("1.1", "1.1", "", true, false, "Update")]
	[InlineData("1.2", "0.9", "50", true, true, "#Incentivized_Update_Desc")]
	public void ANewerVersionInTheConfigAsksForAnUpdate(string sLatest, string sRequired, string sReward, bool bShown, bool bClosable, string sText)
		=> TestGame.InNewWorld(() =>
	{
		// Rows: latest 1.0 shows nothing; 1.1 shows a closable popup; 1.1 also marked required
		// drops the close button; a reward amount switches the text to the incentivized key.
		WithServerConfig(new Dictionary<string, string> { { "AppUpdateVersion", sLatest }, { "AppUpdateRequiredVersion", sRequired }, { "AppUpdateRewardAmount", sReward } }, () =>
		{
			TestGame.Boot();
			// 15 s when the popup is expected, 5 s when it must not appear.
			Assert.Equal(bShown, TestGame.RunUntil(() => EngineHost.Find("AppUpdatePopup(Clone)") != null, bShown ? 15f : 5f));
			if (!bShown)
				return;
			Assert.True(UIGlobal.instance.isModalDialogActive());
			Assert.Equal(Localization.Get(sText), EngineHost.Find("AppUpdatePopup(Clone)/Text").GetComponent<UILabel>().text);
			Assert.Equal(bClosable, EngineHost.Find("AppUpdatePopup(Clone)/CloseButton") != null);
			// The log is captured so the store link opened by the update button can be checked.
			StringWriter log = new StringWriter();
			EngineHost.Log = log;
			TestGame.Tap("AppUpdatePopup(Clone)/UpdateButton");
			Assert.Contains("Application.OpenURL: " + zApplication.instance.m_AppStoreLink, log.ToString());
			if (!bClosable)
			{
				// A required update keeps the title behind its popup.
				TestGame.Tap("PlayButton");
				// For 5 s the map must not open behind a required update.
				Assert.False(TestGame.RunUntil(() => EngineHost.Find("Node00/1/Button") != null, 5f), "Play went past the update popup");
			}
			else
			{
				TestGame.Tap("AppUpdatePopup(Clone)/CloseButton");
				Assert.Null(EngineHost.Find("AppUpdatePopup(Clone)"));
				Assert.False(UIGlobal.instance.isModalDialogActive());
			}
		});
	});

	// ---- 35: the first level's tutorial

	[Fact]
	public void RefusedSwapsOnTheFirstLevelStartTheTutorialWhichWaitsForTheShownSwap() => TestGame.InNewWorld(() =>
	{
		TestGame.Boot();
		TestGame.Tap("PlayButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("Node00/1/Button") != null, 10f));
		TestGame.Tap("Node00/1/Button");
		TestGame.Tap("PreGame(Clone)/PreGame/PlayButton");
		// The board is usable once the puzzle is initialized, its moves event exists and the
		// analyzer has its potential matches.
		Assert.True(TestGame.RunUntil(() => Puzzle.get != null && Puzzle.get.PuzzleInitialized && Puzzle.get.movesEvent != null
			&& Puzzle.get.MatchThree_GetBoardAnalyzer().ArePotentialMatchesReady(), 20f));
		Puzzle puzzle = Puzzle.get;
		Assert.True(puzzle.isFTUE);
		MatchThree.CBoardAnalyzer analyzer = puzzle.MatchThree_GetBoardAnalyzer();
		// The first piece whose swap with its right neighbour makes no match; swapping it is
		// refused.
		BoardSpot refused = puzzle.board.First(bs => bs.puzzlePiece != null && puzzle.GetBoardSpot(bs.coordinates.col + 1, bs.coordinates.row) is BoardSpot right
			&& right.puzzlePiece != null && !analyzer.HasMove(bs.coordinates, right.coordinates, null));
		CRPair from = refused.coordinates, to = new CRPair(from.col + 1, from.row);
		float fBoardZ = puzzle.transform.localPosition.z;
		// Three refused swaps with 1.5 s each. The tutorial is not active before any of them and
		// is active after the third.
		for (int i = 0; i < 3; i++)
		{
			Assert.False(puzzle.activeFTUE);
			TestGame.DragCells(from, to);
			TestGame.Run(1.5f);
		}

		Assert.True(puzzle.activeFTUE);
		Assert.NotNull(EngineHost.Find("FTUEInstructions(Clone)"));
		// The board is pushed 2 units forward in z while the instructions show and goes back once
		// the hint step starts.
		Assert.Equal(fBoardZ + 2f, puzzle.transform.localPosition.z);
		Assert.True(TestGame.RunUntil(() => puzzle.activeFTUEStep != null && puzzle.activeFTUEStep.m_Step == PuzzleFTUESteps.eSteps.hintFTUE, 5f));
		Assert.Null(EngineHost.Find("FTUEInstructions(Clone)"));
		Assert.Equal(fBoardZ, puzzle.transform.localPosition.z);
		// In the hint step only the two pieces of the shown swap stay selectable.
		List<PuzzlePiece> shown = puzzle.board.Where(bs => bs.puzzlePiece != null && !bs.puzzlePiece.selectionDisabled).Select(bs => bs.puzzlePiece).ToList();
		Assert.Equal(2, shown.Count);

		int nMoves = puzzle.movesEvent.moveCountRaw;
		TestGame.DragCells(shown[0].coordinates, shown[1].coordinates);
		Assert.True(TestGame.RunUntil(() => !puzzle.activeFTUE, 5f));
		// The shown swap costs one move and ends the tutorial, after which every piece is
		// selectable again.
		Assert.Equal(nMoves + 1, puzzle.movesEvent.moveCountRaw);
		Assert.DoesNotContain(puzzle.board, bs => bs.puzzlePiece != null && bs.puzzlePiece.selectionDisabled);
	});
}
