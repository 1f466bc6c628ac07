using Wellezo.Core.Util;

namespace Wellezo.Core.Net
{
    /// <summary>
    /// Outcome of a web request. Response is set whenever the server answered, an error status
    /// included; it is null when no answer came (no connection, timeout).
    /// </summary>
    public class WebResult : Result<WebRequestError>
    {
        public WebResult(WebResponse response)
        {
            Response = response;
        }

        public WebResult(WebResponse response, ErrorInfo<WebRequestError> errorInfo) : base(errorInfo)
        {
            Response = response;
        }

        public WebResponse Response { get; private set; }
    }
}
