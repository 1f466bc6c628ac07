/*
 * Builds a table of replacement strings, keyed by string ID, and hands it to Localization. The
 * strings come from JSON entries in GameConfig under the DynamicString prefix and from any JSON
 * files loaded through BuildStringsFromFile. A rebuild runs once the config has loaded and again
 * on each GameConfigUpdatedEvent. It clears the table, re-adds the config entries first and then
 * the remembered file tables. Each entry's text is picked for the current language with English as
 * the fallback, and when two entries share an ID the higher version wins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DynamicStringSystem : MonoBehaviour
{
	/// <summary>
	/// Keyed by StringID and passed whole to Localization.MergeDynamicDictionary after each rebuild
	/// or file load.
	/// </summary>
	public Dictionary<string, DynamicStringReplacement> m_oDynamicStrings = new Dictionary<string, DynamicStringReplacement>();

	private ZEventBank m_EventBank;

	// String tables read from files (by path), added again on every rebuild.
	private Dictionary<string, Hashtable> m_FileStrings = new Dictionary<string, Hashtable>();

	private const string DEFAULT_LANGUAGE = "English";

	public static DynamicStringSystem instance { get; private set; }

	public class DynamicStringReplacement
	{
		public string StringText;
		public double Version;

		public DynamicStringReplacement(string sStringText, double nVersion)
		{
			StringText = sStringText;
			Version = nVersion;
		}
	}

	private void Awake()
	{
		instance = this;

		// The first build waits for GameConfig to finish loading; later builds come from the
		// update listener registered in OnEnable.
		GameConfig.ExecuteAfterLoad(OnGameConfigLoaded);
	}

	private void OnEnable()
	{
		m_EventBank = new ZEventBank(new ZEventBank.ListenerSet[] {
			ZEventBank.Listener<GameConfigUpdatedEvent>(OnGameConfigUpdateEvent)
		});
	}

	private void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	private void OnGameConfigLoaded()
	{
		BuildStrings();
	}

	private void OnGameConfigUpdateEvent(GameConfigUpdatedEvent e)
	{
		BuildStrings();
	}

	private void BuildStrings()
	{
		// Clearing first drops entries that left the config; file tables still come back because
		// m_FileStrings keeps them and they are re-added below.
		m_oDynamicStrings.Clear();

		Dictionary<string, string> oStringData = GameConfig.GetPrefixSet("DynamicString");
		foreach (KeyValuePair<string, string> oStringKVP in oStringData)
		{
			Hashtable oHashtable = ZMiniJSON.Decode(oStringKVP.Value, ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble) as Hashtable;
			if(oHashtable != null)
			{
				TryAddString(oHashtable);
			}
		}
		foreach (Hashtable oFileStrings in m_FileStrings.Values)
		{
			TryAddString(oFileStrings);
		}

		Localization.MergeDynamicDictionary(m_oDynamicStrings);
	}

	public void TryAddString(Hashtable oStringInfo)
	{
		// A missing StringVersionID counts as 0.0, so any entry with the same ID and a positive
		// version replaces it.
		double nStringVersion = oStringInfo.ExtractValue("StringVersionID", 0.0);

		ArrayList oStringDataAll = null;
		if(oStringInfo.ContainsKey("Strings"))
		{
			oStringDataAll = oStringInfo["Strings"] as ArrayList;
		}

		// Set strings
		if(oStringDataAll != null)
		{
			foreach(Hashtable oStringData in oStringDataAll)
			{
				UpdateStringReplacementData(oStringData, nStringVersion);
			}
		}
	}

	private static string GetLanguageKey()
	{
		string sLanguage = null;
		zApplication.instance.languages.TryGetValue((zApplication.instance.languageCode != null) ? zApplication.instance.languageCode : "en", out sLanguage);
		return sLanguage;
	}

	private static bool TryExtractText(
		Hashtable oHashtable,
		string sTextKey,
		out string sText)
	{
		sText = null;

		Hashtable oLangTable;
		if (!oHashtable.TryExtractValue(sTextKey, out oLangTable))
		{
			return false;
		}

		string sLanguageKey = GetLanguageKey();

		// The language name comes from zApplication's languages map; when that language has no
		// text, English is tried unless it was already English.
		if(!oLangTable.TryExtractValue(sLanguageKey, out sText))
		{
			if (sLanguageKey == DEFAULT_LANGUAGE)
			{
				return false;
			}

			return oLangTable.TryExtractValue(DEFAULT_LANGUAGE, out sText);
		}

		return true;
	}

	private void UpdateStringReplacementData(Hashtable oDict, double nVersionID)
	{
		// An entry without a StringID is stored under the empty string.
		string sStringID = oDict.ExtractValue("StringID", string.Empty);

		string sStringText = string.Empty;
		// If the entry has no NewString table, TryExtractText has already set the text to null,
		// and that null is what gets stored.
		TryExtractText(oDict, "NewString", out sStringText);

		if(!m_oDynamicStrings.ContainsKey(sStringID))
		{
			DynamicStringReplacement oStringReplacement = new DynamicStringReplacement(sStringText, nVersionID);
			m_oDynamicStrings.Add(sStringID, oStringReplacement);
		}
		else
		{
			DynamicStringReplacement oStringReplacement = m_oDynamicStrings.ExtractValue(sStringID, new DynamicStringReplacement(string.Empty, 0.0));
			// Only a strictly higher version replaces the text. With versions 2 then 1, the
			// version 2 text stays. With equal versions the first one added stays, so config
			// entries beat file entries of the same version.
			if(nVersionID > oStringReplacement.Version)
			{
				oStringReplacement.StringText = sStringText;
				oStringReplacement.Version = nVersionID;
			}
		}
	}

	public bool BuildStringsFromFile(string path)
	{
		TextAsset jsonTA = Prefabber.LoadTextFile(path);

		if (jsonTA == null)
		{
			return false;
		}

		string jsonString = jsonTA.text;
		Hashtable htData = (Hashtable)ZMiniJSON.Decode(jsonString, ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble);
		if(htData == null)
		{
			return false;
		}
		
		TryAddString(htData);
		// Storing by path lets every later rebuild re-add this table; loading the same path again
		// replaces the stored one.
		m_FileStrings[path] = htData;

		//Merge updated StringDictionary with what's currently in use so that UITextures get updated
		Localization.MergeDynamicDictionary(m_oDynamicStrings);
		
		return true;
	}
}
