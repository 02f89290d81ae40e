using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>The transport of a SIP client.</summary>
    public interface ITransportManager
    {
        /// <summary>Raised when the client's transport is made or changes.</summary>
        event EventHandler<TransportInfo> TransportChanged;

        /// <summary>The transport towards the registrar (the listened one of a direct-IP line); null while there is none.</summary>
        TransportInfo TransportInfo { get; }

        /// <summary>The transport to use (made again when it was removed, not after Close); null if there is none.</summary>
        TransportInfo GetTransport();

        /// <summary>A transport from the client's local end point to the remote one.</summary>
        TransportInfo GetTransportTo(IPEndPoint remoteEndPoint);

        /// <summary>Sends an empty line pair (CRLF CRLF) on the transport.</summary>
        void SendCRLF();

        /// <summary>Drops the transport (it is made again on the next request).</summary>
        void Remove();

        /// <summary>Drops the transport for good.</summary>
        void Close();

        /// <summary>A local address went away: a transport on it is dropped.</summary>
        void OnNetworkAddressRemoved(string address);
    }

    /// <summary>Receives what comes to the registration of a client (nothing yet).</summary>
    public interface IRegisterReceiver
    {
    }

    /// <summary>The registration of a SIP client.</summary>
    public interface IRegisterManager : IRegisterReceiver
    {
        /// <summary>Raised when the registration state changes.</summary>
        event EventHandler<RegistrationStateChangedArgs> RegStateChanged;

        /// <summary>Raised when the client registered where it was not registered before.</summary>
        event EventHandler NewRegister;

        /// <summary>Registers (the registrar's state comes back through RegStateChanged).</summary>
        void SendRegisterRequest();

        /// <summary>Unregisters; false when the client is not registered.</summary>
        bool SendUnregisterRequest();

        /// <summary>Stops re-registering.</summary>
        void Close();
    }

    /// <summary>Receives the OPTIONS requests of a client.</summary>
    public interface IOptionsReceiver
    {
        /// <summary>An OPTIONS request came to the client.</summary>
        void OnOptionsReceived(Request request);
    }

    /// <summary>The OPTIONS requests of a client.</summary>
    public interface IOptionsManager : IOptionsReceiver
    {
        /// <summary>Sends an OPTIONS request to the registrar (the server of the account).</summary>
        void SendOptionsRequest();
    }

    /// <summary>Receives the MESSAGE requests of a client.</summary>
    public interface IInstantMessageReceiver
    {
        /// <summary>A MESSAGE request came to the client.</summary>
        void OnMessageReceived(Request request);
    }

    /// <summary>Receives the NOTIFY requests of a client.</summary>
    public interface ISubscribeReceiver
    {
        /// <summary>A NOTIFY request came to the client.</summary>
        void OnNotifyReceived(Request request);
    }

    /// <summary>The subscriptions of a client.</summary>
    public interface ISubscribeManager : ISubscribeReceiver
    {
    }

    /// <summary>The subscriptions of a phone line.</summary>
    public interface ISIPSubscriptionManager
    {
    }

    /// <summary>
    /// The base of a SIP client's managers: builds requests of the client's identity and sends
    /// them through the user agent layer, answering a 401/407 challenge once with the digest
    /// credentials of the account.
    /// </summary>
    public abstract class SIPUAManagerBase
    {
        /// <summary>Makes the Call-IDs and tags of the requests.</summary>
        protected static readonly IIDFactory IDs = new SIPIDFactory();

        /// <summary>Takes the shared arguments.</summary>
        protected SIPUAManagerBase(SIPUAManagerBaseArgs args)
        {
            Client = args.Client;
            Logger = args.Logger;
            Sync = args.Sync;
            UserAgentLayer = args.Container.Resolve<IUserAgentLayer>();
        }

        /// <summary>The client.</summary>
        protected SIPUAC Client { get; private set; }

        /// <summary>The client's logger.</summary>
        protected ILog Logger { get; private set; }

        /// <summary>The client's lock.</summary>
        protected object Sync { get; private set; }

        /// <summary>The user agent layer.</summary>
        protected IUserAgentLayer UserAgentLayer { get; private set; }

        /// <summary>The account of the client.</summary>
        protected SIPAccount Account => Client.Config.SIPAccount;

        /// <summary>
        /// A request of the client's identity (or the given From address) on the transport: Via of
        /// its local end point, a new Call-ID and From tag unless given, the client's next CSeq, the Contact of the client;
        /// the Request-URI is the target's unless another is given.
        /// </summary>
        protected Request CreateRequest(Method method, SIPAddress target, TransportInfo transport, string callID = null, string fromTag = null, string body = null, string contentType = null, SIPAddress requestUri = null, SIPAddress from = null)
        {
            IPEndPoint local = transport.LocalEndPoint;
            var via = new ViaParm(new SendProtocol("SIP", "2.0", Transport.CreateTransport(transport.Protocol)),
                new OzTuple<string, int?>(local.Address.ToString(), local.Port),
                new List<ViaParams> { new ViaParams("branch", TransactionID.MagicCookie + Guid.NewGuid().ToString("N")), new ViaParams("rport", null) });
            var headers = new List<Header>
            {
                new Via(via),
                new ValueHeader(HeaderType.MaxForwards, "70"),
                new From((from ?? Client.InstanceInfo.Identity).ToNameAddress(), new List<GenericParam> { new GenericParam("tag", fromTag ?? IDs.CreateFromTag()) }),
                new To(target.ToNameAddress(), null),
                new CallID(callID ?? IDs.CreateCallID()),
                new CSeq(Client.GetNextCSeq(), method),
            };
            if (Client.InstanceInfo.Contact != null)
            {
                headers.Add(Client.InstanceInfo.Contact.ToContactHeader());
            }
            if (!string.IsNullOrEmpty(body))
            {
                string[] type = (contentType ?? "text/plain").Split('/');
                headers.Add(new ContentType(new VoIPMediaType(type[0], type.Length > 1 ? type[1] : string.Empty), null));
            }
            return new Request(new RequestLine(method, (requestUri ?? target).AsAddrSpec()), headers, body) { TransportInfo = transport };
        }

        /// <summary>
        /// Sends the request; the final answer (after one authenticated retry of a 401/407) or
        /// the error goes to the callbacks.
        /// </summary>
        protected void Send(Request request, Action<Request, Response> onFinalResponse, Action<Request, TransactionErrorInfo> onError)
        {
            UserAgentLayer.SendRequest(request, new OutgoingRequest(this, onFinalResponse, onError));
        }

        /// <summary>
        /// The request again with credentials answering the challenge of the response (same
        /// Call-ID and tags, next CSeq, new branch); null if the response has no challenge.
        /// </summary>
        internal Request Authorize(Request request, Response challenge)
        {
            AuthenticateHeader authenticate = challenge.Headers.OfType<AuthenticateHeader>().FirstOrDefault();
            if (authenticate == null)
            {
                return null;
            }
            AuthInfo auth = Account.GetAuthInfo();
            string user = string.IsNullOrEmpty(auth.Username) ? Account.UserName : auth.Username;
            IDigestScheme scheme = new CredentialFactory().CreateDigestScheme(authenticate.Challenge);
            Credentials credentials = scheme.ComputeCredentials(authenticate.Challenge, request.RequestLine.Method.Token,
                request.RequestLine.Uri.SIPStringPart(), user, auth.Password, request.Body);
            HeaderType type = authenticate.HeaderType == HeaderType.ProxyAuthenticate ? HeaderType.ProxyAuthorization : HeaderType.Authorization;
            var headers = request.Headers
                .Where(h => !(h is AuthorizationHeader) && !(h is CSeq) && !(h is Via))
                .Select(h => h.Clone()).ToList();
            Via via = request.GetFirstVia();
            ViaParm oldVia = via.ViaParms.First();
            headers.Insert(0, new Via(new ViaParm(oldVia.SendProtocol, oldVia.SentBy,
                new List<ViaParams> { new ViaParams("branch", TransactionID.MagicCookie + Guid.NewGuid().ToString("N")), new ViaParams("rport", null) })));
            headers.Add(new CSeq(Client.GetNextCSeq(), request.CSeq.Method));
            headers.Add(new AuthorizationHeader(type, credentials));
            return new Request(request.RequestLine, headers, request.Body) { TransportInfo = request.TransportInfo };
        }

        /// <summary>
        /// The transport to a recipient: the client's own (towards the registrar), or for a line
        /// that does not go through a registrar one straight to the recipient's host; null when
        /// there is none.
        /// </summary>
        protected TransportInfo TransportTo(SIPAddress recipient)
        {
            TransportInfo own = Client.Transport.GetTransport();
            if (own == null || Client.BaseConfig.UseOutboundProxyAddress)
            {
                return own;
            }
            IPEndPoint remote = IPEndPointResolver.CreateIPEndPoint(recipient.Host, recipient.Port, own.Protocol, false);
            return remote == null ? null : Client.Transport.GetTransportTo(remote);
        }

        /// <summary>
        /// The SIP address of a recipient given as "user", "user@host[:port]" or a sip: URI;
        /// a bare user is at the account's domain.
        /// </summary>
        internal static SIPAddress ToRecipient(string recipient, string defaultHost)
        {
            string text = recipient.Trim();
            if (text.StartsWith("<") && text.EndsWith(">"))
            {
                text = text.Substring(1, text.Length - 2);
            }
            if (!text.Contains('@') && (text.StartsWith("sip:", StringComparison.OrdinalIgnoreCase) || text.StartsWith("sips:", StringComparison.OrdinalIgnoreCase)))
            {
                return SIPAddress.Create(text);
            }
            return InternalSIPAddressEx.GetSIPAddress(text, defaultHost);
        }

        /// <summary>The answer to a request this sent, and its one authenticated retry.</summary>
        private sealed class OutgoingRequest : ISIPRequestSender
        {
            private readonly SIPUAManagerBase _owner;
            private readonly Action<Request, Response> _onFinalResponse;
            private readonly Action<Request, TransactionErrorInfo> _onError;
            private bool _authenticated;

            public OutgoingRequest(SIPUAManagerBase owner, Action<Request, Response> onFinalResponse, Action<Request, TransactionErrorInfo> onError)
            {
                _owner = owner;
                _onFinalResponse = onFinalResponse;
                _onError = onError;
            }

            public void OnResponse(Request request, Response response)
            {
                int code = response.StatusLine.StatusCode;
                if (code < 200)
                {
                    return;
                }
                if ((code == 401 || code == 407) && !_authenticated)
                {
                    Request authorized = _owner.Authorize(request, response);
                    if (authorized != null)
                    {
                        _authenticated = true;
                        _owner.UserAgentLayer.SendRequest(authorized, this);
                        return;
                    }
                }
                _onFinalResponse?.Invoke(request, response);
            }

            public void OnRequestError(Request request, TransactionErrorInfo error)
            {
                _onError?.Invoke(request, error);
            }
        }
    }

    /// <summary>
    /// The transport of a SIP client: a direct-IP line listens on its local address and port, any
    /// other line opens a transport to its registrar (or outbound proxy). The client's transport,
    /// contact and active state follow it.
    /// </summary>
    public class TransportManager : SIPUAManagerBase, ITransportManager
    {
        private readonly ISIPTransportLayer _transportLayer;
        private readonly ISIPTransportSelector _selector;
        private readonly ServerTransportRemover _remover;
        private readonly SIPClientNetworkInfo _networkInfo;
        private readonly PhoneLineConfiguration _config;
        private readonly bool _listens;
        private TransportInfo _transport;
        private bool _closed;

        /// <summary>Creates the manager and its transport.</summary>
        public TransportManager(SIPUAManagerBaseArgs args, SIPClientNetworkInfo networkInfo, PhoneLineConfiguration config)
            : base(args)
        {
            _transportLayer = args.Container.Resolve<ISIPTransportLayer>();
            _selector = args.Container.Resolve<ISIPTransportSelector>();
            _remover = args.Container.Resolve<IServerTransportRemover>() as ServerTransportRemover;
            _networkInfo = networkInfo;
            _config = config;
            _listens = !((ISIPConfiguration)config).UseOutboundProxyAddress;
            GetTransport();
        }

        /// <summary>Raised when the transport is made or changes.</summary>
        public event EventHandler<TransportInfo> TransportChanged;

        /// <summary>The transport; null while there is none.</summary>
        public TransportInfo TransportInfo => _transport;

        /// <summary>The transport, made when there is none; null if it cannot be made.</summary>
        public TransportInfo GetTransport()
        {
            lock (Sync)
            {
                if (_transport != null || _closed)
                {
                    return _transport;
                }
                TransportInfo transport = _listens ? Listen() : Connect();
                if (transport == null)
                {
                    return null;
                }
                _transport = transport;
                var info = (SIPUACInstanceInfo)Client.InstanceInfo;
                info.SetTransport(transport);
                var contact = new SIPAddress(Client.InstanceInfo.Identity.UserName, transport.LocalEndPoint.ToString());
                if (transport.Protocol != TransportType.Udp)
                {
                    contact.Parameters.Add(new SIPParam("transport", Transport.CreateTransport(transport.Protocol).Token.ToLowerInvariant()));
                }
                info.SetContact(contact);
                info.UpdateActiveState(true);
                if (!_listens)
                {
                    _remover?.Add(Client.InstanceInfo.UniqueID, transport);
                }
            }
            TransportChanged?.Invoke(this, _transport);
            return _transport;
        }

        private TransportInfo Listen()
        {
            string address = _networkInfo.LocalAddress;
            if (_config.LocalPort > 0)
            {
                if (!_transportLayer.ListenPort(address, _config.LocalPort, _networkInfo.TransportType))
                {
                    return null;
                }
                return new TransportInfo(IPEndPointResolver.CreateIPEndPoint(address, _config.LocalPort, false), _networkInfo.TransportType, new IPEndPoint(IPAddress.Any, 0));
            }
            IPEndPoint listened = _transportLayer.ListenPort(address, _networkInfo.TransportType);
            return listened == null ? null : new TransportInfo(listened, _networkInfo.TransportType, new IPEndPoint(IPAddress.Any, 0));
        }

        private TransportInfo Connect()
        {
            IPEndPoint remote = Account.GetRemoteEndPoint(_networkInfo.TransportType, _config.PreferIPv6);
            if (remote == null || _networkInfo.LocalAddress == null)
            {
                LogManager.LogWithCode(Logger, 70039);
                return null;
            }
            try
            {
                return _transportLayer.CreateAndConnectTransport(_networkInfo.LocalAddress, _config.LocalPort, _networkInfo.TransportType, remote, Account.DomainServerHost);
            }
            catch (VoIPException)
            {
                LogManager.LogWithCode(Logger, 70039);
                return null;
            }
        }

        /// <summary>
        /// A transport from the local end point to the remote one: a listened line sends from its
        /// listened port, any other from a new port.
        /// </summary>
        public TransportInfo GetTransportTo(IPEndPoint remoteEndPoint)
        {
            TransportInfo own = GetTransport();
            if (own == null)
            {
                return null;
            }
            if (remoteEndPoint.Equals(own.RemoteEndPoint))
            {
                return own;
            }
            try
            {
                return _listens
                    ? _transportLayer.CreateAndConnectTransport(_networkInfo.LocalAddress, own.LocalEndPoint.Port, own.Protocol, remoteEndPoint, remoteEndPoint.Address.ToString())
                    : _transportLayer.CreateAndConnectTransport(_networkInfo.LocalAddress, own.Protocol, remoteEndPoint, remoteEndPoint.Address.ToString());
            }
            catch (VoIPException)
            {
                return null;
            }
        }

        /// <summary>Sends CRLF CRLF to the remote end of the transport.</summary>
        public void SendCRLF()
        {
            TransportInfo transport = _transport;
            ITransport socket = transport == null ? null : _selector.GetTransport(transport);
            try
            {
                socket?.Send(new StringPacket("\r\n\r\n"), transport.RemoteEndPoint);
            }
            catch (Exception e) when (e is System.Net.Sockets.SocketException || e is ObjectDisposedException)
            {
                LogManager.LogWithCode(Logger, 70039);
            }
        }

        /// <summary>Drops the transport; the next request makes it again.</summary>
        public void Remove()
        {
            TransportInfo transport;
            lock (Sync)
            {
                transport = _transport;
                _transport = null;
            }
            if (transport == null)
            {
                return;
            }
            if (_listens)
            {
                _transportLayer.UnsubscribeListenPort(transport.LocalEndPoint.Address.ToString(), transport.LocalEndPoint.Port, transport.Protocol);
            }
            else if (_remover != null)
            {
                _remover.RemoveRegisterTransportInfo(Client.InstanceInfo.UniqueID);
            }
            else
            {
                _transportLayer.RemoveTransport(transport);
            }
        }

        /// <summary>Drops the transport for good.</summary>
        public void Close()
        {
            _closed = true;
            Remove();
        }

        /// <summary>A transport on the removed address is dropped.</summary>
        public void OnNetworkAddressRemoved(string address)
        {
            TransportInfo transport = _transport;
            if (transport != null && transport.LocalEndPoint.Address.ToString() == address)
            {
                Remove();
            }
        }
    }

    /// <summary>
    /// The transports the lines registered through, by line ID; removing one closes it in the
    /// transport layer.
    /// </summary>
    public class ServerTransportRemover : IServerTransportRemover
    {
        private readonly ConcurrentDictionary<string, TransportInfo> _transports = new ConcurrentDictionary<string, TransportInfo>();
        private readonly ISIPTransportLayer _transportLayer;

        /// <summary>Creates the remover over the transport layer of the container.</summary>
        public ServerTransportRemover(DependencyContainer container)
        {
            _transportLayer = container.Resolve<ISIPTransportLayer>();
        }

        /// <summary>Keeps the register transport of the line.</summary>
        public void Add(string lineID, TransportInfo transport)
        {
            _transports[lineID] = transport;
        }

        /// <summary>Closes and forgets the register transport of the line.</summary>
        public void RemoveRegisterTransportInfo(string lineID)
        {
            if (_transports.TryRemove(lineID, out TransportInfo transport))
            {
                _transportLayer.RemoveTransport(transport);
            }
        }
    }

    /// <summary>
    /// Registers a client with its registrar (RFC 3261 section 10): one Call-ID and From tag for
    /// all its REGISTERs, the expiry of the configuration (raised to the registrar's Min-Expires
    /// after a 423), re-registering RegisterBeforeExpires seconds before the granted expiry ends.
    /// </summary>
    public class RegisterManager : SIPUAManagerBase, IRegisterManager
    {
        private readonly PhoneLineConfiguration _config;
        private readonly ITransportManager _transport;
        private readonly string _callID = IDs.CreateCallID();
        private readonly string _fromTag = IDs.CreateFromTag();
        private readonly Timer _reRegisterTimer;
        private int _expires;
        private bool _closed;

        /// <summary>Creates the manager.</summary>
        public RegisterManager(SIPUAManagerBaseArgs args, PhoneLineConfiguration config, ITransportManager transportManager)
            : base(args)
        {
            _config = config;
            _transport = transportManager;
            _expires = config.ExpirationTime;
            RegInfo.DefaultExpirationTime = config.ExpirationTime;
            _reRegisterTimer = new Timer(_ => ReRegister());
        }

        /// <summary>Raised when the registration state changes.</summary>
        public event EventHandler<RegistrationStateChangedArgs> RegStateChanged;

        /// <summary>Raised when the client registered where it was not registered before.</summary>
        public event EventHandler NewRegister;

        /// <summary>The milliseconds a second of the re-register timer lasts (1000; less in tests).</summary>
        internal int SecondMilliseconds { get; set; } = 1000;

        private RegInfo RegInfo => Client.InstanceInfo.RegInfo;

        /// <summary>
        /// The seconds after a registration granted for the expiry when it is renewed: the given
        /// time before it ends, or half of it when the expiry is not longer than that time.
        /// </summary>
        public static int ReRegisterDelay(int expires, int registerBeforeExpires)
        {
            int delay = expires > registerBeforeExpires ? expires - registerBeforeExpires : expires / 2;
            return Math.Max(delay, 1);
        }

        /// <summary>Sends a REGISTER with the current expiry.</summary>
        public void SendRegisterRequest()
        {
            if (_expires <= 0)
            {
                LogManager.LogWithCode(Logger, 70041, _expires);
                return;
            }
            if (!RegInfo.IsRegistered)
            {
                SetState(RegState.RegistrationRequested, 0, null, RegError.NoError);
            }
            SendRegister(_expires);
        }

        /// <summary>Sends a REGISTER with expiry 0; false when not registered.</summary>
        public bool SendUnregisterRequest()
        {
            if (!RegInfo.IsRegistered)
            {
                return false;
            }
            _reRegisterTimer.Change(Timeout.Infinite, Timeout.Infinite);
            SetState(RegState.UnregRequested, 0, null, RegError.NoError);
            SendRegister(0);
            return true;
        }

        /// <summary>Stops re-registering (the client closed its transport before).</summary>
        public void Close()
        {
            _closed = true;
            _reRegisterTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private void ReRegister()
        {
            if (_closed || !RegInfo.IsRegistered)
            {
                return;
            }
            LogManager.LogWithCode(Logger, 70043);
            SendRegister(_expires);
        }

        private void SendRegister(int expires)
        {
            TransportInfo transport = _transport.GetTransport();
            if (transport == null)
            {
                SetState(RegState.Error, 0, "Cannot connect to the registrar", RegError.ConnectionError);
                return;
            }
            var registrar = new SIPAddress(null, null, Account.GetSIPHostPort(transport.Protocol));
            Request register = CreateRequest(Method.CreateMethod(MethodType.Register), Client.InstanceInfo.Identity, transport, _callID, _fromTag, requestUri: registrar);
            register.AddHeader(new ValueHeader(HeaderType.Expires, expires.ToString()));
            Send(register, (request, response) => OnResponse(expires, response), (request, error) => OnError(error));
        }

        private void OnResponse(int expires, Response response)
        {
            int code = response.StatusLine.StatusCode;
            string reason = response.StatusLine.ReasonPhrase;
            if (code >= 200 && code < 300)
            {
                if (expires == 0)
                {
                    SetState(RegState.NotRegistered, code, reason, RegError.NoError);
                    return;
                }
                int granted = GrantedExpires(response, expires);
                bool wasRegistered = RegInfo.IsRegistered;
                RegInfo.UpdateExpires(granted);
                int delay = ReRegisterDelay(granted, _config.RegisterBeforeExpires);
                LogManager.LogWithCode(Logger, 70042, delay);
                if (!_closed)
                {
                    _reRegisterTimer.Change((long)delay * SecondMilliseconds, Timeout.Infinite);
                }
                if (!wasRegistered)
                {
                    SetState(RegState.RegistrationSucceeded, code, reason, RegError.NoError);
                    NewRegister?.Invoke(this, EventArgs.Empty);
                }
                return;
            }
            if (code == (int)ResponseCodes.IntervalTooBrief && expires > 0)
            {
                int minExpires = int.TryParse((response.GetHeader(HeaderType.MinExpires) as ValueHeader)?.Value?.Trim(), out int value) ? value : 0;
                LogManager.LogWithCode(Logger, 70040, minExpires);
                RegInfo.ServerMinExpires = minExpires;
                if (minExpires > expires)
                {
                    _expires = minExpires;
                    SendRegister(minExpires);
                    return;
                }
            }
            RegError error = code == 401 || code == 407 || code == 403 ? RegError.AuthenticationError : RegError.RegistrarError;
            SetState(RegState.Error, code, reason, error);
        }

        private void OnError(TransactionErrorInfo error)
        {
            int code = error == TransactionErrorInfo.TIMEOUT ? (int)ResponseCodes.RequestTimeout : 0;
            SetState(RegState.Error, code, error.ToString(), RegError.ConnectionError);
        }

        /// <summary>
        /// The expiry the registrar granted: the expires of the client's own Contact in the
        /// answer, else the Expires header, else the one asked for.
        /// </summary>
        private int GrantedExpires(Response response, int requested)
        {
            SIPAddress own = Client.InstanceInfo.Contact;
            foreach (Contact contact in response.Headers.OfType<Contact>())
            {
                foreach (ContactParam param in contact.ContactParam)
                {
                    string value = param.Params.FirstOrDefault(p => string.Equals(p.Name, "expires", StringComparison.OrdinalIgnoreCase))?.Value;
                    if (value != null && (own == null || param.AddrSpec.ToSIPAddress().ContactCompare(own)) && int.TryParse(value, out int granted))
                    {
                        return granted;
                    }
                }
            }
            return int.TryParse((response.GetHeader(HeaderType.Expires) as ValueHeader)?.Value?.Trim(), out int expires) ? expires : requested;
        }

        private void SetState(RegState state, int statusCode, string reason, RegError error)
        {
            RegState previous = RegInfo.State;
            RegInfo.Error = error;
            RegInfo.StatusCode = statusCode;
            RegInfo.ReasonPhrase = reason ?? string.Empty;
            RegInfo.UpdateRegState(state);
            if (error == RegError.NoError)
            {
                LogManager.LogWithCode(Logger, 70048, state, statusCode);
            }
            else
            {
                LogManager.LogWithCode(Logger, 70049, state, error, reason);
            }
            RegStateChanged?.Invoke(this, new RegistrationStateChangedArgs(previous, state, statusCode, reason, error));
        }
    }

    /// <summary>
    /// The registration of a line that does not register: registering only marks it as
    /// available (no REGISTER is sent), unregistering takes that back.
    /// </summary>
    public class NoRegisterManager : SIPUAManagerBase, IRegisterManager
    {
        private readonly ITransportManager _transport;

        /// <summary>Creates the manager.</summary>
        public NoRegisterManager(SIPUAManagerBaseArgs args, ITransportManager transportManager)
            : base(args)
        {
            _transport = transportManager;
        }

        /// <summary>Raised when the state changes.</summary>
        public event EventHandler<RegistrationStateChangedArgs> RegStateChanged;

        /// <summary>Raised when the line becomes available.</summary>
        public event EventHandler NewRegister;

        /// <summary>Marks the line available when its transport is there.</summary>
        public void SendRegisterRequest()
        {
            RegInfo info = Client.InstanceInfo.RegInfo;
            if (info.IsRegistered)
            {
                return;
            }
            bool ready = _transport.GetTransport() != null;
            SetState(ready ? RegState.RegistrationSucceeded : RegState.Error, ready ? RegError.NoError : RegError.ConnectionError);
            if (ready)
            {
                NewRegister?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Marks the line not available; false when it was not.</summary>
        public bool SendUnregisterRequest()
        {
            if (!Client.InstanceInfo.RegInfo.IsRegistered)
            {
                return false;
            }
            SetState(RegState.NotRegistered, RegError.NoError);
            return true;
        }

        /// <summary>Nothing to stop.</summary>
        public void Close()
        {
        }

        private void SetState(RegState state, RegError error)
        {
            RegInfo info = Client.InstanceInfo.RegInfo;
            RegState previous = info.State;
            info.RegistrationRequired = false;
            info.Error = error;
            info.UpdateRegState(state);
            RegStateChanged?.Invoke(this, new RegistrationStateChangedArgs(previous, state, 0, null, error));
        }
    }

    /// <summary>
    /// OPTIONS of a client: an incoming one is answered 200 with the allowed methods; one is
    /// sent to the registrar on request (keep-alive).
    /// </summary>
    public class OptionsManager : SIPUAManagerBase, IOptionsManager
    {
        /// <summary>Creates the manager.</summary>
        public OptionsManager(SIPUAManagerBaseArgs args)
            : base(args)
        {
        }

        /// <summary>Answers 200 with Allow and Accept.</summary>
        public void OnOptionsReceived(Request request)
        {
            Response ok = UserAgentLayer.CreateResponse(request, ResponseCodes.OK);
            ok.AddHeader(new ValueHeader(HeaderType.Allow, string.Join(", ", SIPUserAgentLayer.AllowedMethods)));
            ok.AddHeader(new ValueHeader(HeaderType.Accept, "text/plain"));
            UserAgentLayer.SendResponse(ok);
        }

        /// <summary>Sends an OPTIONS to the registrar on the client's transport.</summary>
        public void SendOptionsRequest()
        {
            TransportInfo transport = Client.Transport.GetTransport();
            if (transport == null)
            {
                return;
            }
            LogManager.LogWithCode(Logger, 70050);
            var server = new SIPAddress(null, null, Account.GetSIPHostPort(transport.Protocol));
            Send(CreateRequest(Method.CreateMethod(MethodType.Options), server, transport), null, null);
        }
    }

    /// <summary>
    /// Instant messages of a client (RFC 3428): sent through the registrar, or straight to an
    /// end point; received ones are answered 200 and raised.
    /// </summary>
    public class InstantMessageManager : SIPUAManagerBase, IInstantMessageManager
    {
        /// <summary>Creates the manager.</summary>
        public InstantMessageManager(SIPUAManagerBaseArgs args)
            : base(args)
        {
        }

        /// <summary>Raised when the final answer to a sent message arrives (or none comes).</summary>
        public event EventHandler<SIPInstantMessageResult> ResponseReceived;

        /// <summary>Raised when a message arrives.</summary>
        public event EventHandler<InstantMessage> MessageReceived;

        /// <summary>
        /// Sends the message to its recipient: through the registrar, or, for a direct-IP line,
        /// straight to the recipient's host.
        /// </summary>
        public bool SendMessage(InstantMessage message)
        {
            TransportInfo own = Client.Transport.GetTransport();
            if (own == null)
            {
                return false;
            }
            SIPAddress recipient = ToRecipient(message.Recipient, Account.GetSIPHostPort(own.Protocol));
            return Send(message, recipient, TransportTo(recipient));
        }

        /// <summary>Sends the message straight to the end point ("host:port").</summary>
        public bool SendDirectIPMessage(InstantMessage message, string remoteEndPoint)
        {
            OzTuple<string, int> hostPort = IPHelper.SplitAddress(remoteEndPoint, 5060);
            TransportInfo own = Client.Transport.GetTransport();
            IPEndPoint remote = own == null ? null : IPEndPointResolver.CreateIPEndPoint(hostPort.Item1, hostPort.Item2, own.Protocol, false);
            if (remote == null)
            {
                return false;
            }
            SIPAddress recipient = ToRecipient(message.Recipient, remoteEndPoint);
            recipient = new SIPAddress(recipient.DisplayName, recipient.UserName, remote.ToString());
            return Send(message, recipient, Client.Transport.GetTransportTo(remote));
        }

        private bool Send(InstantMessage message, SIPAddress recipient, TransportInfo transport)
        {
            if (transport == null)
            {
                return false;
            }
            LogManager.LogWithCode(Logger, 70052, message.ID, message.Sender, recipient, message.Content, message.ContentType);
            Request request = CreateRequest(new Method("MESSAGE"), recipient, transport, body: message.Content, contentType: message.ContentType);
            Send(request, (r, response) => OnResult(message, response.StatusLine.StatusCode, response.StatusLine.ReasonPhrase),
                (r, error) => OnResult(message, (int)ResponseCodes.RequestTimeout, error.ToString()));
            return true;
        }

        private void OnResult(InstantMessage message, int statusCode, string reason)
        {
            if (statusCode >= 300)
            {
                LogManager.LogWithCode(Logger, 70054, message.ID, statusCode, reason);
            }
            ResponseReceived?.Invoke(this, new SIPInstantMessageResult(message, statusCode, reason));
        }

        /// <summary>Answers 200 and raises MessageReceived.</summary>
        public void OnMessageReceived(Request request)
        {
            UserAgentLayer.SendResponse(UserAgentLayer.CreateResponse(request, ResponseCodes.OK));
            InstantMessage message = InstantMessage.FromRequest(request);
            LogManager.LogWithCode(Logger, 70053, request.From.ToSIPAddress(), request.Body, message.ContentType);
            MessageReceived?.Invoke(this, message);
        }
    }

    /// <summary>
    /// Notifications of a client: a NOTIFY is answered 200 (a message-summary one is logged).
    /// </summary>
    public class SubscribeManager : SIPUAManagerBase, ISubscribeManager
    {
        /// <summary>Creates the manager; it receives the client's NOTIFY requests.</summary>
        public SubscribeManager(SIPUAManagerBaseArgs args)
            : base(args)
        {
            args.Client.OwnContainer.AddDependency<ISubscribeReceiver>(() => this, true);
        }

        /// <summary>Answers 200.</summary>
        public void OnNotifyReceived(Request request)
        {
            string package = (request.Headers.OfType<AbstractExtensionHeader>().FirstOrDefault(h => string.Equals(h.Name, "Event", StringComparison.OrdinalIgnoreCase)) as ExtensionHeader)?.Value;
            if (package != null && package.Trim().StartsWith("message-summary", StringComparison.OrdinalIgnoreCase))
            {
                LogManager.LogWithCode(Logger, 70055);
            }
            UserAgentLayer.SendResponse(UserAgentLayer.CreateResponse(request, ResponseCodes.OK));
        }
    }

    /// <summary>The subscriptions of a phone line over its client's subscribe manager.</summary>
    public class SIPSubscriptionManager : ISIPSubscriptionManager
    {
        private readonly ISubscribeManager _subscribeManager;
        private readonly PhoneLine _line;

        /// <summary>Creates the manager of the line.</summary>
        public SIPSubscriptionManager(ISubscribeManager subscribeManager, PhoneLine line)
        {
            _subscribeManager = subscribeManager;
            _line = line;
        }
    }

    /// <summary>
    /// Keep-alive of a registered client: on each interval an OPTIONS to the registrar or CRLF
    /// CRLF on the transport, as the mode says.
    /// </summary>
    public class KeepAliveManager : SIPUAManagerBase, IKeepAliveManager
    {
        private readonly IRegisterManager _register;
        private readonly IOptionsManager _options;
        private readonly Timer _timer;
        private KeepAliveMode _mode;
        private int _interval;
        private int _secondMilliseconds = 1000;

        /// <summary>Creates the manager with the mode and interval of the configuration.</summary>
        public KeepAliveManager(SIPUAManagerBaseArgs args, PhoneLineConfiguration config, IRegisterManager register, IOptionsManager options)
            : base(args)
        {
            _register = register;
            _options = options;
            _mode = config.KeepAliveMode;
            _interval = config.KeepAliveInterval;
            _timer = new Timer(_ => Tick());
            Restart();
        }

        /// <summary>The milliseconds a second of the interval lasts (1000; less in tests).</summary>
        internal int SecondMilliseconds
        {
            get { return _secondMilliseconds; }
            set
            {
                _secondMilliseconds = value;
                Restart();
            }
        }

        /// <summary>Sets the mode (the timer starts again).</summary>
        public bool SetKeepAliveMode(KeepAliveMode mode)
        {
            _mode = mode;
            LogManager.LogWithCode(Logger, 70045, mode);
            Restart();
            return true;
        }

        /// <summary>Sets the interval in seconds; false for a value below 1.</summary>
        public bool SetKeepAliveInterval(int value)
        {
            if (value < 1)
            {
                LogManager.LogWithCode(Logger, 70046, value);
                return false;
            }
            _interval = value;
            LogManager.LogWithCode(Logger, 70047, value);
            Restart();
            return true;
        }

        /// <summary>Stops the timer.</summary>
        public void Close()
        {
            _timer.Dispose();
        }

        private void Restart()
        {
            long period = _mode == KeepAliveMode.NONE ? Timeout.Infinite : (long)_interval * _secondMilliseconds;
            try
            {
                _timer?.Change(period, period);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Tick()
        {
            KeepAliveMode mode = _mode;
            if (mode == KeepAliveMode.NONE || !Client.InstanceInfo.RegInfo.IsRegistered)
            {
                return;
            }
            LogManager.LogWithCode(Logger, 70044, mode, _interval);
            if (mode == KeepAliveMode.OPTIONS)
            {
                _options.SendOptionsRequest();
            }
            else
            {
                Client.Transport.SendCRLF();
            }
        }
    }
}
