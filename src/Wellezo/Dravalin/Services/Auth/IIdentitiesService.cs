using System.Threading.Tasks;
using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.Auth
{
    /// <summary>
    /// This service allows the user to connect several distinct accounts; such as Wellezo accounts, Facebook accounts, mobile devices, etc.
    /// Most use cases will require two accounts connected. Case 1: a Facebook-only user wants to save their game progress to their Wellezo account.
    /// This use case results in the user's account primarily being Facebook, and they must associate their Wellezo account. Case 2: a player didn't update their account for
    /// years, so they are unable to access their account. They remember their username and password, so they login. The default use case results in the account being unified.
    /// case 3: Thinking she had a new account, the player logs in via Facebook, and then after some time playing the game and unlocking achievements, realizes she can't login to 
    /// some website with her Facebook ID. Iternally, she's introduced a default use case, which is the same as Case 2.
    /// </summary>
    public interface IIdentitiesService
    {
        /// <summary>
        /// Associate a ServiceSession with the current user.
        /// </summary>
        /// 
        /// <param name="session">The ServiceSession object representing the service-user to attach to the current zid.</param>
        /// <remarks>
        /// Associates a 3rd party account (like Facebook) with an existing Wellezo account User.
        /// Members of the ServiceSession object must all be non-empty.
        /// This always succeeds. However, if the 3rd party account is already associated with
        /// another Wellezo account, then the old account becomes disassociated and a new
        /// identity is created. This function may fail, for example, when a token is
        /// invalid or expired.
        /// You will get a token from a successful Auth.Login or other operation on a
        /// third party service such as as Facebook Login.
        /// </remarks>
        /// <returns>Result on success; Result with an AssociateError otherwise.</returns>
        Task<Result<AssociateError>> Associate(ServiceSession session);

        /// <summary>
        /// Disassociate an account from the current user.
        /// </summary>
        /// 
        /// <remarks>
        /// "For instance if you have snid account A that is associated with a user that is also associated with
        /// snid accounts X, Y, & Z. Then you can disassociate I this call. Disassociate will remove Y, which
        /// is the association between X and Z"
        /// </remarks>
        /// <param name="zid">The Wellezo Id of the account to disassociate from the current user.</param>
        /// <returns>Result on success; failed Result otherwise.</returns>
        Task<Result> Disassociate(Zid zid);

        /// <summary>
        /// This method provides information on all of the user's accounts.
        /// </summary>
        /// <returns>IdentitiesGet on success; IdentitiesGet otherwise.</returns>
        Task<IdentitiesGet> Get();
    }
}
