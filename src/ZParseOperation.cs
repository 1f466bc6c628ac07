using System;
using System.Collections;

/// <summary>
/// One request to the cloud data service (see ZParse). Poll IsDone, or set Callback, which runs on
/// the main thread when it ends. Result is the answer's text; Results its "results" rows for a
/// query; Object the answered object otherwise; Error is null on success.
/// </summary>
public class ZParseOperation
{
	internal HTTP.Request m_Request;

	public bool IsDone { get; private set; }
	public string Error { get; private set; }
	public string Result { get; private set; }
	public ArrayList Results { get; private set; }
	public Hashtable Object { get; private set; }
	public Action<ZParseOperation> Callback { get; set; }

	/// <summary>
	/// Called each frame by ZParse until it returns true.
	/// </summary>
	internal bool Process()
	{
		if (m_Request != null && !m_Request.isDone)
			return false;
		if (m_Request == null)
			Error = "offline";
		else if (m_Request.exception != null)
			Error = m_Request.exception.Message;
		else if (m_Request.response == null || m_Request.response.status >= 300)
			Error = m_Request.response == null ? "no response" : "HTTP " + m_Request.response.status + " " + m_Request.response.Text;
		else
		{
			Result = m_Request.response.Text;
			Object = ZMiniJSON.Decode(Result) as Hashtable;
			if (Object != null)
				Results = Object["results"] as ArrayList;
		}
		if (Error != null && ZParse.Logging)
			UnityEngine.Debug.LogWarning("ZParse: " + Error);
		IsDone = true;
		if (Callback != null)
			Callback(this);
		return true;
	}
}
