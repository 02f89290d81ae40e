/*
 * Builds Speex audio codecs and their descriptions for one sample rate fixed at construction. The
 * constructor maps that rate to a payload type, which only CreateDescription reads, while both
 * CreateCodec overloads pass the same stored rate to CodecSpeex.
 */
namespace Ozeki.Media
{
    internal class CodecFactorySpeex : ICodecFactory
    {
        private int _sampleRate;
        private CodecPayloadType _payloadType;

        public CodecFactorySpeex(int sampleRate)
        {
            _sampleRate = sampleRate;
            // Default for any rate other than 16000 or 32000; for example 44100 yields SPEEX_8K
            // while _sampleRate stays 44100.
            _payloadType = CodecPayloadType.SPEEX_8K;

            if (sampleRate == 16000)
            {
                _payloadType = CodecPayloadType.SPEEX_16K;
            }
            else
            {
                if (sampleRate == 32000)
                {
                    _payloadType = CodecPayloadType.SPEEX_32K;
                }
            }
        }

        public string EncodingName
        {
            get { return "speex"; }
        }

        public CodecPayloadType PayloadType
        {
            get { return CodecPayloadType.UNKNOWN; }
        }

        public ICodec CreateCodec()
        {
            return new CodecSpeex(_sampleRate);
        }

        public ICodec CreateCodec(string fmtpString)
        {
            // The fmtp string is not read, so this overload returns the same codec as the
            // parameterless one.
            return new CodecSpeex(_sampleRate);
        }

        public CodecDescription CreateDescription()
        {
            return new CodecDescription((int)_payloadType, "SPEEX", _sampleRate, 1, MediaType.AUDIO);
        }

        public MediaType GetMediaType()
        {
            return MediaType.AUDIO;
        }

        public string GetFmtpValue()
        {
            return null;
        }
    }
}
