using System;
using System.Diagnostics;
using Wellezo.Core.ZLogger;

namespace Wellezo.Dravalin.Services.Log
{
    /// <summary>
    /// One log message as the log service appender sends it: level, logger name, text, exception,
    /// where it was logged from and when.
    /// </summary>
    public class LogMessage
    {
        public LogMessage(LogLevel level, string name, string message, Exception exception, StackTrace logStackTrace, DateTime timeOccurred)
        {
            Level = level;
            Name = name;
            Message = message;
            Exception = exception;
            LogStackTrace = logStackTrace;
            TimeOccurred = timeOccurred;
        }

        public LogLevel Level { get; private set; }

        public string Name { get; private set; }

        public string Message { get; private set; }

        public Exception Exception { get; private set; }

        public StackTrace LogStackTrace { get; private set; }

        public DateTime TimeOccurred { get; private set; }
    }
}
