// The Player: does the engine's part and no more. It boots the game's first scene (the boot prefab
// src/Resources/Boot.json) on the engine stand-in, runs frames, and turns typed lines into a player's input.
using System;
using System.IO;
using System.Linq;
using StandIn;
using StandIn.Services;
using UnityEngine;

static class Program
{
	const string Help = "commands: tap <object name or path> | drag <row> <col> <row> <col> | drag <from object> <to object> | frames <n> | wait <seconds> | "
		+ "screen [filter] | board | pause | resume | quit";

	static int Main(string[] args)
	{
		string root = FindRoot();
		string dataDir = Path.Combine(root, "example", "Player", "data");
		// The stand-in for the maker's servers, at the URL the game's services setting names.
		string settings = File.ReadAllText(Path.Combine(root, "src", "Resources", "Settings", "Services.json"));
		ServicesServer server = new ServicesServer(System.Text.Json.JsonDocument.Parse(settings).RootElement.GetProperty("BaseUrl").GetString());
		// The server checks receipts against the billing stand-in's signing key; nothing here makes a purchase pay.
		server.Iap.StorePublicKey = StandIn.Billing.GooglePlayBilling.PublicKey;
		// The stand-ins start from the seed files beside them; the server keeps its accounts and cloud rows apart from the device's data.
		server.LoadSeeds(Path.Combine(root, "stubs", "Services"));
		server.KeepState(Path.Combine(root, "example", "Player", "services"));
		Facebook.Unity.FacebookStandIn.Seed(File.ReadAllText(Path.Combine(root, "stubs", "Plugins", "Facebook", "FacebookSeed.json")));
		Prime31.EtceteraAndroid.ChosenImagePath = Path.Combine(root, "stubs", "Plugins", "Prime31", "Gallery", "Blank.png");
		server.Start();
		EngineHost.Reset(Path.Combine(root, "src", "Resources"), dataDir);
		UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Boot")).name = "Boot";
		RunFor(3f);
		Console.WriteLine("[player] booted; " + Help);

		string line;
		while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
		{
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				continue;
			try
			{
				if (!Run(words))
					break;
			}
			catch (Exception e)
			{
				Console.WriteLine("[player] " + e.Message);
			}
		}
		EngineHost.Quit();
		server.Stop();
		return 0;
	}

	static bool Run(string[] words)
	{
		switch (words[0])
		{
			case "tap":
				GameObject target = FindOnScreen(string.Join(" ", words.Skip(1)));
				if (target == null)
				{
					Console.WriteLine("[player] nothing active named " + string.Join(" ", words.Skip(1)));
					return true;
				}
				EngineHost.Tap(target);
				RunFor(1f);
				return true;
			case "drag":
				if (words.Length == 3)
				{
					// A finger dragged from one object to another, e.g. across a scratcher card.
					EngineHost.Drag(ObjectOnScreen(words[1]), ObjectOnScreen(words[2]));
					RunFor(1f);
					return true;
				}
				int[] cells = words.Skip(1).Select(int.Parse).ToArray();
				EngineHost.Drag(CellOnScreen(cells[0], cells[1]), CellOnScreen(cells[2], cells[3]));
				RunFor(2f);
				return true;
			case "frames":
				RunFor(int.Parse(words[1]) * EngineHost.FrameStep);
				return true;
			case "wait":
				RunFor(float.Parse(words[1]));
				return true;
			case "screen":
				string filter = words.Length > 1 ? words[1] : null;
				foreach (GameObject go in EngineHost.AllObjects(false))
				{
					string path = PathOf(go.transform);
					if (filter == null || path.Contains(filter))
					{
						UILabel label = go.GetComponent<UILabel>();
						UIWidget widget = go.GetComponent<UIWidget>();
						Console.WriteLine("  " + path + (label != null ? "  \"" + label.text + "\"" : "") + (widget != null && widget.alpha == 0f ? "  (hidden)" : ""));
					}
				}
				return true;
			case "board":
				PrintBoard();
				return true;
			case "pause":
				EngineHost.Pause(true);
				return true;
			case "resume":
				EngineHost.Pause(false);
				return true;
			case "quit":
				return false;
			default:
				Console.WriteLine("[player] " + Help);
				return true;
		}
	}

	// An active object by name or path; "path#n" is the n-th of the objects that `screen` lists under that path (the rows of a list).
	static GameObject FindOnScreen(string path)
	{
		int hash = path.LastIndexOf('#');
		if (hash < 0 || !int.TryParse(path.Substring(hash + 1), out int n))
			return EngineHost.Find(path);
		string tail = "/" + path.Substring(0, hash).TrimStart('/');
		return EngineHost.AllObjects(false).Where(go => ("/" + PathOf(go.transform)).EndsWith(tail)).Skip(n - 1).FirstOrDefault();
	}

	// The screen position of an object: where the frontmost camera that draws its layer shows it.
	static Vector2 ObjectOnScreen(string path)
	{
		GameObject go = EngineHost.Find(path);
		if (go == null)
			throw new InvalidOperationException("nothing active named " + path);
		Camera cam = Camera.allCameras.Where(c => (c.cullingMask & (1 << go.layer)) != 0).OrderByDescending(c => c.depth).FirstOrDefault() ?? Camera.main;
		Vector3 screen = cam.WorldToScreenPoint(go.transform.position);
		return new Vector2(screen.x, screen.y);
	}

	// The screen position of a board cell: where the engine's camera draws the piece standing on it.
	static Vector2 CellOnScreen(int row, int col)
	{
		Puzzle puzzle = Puzzle.get;
		if (puzzle == null)
			throw new InvalidOperationException("no puzzle is open");
		Camera cam = puzzle.m_PuzzleCamera != null ? puzzle.m_PuzzleCamera : Camera.main;
		Vector3 world = puzzle.transform.TransformPoint(puzzle.CalcPos(new CRPair(col, row)));
		Vector3 screen = cam.WorldToScreenPoint(world);
		return new Vector2(screen.x, screen.y);
	}

	// The open puzzle's board as the engine draws it, row 0 on top and column 0 on the left (the numbers of drag):
	// each cell's piece with the objects drawn on it (its special, a hint) and the cell's mods.
	static void PrintBoard()
	{
		Puzzle puzzle = Puzzle.get;
		if (puzzle == null || puzzle.board == null)
		{
			Console.WriteLine("[player] no puzzle is open");
			return;
		}
		bool tutorial = puzzle.board.Any(bs => bs.puzzlePiece != null && bs.puzzlePiece.selectionDisabled);
		string[,] cells = new string[puzzle.rows, puzzle.cols];
		for (int row = 0; row < puzzle.rows; row++)
			for (int col = 0; col < puzzle.cols; col++)
				cells[row, col] = Cell(puzzle.GetBoardSpot(col, row), tutorial);
		int[] width = Enumerable.Range(0, puzzle.cols).Select(col => Enumerable.Range(0, puzzle.rows).Max(row => cells[row, col].Length) + 2).ToArray();
		Console.WriteLine("[board] drag <row> <col> <row> <col>" + (tutorial ? "; the tutorial leaves only the pieces marked * selectable" : ""));
		Console.WriteLine("    " + string.Concat(Enumerable.Range(0, puzzle.cols).Select(col => col.ToString().PadRight(width[col]))));
		for (int row = 0; row < puzzle.rows; row++)
			Console.WriteLine(row.ToString().PadLeft(2) + "  " + string.Concat(Enumerable.Range(0, puzzle.cols).Select(col => cells[row, col].PadRight(width[col]))));
	}

	static string Cell(BoardSpot bs, bool tutorial)
	{
		if (bs == null || bs.offBoard)
			return ".";
		PuzzlePiece pp = bs.puzzlePiece;
		string text = pp == null ? "-" : (tutorial && !pp.selectionDisabled ? "*" : "") + pp.name.Replace("(Clone)", "")
			+ string.Concat(pp.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => "+" + t.name.Replace("(Clone)", "")));
		var mods = new (bool on, string name)[] { (bs.hasJelly, "jelly"), (bs.frosted, "frosting"), (bs.isInIceBlock, "ice"), (bs.steelBlocked, "steel"),
			(bs.hasBlocker, "blocker"), (bs.encased, "case"), (bs.hasPath, "path"), (bs.hasBasket, "basket"), (bs.isHidden, "hidden"),
			(bs.isBurning, "fire"), (bs.multiplyPiece, "x2"), (bs.isConveyorBelt, "belt"), (bs.isOnCake, "cake"), (bs.isCustomFilled, "filled") };
		string on = string.Join(",", mods.Where(m => m.on).Select(m => m.name));
		return on.Length > 0 ? text + "[" + on + "]" : text;
	}

	// Runs frames at the pace of a real screen, so that the network answers the game waits for can come.
	static void RunFor(float seconds)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		for (int frame = 1; frame * EngineHost.FrameStep <= seconds + 1e-4f; frame++)
		{
			EngineHost.Step();
			int ahead = (int)(frame * EngineHost.FrameStep * 1000f - clock.ElapsedMilliseconds);
			if (ahead > 0)
				System.Threading.Thread.Sleep(ahead);
		}
	}

	static string PathOf(Transform t)
	{
		return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
	}

	static string FindRoot([System.Runtime.CompilerServices.CallerFilePath] string sourceFile = null)
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(sourceFile), "..", ".."));
	}
}
