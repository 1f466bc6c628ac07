namespace Wellezo.Dravalin.Services.Auth
{
    /// <summary>
    /// <para>Links the DRAVALIN Auth services (Auth, PlayerId, Identities and Zids) into the DRAVALIN service layer.</para>
    /// 
    /// <para>This module depends on the DRAVALIN platform, threading and service common layers.</para>
    /// </summary>
    public interface IAuthPackage
    {
        /// <summary>
        /// A single entry point for four services: tokens, player ids, linked identities and zid
        /// lookups.
        /// </summary>
        IAuthService Auth { get; }
        IPlayerIdService PlayerId { get; }
        IIdentitiesService Identities { get; }
        IZidsService Zids { get; }
    }
}
