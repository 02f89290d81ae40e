/*
 * Provides the G728 voice codec and its factory. The factory describes the codec as VOICE at an
 * 8000 Hz clock with one channel and no fmtp, and builds a new CodecG728 for every request,
 * ignoring any fmtp string. The codec fixes its bitrate at 16000, creates its native instance in
 * the constructor and inherits encoding and decoding from IPPCodecBase.
 */
using System;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.Media
{
    internal class CodecFactoryG728 : ICodecFactory
    {
        public CodecPayloadType PayloadType { get { return CodecPayloadType.G728; } }

        public string EncodingName { get { return "G728"; } }

        public ICodec CreateCodec()
        {
            return new CodecG728();
        }

        public ICodec CreateCodec(string fmtpString)
        {
            return CreateCodec();
        }

        public CodecDescription CreateDescription()
        {
            return new CodecDescription((int)CodecPayloadType.G728, "G728", 8000, 1, GetMediaType(), 0, 0, null, null);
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
    /// Implementation of G728 codec
    /// </summary>
    public class CodecG728 : IPPCodecBase
    {
        #region Constructor

        /// <summary>
        /// Constructing G728 codec
        /// </summary>
        public CodecG728()
        {
            // Bitrate is set before the native instance is created, so it is already assigned even
            // if creation throws.
            Bitrate = 16000;

            // Creating native codec instance
            IntPtr handle;
            int result = NativeAPI.CreateG728(out handle);

            // A nonzero native result aborts construction with a VoIPException, and no handle is
            // attached.
            if (result != 0)
                throw new VoIPException(VoIPError.INIT_CODEC_ERROR, "G728 codec initialization has failed.");

            // Attaching the native codec handle to the abstract implementation handle
            _codecHandle = new DelegatingSafeHandleZeroOneIsInvalid(handle, NativeAPI.ReleaseSpeechCodec, this);
        }
        #endregion

        #region Overrides
        protected override int EncoderDataSize { get { return 160; } }

        /// <summary>
        /// 20 equals the bitrate / 800 (16000 / 800), the same ratio CodecG726 uses against an
        /// EncoderDataSize of 160.
        /// </summary>
        protected override int DecoderDataSize { get { return 20; } }

        public override string Description { get { return "G728"; } }

        public override CodecPayloadType PayloadType { get { return CodecPayloadType.G728; } }

        public override string EncodingName { get { return "G728"; } }

        #endregion
    }
}
