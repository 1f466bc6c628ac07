using System.Collections.Generic;
using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.Auth
{
    /// <summary>
    /// The accounts linked to the current user, one entry each: zid, network and user id there.
    /// </summary>
    public class IdentitiesGet : Result
    {
        public IdentitiesGet(List<Identity> identities)
        {
            Identities = identities;
        }

        public IdentitiesGet(ErrorInfo error) : base(error)
        {
        }

        public List<Identity> Identities { get; private set; }

        public class Identity
        {
            public Identity(Zid zid, Snid snid, Snuid snuid)
            {
                Zid = zid;
                Snid = snid;
                Snuid = snuid;
            }

            public Zid Zid { get; private set; }

            public Snid Snid { get; private set; }

            public Snuid Snuid { get; private set; }
        }
    }
}
