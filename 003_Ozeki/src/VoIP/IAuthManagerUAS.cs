
/*
 * Contract that handles a request with a bool result and takes a user-agent layer.
 */
namespace Ozeki.VoIP
{
    public interface IAuthManagerUAS
    {
        bool HandleRequest(Request req); 
        void SetUserAgent(IUserAgentLayer uaLayer);
    }
}
