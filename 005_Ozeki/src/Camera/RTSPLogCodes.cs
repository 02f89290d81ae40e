namespace Ozeki.Camera;

/// <summary>
/// Represents log codes for IP camera and RTSP client operations.
/// </summary>
public enum RTSPLogCodes
{
	/// <summary>
	/// RTSP client created.
	/// </summary>
	ClientCreated = 100000,

	/// <summary>
	/// Connecting.
	/// </summary>
	ClientConnecting = 100002,

	/// <summary>
	/// Disconnecting.
	/// </summary>
	ClientDisconnecting = 100004,

	/// <summary>
	/// Connected.
	/// </summary>
	ClientConnected = 100006,

	/// <summary>
	/// Disconnected.
	/// </summary>
	ClientDisconnected = 100008,

	/// <summary>
	/// Get parameters command sent.
	/// </summary>
	GetParametersSent = 101000,

	/// <summary>
	/// MediaChannel Handler created.
	/// </summary>
	MC_HandlerCreated = 102000,

	/// <summary>
	/// Media channel is being created.
	/// </summary>
	MC_CreatingChannel = 102002,

	/// <summary>
	/// Media channel created.
	/// </summary>
	MC_ChannelCreated = 102004,

	/// <summary>
	/// Media channel could not be created.
	/// </summary>
	MC_ChannelNotCreated = 102005,
	/// <summary>
	/// Connecting to the remote host.
	/// </summary>
	MC_ConnectingToRemoteHost = 102006,

	/// <summary>
	/// Connected to the remote host.
	/// </summary>
	MC_ConnectedToRemoteHost = 102007,

	/// <summary>
	/// Codecs are being set up.
	/// </summary>
	MC_SettingUpCodecs = 102010,

	/// <summary>
	/// Codecs are set.
	/// </summary>
	MC_CodecsSet = 102020,

	/// <summary>
	/// Codec ok.
	/// </summary>
	MC_CodecOK = 102022,

	/// <summary>
	/// Codec error.
	/// </summary>
	MC_CodecError = 102023,
	/// <summary>
	/// Media Strategy is being created.
	/// </summary>
	MC_CreatingMediaStrategy = 102030,
	/// <summary>
	/// Media strategy created.
	/// </summary>
	MC_MediaStragetyCreated = 102032,
	/// <summary>
	/// Creating tcp transport.
	/// </summary>
	MC_CreatingTCPTransport = 102040,
	/// <summary>
	/// Tcp transport created.
	/// </summary>
	MC_TCPChannelCreated = 102042,

	/// <summary>
	/// Data Timeout check started.
	/// </summary>
	MC_DataTimeoutCheckStarted = 102100,

	/// <summary>
	/// Data timeout check stopped.
	/// </summary>
	MC_DataTimeoutCheckStopped = 102102,

	/// <summary>
	/// Data timeout occurred.
	/// </summary>
	MC_DataTimeoutOccurred = 102105,

	/// <summary>
	/// StateHandler created.
	/// </summary>
	SH_StateHandlerCreated = 104000,

	/// <summary>
	/// Error occured.
	/// </summary>
	SH_ErrorOccurred = 104003,

	/// <summary>
	/// State changed.
	/// </summary>
	SH_StateChanged = 104010,
	/// <summary>
	/// Handling response.
	/// </summary>
	SH_HandlingResponse = 104020,
	/// <summary>
	/// Could not handle response.
	/// </summary>
	SH_CouldNotHandleResponse = 104021,

	/// <summary>
	/// Response status checked.
	/// </summary>
	SH_ResponseStatusChecked = 104030,

	/// <summary>
	/// Could not authenticate.
	/// </summary>
	SH_CouldNotAuthenticate = 104035,

	/// <summary>
	/// Content base changed.
	/// </summary>
	SH_ContentBaseChanged = 104050,

	/// <summary>
	/// Session is changed.
	/// </summary>
	SH_SessionChanged = 104054,

	/// <summary>
	/// Session timeout occurred.
	/// </summary>
	SH_SessionTimeoutOccurred = 104060,
	/// <summary>
	/// Teardown request occurred.
	/// </summary>
	SH_TeardownRequestOccurred = 104070,
	/// <summary>
	/// Streaming started.
	/// </summary>
	SH_StreamingStarted = 104080,

	/// <summary>
	/// Transportlayer created.
	/// </summary>
	TL_LayerCreated = 105000,
	/// <summary>
	/// Transport layer is connecting.
	/// </summary>
	TL_LayerConnecting = 105010,

	/// <summary>
	/// Resolving remote endpoint.
	/// </summary>
	TL_ResolvingRemoteEndpoint = 105014,

	/// <summary>
	/// Remote endpoint resolved.
	/// </summary>
	TL_RemoteEndpointResolved = 105016,

	/// <summary>
	/// Could not resolve remote enaddpoint.
	/// </summary>
	TL_CouldNotResolveRemoteEndpoint = 105017,

	/// <summary>
	/// Creating transport.
	/// </summary>
	TL_CreatingTransport = 105050,

	/// <summary>
	/// Transport created.
	/// </summary>
	TL_TransportCreated = 105052,

	/// <summary>
	/// Could not create transport.
	/// </summary>
	TL_CouldNotCreateTransport = 105053,

	/// <summary>
	/// Transport connecting.
	/// </summary>
	TL_TransportConnecting = 105054,

	/// <summary>
	/// Transport connected.
	/// </summary>
	TL_TransportConnected = 105056,

	/// <summary>
	/// Transport could not connect.
	/// </summary>
	TL_TransportCouldNotConnect = 105057,

	/// <summary>
	/// Transport layer connected.
	/// </summary>
	TL_LayerConnected = 105096,

	/// <summary>
	/// Transport layer could not connect.
	/// </summary>
	TL_CouldNotConnect = 105097,
	/// <summary>
	/// Transport closing.
	/// </summary>
	TL_LayerClosing = 105100,

	/// <summary>
	/// Layer closed.
	/// </summary>
	TL_LayerClosed = 105101,
}
