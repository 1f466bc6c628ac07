/*
 * Holds a response that pairs an analytics flow string with a sandbox flag. It gives the pair
 * value equality, a hash that agrees with that equality, and a readable text form.
 */
using System;
using System.Text;
using Wellezo.Dravalin.Services.Track;

namespace Wellezo.Dravalin.Services.Track {
  public class AnalyticsFlowResponse  {
    public AnalyticsFlowResponse() {
    }

    public string AnalyticsFlow { get; set; }

    public bool IsSandbox { get; set; }

    /// <summary>
    /// Two objects are equal when both flows are null or equal strings and the sandbox flags match.
    /// The is test also lets subclasses through.
    /// </summary>
    public override bool Equals(object obj) {
      if (obj == null || !(obj is AnalyticsFlowResponse)) {
        return false;
      }

      AnalyticsFlowResponse other = (AnalyticsFlowResponse) obj;
      return
        (AnalyticsFlow == null ? other.AnalyticsFlow == null : AnalyticsFlow.Equals(other.AnalyticsFlow)) &&
        (IsSandbox == other.IsSandbox);
    }

    /// <summary>
    /// A null flow adds nothing to the hash. A true flag adds RotateBits(1, 2) = 4 and false adds
    /// 0, so equal objects always hash alike.
    /// </summary>
    public override int GetHashCode() {
      int __val = 0;
      if (AnalyticsFlow != null) {
        __val ^= RotateBits(AnalyticsFlow.GetHashCode(), 2);
      }
      __val ^= RotateBits(IsSandbox.GetHashCode(), 2);
      return __val;
    }

    private static int RotateBits(int val, int count) {
      return (int)(val << count) | (int)((uint)val >> 32 - count) & ((1 << count) - 1);
    }
    public override string ToString() {
      StringBuilder __sb = new StringBuilder();
      if (AnalyticsFlow != null) {
        __sb.Append("AnalyticsFlow = ").Append(AnalyticsFlow);
      }
      __sb.Append(__sb.Length == 0 ? String.Empty : ", ").Append("IsSandbox = ").Append(IsSandbox);
      return __sb.ToString();
    }
  }
}
