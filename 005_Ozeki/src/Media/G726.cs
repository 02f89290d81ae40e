/*
 * Provides G726 voice codecs at 16, 24, 32 or 40 kbit/s, with one factory per bitrate. The factory
 * checks the bitrate once and builds a new CodecG726 with that bitrate for every request, ignoring
 * fmtp strings. Its CreateDescription maps the bitrate to the matching G726 payload type and a
 * "G726-nn" name at an 8000 Hz clock. The codec creates its native instance in the constructor and
 * derives its payload type, encoding name and DecoderDataSize from the bitrate, inheriting
 * encoding and decoding from IPPCodecBase.
 */
using Ozeki.Common;
using System;

namespace Ozeki.Media
{
    internal class CodecFactoryG726 : ICodecFactory
    {
        private int bitrate;
        private string encodingName;

        /// <summary>
        /// Only 16000, 24000, 32000 and 40000 are accepted; any other value throws
        /// NotSupportedException. A constructed factory therefore always holds one of these
        /// bitrates and a matching name such as "G726-24".
        /// </summary>
        public CodecFactoryG726(int bitrate)
        {
            switch (bitrate)
            {
                case 16000:
                case 24000:
                case 32000:
                case 40000:
                    this.bitrate = bitrate;
                    switch (bitrate)
                    {
                        case 16000:
                            encodingName = "G726-16";
                            break;
                        case 24000:
                            encodingName = "G726-24";
                            break;
                        case 32000:
                            encodingName = "G726-32";
                            break;
                        case 40000:
                            encodingName = "G726-40";
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    throw new NotSupportedException("CodecG726: Not supported bitrate");
            }
        }
        /// <summary>
        /// Returns the plain "G726", while CreateDescription uses the bitrate-specific name held in
        /// encodingName.
        /// </summary>
        public string EncodingName { get { return "G726"; } }

        /// <summary>
        /// The factory reports -1 here; the bitrate-specific payload type comes only from
        /// CreateDescription and from the codec's own PayloadType.
        /// </summary>
        public CodecPayloadType PayloadType { get { return (CodecPayloadType)(-1); } }

        public ICodec CreateCodec()
        {
            return new CodecG726(bitrate);
        }

        public ICodec CreateCodec(string fmtpString)
        {
            return CreateCodec();
        }

        public CodecDescription CreateDescription()
        {
            CodecPayloadType plt = (CodecPayloadType)(-1);

            switch (bitrate)
            {
                case 16000:
                    plt = CodecPayloadType.G726_16;
                    break;
                case 24000:
                    plt = CodecPayloadType.G726_24;
                    break;
                case 32000:
                    plt = CodecPayloadType.G726_32;
                    break;
                case 40000:
                    plt = CodecPayloadType.G726_40;
                    break;
                default:
                    break;
            }

            return new CodecDescription((int)plt, encodingName, 8000, 1, GetMediaType(), 0, 0, null, null);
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
    /// Implementation of G726 codec
    /// </summary>
    public class CodecG726 : IPPCodecBase
    {
        private int bitrate;
        /// <summary>
        /// Returned as DecoderDataSize and set from the bitrate in the constructor.
        /// </summary>
        private int frameSize;
        private string encodingName;

        #region Constructor
        /// <summary>
        /// Constructing G726 codec with specified bit rate
        /// </summary>
        public CodecG726(int bitrate)
        {
            // Both the field and the inherited Bitrate property are assigned before validation, so
            // they hold the value even when an unsupported bitrate throws below.
            this.bitrate = bitrate;
            // Finding and setting right codec
            Bitrate = bitrate;

            switch (bitrate)
            {
                case 16000:
                case 24000:
                case 32000:
                case 40000:
                    // Creating native codec instance
                    IntPtr handle;
                    // A nonzero result from the native call becomes a VoIPException with
                    // INIT_CODEC_ERROR.
                    int result = NativeAPI.CreateG726(out handle, bitrate);
                    if (result != 0)
                        throw new VoIPException(VoIPError.INIT_CODEC_ERROR, "G726 codec initialization has failed.");

                    // Attaching the native codec handle to the abstract implementation handle
                    _codecHandle = new DelegatingSafeHandleZeroOneIsInvalid(handle, NativeAPI.ReleaseSpeechCodec, this);

                    // Setting properties
                    switch (bitrate)
                    {
                        // frameSize equals bitrate / 800, for example 16000 / 800 = 20 and 40000 /
                        // 800 = 50.
                        case 16000:
                            encodingName = "G726-16";
                            frameSize = 20;
                            break;
                        case 24000:
                            encodingName = "G726-24";
                            frameSize = 30;
                            break;
                        case 32000:
                            encodingName = "G726-32";
                            frameSize = 40;
                            break;
                        case 40000:
                            encodingName = "G726-40";
                            frameSize = 50;
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    // Unlike the factory, the codec raises a plain Exception for an unsupported
                    // bitrate, and no native instance has been created at that point.
                    throw new Exception("CodecG726: Not supported bitrate");
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Fixed at 160 for every bitrate; only DecoderDataSize changes with the bitrate.
        /// </summary>
        protected override int EncoderDataSize { get { return 160; } }

        protected override int DecoderDataSize { get { return frameSize; } }

        public override string Description
        {
            // Gives the same text as EncodingName, for example "G726-32" for 32000.
            get { return EncodingName; }
        }

        public override CodecPayloadType PayloadType
        {
            get
            {
                // Maps the stored bitrate to its payload type the same way the factory's
                // CreateDescription does. It yields -1 only for a bitrate outside the four
                // supported values.
                switch (bitrate)
                {
                    case 16000:
                        return CodecPayloadType.G726_16;
                    case 24000:
                        return CodecPayloadType.G726_24;
                    case 32000:
                        return CodecPayloadType.G726_32;
                    case 40000:
                        return CodecPayloadType.G726_40;
                    default:
                        return (CodecPayloadType)(-1);
                }
            }
        }

        public override string EncodingName
        {
            get { return encodingName; }
        }

        #endregion
    }
}
