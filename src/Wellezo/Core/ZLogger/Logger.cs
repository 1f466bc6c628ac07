using System;
using System.Collections.Generic;

namespace Wellezo.Core.ZLogger
{
    /// <summary>
    /// A named logger (named after the class it serves) that hands its messages to the appenders
    /// Config.Current picks for that name and level.
    /// </summary>
    public class Logger
    {
        public Logger(Type type)
        {
            Name = type.FullName;
        }

        public string Name { get; private set; }

        public void Debug(string message, Exception e = null)
        {
            Write(LogLevel.Debug, message, e);
        }

        public void Warn(string message, Exception e = null)
        {
            Write(LogLevel.Warn, message, e);
        }

        public void Error(string message, Exception e = null)
        {
            Write(LogLevel.Error, message, e);
        }

        private void Write(LogLevel level, string message, Exception e)
        {
            Config config = Config.Current;
            if (config == null)
            {
                return;
            }
            foreach (IAppender appender in config.AppendersFor(Name, level))
            {
                appender.WriteMessage(level, Name, message, e);
            }
        }
    }
}
