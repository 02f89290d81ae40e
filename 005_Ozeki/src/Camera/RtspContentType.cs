namespace Ozeki.Camera;

/// <summary>
/// The content type of an RTSP message body.
/// </summary>
public enum RtspContentType
{
	/// <summary>
	/// Unknown is 0, so an unset content type reads as Unknown.
	/// </summary>
	Unknown = 0,
	SDP = 1,
	/// <summary>
	/// Unknown (other spelling).
	/// </summary>
	NONE = Unknown
}
