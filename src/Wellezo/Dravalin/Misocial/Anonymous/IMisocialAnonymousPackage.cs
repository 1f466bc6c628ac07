using Wellezo.Dravalin.Misocial.Common;

namespace Wellezo.Dravalin.Misocial.Anonymous
{
    /// <summary>
    /// <para>Links DRAVALIN Anonymous into the larger MisocialPackage suite.</para>
    /// 
    /// <para>This module depends on platform and threading layers.</para>
    /// </summary>
    public interface IMisocialAnonymousPackage
    {
        /// <summary>
        /// All anonymous settings used by the anonymous packages.
        /// </summary>
        MisocialAnonymousSettings Settings { get; }
        /// <summary>
        /// Typed as the concrete AnonymousChannel rather than IChannel.
        /// </summary>
        AnonymousChannel Channel { get; }
    }
}
