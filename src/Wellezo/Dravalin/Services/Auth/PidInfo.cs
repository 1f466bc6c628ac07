using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.Auth
{
    /// <summary>
    /// The player id the services hold for an account.
    /// </summary>
    public class PidInfo
    {
        public PidInfo(Zid zid, Pid playerId)
        {
            Zid = zid;
            PlayerId = playerId;
        }

        public Zid Zid { get; private set; }

        public Pid PlayerId { get; private set; }
    }
}
