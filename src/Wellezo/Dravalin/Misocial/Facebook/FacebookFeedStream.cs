/*
 * Posts to a feed through the Facebook wrapper's feed dialog and turns its callback into a task.
 * On success the result holds the post's id; on failure it holds an error carrying the
 * FacebookResult and its text.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Wellezo.Core.Tasks;
using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Misocial.Facebook
{
    /// <summary>
    /// Feed posts through the Facebook wrapper's feed dialog; the result holds the post's id.
    /// </summary>
    public class FacebookFeedStream : IFacebookFeedStream
    {
        private readonly IFacebookWrapper fb;

        public FacebookFeedStream(IFacebookWrapper fb)
        {
            this.fb = fb;
        }

        public Task<Result<string, FacebookResult>> PostFeed(Snuid? recipient = null, string link = "", string linkName = "", string linkCaption = "", string linkDescription = "",
            string picture = "", string mediaSource = "", string actionName = "", string actionLink = "",
            string reference = "", Dictionary<string, string[]> properties = null)
        {
            // With no recipient the dialog gets an empty string as its target id.
            string toId = recipient.HasValue ? recipient.Value.ToString() : string.Empty;
            return FacebookTasks.Run(done => fb.Feed(toId, link, linkName, linkCaption, linkDescription, picture, mediaSource, actionName, actionLink, reference, done))
                .CallbackAndForwardErrors(task =>
                {
                    FacebookResult result = task.Result;
                    // A failed or cancelled dialog becomes an error whose message is the result's
                    // ToString: the error text, "cancelled", or the raw answer.
                    if (!result.IsSuccessful)
                    {
                        return Result<string, FacebookResult>.Error(new ErrorInfo<FacebookResult>(result, result.ToString()));
                    }
                    // "post_id" is tried first and "id" second. If neither is present the post
                    // still counts as a success with a null id, so callers cannot rely on getting
                    // an id.
                    object postId = result.Get("post_id") ?? result.Get("id");
                    return Result<string, FacebookResult>.Success(postId == null ? null : postId.ToString());
                });
        }
    }
}
