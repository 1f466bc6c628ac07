namespace Wellezo.Dravalin.Services.Common
{
    /// <summary>
    /// Each message to/from the service includes a clientId that computes the player id as well as the appropriate promotional
    /// items to send back to the app.
    /// </summary>
    public enum ClientId : int
    {
        /// @value 1
        /// Web client
        Web = 1,

        /// @value 2
        /// Apple iPhone Platform
        iPhone = 2,

        /// @value 25
        /// Apple iPad Platform
        iPad = 25,

        /// @value 3
        /// Android Phone
        AndroidPhone = 3,

        /// @value 13
        /// Android Tablet
        AndroidTablet = 13,

        /// @value 24
        /// Kindle Fire Tablet
        Kindle = 24,

        /// @value 273
        /// PC Platform
        PC = 273,

        /// @value 274
        /// MAC Platform
        MAC = 274,

        /// @value 26
        /// WP8 Platform
        WP8 = 26,

        /// @value 27
        /// Metro Platform
        Metro = 27,
    }
}
