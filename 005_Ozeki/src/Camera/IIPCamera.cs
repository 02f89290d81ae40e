using System;
using Ozeki.Common;

namespace Ozeki.Camera;

/// <summary>
/// This interface provides access to an IP camera implementation from the SDK.
/// </summary>
public interface IIPCamera : ICamera
{
    #region Properties

    /// <summary>
    /// The ID of the camera. Path2Camera and Camera events can be identified by their ID.
    /// </summary>
    string ID { get; }

    /// <summary>
    /// The IP Address of the camera.
    /// </summary>
    string DomainHost { get; }

    /// <summary>
    /// Represents the various configuration and connection errors during the IP Camera usage
    /// </summary>
    IPCameraError Error { get; }

    /// <summary>
    /// Gets or sets the period in milliseconds before the camera can reconnect after losing its connection.
    /// </summary>
    int ConnectionLostTimeout { get; set; }

    /// <summary>
    /// Gets the log of the camera.
    /// </summary>
    CameraLog Log { get; }

    #endregion Properties

    #region Transport

    /// <summary>
    /// The IP Address of the camera.
    /// </summary>
    string CameraAddress { get; }

    /// <summary>
    /// Gets the RTSP URI connecting to the camera.
    /// </summary>
    string CurrentRtspUri { get; }

    /// <summary>
    /// The network port used by the camera.
    /// </summary>
    int Port { get; }

    /// <summary>
    /// Indicates the type of URI currently used for connecting to the camera.
    /// </summary>
    CameraUriType UriType { get; }

    /// <summary>
    /// Indicates the type of transport currently used by the camera.
    /// </summary>
    CameraTransportType Transport { get; }

    #endregion Transport

    #region Events

    /// <summary>
    /// This event is triggered when an error occurs while connecting or communicating with the camera.
    /// </summary>
    event EventHandler<CameraErrorEventArgs> CameraErrorOccurred;

    /// <summary>
    ///  This event is triggered when the camera sends back the rtsp uri to connect to the camera.
    /// </summary>
    event EventHandler<CameraRtspUriEventArgs> RtspUriReceived;

    /// <summary>
    /// This event is triggered when the camera requires authentication.
    /// </summary>
    event EventHandler<CameraErrorEventArgs> AuthenticationRequested;

    /// <summary>
    /// This event is triggered when the camera completes the setup process.
    /// </summary>
    event EventHandler<GenericEventArgs<RtspClientInfo>> SetupCompleted;

    #endregion Events

    #region Methods

    /// <summary>
    /// Method for stop listening for a given media or both if you are watching an IP Camera.For ex. stop listening the audio of a camera.
    /// </summary>
    void StopListening();

    #endregion Methods
}

/// <summary>
/// Specifies the various configuration and connection errors during the IP Camera usage
/// </summary>
public enum IPCameraError
{
    /// <summary>
    /// No error has occurred.
    /// </summary>
    NoError = 5,

    /// <summary>
    /// There is no end point added to set the camera.
    /// </summary>
    NoEndPoint = 10,

    /// <summary>
    /// There is a connection problem when try to communicate with the camera.
    /// </summary>
    ConnectionFailure = 20,

    /// <summary>
    /// Authentication process whith the camera is failed.
    /// </summary>
    AuthenticationFailure = 30,

    /// <summary>
    /// PTZ operation has failed.
    /// </summary>
    PTZError = 40,

    /// <summary>
    /// The audio format is not supported.
    /// </summary>
    UnsupportedAudioFormat = 50,

    /// <summary>
    /// The video format is not supported.
    /// </summary>
    UnsupportedVideoFormat = 60,

    /// <summary>
    /// Connection to the IP Camera is lost.
    /// </summary>
    ConnectionLost = 70,
}

/// <summary>
/// Reports a camera's time zone, daylight saving flag, and the date and time in UTC. The values are
/// held in properties that RefreshProperties reloads.
/// </summary>
public interface IIPCameraDateAndTime
{
    string TimeZone { get; }
    bool DayLightSaving { get; }
    /// <summary>
    /// The UTC date and time are kept as two separate values, so callers combine UTCDate and
    /// UTCTime themselves.
    /// </summary>
    IPCameraDate UTCDate { get; }
    IPCameraTime UTCTime { get; }

    /// <summary>
    /// Every implementer meets this through the inherited object.ToString unless it overrides it.
    /// </summary>
    string ToString();
    void RefreshProperties();
    /// <summary>
    /// Takes the new settings as one CameraDateTimeSetter rather than as separate date, time and
    /// zone arguments.
    /// </summary>
    void SetAttributes(CameraDateTimeSetter dateTime);
}

/// <summary>
/// Values are explicit and spaced by ten, so reordering members does not change their numbers.
/// </summary>
public enum IPCameraAttributes
{
    /// <summary>
    /// None takes the default 0, so an unset IPCameraAttributes field reads as None.
    /// </summary>
    None,
    DeviceDiscovery = 10,
    DeviceInformation = 20,
    DateAndTime = 30,
    AudioAttributes = 40,
    VideoAttributes = 50,
    Imaging = 60,
    PTZAttributes = 70
}
