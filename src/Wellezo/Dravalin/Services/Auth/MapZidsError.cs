/*
 * Failure codes for mapping service user ids to Zids, from -1 to -3.
 */
namespace Wellezo.Dravalin.Services.Auth
{
    public enum MapZidsError
    {
        Unknown = -1,
        InternalError = -2,
        InvalidSnuids = -3
    }
}
