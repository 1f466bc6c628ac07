using System.Threading.Tasks;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.Auth
{
    /// <summary>
    /// This service provides authentication services to the game. An application is allowed to have a single user,
    /// such as an anonymous user or a Wellezo user. It is also possible to have multiple users; for example a user could
    /// connect a Wellezo account via Facebook. Alternatively, the user could have more than one Facebook account
    /// connected.
    /// </summary>
    public interface IAuthService
    {
        /// <summary>
        /// Register a Wellezo account via email and password.
        /// </summary>
        /// 
        /// <remarks>
        /// If the email address is already registered, then this will fail. The client must call login instead.
        /// </remarks>
        /// <param name="snid">The SNID email address to register.</param>
        /// <param name="password">The password to use.</param>
        /// <returns> on success; Some error otherwise.</returns>
        Task<RegisterDeviceResult> RegisterDevice(Snid snid, string password);

        /// <summary>
        /// Log in to a Wellezo game server using a Wellezo account.
        /// </summary>
        Task<IssueTokenResult> IssueToken(Zid zid, Snuid snuid, string password);
    }
}
