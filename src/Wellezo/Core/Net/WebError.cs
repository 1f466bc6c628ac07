/*
 * Codes for the outcome of a web request. None is 1 and is the only positive member; each failure
 * is negative, from -1 to -10.
 */
namespace Wellezo.Core.Net
{
    public enum WebError
    {
        None = 1,
        UnknownError = -1,
        NoInternet = -2,
        NoDns = -3,
        Timeout = -4,
        [System.Obsolete("This has been replaced by NetworkingError, covering all low-level networking errors that occur even after retrying.")]
        ConnectionLost = -5,
        Status = -6,
        ProgressTimeout = -7,
        BadRequest = -8,
        SslError = -9,
        NetworkingError = -10
    }
}
