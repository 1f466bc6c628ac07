using System;

namespace Wellezo.Core.ZLogger
{
    /// <summary>
    /// Receives log messages and writes them to an output.
    /// </summary>
    public interface IAppender
    {
        /// <summary>
        /// e is optional; pass it when the message accompanies an exception.
        /// </summary>
        void WriteMessage(LogLevel level, string name, string message, Exception e = null);
    }
}
