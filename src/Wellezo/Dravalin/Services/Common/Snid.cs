namespace Wellezo.Dravalin.Services.Common
{
    /// <summary>
    /// Social Network Id represents all of the sns that are available to the end user to send requests to.
    /// </summary>
    public enum Snid : int
    {
        /// @value 1
        /// Facebook
        Facebook = 1,

        /// @value 13
        /// Twitter
        Twitter = 13,

        /// @value 18
        /// Wellezo
        Wellezo = 18,

        /// @value 21
        /// Google
        Google = 21,

        /// @value 24
        /// Anonymous
        Anonymous = 24,

        /// @value 104
        /// Wellezo With Friends
        WellezoWithFriends = 104,

        /// @value 36
        /// Game Center
        GameCenter = 36,

        /// @alias
        GooglePlay = Google,
    }
}
