using System;
using Ozeki.Media;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary> SIP related data and functions of a SIP session (call). </summary>
    public interface ICall : IBaseCall, IOzPhoneCall
    {        
        /// <summary>
        /// If it is present, then this call is a transfer call and other informations about the transferor are available on it.
        /// </summary> 
        SIPAddress TransferInfo { get; }

        /// <summary>
        /// The SIP address of the remote party.
        /// </summary>
        SIPAddress OtherParty { get; }

        /// <summary>
        /// Whether the call carries audio, video or both.
        /// </summary>
        CallType CallType { get; }

        /// <summary>
        /// Properties the application attaches to the call.
        /// </summary>
        PropertyCollection CustomProperties { get; }

        /// <summary> Sends a response. </summary>
        bool Respond(ResponseCodes responseCode);

        /// <summary> Sends a response. </summary>
        bool Respond(ResponseCodes responseCode, string reasonPhrase);

        /// <summary>
        /// Starts sending a DTMF tone for the given key, using the default signaling mode.
        /// </summary>
        bool StartDTMFSignal(DtmfNamedEvents signal);

        /// <summary>
        /// Starts sending a DTMF tone using the given signaling mode.
        /// </summary>
        bool StartDTMFSignal(DtmfNamedEvents signal, DtmfSignalingMode mode);

        /// <summary>
        /// Stops a DTMF tone that was started earlier; the result is an integer.
        /// </summary>
        int StopDTMFSignal(DtmfNamedEvents signal);

        /// <summary>
        /// Asks for the call type to change; CallTypeChanged is raised when the type has changed.
        /// </summary>
        void ModifyCallType(CallType callType);

        /// <summary>
        /// Sends a SIP INFO request within the call.
        /// </summary>
        bool SendInfo(InfoData data);

        /// <summary> Sends a SIP instant message. </summary>
        bool SendInstantMessage(string content);
        /// <summary> Sends a SIP instant message. </summary>
        bool SendInstantMessage(string content, string contentType);
        /// <summary> Sends a SIP instant message. </summary>
        bool SendInstantMessage(string content, MimeType contentType);

        /// <summary>
        /// Transfers this call to another call that is already set up with the target.
        /// </summary>
        void AttendedTransfer(ICall target);

        // Informs about SIP INFO messages which has been received
        event EventHandler<VoIPEventArgs<InfoData>> InfoDataReceived;

        // Informs about send SIP INFO messages (ok, failure, request timeout)
        event EventHandler<SIPInfoResponse> InfoResponseReceived;
        // Informs about an in-call SIP instant message which has been received
        /// <summary> Occurs when an in-call SIP instant message has been received. </summary>
        event EventHandler<InstantMessage> InstantMessageReceived;

        /// <summary> Occurs when the response for the out going instant message is received. </summary>
        event EventHandler<SIPInstantMessageResult> InstantMessageResponseReceived;

        /// <summary> Occurs when the transfer-state is changed. </summary>
        event EventHandler<VoIPEventArgs<TransferState>> TransferStateChanged;

        /// <summary> Occurs when the talk type of the call has been changed. The type of a call can be: Audio, Video, or AudioVideo. </summary>
        event EventHandler<CallTypeEventArgs> CallTypeChanged;
    }
}
