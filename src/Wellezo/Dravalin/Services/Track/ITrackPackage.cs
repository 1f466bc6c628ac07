/*
 * Exposes a track service and a batched track service through get-only properties.
 */
using Wellezo.Core.Util;

namespace Wellezo.Dravalin.Services.Track
{
    public interface ITrackPackage
    {
        ITrackService Service
        {
            get;
        }

        IBatchedTrackService BatchedService
        {
            get;
        }
    }
}
