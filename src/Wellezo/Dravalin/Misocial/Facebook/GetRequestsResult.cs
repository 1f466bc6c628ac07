using System.Collections.Generic;
using Wellezo.Core.Util;

namespace Wellezo.Dravalin.Misocial.Facebook
{
    /// <summary>
    /// The player's pending app requests, each as Facebook describes it (id, from, message, data).
    /// </summary>
    public class GetRequestsResult : Result<FacebookResult>
    {
        public GetRequestsResult(List<Dictionary<string, object>> requests)
        {
            Requests = requests;
        }

        public GetRequestsResult(ErrorInfo<FacebookResult> error) : base(error)
        {
        }

        public List<Dictionary<string, object>> Requests { get; private set; }
    }
}
