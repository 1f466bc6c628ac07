namespace Wellezo.Dravalin.Misocial.Common
{
    /// <summary>
    /// Enum of the different types of errors returned from IChannel.Connect()
    /// </summary>
    public enum ConnectError
    {
        /// <summary>
        /// All values are negative. There is no success member in this enum.
        /// </summary>
        Unknown = -1,
        InternalError = -2,
        NotEnabled = -3,
        NoToken = -4,
        ExpiredToken = -5,
        ServiceLoginFailed = -6,
        NotYetImplemented = -7
    }
}
