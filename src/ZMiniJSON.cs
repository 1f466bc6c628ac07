using System;
using System.Collections;
using System.Globalization;
using System.Text;

/// <summary>
/// Small JSON reader and writer. Objects decode to Hashtable, arrays to ArrayList, numbers to
/// double, and true/false/null to bool and null. Decode returns null when the text is not JSON.
/// </summary>
public static class ZMiniJSON
{
	public enum EJSONNumberDecoding
	{
		eDecodeAsDouble
	}

	public static object Decode(string sJSON)
	{
		return Decode(sJSON, EJSONNumberDecoding.eDecodeAsDouble);
	}

	public static object Decode(string sJSON, EJSONNumberDecoding eNumbers)
	{
		if (string.IsNullOrEmpty(sJSON))
			return null;
		int nIndex = 0;
		bool bSuccess = true;
		object oValue = ParseValue(sJSON, ref nIndex, ref bSuccess);
		SkipWhite(sJSON, ref nIndex);
		if (!bSuccess || nIndex != sJSON.Length)
			return null;
		return oValue;
	}

	public static string Encode(object oValue)
	{
		return Encode(oValue, false);
	}

	/// <summary>
	/// bPretty puts each member on its own indented line.
	/// </summary>
	public static string Encode(object oValue, bool bPretty)
	{
		StringBuilder sb = new StringBuilder();
		WriteValue(sb, oValue, bPretty, 0);
		return sb.ToString();
	}

	//// Reading ////

	static void SkipWhite(string s, ref int i)
	{
		while (i < s.Length && char.IsWhiteSpace(s[i]))
			i++;
	}

	static object ParseValue(string s, ref int i, ref bool bSuccess)
	{
		SkipWhite(s, ref i);
		if (i >= s.Length) { bSuccess = false; return null; }
		char c = s[i];
		if (c == '{') return ParseObject(s, ref i, ref bSuccess);
		if (c == '[') return ParseArray(s, ref i, ref bSuccess);
		if (c == '"') return ParseString(s, ref i, ref bSuccess);
		if (c == '-' || char.IsDigit(c)) return ParseNumber(s, ref i, ref bSuccess);
		if (string.CompareOrdinal(s, i, "true", 0, 4) == 0) { i += 4; return true; }
		if (string.CompareOrdinal(s, i, "false", 0, 5) == 0) { i += 5; return false; }
		if (string.CompareOrdinal(s, i, "null", 0, 4) == 0) { i += 4; return null; }
		bSuccess = false;
		return null;
	}

	static Hashtable ParseObject(string s, ref int i, ref bool bSuccess)
	{
		Hashtable oTable = new Hashtable();
		i++;
		SkipWhite(s, ref i);
		if (i < s.Length && s[i] == '}') { i++; return oTable; }
		while (bSuccess)
		{
			SkipWhite(s, ref i);
			if (i >= s.Length || s[i] != '"') { bSuccess = false; break; }
			string sKey = ParseString(s, ref i, ref bSuccess);
			SkipWhite(s, ref i);
			if (!bSuccess || i >= s.Length || s[i] != ':') { bSuccess = false; break; }
			i++;
			object oValue = ParseValue(s, ref i, ref bSuccess);
			if (!bSuccess) break;
			oTable[sKey] = oValue;
			SkipWhite(s, ref i);
			if (i < s.Length && s[i] == ',') { i++; continue; }
			if (i < s.Length && s[i] == '}') { i++; return oTable; }
			bSuccess = false;
		}
		return null;
	}

	static ArrayList ParseArray(string s, ref int i, ref bool bSuccess)
	{
		ArrayList oList = new ArrayList();
		i++;
		SkipWhite(s, ref i);
		if (i < s.Length && s[i] == ']') { i++; return oList; }
		while (bSuccess)
		{
			object oValue = ParseValue(s, ref i, ref bSuccess);
			if (!bSuccess) break;
			oList.Add(oValue);
			SkipWhite(s, ref i);
			if (i < s.Length && s[i] == ',') { i++; continue; }
			if (i < s.Length && s[i] == ']') { i++; return oList; }
			bSuccess = false;
		}
		return null;
	}

	static string ParseString(string s, ref int i, ref bool bSuccess)
	{
		StringBuilder sb = new StringBuilder();
		i++;
		while (i < s.Length)
		{
			char c = s[i++];
			if (c == '"')
				return sb.ToString();
			if (c != '\\')
			{
				sb.Append(c);
				continue;
			}
			if (i >= s.Length) break;
			c = s[i++];
			switch (c)
			{
				case 'b': sb.Append('\b'); break;
				case 'f': sb.Append('\f'); break;
				case 'n': sb.Append('\n'); break;
				case 'r': sb.Append('\r'); break;
				case 't': sb.Append('\t'); break;
				case 'u':
					if (i + 4 > s.Length) { bSuccess = false; return null; }
					sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber));
					i += 4;
					break;
				default: sb.Append(c); break;
			}
		}
		bSuccess = false;
		return null;
	}

	static object ParseNumber(string s, ref int i, ref bool bSuccess)
	{
		int nStart = i;
		while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0)
			i++;
		double d;
		if (!double.TryParse(s.Substring(nStart, i - nStart), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
		{
			bSuccess = false;
			return null;
		}
		return d;
	}

	//// Writing ////

	static void WriteValue(StringBuilder sb, object o, bool bPretty, int nDepth)
	{
		if (o == null) { sb.Append("null"); return; }
		if (o is string) { WriteString(sb, (string)o); return; }
		if (o is bool) { sb.Append((bool)o ? "true" : "false"); return; }
		if (o is char) { WriteString(sb, o.ToString()); return; }
		if (o is Enum) { WriteString(sb, o.ToString()); return; }
		if (o is IDictionary)
		{
			IDictionary oDict = (IDictionary)o;
			sb.Append('{');
			bool bFirst = true;
			foreach (DictionaryEntry de in oDict)
			{
				if (!bFirst) sb.Append(',');
				bFirst = false;
				NewLine(sb, bPretty, nDepth + 1);
				WriteString(sb, de.Key.ToString());
				sb.Append(bPretty ? ": " : ":");
				WriteValue(sb, de.Value, bPretty, nDepth + 1);
			}
			if (!bFirst) NewLine(sb, bPretty, nDepth);
			sb.Append('}');
			return;
		}
		if (o is IEnumerable)
		{
			sb.Append('[');
			bool bFirst = true;
			foreach (object oItem in (IEnumerable)o)
			{
				if (!bFirst) sb.Append(',');
				bFirst = false;
				NewLine(sb, bPretty, nDepth + 1);
				WriteValue(sb, oItem, bPretty, nDepth + 1);
			}
			if (!bFirst) NewLine(sb, bPretty, nDepth);
			sb.Append(']');
			return;
		}
		if (o is IConvertible)
		{
			sb.Append(Convert.ToDouble(o, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture));
			return;
		}
		WriteString(sb, o.ToString());
	}

	static void NewLine(StringBuilder sb, bool bPretty, int nDepth)
	{
		if (!bPretty) return;
		sb.Append('\n');
		sb.Append('\t', nDepth);
	}

	static void WriteString(StringBuilder sb, string s)
	{
		sb.Append('"');
		foreach (char c in s)
		{
			switch (c)
			{
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				default:
					if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
					else sb.Append(c);
					break;
			}
		}
		sb.Append('"');
	}
}
