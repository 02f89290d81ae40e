using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Builds the softphone side of the library: fills a dependency container with every service
    /// the transport layer, the layers above it and the phone lines resolve (each registered once),
    /// stacks the transport, transaction, dialog and user agent layers, and hands out the phone
    /// line factory.
    /// </summary>
    public class SoftPhoneComposition
    {
        /// <summary>
        /// Builds the services; the SIP transports take their local ports from the range.
        /// </summary>
        public SoftPhoneComposition(int minPort, int maxPort)
        {
            Container = CreateDependencyGraph(minPort, maxPort);
            TransportLayer = (SIPTransportLayer)Container.Resolve<ISIPTransportLayer>();
            TransactionLayer = Container.Resolve<SIPTransactionLayer>();
            var dialogLayer = (SIPDialogLayer)Container.Resolve<IDialogLayer>();
            var userAgentLayer = (SIPUserAgentLayer)Container.Resolve<IUserAgentLayer>();
            TransportLayer.ItsUpperLayer = TransactionLayer;
            TransactionLayer.ItsLowerLayer = TransportLayer;
            TransactionLayer.ItsUpperLayer = dialogLayer;
            dialogLayer.ItsLowerLayer = TransactionLayer;
            dialogLayer.ItsUpperLayer = userAgentLayer;
            userAgentLayer.ItsLowerLayer = dialogLayer;
            PhoneLineFactory = new SoftPhoneLineFactory(Container);
            // Ends the SIP calls on a local address that goes away.
            NetworkChanges = new VoIPNetworkChangeHandler(Container);
        }

        /// <summary>The services.</summary>
        public DependencyContainer Container { get; private set; }

        /// <summary>The SIP transport layer.</summary>
        public SIPTransportLayer TransportLayer { get; private set; }

        /// <summary>The SIP transaction layer (its timers T1, T2, T4 are settable).</summary>
        public SIPTransactionLayer TransactionLayer { get; private set; }

        /// <summary>Makes the phone lines.</summary>
        public IPhoneLineFactory PhoneLineFactory { get; private set; }

        /// <summary>Ends the SIP calls (<see cref="SIPCallContainer"/>) whose local address went away.</summary>
        public VoIPNetworkChangeHandler NetworkChanges { get; private set; }

        /// <summary>Closes every SIP transport.</summary>
        public void Close()
        {
            TransportLayer.CloseTransports();
        }

        private static DependencyContainer CreateDependencyGraph(int minPort, int maxPort)
        {
            var container = new DependencyContainer();
            // Network
            container.AddDependency<ITransportFactoryContainer>(() => new TransportFactoryContainer(), true);
            container.AddDependency(() => new ListenPortContainer(), true);
            container.AddDependency(() => new NatTransportContainer(container), true);
            container.AddDependency(() => new TransportFactoryManager(container, minPort, maxPort), true);
            container.AddDependency(() => new NetworkChangeHandler(container), true);
            container.AddDependency<INatManager>(() => new NatManager(container), true);
            container.AddDependency<IPublicAddressResolver>(() => new PublicAddressResolver(container), true);
            // SIP messages and transport
            container.AddDependency<ISIPParser>(() => new SIP3261Parser(), true);
            container.AddDependency(() => new SIPMessageSDPParser(), true);
            container.AddDependency(() => new SIPDepacketizerContainer(container.Resolve<ISIPParser>()), true);
            container.AddDependency<ISIPMessageValidator>(() => new SIPMessageValidator(), true);
            container.AddDependency<ISIPTransportContainer>(() => new SIPTransportContainer(), true);
            container.AddDependency<ISIPTransportSelector>(() => new SIPTransportSelector(container.Resolve<ISIPTransportContainer>()), true);
            container.AddDependency<ISIPTransportLayer>(() => new SIPTransportLayer(container), true);
            // Transactions, dialogs, user agents
            container.AddDependency(() => new SIPTransactionLayer(), true);
            container.AddDependency<IDialogLayer>(() => new SIPDialogLayer(), true);
            container.AddDependency(() => ((SIPDialogLayer)container.Resolve<IDialogLayer>()).Dialogs, true);
            container.AddDependency(() => new UAInstanceContainer(), true);
            container.AddDependency(() => new SIPCallContainer(), true);
            container.AddDependency<IUserAgentLayer>(() => new SIPUserAgentLayer(container), true);
            // Phone lines
            container.AddDependency(() => new PhoneLineContainer(), true);
            container.AddDependency<IMediaChannelFactory>(() => new MediaChannelFactory(container.Resolve<ITransportFactoryContainer>(), null), true);
            container.AddDependency<IServerTransportRemover>(() => new ServerTransportRemover(container), true);
            container.AddDependency<ISIPClientFactory>(() => new SIPClientFactory(container), true);
            return container;
        }
    }
}
