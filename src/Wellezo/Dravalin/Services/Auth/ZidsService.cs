/*
 * Maps user ids on one social network to Wellezo account ids through the auth service. The network
 * is posted together with the ids as strings. The answer's "data" object is then read into a
 * Snuid-to-Zid dictionary. Service codes go through mapErrors: unlisted codes become Unknown, and
 * a success without a JSON object becomes InternalError.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Wellezo.Core.Net;
using Wellezo.Core.Tasks;
using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.Auth
{
    public class ZidsService : IZidsService
    {
        private static readonly Dictionary<string, object> mapErrors = new Dictionary<string, object>
        {
            { "auth.invalid_snuids", MapZidsError.InvalidSnuids },
            { "auth.internal", MapZidsError.InternalError }
        };

        private readonly IServiceClient serviceClient;

        public ZidsService(IServiceClient serviceClient)
        {
            this.serviceClient = serviceClient;
        }

        public Task<MapZidsResult> MapSnuidsToZids(Snid fromNetwork, Snuid[] uids)
        {
            var snuids = new List<object>(uids.Length);
            foreach (Snuid uid in uids)
            {
                snuids.Add(uid.ToString());
            }
            // The network goes as (int)fromNetwork, so the body carries the Snid's numeric value,
            // not its name.
            var body = new Dictionary<string, object>
            {
                { "snid", (int)fromNetwork },
                { "snuids", snuids }
            };
            return serviceClient.RequestJson("auth/v1/zids/map", WebMethod.Post, body).CallbackAndForwardErrors(task =>
            {
                return ServiceUtils.ExtractResponse(task.Result, mapErrors, MapZidsError.Unknown, MapZidsError.InternalError, json =>
                {
                    var mappings = new Dictionary<Snuid, Zid>();
                    json.GetDictionaryOrDefault("data").SafeForEach<string>((snuid, zid) =>
                    {
                        mappings[new Snuid(snuid)] = new Zid(zid);
                    });
                    return new MapZidsResult(mappings);
                }, error => new MapZidsResult(error));
            });
        }
    }
}
