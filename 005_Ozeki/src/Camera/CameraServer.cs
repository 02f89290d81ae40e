using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;
using Ozeki.VoIP;

namespace Ozeki.Camera
{
    /// <summary>
    /// Represents an IP Camera which acts as an RTSP server.
    /// <para/>
    /// Create an instance of the Camera Server and call the <see cref="SetListenAddress(string, int)"/> method to set the local address and port for the server to listen on. For example, use "127.0.0.1" and port 554.
    /// <para/>
    /// To set up the video stream, create an <see cref="IVideoSender"/> instance and assign it to the <see cref="VideoSender"/> property. 
    /// Configure the video sender to receive video data from a source, such as a camera or a screen capture device.
    /// The video sender will be connected to a forwarder which will be connected to the stream of connected clients.
    /// <para/>
    /// To set up the audio stream, create an <see cref="IAudioSender"/> instance and assign it to the <see cref="AudioSender"/> property. 
    /// Configure the audio sender to receive audio data from a source, such as a microphone, similarly to the configuration of the video sender.
    /// Unlike the video sender, the <see cref="AudioSender"/> will be connected to the audio stream of each client by default.
    /// <para/>
    /// To authenticate users, handle the <see cref="OnAuthenticationRequested(BaseAuthenticationInfo, ICameraClient)"/> method to provide custom authentication logic.
    /// You can also check the password directly using the <see cref="CheckPassword(BaseAuthenticationInfo, string)"/> method by overriding the <see cref="CameraServer"/> and then using your instance
    /// to send authentication requests until the <see cref="ICameraServer.OnAuthenticationRequested(BaseAuthenticationInfo, ICameraClient)"/> method returns true.
    /// Otherwise, the camera server will handle authentication automatically register the clients.
    /// <para/>
    /// Start the server by calling the <see cref="Start"/> method. The server will begin listening for incoming connections and handle RTSP requests.
    /// The server will send the video and audio streams to connected RTSP clients according to their requests.
    /// <para/>
    /// There are several events that you can subscribe to for monitoring server activity, such as when a client connects or disconnects. 
    /// You can also monitor the server's state changes using the <see cref="ServerStateChanged"/> event, which provides information about the server's current state, such as whether it is starting, running, or stopping.
    /// The events provide important feedback for handling client sessions and monitoring the server's status.
    /// You can also use the properties to get information about the current state of the server, such as the number of connected clients and the server's IP address and port.
    /// Although to get the actual status of the server, you should check the <see cref="ServerStateChanged"/> event.
    /// </summary>
    public class CameraServer : ICameraServer
    {

        private readonly IIPCameraTransportLayer _transportLayer;
        /// <summary>
        /// Holds every sender-to-forwarder link and every link to a client channel made by this
        /// server.
        /// </summary>
        private MediaConnector _connector = new MediaConnector();
        private readonly TransportFactoryManager _transportFactoryManager;
        private DependencyContainer _dependencyContainer;
        private readonly CameraServerConfigurer _serverConfigurer;
        private readonly ITransportFactoryContainer _transportFactoryContainer;
        private readonly IPCameraAuthManager _authManager;
        private readonly object _sync;
        private IVideoSender _videoSender;

        /// <summary>
        /// Gets or sets the IP address of the server.
        /// </summary>
        public string ServerIPAddress { get; private set; }

        /// <summary>
        /// Gets or sets the port used by the server.
        /// </summary>
        public int Port { get; private set; }


        /// <summary>
        /// Gets or sets the video sender, which is responsible for transmitting video data.
        /// </summary>
        public IVideoSender VideoSender
        {
            get => _videoSender;
            // Before any client has connected there is no forwarder, so the new sender is only
            // stored and InitForwarder wires it in later. After that, the old sender is unhooked
            // from the shared forwarder and the new one hooked in, which switches every video
            // client at once.
            set
            {
                if (Forwarder != null)
                {
                    _connector.Disconnect(_videoSender, Forwarder);
                    _connector.Connect(value, Forwarder);
                }
                this._videoSender = value;
            }
        }

        /// <summary>
        /// Gets or sets the audio sender, which is responsible for transmitting audio data.
        /// </summary>
        public IAudioSender AudioSender { get; set; }

        /// <summary>
        /// Gets a value indicating whether the server is currently running or stopped.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Gets a list of clients that are currently connected to the server.
        /// </summary>
        public List<ICameraClient> ConnectedClients { get; private set; }

        /// <summary>
        /// Gets the current state of the server.
        /// </summary>
        public CameraServerState State { get; private set; }

        /// <summary>
        /// Occurs when the server starts successfully.
        /// </summary>
        public event EventHandler<EventArgs> Started;

        /// <summary>
        /// Occurs when the server stops.
        /// </summary>
        public event EventHandler<EventArgs> Stopped;

        /// <summary>
        /// Occurs when a new client connects to the server.
        /// </summary>
        public event EventHandler<CameraServerArgs> ClientConnected;

        /// <summary>
        /// Occurs when a client disconnects from the server.
        /// </summary>
        public event EventHandler<CameraServerArgs> ClientDisconnected;

        /// <summary>
        /// Occurs when the state of the server changes.
        /// </summary>
        public event EventHandler<CameraServerStateChangedArgs> ServerStateChanged;

        /// <summary>
        /// Occurs when the number of connected clients changes.
        /// </summary>
        public event EventHandler<EventArgs> ClientCountChanged;

        /// <summary>
        /// Default constructor for the CameraServer class.
        /// </summary>
        /// <remarks>
        /// It internally calls the <see cref="CameraServer.CameraServer(int, int)"/> constructor with the default ports 20000 and 25000.
        /// </remarks>
        public CameraServer() : this(20000, 25000)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraServer"/> class with the specified port range.
        /// </summary>
        /// <param name="minPort">The minimum port number to use for listening.</param>
        /// <param name="maxPort">The maximum port number to use for listening.</param>
        /// <remarks>
        /// This constructor initializes the server by creating a dependency graph and configuring the transport layer.
        /// </remarks>
        public CameraServer(int minPort, int maxPort)
        {
            _sync = new object();
            ConnectedClients = new List<ICameraClient>();
            // Creates the dependency injection container and resolves the dependencies
            CreateDependencyGraph(minPort, maxPort);
            _transportFactoryManager = _dependencyContainer.Resolve<TransportFactoryManager>();
            // Resolving the transport layer before _serverConfigurer and
            // _transportFactoryContainer are set is only valid while doing so does not pull in
            // IMediaDescriptionFactory or IMediaChannelFactory.
            _transportLayer = _dependencyContainer.Resolve<IIPCameraTransportLayer>();
            // Subscribed once for the server's lifetime. These handlers keep ConnectedClients and
            // the forwarder in step with the transport layer.
            _transportLayer.ClientConnected += TransportLayer_ClientConnected;
            _transportLayer.ClientDisconnected += TransportLayer_ClientDisconnected;
            _serverConfigurer = _dependencyContainer.Resolve<CameraServerConfigurer>();
            _transportFactoryContainer = _dependencyContainer.Resolve<ITransportFactoryContainer>();
            _authManager = _dependencyContainer.Resolve<IPCameraAuthManager>();
            // The server starts out stopped, with no address and port 0, until SetListenAddress
            // succeeds.
            State = CameraServerState.Stopped;
            ServerIPAddress = string.Empty;
            Port = 0;
        }



        /// <summary>
        /// Creates the dependency graph and initializes the depended classes.
        /// </summary>
        private void CreateDependencyGraph(int minPort, int maxPort)
        {
            _dependencyContainer = new DependencyContainer();
            //Adding transport factory and dependency container in the dependency graph
            _dependencyContainer.AddDependency<ITransportFactoryContainer>(() => new TransportFactoryContainer(), true);
            _dependencyContainer.AddDependency<NetworkChangeHandler>(() => new NetworkChangeHandler(_dependencyContainer), true);
            _dependencyContainer.AddDependency<NatTransportContainer>(() => new NatTransportContainer(_dependencyContainer), true);
            _dependencyContainer.AddDependency<ListenPortContainer>(() => new ListenPortContainer(), true);
            // The constructor's minPort and maxPort reach the graph only through
            // TransportFactoryManager. The default constructor passes 20000 to 25000.
            _dependencyContainer.AddDependency<TransportFactoryManager>(() => new TransportFactoryManager(_dependencyContainer, minPort, maxPort), true);
            _dependencyContainer.AddDependency<IPCameraClientContainer>(() => new IPCameraClientContainer(), true);
            _dependencyContainer.AddDependency<IIPCameraTransportFactory>(() => new IPCameraTransportFactory(_dependencyContainer), true);
            // Every component that resolves the transport layer gets the
            // ProtectedIPCameraTransportLayer wrapper, not the inner IPCameraTransportLayer.
            _dependencyContainer.AddDependency<IIPCameraTransportLayer>(() => new ProtectedIPCameraTransportLayer(new IPCameraTransportLayer(_dependencyContainer)), true);
            // Incoming RTSP server media session description
            _dependencyContainer.AddDependency<ISDPFactory>(() => new SDPFactory(_dependencyContainer), true);
            _dependencyContainer.AddDependency<ISDPCodecDescriptionFactory>(() => new CodecDescriptionFactory(_dependencyContainer), true);
            _dependencyContainer.AddDependency<ICodecFactoryManager>(SelectableCodecManager.CreateInstance, true);
            _dependencyContainer.AddDependency<ISRTPCryptoSuiteFactory>(() => new SRTPCryptoSuiteFactory(), true);
            _dependencyContainer.AddDependency<IMediaChannelInfoFactory>(() => new MediaChannelInfoFactory(_dependencyContainer), true);
            //Configurators
            _dependencyContainer.AddDependency<CameraServerConfigurer>(() => new CameraServerConfigurer(), true);
            // The lambda reads _serverConfigurer when it runs, and that field is assigned only
            // after CreateDependencyGraph returns, so IMediaDescriptionFactory must not be
            // resolved before the constructor resolves CameraServerConfigurer.
            _dependencyContainer.AddDependency<IMediaDescriptionFactory>(() => new MediaDescriptionFactory(_dependencyContainer, _serverConfigurer.SessionName), true);
            //Adding MediaChannel factory in the dependency graph
            _dependencyContainer.AddDependency<IMediaChannelFactory>(() => new MediaChannelFactory(_transportFactoryContainer, null), true);
            _dependencyContainer.AddDependency<NatRequestSenderFactory>(() => new NatRequestSenderFactory(_dependencyContainer), true);
            _dependencyContainer.AddDependency<INatManager>(() => new NatManager(_dependencyContainer), true);
            // Adding public address and protocol classes
            _dependencyContainer.AddDependency<IPublicAddressResolver>(() => new PublicAddressResolver(_dependencyContainer), true);
            _dependencyContainer.AddDependency<TraversalMethodFactory>(() => new TraversalMethodFactory(_dependencyContainer), true);
            // The method group on the container means INatTransportFactory resolves through the
            // NatTransportContainer registration instead of constructing its own object.
            _dependencyContainer.AddDependency<INatTransportFactory>(_dependencyContainer.Resolve<NatTransportContainer>, true);
            _dependencyContainer.AddDependency<IPCameraAuthManager>(() => new IPCameraAuthManager(_dependencyContainer), true);
            // Components that resolve ICameraServer receive this server instance.
            _dependencyContainer.AddDependency<ICameraServer>(() => this, true);
        }

        private void TransportLayer_ClientConnected(object sender, GenericEventArgs<IInternalIPCameraClient> e)
        {
            // The forwarder is created before the client is listed and announced, so
            // ClientConnected handlers can already link the client to video.
            InitForwarder(e.Item.MediaManager.MediaSession);
            ConnectedClients.Add(e.Item);
            OnClientConnected(e.Item);
            OnClientCountChanged();
        }

        private void TransportLayer_ClientDisconnected(object sender, GenericEventArgs<IInternalIPCameraClient> e)
        {
            // The client is matched by TransportInfo equality, not by reference. If nothing
            // matches, FirstOrDefault gives null and Remove(null) returns false, and the events
            // below still fire.
            ConnectedClients.Remove(ConnectedClients.FirstOrDefault(client => client.TransportInfo.Equals(e.Item.TransportInfo)));
            OnClientDisconnected(e.Item);
            OnClientCountChanged();
        }

        /// <summary>
        /// Links the specified client to the audio stream.
        /// </summary>
        /// <param name="client">The client to be linked to the audio stream.</param>
        public void ConnectClientToAudioStream(ICameraClient client)
        {
            IInternalIPCameraClient internalClient = client as IInternalIPCameraClient;
            if (AudioSender != null)
            {
                // Unlike video, audio is linked straight from the sender to each client's internal
                // channel, one connection per client. The client must implement
                // IInternalIPCameraClient.
                _connector.Connect(AudioSender, internalClient.InternalAudioChannel);
            }
        }

        /// <summary>
        /// Links the specified client to the video stream.
        /// </summary>
        /// <param name="client">The client to be linked to the video stream.</param>
        public void ConnectClientToVideoStream(ICameraClient client)
        {
            IInternalIPCameraClient internalClient = client as IInternalIPCameraClient;
            if (VideoSender != null)
            {
                // Video goes through the shared forwarder, not straight from the sender, so this
                // needs a forwarder, which exists only after a client has connected. The client
                // must implement IInternalIPCameraClient, because the "as" cast yields null
                // otherwise.
                _connector.Connect(Forwarder, internalClient.InternalVideoChannel);
            }
        }

        /// <summary>
        /// Unlinks the specified client from the audio stream.
        /// </summary>
        /// <param name="client">The client to be unlinked from the audio stream.</param>
        public void DisconnectClientFromAudioStream(ICameraClient client)
        {
            IInternalIPCameraClient internalClient = client as IInternalIPCameraClient;
            if (AudioSender != null)
            {
                _connector.Disconnect(AudioSender, internalClient.InternalAudioChannel);
            }
        }

        /// <summary>
        /// Unlinks the specified client from the video stream.
        /// </summary>
        /// <param name="client">The client to be unlinked from the video stream.</param>
        public void DisconnectClientFromVideoStream(ICameraClient client)
        {
            IInternalIPCameraClient internalClient = client as IInternalIPCameraClient;
            if (VideoSender != null)
            {
                _connector.Disconnect(Forwarder, internalClient.InternalVideoChannel);
            }
        }

        /// <summary>
        /// The forwarder is built once, from the MediaSession of the first client that connects,
        /// and is then shared by every later client. The video sender current at that moment is
        /// wired in.
        /// </summary>
        private void InitForwarder(MediaSession session)
        {
            if(Forwarder == null)
            {
                Forwarder = new IPCameraServerVideoForwarder(session);
                _connector.Connect(_videoSender, Forwarder);
            }
        }

        /// <summary>
        /// Null until the first client connects.
        /// </summary>
        internal IPCameraServerVideoForwarder Forwarder { get; set; }

        /// <summary>
        /// Starts the camera server.
        /// </summary>
        /// <returns> Returns true if the camera server started successfully, otherwise returns false. </returns>
        public bool Start()
        {
            // Start and Stop change IsRunning under _sync, so only one of two concurrent calls
            // wins. The state change and event handlers run while the lock is held. A handler on
            // the same thread can still call SetListenAddress because the lock is re-entrant.
            lock(_sync)
            {
                if(IsRunning)
                {
                    return false;
                }

                IsRunning = true;
                OnStateChange(CameraServerState.Started);
                OnStarted();
            }
            return true;
        }

        /// <summary>
        /// Stops the camera server.
        /// </summary>
        /// <returns> Returns true if the camera server stopped successfully, otherwise returns false. </returns>
        public bool Stop()
        {
            lock(_sync)
            {
                // Returns false when the server is already stopped, so a second Stop raises no
                // events.
                if(!IsRunning)
                {
                    return false;
                }

                IsRunning = false;
                OnStateChange(CameraServerState.Stopped);
                OnStopped();
            }
            return true;
        }

        /// <summary>
        /// Sets the listen address and port for the camera server.
        /// </summary>
        /// <param name="localAddress">The local address to listen on.</param>
        /// <param name="port">The port number to listen on. Default is 554.</param>
        /// <returns> Returns true if the listen address was set successfully, otherwise returns false </returns>
        public bool SetListenAddress(string localAddress, int port = 554)
        {
            bool success =  ListenAddress(localAddress, port);
            if (success)
            {
                // Reached only after a successful listen, which leaves State at Started. The
                // address and port are recorded only on success, so they stay an empty string and
                // 0 until the first success.
                OnStateChange(CameraServerState.Started);
                ServerIPAddress = localAddress;
                Port = port;
            }
            return success;
        }

        /// <summary>
        /// Checks if the provided authentication info with the password is valid.
        /// </summary>
        /// <param name="info">The authentication info to check.</param>
        /// <param name="password">The password to check.</param>
        /// <returns>True if the authentication info is valid, false otherwise.</returns>
        public bool CheckPassword(BaseAuthenticationInfo info, string password)
        {
            // Returns false while stopped. The info argument must not be null because its AuthName
            // is read, and the check itself is done by the auth manager.
            if (!IsRunning)
            {
                return false;
            }
            return _authManager.CheckPassword(info.AuthName, password, info);
        }

        /// <summary>
        /// Notifies that the camera server has started successfully.
        /// </summary>
        protected virtual void OnStarted()
        {
            Started?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Notifies that the camera server has stopped.
        /// </summary>
        protected virtual void OnStopped()
        {
            Stopped?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Notifies when a new client connects to the server.
        /// </summary>
        /// <param name="client">The client that just connected.</param>
        protected virtual void OnClientConnected(ICameraClient client)
        {
            ClientConnected?.Invoke(this, new CameraServerArgs(client));
        }

        /// <summary>
        /// Notifies when a client connection is closed.
        /// </summary>
        /// <param name="client">The client that closed the connection.</param>
        protected virtual void OnClientDisconnected(ICameraClient client)
        {
            ClientDisconnected?.Invoke(this, new CameraServerArgs(client));
        }

        /// <summary>
        /// Called when authentication is required.
        /// </summary>
        /// <param name="client">The client that initiated the connection request.</param>
        /// <param name="method">The RTSP method of the request.</param>
        /// <returns>True if the client is accepted, false if the request should be rejected.</returns>
        protected virtual bool OnAuthenticationRequired(ICameraClient client, RtspMethod method)
        {
            // The default rejects the request whether or not the server is running. Override it to
            // accept requests.
            if (!IsRunning)
            {
                return false;
            }
            return false; // Default implementation returns false
        }

        /// <summary>
        /// Request for server authentication from the client.
        /// </summary>
        /// <remarks>
        /// To stop the request, return false from the event handler.
        /// </remarks>
        /// <param name="info">The authentication information data.</param>
        /// <param name="client">The client that initiated the request.</param>
        /// <returns>True if the password is set correctly, false if the request should be rejected.</returns>
        protected virtual bool OnAuthenticationRequested(BaseAuthenticationInfo info, ICameraClient client)
        {
            // While running, the default accepts every authentication request. Override it, for
            // example with a call to CheckPassword, to enforce credentials.
            if (!IsRunning)
            {
                return false;
            }
            return true; // Default implementation returns true
        }

        /// <summary>
        /// Called when authentication is required.
        /// </summary>
        /// <param name="client">The client that initiated the connection request.</param>
        /// <param name="method">The RTSP method of the request.</param>
        /// <returns>True if the client is accepted, false if the request should be rejected.</returns>
        bool ICameraServer.OnAuthenticationRequired(ICameraClient client, RtspMethod method)
        {
            // Explicit interface members forward to the protected virtuals, so a subclass override
            // also takes effect when the call is made through ICameraServer.
            return OnAuthenticationRequired(client, method);
        }

        /// <summary>
        /// Request for server authentication from the client.
        /// </summary>
        /// <remarks>
        /// To stop the request, return false from the event handler.
        /// </remarks>
        /// <param name="info">The authentication information data.</param>
        /// <param name="client">The client that initiated the request.</param>
        /// <returns>True if the password is set correctly, false if the request should be rejected.</returns>
        bool ICameraServer.OnAuthenticationRequested(BaseAuthenticationInfo info, ICameraClient client)
        {
            return OnAuthenticationRequested(info, client);
        }

        private bool ListenAddress(string localAddress, int port)
        {
            TransportType transportType = TransportType.TcpPassive;
            lock (_sync)
            {
                // Listening is refused until Start has run, so Start must be called before
                // SetListenAddress. Only passive TCP is used.
                if (!IsRunning)
                {
                    return false;
                }

                if (localAddress == null || localAddress.Trim() == "0.0.0.0")
                {
                    return ListenAnyPort(port, transportType);
                }
                // Throws VoIPException for a blank, unresolvable or non-local address before any
                // transport factory is registered.
                CheckLocalAddress(localAddress);
                OnStateChange(CameraServerState.TransportRegistration);
                RegisterTransportFactory(localAddress, transportType);
                OnStateChange(CameraServerState.StartListening);
                if (!_transportLayer.ListenPort(localAddress, port, transportType))
                {
                    // On failure the state falls back from StartListening to Started. The factory
                    // registered above is not removed here.
                    OnStateChange(CameraServerState.Started);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Returns the trimmed, resolved address. Throws VoIPException with code 10000 for null,
        /// blank, unresolvable or non-local input.
        /// </summary>
        private static string CheckLocalAddress(string localAddress)
        {
            List<IPAddress> localIPs = NetworkAddressHelper.GetLocalAddresses(true, false);
            // Loopback is always accepted even when the helper does not list it. A duplicate entry
            // does no harm, since only membership is tested.
            localIPs.Add(IPAddress.Loopback);

            if (localAddress == null)
            {
                throw new VoIPException(10000, "Local address cannot be empty or null.", null);
            }
            localAddress = localAddress.Trim();
            if (string.IsNullOrEmpty(localAddress))
            {
                throw new VoIPException(10000, "Local address cannot be empty or null.", null);
            }
            // Check for Listen on any port
            if (localAddress == "0.0.0.0")
            {
                return localAddress;
            }
            int retryCount = 3;
            IPEndPoint ipEndPoint = null;
            // Up to three attempts are made: the post-decrement test runs the body with retryCount
            // at 3, 2 and 1. A null after the third attempt counts as an invalid address.
            while (retryCount-- > 0)
            {
                ipEndPoint = IPEndPointResolver.CreateIPEndPoint(localAddress, false);
                if (ipEndPoint != null)
                {
                    break;
                }
            }
            if (ipEndPoint == null)
            {
                throw new VoIPException(10000, "Invalid local address." + localAddress, null);
            }
            string resolvedLocalAddress = ipEndPoint.Address.ToString();
            if (!localIPs.Any(localIP => localIP.ToString() == resolvedLocalAddress))
            {
                throw new VoIPException(10000, "Invalid local address. " + resolvedLocalAddress, null);
            }
            return resolvedLocalAddress;
        }

        private bool ListenAnyPort(int port, TransportType transportType)
        {
            List<IPAddress> localIps = NetworkAddressHelper.GetLocalAddresses(true, false);
            // Loopback is added only if it is missing, so the server never listens on it twice.
            if (!localIps.Contains(IPAddress.Loopback))
            {
                localIps.Add(IPAddress.Loopback);
            }
            bool success = true;
            foreach (IPAddress localAddress in localIps)
            {
                RegisterTransportFactory(localAddress, transportType);
                // The &= operator keeps trying every address after a failure but reports false if
                // any one fails. For example, with three addresses and one failed listen the
                // result is false, while the other two still listen.
                success &= _transportLayer.ListenPort(localAddress.ToString(), port, transportType);
            }
            return success;
        }

        private void RegisterTransportFactory(IPAddress localAddress, TransportType transportType)
        {
            RegisterTransportFactory(localAddress.ToString(), transportType);
        }

        private void RegisterTransportFactory(string localAddress, TransportType transportType)
        {
            _transportFactoryManager.AddTransportFactory(localAddress, transportType);
        }

        /// <summary>
        /// Notifies that the state of the camera server has changed.
        /// </summary>
        /// <param name="state">The new state of the camera server.</param>
        private void OnStateChange(CameraServerState state)
        {
            State = state;
            ServerStateChanged?.Invoke(this, new CameraServerStateChangedArgs(state));
        }

        private void OnClientCountChanged()
        {
            ClientCountChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
