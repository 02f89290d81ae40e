
/*
 * Sends INVITEs and re-INVITEs for a call and returns the built Request; SendResponse may return
 * null.
 */
namespace Ozeki.VoIP
{
    public interface IInviteSenderUA
    {
        Request SendInvite(IBaseSIPCall call, InviteHeaders args);
        Request SendReInvite(IBaseSIPCall call, InviteHeaders args);
        void SendSIPMessage(SIPMessage message);
        Response? SendResponse(IBaseSIPCall call, InviteResponseArgs args);
    }
}
