

/*
 * Computes an extension status result from the routing information.
 */
namespace Ozeki.VoIP
{
    public interface IExtensionStatusChecker
    {
        ExtensionStatusResult CheckStatus(RouteInfo routeParams);	
    }
}
