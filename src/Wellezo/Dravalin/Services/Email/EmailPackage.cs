/*
 * Builds the email service once from the shared client, so every caller of Service gets the same
 * EmailServiceJson instance.
 */
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.Email
{
    public class EmailPackage : IEmailPackage
    {
        public EmailPackage(IServicesCommonPackage servicesCommon)
        {
           this.Service = new EmailServiceJson(servicesCommon.Client);
        }

        public IEmailService Service { get; private set; }
    }
}
