/*
 * The failure that the Associate calls carry inside a Result<AssociateError>; Unknown and
 * InternalError keep -1 and -2.
 */
namespace Wellezo.Dravalin.Services.Auth
{
    public enum AssociateError
    {
        Unknown = -1,
        InternalError = -2,
        InvalidToken = -3,
        TokenNotIssuedForUser = -4,
        TokenNotIssuedForApp = -5,
        InvalidSessionFormat = -6
    }
}
