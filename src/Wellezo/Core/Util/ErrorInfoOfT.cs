using System;

namespace Wellezo.Core.Util
{
    /// <summary>
    /// ErrorInfo whose error code has the type T.
    /// </summary>
    public class ErrorInfo<T> : ErrorInfo
    {
        public ErrorInfo(T error, string message, ErrorInfo innerError = null, Exception exception = null)
            : base(error, message, innerError, exception)
        {
        }

        public new T Error
        {
            get { return (T)base.Error; }
        }
    }
}
