using Ozeki.Common;
using System;

namespace Ozeki.Media
{
    internal class CodecFactoryGSM : ICodecFactory
    {
        public CodecPayloadType PayloadType { get { return CodecPayloadType.GSM; } }

        public string EncodingName { get { return "GSM"; } }

        public ICodec CreateCodec()
        {
            return new CodecGSM();
        }

        public ICodec CreateCodec(string fmtpString)
        {
            return CreateCodec();
        }

        public CodecDescription CreateDescription()
        {
            return new CodecDescription((int)CodecPayloadType.GSM, EncodingName, 8000, 1, GetMediaType(), 0, 0, null, null);
        }

        public MediaType GetMediaType()
        {
            return MediaType.VOICE;
        }

        public string GetFmtpValue()
        {
            return null;
        }

        /// <summary>
        /// Gets the default packetization time for the GSM codec
        /// </summary>
        /// <returns>Default packetization time for the GSM codec.</returns>
        public int DefaultPacketizationTime()
        {
            // This is 20 ms per packet.
            return 20;
        }
    }

    /// <summary>
    /// Implementation of GSM codec
    /// </summary>
    public class CodecGSM : IPPCodecBase
    {
        #region Constructor

        /// <summary>
        /// Constructing GSM codec
        /// </summary>
        public CodecGSM()
        {
            // 13000 is the GSM full-rate bitrate.
            Bitrate = 13000;
            // Creating native codec instance
            IntPtr handle;
            int result = NativeAPI.CreateGSM(out handle);

            if (result != 0)
                throw new VoIPException(VoIPError.INIT_CODEC_ERROR, "GSM codec initialization has failed.");

            // Attaching the native codec handle to the abstract implementation handle
            _codecHandle = new DelegatingSafeHandleZeroOneIsInvalid(handle, NativeAPI.ReleaseSpeechCodec, this);
        }
        #endregion

        #region Private Types

        /// <summary>
        /// Magic bytes are required in GSM type codecs while encoding (and only the first 4 BIT of the first byte),
        /// otherwise the decoder won't decode packets.
        /// These bytes aren't required when decoding GSM.
        /// </summary>
        private const byte MAGIC_BITS = 0x0d; // 1101
        #endregion

        #region Overrides

        /// <summary>
        /// The decoder side needs no magic nibble handling; only encoded output is altered.
        /// </summary>
        protected override int EncoderDataSize { get { return 320; } }

        protected override int DecoderDataSize { get { return 33; } }

        public override string Description { get { return "GSM"; } }

        public override CodecPayloadType PayloadType { get { return CodecPayloadType.GSM; } }

        public override string EncodingName { get { return "GSM"; } }

        protected override byte[] InternalEncode(byte[] data)
        {
            // A null result from the base encoder is passed through unchanged, so AddMagicBits
            // never receives null.
            byte[] encodedData = base.InternalEncode(data);

            if (encodedData == null)
                return null;

            AddMagicBits( encodedData );
            return encodedData;
        }

        /// <summary>
        /// This keeps the low nibble and forces the high nibble to 0xD: 0x3A becomes 0xDA, and 0xFF
        /// becomes 0xDF. It assumes a non-empty array; an empty result would throw
        /// IndexOutOfRangeException.
        /// </summary>
        private void AddMagicBits( byte[] encodedData )
        {
            int firstByte = (encodedData[0] & 0x0F) | 0xD0;
            encodedData[0] = (byte)firstByte;
        }

        private void RemoveMagicBits( byte[] encodedData )
        {
            int firstByte = (encodedData[0] & 0x0F) | 0x00;
            encodedData[0] = (byte)firstByte;
        }

        #endregion
    }
}
