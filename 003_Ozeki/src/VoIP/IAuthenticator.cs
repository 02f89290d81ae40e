/*
 * Internal contract that checks a password for an extension, given request authentication info.
 */
namespace Ozeki.VoIP
{
    internal interface IAuthenticator
    {
        bool CheckPassword(IUserAgentInstance extension, string authName, string password, RequestAuthenticationInfo requestAuthInfo);
    }
}
