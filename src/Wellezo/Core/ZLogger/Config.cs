using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Wellezo.Core.ZLogger
{
    /// <summary>
    /// Which log messages go where. Each enabled LogConfig whose pattern matches a logger's name
    /// sends that logger's messages of its level and above to its appenders (by registered name);
    /// a message goes to each appender once. "console" is registered from the start.
    /// </summary>
    public class Config
    {
        private static readonly Dictionary<string, IAppender> appenders = new Dictionary<string, IAppender>
        {
            { "console", new ConsoleAppender() }
        };

        private readonly LogConfig[] logConfigs;

        public Config(LogConfig[] logConfigs)
        {
            this.logConfigs = logConfigs;
        }

        /// <summary>
        /// The configuration loggers use; with none set nothing is logged.
        /// </summary>
        public static Config Current { get; set; }

        /// <summary>
        /// The player the logs are about, for appenders that sample by player.
        /// </summary>
        public static string PlayerId { get; set; }

        public static void RegisterAppender(string name, IAppender appender)
        {
            lock (appenders)
            {
                appenders[name] = appender;
            }
        }

        /// <summary>
        /// The appenders a message of this level from this logger goes to.
        /// </summary>
        public List<IAppender> AppendersFor(string loggerName, LogLevel level)
        {
            var result = new List<IAppender>();
            foreach (LogConfig logConfig in logConfigs)
            {
                if (!logConfig.Enabled || level < logConfig.Level || !logConfig.Matches(loggerName))
                {
                    continue;
                }
                foreach (string name in logConfig.Appenders)
                {
                    IAppender appender;
                    lock (appenders)
                    {
                        appenders.TryGetValue(name, out appender);
                    }
                    if (appender != null && !result.Contains(appender))
                    {
                        result.Add(appender);
                    }
                }
            }
            return result;
        }

        public class LogConfig
        {
            private readonly Regex pattern;

            public LogConfig(bool enabled, LogLevel level, string loggerPattern, HashSet<string> appenders)
            {
                Enabled = enabled;
                Level = level;
                pattern = new Regex(loggerPattern);
                Appenders = appenders;
            }

            public bool Enabled { get; private set; }

            public LogLevel Level { get; private set; }

            public HashSet<string> Appenders { get; private set; }

            public bool Matches(string loggerName)
            {
                return pattern.IsMatch(loggerName);
            }
        }
    }
}
