using System.Threading.Tasks;
using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.Auth
{
    /// <summary>
    /// This service allows accessing the PlayerId service, which generates playerIds for games and provides bidirectional conversions between
    /// account ids (zids or sessions) and player ids.
    /// 
    /// Since the PlayerId falls back to the ZID when a player has not yet been assigned an ID (or the session provided can't be assigned one), the
    /// ability to check if the result was simply an auto-assigned Pid is exposed in the Pid structure.
    /// 
    /// If information is not available, for example a ZID or Session does not have a
    /// player id assigned to it or cannot be found, then the result will fail.
    /// </summary>
    public interface IPlayerIdService
    {
        /// <summary>
        /// Retrieves the player ids for the given primary Wellezo Ids.
        /// </summary>
        /// 
        /// <param name="zids">Wellezo Ids for which to retrieve player ids.</param>
		/// <returns>
        /// A GetPidsForPrimaryZidsResult containing each Zid and Pid pair.
        /// 
        /// Note that if an account does not have an player ID, then
        /// the default playerId is returned
        /// and Pid.isAutoAssigned is set to true.
        /// </returns>
        Task<GetPidsForPrimaryZidsResult> GetPidsForPrimaryZids(params Zid[] zids);

        /// <summary>
        /// Retrieves the primary Wellezo Ids for the given player ids.
        /// </summary>
        /// 
        /// <param name="playerIds">Player ids for which to retrieve wellezo ids.</param>
		/// <returns>
        /// A GetPrimaryZidsForPidsResult on success, containing every Pid and Zid pair.</returns>
        Task<GetPrimaryZidsForPidsResult> GetPrimaryZidsForPids(params Pid[] playerIds);

        /// <summary>
        /// Link the current Pid with the current authenticated service user.
        /// </summary>
        /// 
        /// <param name="contextSession">Optional session specified to provide context when using an app secret.</param>
        /// <returns>Result on success; Result with an AssignPlayerIdError otherwise.</returns>
        /// @keepname
        /// Assigns a playerId to the currently connected user. This
        /// must be done before any other request is done with playerId.
        Task<Result<AssignPlayerIdError>> Assign(Pid pid, ServiceSession contextSession = null);

        /// <summary>
        /// Unlinks the current Pid to the current authenticated service user
        /// </summary>
        /// <returns>Result on success; Result with a RemovePlayerIdError otherwise.</returns>
        /// 
        /// @keepname
        Task<Result<RemovePlayerIdError>> Remove(ServiceSession contextSession = null);
    }
}
