using System.Collections;
using UnityEngine;

/// <summary>
/// The first component of the boot prefab: sets up the save format, loads the saved data
/// (WelmeRa.PlayerPrefs), reads the game config and last session's crash log, then looks up the
/// player's region (m_IPLookupPath on the services server, when set) for RegionInfo.
/// </summary>
public class Startup : MonoBehaviour
{
	/// <summary>
	/// Path under the services base URL that answers {"ip", "countryCode", "region", "city",
	/// "postalCode"}; empty skips the lookup.
	/// </summary>
	public string m_IPLookupPath;

	/// <summary>
	/// The region lookup's answer; null until it comes (or when it fails).
	/// </summary>
	public static Hashtable RegionInfo { get; private set; }

	void Awake()
	{
		SaveGameFormat57.Setup();
		WelmeRa.PlayerPrefs.Load();
		GameConfig.Load();
		ZHockeyApp.ProcessLogs();
		AssetHandler.Refresh();
	}

	IEnumerator Start()
	{
		if (string.IsNullOrEmpty(m_IPLookupPath))
			yield break;
		string sBase = new Wellezo.Dravalin.Services.Common.ServicesSettings(null, null).BaseUrl;
		if (string.IsNullOrEmpty(sBase))
			yield break;
		HTTP.Request oRequest = new HTTP.Request("GET", sBase.TrimEnd('/') + "/" + m_IPLookupPath.TrimStart('/'));
		oRequest.timeout = 20f;
		oRequest.Send();
		while (!oRequest.isDone)
			yield return null;
		if (oRequest.exception == null && oRequest.response != null && oRequest.response.status < 300)
		{
			RegionInfo = ZMiniJSON.Decode(oRequest.response.Text) as Hashtable;
			if (RegionInfo != null)
				ZEventSystem.Raise(new IPLookupEvent());
		}
	}

	void OnApplicationPause(bool bPaused)
	{
		if (!bPaused)
			AssetHandler.Refresh();
	}
}
