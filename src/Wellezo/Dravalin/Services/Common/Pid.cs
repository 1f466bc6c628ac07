using System;

namespace Wellezo.Dravalin.Services.Common
{
    /// <summary>
    /// Player id of a game's player, shared by the accounts (zids) linked to that player. A player
    /// without an assigned id falls back to the zid; such a Pid is IsAutoAssigned.
    /// </summary>
    public struct Pid : IEquatable<Pid>
    {
        private readonly string value;
        private readonly bool isAutoAssigned;

        public Pid(string value, bool isAutoAssigned = false)
        {
            this.value = value;
            this.isAutoAssigned = isAutoAssigned;
        }

        public bool IsAutoAssigned
        {
            get { return isAutoAssigned; }
        }

        /// <summary>
        /// The fallback Pid of an account: the zid's number.
        /// </summary>
        public static Pid FromZid(Zid zid)
        {
            return new Pid(zid.ToString(), true);
        }

        public bool Equals(Pid other)
        {
            return string.Equals(value, other.value);
        }

        public override bool Equals(object obj)
        {
            return obj is Pid && Equals((Pid)obj);
        }

        public override int GetHashCode()
        {
            return value == null ? 0 : value.GetHashCode();
        }

        public static bool operator ==(Pid a, Pid b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Pid a, Pid b)
        {
            return !a.Equals(b);
        }

        public override string ToString()
        {
            return value;
        }
    }
}
