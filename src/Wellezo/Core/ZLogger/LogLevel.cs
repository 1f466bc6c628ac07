/*
 * Log levels in declaration order, from Trace (0) up to Error (4).
 */
namespace Wellezo.Core.ZLogger
{
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
    }
}
