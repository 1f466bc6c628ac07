/*
 * Wraps WelmeRa.PlayerPrefs with typed getters that return the caller's default when the key is
 * absent, so the store's own getters are only asked for keys that exist. Dates travel as text:
 * setDate writes them with setString, and every date reader passes getString's result through
 * ParseDate. An unset key or unparsable text gives false or the given default.
 */
using System;
using System.Globalization;

/// <summary>
/// Device-only settings and counters, kept in WelmeRa.PlayerPrefs under their plain keys. Changes
/// reach disk on save().
/// </summary>
public static class LocalSaveData
{
	public static bool hasKey(string sKey)							{ return WelmeRa.PlayerPrefs.HasKey(sKey); }
	public static void deleteKey(string sKey)						{ WelmeRa.PlayerPrefs.DeleteKey(sKey); }

	/// <summary>
	/// Because of the HasKey check, getInt("x", 5) gives 5 while the key is unset, but 0 once 0 has
	/// been stored.
	/// </summary>
	public static int getInt(string sKey, int nDefault = 0)			{ return WelmeRa.PlayerPrefs.HasKey(sKey) ? WelmeRa.PlayerPrefs.GetInt(sKey) : nDefault; }
	public static void setInt(string sKey, int nValue)				{ WelmeRa.PlayerPrefs.SetInt(sKey, nValue); }
	public static int addInt(string sKey, int nValue)				{ return WelmeRa.PlayerPrefs.AddInt(sKey, nValue); }

	public static float getFloat(string sKey, float fDefault = 0f)	{ return WelmeRa.PlayerPrefs.HasKey(sKey) ? WelmeRa.PlayerPrefs.GetFloat(sKey) : fDefault; }
	public static void setFloat(string sKey, float fValue)			{ WelmeRa.PlayerPrefs.SetFloat(sKey, fValue); }

	public static bool getBool(string sKey, bool bDefault = false)	{ return WelmeRa.PlayerPrefs.HasKey(sKey) ? WelmeRa.PlayerPrefs.GetBool(sKey) : bDefault; }
	public static void setBool(string sKey, bool bValue)			{ WelmeRa.PlayerPrefs.SetBool(sKey, bValue); }

	public static string getString(string sKey, string sDefault = null)	{ return WelmeRa.PlayerPrefs.HasKey(sKey) ? WelmeRa.PlayerPrefs.GetString(sKey) : sDefault; }
	public static void setString(string sKey, string sValue)		{ WelmeRa.PlayerPrefs.SetString(sKey, sValue); }

	/// <summary>
	/// Dates are stored as text in the given format (the invariant culture); "o" keeps the kind.
	/// </summary>
	public static void setDate(string sKey, DateTime dtValue, string sFormat = "o")
	{
		setString(sKey, dtValue.ToString(sFormat, CultureInfo.InvariantCulture));
	}

	public static DateTime getDate(string sKey)						{ return getDate(sKey, null, DateTime.MinValue); }
	public static DateTime getDate(string sKey, DateTime dtDefault)	{ return getDate(sKey, null, dtDefault); }

	public static DateTime getDate(string sKey, string sFormat, DateTime dtDefault)
	{
		DateTime dt;
		// A null format skips ParseDate's exact pass, so only the general invariant-culture parse
		// is tried.
		return ParseDate(getString(sKey), sFormat, out dt) ? dt : dtDefault;
	}

	public static bool tryGetDate(string sKey, out DateTime dtValue)
	{
		return ParseDate(getString(sKey), null, out dtValue);
	}

	/// <summary>
	/// Tries the given format first, then any invariant-culture date text.
	/// </summary>
	public static bool ParseDate(string sValue, string sFormat, out DateTime dtValue)
	{
		// Assigned before the early return, so null or empty text still yields MinValue along with
		// false.
		dtValue = DateTime.MinValue;
		if (string.IsNullOrEmpty(sValue))
			return false;
		// RoundtripKind keeps the Utc or Local kind that the "o" format writes, rather than
		// converting it. If the exact parse fails, the general parse below is still tried.
		if (!string.IsNullOrEmpty(sFormat) && DateTime.TryParseExact(sValue, sFormat, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out dtValue))
			return true;
		// When this parse fails, the out value is DateTime.MinValue again.
		return DateTime.TryParse(sValue, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out dtValue);
	}

	public static void save()
	{
		WelmeRa.PlayerPrefs.Flush();
	}
}
