using System;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Builds the PBX side: the softphone composition's services and layers, a SIP line the PBX
    /// listens on, the configurator, the extensions with the routing history, the sessions, and the
    /// call manager. Each call that comes in on the line is routed by <see cref="CallManager"/>;
    /// the PBX calls its SIP extensions from the same line and relays the media of the two legs.
    /// </summary>
    public class PBXComposition
    {
        /// <summary>Builds the PBX listening on the address and SIP port; media and client transports take ports from the range.</summary>
        public PBXComposition(string address, int sipPort, int minPort, int maxPort)
        {
            SoftPhone = new SoftPhoneComposition(minPort, maxPort);
            var container = SoftPhone.Container;
            Configurator = new Configurator();
            container.AddDependency<IConfigurator>(() => Configurator, true);
            container.AddDependency(() => new ListenPortConfigContainer(), true);
            container.AddDependency(() => new RoutingHistory(), true);
            container.AddDependency(() => new ExtensionContainer(container.Resolve<RoutingHistory>()), true);
            container.AddDependency<IRoutingContainer>(() => container.Resolve<ExtensionContainer>(), true);
            container.AddDependency<IExtensionFactory>(() => new SIPExtensionFactory(container.Resolve<ExtensionContainer>()), true);
            container.AddDependency<ISessionContainerPbx>(() => new SessionContainer(), true);
            container.AddDependency(() => new SessionFactory(container.Resolve<ISessionContainerPbx>()), true);
            container.AddDependency<ICallManagerExtensions>(() => new CallManagerExtensions(), true);
            container.AddDependency(() => new SessionCallContainer(), true);
            Line = SoftPhone.PhoneLineFactory.CreateDirectIPPhoneLine(new DirectIPPhoneLineConfig(address, sipPort));
            container.AddDependency<IPBXOutgoingCallFactory>(() => new PBXCallFactory(Line), true);
            Extensions = container.Resolve<ExtensionContainer>();
            ExtensionFactory = container.Resolve<IExtensionFactory>();
            CallManagerExtensions = container.Resolve<ICallManagerExtensions>();
            CallManager = new CallManager(container);
            // Queries the public addresses again whenever the NAT settings or the listened end points change.
            PublicAddresses = new PublicAddressContainer(container);
            // Publishes the listened end points (the line's among them) and keeps them in step with address changes.
            NetworkChangeHandler = new PBXNetworkChangeHandler(container);
            Line.IncomingCall += Line_IncomingCall;
        }

        /// <summary>The services and layers.</summary>
        public SoftPhoneComposition SoftPhone { get; private set; }

        /// <summary>The line the PBX takes and makes its calls on.</summary>
        public AbstractPhoneLine Line { get; private set; }

        /// <summary>The PBX's settings (also the call-limit settings of the licence extension).</summary>
        public Configurator Configurator { get; private set; }

        /// <summary>The extensions calls are routed to.</summary>
        public ExtensionContainer Extensions { get; private set; }

        /// <summary>Creates the SIP extensions and adds them to <see cref="Extensions"/>.</summary>
        public IExtensionFactory ExtensionFactory { get; private set; }

        /// <summary>The call filter, status checker and transfer filter.</summary>
        public ICallManagerExtensions CallManagerExtensions { get; private set; }

        /// <summary>Routes the calls and holds their sessions.</summary>
        public CallManager CallManager { get; private set; }

        /// <summary>Keeps the public addresses of the listened end points up to date.</summary>
        public PublicAddressContainer PublicAddresses { get; private set; }

        /// <summary>Listens on new addresses, lets removed ones go, and publishes <see cref="IConfigurator.ListenedEndpoints"/>.</summary>
        public PBXNetworkChangeHandler NetworkChangeHandler { get; private set; }

        private void Line_IncomingCall(object sender, IncomingCallEventArgs e)
        {
            var call = (PhoneCall)e.Item;
            string user = call.OtherParty?.UserName;
            IExtensionBase owner = Extensions.GetExtension(user) ?? Line;
            CallManager.RouteCall(call.Manager.CreateSIPCall(call, owner, call.DialInfo));
        }

        /// <summary>Stops the public address queries and closes the PBX's transports.</summary>
        public void Close()
        {
            PublicAddresses.Dispose();
            SoftPhone.Close();
        }
    }

    /// <summary>
    /// A SIP phone the PBX calls at its address (a direct-IP client).
    /// </summary>
    public class SIPClientExtension : ISIPClientExtension
    {
        /// <summary>Creates the extension of the client at the contact address.</summary>
        public SIPClientExtension(string extensionID, SIPAddress contact)
        {
            ExtensionID = extensionID;
            InstanceInfo = new SIPUAInstanceInfo(contact, null);
        }

        /// <inheritdoc />
        public string ExtensionID { get; private set; }

        /// <inheritdoc />
        public string Type => "SIPClient";

        /// <summary>The client's address as the PBX knows it: where it is called.</summary>
        public SIPUAInstanceInfo InstanceInfo { get; private set; }

        /// <summary>Nothing to prepare: the PBX calls the client by SIP.</summary>
        public void OnCalled(ISessionCall callee, ISessionCall caller)
        {
        }

        /// <summary>Drops the message.</summary>
        public void OnMessageReceived(Message message)
        {
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return ExtensionID;
        }
    }

    /// <summary>
    /// Makes the PBX's outgoing legs: SIP calls from the PBX's line (<see cref="SIPCall"/>), and calls to its own extensions.
    /// </summary>
    public class PBXCallFactory : IPBXOutgoingCallFactory
    {
        private readonly AbstractPhoneLine _line;

        /// <summary>Creates the factory of the line.</summary>
        public PBXCallFactory(AbstractPhoneLine line)
        {
            _line = line;
        }

        /// <inheritdoc />
        public IPBXCall CreateOutgoingServerCall(IExtensionBase extension, DialParameters dialParameters)
        {
            return new PBXServerCall(extension, dialParameters);
        }

        /// <summary>A call from the PBX's line to the client's address, naming the dialed info's caller (null when the client has none).</summary>
        public ISessionCall CreateOutgoingSIPCall(IPBXSIPClient client, DialParameters dialParameters)
        {
            var contact = client.InstanceInfo?.Identity;
            if (contact == null)
                return null;
            var call = (PhoneCall)_line.Dial(contact.UserName + "@" + contact.Address);
            call.CallerID = dialParameters.DialInfo?.CallerID;
            return call.Manager.CreateSIPCall(call, client, dialParameters.DialInfo);
        }
    }

    /// <summary>
    /// The INVITE, BYE and INFO side of a PBX leg, which the session drives: the leg is its own
    /// manager of each.
    /// </summary>
    public abstract class PBXLegManagers : IInviteManager, IByeManager, IInfoManager
    {
        /// <summary>The INVITE side.</summary>
        public IInviteManager Invite => this;

        /// <summary>The BYE side.</summary>
        public IByeManager Bye => this;

        /// <summary>The INFO side.</summary>
        public IInfoManager Info => this;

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
        public event EventHandler<ByeRequestArgs> ByeReceived;
        /// <inheritdoc />
        public event EventHandler<SIPInfoResponse> ResponseReceived;
        /// <inheritdoc />
        public event EventHandler<InfoRequestArgs> InfoReceived;

        /// <summary>The INVITE that came in (not kept).</summary>
        public InviteArgs IncomingInviteArgs => null;

        void IInviteManager.BeginIncomingCall(UserSIPInfo info)
        {
        }

        bool IInviteManager.SendACK(AckArgs args)
        {
            return true;
        }

        void IInfoManager.SendResponse(SIPInfoResponse args)
        {
        }

        bool IByeManager.SendBye(ByeRequestArgs args)
        {
            return SendBye();
        }

        /// <summary>Sends the leg's first INVITE.</summary>
        public abstract bool SendInitialInvite(InviteArgs args);

        /// <summary>Sends a re-INVITE into the leg.</summary>
        public abstract bool SendReInvite(InviteArgs args);

        /// <summary>Answers the leg's INVITE.</summary>
        public abstract bool SendResponse(InviteResponseArgs args);

        /// <summary>Ends the leg.</summary>
        public abstract bool SendBye();

        /// <summary>Sends an INFO into the leg.</summary>
        public abstract bool SendInfo(InfoRequestArgs args);
    }
}
