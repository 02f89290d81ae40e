using Ozeki.Common;
using Ozeki.Media;
using System;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Net;

namespace Ozeki.Camera
{
    /// <summary>
    /// Manages connection to the camera. The user need not know the underlying transport technologies or realtime streaming protocols
    /// as this class will try to detect and choose them automatically. Use the StartListening method to commence listening.
    /// </summary>
    internal class IPCameraConnection : IDisposable
    {
        /// <summary>
        /// Gets the current host of the camera.
        /// </summary>
        internal string Host { get; private set; }
        /// <summary>
        /// Gets the current state of the camera.
        /// </summary>
        internal CameraState CameraState { get; private set; }
        /// <summary>
        /// Gets the last known error of the camera.
        /// </summary>
        internal IPCameraError CameraError{ get; private set; }
        /// <summary>
        /// Gets or Sets the timeout value which is recommended to be set. Specifies the amount of time to wait if no media data is received before announcing a connection loss.
        /// The default value is 10 seconds, minimum value is 1 (second).
        /// </summary>
        internal int ConnectionLostTimeout
        {
            get { return _connectionLostTimeout; }
            set { SetConnectionLostTimeout(value); }
        }
        public OzLogSource LogSource = OzLogSource.Create("IPCamera Connection");

        /// <summary>
        /// Gets the domain host from which the camera receives data.
        /// </summary>
        internal string DomainHost { get; private set; }
        /// <summary>
        /// Gets the unique ID from which the connection is identified.
        /// </summary>
        internal string ID { get; private set; }
        /// <summary>
        /// Gets the camera address as given by the user.
        /// </summary>
        internal string CameraAddress { get; private set; }
        /// <summary>
        /// Gets the user name by which the connection is access-protected.
        /// </summary>
        internal string UserName { get; private set; }
        /// <summary>
        /// Gets the password by which the connection is access-protected.
        /// </summary>
        internal string Password { get; private set; }
        /// <summary>
        /// Gets the preferred transport type of the camera.
        /// </summary>
        internal CameraTransportType PreferredTransportType { get; private set; }
        /// <summary>
        /// Gets the audio channel for the camera.
        /// </summary>
        internal IPCameraAudioSender AudioChannel { get; private set; }
        /// <summary>
        /// Gets the video channel for the camera.
        /// </summary>
        internal IVideoSender VideoChannel { get; private set; }
        /// <summary>
        /// Gets the URI type used for the connection.
        /// </summary>
        internal CameraUriType UriType { get; private set; }
        /// <summary>
        /// Gets the video source for the camera.
        /// </summary>
        internal IPCameraVideoSender VideoSource { get; private set; }
        /// <summary>
        /// Gets the current capturing status of streams of the camera. 
        /// </summary>
        internal bool Capturing { get; private set; }
        /// <summary>
        /// Gets the current initialized status of the camera.
        /// </summary>
        internal bool Initialized { get; private set; }
        /// <summary>
        /// Gets the current port number of the camera.
        /// </summary>
        internal int Port { get; private set; }

        /// <summary>
        /// Gets the log of the camera for rtsp and connection debug messages.
        /// </summary>
        internal CameraLog Log { get; private set; }

        private RtspCameraClient _client;
        private NetworkCredential _credential;
        private Uri _uri;
        private ListenedMedia _listenedMedia;
        private OzResolution _resolution;
        private float _frameRate;
        private bool _reInitedRtspClient;
        private bool _httpUriSet;
        private bool _rtspUriSet;
        private bool _cameFromStart;
        private bool _firstStart;
        private bool _dataReceived;
        private int _connectionLostTimeout;
        private int _offlineCounter;
        private int _offlineCameraTimer;
        private Timer _cameraOfflineTimer;
        private string _rtspUri;
        private DependencyContainer _dependencies;
        private bool _disconnecting;        

        internal IPCameraConnection(string domainHost, string userName, string password, CameraTransportType preferredTransportType, DependencyContainer dependencies)
        {
            ID = UniqueIdGenerator.GenerateId();
            _httpUriSet = false;
            _rtspUriSet = false;
            _cameFromStart = false;
            _firstStart = true;               
            Host = domainHost;            
            PreferredTransportType = preferredTransportType;
            SetConnectionLostTimeout(10);
            _offlineCameraTimer = 1000;
            CameraAddress = domainHost;
            _dependencies = dependencies;
            CameraState = CameraState.Disconnected;
            CameraError = IPCameraError.NoError;

            // A null host becomes an empty string here, so the Contains and ToUpper calls below
            // never see null.
            domainHost = ((string.IsNullOrEmpty(domainHost)) ? string.Empty : domainHost.Trim());            
            CheckDomainType(domainHost);

            // The second assignment overrides the first, so a new connection starts out listening
            // to both audio and video.
            _listenedMedia = ListenedMedia.Audio;
            _listenedMedia = ListenedMedia.AudioAndVideo;
            UserName = userName;
            Password = password;
            DomainHost = domainHost;
            CurrentRtspUri = string.Empty;
            VideoSource = new IPCameraVideoSender();
            AudioChannel = new IPCameraAudioSender();
            VideoChannel = VideoSource;

            Log = new CameraLog();
            Log.EnableChanged += Log_EnableChanged;

            // Only an address with a colon can carry an explicit port; otherwise Port keeps its
            // default of zero.
            if (domainHost.Contains(":"))
            {
                Port = GetPort();
            }
            SetOfflineCameraTimer();
        }

        private int GetPort()
        {
            string line = DomainHost;
            string pattern = @"^(?<proto>\w+)://[^/]+?(?<port>:\d+)?/";
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pattern);
            var match = regex.Match(line);          
          
            if (!match.Success)
            {
                return 0;
            }
            string newPort = match.Groups["port"].Value;
            if (newPort.Contains(":"))
            {
                newPort = newPort.Replace(":", string.Empty);                
                // The pattern only captures digits after the colon, but a number larger than Int32
                // would still make int.Parse throw.
                return int.Parse(newPort);
            }
            return 0;
        }

        private void SetConnectionLostTimeout(int timeout)
        {
            // Values below one are raised to one, so the loss check always needs at least one full
            // timer tick without media.
            _connectionLostTimeout = (timeout < 1) ? 1 : timeout;
        }
        private void SetOfflineCameraTimer()
        {
            // Each call builds a fresh timer with the handler attached, so this is meant to run
            // once, from the constructor.
            _offlineCounter = 0;
            _dataReceived = false;
            // With a 1000 ms interval and the default timeout of 10, about 10 seconds with no
            // media pass before ConnectionLost is raised.
            _cameraOfflineTimer = new Timer() { AutoReset = true, Interval = _offlineCameraTimer };
            _cameraOfflineTimer.Elapsed += _cameraOfflineTimer_Elapsed;
        }
        private void _cameraOfflineTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Any media since the last tick resets the count, so only consecutive silent ticks add
            // up to a connection loss.
            if (_dataReceived)
            {
                _offlineCounter = 0;
            }
            else
            {
                _offlineCounter++;
            }
           
            // The flag is cleared on each tick so that the next tick only sees media that arrived
            // after this one.
            _dataReceived = false;
            // The second check stops ConnectionLost from being raised again while it is already
            // the recorded error.
            if ((_offlineCounter >= _connectionLostTimeout) && CameraError != IPCameraError.ConnectionLost) // timeout ~ ConnectionLostTimeout * 1000 [ms] / _cameraOfflineTimer!
            {
                // The timer is stopped before the error is raised, because raising it starts an
                // asynchronous disconnect and no further ticks are wanted.
                _cameraOfflineTimer.Stop();    
                OnCameraErrorOccured(IPCameraError.ConnectionLost);                
            }
        }

        /// <summary>
        /// Occurs when the video source IP address changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NetworkManager_SettingIPAddress(object sender, EventArgs e)
        {                        
            DisconnectAsync();                                               
        }

        /// <summary>
        /// Connects to the device.
        /// </summary>
        internal bool Connect(bool fromStart = false)
        {            
            try
            {                
                if (string.IsNullOrEmpty(DomainHost))
                {
                    OnCameraErrorOccured(IPCameraError.NoEndPoint,"Domain host is not defined at Connect().");
                    OnStateChanged(CameraState.Disconnected);
                    OzLogger.Log(LogSource, LogLevel.Error, "Connection to camera. The video source URL is invalid: '" + DomainHost + "'.");
                    return false;
                }
                // Only a disconnected camera can connect. Any other state returns false and leaves
                // the current state unchanged.
                if (CameraState != CameraState.Disconnected)
                {
                    return false;
                }

                bool doConnect = false;
                if (CameraState == CameraState.Disconnected)
                {
                    // A new attempt forgets the last attempt's error, so the same error is
                    // reported again.
                    CameraError = IPCameraError.NoError;
                    OnStateChanged(CameraState.Connecting);
                    OzLogger.Log(LogSource, LogLevel.Info, "Connecting to: '" + DomainHost + "'.");
                    // CreateSession only rewrites DomainHost and parses it as a Uri. No network
                    // traffic happens here; streaming begins in RegisterClient.
                    doConnect = CreateSession(DomainHost);                    
                }
                if (!doConnect)
                {                    
                    OnStateChanged(CameraState.Disconnected);
                    return false;
                }

                OnStateChanged(CameraState.Connected);
                return true;
            }
            catch (IPCameraException ex)
            {
                // The error type is carried as the exception message, so these comparisons depend
                // on the text produced by the enum's ToString.
                if (ex.Message == IPCameraError.ConnectionFailure.ToString())
                {
                    OnCameraErrorOccured(IPCameraError.ConnectionFailure);
                    OnStateChanged(CameraState.Disconnected);
                }
                else if (ex.Message == IPCameraError.NoEndPoint.ToString())
                {
                    OnCameraErrorOccured(IPCameraError.NoEndPoint,"Exception during Connect: " + ex.Message + " at: " + ex.StackTrace);
                    OnStateChanged(CameraState.Disconnected);
                }
            }
            catch (Exception)
            {
                OnCameraErrorOccured(IPCameraError.ConnectionFailure);
                OnStateChanged(CameraState.Disconnected);
            }            
            return false;
        }        

        /// <summary>
        /// Creates the uri from the domain host.
        /// </summary>
        /// <param name="domainUri"></param>
        /// <returns></returns>
        internal bool CreateSession(string domainUri)
        {            
            try
            {
               if (string.IsNullOrEmpty(DomainHost))
                {
                    OnCameraErrorOccured(IPCameraError.NoEndPoint,"Domain host is not defined.");
                    OnStateChanged(CameraState.Disconnected);
                    return false;
                } 

                // CreateUri may replace DomainHost, so the Uri has to be parsed after it. A
                // malformed result throws and is reported as NoEndPoint.
                CreateUri(domainUri);                               
                _uri = new Uri(DomainHost);                
                
                return true;
            }
            catch(Exception ex)
            {
                OnCameraErrorOccured(IPCameraError.NoEndPoint,"Exception during CreateSession: " + ex.Message + " at " + ex.StackTrace);
                throw new IPCameraException(IPCameraError.NoEndPoint.ToString(), ex);
            }
        }

        /// <summary>
        /// Disconnects asynchronously.
        /// </summary>
        internal void DisconnectAsync()
        {
            InnerDisconnectAsync();
        }

        /// <summary>
        /// Asynchronous disconnect.
        /// </summary>
        private void InnerDisconnectAsync()
        {            
            // The disconnect runs on a pool thread, so callers return before the client has
            // actually been disconnected.
            Task.Factory.StartNew(Disconnect);
        }

        private void Disconnect()
        {
            // This guard stops overlapping disconnects, for example one started by an error
            // handler while another is already running.
            if (_disconnecting)
                return;

            try
            {
                _disconnecting = true;
                if (_client != null)
                {
                    // In the Connecting state the client is left alone, because Connected and the
                    // states ordered after it are the only ones treated as having a live client.
                    if (CameraState >= CameraState.Connected || CameraState == CameraState.Disconnected)
                    {
                        WireDownEvents();
                        _client.Disconnect();
                        _client = null;
                    }                    
                }
                if (CameraState != CameraState.Disconnected)
                {
                    OnStateChanged(CameraState.Disconnected);
                }
            }
            catch (System.Exception)
            {
                OnCameraErrorOccured(IPCameraError.ConnectionFailure);
                OnStateChanged(CameraState.Disconnected);
            }
            finally
            {
                // Cleared even when an exception was thrown above, so later disconnects still run.
                _disconnecting = false;
            }
        }

        /// <summary>
        /// Occurs when the video source gets a rtsp uri which is working on it.
        /// </summary>
        internal event EventHandler<CameraRtspUriEventArgs> RtspUriReceived;
        private void OnRtspUriReceived(string rtspUri)
        {
            EventHandler<CameraRtspUriEventArgs> handler = RtspUriReceived;
            if (handler != null)
            {
                handler(this, new CameraRtspUriEventArgs(rtspUri));
            }
        }

        /// <summary>
        /// Occurs when the connection was fully established.
        /// </summary>
        internal event EventHandler<GenericEventArgs<RtspClientInfo>> SetupCompleted;
        private void OnSetupCompleted(GenericEventArgs<RtspClientInfo> e)
        {
            EventHandler<GenericEventArgs<RtspClientInfo>> handler = SetupCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal event EventHandler<CameraErrorEventArgs> AuthenticationRequested;
        /// <summary>
        /// Occurs when an error has happened.
        /// </summary>
        internal event EventHandler<CameraErrorEventArgs> CameraErrorOccured;
        internal void OnCameraErrorOccured(IPCameraError error, string innerException = null)
        {
            // Repeating the same error within one attempt is ignored (Connect clears it). This keeps
            // handlers from firing twice and stops ConnectionLost from retriggering a disconnect.
            if (CameraError == error)
            {
                return;
            }
            CameraError = error;
            CameraErrorEventArgs e = new CameraErrorEventArgs(error, innerException);
            EventHandler<CameraErrorEventArgs> handler = CameraErrorOccured;
            if (handler != null)
            {
                handler(this, e);
            }
            // An authentication failure raises two events: the general error event and the
            // AuthenticationRequested event.
            if (error == IPCameraError.AuthenticationFailure)
            {
                EventHandler<CameraErrorEventArgs> authEventHandler = AuthenticationRequested;
                if (authEventHandler != null)
                {
                    authEventHandler(this, e);
                }
            }

            // Every error except these four drops the connection. NoError must stay on this list
            // because reaching Capturing reports it.
            if (error != IPCameraError.PTZError && error != IPCameraError.NoError && error != IPCameraError.UnsupportedAudioFormat && error != IPCameraError.UnsupportedVideoFormat)
            {
                DisconnectAsync();
                OnStateChanged(CameraState.Disconnected);
            }
        }

        /// <summary>
        /// Occurs when the capturing state of the camera changed.
        /// </summary>
        internal event EventHandler<CameraStateEventArgs> CameraStateChanged;
        private void OnStateChanged(CameraState state)
        {
            // A repeated state is ignored, so handlers only ever see real transitions.
            if (CameraState == state)
            {
                return;
            }
            CameraState = state;
            // The offline timer only runs while the camera is Capturing, so no media is expected
            // in any other state.
            if (CameraState != CameraState.Capturing && _cameraOfflineTimer != null)
            {
                _cameraOfflineTimer.Stop();
            }
            if (CameraState == CameraState.Capturing)
            {
                if (_cameraOfflineTimer != null)
                {
                    _cameraOfflineTimer.Start();
                }                
                // Reaching Capturing clears the last error. This also lets a later ConnectionLost
                // be reported again.
                OnCameraErrorOccured(IPCameraError.NoError);
            }

            EventHandler<CameraStateEventArgs> handler = CameraStateChanged;            
            if (handler != null)
            {
                handler(this, new CameraStateEventArgs(state));
            }
        }        

        /// <summary>
        /// Starts to listen for incoming IP camera streaming.
        /// </summary>
        internal bool StartListening(IPCameraStream stream = null, ListenedMedia listenedMedia = ListenedMedia.AudioAndVideo)
        {
            InnerStartListening(stream, listenedMedia);
            return true;
        }

        /// <summary>
        /// If the protocols are not yet initialized, first initializes them, then it starts to listen for incoming IP camera streaming.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private bool InnerStartListening(IPCameraStream stream = null, ListenedMedia listenedMedia = ListenedMedia.AudioAndVideo)
        {
            try
            {
                if (string.IsNullOrEmpty(DomainHost))
                {
                    OnCameraErrorOccured(IPCameraError.NoEndPoint, "Domain host is not defined at InnerStartListening().");
                    OnStateChanged(CameraState.Disconnected);
                    OzLogger.Log(LogSource, LogLevel.Info, "Connection accept incoming stream. The source is invalid: '" + DomainHost + "'.");
                    return false;
                }

                if(CameraState == CameraState.Disconnected)
                {
                    // Connect is synchronous, so the state checks below already see its result.
                    Connect(true); // here we start a new Connection
                    _cameFromStart = true;
                }
                if (CameraState == CameraState.Connected)
                {                    
                    CurrentRtspUri = DomainHost;                    
                    RegisterClient();
                }
                // The first call to start that reaches Capturing returns early, before any change
                // of listened media is handled.
                if(_firstStart && CameraState == CameraState.Capturing)
                {
                    _firstStart = false;
                    return true;
                }
                // Changing the listened media tears down the stream, returns to Connected, and
                // then registers a new client with the new setting.
                if(_listenedMedia != listenedMedia)
                {
                    DisconnectStream();                    
                    _listenedMedia = listenedMedia;
                    Connect(true);

                    if (CameraState == CameraState.Connected)
                    {
                        RegisterClient();                        
                    }
                }
                else
                {
                    _listenedMedia = listenedMedia;
                }
                return true;
            }
            catch (IPCameraException ex)
            {
                if (ex.Message == IPCameraError.ConnectionFailure.ToString())
                {
                    OnCameraErrorOccured(IPCameraError.ConnectionFailure);
                    // A connection failure here moves the state to Connected rather than
                    // Disconnected, unlike the other cases.
                    OnStateChanged(CameraState.Connected);
                }
                else if (ex.Message == IPCameraError.AuthenticationFailure.ToString())
                {
                    OnCameraErrorOccured(IPCameraError.AuthenticationFailure);
                    OnStateChanged(CameraState.Disconnected);
                }
                else if (ex.Message == IPCameraError.NoEndPoint.ToString())
                {
                    OnCameraErrorOccured(IPCameraError.NoEndPoint,"Exception during InnerStartListening: " + ex.Message + " at " + ex.StackTrace);
                    OnStateChanged(CameraState.Disconnected);
                }
                return false;
            }
            catch (System.Exception)
            {
                OnCameraErrorOccured(IPCameraError.ConnectionFailure);
                OnStateChanged(CameraState.Disconnected);
                return false;
            }
        }

        /// <summary>
        /// Stops to listen for incoming IP camera streaming.
        /// </summary>
        internal void StopListening()
        {
            InnerStopListening();
        }
        /// <summary>
        /// Stops to listen for incoming IP camera streaming .
        /// </summary>
        private void InnerStopListening()
        {
            try
            {
                // The client is only torn down while Streaming or Capturing. In other states it is
                // kept, and only the state is set to Disconnected.
                if (_client != null && (CameraState == CameraState.Streaming || CameraState == CameraState.Capturing))
                {
                    _client.Disconnect();
                    WireDownEvents();
                    _client = null;
                }

                if (CameraState != CameraState.Disconnected)
                {
                    OnStateChanged(CameraState.Disconnected);
                }
            }
            catch (System.Exception)
            {
                // Any failure is rethrown as ConnectionFailure, carrying the error in the message
                // as the catch blocks in this class expect.
                throw new IPCameraException(IPCameraError.ConnectionFailure.ToString());
            }
        }

        #region Log methods
        private void Log_EnableChanged(object sender, CameraEnableLogArgs e)
        {
            if (_client != null)
            {
                if (e.Enable)
                {
                    _client.LogSubscribe();
                }
                else
                {
                    _client.LogUnSubscribe();
                }
            }
        }
        private void _client_Logged(object sender, OzLoggerEventArgs e)
        {
            if (Log.Enabled)
            {
                Log.Add(e.LogMessage);
            }
        }
        #endregion

        /// <summary>
        /// Registers the Rtsp client.
        /// </summary>
        private void RegisterClient()
        {
            try
            {
                // The state is set to Streaming before the client exists, so the Capturing state
                // can only come later, from StreamingStarted.
                OnStateChanged(CameraState.Streaming);               
                CreateRtspClient(PreferredTransportType);
            }
            catch (System.Exception ex)
            {
                string tmp = string.Empty;
                
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    tmp = ex.Message.Trim().ToUpper();
                }

                // Client errors are sorted by matching upper-case words in the exception message.
                // Errors that match neither group are reported here as a connection failure.
                if (tmp.Contains("INVALID URL") || tmp.Contains("COULD NOT RESOLVE HOST") || tmp.Contains("COULD NOT GET ") || tmp.Contains("ENDPOINT"))
                {
                    throw new IPCameraException(IPCameraError.NoEndPoint.ToString());
                }
                else
                {
                    if (!string.IsNullOrEmpty(tmp))
                    {
                        if (tmp.Contains("AUTHENTICATION") || tmp.Contains("AUTHORIZ"))
                        {
                            throw new IPCameraException(IPCameraError.AuthenticationFailure.ToString());
                        }
                    }
                }
                OnCameraErrorOccured(IPCameraError.ConnectionFailure);
                OnStateChanged(CameraState.Disconnected);
            }
        }
        /// <summary>
        /// Creates a new Rtsp Client.
        /// </summary>
        /// <param name="transportType"></param>
        private void CreateRtspClient(CameraTransportType transportType = CameraTransportType.UDP)
        {            
            // The handlers of the previous client are removed first, so the old client cannot feed
            // media or errors into this connection.
            _cameraOfflineTimer.Stop();
            WireDownEvents();                

            IRtspClientFactory clientFactory = _dependencies.Resolve<IRtspClientFactory>();
            NetworkCredential credentials = new NetworkCredential(UserName, Password);
            // The session is opened on CurrentRtspUri, which InnerStartListening sets to
            // DomainHost just before this call.
            RtspConfig newConfig = new RtspConfig(CurrentRtspUri, credentials, transportType.AsTransportType());
            _client = clientFactory.GetClient(newConfig);

            // These three handlers are not removed by WireDownEvents. The factory hands back the
            // same client for the same config, so they are removed first to be added only once.
            _client.SetupCompleted -= _client_SetupCompleted;
            _client.RtspHeadRecevied -= _client_RtspHeadReceived;
            _client.Logged -= _client_Logged;
            _client.SetupCompleted += _client_SetupCompleted;
            _client.RtspHeadRecevied += _client_RtspHeadReceived;
            _client.Logged += _client_Logged;            
            WireUpEvents();            
            _client.Connect();
        }
        private void _client_SetupCompleted(object sender, GenericEventArgs<RtspClientInfo> e)
        {
            OnSetupCompleted(e);
        }
        private void _client_RtspHeadReceived(object sender, RtspHeadReceivedArgs e)
        {            
            if (e == null)
                return;

            if (Log.Rtsp.Enabled)
            {
                Log.Rtsp.Add(new OzLogMessage(LogSource, LogLevel.Info, string.Empty, e.Message, false));
            }
        }

        /// <summary>
        /// Wires the client's component events.
        /// </summary>
        private void WireUpEvents()
        {
            if(_client == null)
            {
                return;
            }
            _client.MediaDataReceived += _client_MediaReceived;
            _client.DataTimeoutOccurred += _client_DataTimeoutOccurred;
            _client.StreamingStarted += _client_StreamingStarted;
            _client.ErrorOccurred += _client_ErrorOccurred;
        }
        /// <summary>
        /// Detaches the client's component events.
        /// </summary>
        private void WireDownEvents()
        {
            if (_client == null)
            {
                return;
            }
            _client.MediaDataReceived -= _client_MediaReceived;
            _client.DataTimeoutOccurred -= _client_DataTimeoutOccurred;
            _client.StreamingStarted -= _client_StreamingStarted;
            _client.ErrorOccurred -= _client_ErrorOccurred;
        }
        /// <summary>
        /// Handles MediaDataReceived event of the RtspCameraClient. Sends the frame to cameras to render.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _client_MediaReceived(object sender, MediaData e)
        {
            // Marking that data arrived keeps the offline timer from counting this tick as silent.
            _dataReceived = true;
            switch (e.MediaType)
            {
                case MediaType.Audio:
                    if (_listenedMedia == ListenedMedia.AudioAndVideo || _listenedMedia == ListenedMedia.Audio)
                    {
                        // The "as" casts give null if the payload type does not match its
                        // MediaType, and null is passed straight on.
                        var frame = e as AudioData;
                        AudioChannel.AudioDataReceived(frame);
                    }
                    break;
                case MediaType.Video:
                    if (_listenedMedia == ListenedMedia.AudioAndVideo || _listenedMedia == ListenedMedia.Video)
                    {
                        var frame = e as VideoData;
                        VideoSource.OnVideoReceivedFromCamera(frame);
                    }
                    break;
            }
        }
        private void _client_DataTimeoutOccurred(object sender, EventArgs e)
        {
            _cameraOfflineTimer.Stop();                
            if (_client == null)
            {
                return;
            }
            _client.Disconnect();
            WireDownEvents();

            // The transport fallback is tried only once per connection, because the flag is never
            // reset. A second timeout leaves the client disconnected with no further retry.
            if (_reInitedRtspClient)
            {
                return;
            }
            var newTransport = SwitchTransportType();           
            CreateRtspClient(newTransport);           
            _reInitedRtspClient = true;                        
        }
        /// <summary>
        /// The fallback is always based on the preferred transport, so UDP switches to TCP, TCP
        /// switches to UDP, and any other value falls back to UDP.
        /// </summary>
        private CameraTransportType SwitchTransportType()
        {
            switch (PreferredTransportType)
            {
                case CameraTransportType.UDP:
                    return CameraTransportType.TCP;
                case CameraTransportType.TCP:
                    return CameraTransportType.UDP;
                default:
                    return CameraTransportType.UDP;
            }
        }
        /// <summary>
        /// Handles the StreamingStarted event of the Rtsp client.
        /// </summary>
        /// <param name="sender">Client which started streaming.</param>
        /// <param name="e">Event arguments.</param>
        private void _client_StreamingStarted(object sender, EventArgs e)
        {
            OnStateChanged(CameraState.Capturing);             
            _cameraOfflineTimer.Start();

            string fmtpValue = string.Empty;
            MediaChannelDescription mediaChannelDescription = null;

            // The fmtp value of the first video channel in the SDP is passed to the video source.
            // If there is no video channel or no fmtp attribute, an empty string is used.
            foreach (MediaChannelDescription description in _client.ConnectionInfo.SDP.MediaChannels)
            {
                if (description.MediaType == MediaType.Video)
                {
                    mediaChannelDescription = description;
                    break;
                }
            }

            if (mediaChannelDescription != null)
            {
                foreach (SessionAttribute attribute in mediaChannelDescription.Attributes)
                {
                    if (attribute.Name == "fmtp")
                    {
                        fmtpValue = attribute.Value;
                        break;
                    }
                }
            }

            VideoSource.Fmtp = fmtpValue;
        }
        /// <summary>
        /// Handles the ErrorOccurred event of the Rtsp client.
        /// </summary>
        /// <param name="sender">Client which caused the error.</param>
        /// <param name="e">Event arguments.</param>
        private void _client_ErrorOccurred(object sender, RtspErrorEventArgs e)
        {
            switch (e.ErrorType)
            {
                // A connection error is a ConnectionFailure, an authentication error an
                // AuthenticationFailure; NoData raises no error. The state still becomes
                // Disconnected in every case.
                case RtspErrorType.Connection:
                    OnCameraErrorOccured(IPCameraError.ConnectionFailure);
                    break;
                case RtspErrorType.Authentication:
                    OnCameraErrorOccured(IPCameraError.AuthenticationFailure);
                    break;
            }
            OnStateChanged(CameraState.Disconnected);
        }
        /// <summary>
        /// Creates Uri from user defined domain host if it is necessary to add or change it.
        /// </summary>
        /// <param name="domainHost"></param>
        private void CreateUri(string domainHost)
        {
            CheckUriType();

            // Only the text "localhost" is replaced, and it is replaced wherever it appears in the
            // address.
            string tmpDomain = domainHost.Replace("localhost", "127.0.0.1");
            // A bare IP address or host name is turned into an ONVIF device service address over
            // http. An rtsp address is left unchanged.
            if (!_httpUriSet && !_rtspUriSet)
            {
                DomainHost = string.Format("http://{0}/onvif/device_service", tmpDomain);
            }
            // An http address that does not already point at an ONVIF device path gets that path
            // appended.
            if (_httpUriSet && !tmpDomain.ToUpper().Contains("/ONVIF/DEVICE") && !tmpDomain.ToUpper().Contains("/ONVIF/DEVICESERVICE"))
            {
                DomainHost = string.Format("{0}/onvif/device_service", tmpDomain);
            }
            DomainHost = DomainHost.Replace("\n", string.Empty);
        }
        /// <summary>
        /// Checks the type of the given domain host and sets the UriType property accordingly.
        /// </summary>
        /// <param name="domainHost">Given domain host for checking.</param>
        private void CheckDomainType(string domainHost)
        {
            if (domainHost.ToUpper().Trim().StartsWith("HTTP://"))
            {
                _httpUriSet = true;
                UriType = CameraUriType.HTTP;
            }
            else if (domainHost.ToUpper().Trim().StartsWith("RTSP://"))
            {
                _rtspUriSet = true;
                UriType = CameraUriType.RTSP;
            }
            else
            {
                UriType = CameraUriType.IP;
            }
        }
        /// <summary>
        /// Checks the uri type of the DomainHost case-insensitively and sets variables according to it.
        /// </summary>
        private void CheckUriType()
        {
            if (DomainHost.ToUpper().Trim().StartsWith("HTTP://"))
            {
                _httpUriSet = true;
            }
            else if (DomainHost.ToUpper().Trim().StartsWith("RTSP://"))
            {
                _rtspUriSet = true;
            }
        }

        internal string CurrentRtspUri
        {
            get { return _rtspUri; }
            private set
            {
                _rtspUri = value;
                // Setting an empty value does not raise RtspUriReceived.
                if (!string.IsNullOrEmpty(_rtspUri))
                {
                    OnRtspUriReceived(_rtspUri);
                }
            }
        }

        private void DisconnectStream()
        {
            try
            {
                if (_client != null && CameraState == CameraState.Capturing)
                {
                    WireDownEvents();
                    _client.Disconnect();
                    _client = null;
                }

                if (CameraState != CameraState.Connected)
                {
                    OnStateChanged(CameraState.Connected);
                }
            }
            catch (System.Exception)
            {
                OnCameraErrorOccured(IPCameraError.ConnectionFailure);
                OnStateChanged(CameraState.Disconnected);
            }
        }
        /// <summary>
        /// Releases the resources of the <see cref="IPCameraConnection"/>.
        /// </summary>
        public void Dispose()
        {
            if (CameraState != CameraState.Disconnected)
            {
                // The disconnect is asynchronous, so the client below can be disposed while the
                // disconnect is still running.
                DisconnectAsync();
            }

            if (_client != null)
            {
                _client.Dispose();
            }

            if (Log != null)
            {
                Log.Dispose();
                Log.EnableChanged -= Log_EnableChanged;
            }
        }
    }
}
