/*
 * Sends one HTTP request on a background task through a shared HttpClient. Callers fill headers,
 * Bytes and timeout, call Send, then poll isDone. SendAsync sets response or exception before it
 * writes the volatile done flag last, so a caller who sees isDone true also sees the result.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace HTTP
{
	/// <summary>
	/// One HTTP request, sent in the background; poll isDone, then read response or exception.
	/// </summary>
	public class Request
	{
		/// <summary>
		/// The client's own timeout is infinite, so only each request's timeout in SendAsync
		/// applies. Cookies are off, so no cookie state carries between requests.
		/// </summary>
		private static readonly HttpClient ms_Client = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

		private volatile bool m_bDone;

		public Request(string sMethod, string sUrl)
		{
			method = sMethod;
			uri = sUrl;
			headers = new Dictionary<string, string>();
			timeout = 60f;
		}

		public string method { get; private set; }
		public string uri { get; private set; }
		/// <summary>
		/// Seconds before the request fails with a TimeoutException.
		/// </summary>
		public float timeout { get; set; }
		public Dictionary<string, string> headers { get; private set; }
		public byte[] Bytes { get; set; }

		public bool isDone { get { return m_bDone; } }
		public Exception exception { get; private set; }
		public Response response { get; private set; }

		public void Send()
		{
			m_bDone = false;
			Task.Run(SendAsync);
		}

		async Task SendAsync()
		{
			try
			{
				HttpRequestMessage oMessage = new HttpRequestMessage(new HttpMethod(string.IsNullOrEmpty(method) ? "GET" : method), uri);
				string sContentType = null;
				if (Bytes != null)
					oMessage.Content = new ByteArrayContent(Bytes);
				foreach (KeyValuePair<string, string> header in headers)
				{
					// Content-Type must go on the content headers, not the request headers. It is
					// held back here and applied only when Bytes gave a body; otherwise it is
					// dropped.
					if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
						sContentType = header.Value;
					else
						oMessage.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
				if (oMessage.Content != null && sContentType != null)
					oMessage.Content.Headers.TryAddWithoutValidation("Content-Type", sContentType);

				Task<HttpResponseMessage> oSend = ms_Client.SendAsync(oMessage);
				// The race does not cancel the send: after a timeout the HttpClient call keeps
				// running and its result is ignored.
				if (await Task.WhenAny(oSend, Task.Delay(TimeSpan.FromSeconds(timeout))) != oSend)
					throw new TimeoutException("Request timed out after " + timeout + " s: " + uri);
				HttpResponseMessage oResult = await oSend;
				byte[] aBody = await oResult.Content.ReadAsByteArrayAsync();
				// Response and content headers are merged case-insensitively, with repeated values
				// joined by commas; a content header with the same name overwrites a response
				// header.
				Dictionary<string, string> oHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				foreach (KeyValuePair<string, IEnumerable<string>> h in oResult.Headers)
					oHeaders[h.Key] = string.Join(",", h.Value);
				foreach (KeyValuePair<string, IEnumerable<string>> h in oResult.Content.Headers)
					oHeaders[h.Key] = string.Join(",", h.Value);
				response = new Response((int)oResult.StatusCode, aBody, oHeaders);
			}
			catch (Exception e)
			{
				exception = e;
			}
			m_bDone = true;
		}
	}
}
