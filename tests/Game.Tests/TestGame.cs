using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using StandIn;
using StandIn.Services;
using UnityEngine;
using Xunit;

// The services stand-in is one per process and the engine runs one world at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Boots the game as the Player does (the services stand-in at the URL of the game's setting, the boot prefab
/// on the engine stand-in) and runs its frames at the pace of a real screen, so network answers can come.
/// </summary>
static class TestGame
{
	public static readonly string Root = FindRoot();

	/// <summary>The services stand-in, shared by every world of the process.</summary>
	public static ServicesServer Server
	{
		get
		{
			lock (typeof(AppDomain))
			{
				ServicesServer server = (ServicesServer)AppDomain.CurrentDomain.GetData("services-stand-in");
				if (server == null)
				{
					string settings = File.ReadAllText(Path.Combine(Root, "src", "Resources", "Settings", "Services.json"));
					server = new ServicesServer(System.Text.Json.JsonDocument.Parse(settings).RootElement.GetProperty("BaseUrl").GetString());
					server.Start();
					AppDomain.CurrentDomain.SetData("services-stand-in", server);
				}
				// The billing stand-in of this world signs with its own key.
				server.Iap.StorePublicKey = StandIn.Billing.GooglePlayBilling.PublicKey;
				return server;
			}
		}
	}

	/// <summary>
	/// Runs a test's body in a world of its own: the game, the engine stand-in and the vendor stand-ins are loaded
	/// afresh, so no static of an earlier test's game is left, as when the engine starts the game anew. The body
	/// may capture the test's parameters (numbers, strings, enums) and the test object, nothing else.
	/// </summary>
	public static void InNewWorld(Action body)
	{
		WorldContext world = new WorldContext();
		Assembly tests = world.LoadFromAssemblyPath(typeof(TestGame).Assembly.Location);
		MethodInfo method = (MethodInfo)tests.ManifestModule.ResolveMethod(body.Method.MetadataToken);
		object target = null;
		if (body.Target != null)
		{
			Type type = method.DeclaringType;
			FieldInfo singleton = type.GetField("<>9", BindingFlags.Static | BindingFlags.Public);
			target = singleton != null ? singleton.GetValue(null) : Activator.CreateInstance(type);
			foreach (FieldInfo field in body.Target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				object value = field.GetValue(body.Target);
				FieldInfo copy = type.GetField(field.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (value != null && copy.FieldType.IsEnum)
					value = Enum.ToObject(copy.FieldType, Convert.ToInt64(value));
				else if (value != null && field.FieldType == typeof(TestGame).Assembly.GetType(field.FieldType.FullName))
					value = Activator.CreateInstance(copy.FieldType);
				copy.SetValue(target, value);
			}
		}
		try
		{
			method.Invoke(target, null);
		}
		catch (TargetInvocationException e)
		{
			System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
		}
	}

	/// <summary>Loads the tests, the game and the stand-ins of the engine and vendors anew; the rest is shared.</summary>
	class WorldContext : AssemblyLoadContext
	{
		static readonly string[] ms_Fresh = { "Game", "Game.Tests", "UnityEngine", "Plugins" };

		protected override Assembly Load(AssemblyName name)
		{
			string path = Path.Combine(Path.GetDirectoryName(typeof(TestGame).Assembly.Location), name.Name + ".dll");
			return Array.IndexOf(ms_Fresh, name.Name) >= 0 ? LoadFromAssemblyPath(path) : null;
		}
	}

	/// <summary>
	/// A new world on a new data folder (or on the given one, to start the same device again), with the boot prefab
	/// instantiated and run until the title screen. The player has a face of their own unless bWithoutFace, as the
	/// chef's first cinema gives it; without one, level 1 plays that cinema first.
	/// </summary>
	public static void Boot(string dataFolder = null, bool bWithoutFace = false)
	{
		ServicesServer server = Server;
		string data = dataFolder ?? Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		EngineHost.Reset(Path.Combine(Root, "src", "Resources"), data);
		UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Boot")).name = "Boot";
		Assert.True(RunUntil(() => EngineHost.Find("PlayButton") != null, 20f), "the title screen did not come");
		if (!bWithoutFace)
			zCurrentUser.instance.setString("GuestHeadName", "GuestMale01");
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

	/// <summary>A finger dragged from one cell of the open puzzle's board to another.</summary>
	public static void DragCells(CRPair from, CRPair to)
	{
		EngineHost.Drag(CellOnScreen(from), CellOnScreen(to));
	}

	/// <summary>The board's plainest move, a three-match.</summary>
	/// <summary>Leaves the puzzle one move, to lose: no cascade that it sets off reaches the first star.</summary>
	public static void LeaveOneLosingMove(Puzzle puzzle)
	{
		puzzle.movesEvent.AddMoves(1 - puzzle.movesEvent.movesLeft);
		puzzle.puzzleLevelData.puzzleLevel.m_StarScores[0] = 1000000;
	}

	public static MatchThree.CBoardAnalyzer.CPotentialMatch PlainMove(Puzzle puzzle)
	{
		return puzzle.MatchThree_GetBoardAnalyzer().GetPotentialMatches().OrderBy(m => m.m_pBlock.m_pCoords.Count).First();
	}

	static Vector2 CellOnScreen(CRPair cr)
	{
		Puzzle puzzle = Puzzle.get;
		Camera cam = puzzle.m_PuzzleCamera != null ? puzzle.m_PuzzleCamera : Camera.main;
		Vector3 screen = cam.WorldToScreenPoint(puzzle.transform.TransformPoint(puzzle.CalcPos(cr)));
		return new Vector2(screen.x, screen.y);
	}

	static string FindRoot([System.Runtime.CompilerServices.CallerFilePath] string sourceFile = null)
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(sourceFile), "..", ".."));
	}
}
