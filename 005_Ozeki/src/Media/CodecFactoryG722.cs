/*
 * Builds G722 codecs, advertising 64000 bit/s in its fmtp value and taking the codec bitrate from
 * a received fmtp string of the form bitrate=N.
 */
using System;

namespace Ozeki.Media
{
    class CodecFactoryG722 : ICodecFactory
    {
        const int localBitrate = 64000;

        public CodecPayloadType PayloadType
        {
            get { return CodecPayloadType.G722; }
        }

        public string EncodingName
        {
            get { return "G722"; }
        }

        public ICodec CreateCodec()
        {
            return new CodecG722(localBitrate);
        }

        public ICodec CreateCodec(string fmtpString)
        {
            return new CodecG722(ParseFmtp(fmtpString));
        }

        public CodecDescription CreateDescription()
        {
            return new CodecDescription(9, "G722", 8000, 1, GetMediaType());
        }
        public MediaType GetMediaType()
        {
            return MediaType.Audio;
        }
        public string GetFmtpValue()
        {
            return string.Format("bitrate={0}", localBitrate);
        }

        /// <summary>
        /// Falls back to 64000 when there is no '=' or the key is not bitrate. A non-numeric value
        /// leaves TryParse's result at 0, which the CodecG722 constructor rejects with
        /// NotSupportedException; e.g. "bitrate=56000" yields 56000.
        /// </summary>
        private int ParseFmtp(string fmtpString)
        {
            var split = fmtpString.Split('=');
            if (split.Length < 2)
            {
                return localBitrate;
            }

            if (split[0] == "bitrate")
            {
                int.TryParse(split[1], out int result);
                return result;
            }
            else
            {
                return localBitrate;
            }
        }



    }
}
