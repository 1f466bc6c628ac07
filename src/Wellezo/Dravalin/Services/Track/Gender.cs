namespace Wellezo.Dravalin.Services.Track
{
    /// <summary>
    /// Represents the gender of a user.
    /// </summary>
    public enum Gender : int
    {
        /// <summary>
        /// Explicit values: Male is 0, so an unset field reads as Male, not Unknown.
        /// </summary>
        Male = 0,
        Female = 1,
        Unknown = 2,
    }
}
