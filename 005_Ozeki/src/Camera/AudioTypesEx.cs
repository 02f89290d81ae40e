using System;
using Ozeki.Common;

namespace Ozeki.Camera
{
    /// <summary>
    /// Extend AudioTypes for easier conversion
    /// </summary>
    internal static class AudioTypesEx
    {
        /// <summary>
        /// Convert the specified RTP payload type to audio type
        /// </summary>
        /// <param name="payloadType">The symbolic name of the payload type</param>
        /// <returns>The audio type matching the payload type</returns>
        internal static AudioTypes AsRtspAudioType(this Ozeki.Media.CodecPayloadType payloadType)
        {
            // All four G726 bit rates map to the same AudioTypes.G726, so the rate cannot be
            // recovered from the result.
            switch (payloadType)
            {
            case Ozeki.Media.CodecPayloadType.G711alaw:
                return AudioTypes.PCMA;
            case Ozeki.Media.CodecPayloadType.G711ulaw:
                return AudioTypes.PCMU;
            case Ozeki.Media.CodecPayloadType.G726_32k:
                {
                    return AudioTypes.G726;
                }
            case Ozeki.Media.CodecPayloadType.G726_24k:
                {
                    return AudioTypes.G726;
                }
            case Ozeki.Media.CodecPayloadType.G726_16k:
                {
                    return AudioTypes.G726;
                }
            case Ozeki.Media.CodecPayloadType.G726_40k:
                {
                    return AudioTypes.G726;
                }
            case Ozeki.Media.CodecPayloadType.MPEG4_Audio_A2:
                {
                    return AudioTypes.MPEG4_AAC;
                }
            default:
                // Unknown payload types yield UNSUPPORTED rather than an exception.
                return AudioTypes.UNSUPPORTED;
            }
        }
    }
}
