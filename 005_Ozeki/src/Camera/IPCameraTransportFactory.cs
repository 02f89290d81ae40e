/*
 * Opens and closes listening ports through per-address transport factories and raises their
 * connection events as its own. Both collaborators come from the dependency container at
 * construction: the factory container picks a factory by local address and transport type, and the
 * listen-port container records which ports are open. A port is recorded only after its factory
 * reports a successful listen, and its record is dropped on unsubscribe. Removing a single
 * transport raises TransportDisconnected when that transport was still connected.
 */
using Ozeki.Common;
using Ozeki.Network;
using System;

namespace Ozeki.Camera
{
    internal class IPCameraTransportFactory : IIPCameraTransportFactory
    {
        private readonly ITransportFactoryContainer _transportFactoryContainer;
        private readonly ListenPortContainer _listenPorts;

        public event EventHandler<GenericEventArgs<ITransport>> TransportConnected;

        public event EventHandler<GenericEventArgs<ITransport>> TransportDisconnected;

        public IPCameraTransportFactory(DependencyContainer container)
        {
            _transportFactoryContainer = container.Resolve<ITransportFactoryContainer>();
            _listenPorts = container.Resolve<ListenPortContainer>();
        }

        public bool ListenPort(string localAddress, int port, TransportType transportType)
        {
            // With no factory for this address and type the port cannot be opened, so false is
            // returned and the port list is left alone.
            ITransportFactory tcpTransportFactory = _transportFactoryContainer.TryGetFactory(localAddress, transportType);
            if (tcpTransportFactory == null)
            {
                return false;
            }

            // OnTransportConnected is handed to the factory so that every accepted transport
            // surfaces through this class's TransportConnected event.
            bool success = tcpTransportFactory.ListenPort(port, OnTransportConnected);
            if (success)
            {
                _listenPorts.TryAddPort(localAddress, port, transportType);
            }

            return success;
        }

        public bool UnsubscribeListenPort(string localAddress, int port, TransportType transportType)
        {
            ITransportFactory tcpTransportFactory = _transportFactoryContainer.TryGetFactory(localAddress, transportType);
            if (tcpTransportFactory == null)
            {
                return false;
            }

            bool success = false;
            // IsClosed drops the record and reports success; CannotClosed reports success only if
            // there was a record to drop; any other result keeps the record and returns false.
            UnsubscribePortResult result = tcpTransportFactory.UnsubscribeListenPort(port, OnTransportDisconnected);
            if (result == UnsubscribePortResult.IsClosed)
            {
                _listenPorts.TryRemovePort(localAddress, port, transportType);
                success = true;
            }
            else if (result == UnsubscribePortResult.CannotClosed)
            {
                if (_listenPorts.TryRemovePort(localAddress, port, transportType)) success = true;
            }

            return success;
        }

        public void RemoveTransport(ITransport transport)
        {
            ITransportFactory tcpTransportFactory = _transportFactoryContainer.TryGetFactory(transport.LocalAddress, transport.Protocol);
            if (tcpTransportFactory == null)
            {
                return;
            }

            // The connection state is read before Remove, and the disconnect event is raised only
            // if the transport was connected at that point.
            bool connected = transport.IsConnected;

            tcpTransportFactory.Remove(transport);

            if (connected)
            {
                OnTransportDisconnected(transport, new GenericEventArgs<ITransport>(transport));
            }
        }

        private void OnTransportConnected(object sender, GenericEventArgs<ITransport> e)
        {
            // Raised again with this factory as sender, so subscribers never see the inner
            // factory.
            TransportConnected?.Invoke(this, e);
        }

        private void OnTransportDisconnected(object sender, GenericEventArgs<ITransport> e)
        {
            TransportDisconnected?.Invoke(this, e);
        }
    }
}
