
namespace Ozeki.VoIP
{
    internal interface ICallEventInvocatorBase
    {
        /// <summary>
        /// Raised when the call has been redirected to another destination.
        /// </summary>
        void OnRedirected(RedirectionInfo redirectionInfo);

        // change session state on the originator if state change event agrees (change it to remote held/local held etc)
        void OnChangeSessionState(CallParty callParty, SessionState newState, int statusCode = 0, string? reasonPhrase = null);

        /// <summary>
        /// Each transfer involves three parties: the transferor, the transferee and the target.
        /// </summary>
        void OnAttendedTransferRequest(ISessionCall transferor, ISessionCall transferee, ISessionCall target);
        void OnBlindTransferRequest(ISessionCall transferor, ISessionCall transferee, BlindTransferArgs target);

        /// <summary>
        /// Raised when the given party asks for a re-INVITE.
        /// </summary>
        void OnReInviteRequested(CallParty callParty, ISessionCall call, InviteArgs args);
        
        void OnMessageSent(Message e);
    }
}
