namespace Wellezo.Dravalin.Services.Track
{
    /// <summary>
    /// The type of purchased item.
    /// </summary>
    public enum GoodsType : int
    {
        /// <summary>
        /// Consumable is 0 and the default.
        /// </summary>
        Consumable = 0,
        Durable = 1,
    }
}
