using System;
using Ozeki.Common;

namespace Ozeki.Camera
{
    /// <summary>
    /// This class store information about the codec used for a video stream
    /// </summary>
    internal class IPCameraVideoCodecInfo
    {
        /// <summary>
        /// RTP video download stream payload type code
        /// </summary>
        public int PayloadType { get; set; }

        /// <summary>
        /// RTP video download stream video encode type
        /// </summary>
        public VideoTypes Type { get; set; }

        /// <summary>
        /// Get an appropriate codec that matches the encoding type
        /// </summary>
        /// <returns>Video codec object matching the RTP video download stream</returns>
        public Media.ICodec GetCodec(string fmtp = null)
        {
            switch (Type)
            {
                case VideoTypes.H264:
                    // fmtp is used only by H264 and may be null.
                    return new Media.CodecH264(fmtp);
                case VideoTypes.MPEG4:
                    return new Media.CodecMPEG4();
                default:
                    // Unsupported types return null, so callers must check the result.
                    return null;
            }
        }
    }
}
