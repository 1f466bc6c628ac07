using System.Threading.Tasks;
using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.Email
{
    /// <summary>
    /// The caller supplies the session on every call rather than relying on a stored one.
    /// </summary>
    public interface IEmailService
    {
        /// <summary>
        /// Adds a contact to a service.
        /// </summary>
        /// <param name="session">Session.</param>
        /// <param name="email">Email.</param>
        Task<Result<AddContactError>> AddContact(ServiceSession session, string email);
    }
}
