using System;
using System.Text;

namespace Wellezo.Core.Util
{
    /// <summary>
    /// Describes why an operation failed: an error code (usually an enum value), a message, the
    /// error that caused it and the exception behind it, if any.
    /// </summary>
    public class ErrorInfo
    {
        public ErrorInfo(object error, string message, ErrorInfo innerError = null, Exception exception = null)
        {
            Error = error;
            Message = message;
            InnerError = innerError;
            Exception = exception;
        }

        public object Error { get; private set; }

        public string Message { get; private set; }

        public ErrorInfo InnerError { get; private set; }

        public Exception Exception { get; private set; }

        /// <summary>
        /// The whole chain in one line, e.g. "StatusFalse: rejected &lt;- Status: HTTP 500".
        /// </summary>
        public string ErrorString
        {
            get
            {
                var sb = new StringBuilder();
                for (ErrorInfo info = this; info != null; info = info.InnerError)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(" <- ");
                    }
                    sb.Append(info.Error == null ? "Error" : info.Error.ToString());
                    if (!string.IsNullOrEmpty(info.Message))
                    {
                        sb.Append(": ").Append(info.Message);
                    }
                    if (info.Exception != null)
                    {
                        sb.Append(" (").Append(info.Exception.GetType().Name).Append(": ").Append(info.Exception.Message).Append(")");
                    }
                }
                return sb.ToString();
            }
        }

        public override string ToString()
        {
            return ErrorString;
        }
    }
}
