/*
 * Wraps another AbstractIPCamera and presents it as itself by delegating everything to it. Every
 * property reads through to the inner camera; the protected setters are empty, so assignments made
 * through them are discarded. ConnectionLostTimeout is the one setter that writes through. Each
 * public method forwards straight to the same method on the inner camera. The inner camera's
 * events are re-raised through this wrapper's own raising methods, so handlers attached to the
 * wrapper receive them.
 */
using Ozeki.Common;

namespace Ozeki.Camera
{
    /// <summary>
    /// Provides an interface for the IP camera componment.
    /// </summary>
    internal class IPCameraWrapper : AbstractIPCamera
    {
        /// <summary>
        /// Assigned only in the constructor and used by every member below; the wrapper keeps no
        /// state of its own.
        /// </summary>
        protected AbstractIPCamera InnerCamera { get; private set; }

        public IPCameraWrapper(AbstractIPCamera camera)
        {
            this.InnerCamera = camera;
            // Each lambda ignores the inner sender and arguments it does not need and calls the
            // matching raising method of this wrapper. A null camera fails at the first
            // subscription with a NullReferenceException.
            InnerCamera.CameraStateChanged += (sender, e) => OnCameraStateChanged(e);
            InnerCamera.CameraErrorOccurred += (sender, e) => OnCameraErrorOccurred(e);
            InnerCamera.RtspUriReceived += (sender, e) => OnRtspUriReceived(e);
            InnerCamera.SetupCompleted += (sender, e) => OnSetupCompleted(e);
            // The AvailableStreamsChanged, Connecting, Disconnecting and Disposed events are
            // re-raised without passing their event arguments on.
            InnerCamera.AvailableStreamsChanged += (sender, e) => OnAvailableStreamsChanged();
            InnerCamera.Connecting += (sender, e) => OnConnecting();
            InnerCamera.Disconnecting += (sender, e) => OnDisconnecting();
            InnerCamera.Disposed += (sender, e) => OnDisposed();
        }


        public override string ID
        {
            get { return InnerCamera.ID; }
            // The setter is left empty so that the value always comes from the inner camera. A
            // derived class that assigns ID changes nothing.
            protected set { }
        }

        public override CameraLog Log
        {
            get { return InnerCamera.Log; }
            protected set { }
        }

        public override string Host
        {
            get { return InnerCamera.Host; }
            protected set { }
        }

        public override CameraState State
        {
            get { return InnerCamera.State; }
            protected set { }
        }

        public override IPCameraError Error
        {
            get { return InnerCamera.Error; }
            protected set { }
        }

        public override bool Capturing
        {
            get { return InnerCamera.Capturing; }
            protected set { }
        }

        public override bool Initialized
        {
            get { return InnerCamera.Initialized; }
            protected set { }
        }


        public override Ozeki.Media.IAudioSender AudioChannel
        {
            get { return InnerCamera.AudioChannel; }
            protected set { }
        }

        public override Ozeki.Media.IVideoSender VideoChannel
        {
            get { return InnerCamera.VideoChannel; }
            protected set { }
        }

        public override string CameraAddress
        {
            get { return InnerCamera.CameraAddress; }
            protected set { }
        }

        public override string CurrentRtspUri
        {
            get { return InnerCamera.CurrentRtspUri; }
            protected set { }
        }

        public override string DomainHost
        {
            get { return InnerCamera.DomainHost; }
            protected set { }
        }

        public override int Port
        {
            get { return InnerCamera.Port; }
            protected set { }
        }

        public override CameraUriType UriType
        {
            get { return InnerCamera.UriType; }
            protected set { }
        }

        public override CameraTransportType Transport
        {
            get { return InnerCamera.Transport; }
            protected set { }
        }

        public override string Password
        {
            get { return InnerCamera.Password; }
            protected set { }
        }

        public override string UserName
        {
            get { return InnerCamera.UserName; }
            protected set { }
        }

        public override int ConnectionLostTimeout
        {
            get { return InnerCamera.ConnectionLostTimeout; }
            // Unlike the read-only pass-throughs, a value set here reaches the inner camera. Any
            // limit on the value is left to the inner camera to apply.
            set { InnerCamera.ConnectionLostTimeout = value; }
        }

        /// <summary>
        /// Stop, Connect, Disconnect and the Start overloads add no state checks of their own.
        /// Their ordering rules are those of the inner camera.
        /// </summary>
        public override void Stop()
        {
            InnerCamera.Stop();
        }
        public override void Connect()
        {
            InnerCamera.Connect();
        }
        public override void Disconnect()
        {
            InnerCamera.Disconnect();
        }
        public override void Start()
        {
            InnerCamera.Start();
        }
        public override void Start(IPCameraStream stream)
        {
            InnerCamera.Start(stream);
        }
        public override void Start(IPCameraStream stream, ListenedMedia listenedMedia)
        {
            InnerCamera.Start(stream, listenedMedia);
        }
        public override void StopListening()
        {
            InnerCamera.StopListening();
        }

        /// <summary>
        /// Disposes the inner camera only. The handlers attached in the constructor are not
        /// detached here.
        /// </summary>
        public override void Dispose()
        {
            InnerCamera.Dispose();
        }

        /// <summary>
        /// Internal override that forwards to the inner camera's internal StopConnecting.
        /// </summary>
        internal override void StopConnecting()
        { 
            InnerCamera.StopConnecting(); 
        }
    }
}
