using System;

namespace Wellezo.Dravalin.Services.Common
{
    /// <summary>
    /// A user's session with the services: the account (zid), the network and the user's id there,
    /// the token that authenticates requests and when it expires (UTC), and the player id once
    /// known.
    /// </summary>
    public class ServiceSession
    {
        private Pid? playerId;

        public ServiceSession(Zid zid, Snid snid, Snuid snuid, string token, DateTime expires)
        {
            Zid = zid;
            Snid = snid;
            Snuid = snuid;
            Token = token;
            Expires = expires;
        }

        public Zid Zid { get; private set; }

        public Snid Snid { get; private set; }

        public Snuid Snuid { get; private set; }

        public string Token { get; private set; }

        public bool HasToken
        {
            get { return !string.IsNullOrEmpty(Token); }
        }

        public DateTime Expires { get; private set; }

        public bool HasPlayerId
        {
            get { return playerId.HasValue; }
        }

        /// <summary>
        /// default(Pid) while HasPlayerId is false.
        /// </summary>
        public Pid PlayerId
        {
            get { return playerId.GetValueOrDefault(); }
        }

        public void SetPlayerId(Pid pid)
        {
            playerId = pid;
        }

        public override string ToString()
        {
            return Snid + "/" + Snuid + " zid " + Zid + (HasPlayerId ? " pid " + PlayerId : string.Empty);
        }
    }
}
