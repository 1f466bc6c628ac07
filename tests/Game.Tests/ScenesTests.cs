/*
 * Each test boots the game in a fresh world, taps objects found by their scene path, and advances
 * time with Run or RunUntil. It then checks Game, zCurrentUser, MasterAudio and the recorded state
 * of EtceteraAndroid (picked image, composed mails) and RenrobexPlugin (scheduled notifications).
 * EnterCutscene takes the cutscene and booth tests to level 3's cutscene. WritePicture and
 * WriteFile give the picker a file to return.
 */
using System;
using System.IO;
using System.Linq;
using DarkTonic.MasterAudio;
using Prime31;
using StandIn;
using UnityEngine;
using Xunit;
using zFriendFlix.Data.Models;

/// <summary>
/// The photo booth and screenshot sharing, cutscenes and the title animation, local
/// notifications and their settings, music and sound effects.
/// </summary>
public class ScenesTests
{
	//// Cutscenes and the title animation ////

	[Fact]
	public void TheTitleAnimationBuildsThePlayersOwnChef()
	{
		TestGame.InNewWorld(() =>
		{
			TestGame.Boot();
			// The title animation is instantiated under Login, and its Chef's head must use the
			// current user object itself, as Assert.Same checks reference identity.
			Transform tAnim = EngineHost.Find("Login/TitleAnim_Chef(Clone)").transform;
			Chef oChef = tAnim.GetComponentInChildren<Chef>();
			Assert.Same(zCurrentUser.instance, oChef.headBase.m_User);
			Assert.Empty(EngineHost.Exceptions);
		});
	}

	[Fact]
	public void PlayingTheLevelWhereACharacterIsMetPlaysItsCutsceneThenThePuzzle()
	{
		TestGame.InNewWorld(() =>
		{
			EnterCutscene();
			// The SousChef on the stage already has a built body before the booth opens.
			Assert.NotNull(EngineHost.Find("Cutscene/Stage/SousChef").GetComponent<FriendBuilder>().body);
			Assert.False(MasterAudio.IsSoundGroupPlaying("MapMusic"));
			// The cutscene's clip opens the booth; a premade head is chosen there, then the clip plays to its end.
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("PhotoBooth(Clone)/StartGroup/GuestFemale01") != null, 5f), "no booth");
			// While the booth is open, the puzzle has not started.
			Assert.NotEqual(Game.eStates.puzzle, Game.Get.gameState);
			TestGame.Tap("PhotoBooth(Clone)/StartGroup/GuestFemale01");
			// Choosing a guest head opens GuestSelection, and picking GuestMale01 there closes the
			// booth.
			TestGame.Tap("GuestSelection(Clone)/GuestMale01");
			Assert.Null(EngineHost.Find("PhotoBooth(Clone)"));
			// The cutscene is still running after the booth closes, because its clip plays on.
			Assert.Equal(Game.eStates.cutscene, Game.Get.gameState);
			Assert.True(TestGame.RunUntil(() => Game.Get.gameState == Game.eStates.puzzle, 8f), "the cutscene did not end");
			// The new character is the last local friend, and it keeps the chosen head's name.
			Assert.Equal("GuestMale01", zCurrentUser.instance.getLocalFriends().Last().getString("GuestHeadName"));
			Assert.True(zCurrentUser.instance.getBool(CharacterRes.GetUnlockedSaveDataKeyForType(CharacterType.SousChef)));
			// Once the cutscene has ended, time runs at normal speed again.
			Assert.Equal(1f, Time.timeScale);
			Assert.Empty(EngineHost.Exceptions);
		});
	}

	// The character's stop on the map: until the character is met, touching it tells before which level.
	[Theory]
	[InlineData(false, true)]
	[InlineData(true, false)]
	public void TouchingACharactersMapStopTellsWhereItIsMet(bool bMet, bool bPopup)
	{
		TestGame.InNewWorld(() =>
		{
			TestGame.Boot();
			zCurrentUser.instance.setBool(CharacterRes.GetUnlockedSaveDataKeyForType(CharacterType.SousChef), bMet);
			// With levels 1 and 2 won, the map shows the stop, and the popup names level 3.
			Game.Get.progressTracking.LevelOver(0, true, 3, 1000);
			Game.Get.progressTracking.LevelOver(1, true, 3, 1000);
			TestGame.Tap("PlayButton");
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("SousChefStop") != null, 5f), "no stop on the map");
			// Drops any popups the map opened, and one short run lets them go, so a popup found
			// later can only come from the touch.
			UIGlobal.instance.destroyModalsAndPopups();
			TestGame.Run(0.1f);
			GameObject oStop = EngineHost.Find("SousChefStop");
			Assert.NotNull(oStop.GetComponent<FriendBuilder>().body);
			// Converts the collider's world centre to a screen point and sends touch down, one
			// frame, then touch up. This touches the 3D stop itself rather than tapping a UI path.
			Vector2 vAt = Camera.main.WorldToScreenPoint(oStop.GetComponent<Collider>().bounds.center);
			EngineHost.TouchDown(vAt);
			EngineHost.Step();
			EngineHost.TouchUp(vAt);
			TestGame.Run(0.2f);

			GameObject oPopup = EngineHost.Find("MapCutsceneCharacterPopup(Clone)");
			Assert.Equal(bPopup, oPopup != null);
			if (bPopup)
				Assert.Equal(UIGlobal.Localize("#MapCharacter_Before_Level", "3"), oPopup.GetComponent<UIMapCutsceneCharacterPopup>().m_Message.text);
		});
	}

	[Theory]
	[InlineData(2, false, false, true)]
	[InlineData(2, false, true, false)]
	[InlineData(2, true, false, false)]
	[InlineData(1, false, false, false)]
	public void ACutsceneIsDueOnlyBeforeTheMainLevelOfACharacterNotMetYet(int nLevel, bool bQuest, bool bMet, bool bDue)
	{
		TestGame.InNewWorld(() =>
		{
			TestGame.Boot();
			zCurrentUser.instance.setBool(CharacterRes.GetUnlockedSaveDataKeyForType(CharacterType.SousChef), bMet);
			// Only index 2 as a main level with the character not met gives SousChef. The same
			// index as a quest level, a met character, or index 1 all give CharacterType.None.
			Assert.Equal(bDue ? CharacterType.SousChef : CharacterType.None, Game.GetDueCutscene(new LevelInfo(nLevel, bQuest)));
		});
	}

	//// The photo booth and sharing ////

	// The booth opens on the cutscene clip's event.
	[Fact]
	public void ThePhotoTakenInTheCutscenesBoothBecomesTheCharactersFace()
	{
		TestGame.InNewWorld(() =>
		{
			EnterCutscene();
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("PhotoBooth(Clone)/StartGroup/PhotoButton") != null, 5f), "no booth");
			// Sets the path the device's picker returns before the photo button is tapped.
			EtceteraAndroid.ChosenImagePath = WritePicture();
			TestGame.Tap("PhotoBooth(Clone)/StartGroup/PhotoButton");
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("EditGroup/AcceptButton") != null, 3f), "no photo to accept");
			TestGame.Tap("EditGroup/AcceptButton");

			// The character met in the cutscene is the last local friend.
			zUser oSousChef = zCurrentUser.instance.getLocalFriends().Last();
			Assert.NotNull(oSousChef.getTexture2D("HeadTexture"));
			Assert.True(oSousChef.getBool("HeadTexutreIsCameraPhoto"));
			Assert.True(zCurrentUser.instance.getBool(CharacterRes.GetUnlockedSaveDataKeyForType(CharacterType.SousChef)));
			Assert.Null(EngineHost.Find("PhotoBooth(Clone)"));
			// The stage's SousChef head now uses that same friend.
			Assert.Same(oSousChef, EngineHost.Find("Cutscene/Stage/SousChef").GetComponent<FriendBuilder>().body.headBase.m_User);
			Assert.Empty(EngineHost.Exceptions);
			// Skipping the rest of the cutscene must still lead into the puzzle.
			TestGame.Tap("CutsceneSkip(Clone)");
			Assert.True(TestGame.RunUntil(() => Game.Get.gameState == Game.eStates.puzzle, 5f));
		});
	}

	// What the device's picker gives: nothing (cancelled), a file that is no picture, a picture.
	[Theory]
	[InlineData(null, PhotoBooth.PhotoChoice.none, PhotoBooth.State.Start)]
	[InlineData("not a picture", PhotoBooth.PhotoChoice.error, PhotoBooth.State.Start)]
	[InlineData("picture", PhotoBooth.PhotoChoice.album, PhotoBooth.State.Editing)]
	public void TheAlbumPickersAnswerDecidesTheBoothsChoice(string sPicked, PhotoBooth.PhotoChoice eChoice, PhotoBooth.State eState)
	{
		TestGame.InNewWorld(() =>
		{
			TestGame.Boot();
			// A launcher built by hand, with auto-create off, opens the booth for a new local user
			// without any cutscene.
			PhotoBoothLauncher oLauncher = new GameObject("Launcher").AddComponent<PhotoBoothLauncher>();
			oLauncher.m_AutoCreateBooth = false;
			oLauncher.m_PhotoboothPrefab = Resources.Load<GameObject>("UI/PhotoBooth");
			oLauncher.CreateBooth(zFriendFlixUser.addNewLocalUser());
			// null stands for a cancelled pick, the text case writes plain text into a .png file,
			// and "picture" writes a real PNG.
			EtceteraAndroid.ChosenImagePath = sPicked == null ? null : sPicked == "picture" ? WritePicture() : WriteFile(sPicked);
			TestGame.Tap("PhotoBooth(Clone)/StartGroup/AlbumButton");
			TestGame.Run(0.5f);
			Assert.Equal(eChoice, oLauncher.GetPhotoChoice());
			Assert.Equal(eState, EngineHost.Find("PhotoBooth(Clone)").GetComponent<PhotoBooth>().PhotoBoothState);
			// In every case the chooser is closed once the answer is handled.
			Assert.False(PhotoUtils.Get.IsPhotoChooserActive());
			if (eState == PhotoBooth.State.Editing)
			{
				// The edit view shows the preview its camera rendered once, then turned off.
				Assert.Equal(256, EngineHost.Find("EditGroup/Preview").GetComponent<Renderer>().material.mainTexture.width);
				Assert.Null(EngineHost.Find("EditGroup/Preview/PreviewCamera"));
			}
			Assert.Empty(EngineHost.Exceptions);
		});
	}

	[Theory]
	[InlineData("EmailButton", 1)]
	[InlineData("NoThanksButton", 0)]
	public void SharingAMomentMailsItsScreenshotThroughTheChosenWay(string sChoice, int nMails)
	{
		TestGame.InNewWorld(() =>
		{
			TestGame.Boot();
			// Builds the share scene and its UI from resources and links them. m_ShareName
			// "Moment" becomes the attachment's file name.
			ShareScreenshotHelper oScene = Prefabber.Build(Resources.Load<GameObject>("Share/ShareScene")).GetComponent<ShareScreenshotHelper>();
			UIShare oShare = UIPrefabber.Build(Resources.Load<GameObject>("Share/ShareUI")).GetComponent<UIShare>();
			oShare.SetupWithHelper(oScene);
			oShare.m_ShareName = "Moment";
			// Clears earlier mails so the count covers only this share.
			EtceteraAndroid.ComposedEmails.Clear();
			TestGame.Tap("ShareUI(Clone)/ShareButton");
			TestGame.Tap("ShareChooser(Clone)/" + sChoice);
			TestGame.Run(0.5f);

			Assert.Equal(nMails, EtceteraAndroid.ComposedEmails.Count);
			Assert.Null(EngineHost.Find("ShareChooser(Clone)"));
			if (nMails > 0)
			{
				EtceteraAndroid.Email oMail = EtceteraAndroid.ComposedEmails[0];
				Assert.Equal(Localization.Get("#Share_Name"), oMail.Subject);
				Assert.EndsWith("Moment.png", oMail.AttachmentPath);
				// The attachment opens with the PNG signature bytes 0x89, 'P', 'N', 'G'.
				Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(oMail.AttachmentPath).Take(4));
				// The share UI stays active after the mail is composed.
				Assert.True(oShare.gameObject.activeSelf);
			}
		});
	}

	//// Local notifications and their settings ////

	[Fact]
	public void PausingSchedulesLocalNotificationsAndResumingCancelsThem()
	{
		TestGame.InNewWorld(() =>
		{
			TestGame.Boot();
			// Pause(true) acts as the app leaving the foreground, which is when notifications are
			// scheduled.
			EngineHost.Pause(true);
			TestGame.Run(0.2f);

			RenrobexPlugin.ScheduledNotification oLapsed = RenrobexPlugin.Notifications.Single(n => n.Data == "Lapsed1Day");
			// Lapsed1Day fires about a day ahead. The range allows 0.1 hours, which is six
			// minutes, either way.
			Assert.InRange((oLapsed.FireTime - DateTime.Now).TotalHours, 23.9, 24.1);
			Assert.Equal(Localization.Get("#UI_GameTitle"), oLapsed.Title);
			// The Lapsed3Days title fills #New_Messages with the number 2.
			Assert.Contains(RenrobexPlugin.Notifications, n => n.Data == "Lapsed3Days" && n.Title == string.Format(Localization.Get("#New_Messages"), 2));
			// A fresh boot has none of these timed events, so none is scheduled.
			Assert.DoesNotContain(RenrobexPlugin.Notifications, n => n.Data == "LivesRefilled" || n.Data == "NextDailyReward" || n.Data == "LastIAP");

			EngineHost.Pause(false);
			TestGame.Run(0.2f);
			Assert.Empty(RenrobexPlugin.Notifications);
			// Resuming also clears the stored record of posted notifications.
			Assert.Equal("", LocalSaveData.getString("PostedLocalNotifications", ""));
		});
	}

	[Theory]
	[InlineData(false, true)]
	[InlineData(true, false)]
	public void TheLivesRefilledSettingDecidesItsNotification(bool bTurnOff, bool bScheduled)
	{
		TestGame.InNewWorld(() =>
		{
			TestGame.Boot();
			// Loses lives until none are left, so there is a refill time to notify about.
			while (Game.Get.progressTracking.life.lives > 0)
				Game.Get.progressTracking.life.LostLife("Test");
			UIPrefabber.Build(Resources.Load<GameObject>("UI/InGameSettings"));
			TestGame.Run(0.2f);
			if (bTurnOff)
				TestGame.Tap("InGameSettings(Clone)/NotifyLivesRefilled");
			// The switch's check mark shows whether it is on.
			Assert.Equal(bTurnOff ? 0f : 1f, EngineHost.Find("InGameSettings(Clone)/NotifyLivesRefilled/Checkmark").GetComponent<UISprite>().alpha);
			EngineHost.Pause(true);
			TestGame.Run(0.2f);

			// The setting is read with a default of true, so it is on unless it has been switched
			// off.
			Assert.Equal(!bTurnOff, LocalSaveData.getBool("EnableLocalNotifications_LivesRefilled", true));
			RenrobexPlugin.ScheduledNotification oLives = RenrobexPlugin.Notifications.SingleOrDefault(n => n.Data == "LivesRefilled");
			Assert.Equal(bScheduled, oLives != null);
			if (bScheduled)
				Assert.InRange((oLives.FireTime - DateTime.Now - (Game.Get.progressTracking.life.DateTimeFullUTC - DateTime.UtcNow)).TotalSeconds, -2, 2);
		});
	}

	// A notification of the last session whose time has passed earns its reward; a one-time one is not posted again.
	[Fact]
	public void AFiredNotificationIsCreditedOnResumeAndAOneTimeOneIsNotPostedAgain()
	{
		TestGame.InNewWorld(() =>
		{
			TestGame.Boot();
			EngineHost.Pause(true);
			TestGame.Run(0.2f);
			// Writes the record as "name,time" entries joined by "|", with times in the "u"
			// format. Lapsed3Days is 2 hours past and Lapsed1Day is 5 hours ahead.
			LocalSaveData.setString("PostedLocalNotifications", "Lapsed3Days," + DateTime.UtcNow.AddHours(-2).ToString("u") + "|Lapsed1Day," + DateTime.UtcNow.AddHours(5).ToString("u"));
			EngineHost.Pause(false);
			TestGame.Run(0.2f);

			string sPending = zCurrentUser.instance.getString("PendingCredits", "", UserDataStore.Local);
			// Only the notification whose time has passed is credited and marked as used.
			Assert.Contains("LocalNotification_Lapsed3Days", sPending);
			Assert.DoesNotContain("Lapsed1Day", sPending);
			Assert.Equal("Lapsed3Days", LocalSaveData.getString("LocalNotificationsUsed", ""));
			EngineHost.Pause(true);
			TestGame.Run(0.2f);
			// A used one-time notification is left out when the next pause schedules again.
			Assert.DoesNotContain(RenrobexPlugin.Notifications, n => n.Data == "Lapsed3Days");
		});
	}

	[Theory]
	[InlineData(UINotificationReminder.ReminderType.Main, true, true)]
	[InlineData(UINotificationReminder.ReminderType.NextQuest, true, false)]
	[InlineData(UINotificationReminder.ReminderType.Main, false, false)]
	public void AcceptingAReminderTurnsEveryNotificationOnAndOnlyTheMainOneRewards(UINotificationReminder.ReminderType eType, bool bAccept, bool bReward)
	{
		TestGame.InNewWorld(() =>
		{
			TestGame.Boot();
			// NextQuest starts off, so HasEnabledAllLocalNotifications is true only if accepting
			// turns every notification on.
			LocalSaveData.setBool("EnableLocalNotifications_NextQuest", false);
			UINotificationReminder oReminder = UIPrefabber.Build(Resources.Load<GameObject>("UI/NextQuestNotificationReminder")).GetComponent<UINotificationReminder>();
			oReminder.m_ReminderType = eType;
			// Closes the reminder as if the player had accepted or declined.
			oReminder.OnClose(bAccept);

			Assert.Equal(bAccept, UINotificationReminder.HasEnabledAllLocalNotifications());
			// A reward is pending only for a Main reminder that was accepted.
			Assert.Equal(bReward, zCurrentUser.instance.getString("PendingCredits", "", UserDataStore.Local).Contains("Reminder_Main"));
		});
	}

	//// Music and sound effects ////

	// Map music on the title, puzzle music in the level; the pause menu's settings switch the music off and on.
	[Fact]
	public void TheMusicPlaysAndThePauseMenusSettingsSwitchItOffAndOn()
	{
		TestGame.InNewWorld(() =>
		{
			TestGame.Boot();
			Assert.True(TestGame.RunUntil(() => MasterAudio.IsSoundGroupPlaying("MapMusic"), 2f), "no title music");
			TestGame.Tap("PlayButton");
			// The map's level buttons are named by their number.
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("1/Button") != null, 5f), "no map");
			TestGame.Tap("1/Button");
			TestGame.Tap("PlayButton");
			Assert.True(TestGame.RunUntil(() => EngineHost.Find("PauseButton") != null, 10f), "no puzzle");
			Assert.True(TestGame.RunUntil(() => MasterAudio.IsSoundGroupPlaying("PuzzleMusic"), 5f), "no puzzle music");
			Assert.False(MasterAudio.IsSoundGroupPlaying("MapMusic"));
			TestGame.Tap("PauseButton");
			TestGame.Tap("PauseScreen(Clone)/SettingsButton");
			TestGame.Tap("InGameSettings(Clone)/MusicButton");
			Assert.False(MasterAudio.IsSoundGroupPlaying("PuzzleMusic"));
			// The first tap stops the puzzle music and shows the button's Off child. The second
			// tap starts the music again.
			Assert.NotNull(EngineHost.Find("MusicButton/Off"));
			TestGame.Tap("InGameSettings(Clone)/MusicButton");
			Assert.True(MasterAudio.IsSoundGroupPlaying("PuzzleMusic"));
			TestGame.Tap("InGameSettings(Clone)/CloseButton");
			// Closing the settings returns to the pause screen.
			Assert.NotNull(EngineHost.Find("PauseScreen(Clone)/SettingsButton"));
		});
	}

	[Fact]
	public void SoundEffectsTurnedOffAreNotHeard()
	{
		TestGame.InNewWorld(() =>
		{
			TestGame.Boot();
			UIPrefabber.Build(Resources.Load<GameObject>("UI/InGameSettings"));
			// The first tap on SfxButton turns sound effects off.
			TestGame.Tap("InGameSettings(Clone)/SfxButton");
			ZEventSystem.Raise(new SelectPlay());
			// The event that plays SelectPlay must leave no such sound in the played list, while
			// the music keeps playing.
			Assert.DoesNotContain("SelectPlay", MasterAudio.PlayedSounds);
			Assert.True(MasterAudio.IsSoundGroupPlaying("MapMusic"));
		});
	}

	// Leaving the app stops every sound; coming back restarts the music, except during a support session.
	[Theory]
	[InlineData(false, true)]
	[InlineData(true, false)]
	public void AfterAPauseTheMusicComesBackUnlessInASupportSession(bool bSupport, bool bBack)
	{
		TestGame.InNewWorld(() =>
		{
			TestGame.Boot();
			Assert.True(TestGame.RunUntil(() => MasterAudio.IsSoundGroupPlaying("MapMusic"), 2f));
			if (bSupport)
				ZEventSystem.Raise(new zHelpshift.SessionBeganEvent());
			EngineHost.Pause(true);
			TestGame.Run(0.1f);
			// During a support session the pause leaves the music playing, and otherwise it stops.
			Assert.Equal(bSupport, MasterAudio.IsSoundGroupPlaying("MapMusic"));
			// Stops the music by hand, so the last check passes only if resuming starts it again.
			MasterAudio.StopAllOfSound("MapMusic");
			EngineHost.Pause(false);
			TestGame.Run(0.5f);
			Assert.Equal(bBack, MasterAudio.IsSoundGroupPlaying("MapMusic"));
		});
	}

	//// Helpers ////

	// Title screen -> map (levels 1 and 2 won) -> level 3, whose pregame "play" starts the SousChef's cutscene.
	internal static void EnterCutscene()
	{
		TestGame.Boot();
		Game.Get.progressTracking.LevelOver(0, true, 3, 1000);
		Game.Get.progressTracking.LevelOver(1, true, 3, 1000);
		TestGame.Tap("PlayButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("3/Button") != null, 5f), "no level 3 on the map");
		TestGame.Tap("3/Button");
		TestGame.Tap("PlayButton");
		Assert.True(TestGame.RunUntil(() => Game.Get.gameState == Game.eStates.cutscene, 5f), "no cutscene");
	}

	static string WritePicture()
	{
		// An 8 by 6 texture encoded as PNG bytes.
		Texture2D oPicture = new Texture2D(8, 6);
		return WriteFile(oPicture.EncodeToPNG());
	}

	static string WriteFile(object oContent)
	{
		// A new file under persistentDataPath always gets a .png name, even for text. The "not a
		// picture" case is therefore a .png that holds no picture.
		string sPath = Path.Combine(Application.persistentDataPath, "picked" + Guid.NewGuid().ToString("N") + ".png");
		// Bytes are written as they are and anything else is cast to string, so content of any
		// other type throws InvalidCastException.
		if (oContent is byte[] aBytes)
			File.WriteAllBytes(sPath, aBytes);
		else
			File.WriteAllText(sPath, (string)oContent);
		return sPath;
	}
}
