using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Client of the cloud data service, a Parse-style REST store of rows in named classes under
/// "&lt;services base URL&gt;parse/classes/&lt;class&gt;" (the base URL as the services use it, see
/// ServicesSettings). With no URL the operations end at once with the error "offline".
/// Operations finish on the main thread in Process (driven by CParseWrapper.Update).
/// </summary>
public static class ZParse
{
	public static string AppID { get; set; }
	public static string RestApiKey { get; set; }
	public static bool Logging { get; set; }

	private static List<ZParseOperation> ms_Operations = new List<ZParseOperation>();
	private static string ms_sServerUrl;

	static string ServerUrl
	{
		get
		{
			if (ms_sServerUrl == null)
			{
				string sBase = new Wellezo.Dravalin.Services.Common.ServicesSettings(null, null).BaseUrl;
				ms_sServerUrl = string.IsNullOrEmpty(sBase) ? string.Empty : sBase.TrimEnd('/') + "/parse/";
			}
			return ms_sServerUrl;
		}
	}

	public static ZParseOperation Send(string sMethod, string sPath, Hashtable oBody)
	{
		ZParseOperation oOperation = new ZParseOperation();
		if (ServerUrl.Length > 0)
		{
			HTTP.Request oRequest = new HTTP.Request(sMethod, ServerUrl + sPath);
			oRequest.timeout = 30f;
			if (AppID != null) oRequest.headers["X-Parse-Application-Id"] = AppID;
			if (RestApiKey != null) oRequest.headers["X-Parse-REST-API-Key"] = RestApiKey;
			if (oBody != null)
			{
				oRequest.headers["Content-Type"] = "application/json";
				oRequest.Bytes = Encoding.UTF8.GetBytes(ZMiniJSON.Encode(oBody));
			}
			oRequest.Send();
			oOperation.m_Request = oRequest;
		}
		ms_Operations.Add(oOperation);
		return oOperation;
	}

	/// <summary>
	/// Adds a row; the answer's "objectId" names it.
	/// </summary>
	public static ZParseOperation CreateAsync(string sClass, Hashtable oFields)
	{
		return Send("POST", "classes/" + sClass, oFields);
	}

	public static ZParseOperation UpdateAsync(string sClass, string sObjectId, Hashtable oFields)
	{
		return Send("PUT", "classes/" + sClass + "/" + Uri.EscapeDataString(sObjectId), oFields);
	}

	/// <summary>
	/// Ends the operations whose answers have come.
	/// </summary>
	public static void Process()
	{
		for (int i = 0; i < ms_Operations.Count; )
		{
			if (ms_Operations[i].Process())
				ms_Operations.RemoveAt(i);
			else
				i++;
		}
	}
}
