namespace Ozeki.Camera;

/// <summary>
/// The type of error that can occur during communication with the camera.
/// </summary>
public enum RtspErrorType
{
	/// <summary>
	/// Error indicating the connection failed between the camera and the SDK.
	/// </summary>
	Connection,
	/// <summary>
	/// Error indicating the authentication has failed.
	/// </summary>
	Authentication,

	/// <summary>
	/// Error indicating that there is no data transmitting through the connection.
	/// </summary>
	NoData
}
