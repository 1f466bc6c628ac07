namespace Wellezo.Dravalin.Misocial.Common
{
    public interface IMisocialCommonPackage
    {
        /// <summary>
        /// Return this package's settings.
        /// </summary>
        MisocialCommonSettings Settings { get; }

        /// <summary>
        /// The login monitor is shared through this package alongside its settings.
        /// </summary>
        ILoginMonitor LoginMonitor { get; }
    }
}
