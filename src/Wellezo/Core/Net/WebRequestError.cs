namespace Wellezo.Core.Net
{
    /// <summary>
    /// Why a web request failed; StatusCode is the HTTP status when the server answered.
    /// </summary>
    public class WebRequestError
    {
        public WebRequestError(WebError errorType, int statusCode)
        {
            ErrorType = errorType;
            StatusCode = statusCode;
        }

        public WebError ErrorType { get; private set; }

        public int StatusCode { get; private set; }

        public override string ToString()
        {
            return StatusCode == 0 ? ErrorType.ToString() : ErrorType + " (HTTP " + StatusCode + ")";
        }
    }
}
