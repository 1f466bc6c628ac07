using System.Threading.Tasks;

namespace Wellezo.Dravalin.Misocial.Common
{
    /// <summary>
    /// Both methods page by limit and offset. With the default limit of 100, the second page starts
    /// at offset 100 and the third at 200. Offset counts entries, not pages, so advance it by limit
    /// on each call.
    /// </summary>
    public interface IFriendFinder
    {
        /// <summary>
        /// Gets a paginated list of the current channel's app friends for the current user.
        /// </summary>
        /// 
        /// <remarks>
        /// The number of results is limited by the limit parameter, and pagination is enabled via the offset parameter, which will
        /// get the next limit entries in the friend list.
        /// </remarks>
        /// <param name="limit">The maximum number of friends to return (default: 100)</param>
        /// <param name="offset">The offset number for pagination (default: 0)</param>
        /// <returns>A List of Friend objects.</returns>
        Task<FriendListResult> GetAppFriends(int limit = 100, int offset = 0);

        /// <summary>
        /// Gets a paginated list of the current channel's invitable friends for the current user.
        /// </summary>
        /// 
        /// <remarks>
        /// The number of results is limited by the limit parameter, and pagination is enabled via the offset parameter, which will get the
        /// next limit entries in the friend list.
        /// </remarks>
        /// <param name="limit">The maximum number of friends to return (default: 100)</param>
        /// <param name="offset">The offset number for pagination (default: 0)</param>
        Task<FriendListResult> GetInvitableFriends(int limit = 100, int offset = 0);
    }
}
