using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;
using Ozeki.VoIP;

namespace Ozeki.Camera
{
    /// <summary>
    /// Builds the IP camera clients' dependency graph (RTSP clients, transports, media channels)
    /// and makes cameras on it; the trial licence wraps each camera in the demo camera.
    /// </summary>
    internal class IPCameraFactoryImpl
    {
        private const int MinPort = 20000;
        private const int MaxPort = 25000;

        private readonly RealIPCameraFactory _factory;

        internal IPCameraFactoryImpl()
        {
            DependencyContainer = new DependencyContainer();
            DependencyContainer container = DependencyContainer;
            container.AddDependency<ITransportFactoryContainer>(() => new TransportFactoryContainer(), true);
            container.AddDependency<NatTransportContainer>(() => new NatTransportContainer(container), true);
            container.AddDependency<ListenPortContainer>(() => new ListenPortContainer(), true);
            container.AddDependency<TransportFactoryManager>(() => new TransportFactoryManager(container, MinPort, MaxPort), true);
            container.AddDependency<IMediaChannelFactory>(() => new MediaChannelFactory(container.Resolve<ITransportFactoryContainer>(), null), true);
            container.AddDependency<IMediaChannelInfoFactory>(() => new MediaChannelInfoFactory(container), true);
            container.AddDependency<IRtspClientFactory>(() => new RtspClientFactory(container), true);
            _factory = new RealIPCameraFactory(container);
        }

        /// <summary>The container of the clients' dependencies.</summary>
        public DependencyContainer DependencyContainer { get; private set; }

        /// <summary>The cameras connected.</summary>
        public int ConnectionCount => _factory.ConnectionCount;

        /// <summary>
        /// A camera of that address; unlicensed, it is the demo camera.
        /// </summary>
        public IIPCamera GetCamera(string domainHost, string userName, string password, CameraTransportType preferredTransportType, bool getCameraInfos)
        {
            AbstractIPCamera camera = _factory.CreateCamera(domainHost, userName, password, preferredTransportType, getCameraInfos);
            if (LicenseManagement.Instance.LicenseState == LicenseState.NoLicenseTrial)
            {
                return new DemoIPCamera(camera);
            }
            return camera;
        }
    }
}
