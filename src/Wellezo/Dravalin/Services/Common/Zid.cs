/*
 * Wraps an account id string as a value type with ordinal, case-sensitive equality, so ids read
 * from JSON answers can key dictionaries and be compared with ==. A default Zid holds null, equals
 * only other null Zids, hashes to 0, and prints as null, which ServiceClient sends as an empty
 * header.
 */
using System;

namespace Wellezo.Dravalin.Services.Common
{
    /// <summary>
    /// Wellezo id of an account: the decimal text of a number the services give out.
    /// </summary>
    public struct Zid : IEquatable<Zid>
    {
        private readonly string value;

        public Zid(string value)
        {
            this.value = value;
        }

        public bool Equals(Zid other)
        {
            return string.Equals(value, other.value);
        }

        public override bool Equals(object obj)
        {
            return obj is Zid && Equals((Zid)obj);
        }

        public override int GetHashCode()
        {
            return value == null ? 0 : value.GetHashCode();
        }

        public static bool operator ==(Zid a, Zid b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Zid a, Zid b)
        {
            return !a.Equals(b);
        }

        public override string ToString()
        {
            return value;
        }
    }
}
