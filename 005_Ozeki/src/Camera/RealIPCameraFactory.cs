/*
 * Builds concrete cameras: each CreateCamera call returns a new IPCameraImpl that receives the
 * container given to this factory, along with the caller's connection settings.
 */
using System.Collections.Concurrent;

using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;


namespace Ozeki.Camera
{
    internal class RealIPCameraFactory : IIPCameraFactory
    {
        /// <summary>
        /// Dependency container passed to every camera this factory creates.
        /// </summary>
        private DependencyContainer _container;

        internal RealIPCameraFactory(DependencyContainer container)
        {
            _container = container;
        }

        public int ConnectionCount { get; private set; }

        public AbstractIPCamera CreateCamera(string domainHost, string userName, string password, CameraTransportType preferredTransportType = CameraTransportType.UDP, bool getCameraInfos = false)
        {
            return new IPCameraImpl(_container, domainHost, userName, password, preferredTransportType, getCameraInfos);
        }
    }
}
