using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using StandIn;
using UnityEngine;
using zFriendFlix.Data.Models;
using Xunit;

/// <summary>
/// Facebook friends on the map and in the stats, invites, the inbox of app requests and gifts, and
/// puzzle sharing: each test fills the Facebook stand-in's graph (and the cloud rows
/// the game reads) with its own friends, then connects from the title screen.
/// </summary>
public class SocialTests
{
	/// <summary>
	/// The connected player's Facebook id as the game sees it: the tests seed or forget the
	/// player's own cloud save under it and expect it as the sender and recipient of messages.
	/// </summary>
	const string Me = "100000000000001";

	/// <summary>Boots, taps Connect, collects the login reward and opens the map.</summary>
	static void ConnectAndOpenMap()
	{
		TestGame.Boot();
		TestGame.Tap("FacebookButton");
		// Waits for both the cloud login and the end of the friend data sync, because the map's
		// friend nodes and the stats screen read that synced data.
		Assert.True(TestGame.RunUntil(() => CParseWrapper.IsLoggedIn && !zFriendFlixFriendDataManager.instance.isSyncing(), 10f), "no cloud login");
		// The login reward popup does not always come, so Done is tapped only when its button
		// exists.
		if (EngineHost.Find("DoneButton") != null)
			TestGame.Tap("DoneButton");
		TestGame.Tap("PlayButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("Map/Hud") != null, 10f), "the map did not come");
	}

	/// <summary>
	/// Gives null when the object is absent, so a call can stand in a RunUntil poll as an existence
	/// check before its text is read.
	/// </summary>
	static UILabel Label(string path)
	{
		GameObject go = EngineHost.Find(path);
		return go != null ? go.GetComponent<UILabel>() : null;
	}

	/// <summary>
	/// Tests read this before and after an action and compare the difference, so earlier grants do
	/// not matter.
	/// </summary>
	static int Coins() { return zFriendFlixUser.coins(); }

	static IEnumerable<T> All<T>() where T : Component
	{
		// Lazy: each enumeration reads the scene again, which lets RunUntil polls see nodes
		// created after the first call.
		return EngineHost.AllObjects(false).Select(go => go.GetComponent<T>()).Where(c => c != null);
	}

	/// <summary>The cloud rows outlive a test: no earlier test's save for this player.</summary>
	static void ForgetCloudSave(string sFacebookID)
	{
		// Only rows whose fbid is that exact string go; a row with a non-string fbid never
		// matches, because the cast with as gives null.
		TestGame.Server.Parse.Rows("UserData").RemoveAll(r => (r["fbid"] as string) == sFacebookID);
	}

	/// <summary>A cloud save row as CParseWrapper writes it, newer than the device's last save.</summary>
	static void SeedCloudSave(string sFacebookID, string sDataJson)
	{
		// Twice the milliseconds since the Unix epoch, so the stored value lies far past any save
		// made now; for example 1,700,000,000,000 ms gives 3,400,000,000,000.
		long nTicks = 2 * (long)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalMilliseconds;
		// Removes any earlier row first, so the game finds only this one row for the id.
		ForgetCloudSave(sFacebookID);
		TestGame.Server.Parse.Add("UserData", new Dictionary<string, object> {
			{ "fbid", sFacebookID }, { "zid", "zid" + sFacebookID }, { "data", sDataJson }, { "savedTicks", nTicks } });
	}

	//// Facebook connect, friends on the map and in stats ////

	[Fact]
	public void ConnectingShowsAPlayingFriendOnTheMap() => TestGame.InNewWorld(() =>
	{
		// The friend's cloud save has stars for two levels and the player's save has stars for
		// three, so the two are at different nodes.
		FacebookStandIn.AddFriend("200000000000001", "Amy Baker");
		SeedCloudSave("200000000000001", "{\"StarCountPerLevel\":\"3,2\"}");
		SeedCloudSave(Me, "{\"StarCountPerLevel\":\"3,2,1\"}");

		ConnectAndOpenMap();

		Assert.Equal("Stand-In", zCurrentUser.instance.getString(zUser.data.FirstName));
		MapNode oNode = null;
		// The assignment inside the lambda keeps the node found on the poll that succeeds, for use
		// after the wait.
		Assert.True(TestGame.RunUntil(() => (oNode = All<MapNode>().FirstOrDefault(n =>
			n.GetComponent<UIFacebookFriend>().friend != null)) != null, 5f), "no friend on the map");
		UIFacebookFriend oFriend = oNode.GetComponent<UIFacebookFriend>();
		Assert.Equal("200000000000001", oFriend.friend.getString(zUser.data.FacebookId));
		Assert.Equal("Amy", oFriend.friend.getString(zUser.data.FirstName));
		// Two levels passed: the node two past the last passed level index (MapNode looks two back).
		Assert.Equal(3, oNode.levelIndex);
		Assert.NotNull(oFriend.icon);
		// Only one friend was added, so exactly one node may carry a friend.
		Assert.Single(All<MapNode>(), n => n.GetComponent<UIFacebookFriend>().friend != null);
		Assert.Empty(EngineHost.Exceptions);
	});

	[Fact]
	public void FriendsStatsShowThePlayersCloudProgressAndAPlayingFriend() => TestGame.InNewWorld(() =>
	{
		FacebookStandIn.AddFriend("200000000000002", "Bea Cole");
		// Three levels passed with 3, 2 and 1 stars: the labels below expect level 4 (the next to
		// play) and 3 + 2 + 1 = 6 stars.
		SeedCloudSave(Me, "{\"StarCountPerLevel\":\"3,2,1\"}");

		ConnectAndOpenMap();
		TestGame.Tap("FriendsStatsButton");
		Assert.True(TestGame.RunUntil(() => Label("FriendsStatsScreen(Clone)/MyInfo/level_label") != null, 5f));

		Assert.Equal("Level: 4", Label("FriendsStatsScreen(Clone)/MyInfo/level_label").text);
		Assert.Equal("Stars: 6", Label("FriendsStatsScreen(Clone)/MyInfo/stars_label").text);
		// On opening, the screen's centred name is the player's own.
		Assert.Equal("Stand-In", Label("FriendsStatsScreen(Clone)/FriendName").text);
		// The friend who plays takes the first of the screen's slots.
		Assert.NotNull(EngineHost.Find("FriendsStatsScreen(Clone)/Grid/Slot1/pf_Friend"));
		// With one friend, no second slot is made.
		Assert.Null(EngineHost.Find("FriendsStatsScreen(Clone)/Grid/Slot2"));
		TestGame.Tap("FriendsStatsScreen(Clone)/CancelButton");
		// Closing has to remove the stats screen and bring the map's HUD back.
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("Map/Hud") != null && EngineHost.Find("FriendsStatsScreen(Clone)") == null, 5f));
		Assert.Empty(EngineHost.Exceptions);
	});

	/// <summary>A finger dragged from one object of the user interface to another, where the UI camera shows them.</summary>
	static void DragUI(string sFrom, string sTo)
	{
		// The camera is chosen from the source object's layer, and both ends are projected through
		// it, so the drag runs in that camera's screen pixels.
		Camera oCam = NGUITools.FindCameraForLayer(EngineHost.Find(sFrom).layer);
		Vector3 vFrom = oCam.WorldToScreenPoint(EngineHost.Find(sFrom).transform.position);
		Vector3 vTo = oCam.WorldToScreenPoint(EngineHost.Find(sTo).transform.position);
		EngineHost.Drag(new Vector2(vFrom.x, vFrom.y), new Vector2(vTo.x, vTo.y));
		// One second of play lets the dragged grid settle before the caller reads the centred
		// name.
		TestGame.Run(1f);
	}

	[Fact]
	public void DraggingTheFriendsStatsRowShowsTheFriendBroughtToItsCentre() => TestGame.InNewWorld(() =>
	{
		FacebookStandIn.AddFriend("200000000000003", "Cleo Dunn");
		FacebookStandIn.AddFriend("200000000000004", "Dora Ely");
		SeedCloudSave(Me, "{\"StarCountPerLevel\":\"3\"}");

		ConnectAndOpenMap();
		TestGame.Tap("FriendsStatsButton");
		// Slot2 exists only once both friends are in the grid.
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("FriendsStatsScreen(Clone)/Grid/Slot2") != null, 5f));
		// Dragging the second slot onto the first brings one friend to the centre; dragging back
		// brings the other.
		DragUI("FriendsStatsScreen(Clone)/Grid/Slot2", "FriendsStatsScreen(Clone)/Grid/Slot1");
		string sSecond = Label("FriendsStatsScreen(Clone)/FriendName").text;
		DragUI("FriendsStatsScreen(Clone)/Grid/Slot1", "FriendsStatsScreen(Clone)/Grid/Slot2");
		string sFirst = Label("FriendsStatsScreen(Clone)/FriendName").text;

		// Sorting the two names makes the check independent of which friend sits in which slot,
		// while still needing each name once.
		Assert.Equal(new[] { "Cleo", "Dora" }, new[] { sFirst, sSecond }.OrderBy(s => s));
		Assert.Empty(EngineHost.Exceptions);
	});

	[Fact]
	public void AConnectedPlayersFacebookShareEndsAsNotSent() => TestGame.InNewWorld(() =>
	{
		ConnectAndOpenMap();
		bool? bSent = null;
		// The callback records the sent flag, so null means the share has not ended yet.
		ZEventSystem.Raise(new ShareMessageEvent("Share_PhotoOp", ShareMessageEvent.MsgType.choose, callback: (t, b) => bSent = b));
		TestGame.Run(1f);
		// Choosing Facebook on the chooser is what starts the Facebook share.
		TestGame.Tap("ShareChooser(Clone)/FacebookButton");

		Assert.True(TestGame.RunUntil(() => bSent != null, 5f), "the share never ended");
		Assert.False(bSent);
		Assert.True(TestGame.RunUntil(() => TestGame.Server.Track.CallsOf("count").Any(c => c.Field("counter") == "share"
			&& c.Field("phylum") == "facebook" && c.Field("class") == "not_sent"), 10f), "the share was not tracked as not sent");
		Assert.Empty(EngineHost.Exceptions);
	});

	/// <summary>
	/// Loses every life and opens level 1's out-of-lives popup; this session's videos for a life are used up, so the
	/// popup offers asking friends and the photo for a life instead.
	/// </summary>
	static void OpenOutOfLivesWithTheVideosUsedUp()
	{
		ProgressTracking.Life oLife = Game.Get.progressTracking.life;
		// Lives are lost one at a time until the out-of-lives flag is set, whatever the starting
		// count.
		while (!oLife.outOfLives)
			oLife.LostLife("test");
		// A session that starts now with 99 videos already watched counts this session's video
		// allowance as spent.
		LocalSaveData.setDate("VideoForLifeLastSessionStart", System.DateTime.Now);
		LocalSaveData.setInt("VideoForLifeVideosThisSession", 99);
		// Tapping level 1 with no lives left opens the out-of-lives popup instead of the level.
		TestGame.Tap("Node00/1/Button");
	}

	/// <summary>Opens the local friends screen from the out-of-lives popup's photo-for-a-life offer.</summary>
	static void OpenLocalFriendsForALife()
	{
		// No Facebook connect here: the booth is reached as a player who is not logged in.
		TestGame.Boot();
		TestGame.Tap("PlayButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("Map/Hud") != null, 10f), "the map did not come");
		OpenOutOfLivesWithTheVideosUsedUp();
		TestGame.Tap("OutOfLives(Clone)/MainBoard/NotFullLives/Default/PhotoLifeButton");
		// The popup must close as soon as the photo offer is tapped.
		Assert.Null(EngineHost.Find("OutOfLives(Clone)"));
		AwaitLocalFriends();
	}

	static void AwaitLocalFriends()
	{
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("LocalFriendsBooth(Clone)/StartGroup/AlbumButton") != null, 5f), "no photo booth");
		// The booth's screen has to run as the photobooth game state, not only be shown.
		Assert.Equal(Game.eStates.photobooth, Game.Get.gameState);
		// The first visit shows the screen's help.
		Assert.True(TestGame.RunUntil(() => UIGlobal.instance.isInFTUE(), 2f), "no help");
		// Tapping the help message dismisses it, so later taps reach the booth.
		TestGame.Tap("UIGlobal/Panel/FTUEMessage");
	}

	[Fact]
	public void APhotoFriendAddedForALifeGivesTheLifeAndStaysInTheList() => TestGame.InNewWorld(() =>
	{
		OpenLocalFriendsForALife();
		// The first visit puts the first empty friend slot in the booth.
		Assert.NotNull(EngineHost.Find("LocalFriends/Primary/LocalFriendAvatar"));
		// An 8 by 6 PNG written under the persistent data path and set as the chosen image stands
		// in for a photo picked from the album.
		string sPicture = System.IO.Path.Combine(Application.persistentDataPath, "friend.png");
		System.IO.File.WriteAllBytes(sPicture, new Texture2D(8, 6).EncodeToPNG());
		Prime31.EtceteraAndroid.ChosenImagePath = sPicture;
		TestGame.Tap("LocalFriendsBooth(Clone)/StartGroup/AlbumButton");
		TestGame.Tap("LocalFriendsBooth(Clone)/EditGroup/AcceptButton");

		// Accepting the photo adds the friend at once, so the count reads 1.
		Assert.Equal("1", Label("LocalFriends/Hud/FriendCount").text);
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("GiftCollect(Clone)/Collect/DoneButton") != null, 5f), "no life given");
		// Every life was lost before, so the photo's life takes the count from 0 to 1.
		Assert.Equal(1, Game.Get.progressTracking.life.lives);
		TestGame.Tap("GiftCollect(Clone)/Collect/DoneButton");
		// The photo-for-a-life use is counted once in the local save.
		Assert.Equal(1, LocalSaveData.getInt("LifeForPhotoUsedCount", 0));
		TestGame.Tap("LocalFriendsBooth(Clone)/BackButton");
		Assert.True(TestGame.RunUntil(() => Game.Get.gameState == Game.eStates.map && EngineHost.Find("Map/Hud") != null, 10f), "the map did not come back");
		// Leaving the booth keeps exactly one local friend, and its head texture must be ready for
		// use.
		zUser oFriend = Assert.Single(zCurrentUser.instance.getLocalFriends());
		Assert.True(zFriendFlixUser.isHeadTextureReadyForUse(oFriend));
		Assert.Empty(EngineHost.Exceptions);
	});

	/// <summary>Boots, plays on to the map and closes the event's launch popup when it comes.</summary>
	static void ToMapPastTheEvent()
	{
		TestGame.Boot();
		TestGame.Tap("PlayButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("Map/Hud") != null, 10f), "the map did not come");
		// RunUntil returns whether the object came within 2 seconds, so the close is tapped only
		// when the popup showed.
		if (TestGame.RunUntil(() => EngineHost.Find("EventLaunchCloseButton") != null, 2f))
			TestGame.Tap("EventLaunchCloseButton");
	}

	/// <summary>A finger pressed and moved on the blank heads by the chef, which opens the local friends.</summary>
	static void DragOnTheBlankHeads()
	{
		// The blank heads sit by the chef in the world, so the main camera gives their screen
		// point; a 10 pixel move makes the press a drag.
		Vector3 v = Camera.main.WorldToScreenPoint(EngineHost.Find("Chef/LocalFriendsHeads/Blank").transform.position);
		EngineHost.Drag(new Vector2(v.x, v.y), new Vector2(v.x + 10, v.y));
	}

	[Fact]
	public void TheMapsBlankFriendHeadsOpenTheListAndABoothLeftWithoutAPhotoAddsNoFriend() => TestGame.InNewWorld(() =>
	{
		ToMapPastTheEvent();
		DragOnTheBlankHeads();
		AwaitLocalFriends();
		// Going back before any photo is taken must not create a friend.
		TestGame.Tap("LocalFriendsBooth(Clone)/BackButton");
		Assert.True(TestGame.RunUntil(() => Game.Get.gameState == Game.eStates.map && EngineHost.Find("Map/Hud") != null, 10f), "the map did not come back");
		Assert.Empty(zCurrentUser.instance.getLocalFriends());
		Assert.Empty(EngineHost.Exceptions);
	});

	/// <summary>
	/// Another friend slot chosen: both avatars play out and in again (their clips' events), the chosen one takes the
	/// primary slot and the booth comes back on it.
	/// </summary>
	[Fact]
	public void ChoosingAnotherFriendSlotBringsTheBoothBackOnIt() => TestGame.InNewWorld(() =>
	{
		ToMapPastTheEvent();
		DragOnTheBlankHeads();
		AwaitLocalFriends();
		// References kept to the two avatars show that the same objects move between parents, not
		// that new ones are made.
		GameObject oFirst = EngineHost.Find("LocalFriends/Primary/LocalFriendAvatar");
		GameObject oSecond = EngineHost.Find("LocalFriends/Friends/LocalFriendAvatar");
		EngineHost.Tap(EngineHost.Find("LocalFriends/Friends/LocalFriendAvatar/EditButton"));
		// After 0.2 seconds the clips are still playing, so the booth must be gone.
		TestGame.Run(0.2f);
		Assert.False(EngineHost.Find("LocalFriendsBooth(Clone)/StartGroup/AlbumButton") != null, "the booth stayed");
		// The booth has to return within 3 seconds, once the avatars have played in again.
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("LocalFriendsBooth(Clone)/StartGroup/AlbumButton") != null, 3f), "the booth did not come back");
		Assert.Same(oSecond, EngineHost.Find("LocalFriends/Primary/LocalFriendAvatar"));
		// The first avatar now hangs under the Friends parent instead of the primary slot.
		Assert.Equal("Friends", oFirst.transform.parent.name);
		Assert.Empty(EngineHost.Exceptions);
	});

	/// <summary>
	/// An accepted friend is an edited one: choosing another slot for a second friend keeps the first. Back in a
	/// photo's edit view takes the booth back to its start, and the blank heads open the list again while slots are
	/// left.
	/// </summary>
	[Fact]
	public void TwoPhotoFriendsAreKeptAndTheBlankHeadsOpenTheListAgain() => TestGame.InNewWorld(() =>
	{
		ToMapPastTheEvent();
		DragOnTheBlankHeads();
		AwaitLocalFriends();
		string sPicture = System.IO.Path.Combine(Application.persistentDataPath, "friend.png");
		System.IO.File.WriteAllBytes(sPicture, new Texture2D(8, 6).EncodeToPNG());
		Prime31.EtceteraAndroid.ChosenImagePath = sPicture;
		// Album then Back: Back in the edit view goes to the booth's start group, where the album
		// button is found again.
		TestGame.Tap("LocalFriendsBooth(Clone)/StartGroup/AlbumButton");
		TestGame.Tap("LocalFriendsBooth(Clone)/BackButton");
		Assert.NotNull(EngineHost.Find("LocalFriendsBooth(Clone)/StartGroup/AlbumButton"));
		TestGame.Tap("LocalFriendsBooth(Clone)/StartGroup/AlbumButton");
		TestGame.Tap("LocalFriendsBooth(Clone)/EditGroup/AcceptButton");
		// With the first friend accepted, choosing the other slot keeps it and starts a second
		// friend.
		EngineHost.Tap(EngineHost.Find("LocalFriends/Friends/LocalFriendAvatar/EditButton"));
		TestGame.Run(0.2f);
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("LocalFriendsBooth(Clone)/StartGroup/AlbumButton") != null, 3f), "the booth did not come back");
		TestGame.Tap("LocalFriendsBooth(Clone)/StartGroup/AlbumButton");
		TestGame.Tap("LocalFriendsBooth(Clone)/EditGroup/AcceptButton");
		// Both accepted friends count on the list.
		Assert.Equal("2", Label("LocalFriends/Hud/FriendCount").text);

		TestGame.Tap("LocalFriendsBooth(Clone)/BackButton");
		Assert.True(TestGame.RunUntil(() => Game.Get.gameState == Game.eStates.map && EngineHost.Find("Map/Hud") != null, 10f), "the map did not come back");
		// Both friends survive leaving the list, each with a head texture ready for use.
		Assert.Equal(2, zCurrentUser.instance.getLocalFriends().Count(zFriendFlixUser.isHeadTextureReadyForUse));
		// While slots are left, the blank heads open the list again, still showing two friends.
		DragOnTheBlankHeads();
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("LocalFriendsBooth(Clone)/StartGroup/AlbumButton") != null, 5f), "the list did not open again");
		Assert.Equal("2", Label("LocalFriends/Hud/FriendCount").text);
		Assert.Empty(EngineHost.Exceptions);
	});

	/// <summary>More photo friends than the list's plain slots, with a story character met: leaving the list keeps them all.</summary>
	[Fact]
	public void LeavingTheListKeepsPhotoFriendsBeyondItsPlainSlots() => TestGame.InNewWorld(() =>
	{
		ToMapPastTheEvent();
		// The loop bound is inclusive, so it adds one friend more than the list's plain slots; for
		// example a count of 4 adds 5 friends.
		for (int i = 0; i <= UILocalFriendsList.backgroundFriendCount; i++)
		{
			zUser oFriend = zFriendFlixUser.addNewLocalUser();
			oFriend.setTexture2D("HeadTexture", new Texture2D(8, 6));
			zCurrentUser.instance.addFriend(oFriend);
		}
		// Unlocking the sous chef stands for the story character already met.
		zCurrentUser.instance.setBool(CharacterRes.GetUnlockedSaveDataKeyForType(CharacterType.SousChef), true);
		DragOnTheBlankHeads();
		AwaitLocalFriends();
		TestGame.Tap("LocalFriendsBooth(Clone)/BackButton");
		Assert.True(TestGame.RunUntil(() => Game.Get.gameState == Game.eStates.map && EngineHost.Find("Map/Hud") != null, 10f), "the map did not come back");
		// Leaving the booth must keep every added friend, including those beyond the plain slots.
		Assert.Equal(UILocalFriendsList.backgroundFriendCount + 1, zCurrentUser.instance.getLocalFriends().Count);
	});

	[Fact]
	public void TheBoothsGuestButtonOffersTheGuestHeadsAndTheChosenOneBecomesTheChefsFace() => TestGame.InNewWorld(() =>
	{
		ToMapPastTheEvent();
		// Past the first visit (its help and first empty friend slot), the screen opens on the chef.
		LocalSaveData.setBool("HasSeenLocalPhotoFriendListFTUE", true);
		DragOnTheBlankHeads();
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("LocalFriendsBooth(Clone)/StartGroup/GuestButton") != null, 5f), "no photo booth");

		TestGame.Tap("LocalFriendsBooth(Clone)/StartGroup/GuestButton");
		// The chooser's title is the localized text for choosing the chef's head.
		Assert.Equal(Localization.Get("#Guest_Choose_Head_Chef"), Label("GuestSelection(Clone)/Title").text);
		TestGame.Tap("GuestSelection(Clone)/GuestFemale01");

		Assert.Null(EngineHost.Find("GuestSelection(Clone)"));
		// The choice is stored in the local and server user data under GuestHeadName.
		Assert.Equal("GuestFemale01", zCurrentUser.instance.getString("GuestHeadName", string.Empty, UserDataStore.LocalAndServer));
		// The chosen guest head has to be built on the chef avatar's neck joint in the primary
		// slot.
		Assert.NotNull(EngineHost.Find("Primary/LocalFriendChefAvatar/Chef/Body_Chef(Clone)/torso_joint/neck_joint/BaseHead(Clone)/guest/Guest_Female01(Clone)"));
		Assert.Empty(EngineHost.Exceptions);
	});

	//// Invites, app requests, gifts ////

	[Fact]
	public void InviteSendsAnAppRequestToTheFriendsLeftSelected() => TestGame.InNewWorld(() =>
	{
		FacebookStandIn.AddFriend("300000000000001", "Cara Dent", false);
		FacebookStandIn.AddFriend("300000000000002", "Dan Eel", false);
		ConnectAndOpenMap();

		TestGame.Tap("InviteButton");
		UIInviteFriendItem oCara = null;
		// Waits both for Cara's row and for the send button, so the toggle and the send exist
		// before they are tapped.
		Assert.True(TestGame.RunUntil(() => (oCara = All<UIInviteFriendItem>().FirstOrDefault(i => i.nameLabel.text == "Cara")) != null
			&& EngineHost.Find("InviteFriends(Clone)/SendAllButton") != null, 5f), "no friends to invite");
		// Every friend starts ticked; unticking Cara leaves Dan.
		EngineHost.Tap(oCara.m_Toggle.gameObject);
		// Half a second lets the toggle's change take effect before Send All reads the selection.
		TestGame.Run(0.5f);
		TestGame.Tap("InviteFriends(Clone)/SendAllButton");

		// One request, addressed only to Dan, whose data marks it as an invite from the invite
		// screen.
		Dictionary<string, object> oSent = Assert.Single(FacebookStandIn.SentRequests);
		Assert.Equal(new[] { "300000000000002" }, ((List<string>)oSent["to"]).ToArray());
		Assert.Contains("\"invite\":\"InviteFriends\"", (string)oSent["data"]);
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("InviteFriends(Clone)") == null, 3f), "the invite popup stayed");
		Assert.Empty(EngineHost.Exceptions);
	});

	[Fact]
	public void OutOfLivesTheFriendsAreAskedForALife() => TestGame.InNewWorld(() =>
	{
		FacebookStandIn.AddFriend("300000000000003", "Fay Gold");
		// Removing the player's cloud save makes the connect start from the device's own data.
		ForgetCloudSave(Me);
		ConnectAndOpenMap();
		OpenOutOfLivesWithTheVideosUsedUp();
		TestGame.Tap("OutOfLives(Clone)/MainBoard/NotFullLives/Default/AskFriendsButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("InviteFriends(Clone)/SendAllButton") != null, 5f), "no friends to ask");
		// The out-of-lives popup closes when the friend list opens.
		Assert.Null(EngineHost.Find("OutOfLives(Clone)"));
		TestGame.Tap("InviteFriends(Clone)/SendAllButton");

		// The request goes to the one friend and asks for a life: gift_life 1 with isrequest true.
		Dictionary<string, object> oSent = Assert.Single(FacebookStandIn.SentRequests);
		Assert.Equal(new[] { "300000000000003" }, ((List<string>)oSent["to"]).ToArray());
		Assert.Contains("\"gift_life\":1", (string)oSent["data"]);
		Assert.Contains("\"isrequest\":true", (string)oSent["data"]);
		Assert.Empty(EngineHost.Exceptions);
	});

	[Fact]
	public void AcceptingAGiftInTheInboxGivesItAndDeletesTheRequest() => TestGame.InNewWorld(() =>
	{
		ForgetCloudSave(Me);
		FacebookStandIn.AddFriend("400000000000001", "Eve Fox");
		// A request carrying 25 coins, which the inbox should show as one row with the given
		// message.
		FacebookStandIn.AddRequest("400000000000001", "Coins for you", "{\"gift_coins\":25}");
		ConnectAndOpenMap();
		// The badge counts unread requests: one here.
		Assert.True(TestGame.RunUntil(() => Label("AppRequestsButton/Badge/Count") != null, 5f), "no badge");
		Assert.Equal("1", Label("AppRequestsButton/Badge/Count").text);
		int nCoins = Coins();

		TestGame.Tap("AppRequestsButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("AppRequests(Clone)/Grid/AppRequestRow(Clone)/AcceptButton") != null, 5f));
		Assert.Equal("Coins for you", Label("AppRequests(Clone)/Grid/AppRequestRow(Clone)/Message").text);
		TestGame.Tap("AppRequests(Clone)/Grid/AppRequestRow(Clone)/AcceptButton");

		Assert.Equal(nCoins + 25, Coins());
		Assert.True(TestGame.RunUntil(() => FacebookStandIn.Requests.Count == 0, 3f), "the request was not deleted");
		// The accepted row leaves the inbox list.
		Assert.Null(EngineHost.Find("AppRequestRow(Clone)"));
		Assert.Empty(EngineHost.Exceptions);
	});

	[Fact]
	public void AFriendsAskForALifeIsAnsweredWithTheGift() => TestGame.InNewWorld(() =>
	{
		FacebookStandIn.AddFriend("400000000000002", "Gil Hart");
		// A friend's ask for a life: gift_life 1 with isrequest true.
		FacebookStandIn.AddRequest("400000000000002", "A life please?", "{\"gift_life\":1,\"isrequest\":true}");
		ConnectAndOpenMap();
		int nLives = Game.Get.progressTracking.life.lives;

		TestGame.Tap("AppRequestsButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("AppRequestRow(Clone)/AcceptButton") != null, 5f));
		TestGame.Tap("AppRequestRow(Clone)/AcceptButton");

		// Accepting sends a reply to the asker with the same gift and isrequest false.
		Dictionary<string, object> oSent = Assert.Single(FacebookStandIn.SentRequests);
		Assert.Equal(new[] { "400000000000002" }, ((List<string>)oSent["to"]).ToArray());
		Assert.Contains("\"gift_life\":1", (string)oSent["data"]);
		Assert.Contains("\"isrequest\":false", (string)oSent["data"]);
		// Answering an ask gives a life away and must not add one to the player.
		Assert.Equal(nLives, Game.Get.progressTracking.life.lives);
		Assert.True(TestGame.RunUntil(() => FacebookStandIn.Requests.Count == 0, 3f));
		Assert.Empty(EngineHost.Exceptions);
	});

	[Fact]
	public void TheFirstFacebookLoginGivesTheRewardCoinsThroughTheGiftPopup() => TestGame.InNewWorld(() =>
	{
		// Without a cloud save, this connect counts as the first Facebook login.
		ForgetCloudSave(Me);
		TestGame.Boot();
		// Coins are read after boot but before the connect, so the reward is the only change.
		int nCoins = Coins();
		TestGame.Tap("FacebookButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("GiftCollect(Clone)/Collect/DoneButton") != null, 5f), "no reward popup");

		Assert.Equal(Localization.Get("#Login_Reward_Title"), Label("GiftCollect(Clone)/Title").text);
		Assert.Equal("x100", Label("GiftCollect(Clone)/Collect/Display/GiftItem(Clone)/Quantity").text);
		// The 100 coins are added while the popup is still showing.
		Assert.Equal(nCoins + 100, Coins());
		// The flag is true while the reward popup shows and false once it is closed.
		Assert.True(Login.m_DisplayingLoginReward);
		TestGame.Tap("DoneButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("GiftCollect(Clone)") == null, 3f));
		Assert.False(Login.m_DisplayingLoginReward);
		// The reward is marked as received in the user data.
		Assert.True(zCurrentUser.instance.getBool("HasReceivedLoginReward"));
		Assert.Empty(EngineHost.Exceptions);
	});

	//// Puzzle sharing ////

	[Fact]
	public void FailingOnTheLastLifeAsksFriendsToBeatTheLevel() => TestGame.InNewWorld(() =>
	{
		FacebookStandIn.AddFriend("700000000000001", "Kim Lane");
		SeedCloudSave(Me, "{\"StarCountPerLevel\":\"3\"}");
		ConnectAndOpenMap();
		ProgressTracking.Life oLife = Game.Get.progressTracking.life;
		// Lives are brought down to one, so failing this level leaves none.
		while (oLife.lives > 1)
			oLife.LostLife("test");
		// Node01/2 opens the level after the one passed in the seeded save.
		TestGame.Tap("Node01/2/Button");
		TestGame.Tap("PreGame(Clone)/PreGame/PlayButton");
		// The level counts as open only once the puzzle is initialised, has its moves counter and
		// has potential matches computed.
		Assert.True(TestGame.RunUntil(() => Puzzle.get != null && Puzzle.get.PuzzleInitialized && Puzzle.get.movesEvent != null
			&& Puzzle.get.MatchThree_GetBoardAnalyzer().ArePotentialMatchesReady(), 15f), "the level did not open");
		// The puzzle sharing HUD does not show in the player's own level.
		Assert.Null(EngineHost.Find("GameHUD(Clone)/PuzzleSharing"));
		MakeLastMove(Puzzle.get);
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("OutOfMoves(Clone)/QuitButton") != null, 10f), "not out of moves");
		TestGame.Tap("OutOfMoves(Clone)/QuitButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("Fail(Clone)/Fail/CloseButton") != null, 10f), "no fail popup");
		TestGame.Tap("Fail(Clone)/Fail/CloseButton");
		// After the fail popup closes, the help offer comes because the last life is gone.
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("PuzzleSharingRequestHelp(Clone)/RequestHelpButton") != null, 5f), "no help offered");
		TestGame.Tap("PuzzleSharingRequestHelp(Clone)/RequestHelpButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("AskFriends(Clone)/SendAllButton") != null, 5f), "no friends to ask");
		TestGame.Tap("AskFriends(Clone)/SendAllButton");

		Dictionary<string, object> oSent = Assert.Single(FacebookStandIn.SentRequests);
		Assert.Equal(new[] { "700000000000001" }, ((List<string>)oSent["to"]).ToArray());
		// The request names the failed level, 2, and is an ask (isrequest true).
		Assert.Contains("\"gift_beatpuzzle\":2", (string)oSent["data"]);
		Assert.Contains("\"isrequest\":true", (string)oSent["data"]);
		Assert.True(TestGame.RunUntil(() => Game.Get.gameState == Game.eStates.map, 10f), "the map did not come back");
	});

	/// <summary>Leaves the puzzle one move and makes a swap that matches.</summary>
	static void MakeLastMove(Puzzle oPuzzle)
	{
		// Sets moves left to exactly one: with 12 left, AddMoves gets 1 − 12 = −11.
		oPuzzle.movesEvent.AddMoves(1 - oPuzzle.movesEvent.movesLeft);
		MatchThree.CBoardAnalyzer oAnalyzer = oPuzzle.MatchThree_GetBoardAnalyzer();
		// Picks the first piece whose right-hand neighbour holds a piece and whose swap makes a
		// match; the type pattern also rejects a null spot. First throws if the board has no such
		// pair.
		BoardSpot oSpot = oPuzzle.board.First(bs => bs.puzzlePiece != null && oPuzzle.GetBoardSpot(bs.coordinates.col + 1, bs.coordinates.row) is BoardSpot r
			&& r.puzzlePiece != null && oAnalyzer.HasMove(bs.coordinates, r.coordinates, null));
		TestGame.DragCells(oSpot.coordinates, new CRPair(oSpot.coordinates.col + 1, oSpot.coordinates.row));
	}

	[Fact]
	public void HelpingAFriendPlaysTheirLevelAndSendsTheWin() => TestGame.InNewWorld(() =>
	{
		FacebookStandIn.AddFriend("500000000000001", "Hal Ives");
		// A friend's ask for help with level 2.
		FacebookStandIn.AddRequest("500000000000001", "Help me", "{\"gift_beatpuzzle\":2,\"isrequest\":true}");
		ConnectAndOpenMap();

		TestGame.Tap("PuzzleSharingButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("PuzzleSharingRequestRow(Clone)/PlaySharedPuzzleButton") != null, 5f));
		// The row builds the asking friend's figure; its head's user must be that friend.
		FriendBuilder oHead = EngineHost.Find("PuzzleSharingRequestRow(Clone)/Friend").GetComponent<FriendBuilder>();
		Assert.True(TestGame.RunUntil(() => oHead.body != null, 2f), "no friend built");
		Assert.Equal("500000000000001", oHead.body.headBase.m_User.getString(zUser.data.FacebookId));
		TestGame.Tap("PuzzleSharingRequestRow(Clone)/PlaySharedPuzzleButton");
		Assert.True(TestGame.RunUntil(() => Puzzle.get != null && Puzzle.get.PuzzleInitialized && Puzzle.get.movesEvent != null
			&& Puzzle.get.MatchThree_GetBoardAnalyzer().ArePotentialMatchesReady(), 15f), "the shared puzzle did not start");
		PuzzleContext oContext = Game.Get.puzzleContext;
		// The level runs in puzzle sharing mode with its own HUD, on the level path the game
		// computes for 1, for the friend Hal.
		Assert.True(oContext.puzzleSharing);
		Assert.NotNull(EngineHost.Find("GameHUD(Clone)/PuzzleSharing"));
		Assert.Equal(Game.Get.puzzleLevelGame.CalcPuzzleLevelPath(1), oContext.activeCustomLevelInfo.levelPath);
		Assert.Equal("Hal", PuzzleSharingManager.get.currentFriend.getString(zUser.data.FirstName));

		// The level is won with its last move.
		Puzzle.get.progressEvent.forceSuccess = true;
		MakeLastMove(Puzzle.get);
		// The win popup can take up to 40 seconds to come.
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("PuzzleSharingPostGameWin(Clone)/SendHelpButton") != null, 40f), "no win popup");
		int nCoins = Coins();
		TestGame.Tap("PuzzleSharingPostGameWin(Clone)/SendHelpButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("GiftCollect(Clone)/Collect/DoneButton") != null, 5f), "no reward");
		// Sending help rewards 20 coins, shown through the gift popup.
		Assert.Equal(nCoins + 20, Coins());
		TestGame.Tap("DoneButton");
		Assert.True(TestGame.RunUntil(() => Game.Get.gameState == Game.eStates.map, 10f), "the map did not come back");

		// The reply is a cloud message from the player to the friend, not a Facebook request.
		Dictionary<string, object> oMessage = TestGame.Server.Parse.Rows("Messages").Last(r => (string)r["to"] == "500000000000001");
		Assert.Equal(Me, oMessage["from"]);
		// The number comes back from the server rows as a long, so it is compared as 2L.
		Assert.Equal(2L, ((Dictionary<string, object>)oMessage["data"])["gift_beatpuzzle"]);
		Assert.Equal(false, ((Dictionary<string, object>)oMessage["data"])["isrequest"]);
		// The player's help count goes from 0 to 1, and the friend's ask leaves the inbox.
		Assert.Equal(1, zCurrentUser.instance.getInt("PuzzleSharingHelpCount"));
		Assert.True(TestGame.RunUntil(() => FacebookStandIn.Requests.Count == 0, 3f), "the request stayed in the inbox");
	});

	/// <summary>
	/// Case (0, 1): the help is for the next level, nLast + 1, which becomes passed. Case (1, 0):
	/// the help is for nLast + 2, so nothing is passed.
	/// </summary>
	[Theory]
	[InlineData(0, 1)]
	[InlineData(1, 0)]
	public void HelpReceivedPassesOnlyTheLevelThePlayerIsOn(int nLevelsAhead, int nPassed) => TestGame.InNewWorld(() =>
	{
		FacebookStandIn.AddFriend("600000000000001", "Ivy Jones");
		ConnectAndOpenMap();
		int nLast = zFriendFlixUser.lastCompletedLevel;
		// A cloud message as a friend would write it; Add returns the row's objectId, used below
		// to find the same row.
		string sId = TestGame.Server.Parse.Add("Messages", new Dictionary<string, object> {
			{ "to", Me }, { "from", "600000000000001" }, { "name", "Ivy Jones" }, { "message", "I beat it" },
			{ "date", System.DateTime.UtcNow.ToString(FBUtil.GetDateFormat()) },
			{ "data", new Dictionary<string, object> { { "gift_beatpuzzle", nLast + 1 + nLevelsAhead }, { "isrequest", false } } } });

		TestGame.Tap("PuzzleSharingButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("PuzzleSharingHelpRow(Clone)/AcceptHelpButton") != null, 5f));
		TestGame.Tap("PuzzleSharingHelpRow(Clone)/AcceptHelpButton");

		// Accepting passes at most the level the player is on.
		Assert.Equal(nLast + nPassed, zFriendFlixUser.lastCompletedLevel);
		// Accepting marks the message as read by adding a read field to its row.
		Assert.True(TestGame.RunUntil(() => TestGame.Server.Parse.Rows("Messages").Single(r => (string)r["objectId"] == sId).ContainsKey("read"), 3f));
		Assert.Empty(EngineHost.Exceptions);
	});

	[Fact]
	public void AcceptingOneFriendsPuzzleHelpLeavesTheOtherInTheInbox() => TestGame.InNewWorld(() =>
	{
		FacebookStandIn.AddFriend("400000000000003", "Ann Lee");
		FacebookStandIn.AddFriend("400000000000004", "Bob Kim");
		// Two friends ask for help with the same level, so the inbox holds two help rows.
		FacebookStandIn.AddRequest("400000000000003", "Help", "{\"gift_beatpuzzle\":99}");
		FacebookStandIn.AddRequest("400000000000004", "Help", "{\"gift_beatpuzzle\":99}");
		ConnectAndOpenMap();

		TestGame.Tap("AppRequestsButton");
		Assert.True(TestGame.RunUntil(() => EngineHost.Find("PuzzleSharingHelpRow(Clone)/AcceptHelpButton") != null, 5f));
		TestGame.Tap("PuzzleSharingHelpRow(Clone)/AcceptHelpButton");

		// Waits for the first deletion, then plays one more second so that a late second deletion
		// would show before the count is checked.
		Assert.True(TestGame.RunUntil(() => FacebookStandIn.Requests.Count < 2, 3f), "the request was not deleted");
		TestGame.Run(1f);
		Assert.Single(FacebookStandIn.Requests);
		Assert.Empty(EngineHost.Exceptions);
	});
}
