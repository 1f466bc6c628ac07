// Stand-in for the maker's email contact service, answering the SDK's EmailServiceJson.
using System.Collections.Generic;

namespace StandIn.Services
{
    /// <summary>
    /// Route "email/addContact": keeps the email for the session's account. Without a session it
    /// answers the wrong-auth-context error, for a text without '@' the invalid-email error.
    /// </summary>
    public class EmailRoutes : IRouteGroup
    {
        public EmailRoutes()
        {
            Contacts = new List<KeyValuePair<string, string>>();
        }

        /// <summary>
        /// Zid and email of each contact added.
        /// </summary>
        public List<KeyValuePair<string, string>> Contacts { get; private set; }

        public ServiceResponse Handle(ServiceRequest request)
        {
            if (request.Path != "email/addContact")
            {
                return null;
            }
            if (request.Zid == null)
            {
                return ServiceResponse.Error(403, "auth.forbidden", "The api call 'email.addcontact' was not made in the correct auth context.");
            }
            string email = request.Field("email");
            if (email == null || email.IndexOf('@') <= 0)
            {
                return ServiceResponse.Error(400, "email.108", "Error: Invalid email contact");
            }
            Contacts.Add(new KeyValuePair<string, string>(request.Zid, email));
            request.Note = "contact " + email + " for zid " + request.Zid;
            return ServiceResponse.Json(new Dictionary<string, object> { { "status", true } });
        }
    }
}
