/*
 * Failure codes for issuing a token, all negative, with no member for success.
 */
namespace Wellezo.Dravalin.Services.Auth
{
    public enum IssueTokenError
    {
        Unknown = -1,
        InternalError = -2,
        InvalidPassword = -3
    }
}
