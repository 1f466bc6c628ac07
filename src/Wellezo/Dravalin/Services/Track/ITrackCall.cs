namespace Wellezo.Dravalin.Services.Track
{
    /// <summary>
    /// Representation of a Track Service call.
    /// </summary>
    public interface ITrackCall
    {
        /// <summary>
        /// Gets the type of Track Call.
        /// </summary>
        string TrackType { get; }

        /// <summary>
        /// Seriailize this object into a string so it can be un-serialized into
        /// another ITrackCall implementation in a later call to LoadTrackCall.
        /// </summary>
        string SerializeData();
    }
}
