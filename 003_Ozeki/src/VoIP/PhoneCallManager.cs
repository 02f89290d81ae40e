using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>Receives the INVITE requests of a client.</summary>
    public interface IInviteReceiver
    {
        /// <summary>An INVITE came to the client (a new call, or a re-INVITE in a call).</summary>
        void OnInviteReceived(Request request);
    }

    /// <summary>Receives the requests of a client's calls (ACK, BYE, CANCEL, INFO, REFER, in-dialog MESSAGE and NOTIFY).</summary>
    public interface IInDialogRequestReceiver
    {
        /// <summary>False when no call of the client has the request's Call-ID.</summary>
        bool OnInDialogRequest(Request request);
    }

    /// <summary>
    /// The calls of a SIP client: makes the outgoing ones of its line, takes the incoming INVITEs
    /// (raising IncomingCall) and hands each request of a call to the call; the calls build their
    /// requests and media channels through it.
    /// </summary>
    public class PhoneCallManager : SIPUAManagerBase, IIncomingCallManager, IInviteReceiver, IInDialogRequestReceiver,
        IInviteSenderUA, IByeSenderUA, ICancelSenderUA, IInfoSenderUA, IInstantMessageSenderUA
    {
        private static readonly Dictionary<int, ICodec> Codecs = new Dictionary<int, ICodec>
        {
            { 0, new CodecG711uLaw() }, { 8, new CodecG711ALaw() }, { CallOfferAnswer.TelephoneEvent, new DTMFEventCodec() }
        };

        private readonly ConcurrentDictionary<string, PhoneCall> _calls = new ConcurrentDictionary<string, PhoneCall>();
        private readonly DependencyContainer _container;

        /// <summary>Creates the manager; it receives the client's INVITEs and the requests of its calls.</summary>
        public PhoneCallManager(SIPUAManagerBaseArgs args)
            : base(args)
        {
            _container = args.Container;
            args.Client.OwnContainer.AddDependency<IInviteReceiver>(() => this, true);
            args.Client.OwnContainer.AddDependency<IInDialogRequestReceiver>(() => this, true);
            args.Client.OwnContainer.AddDependency<IInviteSenderUA>(() => this, true);
            args.Client.OwnContainer.AddDependency<IByeSenderUA>(() => this, true);
            args.Client.OwnContainer.AddDependency<ICancelSenderUA>(() => this, true);
            args.Client.OwnContainer.AddDependency<IInfoSenderUA>(() => this, true);
            args.Client.OwnContainer.AddDependency<IInstantMessageSenderUA>(() => this, true);
            _container.Resolve<IDialogContainer>().DialogTerminated += Dialogs_DialogTerminated;
        }

        /// <summary>The dialog of a call ended for a lost connection: the call ends with a connection error.</summary>
        private void Dialogs_DialogTerminated(object sender, DialogTerminatedArgs e)
        {
            PhoneCall call = CallOf(e.Dialog.DialogID.CallID);
            if (e.Reason == DialogTerminationReason.ConnectionError && call != null && call.Dialog == e.Dialog)
            {
                call.OnConnectionLost();
            }
        }

        /// <summary>The line the calls belong to.</summary>
        public AbstractPhoneLine Line { get; set; }

        /// <summary>Raised for each call that comes in.</summary>
        public event EventHandler<IncomingCallEventArgs> IncomingCall;

        /// <summary>The user agent layer the calls send through.</summary>
        internal new IUserAgentLayer UserAgentLayer => base.UserAgentLayer;

        /// <summary>A new outgoing call of the line to the target ("user", "user@host[:port]" or a SIP URI); Start sends it.</summary>
        public PhoneCall CreateCall(AbstractPhoneLine line, string target)
        {
            var call = new PhoneCall(this, line, ToAddress(target));
            Add(call);
            return call;
        }

        private void Add(PhoneCall call)
        {
            _calls[call.CallID] = call;
            Line?.AddPhoneCall(call);
            call.CallStateChanged += (s, e) =>
            {
                if (e.State.IsCallEnded())
                {
                    _calls.TryRemove(new KeyValuePair<string, PhoneCall>(call.CallID, call));
                }
            };
        }

        /// <summary>The SIP address of a target; a bare user is at the account's domain.</summary>
        internal SIPAddress ToAddress(string target)
        {
            TransportInfo own = Client.Transport.TransportInfo;
            return ToRecipient(target, Account.GetSIPHostPort(own?.Protocol ?? TransportType.Udp));
        }

        /// <summary>The transport to the target: the registrar's, or for a direct-IP line one straight to the target's host.</summary>
        internal TransportInfo TransportToTarget(SIPAddress target)
        {
            return TransportTo(target);
        }

        /// <summary>A request of the client's identity (or of the caller ID as its user and display name at the identity's host) with the body (an INVITE's offer).</summary>
        internal Request CreateCallRequest(Method method, SIPAddress target, TransportInfo transport, string callID, string sdp, string callerID = null)
        {
            SIPAddress from = null;
            if (!string.IsNullOrEmpty(callerID))
            {
                from = Client.InstanceInfo.Identity.Clone();
                from.UserName = callerID;
                from.DisplayName = callerID;
            }
            return CreateRequest(method, target, transport, callID, body: sdp, contentType: "application/sdp", from: from);
        }

        /// <summary>Sends a request of a call's dialog (one authenticated retry).</summary>
        internal void SendInDialog(Request request, Action<Request, Response> onFinalResponse, Action<Request, TransactionErrorInfo> onError)
        {
            Send(request, onFinalResponse, onError);
        }

        /// <summary>Answers the request with the code.</summary>
        internal void Reply(Request request, ResponseCodes code)
        {
            UserAgentLayer.SendResponse(UserAgentLayer.CreateResponse(request, code));
        }

        /// <summary>The dialog of the ID, or null.</summary>
        internal ISIPDialog FindDialog(DialogID id)
        {
            return _container.Resolve<IDialogContainer>().TryGetDialog(id);
        }

        /// <summary>
        /// An audio channel on the local address sending G.711 (PCMU first) and RFC 4733 events,
        /// RTCP multiplexed on the RTP port.
        /// </summary>
        internal MediaChannel CreateChannel(string localAddress)
        {
            MediaChannel channel = _container.Resolve<IMediaChannelFactory>().CreateMediaChannel(localAddress, MediaType.Audio, -1, new RtcpInfo { IsMultiplexed = true });
            if (channel == null)
            {
                return null;
            }
            channel.SetMediaStrategy(new ChannelMediaStrategy(channel.ChannelID, MediaType.Audio, Codecs, Codecs, new Dictionary<int, object>()));
            SetCodec(channel, 0);
            return channel;
        }

        /// <summary>
        /// The channel sends the codec of the payload type (and telephone events, under the payload
        /// type the other side gave them where it isn't this side's).
        /// </summary>
        internal void SetCodec(MediaChannel channel, int payloadType, int eventPayloadType = CallOfferAnswer.TelephoneEvent)
        {
            if (eventPayloadType >= 0 && !Codecs.ContainsKey(eventPayloadType))
            {
                var remote = new Dictionary<int, ICodec>(Codecs) { [eventPayloadType] = Codecs[CallOfferAnswer.TelephoneEvent] };
                channel.SetMediaStrategy(new ChannelMediaStrategy(channel.ChannelID, MediaType.Audio, Codecs, remote, new Dictionary<int, object>()));
            }
            channel.SetDefaultPayloadTypes(new List<CodecPayloadType> { (CodecPayloadType)payloadType, CodecPayloadType.telephone_event });
        }

        /// <summary>The payload type the channel sends.</summary>
        internal int CodecOf(MediaChannel channel)
        {
            return channel?.CodecConfig.SelectedCodec?.PayloadType ?? 0;
        }

        /// <summary>
        /// A new INVITE becomes an incoming call: 180, IncomingCall (answered at once on an
        /// auto-answer line, one with Replaces of a call taken at once in its place); a busy answer
        /// on a do-not-disturb line. An INVITE in a call is its re-INVITE.
        /// </summary>
        public void OnInviteReceived(Request request)
        {
            if (SIPMessageTags.ToTag(request) != null)
            {
                if (_calls.TryGetValue(request.CallID.Value, out PhoneCall existing))
                {
                    existing.OnReInvite(request);
                }
                else
                {
                    Reply(request, ResponseCodes.CallTransactionDoesNotExist);
                }
                return;
            }
            if (_calls.ContainsKey(request.CallID.Value))
            {
                return;
            }
            if (Line != null && Line.DoNotDisturb)
            {
                Reply(request, ResponseCodes.BusyHere);
                return;
            }
            var call = new PhoneCall(this, Line, request);
            Add(call);
            Reply(request, ResponseCodes.Ringing);
            call.CallStateManager.SetState(CallState.Ringing, (int)ResponseCodes.Ringing);
            PhoneCall replaced = FindReplaced(PhoneCall.Header(request, "Replaces"));
            if (replaced != null)
            {
                replaced.ReplaceBy(call);
                return;
            }
            IncomingCall?.Invoke(Line, new IncomingCallEventArgs(call));
            if (Line != null && Line.AutoAnswer)
            {
                call.Answer();
            }
        }

        /// <summary>The call a Replaces value ("call-id;to-tag=..;from-tag=..") names on this side, or null.</summary>
        private PhoneCall FindReplaced(string replaces)
        {
            if (string.IsNullOrEmpty(replaces))
            {
                return null;
            }
            string[] parts = replaces.Split(';');
            string toTag = parts.Skip(1).Select(p => p.Trim()).Where(p => p.StartsWith("to-tag=", StringComparison.OrdinalIgnoreCase)).Select(p => p.Substring(7)).FirstOrDefault();
            return _calls.TryGetValue(parts[0].Trim(), out PhoneCall call) && call.Dialog != null && call.Dialog.DialogID.LocalTag == toTag ? call : null;
        }

        /// <summary>Hands the request to the call of its Call-ID.</summary>
        public bool OnInDialogRequest(Request request)
        {
            if (!_calls.TryGetValue(request.CallID?.Value ?? string.Empty, out PhoneCall call))
            {
                return false;
            }
            switch (request.CSeq.Method.Token.ToUpperInvariant())
            {
                case "ACK":
                    call.OnAck(request);
                    break;
                case "BYE":
                    call.OnBye(request);
                    break;
                case "CANCEL":
                    call.OnCancel(request);
                    break;
                case "INFO":
                    call.OnInfo(request);
                    break;
                case "MESSAGE":
                    call.OnMessage(request);
                    break;
                case "REFER":
                    call.OnRefer(request);
                    break;
                case "NOTIFY":
                    call.OnNotify(request);
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The call as a SIP call leg of the extension: the leg's managers send through this user
        /// agent into the call, the call's states, INFO, messages and transfer states go to the
        /// leg's managers, and its audio is the leg's media; the call offers and answers with the
        /// PBX's enabled codecs.
        /// </summary>
        public SIPCall CreateSIPCall(PhoneCall call, IExtensionBase owner, DialInfo dialInfo)
        {
            var transport = call.IsIncoming ? call.InviteRequest.TransportInfo : TransportToTarget(call.OtherParty);
            call.Configurator = _container.Resolve<IConfigurator>();
            var info = new SIPCallBasicInfo(call.CallID, call.IsIncoming, Client, transport) { Media = call };
            SIPCall leg = call.IsIncoming
                ? new SIPCall(owner, new DialogID(call.CallID, null, SIPMessageTags.FromTag(call.InviteRequest)), info, InviteHeaders.FromRequest(call.InviteRequest), _container)
                : new SIPCall(owner, new PendingDialogID(call.CallID, null, null), info, dialInfo, _container);
            call.CallStateChanged += (s, e) =>
            {
                if (call.Dialog != null && leg.BasicInfo.Dialog != call.Dialog)
                {
                    leg.SetDialog(call.Dialog);
                    leg.DialogID = call.Dialog.DialogID;
                }
                if (call.RemoteDescription != null)
                    leg.UpdateMediaDescription(new MediaDescription(call.RemoteDescription));
                if (e.State == CallState.Completed && leg.CallState.IsInCall())
                    leg.GetManager<IByeReceiver>()?.OnByeReceived(new ByeRequestArgs());
                if (e.State == CallState.Cancelled && leg.IsIncoming)
                    leg.GetManager<ICancelReceiver>()?.OnCancelReceived(new CancelRequestArgs());
                leg.GetManager<ISIPInviteReceiver>()?.OnCallStateChanged(e);
            };
            if (call.CallState != CallState.Created)
                leg.GetManager<ISIPInviteReceiver>()?.OnCallStateChanged(new CallStateChangedArgs(call.CallState, CallState.Created, 0, null));
            call.InfoDataReceived += (s, e) => leg.GetManager<IInfoReceiver>()?.OnInfoReceived(new InfoRequestArgs { Package = e.Item });
            // A key the party pressed (INFO dtmf-relay or an RFC 2833 event) is the leg's INFO, which the session passes on.
            call.DtmfReceived += (s, e) => leg.GetManager<IInfoReceiver>()?.OnInfoReceived(new InfoRequestArgs
            {
                Package = new InfoData("application", "dtmf-relay", ApplicationDtmfRelayParser.Serialize(new DtmfSignal((int)e.Item, 240))),
            });
            call.InfoResponseReceived += (s, e) => leg.GetManager<IInfoReceiver>()?.OnInfoResponseReceived(e);
            call.InstantMessageResponseReceived += (s, e) => (leg.Message as InDialogInstantMessageManager)?.OnResponseReceived(e);
            call.TransferStateChanged += (s, e) => leg.GetManager<ISIPReferReceiver>()?.OnTransferStateChanged(new TransferStateChangedEventArgs(e.Item));
            call.ReInviteReceived += request => leg.GetManager<IInviteReceiver>()?.OnInviteReceived(request);
            call.TransferRequested = (target, replaces) => leg.Transfer.OnTransferRequested(target, replaces);
            _container.Resolve<SIPCallContainer>().Add(leg);
            return leg;
        }

        private PhoneCall CallOf(string callID)
        {
            return callID != null && _calls.TryGetValue(callID, out PhoneCall call) ? call : null;
        }

        /// <summary>Sends the INVITE of the leg's outgoing call.</summary>
        public Request SendInvite(IBaseSIPCall call, InviteHeaders args)
        {
            PhoneCall phoneCall = CallOf(call.BasicInfo.CallID);
            if (phoneCall == null || phoneCall.CallState != CallState.Created)
                return null;
            phoneCall.PartyDescription = args.MediaDescription?.SDP.ToString();
            return phoneCall.Start() ? phoneCall.InviteRequest : null;
        }

        /// <summary>
        /// Re-INVITEs the leg's call in the direction of the description: a call joined peer to
        /// peer offers the description itself, any other its own media; without a description the
        /// call offers its own media (sendrecv), and its party's media comes to the PBX.
        /// </summary>
        public Request SendReInvite(IBaseSIPCall call, InviteHeaders args)
        {
            PhoneCall phoneCall = CallOf(call.BasicInfo.CallID);
            if (phoneCall == null || !phoneCall.CallState.IsInCall())
                return null;
            SDPMessage sdp = args.MediaDescription?.SDP;
            MediaChannelDescription media = sdp?.MediaChannels.FirstOrDefault(m => m.MediaType == MediaType.Audio);
            if (sdp == null || phoneCall.PartyDescription != null)
                phoneCall.PartyDescription = sdp?.ToString();
            phoneCall.ReInvite(media == null ? MediaDirection.SendRecv : CallOfferAnswer.DirectionOf(media.Attributes));
            return phoneCall.InviteRequest;
        }

        /// <summary>Sends the request or response.</summary>
        public void SendSIPMessage(SIPMessage message)
        {
            if (message is Request request)
                UserAgentLayer.SendRequest(request, null);
            else if (message is Response response)
                UserAgentLayer.SendResponse(response);
        }

        /// <summary>Answers the leg's incoming call (1xx, 2xx with the SDP answer, 3xx-6xx).</summary>
        public Response SendResponse(IBaseSIPCall call, InviteResponseArgs args)
        {
            PhoneCall phoneCall = CallOf(call.BasicInfo.CallID);
            if (phoneCall != null && args.Details.MediaDescription != null)
                phoneCall.PartyDescription = args.Details.MediaDescription.SDP.ToString();
            if (phoneCall == null || !phoneCall.Respond((ResponseCodes)args.StatusCode, args.ReasonPhrase))
                return null;
            return phoneCall.LastResponse;
        }

        /// <summary>Sends the BYE of the leg's call.</summary>
        public bool SendBye(IUserAgentInstance owner, DialogID dialogID, SIPCallBasicInfo callDetails, ByeRequestArgs args)
        {
            PhoneCall phoneCall = CallOf(callDetails.CallID);
            if (phoneCall == null || !phoneCall.CallState.IsInCall())
                return false;
            phoneCall.HangUp();
            return true;
        }

        /// <summary>Cancels the INVITE of the transaction.</summary>
        public bool SendCancel(TransactionID transactionID, CancelRequestArgs args)
        {
            PhoneCall phoneCall = _calls.Values.FirstOrDefault(c => !c.IsIncoming && c.InviteRequest != null && Equals(TransactionID.GetTransactionID(c.InviteRequest), transactionID));
            if (phoneCall == null || !phoneCall.CallState.IsInSetupCall())
                return false;
            phoneCall.HangUp();
            return true;
        }

        /// <summary>Sends the INFO in the dialog's call.</summary>
        public bool SendINFORequest(IUserAgentInstance owner, DialogID dialogID, InfoData data)
        {
            PhoneCall phoneCall = CallOf(dialogID?.CallID);
            return phoneCall != null && phoneCall.SendInfo(data);
        }

        /// <summary>Sends the message outside dialogs.</summary>
        public bool SendInstantMessage(IUserAgentInstance uaInstance, InstantMessage message, TransportInfo transportInfo)
        {
            return Client.InstantMessaging.SendMessage(message);
        }

        /// <summary>Sends the message in the dialog's call (outside dialogs without one).</summary>
        public bool SendInstantMessage(IUserAgentInstance uaInstance, DialogID dialogId, TransportInfo networkInfo, string content, string contentType)
        {
            PhoneCall phoneCall = CallOf(dialogId?.CallID);
            return phoneCall != null && phoneCall.SendInstantMessage(content, contentType);
        }

        /// <summary>Ends every call of the client.</summary>
        public void Close()
        {
            _container.Resolve<IDialogContainer>().DialogTerminated -= Dialogs_DialogTerminated;
            foreach (PhoneCall call in _calls.Values.ToList())
            {
                call.HangUp();
            }
        }
    }
}
