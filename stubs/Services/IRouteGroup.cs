// Stand-in for the maker's service servers: one service's routes.
namespace StandIn.Services
{
    /// <summary>
    /// The routes of one service. Handle returns null for a request that isn't this service's.
    /// Calls come one at a time.
    /// </summary>
    public interface IRouteGroup
    {
        ServiceResponse Handle(ServiceRequest request);
    }
}
