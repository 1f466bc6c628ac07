namespace Wellezo.Dravalin.Services.Email
{
    /// <summary>
    /// <para>Links all Wellezo Development Kit email service into the service layer.</para>
    /// 
    /// <para>This module depends on the DRAVALIN platform, threading and Core layers.</para>
    /// </summary>
    public interface IEmailPackage
    {
        /// <summary>
        /// The single entry point to the email service.
        /// </summary>
        IEmailService Service { get; }
    }
}
