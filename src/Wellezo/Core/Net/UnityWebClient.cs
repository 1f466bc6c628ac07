/*
 * Sends HTTP requests through one HttpClient shared by every instance, and turns the expected
 * failures into a WebResult instead of an exception. CreateRequest copies the configured timeout
 * into a Request, and the caller may change Timeout and Headers before Send, which reads them when
 * the message is built. A 2xx answer gives a result with no error. Any other answer keeps the
 * response and adds a Status or BadRequest error. When no answer comes, the response is null and
 * the status is 0.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Wellezo.Core.Util;

namespace Wellezo.Core.Net
{
    /// <summary>
    /// IWebClient over HTTP. Requests run in the background; their tasks complete off the main
    /// thread, and the SDK's continuations (Wellezo.Core.Tasks) bring the results back to it.
    /// </summary>
    public class UnityWebClient : IWebClient
    {
        /// <summary>
        /// The shared client's timeout is infinite, so only each request's own
        /// CancellationTokenSource limits how long it waits.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        private readonly NetSettings settings;

        public UnityWebClient(NetSettings settings)
        {
            this.settings = settings;
        }

        public IWebRequest CreateRequest(string url)
        {
            // A plain GET with no body.
            return CreateRequest(WebMethod.Get, url, null);
        }

        public IWebRequest CreateRequest(WebMethod method, string url, string body)
        {
            // Each request starts with the timeout the settings hold at creation; changing the
            // settings later doesn't reach requests already made.
            return new Request(method, url, body, settings.RequestTimeoutSeconds);
        }

        private class Request : IWebRequest
        {
            private readonly WebMethod method;
            private readonly string url;
            private readonly string body;

            public Request(WebMethod method, string url, string body, int timeout)
            {
                this.method = method;
                this.url = url;
                this.body = body;
                Timeout = timeout;
                Headers = new Dictionary<string, string>();
            }

            public int Timeout { get; set; }

            public Dictionary<string, string> Headers { get; private set; }

            public Task<WebResult> Send()
            {
                // An exception SendAsync doesn't catch comes back as a faulted task rather than
                // being thrown here.
                return SendAsync();
            }

            private async Task<WebResult> SendAsync()
            {
                HttpRequestMessage message;
                try
                {
                    // The constructor rejects a url it can't use; that becomes a BadRequest
                    // failure with status 0 and no response, without touching the network.
                    message = new HttpRequestMessage(ToHttpMethod(method), url);
                }
                catch (Exception e)
                {
                    return Failed(null, WebError.BadRequest, 0, "Bad request to " + url, e);
                }
                foreach (var header in Headers)
                {
                    // Added without validation so names and values pass through as given; the bool
                    // the call returns is ignored.
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                if (body != null)
                {
                    // A null body sends no content; an empty string still sends content typed as
                    // application/json.
                    message.Content = new StringContent(body, Encoding.UTF8, "application/json");
                }

                // The limit starts here and covers both the send and reading the body; e.g.
                // Timeout 30 cancels the token 30 s later and ends in the
                // OperationCanceledException branch.
                using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(Timeout)))
                {
                    try
                    {
                        // ConfigureAwait(false) lets the rest run on a pool thread; nothing in
                        // this method touches engine objects.
                        using (HttpResponseMessage answer = await httpClient.SendAsync(message, timeout.Token).ConfigureAwait(false))
                        {
                            string text = await answer.Content.ReadAsStringAsync().ConfigureAwait(false);
                            var headers = new Dictionary<string, string>();
                            foreach (var header in answer.Headers)
                            {
                                // A header with several values becomes one comma-joined string.
                                // Only the answer's own headers are copied, so content headers
                                // such as Content-Type are not in this dictionary.
                                headers[header.Key] = string.Join(",", header.Value);
                            }
                            var response = new WebResponse((int)answer.StatusCode, text, headers);
                            if (answer.IsSuccessStatusCode)
                            {
                                return new WebResult(response);
                            }
                            // Only 400 maps to BadRequest; e.g. 404 or 500 give Status, and the
                            // code is kept both in the error and in the response.
                            WebError error = answer.StatusCode == System.Net.HttpStatusCode.BadRequest ? WebError.BadRequest : WebError.Status;
                            return Failed(response, error, response.StatusCode, method + " " + url + " answered " + response.StatusCode, null);
                        }
                    }
                    catch (OperationCanceledException e)
                    {
                        // The token firing surfaces as OperationCanceledException, which
                        // TaskCanceledException derives from, so an expired token always becomes
                        // Timeout.
                        return Failed(null, WebError.Timeout, 0, method + " " + url + " timed out after " + Timeout + " s", e);
                    }
                    catch (HttpRequestException e)
                    {
                        var socketError = e.InnerException as SocketException;
                        // Only a SocketException with HostNotFound directly inside the
                        // HttpRequestException counts as NoDns; refused connections and other
                        // failures give NetworkingError.
                        WebError error = socketError != null && socketError.SocketErrorCode == SocketError.HostNotFound ? WebError.NoDns : WebError.NetworkingError;
                        return Failed(null, error, 0, method + " " + url + " failed", e);
                    }
                }
            }

            private static WebResult Failed(WebResponse response, WebError error, int status, string message, Exception e)
            {
                // Wraps the reason and status in an ErrorInfo together with the caught exception,
                // if there was one.
                return new WebResult(response, new ErrorInfo<WebRequestError>(new WebRequestError(error, status), message, null, e));
            }

            private static HttpMethod ToHttpMethod(WebMethod method)
            {
                switch (method)
                {
                    case WebMethod.Post: return HttpMethod.Post;
                    case WebMethod.Put: return HttpMethod.Put;
                    case WebMethod.Delete: return HttpMethod.Delete;
                    // Any other value, Get included, is sent as GET.
                    default: return HttpMethod.Get;
                }
            }
        }
    }
}
