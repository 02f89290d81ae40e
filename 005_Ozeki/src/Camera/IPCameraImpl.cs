using Ozeki.Common;
using Ozeki.Media;
using System;
using System.Threading.Tasks;

namespace Ozeki.Camera
{
    /// <summary>
    /// Thin wrapper around one IPCameraConnection. Every public property reads from that
    /// connection, and the background work for connect and start is scheduled here under a single
    /// lock.
    /// </summary>
    internal class IPCameraImpl : AbstractIPCamera, IDisposable
    {
        #region Private fields

        IPCameraConnection _camConnection;
        readonly object _sync;
        bool _connecting;
        bool _stopConnecting;

        #endregion
        #region Public properties

        /// <summary>
        /// Gets camera ID
        /// </summary>
        public override string ID
        {
            get { return _camConnection.ID; }
            // Writes through this setter are ignored. The value always comes from the connection.
            // The other read-only properties below behave the same way.
            protected set { }
        }

        /// <summary>
        /// Gets interaction between camera application and the camera
        /// </summary>
        public override CameraLog Log
        {
            get { return _camConnection.Log; }
            protected set { }
        }

        /// <summary>
        /// Gets host of the camera in the local network
        /// </summary>
        public override string Host
        {
            get { return _camConnection.Host; }
            protected set { }
        }

        /// <summary>
        /// Gets last known state of the camera
        /// </summary>
        public override CameraState State
        {
            get { return _camConnection.CameraState; }
            protected set { }
        }

        /// <summary>
        /// Gets the latest error
        /// </summary>
        public override IPCameraError Error
        {
            get { return _camConnection.CameraError; }
            protected set { }
        }

        /// <summary>
        /// Gets whether camera is capturing
        /// </summary>
        public override bool Capturing
        {
            get { return _camConnection.Capturing; }
            protected set { }
        }

        /// <summary>
        /// Gets whether camera is initialized
        /// </summary>
        public override bool Initialized
        {
            get { return _camConnection.Initialized; }
            protected set { }
        }
        
        /// <summary>
        /// Gets audio channel
        /// </summary>
        public override IAudioSender AudioChannel
        {
            get { return _camConnection.AudioChannel; }
            protected set { }
        }

        /// <summary>
        /// Gets video channel
        /// </summary>
        public override IVideoSender VideoChannel
        {
            get { return _camConnection.VideoChannel; }
            protected set { }
        }

        /// <summary>
        /// Gets ip or domain address of the camera in the local network
        /// </summary>
        public override string CameraAddress
        {
            get { return _camConnection.CameraAddress; }
            protected set { }
        }

        /// <summary>
        /// Gets current streaming RTSP URI
        /// </summary>
        public override string CurrentRtspUri
        {
            get { return _camConnection.CurrentRtspUri; }
            protected set { }
        }

        /// <summary>
        /// Gets domain host of the camera in the local network
        /// </summary>
        public override string DomainHost
        {
            get { return _camConnection.DomainHost; }
            protected set { }
        }

        /// <summary>
        /// Gets known port of the camera in the local network
        /// </summary>
        public override int Port
        {
            get { return _camConnection.Port; }
            protected set { }
        }

        /// <summary>
        /// Gets URI type of the camera in the local network
        /// </summary>
        public override CameraUriType UriType
        {
            get { return _camConnection.UriType; }
            protected set { }
        }

        /// <summary>
        /// Gets last known transport type of the camera
        /// </summary>
        public override CameraTransportType Transport
        {
            get { return _camConnection.PreferredTransportType; }
            protected set { }
        }

        /// <summary>
        /// Gets username of the camera in the local network
        /// </summary>
        public override string UserName
        {
            get { return _camConnection.UserName; }
            protected set { }
        }

        /// <summary>
        /// Gets password of the camera in the local network
        /// </summary>
        public override string Password
        {
            get { return _camConnection.Password; }
            protected set { }
        }

        /// <summary>
        /// Gets or sets the connection lost timeout of the camera connection
        /// </summary>
        public override int ConnectionLostTimeout
        {
            get { return _camConnection.ConnectionLostTimeout; }
            // This is the only property that writes through to the connection.
            set { _camConnection.ConnectionLostTimeout = value; }
        }

        #endregion
        #region Constructor

        internal IPCameraImpl(DependencyContainer container, string domainHost, string userName, string password, CameraTransportType preferredTransportType, bool getCameraInfos) : base()
        {
            // The lock object must exist before InitializeConnection runs, because that method
            // locks on it.
            _sync = new object();
            // The connection must be created before any property is read, since every getter
            // dereferences it.
            _camConnection = new IPCameraConnection(domainHost, userName, password, preferredTransportType, container);
            bool isInitialized = InitializeConnection(getCameraInfos);
            Initialized = isInitialized;          
        }

        #endregion
        #region Public methods

        /// <summary>
        /// Stops receiving video or audio packets
        /// </summary>
        public override void Stop()
        {
            StopListening();
        }

        /// <summary>
        /// Creates a connection with camera
        /// </summary>
        public override void Connect()
        {
            // The _connecting flag makes repeated calls return without doing anything. The flag
            // clears when ConnectSync returns, when a Connected state arrives, or when
            // StopConnecting runs.
            lock ( _sync )
            {
                if ( _connecting )
                    return;

                _connecting = true;
                _stopConnecting = false;

                // Listeners get OnConnecting only when starting from Unavailable, not when the
                // camera is already known to be reachable.
                if ( State == CameraState.Unavailable )
                    OnConnecting();

                // The blocking connect runs on the thread pool. The lock is held only while the
                // task is scheduled, and the connect result is not observed here.
                var task = Task.Factory.StartNew( ( ) =>
                {
                    ConnectSync();
                } );
            }
        }

        /// <summary>
        /// Sets connection alive and starts receiving video and audio packets
        /// </summary>
        public override void Start()
        {
            Start( null );
        }

        /// <summary>
        /// Sets connection alive and starts receiving video and audio packets in specified stream
        /// </summary>
        public override void Start( IPCameraStream stream )
        {
            Start( stream, ListenedMedia.AudioAndVideo );
        }

        /// <summary>
        /// Sets connection alive and starts receiving packets in specified stream
        /// </summary>
        public override void Start( IPCameraStream stream, ListenedMedia listenedMedia )
        {
            lock ( _sync )
            {
                bool connectingHere = false;
                // When the camera is Unavailable, Start doubles as a connect request. A second
                // call made while that connect is still pending returns without scheduling
                // anything.
                if ( State == CameraState.Unavailable )
                {
                    if ( _connecting )
                        return;
                    else
                    {
                        _connecting = true;
                        connectingHere = true;
                        // This clears a stop request left over from an earlier attempt, so this
                        // new attempt can proceed.
                        _stopConnecting = false;
                        OnConnecting();
                    }
                }

                // StopConnecting may already have run. In that case nothing is scheduled, even if
                // the camera is no longer Unavailable.
                if ( _stopConnecting )
                    return;

                // Listening starts on the thread pool, so the caller does not wait for the stream
                // to open.
                var task = Task.Factory.StartNew( ( ) =>
                {
                    Capturing = StartSync( stream, listenedMedia );
                    if ( connectingHere )
                        _connecting = false;
                } );
            }
        }

        /// <summary>
        /// Stops receiving video or audio packets and closes connection with the camera
        /// </summary>
        public override void Disconnect()
        {
            lock ( _sync )
            {
                // Disconnect is ignored while a connect is in flight. StopConnecting is the call
                // that aborts an attempt.
                if ( _connecting )
                    return;

                // With nothing to close, no disconnect is issued.
                if ( State == CameraState.Unavailable )
                    return;

                _camConnection.DisconnectAsync();
            }
        }

        /// <summary>
        /// Stops receiving video or audio packets
        /// </summary>
        public override void StopListening()
        {
            _camConnection.StopListening();
        }

        /// <summary>
        /// Stops the ongoing connection attempt
        /// </summary>
        internal override void StopConnecting()
        {
            lock ( _sync )
            {
                // This returns without raising OnDisconnecting when no attempt is pending, so the
                // event fires at most once per attempt.
                if ( !_connecting )
                    return;

                _connecting = false;
                // This flag blocks Start from scheduling listening until a later Connect, or a
                // Start from the Unavailable state, clears it again.
                _stopConnecting = true;
                Capturing = false;

                OnDisconnecting();
            }
        }

        #endregion
        #region Private methods

        private bool ConnectSync()
        {
            var result = _camConnection.Connect( false );
            // The flag is cleared whether or not the connect succeeded, so a later Connect or
            // Start can retry.
            _connecting = false;
            return result;
        }

        private bool StartSync( IPCameraStream stream = null, ListenedMedia listenedMedia = ListenedMedia.AudioAndVideo )
        {
            return _camConnection.StartListening( stream, listenedMedia );
        }

        private bool InitializeConnection( bool getCameraInfos )
        {
            lock ( _sync )
            {
                // With no connection, initialization reports failure without subscribing any
                // handlers.
                if ( _camConnection == null )
                    return false;

                // These handlers are attached before CreateSession, so events raised during
                // session creation already reach listeners.
                _camConnection.CameraStateChanged += _camConnection_CameraStateChanged;
                _camConnection.CameraErrorOccured += _camConnection_CameraErrorOccurred;
                _camConnection.RtspUriReceived += _camConnection_RtspUriReceived;
                _camConnection.AuthenticationRequested += _camConnection_AuthenticationRequested;
                _camConnection.SetupCompleted += _camConnection_SetupCompleted;
                bool isSuccessful = false;

                if ( getCameraInfos )
                {
                    try
                    {
                        // This contacts the camera synchronously, so the constructor blocks until
                        // it returns.
                        isSuccessful = _camConnection.CreateSession( _camConnection.DomainHost );
                    }
                    catch ( Exception ex )
                    {
                        // An exception is reported as a NoEndPoint error instead of propagating.
                        // isSuccessful stays false, so the failure path below runs.
                        _camConnection.OnCameraErrorOccured( IPCameraError.NoEndPoint, "Exception occured during CreateSession at InitializeConnection: " + ex.Message + " at " + ex.StackTrace );
                    }

                    // On failure only the first three handlers are detached.
                    // AuthenticationRequested and SetupCompleted stay attached.
                    if ( !isSuccessful )
                    {
                        _camConnection.CameraStateChanged -= _camConnection_CameraStateChanged;
                        _camConnection.CameraErrorOccured -= _camConnection_CameraErrorOccurred;
                        _camConnection.RtspUriReceived -= _camConnection_RtspUriReceived;
                        return false;
                    }
                }

                // When getCameraInfos is false, this succeeds without contacting the camera.
                return true;
            }
        }

        private void _camConnection_AvailableStreamsChanged( object sender, EventArgs e )
        {
            OnAvailableStreamsChanged();
        }

        private void _camConnection_SetupCompleted( object sender, GenericEventArgs<RtspClientInfo> e )
        {
            OnSetupCompleted( e );
        }

        private void _camConnection_AuthenticationRequested( object sender, CameraErrorEventArgs e )
        {
            OnAuthenticationRequested( e );
        }

        private void _camConnection_RtspUriReceived( object sender, CameraRtspUriEventArgs e )
        {
            OnRtspUriReceived( e );
        }

        private void _camConnection_CameraErrorOccurred( object sender, CameraErrorEventArgs e )
        {
            OnCameraErrorOccurred( e );
        }

        private void _camConnection_CameraStateChanged( object sender, CameraStateEventArgs e )
        {
            // Local flags are updated before listeners hear of the change, so a handler that reads
            // Capturing sees the new value.
            switch ( e.State )
            {
                case CameraState.Connected:
                    // Reaching Connected ends the pending attempt, which lets Connect and Start
                    // run again.
                    _connecting = false;
                    Capturing = false;
                    break;
                case CameraState.Unavailable:
                    Capturing = false;
                    // Losing the camera is reported to listeners as a disconnect, in addition to
                    // the state change.
                    OnDisconnecting();
                    break;
                case CameraState.Error:
                    Capturing = false;
                    break;
                // Capturing is the only state that sets the flag to true; every listed state
                // besides it sets the flag to false.
                case CameraState.Capturing:
                    Capturing = true;
                    break;
                case CameraState.Inactive:
                    Capturing = false;
                    break;
                case CameraState.Connecting:
                    Capturing = false;
                    break;
                // Any other state leaves Capturing unchanged but is still forwarded.
                default:
                    break;
            }
            OnCameraStateChanged( e );
        }

        #endregion
        #region Dispose

        /// <summary>
        /// The dispose method that implements IDisposable.
        /// </summary>
        public override void Dispose()
        {

            // The connection is released before OnDisposed fires, so handlers of that event must
            // not read properties that depend on a live connection.
            _camConnection.Dispose();
            Initialized = false;
            OnDisposed();
        }
        #endregion
    }
}
