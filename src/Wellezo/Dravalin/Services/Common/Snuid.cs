/*
 * Wraps a network user id string as a value type with ordinal string equality, so it can key
 * dictionaries such as the Snuid-to-Zid map. A default Snuid holds null: it equals other
 * null-valued Snuids, hashes to 0, and ToString returns null.
 */
using System;

namespace Wellezo.Dravalin.Services.Common
{
    /// <summary>
    /// Social network user id: the id a network (Facebook, the anonymous device network, ...)
    /// knows a user by.
    /// </summary>
    public struct Snuid : IEquatable<Snuid>
    {
        private readonly string value;

        public Snuid(string value)
        {
            this.value = value;
        }

        public bool Equals(Snuid other)
        {
            return string.Equals(value, other.value);
        }

        public override bool Equals(object obj)
        {
            return obj is Snuid && Equals((Snuid)obj);
        }

        public override int GetHashCode()
        {
            return value == null ? 0 : value.GetHashCode();
        }

        public static bool operator ==(Snuid a, Snuid b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Snuid a, Snuid b)
        {
            return !a.Equals(b);
        }

        public override string ToString()
        {
            return value;
        }
    }
}
