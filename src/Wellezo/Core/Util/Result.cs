using System;

namespace Wellezo.Core.Util
{
    /// <summary>
    /// Outcome of an operation: success, or an error described by ErrorInfo. An error result has
    /// to be looked at (IsSuccessful) or dropped on purpose (DiscardErrors); one that is collected
    /// unchecked raises UncheckedError from the finalizer thread.
    /// </summary>
    public class Result
    {
        /// <summary>
        /// Raised when an error result is garbage collected without its error having been checked.
        /// The sender is the result.
        /// </summary>
        public static event EventHandler UncheckedError;

        private readonly ErrorInfo errorInfo;
        private bool errorChecked;
        private bool awaitingFinalize;

        public Result()
        {
            GC.SuppressFinalize(this);
        }

        public Result(ErrorInfo errorInfo)
        {
            this.errorInfo = errorInfo;
            awaitingFinalize = errorInfo != null;
            if (!awaitingFinalize)
            {
                GC.SuppressFinalize(this);
            }
        }

        ~Result()
        {
            if (errorInfo != null && !errorChecked)
            {
                EventHandler handler = UncheckedError;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// True when the operation succeeded. Reading it counts as checking the error.
        /// </summary>
        public bool IsSuccessful
        {
            get
            {
                MarkChecked();
                return errorInfo == null;
            }
        }

        public ErrorInfo ErrorInfo
        {
            get { return errorInfo; }
        }

        /// <summary>
        /// Marks the error as deliberately ignored.
        /// </summary>
        public void DiscardErrors()
        {
            MarkChecked();
        }

        /// <summary>
        /// Makes the error count as unchecked again, for a result that is handed on to another
        /// caller who has to look at it.
        /// </summary>
        public Result ResetErrorCheck()
        {
            ResetCheck();
            return this;
        }

        protected void ResetCheck()
        {
            errorChecked = false;
            if (errorInfo != null && !awaitingFinalize)
            {
                awaitingFinalize = true;
                GC.ReRegisterForFinalize(this);
            }
        }

        private void MarkChecked()
        {
            errorChecked = true;
            if (awaitingFinalize)
            {
                awaitingFinalize = false;
                GC.SuppressFinalize(this);
            }
        }

        public static Result Success()
        {
            return new Result();
        }

        public static Result Error(ErrorInfo errorInfo)
        {
            return new Result(errorInfo);
        }

        public static Result Error(object error, string message)
        {
            return new Result(new ErrorInfo(error, message));
        }

        public static Result Error(object error, string message, ErrorInfo innerError)
        {
            return new Result(new ErrorInfo(error, message, innerError));
        }

        public override string ToString()
        {
            return errorInfo == null ? "Success" : "Error: " + errorInfo.ErrorString;
        }
    }
}
