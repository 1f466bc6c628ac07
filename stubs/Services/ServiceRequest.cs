// Stand-in for the maker's service servers: one request as the server received it.
using System;
using System.Collections.Generic;

namespace StandIn.Services
{
    /// <summary>
    /// A request the server received: method, path (no leading slash, no query), query values,
    /// headers, body text and body JSON, and the session the SDK sent in its headers.
    /// </summary>
    public class ServiceRequest
    {
        public ServiceRequest(string method, string path, Dictionary<string, string> query, Dictionary<string, string> headers, string body)
        {
            Method = method;
            Path = path;
            Query = query;
            Headers = headers;
            Body = body;
            Json = JsonText.Parse(body);
            Time = DateTime.UtcNow;
        }

        public string Method { get; private set; }

        public string Path { get; private set; }

        public Dictionary<string, string> Query { get; private set; }

        public Dictionary<string, string> Headers { get; private set; }

        public string Body { get; private set; }

        /// <summary>
        /// The body parsed as JSON, or null.
        /// </summary>
        public object Json { get; private set; }

        public DateTime Time { get; private set; }

        /// <summary>
        /// What the service that answered made of the request, in a few words (printed with it), or null.
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// Notes a batch: its size and the first few of its items, e.g. "5 calls (count session started, ...)".
        /// </summary>
        public void NoteBatch(string one, string many, List<string> items)
        {
            Note = items.Count + " " + (items.Count == 1 ? one : many) + (items.Count == 0 ? ""
                : " (" + string.Join(", ", items.GetRange(0, Math.Min(4, items.Count))) + (items.Count > 4 ? ", ..." : "") + ")");
        }

        /// <summary>
        /// The body's JSON object, or an empty one.
        /// </summary>
        public Dictionary<string, object> JsonObject
        {
            get { return Json as Dictionary<string, object> ?? new Dictionary<string, object>(); }
        }

        public string AppId { get { return Header("X-Wellezo-App-Id"); } }

        public string Zid { get { return Header("X-Wellezo-Zid"); } }

        public string Snid { get { return Header("X-Wellezo-Snid"); } }

        public string Snuid { get { return Header("X-Wellezo-Snuid"); } }

        public string Token { get { return Header("X-Wellezo-Token"); } }

        public string Header(string name)
        {
            string value;
            return Headers.TryGetValue(name, out value) && value.Length > 0 ? value : null;
        }

        /// <summary>
        /// A string member of the body's JSON object (numbers as their text), or null.
        /// </summary>
        public string Field(string name)
        {
            object value;
            return JsonObject.TryGetValue(name, out value) && value != null ? System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) : null;
        }

        public override string ToString()
        {
            return Method + " /" + Path;
        }
    }
}
