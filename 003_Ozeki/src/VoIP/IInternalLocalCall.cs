/*
 * Internal view of a local call. It exposes the call's direction, ID, other party, state, dial and
 * transfer parameters and a lock object. It also exposes the helpers that drive the call: the
 * request container and scheduler, the state manager, the CSeq sequencer, the DTMF manager, the
 * media session and the logger. Callbacks cover redirection, forwarding and answering.
 */
using Ozeki.VoIP;
using Ozeki.Common;
using Ozeki.Media;
using OzNetSIP;

namespace Ozeki.VoIP
{
    public interface IInternalLocalCall
    {
        bool IsIncoming { get; }
        string CallID { get; }        
        SIPAddress OtherParty { get; }
        CallState CallState { get; }
        DialParameters DialParams { get; set; }
        IExtensionBase? Owner { get; }
        object Sync { get; }

        LocalTransferParams TransferParams { get; }

        CallRequestTaskContainer RequestContainer { get; }
        CallRequestScheduler CallRequestScheduler { get; }

        CallStateManager CallStateManager { get; }
        CSequencer CSequencer { get; }
        DtmfManager DtmfManager { get; }
        IMediaSession? MediaSession { get; }
        AbstractCallMediaManager InternalMediaManager { get; }
        ILog Logger { get; }

        void SetOtherParty(SIPAddress address);

        void OnRedirected(RedirectionInfo args);

        void OnForwarding(DiversionInfo diversionInfo);

        void OnAnswering();

        /// <summary>
        /// Returns a reason phrase for a status code; the custom phrase is optional and defaults to
        /// null.
        /// </summary>
        string GetReasonPhrase(int code, string? customReasonPhrase = null);

        /// <summary>
        /// Both settable; the other party's info may be null.
        /// </summary>
        int CheckedLocalCSeq { get; set; }
        UserSIPInfo? OtherPartyInfo { get; set; }
    }
}
