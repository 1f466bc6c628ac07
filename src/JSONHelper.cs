using System;
using System.Collections;
using System.Globalization;

/// <summary>
/// Typed reads from decoded JSON tables (see ZMiniJSON). Each TryGet leaves the value untouched
/// and returns false when the key is missing or holds another type.
/// </summary>
public static class JSONHelper
{
	public static bool TryGetString(Hashtable table, string sKey, ref string sValue)
	{
		string s = table[sKey] as string;
		if (s == null)
			return false;
		sValue = s;
		return true;
	}

	public static bool TryGetBool(Hashtable table, string sKey, ref bool bValue)
	{
		object o = table[sKey];
		if (o is bool)
		{
			bValue = (bool)o;
			return true;
		}
		bool b;
		if (o is string && bool.TryParse((string)o, out b))
		{
			bValue = b;
			return true;
		}
		return false;
	}

	public static bool TryGetInt(Hashtable table, string sKey, ref int nValue)
	{
		double d = 0;
		if (!TryGetDouble(table[sKey], ref d))
			return false;
		nValue = (int)d;
		return true;
	}

	public static bool TryGetFloat(Hashtable table, string sKey, ref float fValue)
	{
		double d = 0;
		if (!TryGetDouble(table[sKey], ref d))
			return false;
		fValue = (float)d;
		return true;
	}

	public static bool TryGetArray(Hashtable table, string sKey, ref ArrayList aValue)
	{
		ArrayList a = table[sKey] as ArrayList;
		if (a == null)
			return false;
		aValue = a;
		return true;
	}

	/// <summary>
	/// Dates are read in the invariant culture; a UTC date ("...Z") comes back as local time.
	/// </summary>
	public static bool TryGetDateTime(Hashtable table, string sKey, ref DateTime dtValue)
	{
		string s = table[sKey] as string;
		DateTime dt;
		if (s == null || !DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
			return false;
		dtValue = dt;
		return true;
	}

	static bool TryGetDouble(object o, ref double dValue)
	{
		if (o == null || o is bool)
			return false;
		if (o is string)
			return double.TryParse((string)o, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue);
		if (!(o is IConvertible))
			return false;
		dValue = Convert.ToDouble(o, CultureInfo.InvariantCulture);
		return true;
	}

	/// <summary>
	/// Returns the value under oKey converted to TValue, or the default when the key is missing or
	/// cannot be converted (a decoded 3.0 gives an int 3).
	/// </summary>
	public static TValue ExtractValue<TDict, TValue>(this TDict dict, object oKey, TValue defaultValue) where TDict : IDictionary
	{
		TValue value;
		return TryExtractValue(dict, oKey, out value) ? value : defaultValue;
	}

	/// <summary>
	/// As ExtractValue, telling whether a usable value was found.
	/// </summary>
	public static bool TryExtractValue<TDict, TValue>(this TDict dict, object oKey, out TValue value) where TDict : IDictionary
	{
		value = default(TValue);
		if (dict == null || oKey == null || !dict.Contains(oKey))
			return false;
		object o = dict[oKey];
		if (o is TValue)
		{
			value = (TValue)o;
			return true;
		}
		if (o == null)
			return false;
		try
		{
			Type t = typeof(TValue);
			if (t.IsEnum)
				value = (TValue)Enum.Parse(t, o.ToString());
			else if (o is IConvertible && typeof(IConvertible).IsAssignableFrom(t))
				value = (TValue)Convert.ChangeType(o, t, CultureInfo.InvariantCulture);
			else
				return false;
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}
}
