using System.Threading.Tasks;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.Auth
{
    /// <summary>
    /// This service allows accessing account IDs by service and service ID.
    /// </summary>
    public interface IZidsService
    {
        /// <summary>
        /// If an account cannot be found for a Snuid and Snid then that
        /// pair is ignored.
        /// </summary>
        /// <remarks>
        /// Obtain Wellezo Ids for given service user identifiers.
        /// Obtains the zids, for the given platform info.
        /// </remarks>
        /// <param name="fromNetwork">fromNetwork the social network service.</param>
        /// <param name="uids">An array of Snuid to map to Zid.</param>
        /// <returns>association between the user and wellezo id</returns>
        Task<MapZidsResult> MapSnuidsToZids(Snid fromNetwork, Snuid[] uids);
    }
}
