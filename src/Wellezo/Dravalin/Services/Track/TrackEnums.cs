/*
 * Extension methods turn tracking enum values into lowercase, underscore-separated strings used as
 * their text form. Any value without a case, such as an out-of-range integer cast to the enum,
 * falls through the switch and yields an empty string.
 */
namespace Wellezo.Dravalin.Services.Track {
  public static class TrackEnums {
          /// <summary>
          /// Unknown maps to "unknown", so an empty result here means only an unmatched value, not
          /// an unknown gender.
          /// </summary>
          public static string StringValue(this Gender gender) {
            switch (gender) {
              case Gender.Male :
                return "male";
              case Gender.Female :
                return "female";
              case Gender.Unknown :
                return "unknown";
            }
            return string.Empty;
          }
          /// <summary>
          /// Each friend-count metric becomes its underscore-separated name, so NumSnFriends gives
          /// "num_sn_friends".
          /// </summary>
          public static string StringValue(this NumFriendsMetric metric) {
            switch (metric) {
              case NumFriendsMetric.NumNeighbor :
                return "num_neighbor";
              case NumFriendsMetric.NumSnFriends :
                return "num_sn_friends";
              case NumFriendsMetric.NumFriendsWithApp :
                return "num_friends_with_app";
              case NumFriendsMetric.NumNonFriendNeighbors :
                return "num_non_friend_neighbors";
            }
            return string.Empty;
          }
          /// <summary>
          /// Performance categories map to single lowercase words. MemUsage is the one two-word
          /// name, and its parts are joined by an underscore.
          /// </summary>
          public static string StringValue(this PerfMetric metric) {
            switch (metric) {
              case PerfMetric.Api :
                return "api";
              case PerfMetric.Fps :
                return "fps";
              case PerfMetric.Bandwidth :
                return "bandwidth";
              case PerfMetric.MemUsage :
                return "mem_usage";
              case PerfMetric.Transition :
                return "transition";
              case PerfMetric.Request :
                return "request";
              case PerfMetric.Load :
                return "load";
              case PerfMetric.Error :
                return "error";
              case PerfMetric.Timing :
                return "timing";
            }
            return string.Empty;
          }
          /// <summary>
          /// Payment providers map to lowercase names, with compound names split at word
          /// boundaries. FbCredits gives "fb_credits", while Itunes and Tmobile stay one word.
          /// </summary>
          public static string StringValue(this Provider provider) {
            switch (provider) {
              case Provider.Android :
                return "android";
              case Provider.Att :
                return "att";
              case Provider.FbCredits :
                return "fb_credits";
              case Provider.GameCard :
                return "game_card";
              case Provider.GlobalCollect :
                return "global_collect";
              case Provider.Itunes :
                return "itunes";
              case Provider.Offerpal :
                return "offerpal";
              case Provider.Paymentech :
                return "paymentech";
              case Provider.PaypalEco :
                return "paypal_eco";
              case Provider.Sprint :
                return "sprint";
              case Provider.Tmobile :
                return "tmobile";
            }
            return string.Empty;
          }
          /// <summary>
          /// Only Consumable and Durable have names here; any other value returns an empty string.
          /// </summary>
          public static string StringValue(this GoodsType goodsType) {
            switch (goodsType) {
              case GoodsType.Consumable :
                return "consumable";
              case GoodsType.Durable :
                return "durable";
            }
            return string.Empty;
          }
          /// <summary>
          /// Null yields the four-letter string "null", not a null reference, so callers that check
          /// the result for null will never see one from this case.
          /// </summary>
          public static string StringValue(this GoodsSubtype goodsSubtype) {
            switch (goodsSubtype) {
              case GoodsSubtype.Null :
                return "null";
              case GoodsSubtype.Perpetual :
                return "perpetual";
            }
            return string.Empty;
          }
  }
}
