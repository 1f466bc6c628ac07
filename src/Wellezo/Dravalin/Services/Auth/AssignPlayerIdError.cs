/*
 * The error that Assign and AssignPlayerId return inside a Result<AssignPlayerIdError>; all values
 * are negative.
 */
namespace Wellezo.Dravalin.Services.Auth
{
    public enum AssignPlayerIdError
    {
        Unknown = -1,
        InternalError = -2,
        UnrelatedZid = -3
    }
}
