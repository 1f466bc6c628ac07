/*
 * Narrows Result to an error code of type E. The constructors and factories build only
 * ErrorInfo<E>, and ErrorInfo and ResetErrorCheck hide the base members with typed versions. The
 * base class's rule still applies: an error result must be checked before it is collected.
 */
namespace Wellezo.Core.Util
{
    /// <summary>
    /// Result whose error code has the type E (usually an error enum).
    /// </summary>
    public class Result<E> : Result
    {
        public Result()
        {
        }

        public Result(ErrorInfo<E> errorInfo) : base(errorInfo)
        {
        }

        public new ErrorInfo<E> ErrorInfo
        {
            // The cast holds because every constructor passes the base either an ErrorInfo<E> or
            // nothing; a success result gives null.
            get { return (ErrorInfo<E>)base.ErrorInfo; }
        }

        /// <summary>
        /// Returning Result&lt;E&gt; keeps the typed result when a call is chained; ResetCheck
        /// re-registers the finalizer for an error result.
        /// </summary>
        public new Result<E> ResetErrorCheck()
        {
            ResetCheck();
            return this;
        }

        public static new Result<E> Success()
        {
            return new Result<E>();
        }

        public static Result<E> Error(E error)
        {
            // A null message makes ErrorString show only the error code, e.g. "InvalidPassword".
            return new Result<E>(new ErrorInfo<E>(error, null));
        }

        public static Result<E> Error(E error, string message)
        {
            return new Result<E>(new ErrorInfo<E>(error, message));
        }

        public static Result<E> Error(ErrorInfo<E> errorInfo)
        {
            return new Result<E>(errorInfo);
        }
    }
}
