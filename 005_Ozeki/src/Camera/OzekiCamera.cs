/*
 * Wraps whichever camera object the Ozeki connection parser builds from a connection string in one
 * class that exposes the common, IP and webcam interfaces together. The constructor keeps the
 * parsed object in up to three fields and sets Type from the interfaces it implements: camera for
 * shared members, ipCamera for network members and webCamera for USB members. Shared calls forward
 * to camera. IP and webcam members forward to their own field, or return a neutral default when
 * that field is null. Events from the inner camera are raised again with this wrapper as sender,
 * and Dispose disconnects, disposes and drops all three references.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ozeki.Media;

namespace Ozeki.Camera
{
    public class OzekiCamera : ICamera, IOzBaseCamera, IIPCamera, IWebCamera
    {

        #region Fields 

        /// <summary>
        /// ipCamera, webCamera and camera may all point to the same parsed object. camera is set
        /// whenever either specific field is set, so a null camera means parsing produced neither
        /// kind.
        /// </summary>
        private IIPCamera ipCamera;

        private IWebCamera webCamera;

        private ICamera camera;

        #endregion Fields 

        #region Outwards 

        public event EventHandler<CameraStateEventArgs> CameraStateChanged;

        public event EventHandler<EventArgs> Disposed;

        public event EventHandler StateChanged;

        public CameraType Type { get; private set; }

        public string CameraURL { get; private set; }

        /// <summary>
        /// A null or empty string leaves every field null, Type at its default and CameraURL null.
        /// Later calls then return early or return defaults, except the shared properties below,
        /// which read camera directly.
        /// </summary>
        public OzekiCamera(string connectionString)
        {
            if (!string.IsNullOrEmpty(connectionString))
            {
                // Makes sure the string passed to the parser and stored in CameraURL ends with a
                // semicolon; for example "A=1" becomes "A=1;", while "A=1;" is kept as it is.
                if (!connectionString.EndsWith(";"))
                {
                    connectionString += ";";
                }

                var oc = Ozeki.Media.ConnectionParser.ParseToCamera(connectionString);

                if (oc is IWebCamera)
                {
                    webCamera = oc as IWebCamera;
                    camera = oc;
                    Type = CameraType.USB;
                }

                // This check runs after the webcam branch, so an object implementing both
                // interfaces ends up with the IP or RTSP Type. A UriType outside those two cases
                // keeps whatever Type was already set.
                if (oc is IIPCamera)
                {
                    ipCamera = oc as IIPCamera;
                    camera = oc;
                    // Must come after the assignment above, because WireUpEvents subscribes on
                    // ipCamera.
                    WireUpEvents();
                    switch (ipCamera.UriType)
                    {
                        case CameraUriType.IP:
                            Type = CameraType.IP;
                            break;
                        case CameraUriType.RTSP:
                            Type = CameraType.RTSP;
                            break;
                    }
                }

                // Hooked once on the shared field, so state and disposal events are forwarded for
                // either kind of camera.
                if (camera != null)
                {
                    camera.CameraStateChanged += camera_CameraStateChanged;
                    camera.Disposed += camera_Disposed;
                }

                CameraURL = connectionString;
            }
        }

        /// <summary>
        /// Each inner state change is forwarded twice, with this wrapper as sender: once as the
        /// typed CameraStateChanged with the original arguments, and once as the argument-less
        /// StateChanged.
        /// </summary>
        void camera_CameraStateChanged(object sender, CameraStateEventArgs e)
        {
            CameraStateChanged?.Invoke(this, e);
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        void camera_Disposed(object sender, EventArgs e)
        {
            Disposed?.Invoke(this, e);
        }

        #endregion Outwards 

        #region ICamera Members

        /// <summary>
        /// Host, UserName, Password, Capturing and Initialized read camera without a null check.
        /// They therefore need a connection string that parsed to a camera, and must not be read
        /// after Dispose.
        /// </summary>
        public string Host
        {
            get { return camera.Host; }
        }

        public string UserName
        {
            get { return camera.UserName; }
        }

        public string Password
        {
            get { return camera.Password; }
        }

        public bool Capturing
        {
            get { return camera.Capturing; }
        }

        public bool Initialized
        {
            get { return camera.Initialized; }
        }

        public IAudioSender AudioChannel
        {
            get
            {
                if (camera == null) return null;
                return camera.AudioChannel;
            }
        }

        public IVideoSender VideoChannel
        {
            get
            {
                if (camera == null) return null;
                return camera.VideoChannel;
            }
        }

        public OzResolution Resolution
        {
            // Only webcams have a settable resolution. Other cameras report a new default
            // OzResolution and ignore assignments.
            get { return (camera is IWebCamera) ? webCamera.Resolution : new OzResolution(); }
            set { if (camera is IWebCamera) webCamera.Resolution = value; }
        }

        /// <summary>
        /// Derived from State, which reports Connected when there is no IP camera.
        /// </summary>
        public int StateCode
        {
            get { return (int)State; }
        }

        public virtual void Start()
        {
            if (camera == null) return;
            camera.Start();
        }

        public virtual void Stop()
        {
            if (camera == null) return;
            camera.Stop();
        }

        public virtual void Connect()
        {
            if (camera == null) return;
            camera.Connect();
        }

        public virtual void Disconnect()
        {
            if (camera == null) return;
            camera.Disconnect();
        }

        /// <summary>
        /// USB cameras compare by Moniker, and IP or RTSP cameras by Host and Type. The switch uses
        /// the other camera's Type, so a USB camera compared with an IP one checks Moniker, and the
        /// IP side's Moniker is empty. When obj is not an OzekiCamera, or its Type matches no case,
        /// the base reference equality decides.
        /// </summary>
        public override bool Equals(object obj)
        {
            var cam = obj as OzekiCamera;

            if (cam != null)
            {
                switch (cam.Type)
                {
                    case CameraType.USB:
                        return cam.Moniker == this.Moniker;
                    case CameraType.IP:
                    case CameraType.RTSP:
                        return cam.Host == this.Host && cam.Type == this.Type;
                }
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Returns the inner camera's text, or an empty string when nothing was parsed or after
        /// Dispose.
        /// </summary>
        public override string ToString()
        {
            if (camera != null)
                return camera.ToString();
            return string.Empty;
        }

        /// <summary>
        /// Each specific camera is disconnected unless it already reports Disconnected, then
        /// disposed. The state and disposal handlers are unhooked only afterwards, so a Disposed
        /// event the inner camera raises while disposing is still forwarded. Nulling the fields
        /// makes later Start, Stop, Connect and Disconnect calls return early.
        /// </summary>
        public virtual void Dispose()
        {
            if (ipCamera != null)
            {
                if (ipCamera.State != CameraState.Disconnected)
                    ipCamera.Disconnect();
                ipCamera.Dispose();
            }
            if (webCamera != null)
            {
                if (webCamera.State != CameraState.Disconnected)
                    webCamera.Disconnect();
                webCamera.Dispose();
            }
            if (camera != null)
            {
                camera.CameraStateChanged -= camera_CameraStateChanged;
                camera.Disposed -= camera_Disposed;
            }

            ipCamera = null;
            webCamera = null;
            camera = null;

        }

        #endregion

        #region IPCamera Members

        /// <summary>
        /// IP members return the inner value only when an IP or RTSP camera was parsed. Otherwise
        /// they return fixed defaults: empty strings, zero, a new CameraLog, NoError, IP or UDP.
        /// </summary>
        public string ID
        {
            get { return ipCamera != null ? ipCamera.ID : string.Empty; }
        }

        public CameraLog Log
        {
            get { return ipCamera != null ? ipCamera.Log : new CameraLog(); }
        }

        public string DomainHost
        {
            get { return ipCamera != null ? ipCamera.DomainHost : string.Empty; }
        }

        public CameraState State
        {
            // Without an IP camera this reports Connected, so a webcam or a wrapper built from an
            // empty string always looks connected through State and StateCode.
            get { return ipCamera != null ? ipCamera.State : CameraState.Connected; }
        }

        public IPCameraError Error
        {
            get { return ipCamera != null ? ipCamera.Error : IPCameraError.NoError; }
        }

        public int ConnectionLostTimeout
        {
            get { return ipCamera != null ? ipCamera.ConnectionLostTimeout : 0; }
            set
            {
                if (ipCamera != null)
                    ipCamera.ConnectionLostTimeout = value;
            }
        }

        public string CameraAddress
        {
            get { return ipCamera != null ? ipCamera.CameraAddress : string.Empty; }

        }


        public string CurrentRtspUri
        {
            get { return ipCamera != null ? ipCamera.CurrentRtspUri : string.Empty; }
        }

        public int Port
        {
            get { return ipCamera != null ? ipCamera.Port : 0; }
        }


        public CameraUriType UriType
        {
            get
            {
                return ipCamera != null ? ipCamera.UriType : CameraUriType.IP;
            }
        }

        public CameraTransportType Transport
        {
            get { return ipCamera != null ? ipCamera.Transport : CameraTransportType.UDP; }

        }

        /// <summary>
        /// CameraErrorOccurred, RtspUriReceived, AuthenticationRequested and SetupCompleted are
        /// forwarded through WireUpEvents, so they fire only when an IP or RTSP camera was parsed.
        /// </summary>
        public event EventHandler<CameraErrorEventArgs> CameraErrorOccurred;
        public event EventHandler<StreamAttributeEventArgs> StreamAttributesReady;
        public event EventHandler<EncodeEventArgs> EncodeTypesReady;
        public event EventHandler<CameraRtspUriEventArgs> RtspUriReceived;
        public event EventHandler<CameraErrorEventArgs> AuthenticationRequested;
        public event EventHandler<Common.GenericEventArgs<RtspClientInfo>> SetupCompleted;

        public void StopListening()
        {
            if (ipCamera != null)
                ipCamera.StopListening();
        }

        /// <summary>
        /// Called from the constructor once ipCamera is set. Each handler below passes the inner
        /// arguments on unchanged, but replaces the sender with this wrapper.
        /// </summary>
        private void WireUpEvents()
        {
            ipCamera.CameraErrorOccurred += ipCamera_CameraErrorOccurred;
            ipCamera.RtspUriReceived += ipCamera_RtspUriReceived;
            ipCamera.AuthenticationRequested += ipCamera_AuthenticationRequested;
            ipCamera.SetupCompleted += IpCamera_SetupCompleted;
        }

        private void IpCamera_SetupCompleted(object sender, Common.GenericEventArgs<RtspClientInfo> e)
        {
            SetupCompleted?.Invoke(this, e);
        }

        private void ipCamera_AuthenticationRequested(object sender, CameraErrorEventArgs e)
        {
            AuthenticationRequested?.Invoke(this, e);
        }

        private void ipCamera_RtspUriReceived(object sender, CameraRtspUriEventArgs e)
        {
            RtspUriReceived?.Invoke(this, e);
        }

        private void ipCamera_CameraErrorOccurred(object sender, CameraErrorEventArgs e)
        {
            CameraErrorOccurred?.Invoke(this, e);
        }

        /// <summary>
        /// Removes the same four handlers WireUpEvents adds, and needs ipCamera to be non-null.
        /// </summary>
        private void WireDownEvents()
        {
            ipCamera.CameraErrorOccurred -= ipCamera_CameraErrorOccurred;
            ipCamera.RtspUriReceived -= ipCamera_RtspUriReceived;
            ipCamera.AuthenticationRequested -= ipCamera_AuthenticationRequested;
            ipCamera.SetupCompleted -= IpCamera_SetupCompleted;
        }
        #endregion

        #region IWebCamera Members

        /// <summary>
        /// Webcam members return the inner value only for a USB camera. Otherwise they return an
        /// empty string, zero or a new empty list, setters are ignored and DisplayPropertiesWindow
        /// does nothing.
        /// </summary>
        public string Moniker
        {
            get { return webCamera != null ? webCamera.Moniker : string.Empty; }
        }

        public int DeviceID
        {
            get { return webCamera != null ? webCamera.DeviceID : 0; }
        }

        public string DeviceName
        {
            get { return webCamera != null ? webCamera.DeviceName : string.Empty; }
        }

        public List<VideoCapabilities> Capabilities
        {
            get { return webCamera != null ? webCamera.Capabilities : new List<VideoCapabilities>(); }
        }

        public float CurrentFrameRate
        {
            get { return webCamera != null ? webCamera.CurrentFrameRate : 0; }
        }

        public int DesiredFrameRate
        {
            get { return webCamera != null ? webCamera.DesiredFrameRate : 0; }
            set { if (webCamera != null) webCamera.DesiredFrameRate = value; }
        }

        public void DisplayPropertiesWindow()
        {
            if (webCamera != null)
                webCamera.DisplayPropertiesWindow();
        }
        #endregion
    }
}
