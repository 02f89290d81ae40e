/*
 * Keeps the SIP listen ports in step with the host's network addresses. When an address change is
 * reported, ports configured for any address are opened on each new address, and ports bound to a
 * fixed address are opened only when that address comes back. Both kinds are unsubscribed on
 * removed addresses. Transport factories for removed addresses are then dropped, and the flat list
 * of listened endpoints is published again to the configuration. The constructor resolves every
 * collaborator from the container, subscribes to the change event and publishes the list once.
 */
using Ozeki.Common;
using Ozeki.Network;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    public class PBXNetworkChangeHandler
    {
        #region Private fields

        private NetworkChangeHandler _networkChangeHandler;
        private ListenPortContainer _listenPortContainer;
        private ListenPortConfigContainer _listenPortConfigContainer;
        private ISIPTransportLayer _sipTransportLayer;
        private TransportFactoryManager _transportFactoryManager;
        private ITransportFactoryContainer _transportFactoryContainer;
        private IConfigurator _config;

        #endregion

        #region Constructors

        /// <summary>
        /// The container must supply all seven services. The subscription is made before the first
        /// publish, so every later address change publishes the list again.
        /// </summary>
        public PBXNetworkChangeHandler(DependencyContainer container)
        {
            _networkChangeHandler = container.Resolve<NetworkChangeHandler>();
            _listenPortContainer = container.Resolve<ListenPortContainer>();
            _listenPortConfigContainer = container.Resolve<ListenPortConfigContainer>();
            _sipTransportLayer = container.Resolve<ISIPTransportLayer>();
            _transportFactoryManager = container.Resolve<TransportFactoryManager>();
            _transportFactoryContainer = container.Resolve<ITransportFactoryContainer>();
            _config = container.Resolve<IConfigurator>();

            _networkChangeHandler.NetworkAddressChanged += NetworkChangeHandler_NetworkAddressChanged;
            // The ports listened on already are published at once.
            UpdateListenPortConfig();
        }

        #endregion

        #region Private methods

        private void UpdateListenPortConfig()
        {
            // The cast needs the resolved configurator to be the concrete Configurator class; any
            // other implementation makes it throw InvalidCastException.
            Configurator config = (Configurator)_config;

            List<Endpoint> listenedEndpoints = new List<Endpoint>();
            // Each key pairs a transport with a local address, and its value lists the ports. A
            // key with ports 5060 and 5061 yields two endpoints that share the address and the
            // transport.
            foreach (KeyValuePair<TransportAddressKey, List<int>> entry in _listenPortContainer.Collection)
            {
                TransportType transport = entry.Key.TransportType;
                string address = entry.Key.LocalAddress;

                foreach (int port in entry.Value)
                {
                    listenedEndpoints.Add(new Endpoint(address, transport, port));
                }
            }

            // The list is replaced, not merged, so endpoints no longer in the port container drop
            // out.
            config.ListenedEndpoints = listenedEndpoints;
        }

        private void NetworkChangeHandler_NetworkAddressChanged(object sender, NetworkAddressChangedEventArgs e)
        {
            IEnumerable<string> newIPs = e.NewAddresses;
            IEnumerable<string> removedIPs = e.RemovedAddresses;

            // Listen all new interfaces if they listen on all interfaces
            foreach (OzTuple<int, TransportType> port in _listenPortConfigContainer.AnyAddressPorts)
            {
                int portNum = port.Item1;
                TransportType transport = port.Item2;

                // The transport factory for the address and transport is added before the port is
                // listened on.
                foreach (string newAddress in newIPs)
                {
                    _transportFactoryManager.AddTransportFactory(newAddress, transport);
                    _sipTransportLayer.ListenPort(newAddress, portNum, transport);
                }

                foreach (string removedAddress in removedIPs)
                {
                    // Here a removed address only has its listen port unsubscribed; factories are
                    // removed after both loops.
                    _sipTransportLayer.UnsubscribeListenPort(removedAddress, portNum, transport);
                }
            }

            // Listen all new interfaces if they listen on a given port
            foreach (Endpoint endpoint in _listenPortConfigContainer.FixedAddressPorts)
            {
                int portNum = endpoint.Port;
                TransportType transport = endpoint.Transport;

                foreach (string newAddress in newIPs)
                {
                    // A fixed-address port is reopened only when the new address equals its
                    // configured one, compared as exact strings.
                    if (newAddress == endpoint.Address)
                    {
                        _transportFactoryManager.AddTransportFactory(newAddress, transport);
                        _sipTransportLayer.ListenPort(newAddress, portNum, transport);
                    }
                }

                foreach (string removedAddress in removedIPs)
                {
                    if (removedAddress == endpoint.Address)
                    {
                        _sipTransportLayer.UnsubscribeListenPort(removedAddress, portNum, transport);
                    }
                }
            }

            // Clear transport-factories
            foreach (string removedAddress in removedIPs)
            {
                // All three transports are tried for each removed address, whichever of them was
                // in use there.
                _transportFactoryContainer.TryRemoveFactory(removedAddress, TransportType.Udp);
                _transportFactoryContainer.TryRemoveFactory(removedAddress, TransportType.Tcp);
                _transportFactoryContainer.TryRemoveFactory(removedAddress, TransportType.Tls);
            }

            // Runs after the listen changes so that the published endpoints reflect them. If a
            // call above throws, this step is skipped.
            UpdateListenPortConfig();
        }

        #endregion
    }
}
