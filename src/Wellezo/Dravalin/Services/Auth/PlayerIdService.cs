/*
 * Calls the auth service over the shared IServiceClient to map accounts to player ids and back,
 * and to assign or remove a session's player id. Each method builds a JSON body of id strings and
 * posts it with RequestJson. In a continuation, ServiceUtils.ExtractResponse then turns the answer
 * into the method's own result. The two lookups hand any error on as it came. Assign and Remove
 * translate service codes through their static tables: unlisted codes become Unknown, and a
 * success without a JSON object becomes InternalError.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Wellezo.Core.Net;
using Wellezo.Core.Tasks;
using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.Auth
{
    /// <summary>
    /// Player ids from the auth service. Assign and Remove act for contextSession when given, else
    /// for the client's session.
    /// </summary>
    public class PlayerIdService : IPlayerIdService
    {
        /// <summary>
        /// ExtractResponse tries "code|message" first and then the bare code, so these keys match
        /// on the code alone, whatever the message.
        /// </summary>
        private static readonly Dictionary<string, object> assignErrors = new Dictionary<string, object>
        {
            { "auth.unrelated_zid", AssignPlayerIdError.UnrelatedZid },
            { "auth.internal", AssignPlayerIdError.InternalError }
        };

        private static readonly Dictionary<string, object> removeErrors = new Dictionary<string, object>
        {
            { "auth.unauthorized", RemovePlayerIdError.Unauthorized },
            { "auth.internal", RemovePlayerIdError.InternalError }
        };

        private readonly IServiceClient serviceClient;

        public PlayerIdService(IServiceClient serviceClient)
        {
            this.serviceClient = serviceClient;
        }

        /// <summary>
        /// Each zid goes as its string. Each entry of the answer's "data" object, zid to pid,
        /// becomes a PidInfo keyed by that zid. An empty zids array still sends a request, with an
        /// empty list.
        /// </summary>
        public Task<GetPidsForPrimaryZidsResult> GetPidsForPrimaryZids(params Zid[] zids)
        {
            var ids = new List<object>(zids.Length);
            foreach (Zid zid in zids)
            {
                ids.Add(zid.ToString());
            }
            var body = new Dictionary<string, object> { { "zids", ids } };
            return serviceClient.RequestJson("auth/v1/pids/forZids", WebMethod.Post, body).CallbackAndForwardErrors(task =>
            {
                return ServiceUtils.ExtractResponse(task.Result, json =>
                {
                    var mappings = new Dictionary<Zid, PidInfo>();
                    json.GetDictionaryOrDefault("data").SafeForEach<string>((zid, pid) =>
                    {
                        mappings[new Zid(zid)] = new PidInfo(new Zid(zid), new Pid(pid));
                    });
                    return new GetPidsForPrimaryZidsResult(mappings);
                }, error => new GetPidsForPrimaryZidsResult(error));
            });
        }

        /// <summary>
        /// The reverse lookup: "data" maps pid strings to zid strings, and the Pids built here are
        /// not IsAutoAssigned.
        /// </summary>
        public Task<GetPrimaryZidsForPidsResult> GetPrimaryZidsForPids(params Pid[] playerIds)
        {
            var ids = new List<object>(playerIds.Length);
            foreach (Pid pid in playerIds)
            {
                ids.Add(pid.ToString());
            }
            var body = new Dictionary<string, object> { { "pids", ids } };
            return serviceClient.RequestJson("auth/v1/zids/forPids", WebMethod.Post, body).CallbackAndForwardErrors(task =>
            {
                return ServiceUtils.ExtractResponse(task.Result, json =>
                {
                    var mappings = new Dictionary<Pid, Zid>();
                    json.GetDictionaryOrDefault("data").SafeForEach<string>((pid, zid) =>
                    {
                        mappings[new Pid(pid)] = new Zid(zid);
                    });
                    return new GetPrimaryZidsForPidsResult(mappings);
                }, error => new GetPrimaryZidsForPidsResult(error));
            });
        }

        /// <summary>
        /// The request carries the headers of contextSession, or of the client's current session
        /// when it is null. A success body is ignored.
        /// </summary>
        public Task<Result<AssignPlayerIdError>> Assign(Pid pid, ServiceSession contextSession = null)
        {
            var body = new Dictionary<string, object> { { "pid", pid.ToString() } };
            return serviceClient.RequestJson("auth/v1/pids/assign", WebMethod.Post, body, contextSession ?? serviceClient.Session).CallbackAndForwardErrors(task =>
            {
                return ServiceUtils.ExtractResponse(task.Result, assignErrors, AssignPlayerIdError.Unknown, AssignPlayerIdError.InternalError,
                    json => Result<AssignPlayerIdError>.Success(), error => Result<AssignPlayerIdError>.Error(error));
            });
        }

        /// <summary>
        /// Even an empty parameter dictionary makes ServiceClient serialize a JSON body, since only
        /// null parameters skip that step.
        /// </summary>
        public Task<Result<RemovePlayerIdError>> Remove(ServiceSession contextSession = null)
        {
            return serviceClient.RequestJson("auth/v1/pids/remove", WebMethod.Post, new Dictionary<string, object>(), contextSession ?? serviceClient.Session).CallbackAndForwardErrors(task =>
            {
                return ServiceUtils.ExtractResponse(task.Result, removeErrors, RemovePlayerIdError.Unknown, RemovePlayerIdError.InternalError,
                    json => Result<RemovePlayerIdError>.Success(), error => Result<RemovePlayerIdError>.Error(error));
            });
        }
    }
}
