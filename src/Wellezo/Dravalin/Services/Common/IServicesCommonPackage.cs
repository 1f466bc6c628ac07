namespace Wellezo.Dravalin.Services.Common
{
    /// <summary>
    /// <para>Links the DRAVALIN service common layer into the DRAVALIN service layer.</para>
    /// 
    /// <para>This module depends on the DRAVALIN platform, threading and Core layers.</para>
    /// </summary>
    public interface IServicesCommonPackage
    {
        /// <summary>
        /// Exposes the shared settings and the service client that other service packages build on.
        /// </summary>
        ServicesSettings Settings { get; }

        IServiceClient Client { get; }
    }
}
