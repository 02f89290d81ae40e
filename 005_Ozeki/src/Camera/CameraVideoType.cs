using System.Runtime.Serialization;

namespace Ozeki.Camera
{
    /// <summary>
    /// Enumeration class that contains all the types of video codecs supported by the @Ozeki.Camera namespace
    /// </summary>
    public enum CameraVideoType
    {
        /// <summary>
        /// Unknown codec.
        /// </summary>
        [EnumMember(Value = "none")]
        None = 0,
        /// <summary>
        /// H.264 codec.
        /// </summary> 
        [EnumMember(Value = "H264")]
        H264 = 10,
        /// <summary>
        /// MPEG-4 codec.
        /// </summary>
        [EnumMember(Value = "MPEG4")]
        MPEG4 = 30,
    }
}
