using System;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The INVITE side of a SIP call: sends its INVITE, re-INVITEs and answers through the user
    /// agent's <see cref="IInviteSenderUA"/>, and turns the states the user agent reports into the
    /// call's states and INVITE events.
    /// </summary>
    public class ScheduledInviteManager : IInviteManager, ISIPInviteReceiver, IInviteReceiver, IAckReceiver
    {
        private readonly IBaseSIPCall _call;
        private readonly IInternalSIPCall _internalCall;

        /// <summary>Creates the manager of the call.</summary>
        public ScheduledInviteManager(IBaseSIPCall call, IInternalSIPCall internalCall)
        {
            _call = call;
            _internalCall = internalCall;
        }

        /// <inheritdoc />
        public event EventHandler BeginCallIndication;
        /// <inheritdoc />
        public event EventHandler<InviteArgs> InitialInviteReceived;
        /// <inheritdoc />
        public event EventHandler<InviteResponseArgs> InviteResponseReceived;
        /// <inheritdoc />
        public event EventHandler<InviteArgs> ReInviteReceived;
        /// <inheritdoc />
        public event EventHandler<AckArgs> AckReceived;
        /// <inheritdoc />
        public event EventHandler InviteFinished;

        /// <inheritdoc />
        public InviteArgs IncomingInviteArgs { get; private set; }

        private IInviteSenderUA Sender => _call.BasicInfo.Owner.GetManager<IInviteSenderUA>();

        /// <summary>Keeps the arguments of the incoming call's INVITE.</summary>
        public void SetIncomingCallArgs(InviteArgs args)
        {
            IncomingInviteArgs = args;
        }

        /// <summary>The call begins: an incoming one tells of its INVITE.</summary>
        public void OnBeginCallIndication()
        {
            _internalCall.EventQueue.Enqueue(() => BeginCallIndication?.Invoke(_call, EventArgs.Empty));
            var args = IncomingInviteArgs;
            if (args != null)
                _internalCall.EventQueue.Enqueue(() => InitialInviteReceived?.Invoke(_call, args));
        }

        /// <inheritdoc />
        public void BeginIncomingCall(UserSIPInfo info)
        {
            if (IncomingInviteArgs != null)
                IncomingInviteArgs.OtherPartySIPInfo = info;
        }

        /// <inheritdoc />
        public bool SendInitialInvite(InviteArgs args)
        {
            lock (_internalCall.Sync)
            {
                if (_call.BasicInfo.IsIncoming || _internalCall.CallState != CallState.Created)
                    return false;
            }
            var invite = Sender?.SendInvite(_call, new InviteHeaders(args.DialInfo, args.MediaDescription));
            if (invite == null)
                return false;
            lock (_internalCall.Sync)
            {
                _internalCall.InitialInviteTransactionID = TransactionID.GetTransactionID(invite);
                _internalCall.PendingDialogID = PendingDialogID.CalculateFromSIPMessage(invite);
                _internalCall.SIPRequestContainer.Add(invite, true);
            }
            return true;
        }

        /// <inheritdoc />
        public bool SendReInvite(InviteArgs args)
        {
            if (!_internalCall.CallState.IsInCall())
                return false;
            return Sender?.SendReInvite(_call, new InviteHeaders(args.DialInfo, args.MediaDescription)) != null;
        }

        /// <inheritdoc />
        public bool SendResponse(InviteResponseArgs args)
        {
            if (!_call.BasicInfo.IsIncoming)
                return false;
            return Sender?.SendResponse(_call, args) != null;
        }

        /// <summary>The user agent acknowledges the call's 2xx itself.</summary>
        public bool SendACK(AckArgs args)
        {
            return _internalCall.CallState.IsInCall();
        }

        /// <summary>The user agent's call changed its state: the call takes it; an outgoing call being set up tells of the response to its INVITE.</summary>
        public void OnCallStateChanged(CallStateChangedArgs e)
        {
            if (e.State == CallState.Error)
                _internalCall.CallStateManager.SetCallError(CallError.ConnectionError, e.StatusCode, e.Reason);
            else
                _internalCall.CallStateManager.SetState(e.State, e.StatusCode, e.Reason);
            if (!_call.BasicInfo.IsIncoming && e.PreviousState.IsInSetupCall() && e.StatusCode >= 100)
            {
                var response = new InviteResponseArgs(e.StatusCode) { ReasonPhrase = e.Reason };
                _internalCall.EventQueue.Enqueue(() => InviteResponseReceived?.Invoke(_call, response));
            }
        }

        /// <summary>A re-INVITE came in the call.</summary>
        public void OnInviteReceived(Request request)
        {
            var headers = InviteHeaders.FromRequest(request);
            _internalCall.UpdateMediaDescription(headers.MediaDescription);
            _internalCall.EventQueue.Enqueue(() => ReInviteReceived?.Invoke(_call, _internalCall.ConvertInviteHeaders(headers)));
        }

        /// <inheritdoc />
        public void OnAckReceived(AckArgs args)
        {
            _internalCall.EventQueue.Enqueue(() =>
            {
                AckReceived?.Invoke(_call, args);
                InviteFinished?.Invoke(_call, EventArgs.Empty);
            });
        }

        /// <summary>Stops telling of the call.</summary>
        public void Close()
        {
            BeginCallIndication = null;
            InitialInviteReceived = null;
            InviteResponseReceived = null;
            ReInviteReceived = null;
            AckReceived = null;
            InviteFinished = null;
        }
    }

    /// <summary>
    /// Ends a SIP call by BYE through the user agent's <see cref="IByeSenderUA"/>, and tells of
    /// the other party's BYE.
    /// </summary>
    public class ByeManager : IByeManager, IByeReceiver
    {
        private readonly SIPCall _call;

        /// <summary>Creates the manager of the call.</summary>
        public ByeManager(SIPCall call)
        {
            _call = call;
        }

        /// <inheritdoc />
        public event EventHandler<ByeRequestArgs> ByeReceived;

        /// <inheritdoc />
        public bool SendBye()
        {
            return SendBye(new ByeRequestArgs());
        }

        /// <summary>Sends the BYE of a call in call.</summary>
        public bool SendBye(ByeRequestArgs args)
        {
            if (!_call.CallState.IsInCall())
                return false;
            var sender = _call.BasicInfo.Owner.GetManager<IByeSenderUA>();
            return sender != null && sender.SendBye(_call.BasicInfo.Owner, _call.DialogID, _call.BasicInfo, args);
        }

        /// <inheritdoc />
        public void OnByeReceived(ByeRequestArgs args)
        {
            _call.EventQueue.Enqueue(() => ByeReceived?.Invoke(_call, args));
        }
    }

    /// <summary>
    /// Cancels a SIP call's INVITE through the user agent's <see cref="ICancelSenderUA"/>, and
    /// tells of the caller's CANCEL.
    /// </summary>
    public class CancelManager : ICancelManager, ICancelReceiver
    {
        private readonly SIPCall _call;

        /// <summary>Creates the manager of the call.</summary>
        public CancelManager(SIPCall call)
        {
            _call = call;
        }

        /// <inheritdoc />
        public event EventHandler<CancelRequestArgs> CancelReceived;

        /// <inheritdoc />
        public bool SendCancel()
        {
            return SendCancel(new CancelRequestArgs());
        }

        /// <summary>Cancels the INVITE of an outgoing call being set up.</summary>
        public bool SendCancel(CancelRequestArgs args)
        {
            if (_call.IsIncoming || !_call.CallState.IsInSetupCall() || _call.InitialInviteTransactionID == null)
                return false;
            var sender = _call.BasicInfo.Owner.GetManager<ICancelSenderUA>();
            return sender != null && sender.SendCancel(_call.InitialInviteTransactionID, args);
        }

        /// <inheritdoc />
        public void OnCancelReceived(CancelRequestArgs args)
        {
            _call.EventQueue.Enqueue(() => CancelReceived?.Invoke(_call, args));
        }
    }

    /// <summary>
    /// The transfer states of a SIP call: the PBX transfers its legs in its sessions, the call
    /// tells of the states its user agent reports.
    /// </summary>
    public class ScheduledReferManager : ISIPReferReceiver
    {
        private readonly SIPCall _call;

        /// <summary>Creates the manager of the call.</summary>
        public ScheduledReferManager(SIPCall call)
        {
            _call = call;
        }

        /// <summary>Raised when the state of the call's transfer changes.</summary>
        public event EventHandler<TransferStateChangedEventArgs> TransferStateChanged;

        /// <summary>
        /// Takes the transfers the call's party asks for by REFER (the Refer-To URI, and the
        /// Replaces of an attended one); false refuses one. The session the call is in sets it.
        /// </summary>
        public Func<string, string, bool> TransferRequestHandler { get; set; }

        /// <summary>The call's party asked for a transfer: true when it goes on.</summary>
        public bool OnTransferRequested(string target, string replaces)
        {
            var handler = TransferRequestHandler;
            return handler != null && handler(target, replaces);
        }

        /// <inheritdoc />
        public void OnTransferStateChanged(TransferStateChangedEventArgs e)
        {
            _call.EventQueue.Enqueue(() => TransferStateChanged?.Invoke(_call, e));
        }

        /// <summary>Stops telling of the call's transfers.</summary>
        public void Close()
        {
            TransferStateChanged = null;
        }
    }

    /// <summary>
    /// Instant messages in a SIP call's dialog, sent through the user agent's
    /// <see cref="IInstantMessageSenderUA"/>.
    /// </summary>
    public class InDialogInstantMessageManager : IInDialogInstantMessageManager, IInstantMessageReceiver
    {
        private readonly SIPCall _call;

        /// <summary>Creates the manager of the call.</summary>
        public InDialogInstantMessageManager(SIPCall call)
        {
            _call = call;
        }

        /// <inheritdoc />
        public event EventHandler<SIPInstantMessageResult> ResponseReceived;
        /// <inheritdoc />
        public event EventHandler<InstantMessage> MessageReceived;

        /// <inheritdoc />
        public bool SendMessage(InstantMessage message)
        {
            var sender = _call.BasicInfo.Owner.GetManager<IInstantMessageSenderUA>();
            return sender != null && sender.SendInstantMessage(_call.BasicInfo.Owner, _call.DialogID, _call.BasicInfo.TransportInfo, message.Content, message.ContentType);
        }

        /// <summary>A MESSAGE came in the call's dialog.</summary>
        public void OnMessageReceived(Request request)
        {
            var message = InstantMessage.FromRequest(request);
            _call.EventQueue.Enqueue(() => MessageReceived?.Invoke(_call, message));
        }

        /// <summary>The answer to the call's message came.</summary>
        public void OnResponseReceived(SIPInstantMessageResult result)
        {
            _call.EventQueue.Enqueue(() => ResponseReceived?.Invoke(_call, result));
        }
    }

    /// <summary>
    /// SIP INFO in a call, sent through the user agent's <see cref="IInfoSenderUA"/>.
    /// </summary>
    public class InfoManager : IInfoManager, IInfoReceiver
    {
        private readonly SIPCall _call;

        /// <summary>Creates the manager of the call.</summary>
        public InfoManager(SIPCall call)
        {
            _call = call;
        }

        /// <inheritdoc />
        public event EventHandler<SIPInfoResponse> ResponseReceived;
        /// <inheritdoc />
        public event EventHandler<InfoRequestArgs> InfoReceived;

        /// <inheritdoc />
        public bool SendInfo(InfoRequestArgs args)
        {
            var sender = _call.BasicInfo.Owner.GetManager<IInfoSenderUA>();
            return sender != null && sender.SendINFORequest(_call.BasicInfo.Owner, _call.DialogID, args.Package);
        }

        /// <summary>The user agent answers the INFO requests of the call itself (200).</summary>
        public void SendResponse(SIPInfoResponse args)
        {
        }

        /// <inheritdoc />
        public void OnInfoReceived(InfoRequestArgs args)
        {
            _call.EventQueue.Enqueue(() => InfoReceived?.Invoke(_call, args));
        }

        /// <inheritdoc />
        public void OnInfoResponseReceived(SIPInfoResponse response)
        {
            _call.EventQueue.Enqueue(() => ResponseReceived?.Invoke(_call, response));
        }
    }
}
