namespace Wellezo.Core.Util
{
    /// <summary>
    /// Result that carries a value of type T on success and an error of type E otherwise.
    /// </summary>
    public class Result<T, E> : Result<E>
    {
        public Result(T value)
        {
            Value = value;
        }

        public Result(ErrorInfo<E> errorInfo) : base(errorInfo)
        {
        }

        /// <summary>
        /// The value; default(T) for an error result.
        /// </summary>
        public T Value { get; private set; }

        public static Result<T, E> Success(T value)
        {
            return new Result<T, E>(value);
        }

        public static new Result<T, E> Error(E error, string message)
        {
            return new Result<T, E>(new ErrorInfo<E>(error, message));
        }

        public static new Result<T, E> Error(ErrorInfo<E> errorInfo)
        {
            return new Result<T, E>(errorInfo);
        }
    }
}
