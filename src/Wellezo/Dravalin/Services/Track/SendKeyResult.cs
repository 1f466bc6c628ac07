using Wellezo.Core.Util;
namespace Wellezo.Dravalin.Services.Track 
{
    /// <summary>
    /// Result of GetSendKey call.
    /// </summary>
    public class SendKeyResult : Result
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Wellezo.Dravalin.Services.Track.SendKeyResult"/> class.
        /// </summary>
        /// <param name='sendKey'>
        /// Send key
        /// </param>
        public SendKeyResult(string sendKey)
        {
            SendKey = sendKey;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Wellezo.Dravalin.Services.Track.SendKeyResult"/> class.
        /// </summary>
        /// <param name="error"> Error Info</param>
        public SendKeyResult(ErrorInfo error) : base(error)
        {
        }

        /// <summary>
        /// Gets the send key.
        /// Send key can be null if operation did not succeed.
        /// </summary>
        public string SendKey
        {
            get;
            private set;
        }
    }
}
