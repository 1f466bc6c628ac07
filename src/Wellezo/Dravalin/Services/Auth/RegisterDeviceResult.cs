using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.Auth
{
    /// <summary>
    /// The new account: its zid and the user id the services gave it on the network.
    /// </summary>
    public class RegisterDeviceResult : Result<RegisterDeviceError>
    {
        public RegisterDeviceResult(Zid zid, Snuid snuid)
        {
            Zid = zid;
            Snuid = snuid;
        }

        public RegisterDeviceResult(ErrorInfo<RegisterDeviceError> error) : base(error)
        {
        }

        public Zid Zid { get; private set; }

        public Snuid Snuid { get; private set; }
    }
}
