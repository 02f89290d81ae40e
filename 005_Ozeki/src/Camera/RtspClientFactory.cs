/*
 * Keeps one shared cache of RTSP camera clients, matched by config, so requests for the same
 * camera return the same client. GetClient and RegisterClient both add clients to the static list,
 * and each client's Disposed event takes it out again. The container and list are static and set
 * lazily, by the first constructor call or by RegisterClient. RegisterClient builds the config
 * from a client info object and also passes that info to the new client.
 */
using Ozeki.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Ozeki.Camera
{
    public class RtspClientFactory : IRtspClientFactory
    {
        /// <summary>
        /// Dependency container instance.
        /// </summary>
        private static DependencyContainer _container;

        /// <summary>
        /// List of <see cref="RtspCameraClient"/> objects.
        /// </summary>
        private static List<RtspCameraClient> _clients;

        /// <summary>
        /// Constructor with dependency container.
        /// </summary>
        internal RtspClientFactory(DependencyContainer container)
        {
            // Static fields are shared by every factory instance, so only the first container seen
            // is kept and later ones are ignored.
            if (_container == null)
                _container = container;
            if (_clients == null)
                _clients = new List<RtspCameraClient>();
        }

        /// <summary>
        /// Creates or returns existing RTSP client.
        /// </summary>
        RtspCameraClient IRtspClientFactory.GetClient(RtspConfig config)
        {
            // Matching relies on RtspConfig.Equals, so configs that compare equal share one
            // client.
            var client = _clients.FirstOrDefault(x => x.Config.Equals(config));
            if (client == null)
            {
                client = new RtspCameraClient(_container, config, null);
                // A disposed client leaves the cache, so a later call with the same config builds
                // a fresh client.
                client.Disposed += Client_Disposed;
                _clients.Add(client);
                return client;
            }
            else
                return client;
        }

        private void Client_Disposed(object sender, EventArgs e)
        {
            var client = sender as RtspCameraClient;
            if (client == null)
                return;
            client.Disposed -= Client_Disposed;
            // Removal goes by config and drops the first cached client whose config equals this
            // one.
            RemoveClient(client.Config);
        }

        /// <summary>
        /// Removes an RTSP client from the list.
        /// </summary>
        public static bool RemoveClient(RtspConfig config)
        {
            // Nothing to remove until a factory or a registration has created the list.
            if (_clients == null)
                return false;
            var client = _clients.FirstOrDefault(x => x.Config.Equals(config));
            if (client != null)
            {
                _clients.Remove(client);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Register an RTSP client based on the given client info.
        /// </summary>
        public static bool RegisterClient(RtspClientInfo clientInfo)
        {
            if (clientInfo == null)
                return false;
            if (_clients == null)
                _clients = new List<RtspCameraClient>();
            var cfg = new RtspConfig(clientInfo.OriginalRtspUri, new NetworkCredential(clientInfo.Username, clientInfo.Password), clientInfo.Protocol);
            // Registering an equal config again returns false and creates no client.
            if (_clients.FirstOrDefault(x => x.Config.Equals(cfg)) != null)
                return false;
            // Registration can happen before any factory is constructed, so the container falls
            // back to the manager's.
            if (_container == null)
                _container = IPCameraFactory.Manager.DependencyContainer;
            // Registered clients are removed from the list when they are disposed.
            var client = new RtspCameraClient(_container, cfg, clientInfo);
            client.Disposed += (s, e) => _clients.Remove(client);
            _clients.Add(client);
            return true;
        }
    }
}
