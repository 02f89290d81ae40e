/*
 * Wraps another camera transport layer and passes sends and port operations straight through,
 * while enforcing the license's connection limit on incoming clients. It counts connected clients.
 * A client that arrives past the limit is disconnected and remembered, so its later disconnect is
 * swallowed instead of passed on. Only admitted clients appear in this layer's ClientConnected and
 * ClientDisconnected events.
 */
using Ozeki.Common;
using Ozeki.Network;
using System;
using System.Threading;

namespace Ozeki.Camera
{
    internal class ProtectedIPCameraTransportLayer : IIPCameraTransportLayer
    {
        private int _clientCounter;
        private LicenseManagement _licenseManagement;
        private IIPCameraTransportLayer _layer;
        /// <summary>
        /// Holds clients rejected for exceeding the limit; each entry is removed when that client's
        /// disconnect arrives.
        /// </summary>
        private ConcurrentList<IInternalIPCameraClient> _excludedClients;

        public event EventHandler<GenericEventArgs<IInternalIPCameraClient>> ClientConnected;

        public event EventHandler<GenericEventArgs<IInternalIPCameraClient>> ClientDisconnected;

        public ProtectedIPCameraTransportLayer(IIPCameraTransportLayer transportLayer)
        {
            _licenseManagement = LicenseManagement.Instance;

            _excludedClients = new ConcurrentList<IInternalIPCameraClient>();

            _layer = transportLayer;
            // The inner layer's events go through the limit check before they reach this layer's
            // subscribers.
            _layer.ClientConnected += (object sender, GenericEventArgs<IInternalIPCameraClient> e) => { OnClientConnected(e); };
            _layer.ClientDisconnected += (object sender, GenericEventArgs<IInternalIPCameraClient> e) => { OnClientDisconnected(e); };
        }

        public void SendMessage(TransportInfo transport, string message)
        {
            _layer.SendMessage(transport, message);
        }

        public void SendData(TransportInfo transport, byte[] data)
        {
            _layer.SendData(transport, data);
        }

        public bool ListenPort(string localAddress, int port, TransportType protocol)
        {
            return _layer.ListenPort(localAddress, port, protocol);
        }

        public bool StopListen(string localAddress, int port, TransportType protocol)
        {
            return _layer.StopListen(localAddress, port, protocol);
        }

        private void OnClientConnected(GenericEventArgs<IInternalIPCameraClient> e)
        {
            var client = e.Item;
            // The counter includes rejected clients until they disconnect, because every
            // disconnect decrements it.
            Interlocked.Increment(ref _clientCounter);
            // A limit of -1 turns the check off; with a limit of 2, the third concurrent client
            // raises the counter to 3 and is disconnected.
            if (_clientCounter > _licenseManagement.Legitimacy.MaxIPCameraConnection && _licenseManagement.Legitimacy.MaxIPCameraConnection != -1)
            {
                _excludedClients.Add(client);
                client.Disconnect();
                return;
            }

            ClientConnected?.Invoke(this, new GenericEventArgs<IInternalIPCameraClient>(client));
        }

        private void OnClientDisconnected(GenericEventArgs<IInternalIPCameraClient> e)
        {
            Interlocked.Decrement(ref _clientCounter);

            // A rejected client's disconnect still lowers the counter above, but it is not
            // reported, to match the connect event that was never raised for it.
            if (_excludedClients.TryRemove(e.Item))
            {
                return;
            }
            ClientDisconnected?.Invoke(this, e);
        }

        private bool IsDemoClient(IInternalIPCameraClient client)
        {
            if (_licenseManagement.LicenseState != LicenseState.NoLicenseTrial)
            {
                return false;
            }
            return true;
        }
    }
}
