using System.Threading.Tasks;

namespace Wellezo.Dravalin.Services.Common
{
    /// <summary>
    /// This service allows the user to connect via a user or a server side session.
    /// </summary>
    public interface IServiceClient
    {
        /// <summary>
        /// Whether a user session is present; requests can also run with internal auth alone.
        /// </summary>
        bool HasUserAuth { get; }

        ServiceSession Session { get; }

        /// <summary>
        /// This method is for requesting a JSON resource from a service. The method adds the user and server side session if they exist.
        /// </summary>
        Task<ServiceClientResult<System.Collections.Generic.Dictionary<string, object>>> RequestJson(string uri, Core.Net.WebMethod method, System.Collections.Generic.Dictionary<string, object> requestParams);

        /// <summary>
        /// Requests the json.
        /// </summary>
        /// 
        /// <returns>The json.</returns>
        /// <param name="uri">URI.</param>
        /// <param name="method">Method.</param>
        /// <param name="requestParams">Request parameters.</param>
        /// <param name="overrideSession">Overriden session to use.</param>
        Task<ServiceClientResult<System.Collections.Generic.Dictionary<string, object>>> RequestJson(string uri, Core.Net.WebMethod method, System.Collections.Generic.Dictionary<string, object> requestParams, ServiceSession overrideSession);

        /// <summary>
        /// This method is for requesting a string resource.
        /// </summary>
        Task<ServiceClientResult<string>> RequestString(string uri, Core.Net.WebMethod method, System.Collections.Generic.Dictionary<string, object> requestParams);

        /// <summary>
        /// This method is for requesting a string resource.
        /// </summary>
        Task<ServiceClientResult<string>> RequestString(string uri, Core.Net.WebMethod method, string request);

        /// <summary>
        /// This method is for requesting a string resource.
        /// </summary>
        /// <returns>The string.</returns>
        /// <param name="uri">URI.</param>
        /// <param name="method">Method.</param>
        /// <param name="requestParams">Request parameters.</param>
        /// <param name="overrideSession">Overriden session to use.</param>
        Task<ServiceClientResult<string>> RequestString(string uri, Core.Net.WebMethod method, System.Collections.Generic.Dictionary<string, object> requestParams, ServiceSession overrideSession);

        /// <summary>
        /// Sets the app secret for server-side auth, separate from the user session set by
        /// SetSession.
        /// </summary>
        void SetInternalAuth(string appSecret);

        /// <summary>
        /// Replaces the user session attached to later requests. The overloads that take
        /// overrideSession use their own session for that single call instead.
        /// </summary>
        void SetSession(ServiceSession session);
    }
}
