namespace Ozeki.Camera;

/// <summary>
/// The method of an RTSP request.
/// </summary>
public enum RtspMethod
{
	/// <summary>
	/// UNKNOWN is 0, so an unset method reads as UNKNOWN.
	/// </summary>
	UNKNOWN = 0,
	ANNOUNCE = 1,
	DESCRIBE = 2,
	REDIRECT = 3,
	OPTIONS = 4,
	SETUP = 5,
	GET_PARAMETER = 6,
	SET_PARAMETER = 7,
	PLAY = 8,
	PLAY_NOTIFY = 9,
	PAUSE = 10,
	RECORD = 11,
	TEARDOWN = 12,
	/// <summary>
	/// UNKNOWN (other spelling).
	/// </summary>
	NONE = UNKNOWN
}
