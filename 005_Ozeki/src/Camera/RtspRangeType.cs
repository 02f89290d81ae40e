namespace Ozeki.Camera;

/// <summary>
/// The type of an RTSP range.
/// </summary>
public enum RtspRangeType
{
	/// <summary>
	/// Unsupported is 0, so an unset range type counts as unsupported.
	/// </summary>
	Unsupported = 0,
	Npt = 1,
	/// <summary>
	/// Unsupported (other spelling).
	/// </summary>
	None = Unsupported
}
