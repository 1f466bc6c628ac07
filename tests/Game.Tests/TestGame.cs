using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using StandIn;
using StandIn.Services;
using UnityEngine;
using Xunit;

// The game, the engine stand-in and the services stand-in are one world per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Boots the game as the Player does (the services stand-in at the URL of the game's setting, the boot prefab
/// on the engine stand-in) and runs its frames at the pace of a real screen, so network answers can come.
/// </summary>
static class TestGame
{
	public static readonly string Root = FindRoot();
	static ServicesServer ms_Server;

	public static ServicesServer Server
	{
		get
		{
			if (ms_Server == null)
			{
				string settings = File.ReadAllText(Path.Combine(Root, "src", "Resources", "Settings", "Services.json"));
				ms_Server = new ServicesServer(System.Text.Json.JsonDocument.Parse(settings).RootElement.GetProperty("BaseUrl").GetString());
				ms_Server.Iap.StorePublicKey = StandIn.Billing.GooglePlayBilling.PublicKey;
				ms_Server.Start();
			}
			return ms_Server;
		}
	}

	/// <summary>A new world on a new data folder, with the boot prefab instantiated and run until the title screen.</summary>
	public static void Boot()
	{
		ServicesServer server = Server;
		string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		EngineHost.Reset(Path.Combine(Root, "src", "Resources"), data);
		UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Boot")).name = "Boot";
		Assert.True(RunUntil(() => EngineHost.Find("PlayButton") != null, 20f), "the title screen did not come");
	}

	/// <summary>Runs frames until done() holds or the seconds pass; true when done() held.</summary>
	public static bool RunUntil(Func<bool> done, float seconds)
	{
		Stopwatch clock = Stopwatch.StartNew();
		for (int frame = 1; frame * EngineHost.FrameStep <= seconds; frame++)
		{
			if (done())
				return true;
			EngineHost.Step();
			int ahead = (int)(frame * EngineHost.FrameStep * 1000f - clock.ElapsedMilliseconds);
			if (ahead > 0)
				Thread.Sleep(ahead);
		}
		return done();
	}

	public static void Run(float seconds)
	{
		RunUntil(() => false, seconds);
	}

	/// <summary>A tap on the active object of that name or path, then a second of frames.</summary>
	public static void Tap(string nameOrPath)
	{
		GameObject target = EngineHost.Find(nameOrPath);
		Assert.True(target != null, "nothing active named " + nameOrPath);
		EngineHost.Tap(target);
		Run(1f);
	}

	static string FindRoot()
	{
		string dir = AppContext.BaseDirectory;
		while (dir != null && !File.Exists(Path.Combine(dir, "Game.sln")))
			dir = Path.GetDirectoryName(dir);
		return dir;
	}
}
