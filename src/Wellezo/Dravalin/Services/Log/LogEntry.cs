/*
 * LogEntry pairs a level with string fields. LogBatchResult carries the per-entry results on
 * success, or one error built from a message, an inner error and an optional exception.
 */
using System.Collections.Generic;
using Wellezo.Core.Util;

namespace Wellezo.Dravalin.Services.Log {
	public class LogEntry {
		public string Level { get; private set; }
		public Dictionary<string, string> Entry { get; private set; }

		public LogEntry(string level, Dictionary<string, string> entry) {
			Level = level;
			Entry = entry;
		}
	}

	public class LogBatchResult : Result {
		public List<Result> EntryResults { get; private set; }

		public LogBatchResult(List<Result> entryResults) {
			EntryResults = entryResults;
		}

		public LogBatchResult(string message, ErrorInfo innerError, System.Exception ex = null) 
			: base(new ErrorInfo(null, message, innerError, ex)) {
		}
	}

}
