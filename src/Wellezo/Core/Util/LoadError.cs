/*
 * The outcome of a load: None is 1 for success, and each failure is negative.
 */
namespace Wellezo.Core.Util
{
    public enum LoadError
    {
        None = 1,
        Unknown = -1,
        NotFound = -2,
        InvalidFormat = -3
    }
}
