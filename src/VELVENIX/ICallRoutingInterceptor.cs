/*
 * Picks the destination for a call from the given routing parameters.
 */
using VELVENIXCommon.Model.Route;
using VELVENIXCommon.Model.Message;

namespace VELVENIX
{
    public interface ICallRoutingInterceptor
    {
        Destination GetDestination(RouteParams routeParams);
    }
}
