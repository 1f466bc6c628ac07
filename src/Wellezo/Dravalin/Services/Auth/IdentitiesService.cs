/*
 * Calls the auth service's identities endpoints. Associate links a session's account by sending
 * its zid, network, user id and token; Disassociate unlinks a zid; Get lists the linked accounts.
 * All answers go through ServiceUtils.ExtractResponse. Only Associate passes an error code table,
 * so only its failures come back as AssociateError values.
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
    /// Links between the current user's accounts, kept by the auth service.
    /// </summary>
    public class IdentitiesService : IIdentitiesService
    {
        /// <summary>
        /// The associate call's error codes, most of them about the token it sends, mapped to
        /// AssociateError values.
        /// </summary>
        private static readonly Dictionary<string, object> associateErrors = new Dictionary<string, object>
        {
            { "auth.invalid_token", AssociateError.InvalidToken },
            { "auth.token_not_issued_for_user", AssociateError.TokenNotIssuedForUser },
            { "auth.token_not_issued_for_app", AssociateError.TokenNotIssuedForApp },
            { "auth.invalid_session_format", AssociateError.InvalidSessionFormat },
            { "auth.internal", AssociateError.InternalError }
        };

        private readonly IServiceClient serviceClient;

        public IdentitiesService(IServiceClient serviceClient)
        {
            this.serviceClient = serviceClient;
        }

        public Task<Result<AssociateError>> Associate(ServiceSession session)
        {
            // The whole session goes into the body, including its token; for a session opened by
            // FacebookChannel, that token is the Facebook access token.
            var body = new Dictionary<string, object>
            {
                { "zid", session.Zid.ToString() },
                { "snid", (int)session.Snid },
                { "snuid", session.Snuid.ToString() },
                { "token", session.Token }
            };
            return serviceClient.RequestJson("auth/v1/identities/associate", WebMethod.Post, body).CallbackAndForwardErrors(task =>
            {
                return ServiceUtils.ExtractResponse(task.Result, associateErrors, AssociateError.Unknown, AssociateError.InternalError,
                    json => Result<AssociateError>.Success(), error => Result<AssociateError>.Error(error));
            });
        }

        public Task<Result> Disassociate(Zid zid)
        {
            var body = new Dictionary<string, object> { { "zid", zid.ToString() } };
            return serviceClient.RequestJson("auth/v1/identities/disassociate", WebMethod.Post, body).CallbackAndForwardErrors(task =>
            {
                // Uses the ExtractResponse overload without an error table; a success carries no
                // value.
                return ServiceUtils.ExtractResponse(task.Result, json => Result.Success(), error => Result.Error(error));
            });
        }

        public Task<IdentitiesGet> Get()
        {
            // A GET with no body; the linked accounts are read from the answer's "data" list.
            return serviceClient.RequestJson("auth/v1/identities", WebMethod.Get, null).CallbackAndForwardErrors(task =>
            {
                return ServiceUtils.ExtractResponse(task.Result, json =>
                {
                    var identities = new List<IdentitiesGet.Identity>();
                    foreach (object item in json.GetListOrThrow<object>("data"))
                    {
                        // Each item is cast directly to a Dictionary, so an item of another shape
                        // throws InvalidCastException during the parse and is not skipped.
                        var identity = (Dictionary<string, object>)item;
                        // The network arrives as an integer and is cast to Snid, so a number
                        // outside the enum still gives a Snid value without an error.
                        identities.Add(new IdentitiesGet.Identity(new Zid(identity.GetStringOrThrow("zid")),
                            (Snid)identity.GetIntOrThrow("snid"), new Snuid(identity.GetStringOrThrow("snuid"))));
                    }
                    return new IdentitiesGet(identities);
                }, error => new IdentitiesGet(error));
            });
        }
    }
}
