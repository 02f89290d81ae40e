using Ozeki.Common;
using System;

namespace Ozeki.Camera
{
    /// <summary>
    /// Extends Ozeki.Common.VideoTypes for easier converion
    /// </summary>
    internal static class VideoTypesEx
    {
        /// <summary>
        /// Convert the specified RTP payload type to video type
        /// </summary>
        /// <param name="payloadType">The symbolic name of the payload type</param>
        /// <returns>The video type matching the payload type</returns>
        internal static VideoTypes AsRtspVideoType(this Ozeki.Media.CodecPayloadType payloadType)
        {
            // Only MPEG4 and H264 are recognised; every other payload type maps to UNSUPPORTED.
            switch (payloadType)
            {
                case Media.CodecPayloadType.MPEG4:
                    return VideoTypes.MPEG4;
                case Media.CodecPayloadType.H264:
                    return VideoTypes.H264;
                default:
                    return VideoTypes.UNSUPPORTED;
            }
        }
    }
}
