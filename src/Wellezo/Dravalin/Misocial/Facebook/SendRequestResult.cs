using System.Collections.Generic;
using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Misocial.Facebook
{
    /// <summary>
    /// The app request Facebook made and the friends it went to.
    /// </summary>
    public class SendRequestResult : Result<FacebookResult>
    {
        public SendRequestResult(string requestId, List<Snuid> recipients)
        {
            RequestId = requestId;
            Recipients = recipients;
        }

        public SendRequestResult(ErrorInfo<FacebookResult> error) : base(error)
        {
        }

        public string RequestId { get; private set; }

        public List<Snuid> Recipients { get; private set; }
    }
}
