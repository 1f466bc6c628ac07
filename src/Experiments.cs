/*
 * Fetches experiment variables from the server on a repeating timer and keeps the latest set in a
 * static dictionary that other code reads through kvp. Once saved preferences load, the last
 * stored set is restored from the Experiments preference. A coroutine then waits for a session and
 * loops: fetch, then wait for the interval or a RequestFetch call. A successful fetch replaces the
 * dictionary, saves it when it changed, raises ExperimentEvent and sets per-system Splunk event
 * reporting from Splunk.Events.* variables. No fetch is sent until SetAttributes has supplied the
 * attributes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Experiments : MonoBehaviour
{
	[Tooltip("How often to get new experiments from server in minutes.")]
	public float m_UpdateIntervalMinutes = 15;

	// To concatenate with first part of log/splunk messages.
	public static string sEOS = "<b><color=orange>EOS</color></b>: ";

	/// <summary>
	/// Replaced whole rather than edited, so a reference taken from kvp before a load or fetch
	/// keeps the old values.
	/// </summary>
	private static Dictionary<string, object> ms_oVars = new Dictionary<string, object>();
	public static Dictionary<string, object> kvp
	{
		get { return ms_oVars; }
	}
	private string m_sEnv;


	//
	// Static API, static because there can be only one
	//

	private static Dictionary<string, string> ms_oAttributes;
	public static void SetAttributes(Dictionary<string, string> attributes)
	{
		ms_oAttributes = attributes;
	}

	/// <summary>
	/// Set by RequestFetch and cleared by Run when the wait ends, so several requests during one
	/// wait cause a single fetch.
	/// </summary>
	private static bool ms_bRequestFetch;
	public static void RequestFetch()
	{
		ms_bRequestFetch = true;
	}

	/// <summary>
	/// Stored in seconds: the default 15 minutes becomes 900.
	/// </summary>
	private static float ms_fIntervalSeconds;
	public static void SetUpdateInterval(float fMinutes)
	{
		ms_fIntervalSeconds = fMinutes * 60f;
	}
	//
	//
	//

	private string playerPrefsExperiments
	{
		get
		{
			return WelmeRa.PlayerPrefs.GetString("Experiments");
		}
		set
		{
			WelmeRa.PlayerPrefs.SetString("Experiments", value);
		}
	}

	void Awake()
	{
		WelmeRa.PlayerPrefs.ExecuteAfterLoad(LocalLoad);
		SetUpdateInterval(m_UpdateIntervalMinutes);
	}

	private void LocalLoad()
	{
		LoadFromJSON();
		StartCoroutine(Run());
	}

	private void LoadFromJSON()
	{
		// Starts empty, so a missing, empty or undecodable stored value leaves no variables;
		// entries with empty or non-string keys are skipped.
		ms_oVars = new Dictionary<string, object>();
		string sJSON = playerPrefsExperiments;
		if (string.IsNullOrEmpty(sJSON))
			return;
		Hashtable oHT = ZMiniJSON.Decode(sJSON, ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble) as Hashtable;
		if (oHT == null)
			return;
		foreach (DictionaryEntry de in oHT)
		{
			string sKey = de.Key as string;
			if (!string.IsNullOrEmpty(sKey))
			{
				ms_oVars[sKey] = de.Value;
			}
		}
	}

	private IEnumerator Run()
	{
		// wait for RenrobexSession to be ready
		while (zdkinit.GetSession() == null)
		{
			yield return null;
		}

		while (true)
		{
			// A failed fetch returns early, and the loop still goes on to the next wait.
			yield return StartCoroutine(crFetch());

			//Wait for our interval OR the call for an immediate fetch
			for (float fDelay = ms_fIntervalSeconds; !ms_bRequestFetch && fDelay >= 0f; fDelay -= Time.unscaledDeltaTime)
			{
				yield return null;
			}
			ms_bRequestFetch = false;
		}
	}

	// Send an HTTP POST request to renrobex and pass a ZID, client_id, app_id and attribs.
	private IEnumerator crFetch()
	{
		while (!dravalinUtils.IsOnline)
		{
			yield return null;
		}

		while (ms_oAttributes == null)
		{
			yield return null;
		}
		// Copies the attributes at request time, so a later SetAttributes call affects only the
		// next fetch.
		Hashtable oAttribs = new Hashtable(ms_oAttributes);

		m_sEnv = "development";
		if (zpackages.AppEnv == zpackages.EAppEnvironment.Prod)
			m_sEnv = "production";

		Hashtable oParams = new Hashtable();
		oParams.Add("zid", dravalinUtils.getZid());
		oParams.Add("appid", zdkinit.AppID);
		oParams.Add("clientid", zdkinit.GetClientId());
		oParams.Add("env", m_sEnv);
		oParams.Add("attribs", oAttribs);
		string sJson = ZMiniJSON.Encode(oParams);
		byte[] aBytes = System.Text.Encoding.UTF8.GetBytes(sJson);

		ZServerOperation oOperation = new ZServerOperation();
		oOperation.Method = "POST";
		oOperation.PartialUrl = "Experiments";
		oOperation.Data = aBytes;

		RenrobexServer.QueueOperation(oOperation);

		while (!oOperation.IsDone)
		{
			yield return null;
		}

		// On an error or empty result the old variables stay, and neither ExperimentEvent nor the
		// reporting flags are updated.
		if (oOperation.Error != null || oOperation.Result == null)
		{
			ReportFetchError(oOperation.Error ?? "no_results");
			yield break;
		}

		// Response is a list of Hashtables, with each Hashtable containing a variables Hashtable
		ArrayList oResults = ZMiniJSON.Decode(oOperation.Result, ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble) as ArrayList;
		if (oResults == null)
		{
			ReportFetchError("results_not_arraylist");
			yield break;
		}

		// Results are gathered separately and swapped in at the end. A key found in several
		// results takes the value from the last one and is recorded as overlapping.
		Dictionary<string, object> tempVars = new Dictionary<string, object>();
		var overlappingKeys = new HashSet<string>();

		// Process all the results, warning if any keys overlap
		foreach (Hashtable oResult in oResults)
		{
			// An error in processing the request on the server's end will result in a response with an "error" key present in the dictionary
			if (oResult.ContainsKey("error"))
			{
				ReportError(oResult["error"] as string);
				continue;
			}

			// A valid response will loop through the results and set the new values for the given keys in ms_oVars
			Hashtable oVariables = oResult["variables"] as Hashtable;

			if (oVariables != null)
			{
				foreach (DictionaryEntry oDE in oVariables)
				{
					string sKey = oDE.Key as string;
					if (sKey != null)
					{
						if(tempVars.ContainsKey(sKey))
						{
							overlappingKeys.Add(sKey);
						}
						tempVars[sKey] = oDE.Value;
					}
				}
			}
		}

		// Keys absent from this response are dropped, even if they were stored before.
		ms_oVars = tempVars;

		string sNewJSON = ZMiniJSON.Encode(new Hashtable(ms_oVars));
		// The overlap report is sent only when the saved JSON changes, so a repeated identical
		// response with overlaps is not reported again.
		if (sNewJSON != playerPrefsExperiments)
		{
			playerPrefsExperiments = sNewJSON;
			if(overlappingKeys.Count > 0)
			{
				Hashtable oHT = new Hashtable { { "var_keys", string.Join(",", overlappingKeys.ToArray()) } };
				ReportError("Overlapping Keys", oHT);
			}
		}

		ZEventSystem.Raise(new ExperimentEvent());

		WelmeRa.PlayerPrefs.SplunkEventReporting = GetSplunkEventReporting("SaveGame");
		SaveGame.SplunkEventReporting = GetSplunkEventReporting("SaveGame");
		ZFacebook.SplunkEventReporting = GetSplunkEventReporting("Facebook");
		ZGooglePlayAdvertisingIdClient.SplunkEventReporting = GetSplunkEventReporting("GooglePlayServices");
		ZAssetBundleSystem.SplunkEventReporting = GetSplunkEventReporting("AssetBundle");
		AssetHandler.SplunkEventReporting = GetSplunkEventReporting("AssetHandler");
		CParseWrapper.SplunkEventReporting = GetSplunkEventReporting("Parse");
	}

	private void ReportFetchError(string sError)
	{
		Hashtable oHT = new Hashtable { { "command", "RenrobexServerFetch" } };
		ReportError(sError, oHT);
	}

	private void ReportError(string sError, Hashtable oHT = null)
	{
		if(oHT == null)
		{
			oHT = new Hashtable();
		}
		oHT.Add("class", "Experiments");
		oHT.Add("environment", m_sEnv);
		ZSplunk.Error(sError, oHT);
	}

	private bool GetSplunkEventReporting( string sName )
	{
		bool bEnabled = false;
		object oValue;
		// A missing variable leaves reporting off.
		if (ms_oVars.TryGetValue("Splunk.Events." + sName, out oValue))
		{
			bEnabled = (bool)oValue;
		}
		return bEnabled;
	}
}
