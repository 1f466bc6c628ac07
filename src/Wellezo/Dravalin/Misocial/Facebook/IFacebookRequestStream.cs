using System.Collections.Generic;
using System.Threading.Tasks;
using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Misocial.Facebook
{
    /// <summary>
    /// The IFacebookRequestStream objects provide an interface for facebook App Request methods such as sendRequest getRequests and deleteRequest
    /// </summary>
    public interface IFacebookRequestStream
    {
        /// <summary>
        /// Initiates a Facebook requests dialog to the current player
        /// </summary>
        ///
        /// <param name="message">The message to include in the sent requests</param>
        /// 
        /// <param name="data">The data to include in the sent requests</param>
        /// 
        /// <param name="recipients">The recipients to send requests to. If null, a dialog is displayed to the user to select recipients.</param>
        ///
        /// <param name="mfsTitle">Title of the friend selector (optional)</param>
        Task<SendRequestResult> SendRequest(string message, Dictionary<string, object> data = null, Snuid[] recipients = null, string mfsTitle = "");

        /// <summary>
        /// Fetches the requests from facebook.
        /// </summary>
        Task<GetRequestsResult> GetRequests();

        /// <summary>
        /// Deletes the specfied request from Facebook
        /// </summary>
        /// 
        /// <param name="requestId">The id of the request that will be deleted</param>
        Task<Result<FacebookResult>> DeleteRequest(string requestId);
    }
}
