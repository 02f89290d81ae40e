using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// A user agent instance: one identity of the user agent layer (a phone line's client).
    /// </summary>
    public interface IUserAgentInstance
    {
        /// <summary>Identity, transport, state and registration data of the instance.</summary>
        SIPUAInstanceInfo InstanceInfo { get; }

        /// <summary>True when the incoming request is the instance's.</summary>
        bool Recognize(Request req);

        /// <summary>The manager (or receiver) of the type the instance holds, or null.</summary>
        T GetManager<T>() where T : class;
    }

    /// <summary>
    /// The SIP client of a phone line with its managers.
    /// </summary>
    public interface ISIPUAC : IUserAgentInstance, ICanRegister
    {
        /// <summary>The transport towards the registrar (or the listened one).</summary>
        ITransportManager Transport { get; }

        /// <summary>OPTIONS requests.</summary>
        IOptionsManager Options { get; }

        /// <summary>Instant messages.</summary>
        IInstantMessageManager InstantMessaging { get; }

        /// <summary>Keep-alive.</summary>
        IKeepAliveManager KeepAliveManager { get; }

        /// <summary>The configuration.</summary>
        ISIPClientConfiguration Config { get; }

        /// <summary>Subscriptions and notifications.</summary>
        ISubscribeManager Subscribe { get; }

        /// <summary>The next CSeq number of a request outside dialogs.</summary>
        int GetNextCSeq();

        /// <summary>The Request-URI of a dialed number or address.</summary>
        SIPAddress GetRequestURI(InternalDialInfo dialInfo);

        /// <summary>The configuration the user agent reads.</summary>
        ISIPConfiguration BaseConfig { get; }

        /// <summary>The header mapping of outgoing calls.</summary>
        OutboundCallHeaderMapper OutboundCallHeaderMapper { get; }

        /// <summary>The header mapping of incoming calls.</summary>
        InboundCallHeaderMapper InboundCallHeaderMapper { get; }

        /// <summary>Decides which incoming requests are the instance's.</summary>
        ISourceIdentifier SourceIdentifier { get; set; }

        /// <summary>Closes the client and its managers.</summary>
        void Close();
    }

    /// <summary>
    /// The base of the user agent instances: identity data, CSeq numbers, logger and an own
    /// container in which the managers register what they receive.
    /// </summary>
    public abstract class UserAgentInstance : IUserAgentInstance
    {
        /// <summary>Creates the instance.</summary>
        protected UserAgentInstance(SIPUAInstanceInfo instanceInfo, PhoneLineConfiguration config)
        {
            InstanceInfo = instanceInfo;
            BaseConfig = config;
            CSequencer = new CSequencer();
            Logger = LogManager.GetLogger("SIPUA " + instanceInfo.Identity);
            OwnContainer = new DependencyContainer();
            OutboundCallHeaderMapper = new OutboundCallHeaderMapper(config.OutboundCallMapping);
            InboundCallHeaderMapper = new InboundCallHeaderMapper(config.InboundCallMapping);
        }

        /// <summary>Raised when the instance is closed.</summary>
        public event EventHandler Closed;

        /// <summary>Identity, transport, state and registration data.</summary>
        public SIPUAInstanceInfo InstanceInfo { get; private set; }

        /// <summary>The CSeq numbers of requests outside dialogs.</summary>
        public CSequencer CSequencer { get; private set; }

        /// <summary>The logger.</summary>
        public ILog Logger { get; private set; }

        /// <summary>The managers and receivers of this instance.</summary>
        public DependencyContainer OwnContainer { get; private set; }

        /// <summary>The configuration the user agent reads.</summary>
        public ISIPConfiguration BaseConfig { get; private set; }

        /// <summary>The header mapping of outgoing calls.</summary>
        public OutboundCallHeaderMapper OutboundCallHeaderMapper { get; private set; }

        /// <summary>The header mapping of incoming calls.</summary>
        public InboundCallHeaderMapper InboundCallHeaderMapper { get; private set; }

        /// <summary>True when the incoming request is this instance's.</summary>
        public virtual bool Recognize(Request req)
        {
            return false;
        }

        /// <summary>The Request-URI of a dialed number or address.</summary>
        public virtual SIPAddress GetRequestURI(InternalDialInfo dialInfo)
        {
            return dialInfo.SIPDialed;
        }

        /// <summary>The manager or receiver of the type registered in the own container, or null.</summary>
        public T GetManager<T>() where T : class
        {
            try
            {
                return OwnContainer.Resolve<T>();
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>The next CSeq number.</summary>
        public int GetNextCSeq()
        {
            return CSequencer.GetNext();
        }

        /// <summary>Deactivates the instance and raises Closed.</summary>
        public virtual void Close()
        {
            InstanceInfo.UpdateActiveState(false);
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The user agent instances the user agent layer hands incoming requests to.
    /// </summary>
    public class UAInstanceContainer
    {
        private readonly ConcurrentDictionary<string, IUserAgentInstance> _clients = new ConcurrentDictionary<string, IUserAgentInstance>();

        /// <summary>The instances.</summary>
        public IEnumerable<IUserAgentInstance> Clients => _clients.Values;

        /// <summary>Adds a client; it leaves when it closes.</summary>
        public void AddClient(SIPUAC client)
        {
            if (_clients.TryAdd(client.InstanceInfo.UniqueID, client))
            {
                client.Closed += (s, e) => _clients.TryRemove(client.InstanceInfo.UniqueID, out _);
            }
        }
    }

    /// <summary>
    /// Told of the answer to a request it sent through the user agent layer.
    /// </summary>
    public interface ISIPRequestSender
    {
        /// <summary>An answer (provisional or final) arrived.</summary>
        void OnResponse(Request request, Response response);

        /// <summary>No answer came in time, or the request could not be sent.</summary>
        void OnRequestError(Request request, TransactionErrorInfo error);
    }

    /// <summary>
    /// The user agent layer: sends the managers' requests and answers, hands each incoming
    /// request to the instance that recognizes it, and each answer to the sender of its request.
    /// </summary>
    public interface IUserAgentLayer
    {
        /// <summary>Sends a request; the sender is told of its answers.</summary>
        void SendRequest(Request request, ISIPRequestSender sender);

        /// <summary>Sends an answer.</summary>
        void SendResponse(Response response);

        /// <summary>An answer to the request (a To tag added when it has none).</summary>
        Response CreateResponse(Request request, ResponseCodes code, string reason = null);
    }

    /// <summary>
    /// The user agent layer on top of the dialog layer. An incoming request goes to the receiver
    /// of its method of the first active instance whose source identifier claims it (OPTIONS to
    /// <see cref="IOptionsReceiver"/>, MESSAGE to <see cref="IInstantMessageReceiver"/>, NOTIFY to
    /// <see cref="ISubscribeReceiver"/>, INVITE to <see cref="IInviteReceiver"/>; ACK, BYE, CANCEL,
    /// INFO, REFER and MESSAGE or NOTIFY in a dialog to the call they belong to through
    /// <see cref="IInDialogRequestReceiver"/>, 481 when there is none); a request nobody takes gets
    /// 404, a method no receiver handles 405 with the allowed methods.
    /// </summary>
    public class SIPUserAgentLayer : IUserAgentLayer, ISIPProtocolLayer, ISIPTransactionUser
    {
        private readonly UAInstanceContainer _instances;
        private readonly ConcurrentDictionary<TransactionID, KeyValuePair<Request, ISIPRequestSender>> _pending = new ConcurrentDictionary<TransactionID, KeyValuePair<Request, ISIPRequestSender>>();

        /// <summary>The methods the user agent takes, in the Allow header of its answers.</summary>
        public static readonly string[] AllowedMethods = { "OPTIONS", "MESSAGE", "NOTIFY", "INVITE", "ACK", "BYE", "CANCEL", "INFO", "REFER" };

        /// <summary>Creates the layer over the instances of the container.</summary>
        public SIPUserAgentLayer(DependencyContainer container)
        {
            _instances = container.Resolve<UAInstanceContainer>();
        }

        /// <summary>Nothing is above the user agent layer.</summary>
        public ISIPProtocolLayer ItsUpperLayer { get; set; }

        /// <summary>The dialog layer.</summary>
        public ISIPProtocolLayer ItsLowerLayer { get; set; }

        /// <summary>Sends a request through the dialog layer; the sender is told of its answers.</summary>
        public void SendRequest(Request request, ISIPRequestSender sender)
        {
            SIPMessageTags.EnsureBranch(request);
            TransactionID id = TransactionID.GetTransactionID(request);
            if (sender != null && id != null)
            {
                _pending[id] = new KeyValuePair<Request, ISIPRequestSender>(request, sender);
            }
            try
            {
                (ItsLowerLayer as IDialogLayer)?.TransmitMessage(request);
            }
            catch (Exception e) when (e is VoIPException || e is System.Net.Sockets.SocketException || e is ObjectDisposedException)
            {
                if (id != null && _pending.TryRemove(id, out var entry))
                {
                    entry.Value.OnRequestError(request, TransactionErrorInfo.TRANSPORT_ERROR);
                }
            }
        }

        /// <summary>Sends an answer through the dialog layer.</summary>
        public void SendResponse(Response response)
        {
            (ItsLowerLayer as IDialogLayer)?.TransmitMessage(response);
        }

        /// <summary>An answer to the request made by the dialog layer.</summary>
        public Response CreateResponse(Request request, ResponseCodes code, string reason = null)
        {
            return ((IDialogLayer)ItsLowerLayer).GenerateResponse(request, code, reason);
        }

        /// <summary>Takes a message from the dialog layer.</summary>
        public void HandleMessage(SIPMessage msg)
        {
            if (msg is Response response)
            {
                TransactionID id = TransactionID.GetTransactionID(response);
                if (id == null || !_pending.TryGetValue(id, out var entry))
                {
                    return;
                }
                if (response.StatusLine.StatusCode >= 200)
                {
                    _pending.TryRemove(id, out _);
                }
                entry.Value.OnResponse(entry.Key, response);
                return;
            }
            var request = (Request)msg;
            MethodType method = request.CSeq.Method.Type;
            IUserAgentInstance instance = _instances.Clients.FirstOrDefault(c => c.Recognize(request));
            if (method == MethodType.Ack)
            {
                // An ACK is never answered; the call of an answered INVITE takes it.
                instance?.GetManager<IInDialogRequestReceiver>()?.OnInDialogRequest(request);
                return;
            }
            if (instance == null)
            {
                SendResponse(CreateResponse(request, ResponseCodes.NotFound));
                return;
            }
            bool handled = false;
            bool inDialog = SIPMessageTags.ToTag(request) != null;
            IInDialogRequestReceiver calls = instance.GetManager<IInDialogRequestReceiver>();
            switch (request.CSeq.Method.Token.ToUpperInvariant())
            {
                case "OPTIONS":
                    handled = Deliver<IOptionsReceiver>(instance, r => r.OnOptionsReceived(request));
                    break;
                case "MESSAGE":
                    handled = (inDialog && calls != null && calls.OnInDialogRequest(request))
                        || Deliver<IInstantMessageReceiver>(instance, r => r.OnMessageReceived(request));
                    break;
                case "NOTIFY":
                    handled = (inDialog && calls != null && calls.OnInDialogRequest(request))
                        || Deliver<ISubscribeReceiver>(instance, r => r.OnNotifyReceived(request));
                    break;
                case "INVITE":
                    handled = Deliver<IInviteReceiver>(instance, r => r.OnInviteReceived(request));
                    break;
                case "BYE":
                case "CANCEL":
                case "INFO":
                case "REFER":
                    if (calls != null)
                    {
                        handled = true;
                        if (!calls.OnInDialogRequest(request) && method != MethodType.Cancel)
                        {
                            SendResponse(CreateResponse(request, ResponseCodes.CallTransactionDoesNotExist));
                        }
                    }
                    break;
            }
            if (!handled)
            {
                Response notAllowed = CreateResponse(request, ResponseCodes.MethodNotAllowed);
                notAllowed.AddHeader(new ValueHeader(HeaderType.Allow, string.Join(", ", AllowedMethods)));
                SendResponse(notAllowed);
            }
        }

        private static bool Deliver<T>(IUserAgentInstance instance, Action<T> deliver) where T : class
        {
            T receiver = instance.GetManager<T>();
            if (receiver == null)
            {
                return false;
            }
            deliver(receiver);
            return true;
        }

        /// <summary>The transaction of a request ended: its sender is forgotten.</summary>
        public void OnTransactionTerminated(Request request, TransactionTermination transactionTermination)
        {
            TransactionID id = TransactionID.GetTransactionID(request);
            if (id != null)
            {
                _pending.TryRemove(id, out _);
            }
        }

        /// <summary>A request got no answer or could not be sent: its sender is told.</summary>
        public void OnTransactionError(Request request, TransactionErrorInfo errorInfo)
        {
            TransactionID id = TransactionID.GetTransactionID(request);
            if (id != null && _pending.TryRemove(id, out var entry))
            {
                entry.Value.OnRequestError(entry.Key, errorInfo);
            }
        }
    }
}
