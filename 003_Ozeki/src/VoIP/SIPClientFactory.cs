/*
 * Builds a SIPUAC for a phone line configuration. Create works on a clone of the configuration. It
 * chooses a local address, registers a transport factory for that address and transport type, and
 * builds the client's identity and network info from the account. It then constructs the client
 * with the shared dependency container. SetFixLocalIP stores a fallback address used by every
 * later Create unless the configuration already names one.
 */
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class SIPClientFactory : ISIPClientFactory
    {
        private DependencyContainer _dependencyContainer;
        private TransportFactoryManager _tfManager;
        private string _fixLocalAddress;

        public SIPClientFactory(DependencyContainer container)
        {
            _dependencyContainer = container;
            _tfManager = container.Resolve<TransportFactoryManager>();
        }

        public SIPUAC Create(PhoneLineConfiguration config)
        {
            // The local address is written into the clone, so the configuration object passed in
            // is not the one that gets changed.
            config = config.Clone();
            SIPAccount sipAccount = config.SIPAccount;
            TransportType transportType = config.TransportType;

            string localAddress = DetectLocalAddress(config, sipAccount, transportType);
            config.LocalAddress = localAddress;

            _tfManager.AddTransportFactory(localAddress,config.TransportType); // Register a specific transport factory
            SIPAddress userAgentContact = config.SIPAccount.AsSIPAddress(transportType);

            SIPClientNetworkInfo networkInfo = new SIPClientNetworkInfo(localAddress, transportType);
            SIPUACInstanceInfo instanceInfo = new SIPUACInstanceInfo(userAgentContact);

            return new SIPUAC(instanceInfo, networkInfo, config, _dependencyContainer);
        }

        public void SetFixLocalIP(string localIP)
        {
            _fixLocalAddress = localIP;
        }

        /// <summary>
        /// Detect local IP address
        /// </summary>
        private string DetectLocalAddress(PhoneLineConfiguration config, SIPAccount sipAccount, TransportType transportType)
        {
            // Order of choice: the configuration's own address, then the fixed address, then the
            // local address facing the remote endpoint, which is the outbound proxy or the domain
            // server; null when that endpoint is null, and Create then stores null in the config.
            if (!string.IsNullOrEmpty(config.LocalAddress))
                return config.LocalAddress;
            if (!string.IsNullOrEmpty(_fixLocalAddress))
                return _fixLocalAddress;

            var ep = sipAccount.GetRemoteEndPoint(transportType, config.PreferIPv6);
            if (ep == null)
                return null;

            return NetworkAddressHelper.GetLocalAddress(ep.Address.ToString());
        }
    }
}
