/*
 * Formats a log entry as local time with UTC offset, logger name in brackets, level label and
 * message, then writes it to the Unity console with the call matching its severity. When an
 * exception is given, the text gains a trailing marker and the exception is logged as its own
 * entry.
 */
using System;

using System.Collections.Generic;

using UnityEngine;
using Debug = UnityEngine.Debug;



namespace Wellezo.Core.ZLogger
{
	public sealed class ConsoleAppender : IAppender
	{
		/// <summary>
		/// A level absent from this map makes the lookup in WriteMessage throw
		/// KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<LogLevel, string> levelIndicators = new Dictionary
			<LogLevel, string>
		{
			{LogLevel.Trace, "TRACE"}, 
			{LogLevel.Debug, "DEBUG"}, 
			{LogLevel.Info, "INFO"}, 
			{LogLevel.Warn, "WARN"}, 
			{LogLevel.Error, "ERROR"}
		};

		public void WriteMessage(LogLevel level, string name,
			string message, Exception e = null)
		{
			var format = e != null
				? "{0:yyyy-MM-dd HH:mm:sszzz} [{1}] {2}: {3} - with exception:"
				: "{0:yyyy-MM-dd HH:mm:sszzz} [{1}] {2}: {3}";
			var composedMessage = string.Format
				(format, DateTime.Now, name, levelIndicators
					[level], message);

			switch (level)
			{
				case LogLevel.Error:
					Debug.LogError(composedMessage);
					break;
				case LogLevel.Warn:
					Debug.LogWarning(composedMessage);
					break;
				default:
					Debug.Log(composedMessage);
					break;
			}

			if (e != null)
				Debug.LogException(e);
		}
	}
}
