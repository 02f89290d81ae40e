using System;
using System.Net;
using Ozeki.Common;
using Ozeki.Network;
using Ozeki.Media;
using System.Text;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Represents a SIP call, offering control over call actions such as invite, bye, cancel, transfer,
    /// in-dialog messages and info requests. This class is the central component for SIP call management.
    /// </summary>
    public class SIPCall : BaseAbstractCall, IBaseSIPCall, ICallIdentifier, IInternalSIPCall
    {
        /// <summary>
        /// Set only by the incoming and outgoing call constructors, which chain to the shared
        /// constructor first, so it stays null until the chained constructor finishes.
        /// </summary>
        private readonly string _constuctionLabel;
        private DialogID _dialogID;
        private readonly DependencyContainer _ownContainer;
        private readonly ScheduledInviteManager _inviteManager;
        private readonly ScheduledReferManager _referManager;
        public string Nonce { get;set;}
        public event EventHandler DialogIDChanged;

        /// <summary>
        /// The pending SIP dialog identifier.
        /// </summary>
        public PendingDialogID PendingDialogID { get; set; }

        /// <summary>
        /// The SIP dialog identifier.
        /// </summary>
        public DialogID DialogID
        {
            get
            {
                return _dialogID;
            }
            set
            {
                // Handlers run on the setter's thread without taking Sync, so they must not assume
                // the call lock is held.
                _dialogID = value;
                var handler = DialogIDChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }

        public SIPCallBasicInfo BasicInfo { get; private set; }

        /// <summary>
        /// The SIP transaction ID of the initial INVITE that created this call.
        /// </summary>
        public TransactionID InitialInviteTransactionID { get; set; }

        public ILog Logger { get; private set; }

        public Object Sync { get; private set; }
        public string UserID { get; private set; }
        public DependencyContainer DependencyContainer { get; private set; }
        public CallRequestScheduler CallRequestScheduler { get; private set; }
        public CallRequestTaskContainer RequestContainer { get; private set; }
        public SIPCallRequestTaskContainer SIPRequestContainer { get; private set; }
        public CallEventQueue EventQueue { get; private set; }
        private readonly IPublicAddressResolver _publicAddressResolver;

        /// <summary>
        /// The value of the Contact header field in the responses or requests that manages this call. Creates a SIP Address from the local endpoint information.
        /// </summary>
        public SIPAddress CreateLocalContact(string ownerID)
        {
            // The Contact defaults to the local socket endpoint and is replaced only when NAT is
            // in use and a public address resolves.
            var localEP = BasicInfo.TransportInfo.LocalEndPoint;
            var ipPort = localEP.ToString();

            if (BasicInfo.SIPNatConfig.UseNat)
            {
                var remoteEP = BasicInfo.TransportInfo.RemoteEndPoint;
                // A null result leaves the local endpoint in the Contact, so an unresolved public
                // address falls back quietly.
                var publicIP = _publicAddressResolver.GetPublicIP(localEP.Address.ToString(), remoteEP.Address.ToString(), BasicInfo.SIPNatConfig);
                if (publicIP != null)
                {
                    // A bare IPv6 literal must be bracketed before a port is appended; for example
                    // 2001:db8::1 becomes [2001:db8::1]:5060.
                    if (publicIP.Contains(":") && !publicIP.StartsWith("["))
                        publicIP = "[" + publicIP + "]";
                    // The local port is kept even with a public IP, which assumes the NAT keeps
                    // the port mapping.
                    ipPort = $"{publicIP}:{localEP.Port}";
                }
            }
            var localContact = new SIPAddress(BasicInfo.Owner.InstanceInfo.Identity.UserName, ipPort);

            // UDP is the implicit default, so a transport parameter is added only for other
            // protocols.
            if (BasicInfo.TransportInfo.Protocol != TransportType.Udp)
            {
                var transport = Transport.CreateTransport(BasicInfo.TransportInfo.Protocol);
                localContact.Parameters.Add(new SIPParam("transport", transport.Token));
            }

            return localContact;
        }

        /// <summary>
        /// Converts the incoming message's headers to InviteArgs
        /// </summary>
        public InviteArgs ConvertInviteHeaders(InviteHeaders headers)
        {
            var owner = BasicInfo.Owner;
            // The owner's mapper produces the args, and the SIP info attached to them uses the
            // owner's NAT config, not this call's SDP NAT config.
            var inboundArgs = owner.InboundCallHeaderMapper.Convert(headers);
            inboundArgs.OtherPartySIPInfo = new UserSIPInfo()
            {
                Info = BasicInfo,
                SDPNatConfig = owner.BaseConfig.NatConfig
            };
            return inboundArgs;
        }

        /// <summary>
        /// Starts the call by indicating the beginning of the call to the invite manager
        /// </summary>
        /// <returns>Always true</returns>
        public override bool Start()
        {
            // Always reports success; any failure of the invite surfaces later through call state.
            _inviteManager.OnBeginCallIndication();
            return true;
        }

        /// <summary>
        /// Gets the user's current SIP identification data
        /// </summary>
        public override UserSIPInfo GetSIPInfo()
        {
            return new UserSIPInfo
            {
                Info = BasicInfo,
                SDPNatConfig = BasicInfo.SDPNatConfig
            };
        }

        /// <summary>
        /// Updates the Media Description. Detects NAT configuration information from the provided Media Description.
        /// </summary>
        /// <param name="mediaDescription">the media description</param>
        public override void UpdateMediaDescription(MediaDescription mediaDescription)
        {
            // The base class is updated even for a null description, and only the NAT detection
            // below is skipped.
            base.UpdateMediaDescription(mediaDescription);

            if (mediaDescription == null)
                return;

            // Get the local and remote IP addresses from the transport info
            var localIP = BasicInfo.TransportInfo.LocalEndPoint.Address.ToString();
            // An empty remote IP is passed on when there is no remote endpoint, so NAT detection
            // must accept an empty string.
            var remoteIP = string.Empty;
            if (BasicInfo.TransportInfo.RemoteEndPoint != null)
                remoteIP = BasicInfo.TransportInfo.RemoteEndPoint.Address.ToString();

            // Get the media address from the media description
            var channelRemoteAddress = mediaDescription.GetChannelRemoteAddress(0);

            // Only the first channel's remote address is used for SDP NAT detection.
            BasicInfo.SDPNatConfig = LocalChannelHelper.DetectNatConfiguration(localIP, remoteIP, channelRemoteAddress, BasicInfo.SIPNatConfig);
        }

        /// <summary>
        /// Closes the call and clears its pending requests and events
        /// </summary>
        public void Close()
        {
            // Unsubscribing first stops a later ended state from calling Close again.
            this.CallStateManager.CallStateChanged -= CallStateManager_CallStateChanged;

            _inviteManager.Close();
            _referManager.Close();
            CallRequestScheduler.Close();
            SIPRequestContainer.Clear();
            RequestContainer.Clear();
            EventQueue.Clear();
            
            // Close can be reached from the state-change handler and also directly, and nothing
            // here prevents a second run.
            LogManager.LogWithCode(Logger, 70021);
        }

        /// <summary>
        /// Called when a transaction error occurs, like an expired request timer.
        /// </summary>
        /// <param name="request">The request of the failed transaction.</param>
        public void OnTransactionError(Request request)
        {
            // Only INVITE, BYE and CANCEL timeouts fail the whole call; other methods leave call
            // state alone.
            if (request.RequestLine.Method.Type == MethodType.Invite || request.RequestLine.Method.Type == MethodType.Bye || request.RequestLine.Method.Type == MethodType.Cancel)
            {
                CallStateManager.SetCallError(CallError.RequestTimedOut, 0, request.RequestLine.Method.Token + " timed out", true);
            }

            // REFER is matched by token rather than method type, and its timeout marks the
            // transfer as failed without ending the call.
            if(request.RequestLine.Method.Token == "REFER")
            {
                _referManager.OnTransferStateChanged(new TransferStateChangedEventArgs(TransferState.Failed));
            }
        }

        public void OnOutgoingRequestAuthenticated(AuthRequestEventArgs e)
        {
            // The stored initial transaction ID and the pending request must change together, so
            // both are updated under Sync.
            lock (Sync)
            {
                // After authentication the initial INVITE is the re-sent authed request, so its
                // transaction ID replaces the first one.
                InitialInviteTransactionID = TransactionID.GetTransactionID(e.AuthedRequest);

                SIPRequestContainer.Replace(e.OriginalRequest, e.AuthedRequest);
            }
        }

        public void SetDialog(ISIPDialog dialog)
        {
            BasicInfo.Dialog = dialog;
        }

        public void OnTransactionTerminated(Request request, TransactionTermination transactionTermination)
        {
            // Upper-cased so the IDs built below match IDs stored with upper-case method tokens.
            string requestMethod = request.CSeq.Method.Token.ToUpper();

            lock (Sync)
            {
                //we store the calls' requests with sendRequest value of true
                //if the passed request is the same, we need to remove it
                var id = new CallRequestTaskID(requestMethod, request.CSeq.Value, request.CallID.Value, true);
                SIPRequestContainer.RemoveRequest(id);
                //we store the calls' requests with sendRequest value of false too
                id = new CallRequestTaskID(requestMethod, request.CSeq.Value, request.CallID.Value, false);
                SIPRequestContainer.RemoveRequest(id);
            }
        }

        public void OnErrorOccurred(CallError error, string reason)
        {
            // The error code is also passed as the numeric reason code.
            CallStateManager.SetCallError(error, (int)error, reason, true);
        }

        private void CallStateManager_CallStateChanged(object sender, CallStateChangedArgs e)
        {
            // Close runs before subscribers are told, so listeners already see a closed call on
            // the ended state.
            if (CallStateEx.IsCallEnded(e.State))
                Close();

            OnCallStateChanged(e);
        }

        /// <summary>
        /// Gets the SIP manager component.
        /// </summary>
        /// <typeparam name="T">the interface type name of the component.</typeparam>
        public T GetManager<T>() where T : class
        {
            // A failed resolve is swallowed and returns null, so callers must null-check the
            // manager.
            try
            {
                return _ownContainer.Resolve<T>();
            }
            catch (Exception)
            {

            }
            return default(T);
        }

        public INatConfiguration DetectNatConfiguration()
        {
            // NAT traversal is always off for IPv6 local endpoints.
            if (BasicInfo.TransportInfo.LocalEndPoint.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                return new NatConfiguration(NatTraversalMethod.None);
            var conf = BasicInfo.Owner.BaseConfig.NatConfig;
            if (conf == null)
                return new NatConfiguration(NatTraversalMethod.None);

            // With auto-detect off, the configured method is used unchanged even on the local
            // subnet.
            if (!conf.AutoDetect)
                return conf;

            var localIP = BasicInfo.TransportInfo.LocalEndPoint.Address;
            // Reached only with auto-detect on, and it needs a remote endpoint, unlike
            // UpdateMediaDescription.
            var remoteIP = BasicInfo.TransportInfo.RemoteEndPoint.Address;
            // Peers on the same subnet need no traversal, so auto-detect turns it off for them.
            if (localIP.IsInSameSubnet(remoteIP))
                return new NatConfiguration(NatTraversalMethod.None);

            return conf;
        }

        /// <summary>
        /// Returns the owner, the direction of the call and the call ID.
        /// </summary>
        public override string ToString()
        {
            var result = new StringBuilder();
            result.Append(Owner.ToString());
            result.Append("; " + _constuctionLabel);
            result.Append("; ID:" + CallID);
            return result.ToString();
        }

        /// <summary>
        /// Shared setup for incoming and outgoing calls. The order matters: SIP NAT config must be
        /// detected before UpdateMediaDescription reads it, and the managers are built last because
        /// they take this call.
        /// </summary>
        public SIPCall(IExtensionBase owner, SIPCallBasicInfo basicInfo, MediaDescription md, DependencyContainer container)
        {
            var logger = LogManager.GetLogger("SIP.Call." + SIPLogSource.GetCompactCallID(basicInfo.CallID));

            CallID = basicInfo.CallID;
            IsIncoming = basicInfo.IsIncoming;
            Owner = owner;
            CallStateManager = new CallStateManager(logger);
            // Subscribed before the managers exist, so a state change during construction would
            // meet null managers in Close.
            CallStateManager.CallStateChanged += CallStateManager_CallStateChanged;
            _publicAddressResolver = container.Resolve<IPublicAddressResolver>();

            _ownContainer = new DependencyContainer();

            UserID = basicInfo.Owner.InstanceInfo.Identity.UserName;
            BasicInfo = basicInfo;
            DependencyContainer = container;
            Logger = logger;
            EventQueue = new CallEventQueue(logger.Name);
            RequestContainer = new CallRequestTaskContainer();
            SIPRequestContainer = new SIPCallRequestTaskContainer();
            CallRequestScheduler = new CallRequestScheduler(logger.Name, RequestContainer);
            Sync = new object();
            BasicInfo.SIPNatConfig = DetectNatConfiguration();

            UpdateMediaDescription(md);
            _inviteManager = new ScheduledInviteManager(this, this);
            // The managers are registered as lazy factories, so GetManager returns these same
            // instances.
            _ownContainer.AddDependency<ISIPInviteReceiver>(() => _inviteManager, true);
            _ownContainer.AddDependency<IInviteReceiver>(() => _inviteManager, true);
            _ownContainer.AddDependency<IAckReceiver>(() => _inviteManager, true);
            Invite = _inviteManager;

            Bye = new ByeManager(this);
            _ownContainer.AddDependency<IByeReceiver>(() => Bye, true);

            Cancel = new CancelManager(this);
            _ownContainer.AddDependency<ICancelReceiver>(() => Cancel, true);

            _referManager = new ScheduledReferManager(this);
            Transfer = _referManager;
            _ownContainer.AddDependency<ISIPReferReceiver>(() => _referManager, true);

            var message = new InDialogInstantMessageManager(this);
            Message = message;
            _ownContainer.AddDependency<IInstantMessageReceiver>(() => message, true);

            var info = new InfoManager(this);
            Info = info;
            _ownContainer.AddDependency<IInfoReceiver>(() => info, true);
        }

        /// <summary>
        /// Incoming call. A SIP call object created from the headers of an inbound INVITE. Provides the interface for the management of the call.
        /// </summary>
        public SIPCall(IExtensionBase owner, DialogID dialogID,
            SIPCallBasicInfo callBasicInfo, InviteHeaders headers, DependencyContainer container)
            : this(owner, callBasicInfo, headers.MediaDescription, container)
        {
            _constuctionLabel = "Incoming call";
            var inboundArgs = ConvertInviteHeaders(headers);
            // Setting DialogID raises DialogIDChanged while the incoming call is still being
            // built.
            DialogID = dialogID;
            // An incoming call is the UAS side, so its pending ID comes from the known dialog ID.
            PendingDialogID = PendingDialogIDEx.AsUASPendingDialogID(DialogID);
            DialInfo = Ozeki.VoIP.ExDialInfo.ToDialInfo(inboundArgs.DialInfo);
            _inviteManager.SetIncomingCallArgs(inboundArgs);
            CallerIDAsCaller = inboundArgs.DialInfo.CallerID;
        }         

        /// <summary>
        /// Outgoing call. A SIP call object created for an outbound dial. Provides the interface for the management of the call.
        /// </summary>
        public SIPCall(IExtensionBase owner, PendingDialogID pDialogID,
            SIPCallBasicInfo callBasicInfo, DialInfo dialInfo, DependencyContainer container)
            : this(owner, callBasicInfo, null, container)
        {
            _constuctionLabel = "Outgoing call";
            PendingDialogID = pDialogID;
            DialInfo = dialInfo;
            CallerIDAsCaller = callBasicInfo.Owner.InstanceInfo.Identity.UserName;
            // Outgoing calls have no remote SDP yet, so SDP NAT config starts as the SIP NAT
            // config.
            BasicInfo.SDPNatConfig = BasicInfo.SIPNatConfig;
        }
    }
}
