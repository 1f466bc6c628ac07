// Stand-in for Facebook.Unity's result interfaces (IResult and the typed results) and delegates.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    /// <summary>
    /// The SDK's typed results add members of their own (the login result's access token, the graph
    /// result's list and texture, the app request's id and recipients); in this stub all three add
    /// nothing to IResult.
    /// </summary>
    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }
    public interface IAppRequestResult : IResult { }

    // One answer of the stand-in service: the JSON text and, parsed from it, its dictionary
    // (objects, lists, strings, long or double numbers, bools).
    internal class StandInResult : ILoginResult, IGraphResult, IAppRequestResult
    {
        private static readonly JsonSerializerOptions ms_oOptions = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public StandInResult(Dictionary<string, object> oAnswer, string sError = null, bool bCancelled = false)
        {
            RawResult = JsonSerializer.Serialize(oAnswer, ms_oOptions);
            using (JsonDocument oDoc = JsonDocument.Parse(RawResult))
                ResultDictionary = (Dictionary<string, object>)Parse(oDoc.RootElement);
            Error = sError;
            Cancelled = bCancelled;
        }

        private static object Parse(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Parse(p.Value));
                case JsonValueKind.Array: return e.EnumerateArray().Select(Parse).ToList();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: long n; return e.TryGetInt64(out n) ? (object)n : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        public static StandInResult Failed(string sError)
        {
            return new StandInResult(new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "message", sError } } } }, sError);
        }

        public string Error { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public string RawResult { get; private set; }
        public bool Cancelled { get; private set; }
    }
}
