/*
 * Wraps a JSON fragment and a track type name as an ITrackCall value. Its serialized form is the
 * fragment's text, and equality compares both fragment and type.
 */
using Wellezo.Core.JsonUtil;

namespace Wellezo.Dravalin.Services.Track
{

    /// <summary>
    /// Represents track call data in JSON format.
    /// </summary>
    public struct JsonTrackCall : ITrackCall
    {
        /// <summary>
        /// Chaining to this() initializes the struct's auto-property backing fields before they are
        /// assigned.
        /// </summary>
        public JsonTrackCall(JsonFragment json, string type) : this()
        {
            Json = json;
            TrackType = type;
        }

        /// <summary>
        /// Returns the underlying JSON fragment.
        /// </summary>
        public JsonFragment Json { get; private set; }
        public string TrackType { get; private set; }

        public string SerializeData()
        {
            // This text is what the storages save before the comma;
            // JsonTrackCallFactory.FromString reads it back with WriteSerialized.
            return ToString();
        }

        public override string ToString()
        {
            return Json.ToString();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is JsonTrackCall))
            {
                return false;
            }

            JsonTrackCall other = (JsonTrackCall)obj;
            return Json.Equals(other.Json) && TrackType.Equals(other.TrackType);

        }

        public override int GetHashCode()
        {
            // Hashes only Json. Values that are equal under Equals have equal Json, so the hash
            // stays consistent with Equals.
            return Json.GetHashCode();
        }
        
    }

}
