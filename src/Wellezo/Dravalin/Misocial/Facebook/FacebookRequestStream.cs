/*
 * Turns the Facebook app request calls into tasks. SendRequest turns the recipient Snuids into
 * strings and the extra data into JSON, opens the request dialog, and then reads the request id
 * and the ids the request went to. GetRequests lists the pending requests from "/me/apprequests",
 * and DeleteRequest removes one by its id. Every failure becomes an error built by Error, with the
 * FacebookResult's text as its message.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Wellezo.Core.JsonUtil;
using Wellezo.Core.Net;
using Wellezo.Core.Tasks;
using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Misocial.Facebook
{
    /// <summary>
    /// App requests through the Facebook wrapper: the request dialog, the player's pending
    /// requests ("/me/apprequests") and deleting one.
    /// </summary>
    public class FacebookRequestStream : IFacebookRequestStream
    {
        private readonly IFacebookWrapper fb;

        public FacebookRequestStream(IFacebookWrapper fb)
        {
            this.fb = fb;
        }

        public Task<SendRequestResult> SendRequest(string message, Dictionary<string, object> data = null, Snuid[] recipients = null, string mfsTitle = "")
        {
            // A null recipient array stays null and does not become an empty array.
            string[] to = null;
            if (recipients != null)
            {
                to = new string[recipients.Length];
                for (int i = 0; i < recipients.Length; i++)
                {
                    to[i] = recipients[i].ToString();
                }
            }
            // Null data is passed on as null, not as the JSON of an empty object.
            string json = data == null ? null : Json.Serialize(data);
            return FacebookTasks.Run(done => fb.AppRequest(message, to, json, done, mfsTitle)).CallbackAndForwardErrors(task =>
            {
                FacebookResult result = task.Result;
                if (!result.IsSuccessful)
                {
                    return new SendRequestResult(Error(result));
                }
                var sentTo = new List<Snuid>();
                // Recipients are read from "to". If that list is missing, the result has no
                // recipients but still has the request id.
                var list = result.Get("to") as IEnumerable<object>;
                if (list != null)
                {
                    foreach (object id in list)
                    {
                        sentTo.Add(new Snuid(id.ToString()));
                    }
                }
                object request = result.Get("request");
                // When the answer has no "request" key, the request id is null.
                return new SendRequestResult(request == null ? null : request.ToString(), sentTo);
            });
        }

        public Task<GetRequestsResult> GetRequests()
        {
            return FacebookTasks.Run(done => fb.API("/me/apprequests", WebMethod.Get, done)).CallbackAndForwardErrors(task =>
            {
                FacebookResult result = task.Result;
                if (!result.IsSuccessful)
                {
                    return new GetRequestsResult(Error(result));
                }
                var requests = new List<Dictionary<string, object>>();
                var list = result.Get("data") as IEnumerable<object>;
                if (list != null)
                {
                    foreach (object item in list)
                    {
                        // Items that are not objects are dropped. Each kept item is copied into a
                        // new Dictionary, so the result does not share dictionaries with the
                        // parsed answer.
                        var request = item as IDictionary<string, object>;
                        if (request != null)
                        {
                            requests.Add(new Dictionary<string, object>(request));
                        }
                    }
                }
                return new GetRequestsResult(requests);
            });
        }

        public Task<Result<FacebookResult>> DeleteRequest(string requestId)
        {
            // The Graph path is "/" followed by the request id, sent as a DELETE; a success
            // carries no value.
            return FacebookTasks.Run(done => fb.API("/" + requestId, WebMethod.Delete, done)).CallbackAndForwardErrors(task =>
            {
                return task.Result.IsSuccessful ? Result<FacebookResult>.Success() : Result<FacebookResult>.Error(Error(task.Result));
            });
        }

        private static ErrorInfo<FacebookResult> Error(FacebookResult result)
        {
            return new ErrorInfo<FacebookResult>(result, result.ToString());
        }
    }
}
