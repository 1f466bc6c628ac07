using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Content bundles. Bundles shipped with the app are listed in Resources "AssetBundles/manifest"
/// ({"bundles": ["name", ...]}), their assets at Resources "AssetBundles/bundle/path". The CDN
/// (its address is "CdnUrl" in Resources "Settings/Services") lists its bundles at
/// CdnUrl + "manifest" in the same form and serves each at CdnUrl + name; a bundle the CDN has is
/// downloaded from it, newer content taking the place of a shipped copy. A bundle asked for with
/// SetFetch is fetched (highest priority first, one download at a time), and an asset
/// "bundle/path" asked for with SetLoad is loaded on the next frame. Get gives a loaded asset,
/// loading it at once from a fetched bundle when needed. Without the CDN only shipped bundles are
/// there.
/// </summary>
public static class ZAssetBundleSystem
{
	private const string ROOT = "AssetBundles/";

	public static bool SplunkEventReporting { get; set; }

	/// <summary>
	/// True while the manifests are being read again; fetching waits meanwhile.
	/// </summary>
	public static bool Reloading { get; private set; }

	private static HashSet<string> ms_Shipped;
	private static HashSet<string> ms_OnCDN = new HashSet<string>();
	private static WWW ms_ManifestRequest;
	private static string ms_DownloadBundle;
	private static WWW ms_Download;
	private static Dictionary<string, AssetBundle> ms_Downloaded = new Dictionary<string, AssetBundle>();
	private static HashSet<string> ms_Fetched = new HashSet<string>();
	private static List<string> ms_FetchQueue = new List<string>();
	private static Dictionary<string, int> ms_Priorities = new Dictionary<string, int>();
	private static HashSet<string> ms_LoadQueue = new HashSet<string>();
	private static Dictionary<string, Object> ms_Loaded = new Dictionary<string, Object>();
	private static bool ms_bRegistered;
	private static bool ms_bAnnounce;

	static string BundleOf(string sPath)
	{
		int n = sPath.IndexOf('/');
		return n < 0 ? sPath : sPath.Substring(0, n);
	}

	internal static string CdnUrl()
	{
		TextAsset oSettings = Resources.Load<TextAsset>("Settings/Services");
		Hashtable oTable = oSettings != null ? ZMiniJSON.Decode(oSettings.text) as Hashtable : null;
		return oTable != null ? oTable["CdnUrl"] as string : null;
	}

	static HashSet<string> ReadManifest(string sJSON)
	{
		HashSet<string> oBundles = new HashSet<string>();
		Hashtable oManifest = sJSON != null ? ZMiniJSON.Decode(sJSON) as Hashtable : null;
		ArrayList aBundles = oManifest != null ? oManifest["bundles"] as ArrayList : null;
		if (aBundles != null)
		{
			foreach (object o in aBundles)
				oBundles.Add(o.ToString());
		}
		return oBundles;
	}

	/// <summary>
	/// Reads the manifests again (the CDN's over the network), telling listeners the bundle list is
	/// changing; ZAssetBundleManifestUpdateComplete follows once the CDN answered or failed.
	/// </summary>
	public static void ReloadManifest()
	{
		Register();
		ReadManifests(true);
	}

	/// <summary>
	/// The first read, at the first use, tells no one: nothing is fetched before it is done.
	/// </summary>
	static void ReadManifests(bool bAnnounce)
	{
		Reloading = true;
		ms_bAnnounce = bAnnounce;
		if (bAnnounce)
			ZEventSystem.Raise(new ZAssetBundleManifestUpdateStart());
		TextAsset oText = Resources.Load<TextAsset>(ROOT + "manifest");
		ms_Shipped = ReadManifest(oText != null ? oText.text : null);
		string sCdnUrl = CdnUrl();
		ms_ManifestRequest = string.IsNullOrEmpty(sCdnUrl) ? null : new WWW(sCdnUrl + "manifest");
		if (ms_ManifestRequest == null)
			FinishReload(new HashSet<string>());
	}

	static void FinishReload(HashSet<string> oOnCDN)
	{
		ms_ManifestRequest = null;
		ms_OnCDN = oOnCDN;
		Reloading = false;
		if (ms_bAnnounce)
			ZEventSystem.Raise(new ZAssetBundleManifestUpdateComplete());
	}

	static void Register()
	{
		if (!ms_bRegistered)
		{
			ms_bRegistered = true;
			ZProcessor.Register(Process);
			ReadManifests(false);
		}
	}

	/// <summary>
	/// Takes in the CDN's answers, starts the next wanted download and loads the asked-for assets.
	/// </summary>
	static void Process()
	{
		if (ms_ManifestRequest != null)
		{
			if (!ms_ManifestRequest.isDone)
				return;
			if (ms_ManifestRequest.error != null)
				Report("ManifestFailed", new Hashtable { { "error", ms_ManifestRequest.error } });
			FinishReload(ms_ManifestRequest.error == null ? ReadManifest(ms_ManifestRequest.text) : new HashSet<string>());
		}
		if (ms_Download != null && ms_Download.isDone)
		{
			AssetBundle oBundle = ms_Download.error == null ? AssetBundle.LoadFromMemory(ms_Download.bytes) : null;
			if (oBundle != null)
			{
				ms_Downloaded[ms_DownloadBundle] = oBundle;
				ms_Fetched.Add(ms_DownloadBundle);
			}
			else
				Report("DownloadFailed", new Hashtable { { "bundle", ms_DownloadBundle }, { "error", ms_Download.error ?? "not_a_bundle" } });
			ms_Download = null;
			ms_DownloadBundle = null;
		}
		if (ms_Download == null && ms_FetchQueue.Count > 0)
		{
			string sBundle = ms_FetchQueue.OrderByDescending(b => ms_Priorities.ContainsKey(b) ? ms_Priorities[b] : 0).First();
			ms_FetchQueue.Remove(sBundle);
			if (ms_OnCDN.Contains(sBundle))
			{
				ms_DownloadBundle = sBundle;
				ms_Download = new WWW(CdnUrl() + sBundle);
			}
			else if (ms_Shipped.Contains(sBundle))
				ms_Fetched.Add(sBundle);
			else
				Report("NotOnCDN", new Hashtable { { "bundle", sBundle } });
		}
		foreach (string sPath in ms_LoadQueue.ToArray())
		{
			ms_LoadQueue.Remove(sPath);
			Load(sPath);
		}
	}

	static void Report(string sEvent, Hashtable oData)
	{
		if (SplunkEventReporting)
			ZSplunk.Event("AssetBundle", sEvent, oData);
	}

	static Object Load(string sPath)
	{
		if (!IsFetched(sPath))
			return null;
		AssetBundle oBundle;
		Object oAsset = ms_Downloaded.TryGetValue(BundleOf(sPath), out oBundle)
			? oBundle.LoadAsset(sPath.Substring(sPath.IndexOf('/') + 1))
			: Resources.Load(ROOT + sPath);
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
			if (!ms_Fetched.Contains(sBundle) && !ms_FetchQueue.Contains(sBundle) && sBundle != ms_DownloadBundle)
				ms_FetchQueue.Add(sBundle);
			return;
		}
		ms_FetchQueue.Remove(sBundle);
		ms_Fetched.Remove(sBundle);
		AssetBundle oBundle;
		if (ms_Downloaded.TryGetValue(sBundle, out oBundle))
		{
			oBundle.Unload(false);
			ms_Downloaded.Remove(sBundle);
		}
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
		if (!IsLoaded(sPath))
			ms_LoadQueue.Add(sPath);
		return true;
	}

	public static bool IsLoaded(string sPath)
	{
		Object oAsset;
		return ms_Loaded.TryGetValue(sPath, out oAsset) && oAsset != null;
	}

	/// <summary>
	/// The asset at "bundle/path"; bReload reads it again even when loaded. Null while its bundle
	/// isn't fetched.
	/// </summary>
	public static Object Get(string sPath, bool bReload)
	{
		Object oAsset;
		if (!bReload && ms_Loaded.TryGetValue(sPath, out oAsset) && oAsset != null)
			return oAsset;
		return Load(sPath);
	}
}
