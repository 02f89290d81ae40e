using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Identifies a dialog (RFC 3261 section 12): the Call-ID, the local tag and the remote tag.
    /// </summary>
    public class DialogID
    {
        /// <summary>The Call-ID.</summary>
        public string CallID { get; private set; }

        /// <summary>The tag of this side.</summary>
        public string LocalTag { get; private set; }

        /// <summary>The tag of the other side.</summary>
        public string RemoteTag { get; private set; }

        /// <summary>Creates the ID.</summary>
        public DialogID(string callID, string localTag, string remoteTag)
        {
            CallID = callID;
            LocalTag = localTag;
            RemoteTag = remoteTag;
        }

        /// <summary>Same Call-ID and tags.</summary>
        public override bool Equals(object obj)
        {
            return obj is DialogID other && other.CallID == CallID && other.LocalTag == LocalTag && other.RemoteTag == RemoteTag;
        }

        /// <summary>The hash of the parts.</summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(CallID, LocalTag, RemoteTag);
        }

        /// <summary>Equal IDs (two nulls are equal).</summary>
        public static bool operator ==(DialogID first, DialogID second)
        {
            return first is null ? second is null : first.Equals(second);
        }

        /// <summary>Different IDs.</summary>
        public static bool operator !=(DialogID first, DialogID second)
        {
            return !(first == second);
        }

        /// <summary>"callid;local;remote".</summary>
        public override string ToString()
        {
            return CallID + ";" + LocalTag + ";" + RemoteTag;
        }
    }

    /// <summary>
    /// Identifies a dialog that is not set up yet, by what its first request and every answer
    /// to it share: the Call-ID and the tag of the side that sent the request (the From tag).
    /// It also keeps the transaction of that request.
    /// </summary>
    public class PendingDialogID
    {
        private readonly TransactionID _transactionID;

        /// <summary>The Call-ID.</summary>
        public string CallID { get; private set; }

        /// <summary>The From tag of the dialog-creating request.</summary>
        public string FromTag { get; private set; }

        /// <summary>Creates the ID.</summary>
        public PendingDialogID(string callID, string fromTag, TransactionID transactionID)
        {
            CallID = callID;
            FromTag = fromTag;
            _transactionID = transactionID;
        }

        /// <summary>The pending ID of a request or of an answer to it.</summary>
        public static PendingDialogID CalculateFromSIPMessage(SIPMessage msg)
        {
            TransactionID id = TransactionID.GetTransactionID(msg);
            return new PendingDialogID(msg.CallID?.Value, SIPMessageTags.FromTag(msg), id);
        }

        /// <summary>The transaction of the request (null when the ID was made from a dialog ID).</summary>
        public TransactionID GetTransactionID()
        {
            return _transactionID;
        }

        /// <summary>Same Call-ID and From tag.</summary>
        public override bool Equals(object obj)
        {
            return obj is PendingDialogID other && other.CallID == CallID && other.FromTag == FromTag;
        }

        /// <summary>The hash of the parts.</summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(CallID, FromTag);
        }

        /// <summary>"callid;fromtag".</summary>
        public override string ToString()
        {
            return CallID + ";" + FromTag;
        }
    }

    /// <summary>
    /// Turns dialog IDs into pending ones.
    /// </summary>
    public static class PendingDialogIDEx
    {
        /// <summary>The pending ID of a dialog on the answering (UAS) side: its remote tag was the From tag.</summary>
        public static PendingDialogID AsUASPendingDialogID(DialogID dialogID)
        {
            return dialogID == null ? null : new PendingDialogID(dialogID.CallID, dialogID.RemoteTag, null);
        }
    }

    /// <summary>
    /// The IDs a message can belong to: of the dialog where this side sent the request (UAC),
    /// where it received it (UAS), and the pending one.
    /// </summary>
    public class DialogIDs
    {
        /// <summary>Call-ID, From tag, To tag (null without a To tag).</summary>
        public DialogID UACDialogID { get; private set; }

        /// <summary>Call-ID, To tag, From tag (null without a To tag).</summary>
        public DialogID UASDialogID { get; private set; }

        /// <summary>The pending ID.</summary>
        public PendingDialogID PendingDialogID { get; private set; }

        /// <summary>The IDs of the message.</summary>
        public static DialogIDs CreateFromSIPMessage(SIPMessage msg)
        {
            string callID = msg.CallID?.Value;
            string fromTag = SIPMessageTags.FromTag(msg);
            string toTag = SIPMessageTags.ToTag(msg);
            return new DialogIDs
            {
                UACDialogID = toTag == null ? null : new DialogID(callID, fromTag, toTag),
                UASDialogID = toTag == null ? null : new DialogID(callID, toTag, fromTag),
                PendingDialogID = PendingDialogID.CalculateFromSIPMessage(msg),
            };
        }
    }

    /// <summary>
    /// The state of a dialog (RFC 3261 section 12).
    /// </summary>
    public enum DialogState
    {
        /// <summary>Set up by a provisional answer.</summary>
        Early,
        /// <summary>Set up by a 2xx answer.</summary>
        Confirmed,
        /// <summary>Ended.</summary>
        Terminated
    }

    /// <summary>
    /// A SIP dialog: the peer-to-peer relation set up by an INVITE (RFC 3261 section 12).
    /// </summary>
    public interface ISIPDialog
    {
        /// <summary>Call-ID, local and remote tag.</summary>
        DialogID DialogID { get; }

        /// <summary>The pending ID the dialog had before it was set up.</summary>
        PendingDialogID PendingDialogID { get; }

        /// <summary>Early, confirmed or terminated.</summary>
        DialogState State { get; }

        /// <summary>The dialog-creating request.</summary>
        Request RequestMessage { get; }

        /// <summary>The transaction of the last INVITE received in the dialog (null when none).</summary>
        TransactionID LastRemoteInviteTransactionID { get; }

        /// <summary>The local CSeq number (the last one sent).</summary>
        int LocalCSeq { get; }

        /// <summary>The remote CSeq number (-1 while none was received).</summary>
        int RemoteCSeq { get; }

        /// <summary>Where requests of the dialog go (the Contact of the other side).</summary>
        AddrSpec RemoteTarget { get; }

        /// <summary>The transport of the dialog.</summary>
        TransportInfo TransportInfo { get; }

        /// <summary>
        /// A request in the dialog (RFC 3261 section 12.2.1.1): Request-URI and Route from the
        /// remote target and route set, the tags, Call-ID, the next local CSeq (taken now), a new
        /// Via branch.
        /// </summary>
        Request CreateRequest(MethodType method, string extensionMethod = null);

        /// <summary>The ACK of a 2xx to an INVITE of the dialog (its CSeq number).</summary>
        Request CreateAck(Response response);

        /// <summary>Ends the dialog.</summary>
        void Terminate(DialogTerminationReason reason);
    }

    /// <summary>
    /// The arguments of a dialog's end.
    /// </summary>
    public class DialogTerminatedArgs : EventArgs
    {
        /// <summary>The dialog.</summary>
        public ISIPDialog Dialog { get; private set; }

        /// <summary>Why it ended.</summary>
        public DialogTerminationReason Reason { get; private set; }

        /// <summary>Creates the arguments.</summary>
        public DialogTerminatedArgs(ISIPDialog dialog, DialogTerminationReason reason)
        {
            Dialog = dialog;
            Reason = reason;
        }
    }

    /// <summary>
    /// A dialog of the dialog layer.
    /// </summary>
    public class SIPDialog : ISIPDialog
    {
        private readonly object _sync = new object();
        private readonly ILog _logger;
        private readonly AddressHeader _localUri;
        private readonly AddressHeader _remoteUri;
        private readonly ContactParam _localContact;
        private List<RouteParam> _routeSet;
        private Timer _okTimer;

        /// <summary>Raised once when the dialog ends.</summary>
        public event EventHandler<DialogTerminatedArgs> Terminated;

        /// <summary>
        /// Creates the dialog from its first request and the answer that set it up (RFC 3261
        /// sections 12.1.1 and 12.1.2).
        /// </summary>
        public SIPDialog(Request request, Response response, bool isUAC, ILog logger)
        {
            _logger = logger;
            RequestMessage = request;
            TransportInfo = isUAC ? response.TransportInfo ?? request.TransportInfo : request.TransportInfo;
            string fromTag = SIPMessageTags.FromTag(request);
            string toTag = SIPMessageTags.ToTag(response);
            DialogID = isUAC ? new DialogID(request.CallID.Value, fromTag, toTag) : new DialogID(request.CallID.Value, toTag, fromTag);
            PendingDialogID = new PendingDialogID(request.CallID.Value, fromTag, TransactionID.GetTransactionID(request));
            _localUri = isUAC ? request.From : request.To;
            _remoteUri = isUAC ? request.To : request.From;
            _localContact = (isUAC ? request : (SIPMessage)response).GetHeader<Contact>()?.ContactParam.FirstOrDefault();
            State = response.StatusLine.StatusCode < 200 ? DialogState.Early : DialogState.Confirmed;
            if (isUAC)
            {
                LocalCSeq = request.CSeq.Value;
                RemoteCSeq = -1;
                UpdateFromResponse(response);
            }
            else
            {
                RemoteCSeq = request.CSeq.Value;
                RemoteTarget = GetContact(request);
                _routeSet = RecordRoutes(request).ToList();
                if (request.CSeq.Method.Type == MethodType.Invite)
                {
                    LastRemoteInviteTransactionID = TransactionID.GetTransactionID(request);
                }
            }
        }

        /// <inheritdoc/>
        public DialogID DialogID { get; private set; }

        /// <inheritdoc/>
        public PendingDialogID PendingDialogID { get; private set; }

        /// <inheritdoc/>
        public DialogState State { get; private set; }

        /// <inheritdoc/>
        public Request RequestMessage { get; private set; }

        /// <inheritdoc/>
        public TransactionID LastRemoteInviteTransactionID { get; private set; }

        /// <inheritdoc/>
        public int LocalCSeq { get; private set; }

        /// <inheritdoc/>
        public int RemoteCSeq { get; private set; }

        /// <inheritdoc/>
        public AddrSpec RemoteTarget { get; private set; }

        /// <inheritdoc/>
        public TransportInfo TransportInfo { get; private set; }

        /// <summary>The ACK last sent for a 2xx (re-sent to its retransmissions).</summary>
        internal Request LastAck { get; set; }

        /// <summary>The CSeq number of the other side's INVITE this side answered 2xx (its ACK stops the retransmission).</summary>
        internal int AcceptedInviteCSeq { get; set; } = -1;

        /// <summary>The CSeq number of this side's INVITE whose 2xx came (a later copy of it is a retransmission).</summary>
        internal int AnsweredInviteCSeq { get; set; } = -1;

        /// <summary>The CSeq number of the INVITE whose 2xx got its ACK.</summary>
        internal int AckedInviteCSeq { get; set; } = -1;

        internal static AddrSpec GetContact(SIPMessage msg)
        {
            return msg.GetHeader<Contact>()?.ContactParam.FirstOrDefault()?.AddrSpec;
        }

        private static IEnumerable<RouteParam> RecordRoutes(SIPMessage msg)
        {
            return msg.Headers.OfType<RecordRoute>().SelectMany(r => r.RouteParam).Select(r => r.SIPClone());
        }

        /// <summary>
        /// Takes the remote target (and, on a setting-up answer, the route set, reversed) of an
        /// answer on the UAC side.
        /// </summary>
        internal void UpdateFromResponse(Response response)
        {
            RemoteTarget = GetContact(response) ?? RemoteTarget;
            _routeSet = RecordRoutes(response).Reverse().ToList();
            if (response.TransportInfo != null)
            {
                TransportInfo = response.TransportInfo;
            }
        }

        /// <summary>Takes the Contact of a target refresh request as the new remote target.</summary>
        internal void RefreshTarget(Request request)
        {
            RemoteTarget = GetContact(request) ?? RemoteTarget;
            if (request.CSeq.Method.Type == MethodType.Invite)
            {
                LastRemoteInviteTransactionID = TransactionID.GetTransactionID(request);
            }
        }

        /// <summary>Checks and takes the CSeq of a request received in the dialog (RFC 3261 section 12.2.2).</summary>
        internal bool AcceptRemoteCSeq(Request request)
        {
            lock (_sync)
            {
                int cseq = request.CSeq.Value;
                if (RemoteCSeq >= 0 && cseq < RemoteCSeq)
                {
                    LogManager.LogWithCode(_logger, 31013, RemoteCSeq, request.CSeq.Method.Token, cseq);
                    return false;
                }
                if (cseq != RemoteCSeq)
                {
                    RemoteCSeq = cseq;
                    LogManager.LogWithCode(_logger, 31014, cseq);
                }
                return true;
            }
        }

        /// <summary>Takes the CSeq of a request sent in the dialog.</summary>
        internal void TakeLocalCSeq(int cseq)
        {
            lock (_sync)
            {
                if (cseq > LocalCSeq)
                {
                    LocalCSeq = cseq;
                    LogManager.LogWithCode(_logger, 31011, cseq);
                }
            }
        }

        /// <summary>Sets the state (a terminated dialog stays so).</summary>
        internal void SetState(DialogState state)
        {
            lock (_sync)
            {
                if (State == DialogState.Terminated || State == state)
                {
                    return;
                }
                LogManager.LogWithCode(_logger, 31005, State, state);
                State = state;
            }
        }

        /// <summary>
        /// Retransmits a 2xx to an INVITE until its ACK (RFC 3261 section 13.3.1.4): T1 doubling up
        /// to T2; without an ACK after 64*T1 the dialog ends with a timeout.
        /// </summary>
        internal void RetransmitOk(Response ok, Action<SIPMessage> send, int t1, int t2)
        {
            lock (_sync)
            {
                StopOkRetransmission();
                int interval = t1;
                int elapsed = 0;
                Timer timer = null;
                timer = new Timer(_ =>
                {
                    lock (_sync)
                    {
                        if (!ReferenceEquals(timer, _okTimer))
                        {
                            return;
                        }
                        elapsed += interval;
                        if (elapsed >= 64 * t1)
                        {
                            StopOkRetransmission();
                        }
                        else
                        {
                            send(ok);
                            interval = Math.Min(2 * interval, t2);
                            timer.Change(interval, Timeout.Infinite);
                            return;
                        }
                    }
                    Terminate(DialogTerminationReason.Timeout);
                });
                _okTimer = timer;
                timer.Change(interval, Timeout.Infinite);
            }
        }

        /// <summary>Stops the 2xx retransmission (the ACK came).</summary>
        internal void StopOkRetransmission()
        {
            lock (_sync)
            {
                _okTimer?.Dispose();
                _okTimer = null;
            }
        }

        /// <inheritdoc/>
        public Request CreateRequest(MethodType method, string extensionMethod = null)
        {
            Method m = method == MethodType.Extension ? new Method(extensionMethod) : Method.CreateMethod(method);
            int cseq = LocalCSeq;
            if (method != MethodType.Ack && method != MethodType.Cancel)
            {
                TakeLocalCSeq(cseq = LocalCSeq + 1);
            }
            return Create(m, cseq);
        }

        /// <inheritdoc/>
        public Request CreateAck(Response response)
        {
            return Create(Method.CreateMethod(MethodType.Ack), response.CSeq.Value);
        }

        private Request Create(Method method, int cseq)
        {
            AddrSpec requestUri = RemoteTarget;
            List<RouteParam> routes = _routeSet.Select(r => r.SIPClone()).ToList();
            if (routes.Count > 0 && !routes[0].NameAddress.AddrSpec.UriParameters.Any(p => string.Equals(p.Name, "lr", StringComparison.OrdinalIgnoreCase)))
            {
                // Strict routing: the first route is the Request-URI, the remote target the last route.
                AddrSpec first = routes[0].NameAddress.AddrSpec;
                requestUri = new AddrSpec(first.Type, first.Username, first.Address, first.UriParameters.Where(p => !string.Equals(p.Name, "method", StringComparison.OrdinalIgnoreCase)).ToList(), null);
                routes.RemoveAt(0);
                routes.Add(new RouteParam(new NameAddress(null, RemoteTarget), null));
            }
            IPEndPoint local = TransportInfo.LocalEndPoint;
            var via = new ViaParm(new SendProtocol("SIP", "2.0", Transport.CreateTransport(TransportInfo.Protocol)),
                new OzTuple<string, int?>(local.Address.ToString(), local.Port),
                new List<ViaParams> { new ViaParams("branch", TransactionID.MagicCookie + Guid.NewGuid().ToString("N")) });
            var headers = new List<Header>
            {
                new Via(via),
                new ValueHeader(HeaderType.MaxForwards, "70"),
                WithTag(new From(new NameAddress(_localUri.NameAddress?.DisplayName, _localUri.AddrSpec.SIPClone()), null), DialogID.LocalTag),
                WithTag(new To(new NameAddress(_remoteUri.NameAddress?.DisplayName, _remoteUri.AddrSpec.SIPClone()), null), DialogID.RemoteTag),
                new CallID(DialogID.CallID),
                new CSeq(cseq, method),
            };
            if (_localContact != null && method.Type != MethodType.Ack && method.Type != MethodType.Cancel)
            {
                headers.Add(new Contact(_localContact.SIPClone()));
            }
            if (routes.Count > 0)
            {
                headers.Add(new Route(routes));
            }
            return new Request(new RequestLine(method, requestUri), headers, null) { TransportInfo = TransportInfo };
        }

        private static T WithTag<T>(T header, string tag) where T : AddressHeader
        {
            header.Params.Add(new GenericParam("tag", tag));
            return header;
        }

        /// <inheritdoc/>
        public void Terminate(DialogTerminationReason reason)
        {
            lock (_sync)
            {
                StopOkRetransmission();
                if (State == DialogState.Terminated)
                {
                    return;
                }
                State = DialogState.Terminated;
            }
            LogManager.LogWithCode(_logger, 31006, reason);
            Terminated?.Invoke(this, new DialogTerminatedArgs(this, reason));
        }
    }

    /// <summary>
    /// Keeps the dialogs by their ID; a dialog that ends leaves it and is reported.
    /// </summary>
    public class DialogContainer : IDialogContainer
    {
        private readonly ConcurrentDictionary<DialogID, ISIPDialog> _dialogs = new ConcurrentDictionary<DialogID, ISIPDialog>();

        /// <inheritdoc/>
        public event EventHandler<GenericEventArgs<ISIPDialog>> DialogAdded;

        /// <inheritdoc/>
        public event EventHandler<DialogTerminatedArgs> DialogTerminated;

        /// <inheritdoc/>
        public int Count => _dialogs.Count;

        /// <inheritdoc/>
        public bool TryAdd(ISIPDialog dialog)
        {
            if (!_dialogs.TryAdd(dialog.DialogID, dialog))
            {
                return false;
            }
            if (dialog is SIPDialog sipDialog)
            {
                sipDialog.Terminated += Dialog_Terminated;
            }
            DialogAdded?.Invoke(this, new GenericEventArgs<ISIPDialog>(dialog));
            return true;
        }

        private void Dialog_Terminated(object sender, DialogTerminatedArgs e)
        {
            if (_dialogs.TryRemove(new KeyValuePair<DialogID, ISIPDialog>(e.Dialog.DialogID, e.Dialog)))
            {
                DialogTerminated?.Invoke(this, e);
            }
        }

        /// <inheritdoc/>
        public bool TryRemoveDialog(DialogID dialogID)
        {
            if (dialogID != null && _dialogs.TryRemove(dialogID, out ISIPDialog dialog))
            {
                if (dialog is SIPDialog sipDialog)
                {
                    sipDialog.Terminated -= Dialog_Terminated;
                }
                return true;
            }
            return false;
        }

        /// <inheritdoc/>
        public bool Contains(DialogID dialogID)
        {
            return dialogID != null && _dialogs.ContainsKey(dialogID);
        }

        /// <inheritdoc/>
        public ISIPDialog TryGetDialog(DialogID dialogID)
        {
            if (dialogID == null)
            {
                return null;
            }
            _dialogs.TryGetValue(dialogID, out ISIPDialog dialog);
            return dialog;
        }

        /// <inheritdoc/>
        public ISIPDialog TryGetDialog(PendingDialogID pDialogID)
        {
            return pDialogID == null ? null : _dialogs.Values.FirstOrDefault(d => pDialogID.Equals(d.PendingDialogID));
        }

        /// <summary>The dialog of a message: the one where this side sent the request, else where it received it.</summary>
        public ISIPDialog TryGetDialog(SIPMessage msg)
        {
            DialogIDs ids = DialogIDs.CreateFromSIPMessage(msg);
            return TryGetDialog(ids.UACDialogID) ?? TryGetDialog(ids.UASDialogID);
        }

        /// <inheritdoc/>
        public void Clear()
        {
            _dialogs.Clear();
        }
    }

    /// <summary>
    /// Makes the parts a method extension brings to the stack; the dialog layer asks it for the
    /// dialog rules of its methods.
    /// </summary>
    public abstract class AbstractExtensionFactory
    {
        /// <summary>The dialog rules of the extension (null when its methods make no dialogs).</summary>
        public virtual IDialogManagerExtension CreateDialogManagerExtension()
        {
            return null;
        }
    }

    /// <summary>
    /// The dialog rules of INVITE (RFC 3261 sections 12, 13, 15): an INVITE creates the dialog,
    /// a 101-299 answer with a To tag sets it up, INVITE refreshes the target, BYE ends it.
    /// </summary>
    public class InviteDialogManagerExtension : IDialogManagerExtension
    {
        /// <inheritdoc/>
        public bool DoesCreateDialog(Request req)
        {
            return req.CSeq.Method.Type == MethodType.Invite && SIPMessageTags.ToTag(req) == null;
        }

        /// <inheritdoc/>
        public bool IsTargetRefreshRequest(MethodType method)
        {
            return method == MethodType.Invite;
        }

        /// <inheritdoc/>
        public bool DoesEstablishDialog(Response resp)
        {
            int code = resp.StatusLine.StatusCode;
            return resp.CSeq.Method.Type == MethodType.Invite && code > 100 && code < 300 && SIPMessageTags.ToTag(resp) != null;
        }

        /// <inheritdoc/>
        public bool IsAppropriateMessage(SIPMessage msg)
        {
            MethodType method = msg.CSeq.Method.Type;
            return method == MethodType.Invite || method == MethodType.Ack || method == MethodType.Bye || method == MethodType.Cancel;
        }

        /// <inheritdoc/>
        public bool IsDialogTerminateRequest(SIPMessage msg)
        {
            return msg is Request && msg.CSeq.Method.Type == MethodType.Bye;
        }
    }

    /// <summary>
    /// The factory of the INVITE dialog rules.
    /// </summary>
    public class InviteExtensionFactory : AbstractExtensionFactory
    {
        /// <inheritdoc/>
        public override IDialogManagerExtension CreateDialogManagerExtension()
        {
            return new InviteDialogManagerExtension();
        }
    }

    /// <summary>
    /// The dialog layer (RFC 3261 section 12) between the transaction layer below and the user
    /// agents above: it creates the dialogs from the answers that set them up (sent or received),
    /// matches the requests and answers of a dialog, checks and keeps their CSeq, refreshes the
    /// remote target, retransmits a 2xx until its ACK (and re-ACKs a retransmitted 2xx), answers
    /// a CANCEL (200, and 487 to its INVITE), answers 481 outside any dialog and ends a dialog on
    /// BYE, on 481/408 or on a timeout. Every message left goes up; the transaction user's
    /// reports go on to an upper layer that is an <see cref="ISIPTransactionUser"/>.
    /// </summary>
    public class SIPDialogLayer : IDialogLayer, ISIPTransactionUser
    {
        private readonly List<IDialogManagerExtension> _extensions = new List<IDialogManagerExtension>();
        private readonly ConditionalWeakTable<Request, string> _toTags = new ConditionalWeakTable<Request, string>();
        private readonly IIDFactory _idFactory = new SIPIDFactory();
        private readonly ILog _logger = LogManager.GetLogger("SIPDialogLayer");

        /// <summary>Creates the layer with the INVITE rules; the dialogs go into the container (a new one when null).</summary>
        public SIPDialogLayer(IDialogContainer dialogContainer = null)
        {
            Dialogs = dialogContainer ?? new DialogContainer();
            Dialogs.DialogTerminated += (sender, e) => Transactions?.RequestContentBuffer.RemoveRequest(TransactionID.GetTransactionID(e.Dialog.RequestMessage));
            RegisterExtension(new InviteExtensionFactory());
        }

        /// <summary>The dialogs.</summary>
        public IDialogContainer Dialogs { get; private set; }

        /// <summary>The user-agent layer.</summary>
        public ISIPProtocolLayer ItsUpperLayer { get; set; }

        /// <summary>The transaction layer (a <see cref="SIPTransactionLayer"/>).</summary>
        public ISIPProtocolLayer ItsLowerLayer { get; set; }

        private SIPTransactionLayer Transactions => ItsLowerLayer as SIPTransactionLayer;

        /// <inheritdoc/>
        public void RegisterExtension(AbstractExtensionFactory abstractExtensionFactory)
        {
            IDialogManagerExtension extension = abstractExtensionFactory?.CreateDialogManagerExtension();
            if (extension != null)
            {
                lock (_extensions)
                {
                    _extensions.Add(extension);
                }
            }
        }

        private bool AnyExtension(SIPMessage msg, Func<IDialogManagerExtension, bool> rule)
        {
            lock (_extensions)
            {
                return _extensions.Any(e => (msg == null || e.IsAppropriateMessage(msg)) && rule(e));
            }
        }

        /// <inheritdoc/>
        public bool DoesCreateDialog(Response resp)
        {
            return AnyExtension(resp, e => e.DoesEstablishDialog(resp));
        }

        /// <inheritdoc/>
        public bool DoesCreateDialog(Request req)
        {
            return AnyExtension(req, e => e.DoesCreateDialog(req));
        }

        /// <inheritdoc/>
        public bool IsTerminateRequest(SIPMessage msg)
        {
            return AnyExtension(msg, e => e.IsDialogTerminateRequest(msg));
        }

        /// <inheritdoc/>
        public bool IsTargetRefreshRequest(MethodType method)
        {
            return AnyExtension(null, e => e.IsTargetRefreshRequest(method));
        }

        /// <summary>
        /// A response to the request: its Vias, From, To, Call-ID and CSeq; above 100 the To gets
        /// this side's tag (the same for every answer to the request); an answer that sets up a
        /// dialog also gets the Record-Routes and a Contact of the local end point.
        /// </summary>
        public Response GenerateResponse(Request req, ResponseCodes code, string? reason = null)
        {
            Response response = SIPTransactionLayer.CreateResponse(req, (int)code, reason);
            if ((int)code > 100 && SIPMessageTags.ToTag(req) == null)
            {
                response.To.Params.Add(new GenericParam("tag", _toTags.GetValue(req, _ => _idFactory.CreateToTag())));
            }
            if ((int)code > 100 && (int)code < 300 && DoesCreateDialog(req))
            {
                foreach (RecordRoute recordRoute in req.Headers.OfType<RecordRoute>())
                {
                    response.AddHeader(recordRoute.Clone());
                }
                TransportInfo transport = req.TransportInfo;
                if (transport?.LocalEndPoint != null)
                {
                    var parameters = new List<UriParameter>();
                    if (transport.Protocol != TransportType.Udp)
                    {
                        parameters.Add(new UriParameter("transport", Transport.CreateTransport(transport.Protocol).Token.ToLowerInvariant()));
                    }
                    response.AddHeader(new Contact(new ContactParam(new AddrSpec(AddrSpecType.Sip, req.RequestLine.Uri.Username, transport.LocalEndPoint.ToString(), parameters, null), null)));
                }
            }
            return response;
        }

        /// <summary>Takes a message from the transaction layer.</summary>
        public void HandleMessage(SIPMessage msg)
        {
            bool passUp = msg is Request request ? ProcessIncomingRequest(request) : ProcessIncomingResponse((Response)msg);
            if (passUp)
            {
                ItsUpperLayer?.HandleMessage(msg);
            }
        }

        private bool ProcessIncomingRequest(Request request)
        {
            LogManager.LogWithCode(_logger, 31008, request.StartLine);
            MethodType method = request.CSeq.Method.Type;
            if (method == MethodType.Cancel)
            {
                return ProcessCancel(request);
            }
            if (SIPMessageTags.ToTag(request) == null)
            {
                return true;
            }
            var dialog = Dialogs.TryGetDialog(DialogIDs.CreateFromSIPMessage(request).UASDialogID) as SIPDialog;
            if (dialog == null)
            {
                if (method != MethodType.Ack)
                {
                    Send(GenerateResponse(request, ResponseCodes.CallTransactionDoesNotExist));
                }
                return false;
            }
            if (method == MethodType.Ack)
            {
                // The first ACK of the 2xx stops its retransmission; a repeated one stays here.
                if (request.CSeq.Value == dialog.AckedInviteCSeq)
                {
                    return false;
                }
                if (request.CSeq.Value == dialog.AcceptedInviteCSeq)
                {
                    dialog.AckedInviteCSeq = request.CSeq.Value;
                    dialog.StopOkRetransmission();
                }
                return true;
            }
            if (!dialog.AcceptRemoteCSeq(request))
            {
                Send(GenerateResponse(request, ResponseCodes.ServerInternalError));
                return false;
            }
            if (IsTargetRefreshRequest(method))
            {
                dialog.RefreshTarget(request);
            }
            if (IsTerminateRequest(request))
            {
                dialog.Terminate(DialogTerminationReason.Normal);
            }
            return true;
        }

        private bool ProcessCancel(Request cancel)
        {
            InviteServerTransaction invite = Transactions?.GetMatchingInviteTransaction(cancel);
            if (invite == null)
            {
                Send(GenerateResponse(cancel, ResponseCodes.CallTransactionDoesNotExist));
                return false;
            }
            Send(GenerateResponse(cancel, ResponseCodes.OK));
            if (invite.State != TransactionStates.PROCEEDING)
            {
                return false;
            }
            TransmitMessage(GenerateResponse(invite.RequestMessage, ResponseCodes.RequestTerminated));
            return true;
        }

        private bool ProcessIncomingResponse(Response response)
        {
            LogManager.LogWithCode(_logger, 31007, response.StartLine);
            int code = response.StatusLine.StatusCode;
            DialogIDs ids = DialogIDs.CreateFromSIPMessage(response);
            var dialog = Dialogs.TryGetDialog(ids.UACDialogID) as SIPDialog;
            bool isInvite = response.CSeq.Method.Type == MethodType.Invite;
            if (dialog == null)
            {
                if (DoesCreateDialog(response))
                {
                    AddDialog(response, true);
                }
                else if (SIPMessageTags.ToTag(response) != null && IsMidDialog(response))
                {
                    LogManager.LogWithCode(_logger, 31002, TransactionID.GetTransactionID(response));
                }
                if (!isInvite || code < 300)
                {
                    return true;
                }
                TerminateEarlyDialogs(ids.PendingDialogID);
                return true;
            }
            if (isInvite && code >= 200 && code < 300)
            {
                if (dialog.AnsweredInviteCSeq == response.CSeq.Value)
                {
                    // A retransmitted 2xx: it gets the ACK again and stays here.
                    if (dialog.LastAck != null && dialog.LastAck.CSeq.Value == response.CSeq.Value)
                    {
                        Transactions?.TransmitMessage(dialog.LastAck);
                    }
                    return false;
                }
                dialog.AnsweredInviteCSeq = response.CSeq.Value;
                if (dialog.State == DialogState.Early)
                {
                    dialog.SetState(DialogState.Confirmed);
                    dialog.UpdateFromResponse(response);
                }
                else if (SIPDialog.GetContact(response) == null)
                {
                    LogManager.LogWithCode(_logger, 31012);
                }
                else
                {
                    dialog.UpdateFromResponse(response);
                }
            }
            else if (isInvite && code >= 300 && dialog.State == DialogState.Early)
            {
                dialog.Terminate(DialogTerminationReason.Normal);
            }
            else if (code == 481 || code == 408)
            {
                dialog.Terminate(code == 408 ? DialogTerminationReason.Timeout : DialogTerminationReason.UnknownError);
            }
            return true;
        }

        private bool IsMidDialog(Response response)
        {
            Request request = GetRequest(response);
            return request != null && SIPMessageTags.ToTag(request) != null;
        }

        private Request GetRequest(Response response)
        {
            return Transactions?.GetTransaction(TransactionID.GetTransactionID(response))?.RequestMessage;
        }

        private void TerminateEarlyDialogs(PendingDialogID pendingDialogID)
        {
            ISIPDialog early;
            while ((early = Dialogs.TryGetDialog(pendingDialogID)) != null && early.State == DialogState.Early)
            {
                early.Terminate(DialogTerminationReason.Normal);
            }
        }

        /// <summary>The dialog the answer sets up when its request creates one (null when none).</summary>
        private SIPDialog AddDialog(Response response, bool isUAC)
        {
            Request request = GetRequest(response);
            if (request == null || !DoesCreateDialog(request))
            {
                return null;
            }
            if (SIPDialog.GetContact(isUAC ? response : request) == null)
            {
                LogManager.LogWithCode(_logger, isUAC ? 31001 : 31000, TransactionID.GetTransactionID(request));
                return null;
            }
            var dialog = new SIPDialog(request, response, isUAC, _logger);
            if (isUAC && dialog.State == DialogState.Confirmed)
            {
                dialog.AnsweredInviteCSeq = response.CSeq.Value;
            }
            LogManager.LogWithCode(_logger, isUAC ? 31003 : 31004, response.StatusLine.StatusCode, dialog.State);
            return Dialogs.TryAdd(dialog) ? dialog : Dialogs.TryGetDialog(dialog.DialogID) as SIPDialog;
        }

        /// <summary>
        /// Sends a message of the user agent through the transaction layer: a request in a
        /// dialog moves its local CSeq (a BYE ends it; an ACK is kept for retransmitted 2xx);
        /// an answer that sets up a dialog creates or confirms it (a 2xx to an INVITE is
        /// retransmitted until its ACK), a failure answer ends an early one.
        /// </summary>
        public void TransmitMessage(SIPMessage msg)
        {
            if (msg is Request request)
            {
                ProcessOutgoingRequest(request);
            }
            else if (msg is Response response)
            {
                ProcessOutgoingResponse(response);
            }
            Send(msg);
        }

        private void ProcessOutgoingRequest(Request request)
        {
            LogManager.LogWithCode(_logger, 31010, request.StartLine);
            var dialog = Dialogs.TryGetDialog(DialogIDs.CreateFromSIPMessage(request).UACDialogID) as SIPDialog;
            if (dialog == null)
            {
                return;
            }
            MethodType method = request.CSeq.Method.Type;
            if (method == MethodType.Ack)
            {
                dialog.LastAck = request;
                return;
            }
            if (method != MethodType.Cancel)
            {
                dialog.TakeLocalCSeq(request.CSeq.Value);
            }
            if (IsTerminateRequest(request))
            {
                dialog.Terminate(DialogTerminationReason.Normal);
            }
        }

        private void ProcessOutgoingResponse(Response response)
        {
            LogManager.LogWithCode(_logger, 31009, response.StartLine);
            int code = response.StatusLine.StatusCode;
            bool isInvite = response.CSeq.Method.Type == MethodType.Invite;
            var dialog = Dialogs.TryGetDialog(DialogIDs.CreateFromSIPMessage(response).UASDialogID) as SIPDialog;
            if (dialog == null && DoesCreateDialog(response))
            {
                dialog = AddDialog(response, false);
            }
            if (dialog == null || !isInvite)
            {
                return;
            }
            if (code >= 200 && code < 300)
            {
                dialog.SetState(DialogState.Confirmed);
                dialog.AcceptedInviteCSeq = response.CSeq.Value;
                SIPTransactionLayer transactions = Transactions;
                if (transactions != null)
                {
                    dialog.RetransmitOk(response, Send, transactions.T1, transactions.T2);
                }
            }
            else if (code >= 300 && dialog.State == DialogState.Early)
            {
                dialog.Terminate(DialogTerminationReason.Normal);
            }
        }

        private void Send(SIPMessage msg)
        {
            Transactions?.TransmitMessage(msg);
        }

        /// <summary>Passes the end of a transaction on to the upper layer.</summary>
        public void OnTransactionTerminated(Request request, TransactionTermination transactionTermination)
        {
            (ItsUpperLayer as ISIPTransactionUser)?.OnTransactionTerminated(request, transactionTermination);
        }

        /// <summary>
        /// A request of a dialog that got no answer, or could not be sent, ends the dialog (RFC
        /// 3261 section 12.2.1.2); the error goes on to the upper layer.
        /// </summary>
        public void OnTransactionError(Request request, TransactionErrorInfo errorInfo)
        {
            if (SIPMessageTags.ToTag(request) != null)
            {
                Dialogs.TryGetDialog(DialogIDs.CreateFromSIPMessage(request).UACDialogID)?.Terminate(
                    errorInfo == TransactionErrorInfo.TIMEOUT ? DialogTerminationReason.Timeout : DialogTerminationReason.ConnectionError);
            }
            (ItsUpperLayer as ISIPTransactionUser)?.OnTransactionError(request, errorInfo);
        }
    }
}
