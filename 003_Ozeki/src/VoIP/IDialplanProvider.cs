
namespace Ozeki.VoIP
{    
    /// <summary> This is the dialplan evaulation from the main application side for routing a call. </summary>
    public interface IDialplanProvider
    {
        /// <summary>
        /// Name of the dialplan provider.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Returns null when the route has no destination.
        /// </summary>
        IDialplanResult? GetDestination(RouteInfo routeInfo);
        SessionMode GetSessionMode(IBaseCall caller, IBaseCall callee, SessionMode defaultSessionMode);
    }
}
