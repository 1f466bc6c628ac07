/*
 * Holds a finished request's status code, raw body and merged headers; Text decodes the body as
 * UTF-8, or gives null when there is no body.
 */
using System.Collections.Generic;

namespace HTTP
{
	public class Response
	{
		public Response(int nStatus, byte[] aBytes, Dictionary<string, string> oHeaders)
		{
			status = nStatus;
			Bytes = aBytes;
			headers = oHeaders;
		}

		public int status { get; private set; }
		public byte[] Bytes { get; private set; }
		public Dictionary<string, string> headers { get; private set; }
		public string Text { get { return Bytes == null ? null : System.Text.Encoding.UTF8.GetString(Bytes); } }
	}
}
