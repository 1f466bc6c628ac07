using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The game's tuning values and player groups. Loaded at boot from the shipped Resources file
/// "GameConfig" (JSON: "Values" key to text, "Groups" name to rules, "Overrides" group name to
/// values that members of the group see instead). Server experiment variables (Experiments.kvp)
/// take precedence over both. Keys are paths split by KEY_SEPARATOR, e.g. "MapRewardGifts.12".
/// </summary>
public class GameConfig
{
	public const char KEY_SEPARATOR = '.';
	private const string RESOURCE_PATH = "GameConfig";

	private static GameConfig ms_Instance;
	private static Action ms_AfterLoad;
	private static ZEventBank ms_EventBank;

	private Dictionary<string, string> m_BaseValues = new Dictionary<string, string>();
	private Dictionary<string, Hashtable> m_Groups = new Dictionary<string, Hashtable>();
	private Dictionary<string, Dictionary<string, string>> m_Overrides = new Dictionary<string, Dictionary<string, string>>();
	private Dictionary<string, string> m_Values = new Dictionary<string, string>();

	public static GameConfig Get { get { return ms_Instance; } }

	/// <summary>
	/// True once the values are read.
	/// </summary>
	public static bool isLoaded { get { return ms_Instance != null; } }

	/// <summary>
	/// True once the player's groups are built as well.
	/// </summary>
	public static bool isValid { get { return ms_Instance != null && ms_Instance.qualifications != null; } }

	/// <summary>
	/// Groups the player belongs to.
	/// </summary>
	public HashSet<string> qualifications { get; private set; }

	/// <summary>
	/// The first launch time zApplication records; null until then.
	/// </summary>
	public DateTime? firstBootDate
	{
		get
		{
			DateTime dt;
			return LocalSaveData.tryGetDate("FirstLaunchTime", out dt) ? dt : (DateTime?)null;
		}
	}

	/// <summary>
	/// The player has paid for something.
	/// </summary>
	public bool IsConverted
	{
		get { return zCurrentUser.instance != null && zFriendFlixUser.isSpender(zCurrentUser.instance); }
	}

	/// <summary>
	/// A paying player whose last purchase is older than "LapsedPayerDays".
	/// </summary>
	public bool IsLapsedPayer
	{
		get
		{
			DateTime dtLast;
			if (!IsConverted || !LocalSaveData.tryGetDate("IAPLastDate", out dtLast))
				return false;
			return (DateTime.Now - dtLast).TotalDays > getValue("LapsedPayerDays", 30);
		}
	}

	//// Loading ////

	/// <summary>
	/// Reads the shipped file, builds the groups, then runs the deferred callbacks. Needs
	/// WelmeRa.PlayerPrefs loaded. Later calls do nothing.
	/// </summary>
	public static void Load()
	{
		if (ms_Instance != null)
			return;
		GameConfig oConfig = new GameConfig();
		TextAsset oText = Resources.Load<TextAsset>(RESOURCE_PATH);
		Hashtable oRoot = oText != null ? ZMiniJSON.Decode(oText.text) as Hashtable : null;
		if (oRoot != null)
			oConfig.Read(oRoot);
		else
			Debug.LogError("GameConfig: no readable config at Resources/" + RESOURCE_PATH);

		zGameData.lastSyncSucceeded = oRoot != null;
		ms_Instance = oConfig;
		ms_EventBank = new ZEventBank(ZEventBank.Listener<ExperimentEvent>(OnExperimentEvent));
		oConfig.BuildAll();

		Action oAfterLoad = ms_AfterLoad;
		ms_AfterLoad = null;
		if (oAfterLoad != null)
			oAfterLoad();
	}

	void Read(Hashtable oRoot)
	{
		Hashtable oValues = oRoot["Values"] as Hashtable;
		if (oValues != null)
		{
			foreach (DictionaryEntry de in oValues)
				m_BaseValues[de.Key.ToString()] = ValueToString(de.Value);
		}
		Hashtable oGroups = oRoot["Groups"] as Hashtable;
		if (oGroups != null)
		{
			foreach (DictionaryEntry de in oGroups)
				m_Groups[de.Key.ToString()] = de.Value as Hashtable ?? new Hashtable();
		}
		Hashtable oOverrides = oRoot["Overrides"] as Hashtable;
		if (oOverrides != null)
		{
			foreach (DictionaryEntry de in oOverrides)
			{
				Dictionary<string, string> oSet = new Dictionary<string, string>();
				Hashtable oTable = de.Value as Hashtable;
				if (oTable != null)
				{
					foreach (DictionaryEntry kv in oTable)
						oSet[kv.Key.ToString()] = ValueToString(kv.Value);
				}
				m_Overrides[de.Key.ToString()] = oSet;
			}
		}
	}

	/// <summary>
	/// Runs the callback once the config is loaded, at once if it already is.
	/// </summary>
	public static void ExecuteAfterLoad(Action oCallback)
	{
		if (ms_Instance != null)
			oCallback();
		else
			ms_AfterLoad += oCallback;
	}

	static void OnExperimentEvent(ExperimentEvent e)
	{
		if (ms_Instance != null)
			ms_Instance.BuildAll();
	}

	/// <summary>
	/// Rebuilds the groups and the values they select, and tells listeners.
	/// </summary>
	public void BuildAll()
	{
		HashSet<string> oQualifications = new HashSet<string>();
		foreach (KeyValuePair<string, Hashtable> group in m_Groups)
		{
			if (InGroup(group.Key, group.Value))
				oQualifications.Add(group.Key);
		}
		if (DebugMenu.GetBool("Feedback Group", false))
			oQualifications.Add("Feedback");
		qualifications = oQualifications;

		Dictionary<string, string> oValues = new Dictionary<string, string>(m_BaseValues);
		foreach (KeyValuePair<string, Dictionary<string, string>> over in m_Overrides)
		{
			if (!qualifications.Contains(over.Key))
				continue;
			foreach (KeyValuePair<string, string> kv in over.Value)
				oValues[kv.Key] = kv.Value;
		}
		m_Values = oValues;

		ZEventSystem.Raise(new GameConfigUpdatedEvent(this));
	}

	public static void BuildGroups()
	{
		if (ms_Instance != null)
			ms_Instance.BuildAll();
	}

	/// <summary>
	/// A group's rules must all hold: "Percent" [from, to) of the install's 0..99 bucket,
	/// "Converted" and "LapsedPayer" flags, "FirstBootAfter"/"FirstBootBefore" dates.
	/// </summary>
	bool InGroup(string sName, Hashtable oRules)
	{
		ArrayList aPercent = oRules["Percent"] as ArrayList;
		if (aPercent != null && aPercent.Count == 2)
		{
			int nBucket = Bucket(sName);
			if (nBucket < Convert.ToDouble(aPercent[0]) || nBucket >= Convert.ToDouble(aPercent[1]))
				return false;
		}
		if (oRules["Converted"] is bool && (bool)oRules["Converted"] != IsConverted)
			return false;
		if (oRules["LapsedPayer"] is bool && (bool)oRules["LapsedPayer"] != IsLapsedPayer)
			return false;
		DateTime dt;
		if (LocalSaveData.ParseDate(oRules["FirstBootAfter"] as string, null, out dt) && (firstBootDate == null || firstBootDate.Value < dt))
			return false;
		if (LocalSaveData.ParseDate(oRules["FirstBootBefore"] as string, null, out dt) && (firstBootDate == null || firstBootDate.Value >= dt))
			return false;
		return true;
	}

	/// <summary>
	/// A stable 0..99 bucket of this install for the group, so each group splits players on its
	/// own.
	/// </summary>
	static int Bucket(string sGroup)
	{
		string sID = zApplication.deviceID + "/" + sGroup;
		uint nHash = 2166136261;
		foreach (char c in sID)
			nHash = (nHash ^ c) * 16777619;
		return (int)(nHash % 100);
	}

	public bool qualifies(string sQualification)
	{
		return string.IsNullOrEmpty(sQualification) || (qualifications != null && qualifications.Contains(sQualification));
	}

	/// <summary>
	/// Every listed group must hold; an empty or missing list always qualifies.
	/// </summary>
	public bool qualifies(List<string> oQualifications)
	{
		if (oQualifications == null)
			return true;
		foreach (string s in oQualifications)
		{
			if (!qualifies(s))
				return false;
		}
		return true;
	}

	//// Values ////

	public static bool TryGetValue(string sKey, out string sValue)
	{
		sValue = null;
		object oExperiment;
		if (sKey == null)
			return false;
		if (Experiments.kvp.TryGetValue(sKey, out oExperiment) && oExperiment != null)
		{
			sValue = ValueToString(oExperiment);
			return true;
		}
		return ms_Instance != null && ms_Instance.m_Values.TryGetValue(sKey, out sValue);
	}

	public static bool TryGetValue(string sPrefix, string sKey, out string sValue)
	{
		return TryGetValue(sPrefix + KEY_SEPARATOR + sKey, out sValue);
	}

	/// <summary>
	/// Every value under the prefix, keyed by the rest of its key: "MapRewardGifts.12" comes back
	/// as "12".
	/// </summary>
	public static Dictionary<string, string> GetPrefixSet(string sPrefix)
	{
		Dictionary<string, string> oSet = new Dictionary<string, string>();
		string sStart = sPrefix + KEY_SEPARATOR;
		if (ms_Instance != null)
		{
			foreach (KeyValuePair<string, string> kv in ms_Instance.m_Values)
			{
				if (kv.Key.StartsWith(sStart, StringComparison.Ordinal))
					oSet[kv.Key.Substring(sStart.Length)] = kv.Value;
			}
		}
		foreach (KeyValuePair<string, object> kv in Experiments.kvp)
		{
			if (kv.Key.StartsWith(sStart, StringComparison.Ordinal) && kv.Value != null)
				oSet[kv.Key.Substring(sStart.Length)] = ValueToString(kv.Value);
		}
		return oSet;
	}

	public static string[] KeySplitter(string sKey)
	{
		return sKey.Split(KEY_SEPARATOR);
	}

	/// <summary>
	/// The value converted to T, or the default when it is missing or does not convert.
	/// </summary>
	public static T getValue<T>(string sKey, T defaultValue)
	{
		string sValue;
		if (!TryGetValue(sKey, out sValue))
			return defaultValue;
		try
		{
			Type t = typeof(T);
			if (t == typeof(string))
				return (T)(object)sValue;
			if (t == typeof(bool))
			{
				double d;
				if (double.TryParse(sValue, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
					return (T)(object)(d != 0);
				return (T)(object)bool.Parse(sValue);
			}
			if (t == typeof(int))
				return (T)(object)(int)double.Parse(sValue, CultureInfo.InvariantCulture);
			if (t.IsEnum)
				return (T)Enum.Parse(t, sValue);
			return (T)Convert.ChangeType(sValue, t, CultureInfo.InvariantCulture);
		}
		catch (Exception)
		{
			return defaultValue;
		}
	}

	public static string GetString(string sKey, string sDefault)
	{
		return getValue(sKey, sDefault);
	}

	static string ValueToString(object o)
	{
		if (o == null)
			return null;
		if (o is string)
			return (string)o;
		if (o is bool)
			return (bool)o ? "true" : "false";
		if (o is IConvertible)
			return Convert.ToString(o, CultureInfo.InvariantCulture);
		return ZMiniJSON.Encode(o);
	}
}
