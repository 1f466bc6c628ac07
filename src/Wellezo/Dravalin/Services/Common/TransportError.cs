/*
 * Outcome of a request transport: None is 1 for success, and the failures run from -1 to -5,
 * covering serializing, deserializing and timeouts.
 */
namespace Wellezo.Dravalin.Services.Common
{
    public enum TransportError
    {
        None = 1,
        Unknown = -1,
        InternalError = -2,
        CouldNotSerializeRequest = -3,
        CouldNotDeserializeResponse = -4,
        Timeout = -5
    };
}
