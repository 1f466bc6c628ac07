using System;
using System.Collections.Generic;
using System.Diagnostics;
using Wellezo.Core.Util;
using Wellezo.Core.ZLogger;

namespace Wellezo.Dravalin.Services.Log
{
	/// <summary>
	/// First-party ZLogger appender. Sends log data to log service. The service should be
	/// a batched log service to avoid realtime requests.
	/// </summary>
	public class LogServiceAppender : IAppender
	{
		/// <summary>
		/// When this is null every message is sent without sampling.
		/// </summary>
		private readonly LogSampler logSampler;
		private readonly ILogService logService;

		private readonly List<IEntryModifier> modifiers = new List<IEntryModifier>();
		/// <summary>
		/// Interface for injecting custom data into log service calls.
		/// </summary>
		public interface IEntryModifier
		{
			/// <summary>
			/// Modify the log data prior to being sent to log service. 
			/// </summary>
			/// <param name="entry">Existing data. Do NOT send the service an empty dictionary.</param>
			void Modify(Dictionary<string, string> entry);
		}
		public LogServiceAppender(LogSampler logSampler, ILogService logService)
		{
			this.logSampler = logSampler;
			this.logService = logService;
		}
		
		/// <summary>
		/// Map of LogLevel to string literal to send by LogService.
		/// </summary>
		static readonly Dictionary<LogLevel, string> logLevelToString = new Dictionary<LogLevel, string>()
		{
			{LogLevel.Trace, "trace"},
			{LogLevel.Debug, "debug"},
			{LogLevel.Info, "info"},
			{LogLevel.Warn, "warn"},
			{LogLevel.Error, "error"}
		};
		
		/// <inheritdoc />
		public void WriteMessage(LogLevel level, string name, string message, Exception e = null)
		{
			// Drop log message if it doesn't pass the player specific sampling criteria.
			if (this.logSampler != null && !this.logSampler.IsSampled(Config.PlayerId))
				return;

			// If the message contains log service, drop it to prevent infinite loops.
			if(message.Contains("log/v1") || message.Contains("Dropping log messages"))
			{
				// Dropping these stops the appender from logging its own log-service traffic and
				// overflow notices, which would otherwise loop.
				return;
			}
			
			// Stack trace.
			StackTrace stackTrace = new StackTrace(1, true);
			
			// Skipping one frame leaves WriteMessage out of the captured stack trace.
			LogMessage logMessage = new LogMessage (level, name, message, e, stackTrace, TimeUtil.CurrentDateTime());
			this.Send(logMessage);
		}
		
		/// <summary>
		/// Add a modifier to the LogServiceAppender to customize the log entries.
		/// </summary>
		public void AddEntryModifier(IEntryModifier modifier)
		{
			modifiers.Add(modifier);
		}
		
		/// <summary>
		/// Send the log entry to the server.
		/// </summary>
		/// <param name="logMessage">Log data to send.</param>
		private void Send(LogMessage logMessage)
		{
			// The timestamp and the ISO text both come from the same captured time, so they always
			// agree.
			long occurredAt = TimeUtil.DateTimeToTimestamp(logMessage.TimeOccurred);
			
			// Format the date/time in ISO8601.
			string occurredAtTime = logMessage.TimeOccurred.ToString("yyyy-MM-dd HH:mm:sszzz", System.Globalization.CultureInfo.InvariantCulture);

			// Build up the log entries that will be sent to the server.
			Dictionary<string, string> entry = new Dictionary<string, string> 
			{
				{"logName", logMessage.Name},
				{"logLevel", logLevelToString[logMessage.Level]},
				{"message", logMessage.Message},
				{"occurredAtTime", occurredAtTime},
				{"occurredAtTs", occurredAt.ToString()},
				{"logStackTrace", logMessage.LogStackTrace.ToString()}
			};
			// Exception fields are added only when an exception was passed; its StackTrace may be
			// null if it was never thrown.
			if (logMessage.Exception != null)
			{
				entry ["exceptionType"] = logMessage.Exception.GetType().Name;
				entry ["exceptionMessage"] = logMessage.Exception.Message;
				entry ["stackTrace"] = logMessage.Exception.StackTrace;
			}
			// Modify.
			foreach(IEntryModifier modifier in this.modifiers)
			{
				// Modifiers run in the order they were added and change the entry in place, just
				// before it is sent.
				modifier.Modify(entry);
			}
			
			// The returned task is not awaited, so send failures are not seen here.
			logService.Log(logLevelToString[logMessage.Level], entry);
		}
	}
}
