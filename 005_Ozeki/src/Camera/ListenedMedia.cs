namespace Ozeki.Camera;

/// <summary>
/// Indicates which medium should be ignored from the camera media stream.
/// </summary>
public enum ListenedMedia
{
	/// <summary>
	/// Indicates that audio should be ignored.
	/// </summary>
	Audio,

	/// <summary>
	/// Indicates that video should be ignored.
	/// </summary>
	Video,

	/// <summary>
	/// Indicates that no media should be ignored. Both the audio and video channel of the camera is opened.
	/// </summary>
	AudioAndVideo
}
