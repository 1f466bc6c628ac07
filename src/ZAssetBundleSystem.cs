using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Content bundles from the CDN. The CDN's manifest (Resources "AssetBundles/manifest":
/// {"bundles": ["name", ...]}) tells which bundles exist; a bundle asked for with SetFetch is
/// fetched (highest priority first, one a frame), and an asset "bundle/path" asked for with
/// SetLoad is then loaded (Resources "AssetBundles/bundle/path") on the next frame. Get gives a
/// loaded asset, loading it at once from a fetched bundle when needed.
/// </summary>
public static class ZAssetBundleSystem
{
	private const string ROOT = "AssetBundles/";

	public static bool SplunkEventReporting { get; set; }

	/// <summary>
	/// True while the manifest is being read again.
	/// </summary>
	public static bool Reloading { get; private set; }

	private static HashSet<string> ms_Available;
	private static HashSet<string> ms_Fetched = new HashSet<string>();
	private static List<string> ms_FetchQueue = new List<string>();
	private static Dictionary<string, int> ms_Priorities = new Dictionary<string, int>();
	private static HashSet<string> ms_LoadQueue = new HashSet<string>();
	private static Dictionary<string, Object> ms_Loaded = new Dictionary<string, Object>();
	private static bool ms_bRegistered;

	static string BundleOf(string sPath)
	{
		int n = sPath.IndexOf('/');
		return n < 0 ? sPath : sPath.Substring(0, n);
	}

	/// <summary>
	/// Reads the CDN manifest, telling listeners the bundle list is changing.
	/// </summary>
	public static void ReloadManifest()
	{
		Reloading = true;
		ZEventSystem.Raise(new ZAssetBundleManifestUpdateStart());
		ms_Available = new HashSet<string>();
		TextAsset oText = Resources.Load<TextAsset>(ROOT + "manifest");
		Hashtable oManifest = oText != null ? ZMiniJSON.Decode(oText.text) as Hashtable : null;
		ArrayList aBundles = oManifest != null ? oManifest["bundles"] as ArrayList : null;
		if (aBundles != null)
		{
			foreach (object o in aBundles)
				ms_Available.Add(o.ToString());
		}
		Reloading = false;
		ZEventSystem.Raise(new ZAssetBundleManifestUpdateComplete());
	}

	static void Register()
	{
		if (ms_Available == null)
			ReloadManifest();
		if (!ms_bRegistered)
		{
			ms_bRegistered = true;
			ZProcessor.Register(Process);
		}
	}

	/// <summary>
	/// Fetches the next wanted bundle and loads the asked-for assets.
	/// </summary>
	static void Process()
	{
		if (ms_FetchQueue.Count > 0)
		{
			string sBundle = ms_FetchQueue.OrderByDescending(b => ms_Priorities.ContainsKey(b) ? ms_Priorities[b] : 0).First();
			ms_FetchQueue.Remove(sBundle);
			if (ms_Available.Contains(sBundle))
				ms_Fetched.Add(sBundle);
			else if (SplunkEventReporting)
				ZSplunk.Event("AssetBundle", "NotOnCDN", new Hashtable { { "bundle", sBundle } });
		}
		foreach (string sPath in ms_LoadQueue.ToArray())
		{
			ms_LoadQueue.Remove(sPath);
			Load(sPath);
		}
	}

	static Object Load(string sPath)
	{
		if (!IsFetched(sPath))
			return null;
		Object oAsset = Resources.Load(ROOT + sPath);
		if (oAsset != null)
			ms_Loaded[sPath] = oAsset;
		return oAsset;
	}

	/// <summary>
	/// Asks for (or, with false, drops) a bundle.
	/// </summary>
	public static void SetFetch(string sBundle, bool bFetch = true)
	{
		Register();
		sBundle = BundleOf(sBundle);
		if (bFetch)
		{
			if (!ms_Fetched.Contains(sBundle) && !ms_FetchQueue.Contains(sBundle))
				ms_FetchQueue.Add(sBundle);
			return;
		}
		ms_FetchQueue.Remove(sBundle);
		ms_Fetched.Remove(sBundle);
		foreach (string sPath in ms_Loaded.Keys.Where(p => BundleOf(p) == sBundle).ToList())
			ms_Loaded.Remove(sPath);
	}

	public static void SetPriority(string sBundle, int nPriority)
	{
		ms_Priorities[BundleOf(sBundle)] = nPriority;
	}

	public static bool IsFetched(string sBundleOrPath)
	{
		return ms_Fetched.Contains(BundleOf(sBundleOrPath));
	}

	/// <summary>
	/// Asks for (or drops) an asset of a fetched bundle; false when its bundle isn't fetched.
	/// </summary>
	public static bool SetLoad(string sPath, bool bLoad)
	{
		Register();
		if (!bLoad)
		{
			ms_LoadQueue.Remove(sPath);
			return ms_Loaded.Remove(sPath);
		}
		if (!IsFetched(sPath))
			return false;
		if (!ms_Loaded.ContainsKey(sPath))
			ms_LoadQueue.Add(sPath);
		return true;
	}

	public static bool IsLoaded(string sPath)
	{
		return ms_Loaded.ContainsKey(sPath);
	}

	/// <summary>
	/// The asset at "bundle/path"; bReload reads it again even when loaded. Null while its bundle
	/// isn't fetched.
	/// </summary>
	public static Object Get(string sPath, bool bReload)
	{
		Object oAsset;
		if (!bReload && ms_Loaded.TryGetValue(sPath, out oAsset))
			return oAsset;
		return Load(sPath);
	}
}
