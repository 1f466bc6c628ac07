/*
 * The outcome of deserializing: NoError is 1 and InvalidFormat is -1.
 */
namespace Wellezo.Core.Util
{
    public enum DeserializationError
    {
        NoError = 1,
        InvalidFormat = -1
    }
}
