/*
 * Declares Adjust SDK log levels, numbered upward from Verbose.
 */
namespace com.adjust.sdk
{
    public enum AdjustLogLevel
    {
        /// <summary>
        /// Starting at 1 makes Assert 6, and the default value 0 matches no member.
        /// </summary>
        Verbose = 1,
        Debug,
        Info,
        Warn,
        Error,
        Assert
    }
}
