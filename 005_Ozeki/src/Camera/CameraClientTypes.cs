using System;
using Ozeki.Media;

namespace Ozeki
{
    /// <summary>
    /// Carries one log line of a camera component to the listeners of its Logged event.
    /// </summary>
    public class OzLoggerEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments.
        /// </summary>
        public OzLoggerEventArgs(OzLogMessage logMessage)
        {
            LogMessage = logMessage;
        }

        /// <summary>The log line.</summary>
        public OzLogMessage LogMessage { get; private set; }
    }
}

namespace Ozeki.Media
{
    /// <summary>
    /// A picture size and frame rate a USB camera offers.
    /// </summary>
    public class VideoCapabilities
    {
    }
}

namespace Ozeki.Camera
{
    /// <summary>
    /// The state of a camera. The order matters: Connected and the states after it mean a live
    /// connection.
    /// </summary>
    public enum CameraState
    {
        /// <summary>Not reachable yet.</summary>
        Unavailable,
        /// <summary>Not connected.</summary>
        Disconnected,
        /// <summary>Connecting.</summary>
        Connecting,
        /// <summary>Connected, no stream yet.</summary>
        Connected,
        /// <summary>The stream is being set up.</summary>
        Streaming,
        /// <summary>Media is arriving.</summary>
        Capturing,
        /// <summary>Not in use.</summary>
        Inactive,
        /// <summary>Failed.</summary>
        Error,
        /// <summary>Starting to capture.</summary>
        Starting,
        /// <summary>Stopping the capture.</summary>
        Stopping,
    }

    /// <summary>
    /// The new state of a camera.
    /// </summary>
    public class CameraStateEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments.
        /// </summary>
        public CameraStateEventArgs(CameraState state)
        {
            State = state;
        }

        /// <summary>The new state.</summary>
        public CameraState State { get; private set; }
    }

    /// <summary>
    /// A camera: connects, captures and hands its media on through its channels.
    /// </summary>
    public interface ICamera : IDisposable
    {
        /// <summary>The address of the camera.</summary>
        string Host { get; }

        /// <summary>The user name.</summary>
        string UserName { get; }

        /// <summary>The password.</summary>
        string Password { get; }

        /// <summary>True while capturing.</summary>
        bool Capturing { get; }

        /// <summary>True once initialized.</summary>
        bool Initialized { get; }

        /// <summary>The audio of the camera.</summary>
        IAudioSender AudioChannel { get; }

        /// <summary>The video of the camera.</summary>
        IVideoSender VideoChannel { get; }

        /// <summary>The picture size.</summary>
        OzResolution Resolution { get; set; }

        /// <summary>The state of the camera.</summary>
        CameraState State { get; }

        /// <summary>Starts capturing.</summary>
        void Start();

        /// <summary>Stops capturing.</summary>
        void Stop();

        /// <summary>Connects to the camera.</summary>
        void Connect();

        /// <summary>Disconnects from the camera.</summary>
        void Disconnect();

        /// <summary>Raised when the state changes.</summary>
        event EventHandler<CameraStateEventArgs> CameraStateChanged;

        /// <summary>Raised when the camera is disposed.</summary>
        event EventHandler<EventArgs> Disposed;
    }

    /// <summary>
    /// Marks a camera the host program can show (the IP camera wrapper and the split camera).
    /// </summary>
    public interface IOzBaseCamera
    {
    }

    /// <summary>
    /// The access data of an IP camera.
    /// </summary>
    public class IPCameraAccount
    {
        /// <summary>The address of the camera.</summary>
        public string Host { get; set; }

        /// <summary>The user name.</summary>
        public string Username { get; set; }

        /// <summary>The password.</summary>
        public string Password { get; set; }

        /// <summary>The transport the media should use.</summary>
        public CameraTransportType PreferredTransportType { get; set; }

        /// <summary>True when the camera's information should be queried.</summary>
        public bool GetCameraInfo { get; set; }
    }

    /// <summary>
    /// The kind of error the RTSP client met.
    /// </summary>
    public class RtspErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments.
        /// </summary>
        public RtspErrorEventArgs(RtspErrorType errorType)
        {
            ErrorType = errorType;
        }

        /// <summary>The kind of error.</summary>
        public RtspErrorType ErrorType { get; private set; }
    }

    /// <summary>
    /// The GET_PARAMETER request that keeps the RTSP session alive.
    /// </summary>
    public class RefreshSessionTimeoutEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments.
        /// </summary>
        public RefreshSessionTimeoutEventArgs(RtspRequest getParameterRequest)
        {
            GetParameterRequest = getParameterRequest;
        }

        /// <summary>The request to send.</summary>
        public RtspRequest GetParameterRequest { get; private set; }
    }
}
