using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using Wellezo.Core.JsonUtil;

/// <summary>
/// The game's JSON in the shapes its scripts read: objects decode to Hashtable, arrays to ArrayList, numbers to
/// double, and true/false/null to bool and null. Decode returns null when the text is not JSON. The text itself is
/// read and written by Wellezo.Core.JsonUtil.Json.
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
		return ToGameShape(Json.Deserialize(sJSON));
	}

	public static string Encode(object oValue)
	{
		return Json.Serialize(oValue);
	}

	/// <summary>
	/// bPretty puts each member on its own indented line.
	/// </summary>
	public static string Encode(object oValue, bool bPretty)
	{
		string sJSON = Json.Serialize(oValue);
		if (!bPretty)
			return sJSON;
		using (JsonDocument oDoc = JsonDocument.Parse(sJSON))
			return JsonSerializer.Serialize(oDoc.RootElement, new JsonSerializerOptions { WriteIndented = true });
	}

	static object ToGameShape(object oValue)
	{
		if (oValue is Dictionary<string, object> oDict)
		{
			Hashtable oTable = new Hashtable();
			foreach (KeyValuePair<string, object> kvp in oDict)
				oTable[kvp.Key] = ToGameShape(kvp.Value);
			return oTable;
		}
		if (oValue is List<object> oList)
		{
			ArrayList oArray = new ArrayList();
			foreach (object oItem in oList)
				oArray.Add(ToGameShape(oItem));
			return oArray;
		}
		if (oValue is long)
			return (double)(long)oValue;
		return oValue;
	}
}
