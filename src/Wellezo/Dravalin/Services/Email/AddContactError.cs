/*
 * Failure codes for adding an email contact, from -1 to -5, with no member for success.
 */
namespace Wellezo.Dravalin.Services.Email
{
    public enum AddContactError
    {
        Unknown = -1,
        InternalError = -2,
        InvalidEmail = -3,
        WrongAuthContext = -4,
        StatusFalse = -5
    }
}
