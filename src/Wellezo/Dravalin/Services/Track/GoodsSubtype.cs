namespace Wellezo.Dravalin.Services.Track
{
    /// <summary>
    /// The subtype of a durable good.
    /// </summary>
    public enum GoodsSubtype : int
    {
        /// <summary>
        /// Perpetual is 0 and the default. Null is an ordinary member, not a null reference.
        /// </summary>
        Perpetual = 0,
        Null = 1,
    }
}
