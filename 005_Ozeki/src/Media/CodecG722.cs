/*
 * Wraps a native G722 speech codec that accepts only 64000, 56000 or 48000 bit/s, and hands its
 * handle and buffer sizes to the IPPCodecBase base class, which does the encoding and decoding.
 */
using System;
using Ozeki.Common;

namespace Ozeki.Media
{
    public class CodecG722 : IPPCodecBase
    {
        public CodecG722(int bitrate)
        {
            // The rate is checked before any native call, so an unsupported rate allocates
            // nothing.
            if (bitrate != 64000 && bitrate != 56000 && bitrate != 48000)
            {
                throw new NotSupportedException("Codec G722: Not supported bitrate");
            }

            var result = NativeAPI.CreateG722(out var res, bitrate);
            if (result != StatusCode.OK)
            {
                throw new VoIPException(10007, "G722 codec initialization has failed.", null);
            }
            // The safe handle owns the native codec and frees it with ReleaseSpeechCodec when
            // disposed. pcmDataLength is 16 x PacketizationTime x 2; e.g. 640 bytes at 20 ms,
            // which equals EncoderDataSize.
            _codecHandle = new DelegatingSafeHandleZeroOneIsInvalid(res, NativeAPI.ReleaseSpeechCodec, this);
            pcmDataLength = 16 * PacketizationTime * 2;
            Bitrate = bitrate;
        }

        protected override int EncoderDataSize
        {
            get { return 640; }
        }

        protected override int DecoderDataSize
        {
            get { return 160; }
        }

        public override string Description
        {
            get { return EncodingName; }
        }
        

        public override CodecPayloadType PayloadType
        {
            get { return CodecPayloadType.G722; }
        }

        public override string EncodingName
        {
            get { return "G722"; }
        }

        public override int SampleRate
        {
            get { return 8000; }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
