namespace Ozeki.Camera;

/// <summary>
/// Indicates the type of the RTSP video packet. 
/// </summary>
public enum VideoTypes
{
    /// <summary>
    /// Video is unsupported format.
    /// </summary>
    UNSUPPORTED = 0,

    /// <summary>
    /// The camera does not support H264 and MPEG4 packets. Video is not provided.
    /// </summary>
    NOVIDEO = 1,

    /// <summary>
    /// Video is H264 format.
    /// </summary>
	H264 = 2,

    /// <summary>
    /// Video is MPEG4 format.
    /// </summary>
	MPEG4 = 3,
}
