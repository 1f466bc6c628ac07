using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Downloaded content files (compressed, see ZCompression), kept under
/// persistentDataPath/AssetHandler/&lt;group&gt;/&lt;file&gt; and named by the key "group|file". Refresh asks
/// the CDN (ZAssetBundleSystem's CdnUrl) for its manifest, whose "files" lists "group/file", and
/// downloads each file not yet kept from CdnUrl + "content/group/file", one at a time; it looks for
/// files that came or went and raises AssetHandlerEvent; a FileTracker tells its owner which
/// keys of a group are new or gone since it last asked.
/// </summary>
public static class AssetHandler
{
	public class FileTracker
	{
		private string m_sGroup;
		private HashSet<string> m_Known = new HashSet<string>();

		public FileTracker(string sGroup)
		{
			m_sGroup = sGroup;
		}

		public List<string> Adds()
		{
			List<string> oAdds = GetFileKeys(m_sGroup).Where(k => !m_Known.Contains(k)).ToList();
			m_Known.UnionWith(oAdds);
			return oAdds;
		}

		public List<string> Removes()
		{
			HashSet<string> oCurrent = new HashSet<string>(GetFileKeys(m_sGroup));
			List<string> oRemoves = m_Known.Where(k => !oCurrent.Contains(k)).ToList();
			m_Known.ExceptWith(oRemoves);
			return oRemoves;
		}
	}

	public static bool SplunkEventReporting { get; set; }

	private static HashSet<string> ms_LastScan = new HashSet<string>();
	private static WWW ms_ManifestRequest;
	private static List<string> ms_Wanted = new List<string>();
	private static string ms_DownloadKey;
	private static WWW ms_Download;
	private static bool ms_bRegistered;

	static string Root { get { return Path.Combine(Application.persistentDataPath, "AssetHandler"); } }

	static string PathOf(string sKey)
	{
		string[] aParts = sKey.Split('|');
		return aParts.Length == 2 ? Path.Combine(Root, aParts[0], aParts[1]) : null;
	}

	public static string[] GetFileKeys(string sGroup)
	{
		string sDir = Path.Combine(Root, sGroup);
		if (!Directory.Exists(sDir))
			return new string[0];
		return Directory.GetFiles(sDir).Select(f => sGroup + "|" + Path.GetFileName(f)).OrderBy(k => k, StringComparer.Ordinal).ToArray();
	}

	/// <summary>
	/// The file's bytes; null when it is missing or unreadable.
	/// </summary>
	public static byte[] GetFile(string sKey)
	{
		string sPath = PathOf(sKey);
		byte[] aData;
		if (sPath == null || ZFileUtils.ReadFileBytes(sPath, out aData) != null)
			return null;
		return aData;
	}

	/// <summary>
	/// Stores a downloaded file under its key.
	/// </summary>
	public static bool SaveFile(string sKey, byte[] aData)
	{
		string sPath = PathOf(sKey);
		if (sPath == null || ZFileUtils.CreatePath(Path.GetDirectoryName(sPath)) != null)
			return false;
		bool bOk = ZFileUtils.SaveFile(sPath, aData) == null;
		Scan();
		return bOk;
	}

	public static void DeleteFile(string sKey)
	{
		string sPath = PathOf(sKey);
		if (sPath == null)
			return;
		string sError = ZFileUtils.DeleteFile(sPath);
		if (sError != null)
			Report(sError, sKey);
		Scan();
	}

	/// <summary>
	/// Looks at the stored files and asks the CDN for new ones.
	/// </summary>
	public static void Refresh()
	{
		Scan();
		string sCdnUrl = ZAssetBundleSystem.CdnUrl();
		if (ms_ManifestRequest != null || string.IsNullOrEmpty(sCdnUrl))
			return;
		if (!ms_bRegistered)
		{
			ms_bRegistered = true;
			ZProcessor.Register(Process);
		}
		ms_ManifestRequest = new WWW(sCdnUrl + "manifest");
	}

	/// <summary>
	/// Takes in the CDN's answers and starts the next download.
	/// </summary>
	static void Process()
	{
		if (ms_ManifestRequest != null && ms_ManifestRequest.isDone)
		{
			Hashtable oManifest = ms_ManifestRequest.error == null ? ZMiniJSON.Decode(ms_ManifestRequest.text) as Hashtable : null;
			ArrayList aFiles = oManifest != null ? oManifest["files"] as ArrayList : null;
			if (aFiles != null)
			{
				foreach (object o in aFiles)
				{
					string sKey = o.ToString().Replace('/', '|');
					if (GetFile(sKey) == null && sKey != ms_DownloadKey && !ms_Wanted.Contains(sKey))
						ms_Wanted.Add(sKey);
				}
			}
			else
				Report(ms_ManifestRequest.error ?? "bad_manifest", "manifest");
			ms_ManifestRequest = null;
		}
		if (ms_Download != null && ms_Download.isDone)
		{
			if (ms_Download.error == null)
				SaveFile(ms_DownloadKey, ms_Download.bytes);
			else
				Report(ms_Download.error, ms_DownloadKey);
			ms_Download = null;
			ms_DownloadKey = null;
		}
		if (ms_Download == null && ms_Wanted.Count > 0)
		{
			ms_DownloadKey = ms_Wanted[0];
			ms_Wanted.RemoveAt(0);
			ms_Download = new WWW(ZAssetBundleSystem.CdnUrl() + "content/" + ms_DownloadKey.Replace('|', '/'));
		}
	}

	static void Report(string sError, string sFile)
	{
		if (SplunkEventReporting)
			ZSplunk.Error(sError, new Hashtable { { "class", "AssetHandler" }, { "file", sFile } });
	}

	/// <summary>
	/// Raises AssetHandlerEvent when the stored files differ from the last look.
	/// </summary>
	static void Scan()
	{
		HashSet<string> oNow = new HashSet<string>();
		if (Directory.Exists(Root))
		{
			foreach (string sDir in Directory.GetDirectories(Root))
				oNow.UnionWith(GetFileKeys(Path.GetFileName(sDir)));
		}
		if (oNow.SetEquals(ms_LastScan))
			return;
		ms_LastScan = oNow;
		ZEventSystem.Raise(new AssetHandlerEvent());
	}
}
