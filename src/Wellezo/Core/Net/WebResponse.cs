using System.Collections.Generic;

namespace Wellezo.Core.Net
{
    /// <summary>
    /// What the server answered: status, headers and body text.
    /// </summary>
    public class WebResponse
    {
        public WebResponse(int statusCode, string text, Dictionary<string, string> headers)
        {
            StatusCode = statusCode;
            Text = text;
            Headers = headers;
        }

        public int StatusCode { get; private set; }

        public string Text { get; private set; }

        public Dictionary<string, string> Headers { get; private set; }
    }
}
