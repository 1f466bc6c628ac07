using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.Unity;
using StandIn;
using StandIn.Services;
using Wellezo.Dravalin.Services.Common;
using Wellezo.Dravalin.Services.EOS;
using Wellezo.Dravalin.Services.Log;
using Xunit;

/// <summary>
/// The maker's services as the game uses them: sign-in (anonymous and Facebook), tracking,
/// logging, experiments and email contacts, through the packages zpackages builds at boot.
/// </summary>
public class ServicesTests
{
	/// <summary>
	/// Resolved through TestGame on each read, so all worlds get the same server. It is created
	/// once per process, so its recorded requests and accounts build up from test to test.
	/// </summary>
	static ServicesServer Server { get { return TestGame.Server; } }

	/// <summary>
	/// The track calls of one account, of one kind ("count", "visit", ...).
	/// </summary>
	static TrackRoutes.TrackCall[] Calls(string zid, string eventType)
	{
		// Filtering on the zid field keeps only this account's calls out of everything the shared
		// server recorded for that event type.
		return Server.Track.CallsOf(eventType).FindAll(c => c.Field("zid") == zid).ToArray();
	}

	static int Counts(string zid, string counter, string kingdom)
	{
		// Counts the "count" calls by counter and kingdom; for example, a session start is counter
		// "session" with kingdom "started".
		return Calls(zid, "count").Count(c => c.Field("counter") == counter && c.Field("kingdom") == kingdom);
	}

	static string SignedInZid()
	{
		string zid = null;
		// The lambda stores the zid as a side effect, so the value that ended the wait is the one
		// returned; the assert fails after 15 s of frames without one.
		Assert.True(TestGame.RunUntil(() => (zid = zdkinit.GetPrimaryZid()) != null, 15f), "the device did not sign in");
		return zid;
	}

	static string NewDevice()
	{
		// Returns a fresh folder on each call. Passing the same path to two Boot calls restarts
		// the same device with its saved data.
		return Path.Combine(Path.GetTempPath(), "game-tests", System.Guid.NewGuid().ToString("N"));
	}

	[Fact]
	public void TheStartSignsInTheDeviceAndTracksTheSession() => TestGame.InNewWorld(() =>
	{
		TestGame.Boot();
		string zid = SignedInZid();

		Assert.True(TestGame.RunUntil(() => Counts(zid, "session", "started") == 1, 10f), "the session start was not tracked");
		Assert.Equal(((int)Snid.Anonymous).ToString(), Server.Auth.Find(zid).Snid);
		Assert.Equal(zid, zdkinit.GetSession().Zid.ToString());
		Assert.Single(Calls(zid, "visit"));
		// The calls go out together, not one request each.
		Assert.True(Server.ReceivedAt("track/logMulti").Count(r => r.Zid == zid) < Server.Track.Calls.FindAll(c => c.Field("zid") == zid).Count);
		Assert.Empty(EngineHost.Exceptions);
	});

	[Fact]
	public void PausingTheGameSendsTheQueuedTrackCallsAtOnce() => TestGame.InNewWorld(() =>
	{
		TestGame.Boot();
		string zid = SignedInZid();
		Assert.True(TestGame.RunUntil(() => Counts(zid, "session", "started") == 1, 10f));

		// The next batch is 5 s away; the pause sends the session's end now.
		EngineHost.Pause(true);
		Assert.True(TestGame.RunUntil(() => Counts(zid, "session", "ended") == 1, 2f), "the session end waited for the next batch");
		Assert.Single(Calls(zid, "session"));
	});

	[Fact]
	public void TrackCallsStillQueuedWhenTheGameEndsAreSentOnTheNextStart()
	{
		string device = NewDevice();
		TestGame.InNewWorld(() =>
		{
			TestGame.Boot(device);
			string zid = SignedInZid();
			// Checked right after sign-in, before the first batch goes out, so the session start
			// is still queued on the device when this world ends.
			Assert.Equal(0, Counts(zid, "session", "started"));
		});
		TestGame.InNewWorld(() =>
		{
			TestGame.Boot(device);
			string zid = SignedInZid();
			// The first run's session start, kept on the device, and this run's own.
			Assert.True(TestGame.RunUntil(() => Counts(zid, "session", "started") == 2, 10f), "the stored calls were not sent");
		});
	}

	// The attribution client runs on live builds, which the start is (a store on the device, a release version).
	[Fact]
	public void ALiveBuildReportsItsInstallAndTheDaysVisitWithTheDevicesAdvertisingId() => TestGame.InNewWorld(() =>
	{
		TestGame.Boot();
		Assert.Equal(zApplication.BuildType.live, zApplication.instance.buildType);
		string sAdvertisingId = StandIn.Renrobex.GooglePlayAdvertisingIdClient.AdvertisingId;
		Dictionary<string, string>[] Sent() => Server.ReceivedAt("nanigans/mobile.php").Select(r => r.Query)
			.Where(q => q.GetValueOrDefault("nan_advert") == sAdvertisingId).ToArray();
		Assert.True(TestGame.RunUntil(() => Sent().Length == 2, 10f), "the install and the visit were not reported");
		// The order matters: the install report is expected first and the day's visit second.
		Assert.Equal(new[] { "install main", "visit dau" }, Sent().Select(q => q["type"] + " " + q["name"]));
		Assert.Equal(FB.AppId, Sent()[0]["fb_app_id"]);
		Assert.Equal(Analytics.customerID, Sent()[1]["user_id"]);
	});

	[Fact]
	public void AStartAfterTheServerLostTheAccountRegistersTheDeviceAgainAndLogsTheRefusal()
	{
		string device = NewDevice();
		TestGame.InNewWorld(() =>
		{
			TestGame.Boot(device);
			string zid = SignedInZid();
			// The account is removed from the shared server while the device keeps its saved data,
			// which sets up the refusal that the next start meets.
			Server.Auth.Accounts.RemoveAll(a => a.Zid == zid);
		});
		TestGame.InNewWorld(() =>
		{
			// Counted before Boot, so the plus one below is exactly the account this start
			// registers.
			int nAccounts = Server.Auth.Accounts.Count;
			TestGame.Boot(device);
			string zid = SignedInZid();

			Assert.Equal(nAccounts + 1, Server.Auth.Accounts.Count);
			Assert.NotNull(Server.Auth.Find(zid));
			Assert.True(TestGame.RunUntil(() => Calls(zid, "visit").Length > 0, 10f), "the new account was not tracked");
			// The refused token, an error of the services' client, reaches the log service.
			Assert.True(TestGame.RunUntil(() => Server.Log.Entries.ToArray().Any(e => e.Kind == "error" && e.Field("logName") == typeof(ServiceClient).FullName
				&& e.Field("message").Contains("issueToken answered 401")), 10f), "the error was not logged");
		});
	}

	[Fact]
	public void APerformanceMetricGoesToTheLogServiceInTheNextBatch() => TestGame.InNewWorld(() =>
	{
		TestGame.Boot();
		string zid = SignedInZid();

		zpackages.Log.Service.LogPerformance(new PerformanceMetricLevel { LevelId = "4", LoadTimeMS = "1250" });

		Assert.True(TestGame.RunUntil(() => Server.Log.Metrics.ToArray().Any(m => m.Kind == "level" && m.Field("levelId") == "4"), 10f));
		// Takes the latest request under the perf prefix; the full path must also carry the
		// anonymous network number and this client's id.
		ServiceRequest sent = Server.ReceivedAt("log/v1/app/" + zpackages.AppID + "/perf/").Last();
		Assert.Equal("log/v1/app/" + zpackages.AppID + "/perf/sn/" + (int)Snid.Anonymous + "/client/" + zdkinit.GetClientId() + "/metrics", sent.Path);
		Assert.Equal(zid, sent.Zid);
	});

	[Fact]
	public void ExperimentVariablesFromTheServerOverrideTheGameConfig() => TestGame.InNewWorld(() =>
	{
		// Set before Boot, so the fetch made at start already gets the assignment.
		Server.Eos.SetAssignment("login_reward", "B", new Dictionary<string, string> { { "LoginRewardCoins", "175" } });
		try
		{
			TestGame.Boot();
			Assert.True(TestGame.RunUntil(() => GameConfig.getValue("LoginRewardCoins", 0) == 175, 10f), "the experiment's value did not reach the config");
			// Kept for the next start, before its first fetch.
			Assert.Equal("{\"LoginRewardCoins\":\"175\"}", WelmeRa.PlayerPrefs.GetString("Experiments"));
		}
		finally
		{
			// Because the server outlives this world, the assignment is removed even when an
			// assert fails; otherwise later tests would boot with it.
			Server.Eos.Assignments.Clear();
		}
	});

	[Fact]
	public void EosAssignsAVariantAndTakesItsEventsForTheSignedInPlayer() => TestGame.InNewWorld(() =>
	{
		TestGame.Boot();
		string zid = SignedInZid();
		// Assigned to this zid only, which exists only after sign-in.
		Server.Eos.SetAssignment("board_size", "big", new Dictionary<string, string> { { "Rows", "9" } }, zid);

		AssignmentsResult result = null;
		// ContinueWith sets result when the task completes. RunUntil keeps stepping frames
		// meanwhile, so the request can be answered.
		zpackages.EOS.Service.Assignments(new[] { "board_size", "unknown" }, new Dictionary<string, string>(), null).ContinueWith(t => result = t.Result);
		Assert.True(TestGame.RunUntil(() => result != null, 5f));

		Assert.True(result.IsSuccessful);
		EOSAssignmentResult big = result.Assignments["board_size"];
		Assert.Equal("big", big.Variant);
		Assert.Equal("9", big.Variables["Rows"]);
		// An experiment without a variant for the player fails alone, not the whole call.
		Assert.False(result.Assignments["unknown"].IsSuccessful);

		zpackages.EOS.Service.LogEvents(new[] { new EOSEvent("board_size", EOSEventType.Result, big.Payload, null) }, null);
		// The event is matched by zid and by the exact payload the assignment returned.
		Assert.True(TestGame.RunUntil(() => Server.Eos.Events.ToArray().Any(e => (string)e["zid"] == zid && (string)e["eventPayload"] == big.Payload), 5f));
	});

	[Fact]
	public void ConnectingFacebookOnTheTitleScreenLinksItToTheDeviceAndAddsTheEmailContact() => TestGame.InNewWorld(() =>
	{
		TestGame.Boot();
		string zid = SignedInZid();

		TestGame.Tap("FacebookButton");

		string email = (string)FacebookStandIn.Nodes[FacebookStandIn.UserId]["email"];
		string fbZid = null;
		Assert.True(TestGame.RunUntil(() => zdkinit.GetSession().SnId == Snid.Facebook, 10f), "the game did not take the Facebook session");
		// Read only after the session has switched to Facebook, because the Facebook account has a
		// zid of its own.
		fbZid = zdkinit.GetSession().Zid.ToString();
		// KeyValuePair compares both key and value, so this needs the exact zid and email pair.
		Assert.True(TestGame.RunUntil(() => Server.Email.Contacts.ToArray().Contains(new KeyValuePair<string, string>(fbZid, email)), 5f), "no email contact was added");
		AuthRoutes.Account fb = Server.Auth.Find(fbZid);
		// A link is stored as the network number, a colon, then the Facebook user id.
		Assert.Contains((int)Snid.Facebook + ":" + FacebookStandIn.UserId, fb.Links);
		Assert.Contains(zid, fb.Linked);
		// Both accounts are one player.
		Assert.Equal(Server.Auth.Find(zid).Pid, fb.Pid);
	});
}
