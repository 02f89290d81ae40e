/*
 * Keeps the connected camera clients in a concurrent dictionary keyed by their transport, so
 * clients can be added, found and removed from different threads.
 */
using System.Collections.Concurrent;
using Ozeki.Network;

namespace Ozeki.Camera
{
    class IPCameraClientContainer
    {
        ConcurrentDictionary<TransportInfo, IInternalIPCameraClient> _clients;

        public IPCameraClientContainer()
        {
            _clients = new ConcurrentDictionary<TransportInfo, IInternalIPCameraClient>();
        }

        /// <summary>
        /// Returns false and keeps the existing client if the transport is already present.
        /// </summary>
        public bool Add(TransportInfo transport, IInternalIPCameraClient client)
        {
            return _clients.TryAdd(transport, client);
        }

        /// <summary>
        /// Returns null when no client is stored for the transport, and Get does the same.
        /// </summary>
        public IInternalIPCameraClient Remove(TransportInfo transport)
        {
            _clients.TryRemove(transport, out IInternalIPCameraClient client);
            return client;
        }

        public IInternalIPCameraClient Get(TransportInfo transport)
        {
            _clients.TryGetValue(transport, out IInternalIPCameraClient client);
            return client;
        }
    }
}
