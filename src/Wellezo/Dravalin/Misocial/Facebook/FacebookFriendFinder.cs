/*
 * Fetches one page of the player's Facebook friends. GetFriends sends a single Graph GET with
 * fields, limit and offset, and turns the "data" list into Friend objects, skipping entries that
 * have no id. GetInvitableFriends returns that list as it is. GetAppFriends marks the friends as
 * installed, then asks the zids service about the whole page in one call and fills in Zid where a
 * mapping exists. Paging is left to the caller through limit and offset.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Wellezo.Core.Net;
using Wellezo.Core.Tasks;
using Wellezo.Dravalin.Misocial.Common;
using Wellezo.Dravalin.Services.Auth;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Misocial.Facebook
{
    /// <summary>
    /// The player's Facebook friends: those who play the game ("/me/friends", with their zids
    /// from the services) and those who can be invited ("/me/invitable_friends").
    /// </summary>
    public class FacebookFriendFinder : IFriendFinder
    {
        private readonly IFacebookWrapper fb;
        private readonly IZidsService zidsService;

        public FacebookFriendFinder(IFacebookWrapper fb, IZidsService zidsService)
        {
            this.fb = fb;
            this.zidsService = zidsService;
        }

        public Task<FriendListResult> GetAppFriends(int limit = 100, int offset = 0)
        {
            return GetFriends("/me/friends", true, limit, offset).CallbackAndForwardErrors(task =>
            {
                FriendListResult friends = task.Result;
                // On a failure or an empty page there is nothing to map, so the zids service is
                // not called.
                if (!friends.IsSuccessful || friends.FriendList.Count == 0)
                {
                    return Task.FromResult(friends);
                }
                // All Snuids of the page are sent in one lookup, in list order.
                var snuids = new Snuid[friends.FriendList.Count];
                for (int i = 0; i < snuids.Length; i++)
                {
                    snuids[i] = friends.FriendList[i].Snuid;
                }
                return zidsService.MapSnuidsToZids(Snid.Facebook, snuids).CallbackAndForwardErrors(mapTask =>
                {
                    MapZidsResult map = mapTask.Result;
                    if (!map.IsSuccessful)
                    {
                        // A failed lookup replaces the whole list with an error, even though the
                        // Facebook request itself worked.
                        return new FriendListResult(map.ErrorInfo.Error, "Looking up the friends' accounts failed.", map.ErrorInfo);
                    }
                    foreach (Friend friend in friends.FriendList)
                    {
                        Zid zid;
                        // A friend with no mapping keeps an unset Zid but stays in the list.
                        if (map.ZidMappings.TryGetValue(friend.Snuid, out zid))
                        {
                            friend.Zid = zid;
                        }
                    }
                    return friends;
                });
            });
        }

        public Task<FriendListResult> GetInvitableFriends(int limit = 100, int offset = 0)
        {
            return GetFriends("/me/invitable_friends", false, limit, offset);
        }

        private Task<FriendListResult> GetFriends(string endpoint, bool installed, int limit, int offset)
        {
            // Limit and offset are formatted with the invariant culture, so the device locale
            // cannot change how the numbers are written.
            var arguments = new Dictionary<string, string>
            {
                { "fields", "id,name,first_name,picture" },
                { "limit", limit.ToString(CultureInfo.InvariantCulture) },
                { "offset", offset.ToString(CultureInfo.InvariantCulture) }
            };
            return FacebookTasks.Run(done => fb.API(endpoint, WebMethod.Get, done, arguments)).CallbackAndForwardErrors(task =>
            {
                FacebookResult result = task.Result;
                if (!result.IsSuccessful)
                {
                    return new FriendListResult(result, "Facebook friends request failed: " + result);
                }
                var friends = new List<Friend>();
                // A missing "data" key, or one that is not a list, gives a successful empty list.
                var list = result.Get("data") as IEnumerable<object>;
                if (list != null)
                {
                    foreach (object item in list)
                    {
                        var data = item as IDictionary<string, object>;
                        // Items that are not objects, or that lack an id, are skipped, because the
                        // id becomes the friend's Snuid.
                        if (data == null || !data.ContainsKey("id"))
                        {
                            continue;
                        }
                        friends.Add(new Friend(new Snuid(data["id"].ToString()), Text(data, "name"), Text(data, "first_name"), installed, PictureUrl(data)));
                    }
                }
                return new FriendListResult(friends);
            });
        }

        private static string Text(IDictionary<string, object> data, string key)
        {
            object value;
            // A missing key and a null value both give null; any other value is turned into text.
            return data.TryGetValue(key, out value) && value != null ? value.ToString() : null;
        }

        /// <summary>
        /// "picture" comes as {"data": {"url": ...}}.
        /// </summary>
        private static string PictureUrl(IDictionary<string, object> data)
        {
            object picture;
            if (!data.TryGetValue("picture", out picture))
            {
                return null;
            }
            var pictureData = picture as IDictionary<string, object>;
            object inner;
            // Each level is checked, so a picture in any other shape gives a null URL and does not
            // throw.
            if (pictureData == null || !pictureData.TryGetValue("data", out inner))
            {
                return null;
            }
            var innerData = inner as IDictionary<string, object>;
            return innerData == null ? null : Text(innerData, "url");
        }
    }
}
