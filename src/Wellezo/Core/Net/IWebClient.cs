namespace Wellezo.Core.Net
{
    public interface IWebClient
    {
        /// <summary>
        /// A GET request.
        /// </summary>
        IWebRequest CreateRequest(string url);

        /// <summary>
        /// A request with the given method; body (may be null) is sent as UTF-8 JSON text.
        /// </summary>
        IWebRequest CreateRequest(WebMethod method, string url, string body);
    }
}
