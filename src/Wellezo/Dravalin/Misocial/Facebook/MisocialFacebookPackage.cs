/*
 * Builds the Facebook parts around one wrapper: the channel, which also needs auth, tracking,
 * email and preferences; a friend finder that uses the zids service; and the request and feed
 * streams. All four share that wrapper, so they share its initialization and login state, which
 * Channel.InitFacebook sets up.
 */
using Wellezo.Core.Util;
using Wellezo.Dravalin.Misocial.Common;
using Wellezo.Dravalin.Services.Auth;
using Wellezo.Dravalin.Services.Email;
using Wellezo.Dravalin.Services.Track;

namespace Wellezo.Dravalin.Misocial.Facebook
{
    public class MisocialFacebookPackage : IMisocialFacebookPackage
    {
        public MisocialFacebookPackage(MisocialFacebookSettings settings, IFacebookWrapper fb, IAuthPackage auth, ITrackPackage track, IEmailPackage email, IPreferences preferences)
        {
            Settings = settings;
            FB = fb;
            Channel = new FacebookChannel(settings, fb, auth, track.Service, email.Service, preferences);
            FriendFinder = new FacebookFriendFinder(fb, auth.Zids);
            RequestStream = new FacebookRequestStream(fb);
            FeedStream = new FacebookFeedStream(fb);
        }

        public MisocialFacebookSettings Settings { get; private set; }

        public IFacebookWrapper FB { get; private set; }

        public FacebookChannel Channel { get; private set; }

        public IFriendFinder FriendFinder { get; private set; }

        public IFacebookRequestStream RequestStream { get; private set; }

        public IFacebookFeedStream FeedStream { get; private set; }
    }
}
