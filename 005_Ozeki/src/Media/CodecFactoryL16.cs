/*
 * Builds L16 codecs and their negotiation description for one sample rate and channel count fixed
 * at construction. Each codec it creates and each description carry those same two values.
 */
using Ozeki.Common;

namespace Ozeki.Media
{
    internal class CodecFactoryL16 : ICodecFactory
    {
        private int _sampleRate;
        private int _channels;

        public CodecFactoryL16(int sampleRate, int channels)
        {
            _sampleRate = sampleRate;
            _channels = channels;
        }

        public string EncodingName
        {
            get { return "L16"; }
        }

        public CodecPayloadType PayloadType
        {
            // The factory reports DynamicInstance here, while each CodecL16 it creates reports
            // CodecPayloadType.L16 for itself.
            get { return CodecPayloadType.DynamicInstance; }
        }

        public ICodec CreateCodec()
        {
            var codec = new CodecL16(_sampleRate, _channels);
            return codec;
        }

        /// <summary>
        /// The fmtp string is ignored, so this gives the same codec as the parameterless overload.
        /// </summary>
        public ICodec CreateCodec(string fmtpString)
        {
            return CreateCodec();
        }

        public CodecDescription CreateDescription()
        {
            // The payload number 103 and the name "L16" are fixed. Only the rate and channels come
            // from the constructor.
            var desc = new CodecDescription(103, "L16", _sampleRate, _channels, GetMediaType(), 16, 20, "1");
            return desc;
        }

        public MediaType GetMediaType()
        {
            return MediaType.Audio;
        }

        public string GetFmtpValue()
        {
            return null;
        }
    }
}
