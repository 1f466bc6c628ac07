/*
 * Holds the Facebook app id and the read permissions, split at commas into a list. "a,b" gives
 * ["a", "b"]; spaces around commas are kept, an empty string gives one empty entry, and a null
 * string throws in the constructor.
 */
using System.Collections.Generic;

namespace Wellezo.Dravalin.Misocial.Facebook
{
    public class MisocialFacebookSettings
    {
        /// <param name="appId">The game's Facebook app id.</param>
        /// <param name="readPermissions">Comma separated, e.g. "public_profile,user_friends,email".</param>
        public MisocialFacebookSettings(string appId, string readPermissions)
        {
            AppId = appId;
            ReadPermissions = new List<string>(readPermissions.Split(','));
        }

        public string AppId { get; private set; }

        public List<string> ReadPermissions { get; private set; }
    }
}
