/*
 * Creates the four auth services once, all on the same services client from the common package.
 * Other packages take theirs from here; the Facebook package, for example, uses the Auth,
 * PlayerId, Identities and Zids services.
 */
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.Auth
{
    public class AuthPackage : IAuthPackage
    {
        public AuthPackage(IServicesCommonPackage servicesCommon)
        {
            Auth = new AuthService(servicesCommon.Client);
            PlayerId = new PlayerIdService(servicesCommon.Client);
            Identities = new IdentitiesService(servicesCommon.Client);
            Zids = new ZidsService(servicesCommon.Client);
        }

        public IAuthService Auth { get; private set; }

        public IPlayerIdService PlayerId { get; private set; }

        public IIdentitiesService Identities { get; private set; }

        public IZidsService Zids { get; private set; }
    }
}
