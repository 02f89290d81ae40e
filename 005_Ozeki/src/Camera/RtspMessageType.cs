namespace Ozeki.Camera;

/// <summary>
/// Indicate whether a message is request or response.
/// </summary>
public enum RtspMessageType
{
	/// <summary>
	/// Indicates that the message is invalid.
	/// </summary>
	Invalid,

	/// <summary>
	///  Indicates that the message is request.
	/// </summary>
	Request,

	/// <summary>
	/// Indicates that the message is response.
	/// </summary>
	Response
}
