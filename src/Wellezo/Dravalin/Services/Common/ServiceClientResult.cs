using Wellezo.Core.Net;
using Wellezo.Core.Util;

namespace Wellezo.Dravalin.Services.Common
{
    /// <summary>
    /// Outcome of a service request. Response is what the server sent (null when nothing came
    /// back); ResponseValue is its body as T, also for an error answer when the body could be read.
    /// IsRetryable tells whether the failure may pass on a later try (no answer, timeout, server
    /// error 5xx).
    /// </summary>
    public class ServiceClientResult<T> : Result<TransportError>
    {
        public ServiceClientResult(WebResponse response, T responseValue)
        {
            Response = response;
            ResponseValue = responseValue;
        }

        public ServiceClientResult(WebResponse response, T responseValue, ErrorInfo<TransportError> errorInfo, bool isRetryable)
            : base(errorInfo)
        {
            Response = response;
            ResponseValue = responseValue;
            IsRetryable = isRetryable;
        }

        public WebResponse Response { get; private set; }

        public T ResponseValue { get; private set; }

        public bool IsRetryable { get; private set; }
    }
}
