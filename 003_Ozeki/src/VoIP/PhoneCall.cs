using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The base of the calls a phone line makes and takes: state, events and the answers to the
    /// call's instant messages.
    /// </summary>
    public abstract class AbstractLocalCall : BaseAbstractCall, IPhoneCall
    {
        private readonly ConcurrentDictionary<string, bool> _sentMessages = new ConcurrentDictionary<string, bool>();

        /// <summary>Creates the call of the line.</summary>
        protected AbstractLocalCall(AbstractPhoneLine line, string callID, bool isIncoming, SIPAddress otherParty, DialInfo dialInfo)
        {
            Line = line;
            Owner = line;
            CallID = callID;
            IsIncoming = isIncoming;
            OtherParty = otherParty;
            DialInfo = dialInfo;
            Logger = LogManager.GetLogger("Call " + callID);
            CallStateManager = new CallStateManager(Logger);
            CallStateManager.CallStateChanged += (s, e) =>
            {
                if (e.State.IsCallEnded())
                {
                    Line?.RemovePhoneCall(this);
                }
                OnCallStateChanged(e);
            };
            CustomProperties = new PropertyCollection();
        }

        /// <summary>The line of the call.</summary>
        protected AbstractPhoneLine Line { get; private set; }

        /// <summary>The logger of the call.</summary>
        protected ILog Logger { get; private set; }

        /// <inheritdoc/>
        public SIPAddress OtherParty { get; protected set; }

        /// <inheritdoc/>
        public SIPAddress TransferInfo { get; protected set; }

        /// <inheritdoc/>
        public CallType CallType => CallType.Audio;

        /// <inheritdoc/>
        public PropertyCollection CustomProperties { get; private set; }

        /// <inheritdoc/>
        public event EventHandler<VoIPEventArgs<MediaData>> MediaDataReceived;

        /// <inheritdoc/>
        public event EventHandler<VoIPEventArgs<DtmfNamedEvents>> DtmfReceived;

        /// <inheritdoc/>
        public event EventHandler<VoIPEventArgs<InfoData>> InfoDataReceived;

        /// <inheritdoc/>
        public event EventHandler<SIPInfoResponse> InfoResponseReceived;

        /// <inheritdoc/>
        public event EventHandler<InstantMessage> InstantMessageReceived;

        /// <inheritdoc/>
        public event EventHandler<SIPInstantMessageResult> InstantMessageResponseReceived;

        /// <inheritdoc/>
        public event EventHandler<VoIPEventArgs<TransferState>> TransferStateChanged;

        /// <inheritdoc/>
        public event EventHandler<CallTypeEventArgs> CallTypeChanged;

        /// <inheritdoc/>
        public abstract MediaDirection MediaDirection { get; }

        void IOzPhoneCall.Start()
        {
            Start();
        }

        /// <inheritdoc/>
        public abstract void Answer();

        /// <inheritdoc/>
        public void Reject()
        {
            Respond(ResponseCodes.Decline);
        }

        /// <inheritdoc/>
        public abstract void Hold();

        /// <inheritdoc/>
        public abstract void Unhold();

        /// <inheritdoc/>
        public abstract void BlindTransfer(string target);

        /// <inheritdoc/>
        public abstract void AttendedTransfer(ICall target);

        /// <inheritdoc/>
        public abstract void SendMediaData(MediaData mediaData);

        /// <inheritdoc/>
        public bool Respond(ResponseCodes responseCode)
        {
            return Respond(responseCode, null);
        }

        /// <inheritdoc/>
        public abstract bool Respond(ResponseCodes responseCode, string reasonPhrase);

        /// <inheritdoc/>
        public bool StartDTMFSignal(DtmfNamedEvents signal)
        {
            return StartDTMFSignal(signal, DtmfSignalingMode.Auto);
        }

        /// <inheritdoc/>
        public abstract bool StartDTMFSignal(DtmfNamedEvents signal, DtmfSignalingMode mode);

        /// <inheritdoc/>
        public abstract int StopDTMFSignal(DtmfNamedEvents signal);

        /// <inheritdoc/>
        public void ModifyCallType(CallType callType)
        {
            // Only audio calls are made; an audio call stays one.
            if (callType == CallType.Audio)
            {
                CallTypeChanged?.Invoke(this, new CallTypeEventArgs(callType));
            }
        }

        /// <inheritdoc/>
        public abstract bool SendInfo(InfoData data);

        /// <inheritdoc/>
        public bool SendInstantMessage(string content)
        {
            return SendInstantMessage(content, "text/plain");
        }

        /// <inheritdoc/>
        public bool SendInstantMessage(string content, MimeType contentType)
        {
            return SendInstantMessage(content, contentType.AsString());
        }

        /// <inheritdoc/>
        public bool SendInstantMessage(string content, string contentType)
        {
            var message = new InstantMessage(Guid.NewGuid().ToString("N"), Line?.ExtensionID, OtherParty?.ToString(), content, contentType);
            _sentMessages[message.ID] = true;
            if (!SendMessage(message))
            {
                _sentMessages.TryRemove(message.ID, out _);
                return false;
            }
            return true;
        }

        /// <summary>Sends the call's instant message in its dialog.</summary>
        protected abstract bool SendMessage(InstantMessage message);

        /// <summary>The answer to an instant message arrived: raised when the message was this call's.</summary>
        public virtual void OnInstantMessageResponseReceived(SIPInstantMessageResult result)
        {
            if (result.Message != null && _sentMessages.TryRemove(result.Message.ID, out _))
            {
                InstantMessageResponseReceived?.Invoke(this, result);
            }
        }

        /// <summary>What the call's party says: the call's received media.</summary>
        public override event EventHandler<VoIPEventArgs<MediaData>> PartyMediaReceived
        {
            add { MediaDataReceived += value; }
            remove { MediaDataReceived -= value; }
        }

        /// <summary>Sends the media into the call.</summary>
        public override void SendToParty(MediaData mediaData)
        {
            SendMediaData(mediaData);
        }

        /// <summary>Raises MediaDataReceived.</summary>
        protected void OnMediaDataReceived(MediaData data)
        {
            MediaDataReceived?.Invoke(this, new VoIPEventArgs<MediaData>(data));
        }

        /// <summary>Raises DtmfReceived.</summary>
        protected void OnDtmfReceived(DtmfNamedEvents key)
        {
            DtmfReceived?.Invoke(this, new VoIPEventArgs<DtmfNamedEvents>(key));
        }

        /// <summary>Raises InfoDataReceived.</summary>
        protected void OnInfoDataReceived(InfoData data)
        {
            InfoDataReceived?.Invoke(this, new VoIPEventArgs<InfoData>(data));
        }

        /// <summary>Raises InfoResponseReceived.</summary>
        protected void OnInfoResponseReceived(SIPInfoResponse response)
        {
            InfoResponseReceived?.Invoke(this, response);
        }

        /// <summary>Raises InstantMessageReceived.</summary>
        protected void OnInstantMessageReceived(InstantMessage message)
        {
            InstantMessageReceived?.Invoke(this, message);
        }

        /// <summary>Raises TransferStateChanged.</summary>
        protected void OnTransferStateChanged(TransferState state)
        {
            TransferStateChanged?.Invoke(this, new VoIPEventArgs<TransferState>(state));
        }
    }
}

namespace Ozeki.VoIP
{
    /// <summary>
    /// The softphone call of a phone line: INVITE with the SDP offer (or the answer to one), ACK,
    /// BYE, CANCEL, hold by re-INVITE, DTMF as RFC 2833 events or SIP INFO, INFO, in-dialog
    /// MESSAGE and REFER transfers; its audio goes as G.711 over one RTP channel (RTCP
    /// multiplexed).
    /// </summary>
    public class PhoneCall : AbstractLocalCall, ICall, ISIPRequestSender
    {
        private readonly object _sync = new object();
        private readonly PhoneCallManager _manager;
        private readonly SIPAddress _target;
        private Request _invite;
        private ISIPDialog _dialog;
        private MediaChannel _channel;
        private MediaDirection _direction = MediaDirection.SendRecv;
        private MediaDirection _wish = MediaDirection.SendRecv;
        private int _remoteEventPayload = -1;
        private long _sdpVersion;
        private bool _authenticated;
        private bool _dtmfActive;
        private bool _cancelled;
        private readonly Stopwatch _dtmfTime = new Stopwatch();
        private PhoneCall _transferCall;
        private InDialogRequestTask _reInviteTask;

        /// <summary>An outgoing call to the target (not started).</summary>
        internal PhoneCall(PhoneCallManager manager, AbstractPhoneLine line, SIPAddress target)
            : base(line, new SIPIDFactory().CreateCallID(), false, target, new DialInfo(target, line?.ExtensionID))
        {
            _manager = manager;
            _target = target;
            InitRequests();
        }

        /// <summary>An incoming call of the INVITE.</summary>
        internal PhoneCall(PhoneCallManager manager, AbstractPhoneLine line, Request invite)
            : base(line, invite.CallID.Value, true, invite.From.ToSIPAddress(), new DialInfo(invite.To.ToSIPAddress(), invite.From.ToSIPAddress().UserName))
        {
            _manager = manager;
            _invite = invite;
            InitRequests();
        }

        private void InitRequests()
        {
            RequestContainer = new CallRequestTaskContainer();
            CallRequestScheduler = new CallRequestScheduler("Call " + CallID, RequestContainer);
            CallRequestScheduler.RequestFinished += (s, e) => RequestContainer.RemoveRequest(e.Item.RequestID);
        }

        /// <summary>The in-call requests waiting or running (one re-INVITE at a time).</summary>
        public CallRequestTaskContainer RequestContainer { get; private set; }

        /// <summary>Runs the call's re-INVITEs one after the other.</summary>
        public CallRequestScheduler CallRequestScheduler { get; private set; }

        /// <summary>Headers the outgoing INVITE carries besides the usual ones (Replaces of an attended transfer).</summary>
        internal List<Header> ExtraInviteHeaders { get; } = new List<Header>();

        /// <summary>The PBX's settings of a PBX leg: it offers and answers with their enabled codecs (null: G.711, PCMU first).</summary>
        internal IConfigurator Configurator { get; set; }

        /// <summary>Who an outgoing call names as its caller in From (user part and display name; null: the line's identity).</summary>
        internal string CallerID { get; set; }

        /// <summary>The payload types the call offers and takes, the most preferred first.</summary>
        private IEnumerable<int> AudioPayloads => Configurator == null ? CallOfferAnswer.AudioPayloads
            : Configurator.Codecs.Where(c => c.Enabled && CallOfferAnswer.AudioPayloads.Contains(c.PayloadType)).Select(c => c.PayloadType).ToList();

        /// <summary>The audio channel of the call, while it has one.</summary>
        internal MediaChannel Channel => _channel;

        /// <summary>The dialog of the call, once it has one.</summary>
        public ISIPDialog Dialog => _dialog;

        /// <summary>The user agent's manager of the call.</summary>
        internal PhoneCallManager Manager => _manager;

        /// <summary>The call's INVITE (an outgoing call's once started).</summary>
        internal Request InviteRequest => _invite;

        /// <summary>The last answer sent to the call's INVITE.</summary>
        internal Response LastResponse { get; private set; }

        /// <summary>
        /// The description of another party (a PBX joining its two legs peer to peer) the call
        /// offers and answers in place of its own channel's, in the call's direction; null: its own.
        /// </summary>
        internal string PartyDescription { get; set; }

        /// <summary>The last description the other side sent.</summary>
        internal SDPMessage RemoteDescription { get; private set; }

        /// <summary>Takes a transfer asked by REFER in place of the call (the Refer-To URI and its Replaces); false refuses it.</summary>
        internal Func<string, string, bool> TransferRequested { get; set; }

        /// <summary>Raised with each re-INVITE the call answered 200.</summary>
        internal event Action<Request> ReInviteReceived;

        /// <inheritdoc/>
        public override MediaDirection MediaDirection => _direction;

        /// <summary>Sends the INVITE of an outgoing call; false when it is not sent.</summary>
        public override bool Start()
        {
            lock (_sync)
            {
                if (IsIncoming || CallState != CallState.Created)
                {
                    return false;
                }
                TransportInfo transport = _manager.TransportToTarget(_target);
                if (transport == null || !CreateChannel(transport))
                {
                    CallStateManager.SetCallError(CallError.ConnectionError, 0, "No transport");
                    return false;
                }
                string offer = Describe(AudioPayloads, _wish);
                _invite = _manager.CreateCallRequest(Method.CreateMethod(MethodType.Invite), _target, transport, CallID, offer, CallerID);
                foreach (Header header in ExtraInviteHeaders)
                {
                    _invite.AddHeader(header);
                }
                CallStateManager.SetState(CallState.Setup);
            }
            _manager.UserAgentLayer.SendRequest(_invite, this);
            return true;
        }

        /// <inheritdoc/>
        public override void Answer()
        {
            Response ok;
            lock (_sync)
            {
                if (!IsIncoming || !CallState.IsRinging())
                {
                    return;
                }
                string answer = CreateChannel(_invite.TransportInfo) ? AnswerOffer(_invite) : null;
                if (answer == null)
                {
                    Respond(ResponseCodes.NotAcceptableHere, null);
                    return;
                }
                ok = WithBody(_manager.UserAgentLayer.CreateResponse(_invite, ResponseCodes.OK), answer);
                CallStateManager.SetState(CallState.Answered, 200);
            }
            LastResponse = ok;
            _manager.UserAgentLayer.SendResponse(ok);
            _dialog = _manager.FindDialog(new DialogID(CallID, SIPMessageTags.ToTag(ok), SIPMessageTags.FromTag(_invite)));
        }

        /// <inheritdoc/>
        public override bool Respond(ResponseCodes responseCode, string reasonPhrase)
        {
            int code = (int)responseCode;
            if (code >= 200 && code < 300)
            {
                Answer();
                return CallState == CallState.Answered;
            }
            if (!IsIncoming || !CallState.IsInSetupCall())
            {
                return false;
            }
            LastResponse = _manager.UserAgentLayer.CreateResponse(_invite, responseCode, reasonPhrase);
            _manager.UserAgentLayer.SendResponse(LastResponse);
            if (code >= 300)
            {
                CloseMedia();
                CallStateManager.SetState(code == 486 || code == 600 ? CallState.Busy : CallState.Rejected, code, reasonPhrase);
            }
            return true;
        }

        /// <inheritdoc/>
        public override void HangUp()
        {
            CallState state = CallState;
            if (state.IsInCall() && _dialog != null)
            {
                _manager.SendInDialog(_dialog.CreateRequest(MethodType.Bye), null, null);
                CloseMedia();
                CallStateManager.SetState(CallState.Completed);
            }
            else if (IsIncoming && state.IsInSetupCall())
            {
                Reject();
            }
            else if (!IsIncoming && state.IsInSetupCall() && _invite != null)
            {
                // The 487 of the INVITE ends the call as Cancelled; a 200 that crosses the CANCEL
                // is ended by BYE.
                _cancelled = true;
                _manager.UserAgentLayer.SendRequest(SIPTransaction.CreateCancel(_invite), null);
            }
        }

        /// <inheritdoc/>
        public override void Hold()
        {
            ReInvite(MediaDirection.SendOnly);
        }

        /// <inheritdoc/>
        public override void Unhold()
        {
            ReInvite(MediaDirection.SendRecv);
        }

        /// <summary>
        /// Queues a re-INVITE offering the direction; it is made and sent when the one before it
        /// got its final answer.
        /// </summary>
        internal void ReInvite(MediaDirection wish)
        {
            if (!CallState.IsInCall() || _dialog == null)
            {
                return;
            }
            InDialogRequestTask task = null;
            task = new InDialogRequestTask("INVITE", CallID, () =>
            {
                lock (_sync)
                {
                    if (!CallState.IsInCall() || _channel == null)
                    {
                        return null;
                    }
                    _wish = wish;
                    _reInviteTask = task;
                    return WithBody(_dialog.CreateRequest(MethodType.Invite), Describe(new[] { _manager.CodecOf(_channel) }, wish));
                }
            }, request => _manager.UserAgentLayer.SendRequest(request, this));
            CallRequestScheduler.EnqueueRequest(task);
            CallRequestScheduler.TryStartNextRequest();
        }

        private void FinishReInvite()
        {
            InDialogRequestTask task = _reInviteTask;
            _reInviteTask = null;
            task?.Finish();
        }

        /// <inheritdoc/>
        public override void SendMediaData(MediaData mediaData)
        {
            MediaChannel channel = _channel;
            if (channel != null && CallState.IsInCall() && CallOfferAnswer.CanSend(_direction))
            {
                channel.SendMediaData(mediaData);
            }
        }

        /// <inheritdoc/>
        public override bool StartDTMFSignal(DtmfNamedEvents signal, DtmfSignalingMode mode)
        {
            if (!CallState.IsInCall())
            {
                return false;
            }
            if (mode == DtmfSignalingMode.InBand)
            {
                MediaChannel channel = _channel;
                if (channel == null || !CallOfferAnswer.CanSend(_direction))
                {
                    return false;
                }
                channel.SendMediaData(new AudioData(new AudioFormat(), DtmfTone(signal, 160)));
                return true;
            }
            if (mode == DtmfSignalingMode.SIPINFO || (mode != DtmfSignalingMode.RFC2833 && _remoteEventPayload < 0))
            {
                return SendInfo(new InfoData("application", "dtmf-relay", ApplicationDtmfRelayParser.Serialize(new DtmfSignal((int)signal, 160))));
            }
            if (_channel == null || _remoteEventPayload < 0)
            {
                return false;
            }
            _dtmfTime.Restart();
            _channel.SendRTPEvent(_remoteEventPayload, new AudioData(new AudioFormat(), new byte[] { (byte)signal, 0x0A, 0x00, 0xA0 }, 200));
            return true;
        }

        /// <summary>The key's two-frequency tone (a low and a high one, RFC 4733 table) as 8 kHz 16-bit PCM of the length.</summary>
        private static byte[] DtmfTone(DtmfNamedEvents signal, int milliseconds)
        {
            int key = (int)signal;
            int[] low = { 941, 697, 697, 697, 770, 770, 770, 852, 852, 852, 941, 941, 697, 770, 852, 941 };
            int[] high = { 1336, 1209, 1336, 1477, 1209, 1336, 1477, 1209, 1336, 1477, 1209, 1477, 1633, 1633, 1633, 1633 };
            byte[] pcm = new byte[milliseconds * 16];
            for (int i = 0; i < pcm.Length / 2; i++)
            {
                double t = i / 8000.0;
                short sample = (short)(8000 * (Math.Sin(2 * Math.PI * low[key] * t) + Math.Sin(2 * Math.PI * high[key] * t)));
                pcm[2 * i] = (byte)sample;
                pcm[2 * i + 1] = (byte)(sample >> 8);
            }
            return pcm;
        }

        /// <inheritdoc/>
        public override int StopDTMFSignal(DtmfNamedEvents signal)
        {
            if (!_dtmfTime.IsRunning || _channel == null)
            {
                return 0;
            }
            _dtmfTime.Stop();
            int duration = (int)Math.Max(_dtmfTime.ElapsedMilliseconds, 20);
            int samples = Math.Min(duration * 8, ushort.MaxValue);
            _channel.SendRTPEvent(_remoteEventPayload, new AudioData(new AudioFormat(), new byte[] { (byte)signal, 0x8A, (byte)(samples >> 8), (byte)samples }, 200));
            return duration;
        }

        /// <inheritdoc/>
        public override bool SendInfo(InfoData data)
        {
            if (_dialog == null || !CallState.IsInCall())
            {
                return false;
            }
            Request info = WithBody(_dialog.CreateRequest(MethodType.Extension, "INFO"), data.Content, data.Type + "/" + data.Subtype);
            _manager.SendInDialog(info, (r, response) => OnInfoResponseReceived(new SIPInfoResponse(response.StatusLine.StatusCode, response.StatusLine.ReasonPhrase)),
                (r, error) => OnInfoResponseReceived(new SIPInfoResponse((int)ResponseCodes.RequestTimeout, error.ToString())));
            return true;
        }

        /// <inheritdoc/>
        protected override bool SendMessage(InstantMessage message)
        {
            if (_dialog == null || !CallState.IsInCall())
            {
                return false;
            }
            Request request = WithBody(_dialog.CreateRequest(MethodType.Extension, "MESSAGE"), message.Content, message.ContentType);
            _manager.SendInDialog(request, (r, response) => OnInstantMessageResponseReceived(new SIPInstantMessageResult(message, response.StatusLine.StatusCode, response.StatusLine.ReasonPhrase)),
                (r, error) => OnInstantMessageResponseReceived(new SIPInstantMessageResult(message, (int)ResponseCodes.RequestTimeout, error.ToString())));
            return true;
        }

        /// <inheritdoc/>
        public override void BlindTransfer(string target)
        {
            SendRefer("<" + ToUri(_manager.ToAddress(target)) + ">");
        }

        /// <inheritdoc/>
        public override void AttendedTransfer(ICall target)
        {
            ISIPDialog other = (target as PhoneCall)?.Dialog;
            if (other == null)
            {
                return;
            }
            string replaces = Uri.EscapeDataString(other.DialogID.CallID + ";to-tag=" + other.DialogID.RemoteTag + ";from-tag=" + other.DialogID.LocalTag);
            SendRefer("<" + ToUri(other.RemoteTarget.ToSIPAddress()) + "?Replaces=" + replaces + ">");
        }

        private static string ToUri(SIPAddress address)
        {
            if (address.AddrSpecType == AddrSpecType.AbsoluteUri)
                return address.UriScheme + ":" + address.Address;
            return (address.AddrSpecType == AddrSpecType.Sips ? "sips:" : "sip:") + (string.IsNullOrEmpty(address.UserName) ? string.Empty : address.UserName + "@") + address.Address;
        }

        private void SendRefer(string referTo)
        {
            if (_dialog == null || !CallState.IsInCall())
            {
                return;
            }
            Request refer = _dialog.CreateRequest(MethodType.Extension, "REFER");
            refer.AddHeader(new ExtensionHeader("Refer-To", referTo));
            _manager.SendInDialog(refer, (r, response) =>
            {
                int code = response.StatusLine.StatusCode;
                OnTransferStateChanged(code < 300 ? TransferState.Accepted : TransferState.Rejected);
            }, (r, error) => OnTransferStateChanged(TransferState.Rejected));
        }

        /// <summary>An INVITE in the dialog (re-INVITE): answered with the SDP answer; the states follow the direction.</summary>
        internal void OnReInvite(Request reInvite)
        {
            Response response;
            lock (_sync)
            {
                string answer = _channel == null ? null : AnswerOffer(reInvite);
                response = answer == null ? _manager.UserAgentLayer.CreateResponse(reInvite, ResponseCodes.NotAcceptableHere)
                    : WithBody(_manager.UserAgentLayer.CreateResponse(reInvite, ResponseCodes.OK), answer);
            }
            _manager.UserAgentLayer.SendResponse(response);
            if (response.StatusLine.StatusCode == 200)
            {
                CallStateManager.SetState(CallStateManager.StateOfDirection(_direction));
                ReInviteReceived?.Invoke(reInvite);
            }
        }

        /// <summary>The ACK of the 200: an answered call is in call.</summary>
        internal void OnAck(Request ack)
        {
            if (CallState == CallState.Answered)
            {
                // The ACK can come before Answer, which sent the 200, has taken the dialog it made.
                _dialog = _dialog ?? _manager.FindDialog(new DialogID(CallID, SIPMessageTags.ToTag(ack), SIPMessageTags.FromTag(ack)));
                CallStateManager.SetState(CallStateManager.StateOfDirection(_direction));
            }
        }

        /// <summary>A BYE: answered 200, the call is completed.</summary>
        internal void OnBye(Request bye)
        {
            _manager.Reply(bye, ResponseCodes.OK);
            CloseMedia();
            CallStateManager.SetState(CallState.Completed);
        }

        /// <summary>A CANCEL (the dialog layer answered it and the INVITE): the call is cancelled.</summary>
        internal void OnCancel(Request cancel)
        {
            CloseMedia();
            CallStateManager.SetState(CallState.Cancelled, (int)ResponseCodes.RequestTerminated);
        }

        /// <summary>The call's dialog ended for a lost connection: the call ends with a connection error.</summary>
        internal void OnConnectionLost()
        {
            CloseMedia();
            CallStateManager.SetCallError(CallError.ConnectionError, 0, "Connection lost");
        }

        /// <summary>An INFO: answered 200; a DTMF relay body is a key, any other body INFO data.</summary>
        internal void OnInfo(Request info)
        {
            _manager.Reply(info, ResponseCodes.OK);
            VoIPMediaType type = info.GetHeader<ContentType>()?.MediaType;
            string subtype = type?.SubType ?? string.Empty;
            if (subtype.Equals("dtmf-relay", StringComparison.OrdinalIgnoreCase))
            {
                DtmfSignal signal = ApplicationDtmfRelayParser.Parse(info.Body);
                if (signal != null)
                {
                    OnDtmfReceived((DtmfNamedEvents)signal.Signal);
                }
                return;
            }
            OnInfoDataReceived(new InfoData(type?.Type ?? "text", subtype, info.Body));
        }

        /// <summary>A MESSAGE in the dialog: answered 200 and raised.</summary>
        internal void OnMessage(Request message)
        {
            _manager.Reply(message, ResponseCodes.OK);
            OnInstantMessageReceived(InstantMessage.FromRequest(message));
        }

        /// <summary>
        /// A REFER: answered 202; the line calls the Refer-To target (with its Replaces header,
        /// for an attended transfer) and tells the transferor how that call goes by NOTIFY. A call
        /// that is a PBX leg hands the transfer to its session (<see cref="TransferRequested"/>):
        /// 202 when it goes on, 603 when refused.
        /// </summary>
        internal void OnRefer(Request refer)
        {
            string referTo = Header(refer, "Refer-To");
            if (referTo == null || Line == null)
            {
                _manager.Reply(refer, ResponseCodes.BadRequest);
                return;
            }
            string uri = referTo.Trim().TrimStart('<').TrimEnd('>');
            string replaces = null;
            int question = uri.IndexOf('?');
            if (question >= 0)
            {
                foreach (string part in uri.Substring(question + 1).Split('&'))
                {
                    if (part.StartsWith("Replaces=", StringComparison.OrdinalIgnoreCase))
                    {
                        replaces = Uri.UnescapeDataString(part.Substring(9));
                    }
                }
                uri = uri.Substring(0, question);
            }
            if (TransferRequested != null)
            {
                _manager.Reply(refer, TransferRequested(uri, replaces) ? ResponseCodes.Accepted : ResponseCodes.Decline);
                return;
            }
            _manager.Reply(refer, ResponseCodes.Accepted);
            OnTransferStateChanged(TransferState.Trying);
            PhoneCall call = _manager.CreateCall(Line, uri.StartsWith("sip:", StringComparison.OrdinalIgnoreCase) ? uri.Substring(4) : uri);
            if (replaces != null)
            {
                call.ExtraInviteHeaders.Add(new ExtensionHeader("Replaces", replaces));
            }
            call.TransferInfo = OtherParty;
            _transferCall = call;
            call.CallStateChanged += TransferCall_CallStateChanged;
            Notify(100, "Trying");
            call.Start();
        }

        private void TransferCall_CallStateChanged(object sender, CallStateChangedArgs e)
        {
            if (e.State.IsInCall())
            {
                _transferCall.CallStateChanged -= TransferCall_CallStateChanged;
                Notify(200, "OK");
                OnTransferStateChanged(TransferState.Completed);
            }
            else if (e.State.IsCallEnded())
            {
                _transferCall.CallStateChanged -= TransferCall_CallStateChanged;
                int code = e.StatusCode >= 300 ? e.StatusCode : 503;
                Notify(code, e.Reason ?? "Failed");
                OnTransferStateChanged(TransferStateOf(code));
            }
        }

        private void Notify(int code, string reason)
        {
            if (_dialog == null || !CallState.IsInCall())
            {
                return;
            }
            Request notify = WithBody(_dialog.CreateRequest(MethodType.Extension, "NOTIFY"), "SIP/2.0 " + code + " " + reason + "\r\n", "message/sipfrag");
            notify.AddHeader(new ExtensionHeader("Event", "refer"));
            notify.AddHeader(new ExtensionHeader("Subscription-State", code >= 200 ? "terminated;reason=noresource" : "active"));
            _manager.SendInDialog(notify, null, null);
        }

        /// <summary>
        /// A NOTIFY of the transfer this call asked for: answered 200; its sipfrag status is the
        /// transfer's state, and a completed transfer ends this call.
        /// </summary>
        internal void OnNotify(Request notify)
        {
            _manager.Reply(notify, ResponseCodes.OK);
            string[] status = (notify.Body ?? string.Empty).Trim().Split(' ');
            if (status.Length < 2 || !int.TryParse(status[1], out int code))
            {
                return;
            }
            TransferState state = code < 200 ? TransferState.Trying : code < 300 ? TransferState.Completed : TransferStateOf(code);
            OnTransferStateChanged(state);
            if (state == TransferState.Completed)
            {
                HangUp();
            }
        }

        /// <summary>The transfer state of a failed call's status code.</summary>
        public static TransferState TransferStateOf(int statusCode)
        {
            return statusCode == 486 || statusCode == 600 ? TransferState.Busy : statusCode == 404 ? TransferState.NotFound
                : statusCode == 488 || statusCode == 606 ? TransferState.Failed : TransferState.Rejected;
        }

        /// <summary>An INVITE with Replaces of this call came: taken at once, and this call ends.</summary>
        internal void ReplaceBy(PhoneCall call)
        {
            call.Answer();
            HangUp();
        }

        /// <inheritdoc/>
        void ISIPRequestSender.OnResponse(Request request, Response response)
        {
            int code = response.StatusLine.StatusCode;
            bool reInvite = SIPMessageTags.ToTag(request) != null;
            if (code < 200)
            {
                if (!reInvite && (code == 180 || code == 183))
                {
                    CallStateManager.SetState(CallState.Ringing, code, response.StatusLine.ReasonPhrase);
                }
                return;
            }
            if ((code == 401 || code == 407) && !_authenticated)
            {
                Request authorized = _manager.Authorize(request, response);
                if (authorized != null)
                {
                    _authenticated = true;
                    if (!reInvite)
                    {
                        _invite = authorized;
                    }
                    _manager.UserAgentLayer.SendRequest(authorized, this);
                    return;
                }
            }
            if (reInvite && code >= 300)
            {
                FinishReInvite();
            }
            if (code >= 300)
            {
                if (!reInvite)
                {
                    CloseMedia();
                    CallStateManager.SetState(CallStateManager.StateOfFailure(code), code, response.StatusLine.ReasonPhrase);
                }
                return;
            }
            ISIPDialog dialog = _manager.FindDialog(new DialogID(CallID, SIPMessageTags.FromTag(request), SIPMessageTags.ToTag(response)));
            if (dialog == null)
            {
                return;
            }
            _dialog = dialog;
            _manager.UserAgentLayer.SendRequest(dialog.CreateAck(response), null);
            bool applied;
            lock (_sync)
            {
                applied = ApplyRemote(SdpOf(response), false);
            }
            if (_cancelled && !reInvite)
            {
                CallStateManager.SetState(CallState.InCall, code);
                HangUp();
                return;
            }
            if (!applied)
            {
                // No codec of the answer can be used: the call is ended by BYE, as not acceptable.
                _manager.SendInDialog(dialog.CreateRequest(MethodType.Bye), null, null);
                CloseMedia();
                CallStateManager.SetCallError(CallError.NotAcceptableHere, (int)ResponseCodes.NotAcceptableHere, "Not Acceptable Here");
                return;
            }
            CallStateManager.SetState(CallStateManager.StateOfDirection(_direction), code, response.StatusLine.ReasonPhrase);
            if (reInvite)
            {
                FinishReInvite();
            }
        }

        /// <inheritdoc/>
        void ISIPRequestSender.OnRequestError(Request request, TransactionErrorInfo error)
        {
            if (SIPMessageTags.ToTag(request) != null)
            {
                FinishReInvite();
            }
            else
            {
                CloseMedia();
                CallStateManager.SetCallError(error == TransactionErrorInfo.TIMEOUT ? CallError.RequestTimedOut : CallError.ConnectionError,
                    (int)ResponseCodes.RequestTimeout, error.ToString());
            }
        }

        private bool CreateChannel(TransportInfo transport)
        {
            if (_channel != null)
            {
                return true;
            }
            _channel = _manager.CreateChannel(transport.LocalEndPoint.Address.ToString());
            if (_channel == null)
            {
                return false;
            }
            _channel.MediaDataReceived += Channel_MediaDataReceived;
            return true;
        }

        private void Channel_MediaDataReceived(object sender, MediaDataReceivedEventArgs e)
        {
            if (e.PayloadType == CallOfferAnswer.TelephoneEvent)
            {
                byte[] data = e.MediaData.Data;
                if (data == null || data.Length < 2)
                {
                    return;
                }
                bool end = (data[1] & 0x80) != 0;
                if (!end && !_dtmfActive)
                {
                    OnDtmfReceived((DtmfNamedEvents)data[0]);
                }
                _dtmfActive = !end;
                return;
            }
            if (CallOfferAnswer.CanReceive(_direction))
            {
                OnMediaDataReceived(e.MediaData);
            }
        }

        private void CloseMedia()
        {
            MediaChannel channel = _channel;
            _channel = null;
            if (channel != null)
            {
                channel.MediaDataReceived -= Channel_MediaDataReceived;
                channel.Close();
            }
        }

        private string Describe(IEnumerable<int> payloads, MediaDirection direction)
        {
            if (PartyDescription != null)
            {
                // The other party's description as this call's own: its origin and a new version, the
                // configured codecs only, the direction.
                string party = Regex.Replace(PartyDescription, @"^o=\S+ \S+ \S+", "o=- " + (CallID.GetHashCode() & int.MaxValue) + " " + ++_sdpVersion, RegexOptions.Multiline);
                if (Configurator != null)
                {
                    party = OnlyConfiguredCodecs(party);
                }
                return CallOfferAnswer.WithDirection(party, direction);
            }
            return CallOfferAnswer.CreateDescription(_channel.LocalAddress, _channel.LocalPort, ++_sdpVersion, payloads, CallOfferAnswer.TelephoneEvent, direction);
        }

        /// <summary>The description with the audio formats the configurator leaves (and the dynamic ones, such as telephone events).</summary>
        private string OnlyConfiguredCodecs(string description)
        {
            var removed = new HashSet<string>();
            string audio = Regex.Replace(description, @"^m=audio (\S+ \S+)((?: \d+)*)", m =>
            {
                var kept = new List<string>();
                foreach (string format in m.Groups[2].Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int payload = int.Parse(format);
                    if (payload >= 96 || AudioPayloads.Contains(payload))
                        kept.Add(format);
                    else
                        removed.Add(format);
                }
                return "m=audio " + m.Groups[1].Value + (kept.Count > 0 ? " " + string.Join(" ", kept) : string.Empty);
            }, RegexOptions.Multiline);
            return Regex.Replace(audio, @"^a=(rtpmap|fmtp):(\d+) [^\r\n]*\r\n", m => removed.Contains(m.Groups[2].Value) ? string.Empty : m.Value, RegexOptions.Multiline);
        }

        /// <summary>The answer to the offer of the request (null when no codec is common); the channel turns to the offerer.</summary>
        private string AnswerOffer(Request request)
        {
            if (!ApplyRemote(SdpOf(request), true))
            {
                return null;
            }
            return Describe(new[] { _manager.CodecOf(_channel) }, _direction);
        }

        /// <summary>
        /// Takes the other side's description: its first audio media with a G.711 codec gives the
        /// codec sent, the telephone event type, where the media goes and the direction.
        /// </summary>
        private bool ApplyRemote(SDPMessage sdp, bool isOffer)
        {
            MediaChannelDescription media = sdp?.MediaChannels.FirstOrDefault(m => m.MediaType == MediaType.Audio && m.Port > 0);
            List<CodecDescription> codecs = media?.SupportedCodecs.ToList();
            CodecDescription codec = codecs == null ? null : CallOfferAnswer.ChooseCodec(codecs, AudioPayloads);
            if (codec == null || _channel == null || media.ConnectionAddress == null)
            {
                return false;
            }
            _remoteEventPayload = CallOfferAnswer.TelephoneEventPayload(codecs);
            MediaDirection remote = CallOfferAnswer.DirectionOf(media.Attributes);
            _direction = isOffer ? CallOfferAnswer.AnswerDirection(remote, _wish) : CallOfferAnswer.Reverse(remote);
            _manager.SetCodec(_channel, codec.PayloadType, _remoteEventPayload);
            _channel.ConnectToRemoteHost(media.ConnectionAddress, media.Port, null);
            RemoteDescription = sdp;
            return true;
        }

        private static SDPMessage SdpOf(SIPMessage message)
        {
            if (message.SDP != null || string.IsNullOrWhiteSpace(message.Body))
            {
                return message.SDP;
            }
            try
            {
                return SDPMessage.Parse(message.Body);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static T WithBody<T>(T message, string body, string contentType = "application/sdp") where T : SIPMessage
        {
            string[] type = contentType.Split('/');
            message.AddHeader(new ContentType(new VoIPMediaType(type[0], type.Length > 1 ? type[1] : string.Empty), null));
            message.SetBody(body);
            return message;
        }

        /// <summary>An in-call request run by the call's scheduler: made when it starts, finished by its final answer.</summary>
        private sealed class InDialogRequestTask : AbstractCallRequestTask
        {
            private readonly string _method;
            private readonly string _callID;
            private readonly Func<Request> _create;
            private readonly Action<Request> _send;
            private Request _request;

            public InDialogRequestTask(string method, string callID, Func<Request> create, Action<Request> send)
            {
                _method = method;
                _callID = callID;
                _create = create;
                _send = send;
            }

            public override string Type => _method;

            public override CallRequestTaskID Init()
            {
                _request = _create();
                return RequestID = new CallRequestTaskID(_method, _request?.CSeq.Value ?? 0, _callID, true);
            }

            protected override bool OnStart()
            {
                if (_request == null)
                {
                    OnFinished();
                    return false;
                }
                _send(_request);
                return true;
            }

            public void Finish()
            {
                OnFinished();
            }
        }

        internal static string Header(SIPMessage message, string name)
        {
            return (message.Headers.OfType<AbstractExtensionHeader>().FirstOrDefault(h => string.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase)) as ExtensionHeader)?.Value;
        }
    }
}
