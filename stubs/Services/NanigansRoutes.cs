// Stand-in for the attribution server (Nanigans' mobile endpoint), answering zNanigansWebClient in src.
using System.Collections.Generic;

namespace StandIn.Services
{
    /// <summary>
    /// Route "nanigans/mobile.php": takes each event the app reports (its query: type, name, app and
    /// advertising ids, user and the event's own values; the server's Received keeps it). An event
    /// without a type or name is refused.
    /// </summary>
    public class NanigansRoutes : IRouteGroup
    {
        public ServiceResponse Handle(ServiceRequest request)
        {
            if (request.Path != "nanigans/mobile.php")
            {
                return null;
            }
            request.Query.TryGetValue("type", out string type);
            request.Query.TryGetValue("name", out string name);
            if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(name))
            {
                return ServiceResponse.Error(400, "missing_event", "An event needs a type and a name");
            }
            request.Note = type + " " + name;
            return ServiceResponse.Json(new Dictionary<string, object> { { "status", true } });
        }
    }
}
