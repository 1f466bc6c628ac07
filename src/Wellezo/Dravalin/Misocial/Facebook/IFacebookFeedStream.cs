using System.Collections.Generic;
using System.Threading.Tasks;
using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Misocial.Facebook
{
    /// <summary>
    /// The IFacebookFeedStream objects provide an interface for facebook Feed methods such as postFeed
    /// </summary>
    public interface IFacebookFeedStream
    {
        /// <summary>
        /// Initiates a Facebook post to the current logged in user's feed. The results of the action are handled
        /// via a future-based interface.
        /// </summary>
        ///
        /// <param name="recipient">Optional The snuid of a friend to send the post to. If not provided, the post will be sent to the logged in user's feed.</param>
        /// 
        /// <param name="link">Optional The URL link for the post. If the link can be scraped it will provide much richer data such as a thumbnail.</param>
        /// 
        /// <param name="linkName">Optional The description displayed below the link title in the feed.</param>
        /// 
        /// <param name="linkCaption">Optional The caption text displayed below the link name.</param>
        /// 
        /// <param name="linkDescription">Optional The link description displayed below the link content. Cannot be longer than 256 characters.</param>
        /// 
        /// <param name="picture">Optional URL to a picture (thumbnail) to display in the post. Should be tiny or small square resolution. Overrides the value
        /// scraped from link's opengraph value.</param>
        /// 
        /// <param name="mediaSource">Optional URL to a flash (SWF) file to play embedded in the post. This feature may not be available on all clients. Mobile clients
        /// will fallback to the image in the Picture field.</param>
        /// 
        /// <param name="actionName">Optional Text to display in the action link below the post. Best practice is VERB + OBJECT COMPLEMENT (ex: 'Play on Pandamonium').</param>
        /// 
        /// <param name="actionLink">Optional Link to click on when user followes the post's actionName, which takes them out of Facebook.</param>
        /// 
        /// <param name="reference">Optional Your reference ID (as a string) to track users that can then be fed to Wellezo's reports.</param>
        ///
        /// <param name="properties">Optional Additional properties to add to the post.</param>
        Task<Result<string, FacebookResult>> PostFeed(Snuid? recipient = null, string link = "", string linkName = "", string linkCaption = "", string linkDescription = "",
                                                      string picture = "", string mediaSource = "", string actionName = "", string actionLink = "",
                                                      string reference = "", Dictionary<string, string[]> properties = null);
    }
}
