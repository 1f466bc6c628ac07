namespace Wellezo.Dravalin.Services.EOS
{
    /// <summary>
    /// <para>Links the DRAVALIN Experiment Optimization System (EOS) into the DRAVALIN service layer.</para>
    /// 
    /// <para>This module depends on the DRAVALIN platform, threading and Core layers.</para>
    /// </summary>
    public interface IEOSPackage
    {
        /// <summary>
        /// The single entry point to the experiment service.
        /// </summary>
        IEOSService Service { get; }
    }
}
