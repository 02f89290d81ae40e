using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Identifies a SIP transaction (RFC 3261 section 17.1.3 and 17.2.3): the branch of the top
    /// Via, its sent-by and the method (an ACK belongs to the INVITE). A branch without the magic
    /// cookie (RFC 2543) is completed with the Call-ID, the From tag and the CSeq number.
    /// </summary>
    public class TransactionID
    {
        /// <summary>The magic cookie an RFC 3261 branch starts with.</summary>
        public const string MagicCookie = "z9hG4bK";

        private readonly string _key;

        private TransactionID(string key)
        {
            _key = key;
        }

        /// <summary>The ID of the transaction of a request, or of the one a response belongs to; null when it has no Via or CSeq.</summary>
        public static TransactionID GetTransactionID(SIPMessage msg)
        {
            Via via = msg?.GetFirstVia();
            CSeq cseq = msg?.CSeq;
            if (via == null || cseq == null)
            {
                return null;
            }
            string method = cseq.Method.Type == MethodType.Ack ? "INVITE" : cseq.Method.Token.ToUpperInvariant();
            string branch = via.FirstViaParam.GetParam(ViaParamsType.Branch)?.Value;
            string sentBy = (via.SentBy.Item1 + ":" + via.SentBy.Item2).ToLowerInvariant();
            string key = branch + "|" + sentBy + "|" + method;
            if (branch == null || !branch.StartsWith(MagicCookie, StringComparison.Ordinal))
            {
                key += "|" + msg.CallID?.Value + "|" + SIPMessageTags.FromTag(msg) + "|" + cseq.Value;
            }
            return new TransactionID(key);
        }

        /// <summary>Same branch, sent-by and method.</summary>
        public override bool Equals(object obj)
        {
            return obj is TransactionID other && other._key == _key;
        }

        /// <summary>The hash of the key.</summary>
        public override int GetHashCode()
        {
            return _key.GetHashCode();
        }

        /// <summary>The key text.</summary>
        public override string ToString()
        {
            return _key;
        }
    }

    /// <summary>
    /// Reads and writes the tags and branches of messages.
    /// </summary>
    public static class SIPMessageTags
    {
        /// <summary>The tag of the From header, or null.</summary>
        public static string FromTag(SIPMessage msg)
        {
            return GetTag(msg?.From);
        }

        /// <summary>The tag of the To header, or null.</summary>
        public static string ToTag(SIPMessage msg)
        {
            return GetTag(msg?.To);
        }

        private static string GetTag(AddressHeader header)
        {
            return header?.Params.FirstOrDefault(p => string.Equals(p.Name, "tag", StringComparison.OrdinalIgnoreCase))?.Value;
        }

        /// <summary>
        /// Gives the top Via a branch starting with the magic cookie: a missing branch gets a new
        /// one, a bare one (as SIPIDFactory makes) is prefixed.
        /// </summary>
        public static void EnsureBranch(Request request)
        {
            Via via = request.GetFirstVia();
            if (via == null)
            {
                return;
            }
            string branch = via.FirstViaParam.GetParam(ViaParamsType.Branch)?.Value;
            if (string.IsNullOrEmpty(branch))
            {
                branch = Guid.NewGuid().ToString("N");
            }
            if (!branch.StartsWith(TransactionID.MagicCookie, StringComparison.Ordinal))
            {
                via.AddFirstViaParam(new ViaParams("branch", TransactionID.MagicCookie + branch));
            }
        }
    }

    /// <summary>
    /// Finds the transactions of the transaction layer.
    /// </summary>
    public interface ITransactionContainer
    {
        /// <summary>The client or server transaction of the ID (client first), or null.</summary>
        SIPTransaction GetTransaction(TransactionID transactionID);
    }

    /// <summary>
    /// The transaction user: what the transaction layer tells the layer above besides the
    /// messages it passes up (RFC 3261 section 17: timeouts, transport errors, termination).
    /// </summary>
    public interface ISIPTransactionUser
    {
        /// <summary>The transaction of the request ended (normally, by timeout, or cancelled).</summary>
        void OnTransactionTerminated(Request request, TransactionTermination transactionTermination);

        /// <summary>The request got no answer in time, or could not be sent.</summary>
        void OnTransactionError(Request request, TransactionErrorInfo errorInfo);
    }

    /// <summary>
    /// Keeps the first INVITE of each transaction, also after the transaction is gone: until the
    /// transaction ends without a 2xx, or the dialog the INVITE made ends.
    /// </summary>
    public class RequestContentBuffer
    {
        private readonly ConcurrentDictionary<TransactionID, Request> _requests = new ConcurrentDictionary<TransactionID, Request>();

        /// <summary>Keeps the request under its transaction ID (the first one stays).</summary>
        public void AddRequest(Request request)
        {
            TransactionID id = TransactionID.GetTransactionID(request);
            if (id != null)
            {
                _requests.TryAdd(id, request);
            }
        }

        /// <summary>The request of the transaction, or null.</summary>
        public Request GetRequest(TransactionID transactionID)
        {
            if (transactionID == null)
            {
                return null;
            }
            _requests.TryGetValue(transactionID, out Request request);
            return request;
        }

        /// <summary>Forgets the request of the transaction.</summary>
        public void RemoveRequest(TransactionID transactionID)
        {
            _requests.TryRemove(transactionID, out _);
        }
    }

    /// <summary>
    /// A SIP transaction (RFC 3261 section 17): one request and its responses, with the timers
    /// that retransmit over UDP and end it.
    /// </summary>
    public abstract class SIPTransaction
    {
        private readonly object _sync = new object();
        private readonly List<Action> _after = new List<Action>();
        private Timer _retransmitTimer;
        private Timer _timeoutTimer;

        /// <summary>The layer the transaction belongs to.</summary>
        protected SIPTransactionLayer Layer { get; private set; }

        /// <summary>The ID.</summary>
        public TransactionID TransactionID { get; private set; }

        /// <summary>The request.</summary>
        public Request RequestMessage { get; private set; }

        /// <summary>Client or server.</summary>
        public TransactionType TransactionType { get; private set; }

        /// <summary>The state.</summary>
        public TransactionStates State { get; private set; }

        /// <summary>The last response sent or received.</summary>
        public Response LastResponse { get; protected set; }

        /// <summary>True for INVITE transactions.</summary>
        public bool IsInvite => RequestMessage.CSeq.Method.Type == MethodType.Invite;

        /// <summary>True when the request travels on TCP, TLS, ...: no retransmissions.</summary>
        protected bool IsReliable => RequestMessage.TransportInfo != null && TransportTypeEx.IsReliable(RequestMessage.TransportInfo.Protocol);

        /// <summary>Creates the transaction in its first state.</summary>
        protected SIPTransaction(SIPTransactionLayer layer, Request request, TransactionType type, TransactionStates state)
        {
            Layer = layer;
            RequestMessage = request;
            TransactionType = type;
            State = state;
            TransactionID = TransactionID.GetTransactionID(request);
        }

        /// <summary>Takes a message of the transaction from the transport; true when it goes on to the TU.</summary>
        internal abstract bool Receive(SIPMessage msg);

        /// <summary>Sends a response of the TU (server transactions).</summary>
        internal virtual void SendResponse(Response response)
        {
        }

        /// <summary>Runs a step under the lock, then what it left for after.</summary>
        internal T Locked<T>(Func<T> step)
        {
            T result;
            List<Action> after;
            lock (_sync)
            {
                result = step();
                after = _after.ToList();
                _after.Clear();
            }
            foreach (Action action in after)
            {
                action();
            }
            return result;
        }

        /// <summary>Leaves an action (a call of the TU) for after the lock.</summary>
        protected void Later(Action action)
        {
            _after.Add(action);
        }

        /// <summary>Hands a message to the transport.</summary>
        protected void Transmit(SIPMessage msg)
        {
            LogManager.LogWithCode(Layer.Logger, 30513, msg.StartLine);
            Layer.Transmit(msg);
        }

        /// <summary>Sets the state; TERMINATED stops the timers and removes the transaction.</summary>
        protected void SetState(TransactionStates state, TransactionTermination termination = TransactionTermination.Terminated)
        {
            if (State == TransactionStates.TERMINATED || State == state)
            {
                return;
            }
            State = state;
            LogManager.LogWithCode(Layer.Logger, 30512, state);
            if (state == TransactionStates.TERMINATED)
            {
                StopTimer(ref _retransmitTimer);
                StopTimer(ref _timeoutTimer);
                Layer.Remove(this);
                if (IsInvite && (LastResponse == null || LastResponse.StatusLine.StatusCode < 200 || LastResponse.StatusLine.StatusCode >= 300))
                {
                    // No dialog came of the INVITE: the buffer forgets it.
                    Layer.RequestContentBuffer.RemoveRequest(TransactionID);
                }
                LogManager.LogWithCode(Layer.Logger, 30503);
                Later(() => Layer.NotifyTerminated(RequestMessage, termination));
            }
        }

        /// <summary>Ends the transaction with an error told to the TU.</summary>
        protected void Fail(TransactionErrorInfo error)
        {
            if (State == TransactionStates.TERMINATED)
            {
                return;
            }
            LogManager.LogWithCode(Layer.Logger, 30504, error);
            Later(() => Layer.NotifyError(RequestMessage, error));
            SetState(TransactionStates.TERMINATED, error == TransactionErrorInfo.TIMEOUT ? TransactionTermination.TimedOut : TransactionTermination.Terminated);
        }

        /// <summary>The sending failed in the transport.</summary>
        internal void OnTransportError()
        {
            Locked(() =>
            {
                Fail(TransactionErrorInfo.TRANSPORT_ERROR);
                return true;
            });
        }

        /// <summary>The current retransmission interval in milliseconds.</summary>
        protected int Interval { get; set; }

        /// <summary>
        /// Sends the request of a client transaction, starts its retransmission timer (A or E, at
        /// T1, only on UDP) and its timeout timer (B or F, at 64*T1).
        /// </summary>
        protected void SendAndStartTimers(Action onRetransmit, Action onTimeout)
        {
            Locked(() =>
            {
                Transmit(RequestMessage);
                if (!IsReliable)
                {
                    Interval = Layer.T1;
                    StartRetransmitTimer(Interval, onRetransmit);
                }
                StartTimeoutTimerBeside(64 * Layer.T1, onTimeout);
                return true;
            });
        }

        /// <summary>Starts (or restarts) the retransmission timer (A, E, G).</summary>
        protected void StartRetransmitTimer(int dueMs, Action fire)
        {
            StartTimer(ref _retransmitTimer, dueMs, fire);
        }

        /// <summary>Stops the retransmission timer.</summary>
        protected void StopRetransmitTimer()
        {
            StopTimer(ref _retransmitTimer);
        }

        /// <summary>Starts (or restarts) the timeout timer (B, D, F, H, I, J, K, L, M).</summary>
        protected void StartTimeoutTimer(int dueMs, Action fire)
        {
            StopTimer(ref _retransmitTimer);
            StartTimer(ref _timeoutTimer, dueMs, fire);
        }

        /// <summary>Starts the timeout timer, leaving the retransmission timer running.</summary>
        protected void StartTimeoutTimerBeside(int dueMs, Action fire)
        {
            StartTimer(ref _timeoutTimer, dueMs, fire);
        }

        private void StartTimer(ref Timer timer, int dueMs, Action fire)
        {
            StopTimer(ref timer);
            Timer created = null;
            created = new Timer(_ => Locked(() =>
            {
                if (State != TransactionStates.TERMINATED && (ReferenceEquals(created, _retransmitTimer) || ReferenceEquals(created, _timeoutTimer)))
                {
                    fire();
                }
                return true;
            }));
            timer = created;
            created.Change(Math.Max(0, dueMs), Timeout.Infinite);
        }

        private static void StopTimer(ref Timer timer)
        {
            timer?.Dispose();
            timer = null;
        }

        /// <summary>
        /// The ACK of a non-2xx final response (RFC 3261 section 17.1.1.3): Request-URI, Call-ID,
        /// From, CSeq number and Route of the INVITE, the To of the response, the INVITE's top Via.
        /// </summary>
        public static Request CreateAck(Request invite, Response response)
        {
            var headers = new List<Header> { new Via(invite.GetFirstVia().FirstViaParam.SIPClone()) };
            headers.AddRange(invite.Headers.Where(h => h.HeaderType == HeaderType.MaxForwards || h is From || h is CallID || h.HeaderType == HeaderType.Route).Select(h => h.Clone()));
            headers.Add(response.To.Clone());
            headers.Add(new CSeq(invite.CSeq.Value, Method.CreateMethod(MethodType.Ack)));
            return new Request(new RequestLine(Method.CreateMethod(MethodType.Ack), invite.RequestLine.Uri), headers, null) { TransportInfo = invite.TransportInfo };
        }

        /// <summary>
        /// The CANCEL of a request (RFC 3261 section 9.1): its Request-URI, Call-ID, To, From,
        /// CSeq number, Route and top Via (so the same branch).
        /// </summary>
        public static Request CreateCancel(Request request)
        {
            var headers = new List<Header> { new Via(request.GetFirstVia().FirstViaParam.SIPClone()) };
            headers.AddRange(request.Headers.Where(h => h.HeaderType == HeaderType.MaxForwards || h is From || h is To || h is CallID || h.HeaderType == HeaderType.Route).Select(h => h.Clone()));
            headers.Add(new CSeq(request.CSeq.Value, Method.CreateMethod(MethodType.Cancel)));
            return new Request(new RequestLine(Method.CreateMethod(MethodType.Cancel), request.RequestLine.Uri), headers, null) { TransportInfo = request.TransportInfo };
        }
    }

    /// <summary>
    /// The INVITE client transaction (RFC 3261 section 17.1.1, with the Accepted state of RFC 6026):
    /// timer A retransmits over UDP, B ends an unanswered INVITE, a non-2xx final answer is ACKed
    /// here and its retransmissions absorbed until D, a 2xx leaves the ACK to the TU until M.
    /// </summary>
    public class InviteClientTransaction : SIPTransaction
    {
        private Request _ack;

        /// <summary>Creates the transaction.</summary>
        public InviteClientTransaction(SIPTransactionLayer layer, Request request)
            : base(layer, request, TransactionType.ClientTransaction, TransactionStates.CALLING)
        {
            LogManager.LogWithCode(layer.Logger, 30508);
        }

        /// <summary>Sends the INVITE and starts timers A and B (B ends it only while no answer came).</summary>
        internal void Start()
        {
            SendAndStartTimers(OnTimerA, () =>
            {
                if (State == TransactionStates.CALLING)
                {
                    Fail(TransactionErrorInfo.TIMEOUT);
                }
            });
        }

        private void OnTimerA()
        {
            if (State != TransactionStates.CALLING)
            {
                return;
            }
            Transmit(RequestMessage);
            Interval *= 2;
            StartRetransmitTimer(Interval, OnTimerA);
        }

        internal override bool Receive(SIPMessage msg)
        {
            if (!(msg is Response response))
            {
                return false;
            }
            int code = response.StatusLine.StatusCode;
            switch (State)
            {
                case TransactionStates.CALLING:
                case TransactionStates.PROCEEDING:
                    LastResponse = response;
                    if (code < 200)
                    {
                        StopRetransmitTimer();
                        SetState(TransactionStates.PROCEEDING);
                    }
                    else if (code < 300)
                    {
                        SetState(TransactionStates.ACCEPTED);
                        StartTimeoutTimer(64 * Layer.T1, () => SetState(TransactionStates.TERMINATED));
                    }
                    else
                    {
                        _ack = CreateAck(RequestMessage, response);
                        LogManager.LogWithCode(Layer.Logger, 30515, response.StartLine);
                        Transmit(_ack);
                        SetState(TransactionStates.COMPLETED);
                        StartTimeoutTimer(IsReliable ? 0 : 64 * Layer.T1, () => SetState(TransactionStates.TERMINATED));
                    }
                    return true;
                case TransactionStates.COMPLETED:
                    if (code >= 300)
                    {
                        Transmit(_ack);
                    }
                    return false;
                case TransactionStates.ACCEPTED:
                    return code >= 200 && code < 300;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// The non-INVITE client transaction (RFC 3261 section 17.1.2): timer E retransmits over UDP
    /// (doubling up to T2, at T2 once a provisional answer came), F ends an unanswered request,
    /// K absorbs retransmitted final answers.
    /// </summary>
    public class NonInviteClientTransaction : SIPTransaction
    {
        /// <summary>Creates the transaction.</summary>
        public NonInviteClientTransaction(SIPTransactionLayer layer, Request request)
            : base(layer, request, TransactionType.ClientTransaction, TransactionStates.TRYING)
        {
            LogManager.LogWithCode(layer.Logger, 30509);
        }

        /// <summary>Sends the request and starts timers E and F.</summary>
        internal void Start()
        {
            SendAndStartTimers(OnTimerE, () => Fail(TransactionErrorInfo.TIMEOUT));
        }

        private void OnTimerE()
        {
            Transmit(RequestMessage);
            Interval = State == TransactionStates.PROCEEDING ? Layer.T2 : Math.Min(2 * Interval, Layer.T2);
            StartRetransmitTimer(Interval, OnTimerE);
        }

        internal override bool Receive(SIPMessage msg)
        {
            if (!(msg is Response response) || (State != TransactionStates.TRYING && State != TransactionStates.PROCEEDING))
            {
                return false;
            }
            LastResponse = response;
            if (response.StatusLine.StatusCode < 200)
            {
                SetState(TransactionStates.PROCEEDING);
            }
            else
            {
                SetState(TransactionStates.COMPLETED);
                StartTimeoutTimer(IsReliable ? 0 : Layer.T4, () => SetState(TransactionStates.TERMINATED));
            }
            return true;
        }
    }

    /// <summary>
    /// The INVITE server transaction (RFC 3261 section 17.2.1, with the Accepted state of RFC 6026):
    /// answers 100 Trying at once, repeats the last answer to a retransmitted INVITE, retransmits
    /// a non-2xx final answer on timer G until the ACK (absorbed here) or timer H, and lets the
    /// TU's 2xx retransmissions pass until L.
    /// </summary>
    public class InviteServerTransaction : SIPTransaction
    {
        /// <summary>Creates the transaction.</summary>
        public InviteServerTransaction(SIPTransactionLayer layer, Request request)
            : base(layer, request, TransactionType.ServerTransaction, TransactionStates.PROCEEDING)
        {
            LogManager.LogWithCode(layer.Logger, 30510);
        }

        /// <summary>Answers 100 Trying.</summary>
        internal void Start()
        {
            Locked(() =>
            {
                LastResponse = SIPTransactionLayer.CreateResponse(RequestMessage, 100, null);
                Transmit(LastResponse);
                return true;
            });
        }

        internal override bool Receive(SIPMessage msg)
        {
            if (!(msg is Request request))
            {
                return false;
            }
            bool isAck = request.CSeq.Method.Type == MethodType.Ack;
            if (!isAck)
            {
                if (State == TransactionStates.PROCEEDING || State == TransactionStates.COMPLETED)
                {
                    Transmit(LastResponse);
                }
                return false;
            }
            if (State == TransactionStates.COMPLETED)
            {
                SetState(TransactionStates.CONFIRMED);
                StartTimeoutTimer(IsReliable ? 0 : Layer.T4, () => SetState(TransactionStates.TERMINATED));
                return false;
            }
            return State == TransactionStates.ACCEPTED;
        }

        internal override void SendResponse(Response response)
        {
            int code = response.StatusLine.StatusCode;
            Locked(() =>
            {
                if (State == TransactionStates.PROCEEDING)
                {
                    LastResponse = response;
                    Transmit(response);
                    if (code >= 200 && code < 300)
                    {
                        SetState(TransactionStates.ACCEPTED);
                        StartTimeoutTimer(64 * Layer.T1, () => SetState(TransactionStates.TERMINATED));
                    }
                    else if (code >= 300)
                    {
                        SetState(TransactionStates.COMPLETED);
                        if (!IsReliable)
                        {
                            Interval = Layer.T1;
                            StartRetransmitTimer(Interval, OnTimerG);
                        }
                        StartTimeoutTimerBeside(64 * Layer.T1, () => Fail(TransactionErrorInfo.TIMEOUT));
                    }
                }
                else if (State == TransactionStates.ACCEPTED && code >= 200 && code < 300)
                {
                    Transmit(response);
                }
                else
                {
                    LogManager.LogWithCode(Layer.Logger, 30500, TransactionID);
                }
                return true;
            });
        }

        private void OnTimerG()
        {
            Transmit(LastResponse);
            Interval = Math.Min(2 * Interval, Layer.T2);
            StartRetransmitTimer(Interval, OnTimerG);
        }
    }

    /// <summary>
    /// The non-INVITE server transaction (RFC 3261 section 17.2.2): absorbs retransmitted
    /// requests (repeating the last answer once there is one) until timer J.
    /// </summary>
    public class NonInviteServerTransaction : SIPTransaction
    {
        /// <summary>Creates the transaction.</summary>
        public NonInviteServerTransaction(SIPTransactionLayer layer, Request request)
            : base(layer, request, TransactionType.ServerTransaction, TransactionStates.TRYING)
        {
            LogManager.LogWithCode(layer.Logger, 30511);
        }

        internal override bool Receive(SIPMessage msg)
        {
            if (msg is Request && LastResponse != null && State != TransactionStates.TERMINATED)
            {
                Transmit(LastResponse);
            }
            return false;
        }

        internal override void SendResponse(Response response)
        {
            Locked(() =>
            {
                if (State != TransactionStates.TRYING && State != TransactionStates.PROCEEDING)
                {
                    LogManager.LogWithCode(Layer.Logger, 30500, TransactionID);
                    return false;
                }
                LastResponse = response;
                Transmit(response);
                if (response.StatusLine.StatusCode < 200)
                {
                    SetState(TransactionStates.PROCEEDING);
                }
                else
                {
                    SetState(TransactionStates.COMPLETED);
                    StartTimeoutTimer(IsReliable ? 0 : 64 * Layer.T1, () => SetState(TransactionStates.TERMINATED));
                }
                return true;
            });
        }
    }

    /// <summary>
    /// The transaction layer (RFC 3261 section 17) between the transport layer below and the
    /// transaction user above: it matches the messages to their transactions, passes on to the
    /// TU what the state machines let through, and tells the TU (when it is an
    /// <see cref="ISIPTransactionUser"/>) of timeouts, transport errors and ends.
    /// </summary>
    public class SIPTransactionLayer : ISIPProtocolLayer, ITransactionContainer
    {
        private readonly ConcurrentDictionary<TransactionID, SIPTransaction> _clientTransactions = new ConcurrentDictionary<TransactionID, SIPTransaction>();
        private readonly ConcurrentDictionary<TransactionID, SIPTransaction> _serverTransactions = new ConcurrentDictionary<TransactionID, SIPTransaction>();
        private ISIPProtocolLayer _lowerLayer;

        /// <summary>Creates the layer; it keeps the first INVITEs in the buffer (a new one when null).</summary>
        public SIPTransactionLayer(RequestContentBuffer requestContentBuffer = null)
        {
            RequestContentBuffer = requestContentBuffer ?? new RequestContentBuffer();
            Logger = LogManager.GetLogger("SIPTransactionLayer");
        }

        /// <summary>The round-trip estimate T1 in milliseconds (RFC 3261: 500); timers A-J derive from it.</summary>
        public int T1 { get; set; } = 500;

        /// <summary>The longest retransmission interval T2 in milliseconds (RFC 3261: 4000).</summary>
        public int T2 { get; set; } = 4000;

        /// <summary>The time a message stays in the network, T4, in milliseconds (RFC 3261: 5000).</summary>
        public int T4 { get; set; } = 5000;

        /// <summary>The first INVITEs of the transactions.</summary>
        public RequestContentBuffer RequestContentBuffer { get; private set; }

        internal ILog Logger { get; private set; }

        /// <summary>The transaction user.</summary>
        public ISIPProtocolLayer ItsUpperLayer { get; set; }

        /// <summary>The transport layer (an <see cref="ISIPTransportLayer"/>).</summary>
        public ISIPProtocolLayer ItsLowerLayer
        {
            get { return _lowerLayer; }
            set
            {
                if (_lowerLayer is ISIPTransportLayer old)
                {
                    old.TransportClosed -= Transport_Closed;
                }
                _lowerLayer = value;
                if (_lowerLayer is ISIPTransportLayer transport)
                {
                    transport.TransportClosed += Transport_Closed;
                }
            }
        }

        /// <summary>
        /// Sends a message of the TU: a request through a new client transaction (an ACK straight
        /// to the transport), a response through its server transaction (a 2xx to an INVITE whose
        /// transaction is over straight to the transport, as the TU retransmits it).
        /// </summary>
        public void TransmitMessage(SIPMessage msg)
        {
            if (msg is Request request)
            {
                SendRequest(request);
            }
            else if (msg is Response response)
            {
                SendResponse(response);
            }
        }

        private void SendRequest(Request request)
        {
            SIPMessageTags.EnsureBranch(request);
            if (request.CSeq.Method.Type == MethodType.Ack)
            {
                Transmit(request);
                return;
            }
            TransactionID id = TransactionID.GetTransactionID(request);
            if (request.CSeq.Method.Type == MethodType.Invite)
            {
                var invite = new InviteClientTransaction(this, request);
                if (_clientTransactions.TryAdd(id, invite))
                {
                    RequestContentBuffer.AddRequest(request);
                    invite.Start();
                    return;
                }
            }
            else
            {
                var transaction = new NonInviteClientTransaction(this, request);
                if (_clientTransactions.TryAdd(id, transaction))
                {
                    transaction.Start();
                    return;
                }
            }
            LogManager.LogWithCode(Logger, 30507, id);
        }

        private void SendResponse(Response response)
        {
            TransactionID id = TransactionID.GetTransactionID(response);
            if (id != null && _serverTransactions.TryGetValue(id, out SIPTransaction transaction))
            {
                response.TransportInfo ??= transaction.RequestMessage.TransportInfo;
                transaction.SendResponse(response);
                return;
            }
            int code = response.StatusLine.StatusCode;
            if (response.CSeq?.Method.Type == MethodType.Invite && code >= 200 && code < 300)
            {
                Transmit(response);
                return;
            }
            LogManager.LogWithCode(Logger, 30506, id);
        }

        /// <summary>
        /// Takes a message from the transport: a response goes to its client transaction, a
        /// request to its server transaction (one is created for a new request; a CANCEL gets its
        /// own); what the transaction lets through, and what matches none (a retransmitted 2xx,
        /// an ACK of a 2xx), goes up to the TU.
        /// </summary>
        public void HandleMessage(SIPMessage msg)
        {
            TransactionID id = TransactionID.GetTransactionID(msg);
            if (id == null)
            {
                LogManager.LogWithCode(Logger, 30516, msg.CallID?.Value);
                return;
            }
            LogManager.LogWithCode(Logger, 30514, msg.StartLine);
            if (msg is Response)
            {
                if (_clientTransactions.TryGetValue(id, out SIPTransaction client))
                {
                    if (client.Locked(() => client.Receive(msg)))
                    {
                        PassUp(msg);
                    }
                    return;
                }
                LogManager.LogWithCode(Logger, 30501, id);
                PassUp(msg);
                return;
            }
            var req = (Request)msg;
            if (_serverTransactions.TryGetValue(id, out SIPTransaction server))
            {
                if (server.Locked(() => server.Receive(msg)))
                {
                    PassUp(msg);
                }
                return;
            }
            switch (req.CSeq.Method.Type)
            {
                case MethodType.Ack:
                    PassUp(msg);
                    return;
                case MethodType.Invite:
                    var invite = new InviteServerTransaction(this, req);
                    if (_serverTransactions.TryAdd(id, invite))
                    {
                        RequestContentBuffer.AddRequest(req);
                        invite.Start();
                        PassUp(msg);
                    }
                    return;
                default:
                    if (_serverTransactions.TryAdd(id, new NonInviteServerTransaction(this, req)))
                    {
                        PassUp(msg);
                    }
                    return;
            }
        }

        /// <summary>The client or server transaction of the ID (client first), or null.</summary>
        public SIPTransaction GetTransaction(TransactionID transactionID)
        {
            if (transactionID == null)
            {
                return null;
            }
            if (_clientTransactions.TryGetValue(transactionID, out SIPTransaction transaction) || _serverTransactions.TryGetValue(transactionID, out transaction))
            {
                return transaction;
            }
            return null;
        }

        /// <summary>
        /// The INVITE server transaction a received CANCEL cancels (same branch and sent-by,
        /// RFC 3261 section 9.2), or null.
        /// </summary>
        public InviteServerTransaction GetMatchingInviteTransaction(Request cancel)
        {
            var headers = cancel.Headers.Where(h => !(h is CSeq)).ToList();
            headers.Add(new CSeq(cancel.CSeq.Value, Method.CreateMethod(MethodType.Invite)));
            TransactionID id = TransactionID.GetTransactionID(new Request(cancel.RequestLine, headers, null));
            return id != null && _serverTransactions.TryGetValue(id, out SIPTransaction invite) ? invite as InviteServerTransaction : null;
        }

        /// <summary>
        /// A response to the request (RFC 3261 section 8.2.6): its Vias, From, To, Call-ID and
        /// CSeq, the reason phrase of the code when none is given.
        /// </summary>
        public static Response CreateResponse(Request request, int statusCode, string reasonPhrase)
        {
            var headers = request.Headers.Where(h => h is Via || h is From || h is To || h is CallID || h is CSeq || h.HeaderType == HeaderType.Timestamp)
                .Select(h => h.Clone()).ToList();
            string reason = string.IsNullOrEmpty(reasonPhrase) ? new SIPReasonPhrases().GetReasonPhrase(statusCode) : reasonPhrase;
            return new Response(new StatusLine(statusCode, reason), headers, null) { TransportInfo = request.TransportInfo };
        }

        internal void Transmit(SIPMessage msg)
        {
            if (_lowerLayer is ISIPTransportLayer transport)
            {
                transport.TransmitMessage(msg);
            }
        }

        internal void Remove(SIPTransaction transaction)
        {
            var transactions = transaction.TransactionType == TransactionType.ClientTransaction ? _clientTransactions : _serverTransactions;
            transactions.TryRemove(new KeyValuePair<TransactionID, SIPTransaction>(transaction.TransactionID, transaction));
        }

        private void PassUp(SIPMessage msg)
        {
            LogManager.LogWithCode(Logger, 30517, msg.StartLine);
            ItsUpperLayer?.HandleMessage(msg);
        }

        internal void NotifyTerminated(Request request, TransactionTermination termination)
        {
            (ItsUpperLayer as ISIPTransactionUser)?.OnTransactionTerminated(request, termination);
        }

        internal void NotifyError(Request request, TransactionErrorInfo error)
        {
            (ItsUpperLayer as ISIPTransactionUser)?.OnTransactionError(request, error);
        }

        private void Transport_Closed(object sender, TransportClosedEventArgs e)
        {
            SIPMessage msg = e.SIPMessage;
            if (msg == null)
            {
                return;
            }
            LogManager.LogWithCode(Logger, 30518, e.RemoteAddress, e.RemotePort, e.Protocol, msg.StartLine);
            TransactionID id = TransactionID.GetTransactionID(msg);
            var transactions = msg is Request ? _clientTransactions : _serverTransactions;
            if (id != null && transactions.TryGetValue(id, out SIPTransaction transaction))
            {
                transaction.OnTransportError();
            }
        }
    }
}
