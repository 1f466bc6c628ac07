using System.Collections.Generic;

/// <summary>
/// One request to the game's server (queued with RenrobexServer.QueueOperation): Method and
/// PartialUrl (relative to the server's base URL) with Data as the body. Whoever runs it calls
/// Send with the base URL, then Process each frame until it returns true; IsDone, Result (the
/// answer's text) and Error (null on success) are then set.
/// </summary>
public class ZServerOperation
{
	private HTTP.Request m_Request;

	public string Method { get; set; }
	public string PartialUrl { get; set; }
	public byte[] Data { get; set; }

	public bool IsDone { get; private set; }
	public string Result { get; private set; }
	public string Error { get; private set; }

	public void Send(string sBaseUrl, Dictionary<string, string> oHeaders = null)
	{
		m_Request = new HTTP.Request(Method ?? "GET", sBaseUrl.TrimEnd('/') + "/" + PartialUrl);
		m_Request.timeout = 30f;
		if (oHeaders != null)
		{
			foreach (KeyValuePair<string, string> header in oHeaders)
				m_Request.headers[header.Key] = header.Value;
		}
		if (Data != null)
		{
			if (!m_Request.headers.ContainsKey("Content-Type"))
				m_Request.headers["Content-Type"] = "application/json";
			m_Request.Bytes = Data;
		}
		m_Request.Send();
	}

	/// <summary>
	/// True once the answer is in (or the request failed).
	/// </summary>
	public bool Process()
	{
		if (IsDone)
			return true;
		if (m_Request == null)
		{
			Fail("not sent");
			return true;
		}
		if (!m_Request.isDone)
			return false;
		if (m_Request.exception != null)
			Fail(m_Request.exception.Message);
		else if (m_Request.response == null || m_Request.response.status >= 300)
			Fail(m_Request.response == null ? "no response" : "HTTP " + m_Request.response.status);
		else
		{
			Result = m_Request.response.Text;
			IsDone = true;
		}
		return true;
	}

	/// <summary>
	/// Ends the operation with an error, e.g. when there is no server to send it to.
	/// </summary>
	public void Fail(string sError)
	{
		Error = sError;
		IsDone = true;
	}
}
