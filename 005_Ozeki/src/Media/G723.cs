/*
 * Provides the G723 voice codec and a factory for it. The factory describes the codec as VOICE at
 * an 8000 Hz clock with one channel and no fmtp, and builds a new CodecG723 for every request,
 * ignoring any fmtp string. The codec creates its native instance in the constructor and inherits
 * encoding and decoding from IPPCodecBase. It overrides only the frame sizes, the names, a 30 ms
 * packetization time and a length guard in Decode.
 */
using Ozeki.Common;
using System;
using System.Linq;

namespace Ozeki.Media
{
    internal class CodecFactoryG723 : ICodecFactory
    {
        public CodecPayloadType PayloadType { get { return CodecPayloadType.G723; } }

        public string EncodingName { get { return "G723"; } }

        public ICodec CreateCodec()
        {
            return new CodecG723(6300);
        }

        public ICodec CreateCodec(string fmtpString)
        {
            return CreateCodec();
        }

        public CodecDescription CreateDescription()
        {
            return new CodecDescription((int)CodecPayloadType.G723, EncodingName, 8000, 1, GetMediaType(), 0, 0, null, null);
        }

        public MediaType GetMediaType()
        {
            return MediaType.VOICE;
        }

        public string GetFmtpValue()
        {
            return null;
        }
    }

    /// <summary>
    /// Implementation of G723 codec
    /// </summary>
    public class CodecG723 : IPPCodecBase
    {
        #region Constructor

        /// <summary>
        /// Constructing G723 codec with specified bit rate
        /// </summary>
        public CodecG723(int bitrate)
        {
            // Only 6300 bitrate is acceptable
            bitrate = 6300;

            // Creating native codec instance
            IntPtr handle;
            // The bitrate argument has already been overwritten with 6300, so the native call
            // always receives 6300. A nonzero result means creation failed and aborts
            // construction.
            int result = NativeAPI.CreateG723(out handle, bitrate);

            if (result != 0)
                throw new VoIPException(VoIPError.INIT_CODEC_ERROR, "G723 codec initialization has failed.");

            // Attaching the native codec handle to the abstract implementation handle
            _codecHandle = new DelegatingSafeHandleZeroOneIsInvalid(handle, NativeAPI.ReleaseSpeechCodec, this);

            // Setting properties
            this.Bitrate = bitrate;
        }
        #endregion
        #region Overrides

        protected override int EncoderDataSize { get { return 480; } }

        protected override int DecoderDataSize { get { return 10; } }

        /// <summary>
        /// Inputs shorter than 4 bytes, including empty packets, return null without reaching
        /// InternalDecode.
        /// </summary>
        public override byte[] Decode(byte[] data)
        {
            // In some cases we got 0 size data packet from SDK
            if (data.Length < 4)
                return null;

            // Holding decSync stops Decode calls on one instance from running InternalDecode at
            // the same time.
            lock (decSync)
                return InternalDecode(data);
        }

        public override string Description { get { return "G723"; } }

        public override CodecPayloadType PayloadType { get { return CodecPayloadType.G723; } }

        public override string EncodingName { get { return "G723"; } }

        public override int PacketizationTime
        {
            get { return 30; }
        }

        #endregion
    }
}
