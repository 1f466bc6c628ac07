using Wellezo.Dravalin.Misocial.Common;

namespace Wellezo.Dravalin.Misocial.Facebook
{
    /// <summary>
    /// <para>Links DRAVALIN Facebook into the larger MisocialPackage suite.</para>
    /// 
    /// <para>This module depends on platform and threading layers.</para>
    /// </summary>
    public interface IMisocialFacebookPackage
    {
        /// <summary>
        /// All facebook settings used by the facebook packages.
        /// </summary>
        MisocialFacebookSettings Settings { get; }
   
        /// <summary>
        /// Allows access to the Facebook object.
        /// </summary>
        IFacebookWrapper FB { get; }

        /// <summary>
        /// Allows access to the Facebook Channel object.
        /// </summary>
        FacebookChannel Channel { get; }

        /// <summary>
        /// Allows access to the Facebook FriendFinder object.
        /// </summary>
        IFriendFinder FriendFinder { get; }

        /// <summary>
        /// Allows access to the Facebook requests object.
        /// </summary>
        IFacebookRequestStream RequestStream { get; }

        /// <summary>
        /// Allows access to the Facebook feed object.
        /// </summary>
        IFacebookFeedStream FeedStream { get; }
    }
}
