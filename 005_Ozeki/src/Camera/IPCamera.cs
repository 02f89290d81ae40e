using Ozeki.Common;
using Ozeki.Media;
using System;
using System.Linq;
using System.IO;

namespace Ozeki.Camera
{
    /// <summary>
    /// Defines an IP camera class. This class contains all the methods and variables of a camera and the 
    /// corresponding events.
    /// It implements the ICamera interface.
    /// </summary>
    /// <example>
    /// <para>Typical usage can be:</para>
    /// <code language="CS">
    /// //Create an IP Camera object
    /// IIPCamera myIPCamera = IPCameraFactory.GetCamera(host, username, password);
    /// //Start the input
    /// myIPCamera.Start();
    /// Thread.Sleep(5000);
    /// //Stop the input
    /// myIPCamera.Stop();
    /// //Dispose the camera object, towards graceful shutdown
    /// myIPCamera.Dispose();
    /// </code>
    /// </example>
    public class IPCamera : IIPCamera
    {
        /// <summary>
        /// Defines the typical base class for the camera object
        /// </summary>
        protected IIPCamera _camera;
        /// <summary>
        /// Defines an IP Camera object. This constructor can be used to assing a camera
        /// object to a certain enumerationbase class that will be able to call camera inicialisation.
        /// The constructor also wires up events
        /// </summary>
        /// <param name="host">Name or IP address of the camera</param>
        /// <param name="username">Username to access the camera</param>
        /// <param name="password">Password to access the camera</param>
        /// <param name="preferredTransportType">Indicates the transport type to use to communicate with the camera.</param>
        /// <param name="getCameraInfos">Indicates whether the camera informations should be queried.</param>
        public IPCamera(string host, string username, string password, CameraTransportType preferredTransportType = CameraTransportType.UDP, bool getCameraInfos = false)
        {
            // The factory call and the event wiring run inside one NativeExceptions.Try call, so
            // the wiring only runs once _camera has been assigned.
            NativeExceptions.Try(() =>
            {
                _camera = IPCameraFactory.GetCamera(host, username, password, preferredTransportType, getCameraInfos);
                // WireUpEvents dereferences _camera, so it has to come after the factory call.
                this.WireUpEvents();
            });
        }

        /// <summary>
        /// Defines an IP Camera object. This constructor can be used to assing a camera
        /// object to a certain enumerationbase class that will be able to call camera inicialisation.
        /// The constructor also wires up events.        
        /// </summary>
        /// <param name="account">IPCameraAccount to access the camera</param>
        public IPCamera(IPCameraAccount account)
        {
            // Unlike the other constructor, this one calls the factory outside
            // NativeExceptions.Try, so exceptions from GetCamera reach the caller unchanged.
            _camera = IPCameraFactory.GetCamera(account);
            this.WireUpEvents();
        }

        /// <summary>
        /// This event is used to indicate the object is being disposed.
        /// This way any known references to the class can be eliminated at once.
        /// </summary>
        void _camera_Disposed(object sender, EventArgs e)
        {
            // Each forwarding handler re-raises with this as the sender, so subscribers see the
            // wrapper rather than the inner camera. The null check skips the call when nobody has
            // subscribed.
            if (this.Disposed != null)
                this.Disposed(this, e);
        }

        /// <summary>
        /// This event is used to raise a method when the camera requires an authentication to connect
        /// the RTSP engine.
        /// </summary>
        void camera_AuthenticationRequested(object sender, CameraErrorEventArgs e)
        {
            if (this.AuthenticationRequested != null)
                this.AuthenticationRequested(this, e);
        }

        /// <summary>
        /// This event is used to forward the RTSPURIs to the users side.
        /// </summary>
        void camera_RtspUriReceived(object sender, CameraRtspUriEventArgs e)
        {
            if (this.RtspUriReceived != null)
                this.RtspUriReceived(this, e);
        }

        /// <summary>
        /// This event is used to tell the user side to raise the EncodeTypesReady event.
        /// This event will only be raised after the camera is properly started.
        /// </summary>
        void camera_EncodeTypesReady(object sender, EncodeEventArgs e)
        {
            if (this.EncodeTypesReady != null)
                this.EncodeTypesReady(this, e);
        }

        /// <summary>
        /// This event is used to tell the user side to raise the StreamAttributesReady event.
        /// This event will only be raised after the camera is properly started.
        /// </summary>
        void camera_StreamAttributesReady(object sender, StreamAttributeEventArgs e)
        {
            if (this.StreamAttributesReady != null)
                this.StreamAttributesReady(this, e);
        }

        /// <summary>
        /// This event is fired by a camera enumeration main object (i.e.: PhysicalCamera, DesktopCamera)
        /// when an error occurs like an exception.
        /// </summary>
        /// <param name="sender">Contains a reference to the object that raised the event.</param>
        /// <param name="e">Type of event that raised the event.</param>
        void camera_CameraErrorOccurred(object sender, CameraErrorEventArgs e)
        {
            if (this.CameraErrorOccurred != null)
                this.CameraErrorOccurred(this, e);            
        }

        void camera_SetupCompleted(object sender, GenericEventArgs<RtspClientInfo> e)
        {
            SetupCompleted?.Invoke(this, e);
        }

        /// <summary>
        /// This event is fired by a camera enumeration main object (i.e.: PhysicalCamera, DesktopCamera)
        /// when the state of the camera has changed like from connected to disconnected.
        /// </summary>
        /// <param name="sender">Contains a reference to the object that raised the event.</param>
        /// <param name="e">Object with new state that raised the event.</param>
        void camera_CameraStateChanged(object sender, CameraStateEventArgs e)
        {
            // Two events are raised in a fixed order: first the detailed CameraStateChanged, then
            // the parameterless StateChanged with EventArgs.Empty.
            if (CameraStateChanged != null)
                CameraStateChanged(this, e);
            if (StateChanged != null)
                StateChanged(this, EventArgs.Empty);
        }


        /// <summary>
        /// Denotes the state of the camera.
        /// <value><c>true</c> if the IP camera is capturing the captured content; otherwise, <c>false</c>.</value>
        /// </summary>         
        public bool Capturing
        {
            get
            {
                // Every property reads through to the inner camera on each access; nothing is
                // cached in this wrapper.
                return _camera.Capturing;
            }
        }

        /// <summary>
        /// Denotes the state of the camera.
        /// <value><c>true</c> if the IP camera is initialized; otherwise, <c>false</c>.</value>
        /// </summary>
        public bool Initialized
        {
            get
            {
                return _camera.Initialized;
            }
        }

        #region ICamera Members

        /// <summary>
        /// Audio Sender method that rethrns as a reference point to a certain channel.
        /// </summary>
        /// <value>The audio channel.</value>
        /// <returns>An <c>IAudioSender</c> object.</returns>
        public IAudioSender AudioChannel
        {
            get { return _camera.AudioChannel; }
        }

        /// <summary>
        /// Video Sender method that rethrns as a reference point to a certain channel.
        /// </summary>
        /// <value>The video channel.</value>
        /// <returns>An <c>IVideoSender</c> object.</returns>
        public IVideoSender VideoChannel
        {
            get { return _camera.VideoChannel; }
        }

        /// <summary>
        /// Defines the resolution of the IP camera.
        /// </summary>
        /// <value>The resolution.</value>
        /// <returns>An <c>OzResolution</c> object.</returns>
        public OzResolution Resolution
        {
            get
            {
                return _camera.Resolution;
            }
            set
            {
            }
        }

        /// <summary>
        /// Starts the camera capturing.
        /// </summary>
        public void Start()
        {
            // Start, Stop, Connect, Disconnect and Dispose all route the inner call through
            // NativeExceptions.Try.
            NativeExceptions.Try(() =>
            {
                _camera.Start();
            });
        }
      
        /// <summary>
        /// Stops the camera capturing.
        /// </summary>
        public void Stop()
        {
            NativeExceptions.Try(() =>
            {
                _camera.Stop();
            });
        }

        /// <summary>
        /// Use this to connect to the RTSP engine
        /// </summary>
        public void Connect()
        {
            NativeExceptions.Try(() =>
                {
                    _camera.Connect();
                });
        }

        /// <summary>
        /// Use this to stop the RTSP communications.
        /// </summary>
        public void Disconnect()
        {
            NativeExceptions.Try(() =>
            {
                _camera.Disconnect();
            });
        }

        /// <summary>
        /// Returns the log of the camera.
        /// </summary>
        public CameraLog Log
        {
            get { return _camera.Log; }
        }

        /// <summary>
        /// Returns the identity of the camera.
        /// </summary>
        public string ID { get { return _camera.ID; } }

        /// <summary>
        /// Exposes a read only method of the name or IP address of the camera.
        /// </summary>
        public string Host { get { return _camera.Host; } }

        /// <summary>
        /// This property returns the state of the camera as an enumeration list.
        /// It can be used when inicialising the event register part.
        /// </summary>
        public CameraState State { get { return _camera.State; } }

        /// <summary>
        /// Gets the error of the camera.
        /// </summary>
        public IPCameraError Error { get { return _camera.Error; } }

        /// <summary>
        /// Gets or sets the connection timeout [time in seconds]
        /// </summary>
        public int ConnectionLostTimeout
        {
            get
            {
                // The value is in seconds, as the summary states, and is stored only on the inner
                // camera.
                return _camera.ConnectionLostTimeout;
            }
            set
            {
                _camera.ConnectionLostTimeout = value;
            }
        }

        /// <summary>
        /// Gets the camera address part of the URI
        /// </summary>
        public string CameraAddress
        {
            get { return _camera.CameraAddress; }
        }

        /// <summary>
        /// Requested RTSP URI. It can be used for media requests.
        /// </summary>
        public string CurrentRtspUri { get { return _camera.CurrentRtspUri; } }

        /// <summary>
        /// DomainHost value that denotes the DNS name (either numeric or alphanumeric) or back-up IP address
        /// of the camera.
        /// </summary>
        public string DomainHost
        {
            get
            {
                return _camera.DomainHost;
            }
        }

        /// <summary>
        /// Obtain camera supported port number
        /// </summary>
        public int Port
        {
            get
            {
                return _camera.Port;
            }
        }

        /// <summary>
        /// Obtain camera supported URI type
        /// </summary>
        public CameraUriType UriType
        {
            get { return _camera.UriType; }
        }

        /// <summary>
        /// Obtain camera supported Transport type
        /// </summary>
        public CameraTransportType Transport
        {
            get
            {
                return _camera.Transport;
            }
        }

        /// <summary>
        /// Returns the username of the camera.
        /// </summary>
        /// <returns>The username.</returns>
        public string UserName
        {
            get
            {
                return _camera.UserName;
            }
        }

        /// <summary>
        /// Returns the password of the camera.
        /// </summary>
        /// <returns>The password.</returns>
        public string Password
        {
            get
            {
                return _camera.Password;
            }
        }

        /// <summary>
        /// Returns the state of the camera.
        /// </summary>
        public int StateCode
        {
            // This is the numeric value of the CameraState enum, so it changes if the enum members
            // are renumbered or reordered.
            get { return (int)State; }
        }

        /// <summary>
        /// This event is fired whenever the state of the camera changes.
        /// </summary>
        /// <example>
        /// <para>Typical usage is:</para>
        /// <code language="CS">
        /// static void Ipcam_CameraStateChanged(object sender, CameraStateEventArgs e)
        /// {
        ///      Console.WriteLine("Am current state: " + e.NewState + " - What was before: " + e.OldState + " from " + ((IIPCamera)sender).Host);
        /// }
        /// </code>
        /// </example>
        public event EventHandler<CameraStateEventArgs> CameraStateChanged;
        
        /// <summary>
        /// This event will fire when an error occurs for inappropriate sequence
        /// </summary>
        /// <example>
        /// <para>Typical usage is:</para>
        /// <code language="CS">
        /// private static void Ipcam_CameraErrorOccurred(object sender, CameraErrorEventArgs e)
        /// {
        ///      Console.WriteLine("Camera Error -Event: " + e.ErrorText + "\nfrom: " + ((IPCamera)sender).Host);
        /// }
        /// </code>
        /// </example> 
        public event EventHandler<CameraErrorEventArgs> CameraErrorOccurred;

        /// <summary>
        /// This event will fire when the real stream message is received.
        /// It sends all attributes of the underlying stream(s).
        /// </summary>
        /// <example>
        /// <para>Typical usage is:</para>
        /// <code language="CS">
        /// static void Ipcam_StreamAttributesReady(object sender, StreamAttributeEventArgs e)
        /// {
        ///      Console.WriteLine("Stream attribute received.");     
        /// }
        /// </code>
        /// </example>
        public event EventHandler<StreamAttributeEventArgs> StreamAttributesReady;

        /// <summary>
        /// This event will fire when the camera got the appropriate answer from the OPTIONS
        /// RTSP command.
        /// </summary>
        public event EventHandler<EncodeEventArgs> EncodeTypesReady;

        /// <summary>
        /// This event will fire when the RTSP URI has been received.
        /// </summary>
        public event EventHandler<CameraRtspUriEventArgs> RtspUriReceived;

        /// <summary>
        /// This event will fire when the remote camera requests authentication.
        /// </summary>
        public event EventHandler<CameraErrorEventArgs> AuthenticationRequested;

        /// <summary>
        /// Use this to inform the listener side that the object is about to be disposed.
        /// </summary>
        public event EventHandler<System.EventArgs> Disposed;

        /// <summary>
        /// Use this to inform the listener side that the object has received all it needs to setup the
        /// RTP communication.
        /// </summary>
        public event EventHandler<GenericEventArgs<RtspClientInfo>> SetupCompleted;

        /// <summary>
        /// This event informs the listener part when the camera indicates a state change
        /// </summary>
        public event EventHandler StateChanged;

        /// <summary>
        /// Stops the RTSP listening thread of the camera
        /// </summary>
        public void StopListening()
        {
            // This call is not wrapped in NativeExceptions.Try, so exceptions propagate directly.
            this._camera.StopListening();
        }

        /// <summary>
        /// Releases all resource used by the <see cref="Ozeki.Camera.IPCamera">IPCamera</see> object.
        /// </summary>
        /// <remarks>Call <see cref="Dispose()"/> when you are finished using the
        /// <see cref="Ozeki.Camera.IPCamera"/>. The
        /// <see cref="Dispose()"/> method leaves
        /// the <see cref="Ozeki.Camera.IPCamera"/> in an unusable
        /// state. After calling <see cref="Dispose()"/>, you must
        /// release all references to the <see cref="Ozeki.Camera.IPCamera"/>
        /// so the garbage collector can reclaim the memory that the
        /// <see cref="Ozeki.Camera.IPCamera"/> was occupying.</remarks>
        public void Dispose()
        {
            NativeExceptions.Try(() =>
                {
                    // The inner camera is disposed before the handlers are removed. If it raises
                    // Disposed during Dispose, that event still reaches _camera_Disposed and is
                    // forwarded.
                    _camera.Dispose();
                    this.WireDownEvents();
                });
        }
        #endregion

        /// <summary>
        /// Defined by convention.
        /// </summary>
        /// <returns>Returns as string that contains URI type and host value.</returns>
        public override string ToString()
        {
            return "[" + UriType.ToString() + "] " + Host;
        }

        /// <summary>
        /// This is a reusable part that is used to wire up events towards the object
        /// </summary>
        protected virtual void WireUpEvents()
        {            
            // Every subscription here needs a matching removal in WireDownEvents. Overrides should
            // keep the two lists paired.
            this._camera.CameraStateChanged += new EventHandler<CameraStateEventArgs>(camera_CameraStateChanged);
            this._camera.CameraErrorOccurred += new EventHandler<CameraErrorEventArgs>(camera_CameraErrorOccurred);
            this._camera.RtspUriReceived += new EventHandler<CameraRtspUriEventArgs>(camera_RtspUriReceived);
            this._camera.AuthenticationRequested += new EventHandler<CameraErrorEventArgs>(camera_AuthenticationRequested);            
            this._camera.Disposed += new EventHandler<EventArgs>(_camera_Disposed);            
            this._camera.SetupCompleted += camera_SetupCompleted;
        }

        /// <summary>
        /// This is a reusable part that Can be used to wire down events from the object
        /// </summary>
        protected virtual void WireDownEvents()
        {
            // Removing with a newly created delegate works because delegate equality compares the
            // target and the method.
            this._camera.CameraStateChanged -= new EventHandler<CameraStateEventArgs>(camera_CameraStateChanged);
            this._camera.CameraErrorOccurred -= new EventHandler<CameraErrorEventArgs>(camera_CameraErrorOccurred);
            this._camera.RtspUriReceived -= new EventHandler<CameraRtspUriEventArgs>(camera_RtspUriReceived);
            this._camera.AuthenticationRequested -= new EventHandler<CameraErrorEventArgs>(camera_AuthenticationRequested);
            this._camera.Disposed -= new EventHandler<EventArgs>(_camera_Disposed);            
            this._camera.SetupCompleted -= camera_SetupCompleted;
        }
    }
}
