using System;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.Camera
{
    /// <summary>
    /// This class store information about the codec used for an audio stream
    /// </summary>
    internal class IPCameraAudioCodecInfo
    {
        /// <summary>
        /// Payload type of IPCameraAudioCodecInfo
        /// </summary>
        public int PayloadType { get; set; }

        /// <summary>
        /// RTP audio encoding type
        /// </summary>
        public AudioTypes Type { get; set; }

        /// <summary>
        /// Get an appropriate codec that matches the encoding type
        /// </summary>
        /// <returns>Audio codec object</returns>
        public Media.ICodec GetCodec(int sample_rate = 0, int channels = 0, string mpeg4_aac_conf = "")
        {
            switch (Type)
            {
                case AudioTypes.PCMA:
                    return new CodecG711ALaw();
                case AudioTypes.PCMU:
                    return new CodecG711uLaw();
                case AudioTypes.G726:
                    // G726 is always built with 16000, whichever G726 payload rate the stream
                    // carried.
                    return new CodecG726(16000);
                case AudioTypes.MPEG4_AAC:
                    // sample_rate, channels and mpeg4_aac_conf are used only for AAC. Their
                    // defaults of 0 and an empty string are passed through unchanged.
                    return new MPEG4AACCodec(sample_rate, channels, mpeg4_aac_conf);
                default:
                    // Unsupported types return null, so callers must check the result before using
                    // it.
                    return null;
            }
        }
    }
}
