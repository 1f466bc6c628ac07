using System.Collections.Generic;

using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Auth;
using Wellezo.Core.Tasks;
using Wellezo.Dravalin.Services.Common;


namespace Wellezo.Dravalin.Misocial.Common {
	/** Common friend representation converted from the backend data model \link Wellezo.Dravalin.Services.Auth.AllFriends.Friend Friend\endlink 
	 */
	public class Friend {

		/** Friend's Snuid */
		public Snuid Snuid { get; private set; }

		/** Full name of driend. */
		public string Name { get; private set; }

		/** First name of friend. */
		public string FirstName { get; private set; }

		/** Whether or not friend has installed this app. */
		public bool Installed { get; private set; }

		/** URL for friend's primary picture. Could be empty depending on the source (ex. OldZid sources). */
		public string PicUrl { get; private set; }

		/** Friend's Zid (if it exists). */
		public Zid? Zid { get; set; }

		/** Friend's PlayerID (if it exists). */
		public Pid? PlayerId { get; set; }

		/** Create a new \link Wellezo.Dravalin.Misocial.Common.Friend Friend\endlink. */
		public Friend(Snuid snuid, string name, string firstName, bool installed, string picUrl) {
			// Zid and PlayerId are not set here; they stay null until filled in after
			// construction.
			Snuid = snuid;
			Name = name;
			FirstName = firstName;
			Installed = installed;
			PicUrl = picUrl;
		}
	}

	/** Result from successfully getting this player's friend list via \link Wellezo.Dravalin.Misocial.Common.FriendFetcher.GetFriendList GetFriendList()\endlink. Or an error object if something goes wrong. 
	 */
	public class FriendListResult : Result {
		/** List of friends in order. */
		public List<Friend> FriendList { get; private set; }

		/** Create a new FriendListResult */
		public FriendListResult(List<Friend> friendList) {
			// Success form. The error constructor leaves FriendList null, so check success before
			// reading it.
			FriendList = friendList;
		}

		/** Create a new FriendListResult object that represents an error. */
		public FriendListResult(object error, string message, ErrorInfo innerError = null, System.Exception e = null)
			: base(new ErrorInfo(error, message, innerError, e)) {
		}
	}
}
