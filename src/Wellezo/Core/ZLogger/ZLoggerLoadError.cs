/*
 * Load outcome codes with the same values as LoadError: None is 1 and failures are negative.
 */
namespace Wellezo.Core.ZLogger
{
    public enum ZLoggerLoadError
    {
        None = 1,
        Unknown = -1,
        NotFound = -2,
        InvalidFormat = -3
    }
}
