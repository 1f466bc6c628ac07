/*
 * Every public Request overload funnels into Send, which builds the URL, places the parameters and
 * sets the headers. A continuation then parses the answer as a JSON object or keeps it as text,
 * and ToResult wraps it in a ServiceClientResult. The session from SetSession and the secret from
 * SetInternalAuth are shared state, so every request made after a change carries the new headers.
 * Failures are logged and sorted into timeout, server answer or no answer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Wellezo.Core.JsonUtil;
using Wellezo.Core.Net;
using Wellezo.Core.Tasks;
using Wellezo.Core.Util;
using Wellezo.Core.ZLogger;

namespace Wellezo.Dravalin.Services.Common
{
    /// <summary>
    /// Sends requests to the services at ServicesSettings.BaseUrl + uri. Parameters go in the query
    /// string for GET and DELETE and as a JSON body otherwise. Every request carries the app id,
    /// the session (zid, network, user id, token) when there is one, and the app secret when
    /// internal auth is set.
    /// </summary>
    public class ServiceClient : IServiceClient
    {
        public const string AppIdHeader = "X-Wellezo-App-Id";
        public const string ZidHeader = "X-Wellezo-Zid";
        public const string SnidHeader = "X-Wellezo-Snid";
        public const string SnuidHeader = "X-Wellezo-Snuid";
        public const string TokenHeader = "X-Wellezo-Token";
        public const string AppSecretHeader = "X-Wellezo-App-Secret";

        private static readonly Logger log = new Logger(typeof(ServiceClient));

        private readonly IWebClient webClient;
        private readonly ServicesSettings settings;
        /// <summary>
        /// Null until SetInternalAuth is called; while it is null, no secret header is sent.
        /// </summary>
        private string appSecret;

        public ServiceClient(IWebClient webClient, ServicesSettings settings)
        {
            this.webClient = webClient;
            this.settings = settings;
        }

        /// <summary>
        /// True only for a session whose token is non-empty. A session without a token still adds
        /// its zid, network and user id headers.
        /// </summary>
        public bool HasUserAuth
        {
            get { return Session != null && Session.HasToken; }
        }

        public ServiceSession Session { get; private set; }

        public void SetInternalAuth(string appSecret)
        {
            this.appSecret = appSecret;
        }

        public void SetSession(ServiceSession session)
        {
            Session = session;
        }

        public Task<ServiceClientResult<Dictionary<string, object>>> RequestJson(string uri, WebMethod method, Dictionary<string, object> requestParams)
        {
            return RequestJson(uri, method, requestParams, Session);
        }

        /// <summary>
        /// overrideSession replaces the client's session for this call only. Passing null sends no
        /// session headers at all, unlike the overload without this parameter.
        /// </summary>
        public Task<ServiceClientResult<Dictionary<string, object>>> RequestJson(string uri, WebMethod method, Dictionary<string, object> requestParams, ServiceSession overrideSession)
        {
            return Send(uri, method, requestParams, null, overrideSession).Callback(task => ToJsonResult(task, method + " " + uri));
        }

        public Task<ServiceClientResult<string>> RequestString(string uri, WebMethod method, Dictionary<string, object> requestParams)
        {
            return RequestString(uri, method, requestParams, Session);
        }

        /// <summary>
        /// The string is sent as the raw body. Because requestParams is null here, the body is
        /// handed to CreateRequest even for GET or DELETE.
        /// </summary>
        public Task<ServiceClientResult<string>> RequestString(string uri, WebMethod method, string request)
        {
            return Send(uri, method, null, request, Session).Callback(task => ToStringResult(task));
        }

        public Task<ServiceClientResult<string>> RequestString(string uri, WebMethod method, Dictionary<string, object> requestParams, ServiceSession overrideSession)
        {
            return Send(uri, method, requestParams, null, overrideSession).Callback(task => ToStringResult(task));
        }

        private Task<WebResult> Send(string uri, WebMethod method, Dictionary<string, object> requestParams, string body, ServiceSession session)
        {
            // Trimming both sides leaves exactly one slash at the join: "a/" and "/b" give "a/b".
            string url = settings.BaseUrl.TrimEnd('/') + "/" + uri.TrimStart('/');
            if (requestParams != null)
            {
                // When parameters are given, their JSON replaces any body passed in. With null
                // parameters, the given body is sent as it is.
                if (method == WebMethod.Get || method == WebMethod.Delete)
                {
                    url += ToQuery(requestParams);
                }
                else
                {
                    body = Json.Serialize(requestParams);
                }
            }

            IWebRequest request = webClient.CreateRequest(method, url, body);
            request.Headers[AppIdHeader] = settings.WellezoAppId ?? string.Empty;
            if (session != null)
            {
                // A default Zid or Snuid wraps null, so the header falls back to an empty string.
                request.Headers[ZidHeader] = session.Zid.ToString() ?? string.Empty;
                request.Headers[SnidHeader] = ((int)session.Snid).ToString();
                request.Headers[SnuidHeader] = session.Snuid.ToString() ?? string.Empty;
                request.Headers[TokenHeader] = session.Token ?? string.Empty;
            }
            if (appSecret != null)
            {
                request.Headers[AppSecretHeader] = appSecret;
            }
            log.Debug(method + " " + url);
            return request.Send();
        }

        private static string ToQuery(Dictionary<string, object> requestParams)
        {
            var sb = new StringBuilder();
            foreach (var param in requestParams)
            {
                // Strings go unquoted, and any other value goes as its JSON text. Keys and values
                // are percent-escaped, and the first pair opens with '?': {"a":"x y"} gives
                // "?a=x%20y".
                string value = param.Value as string ?? Json.Serialize(param.Value);
                sb.Append(sb.Length == 0 ? '?' : '&').Append(Uri.EscapeDataString(param.Key)).Append('=').Append(Uri.EscapeDataString(value));
            }
            return sb.ToString();
        }

        private ServiceClientResult<Dictionary<string, object>> ToJsonResult(Task<WebResult> task, string request)
        {
            WebResult result = task.Result;
            WebResponse response = result.Response;
            // A body that is not a JSON object becomes null. A successful answer with such a body
            // is reported as CouldNotDeserializeResponse and is not retryable; a failed answer
            // keeps its own error.
            var json = response == null ? null : Json.Deserialize(response.Text) as Dictionary<string, object>;
            if (result.IsSuccessful && json == null)
            {
                return Failed(response, json, TransportError.CouldNotDeserializeResponse, "The answer to " + request + " is not a JSON object.", null, false);
            }
            return ToResult(result, json);
        }

        private ServiceClientResult<string> ToStringResult(Task<WebResult> task)
        {
            WebResult result = task.Result;
            return ToResult(result, result.Response == null ? null : result.Response.Text);
        }

        private ServiceClientResult<T> ToResult<T>(WebResult result, T value)
        {
            if (result.IsSuccessful)
            {
                return new ServiceClientResult<T>(result.Response, value);
            }
            WebRequestError error = result.ErrorInfo.Error;
            TransportError transportError;
            // A timeout takes precedence. Otherwise any answer from the server counts as
            // InternalError, and no answer at all counts as Unknown.
            if (error.ErrorType == WebError.Timeout)
            {
                transportError = TransportError.Timeout;
            }
            else if (result.Response != null)
            {
                transportError = TransportError.InternalError;
            }
            else
            {
                transportError = TransportError.Unknown;
            }
            // A failure is retryable when there is no answer or the answer is a 5xx. For example,
            // a 404 gives InternalError with retryable false, and a timeout without a response
            // gives Timeout with retryable true.
            bool retryable = result.Response == null || result.Response.StatusCode >= 500;
            return Failed(result.Response, value, transportError, result.ErrorInfo.Message, result.ErrorInfo, retryable);
        }

        private static ServiceClientResult<T> Failed<T>(WebResponse response, T value, TransportError error, string message, ErrorInfo inner, bool retryable)
        {
            // Every failure is logged at error level, with the inner error's string appended when
            // there is one.
            log.Error("Service request failed: " + message + (inner == null ? string.Empty : " [" + inner.ErrorString + "]"));
            return new ServiceClientResult<T>(response, value, new ErrorInfo<TransportError>(error, message, inner), retryable);
        }
    }
}
