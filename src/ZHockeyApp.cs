/*
 * Saves an unhandled exception as a JSON table in a file under the persistent data path, and on
 * the next launch ProcessLogs reads that file back, deletes it and exposes its fields through the
 * Crash* properties. ProcessLogs must run first, since it subscribes the handler and records the
 * session start the handler measures from. A count of consecutive crashed launches is kept in
 * LocalSaveData and reset by any launch that finds no crash table.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// Crash reporting. An unhandled exception is written to a crash file; the next launch reads it
/// back (DidCrash and the Crash* details) for Analytics. Three crashed launches in a row mark the
/// game corrupt.
/// </summary>
public static class ZHockeyApp
{
	private const string CRASH_FILE = "crashlog.json";
	private const int CORRUPT_CRASH_COUNT = 3;

	private static bool ms_bRegistered;
	private static float ms_fSessionStart;

	public static string LanguageCode { get; set; }
	public static bool ExceptionLogging { get; set; } = true;

	public static bool HasProcessedLogs { get; private set; }
	public static bool DidCrash { get; private set; }
	public static bool IsGameCorrupt { get; private set; }
	public static float CrashSessionLength { get; private set; }
	public static string CrashReason { get; private set; }
	public static string CrashAppState { get; private set; }
	public static string CrashLastHeaderLine { get; private set; }
	public static string CrashVersion { get; private set; }

	static string CrashFile { get { return Path.Combine(Application.persistentDataPath, CRASH_FILE); } }

	/// <summary>
	/// Reads the last session's crash file and starts watching this session. Runs once.
	/// </summary>
	public static void ProcessLogs()
	{
		// Without this guard a second call would add the handler again and count the same crash a
		// second time.
		if (ms_bRegistered)
			return;
		ms_bRegistered = true;
		ms_fSessionStart = Time.realtimeSinceStartup;
		AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

		byte[] aData;
		Hashtable oCrash = null;
		// A null return from ReadFileBytes is treated as success; a missing file, or text that
		// does not decode to a table, leaves oCrash null.
		if (ZFileUtils.ReadFileBytes(CrashFile, out aData) == null && aData != null)
			oCrash = ZMiniJSON.Decode(System.Text.Encoding.UTF8.GetString(aData)) as Hashtable;
		// Deleted whether or not it was read, so each crash is reported on one launch only.
		ZFileUtils.DeleteFile(CrashFile);
		if (oCrash != null)
		{
			DidCrash = true;
			CrashReason = oCrash.ExtractValue("reason", string.Empty);
			CrashAppState = oCrash.ExtractValue("state", string.Empty);
			CrashLastHeaderLine = oCrash.ExtractValue("header", string.Empty);
			CrashVersion = oCrash.ExtractValue("version", string.Empty);
			CrashSessionLength = oCrash.ExtractValue("length", 0f);
		}
		// Example: a stored count of 2 plus a crash table found now gives 3, which reaches
		// CORRUPT_CRASH_COUNT.
		int nCrashesInRow = DidCrash ? LocalSaveData.getInt("CrashesInRow", 0) + 1 : 0;
		LocalSaveData.setInt("CrashesInRow", nCrashesInRow);
		IsGameCorrupt = nCrashesInRow >= CORRUPT_CRASH_COUNT;
		HasProcessedLogs = true;
	}

	static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
	{
		// With logging off no file is written, so the next launch counts as clean and resets the
		// streak.
		if (!ExceptionLogging)
			return;
		Exception ex = e.ExceptionObject as Exception;
		string sText = ex != null ? ex.ToString() : Convert.ToString(e.ExceptionObject);
		Hashtable oCrash = new Hashtable();
		oCrash["reason"] = ex != null ? ex.GetType().Name + ": " + ex.Message : sText;
		oCrash["header"] = sText.Split('\n')[0].Trim();
		oCrash["state"] = Game.Get != null ? Game.Get.currentLocation : "boot";
		oCrash["version"] = zApplication.getVersion();
		oCrash["language"] = LanguageCode;
		// Read back on the next launch as CrashSessionLength.
		oCrash["length"] = zApplication.AppTime - ms_fSessionStart;
		ZFileUtils.SaveFile(CrashFile, System.Text.Encoding.UTF8.GetBytes(ZMiniJSON.Encode(oCrash)));
	}
}
