/*
 * The failure that PlayerId Remove carries inside a Result<RemovePlayerIdError>, from -1 to -3.
 */
namespace Wellezo.Dravalin.Services.Auth
{
    public enum RemovePlayerIdError
    {
        Unknown = -1,
        InternalError = -2,
        Unauthorized = -3
    }
}
