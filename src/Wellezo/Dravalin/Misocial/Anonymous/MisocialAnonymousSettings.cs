namespace Wellezo.Dravalin.Misocial.Anonymous
{
    public class MisocialAnonymousSettings
    {
        /// <param name="sessionName">Name the anonymous account is stored under in the preferences.</param>
        /// <param name="newAccountEachLaunch">True to drop the stored account at start, so every launch plays as a new player.</param>
        public MisocialAnonymousSettings(string sessionName, bool newAccountEachLaunch)
        {
            SessionName = sessionName;
            NewAccountEachLaunch = newAccountEachLaunch;
        }

        public string SessionName { get; private set; }

        public bool NewAccountEachLaunch { get; private set; }
    }
}
