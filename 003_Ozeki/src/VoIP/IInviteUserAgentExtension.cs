
/*
 * Named plug-in that is given a user agent layer and processes INVITE requests with their headers.
 */
namespace Ozeki.VoIP
{
    public interface IInviteUserAgentExtension
    {
        string Name { get; }
        IUserAgentLayer UserAgent { get; set; }
        bool ProcessRequest(Request req, InviteHeaders details);
    }
}
