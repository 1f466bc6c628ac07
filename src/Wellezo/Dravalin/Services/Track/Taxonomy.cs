/*
 * Holds up to five optional classification levels, each set once through the constructor and
 * read-only afterwards. It gives them value equality, a hash that agrees with it, and a text form
 * that lists only the levels present.
 */
using System;
using System.Text;
using Wellezo.Dravalin.Services.Track;

namespace Wellezo.Dravalin.Services.Track {
  public class Taxonomy  {
    public Taxonomy(string kingdom = null, string phylum = null, string clazz = null, string family = null,
        string genus = null) {
        Kingdom = kingdom;
        Phylum = phylum;
        Class = clazz;
        Family = family;
        Genus = genus;
    }

    public string Kingdom { get; private set; }

    public string Phylum { get; private set; }

    public string Class { get; private set; }

    public string Family { get; private set; }

    public string Genus { get; private set; }
    /// <summary>
    /// Each non-null level is appended in a fixed order, with a comma only once something comes
    /// before it. Phylum "a" and Genus "b" give "Phylum = a, Genus = b", and all-null levels give
    /// an empty string.
    /// </summary>
    public override string ToString() {
      StringBuilder __sb = new StringBuilder();
      if (Kingdom != null) {
        __sb.Append("Kingdom = ").Append(Kingdom);
      }
      if (Phylum != null) {
        __sb.Append(__sb.Length == 0 ? String.Empty : ", ").Append("Phylum = ").Append(Phylum);
      }
      if (Class != null) {
        __sb.Append(__sb.Length == 0 ? String.Empty : ", ").Append("Class = ").Append(Class);
      }
      if (Family != null) {
        __sb.Append(__sb.Length == 0 ? String.Empty : ", ").Append("Family = ").Append(Family);
      }
      if (Genus != null) {
        __sb.Append(__sb.Length == 0 ? String.Empty : ", ").Append("Genus = ").Append(Genus);
      }
      return __sb.ToString();
    }

    /// <summary>
    /// Levels are compared pair by pair, and a null level matches only another null.
    /// </summary>
    public override bool Equals(object obj) {
      if (obj == null || !(obj is Taxonomy)) {
        return false;
      }

      Taxonomy other = (Taxonomy) obj;
      return
        (Kingdom == null ? other.Kingdom == null : Kingdom.Equals(other.Kingdom)) &&
        (Phylum == null ? other.Phylum == null : Phylum.Equals(other.Phylum)) &&
        (Class == null ? other.Class == null : Class.Equals(other.Class)) &&
        (Family == null ? other.Family == null : Family.Equals(other.Family)) &&
        (Genus == null ? other.Genus == null : Genus.Equals(other.Genus));
    }

    /// <summary>
    /// XORs together the rotated hash of each non-null level and skips null levels, so equal
    /// objects produce equal values.
    /// </summary>
    public override int GetHashCode() {
      int __val = 0;
      if (Kingdom != null) {
        __val ^= RotateBits(Kingdom.GetHashCode(), 2);
      }
      if (Phylum != null) {
        __val ^= RotateBits(Phylum.GetHashCode(), 2);
      }
      if (Class != null) {
        __val ^= RotateBits(Class.GetHashCode(), 2);
      }
      if (Family != null) {
        __val ^= RotateBits(Family.GetHashCode(), 2);
      }
      if (Genus != null) {
        __val ^= RotateBits(Genus.GetHashCode(), 2);
      }
      return __val;
    }

        /// <summary>
        /// Rotates val left by count bits. The &amp; binds before the |, so only the wrapped top
        /// bits are masked in: with count 2, 0x40000001 becomes 0x00000005.
        /// </summary>
        private int RotateBits(int val, int count) {
            return (int)(val << count) | (int)((uint)val >> 32 - count) & ((1 << count) - 1);
        }
  }
}
