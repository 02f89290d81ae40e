using Ozeki.Common;

namespace Ozeki.Media
{
    internal class CodecFactoryH263 : ICodecFactory
    {
        public CodecPayloadType PayloadType { get { return CodecPayloadType.H263; } }

        public string EncodingName { get { return "H263"; } }

        public ICodec CreateCodec()
        {
            return new CodecH263();
        }

        public ICodec CreateCodec(string fmtpString)
        {
            // The fmtp is passed through; a null fmtp gives the same "QCIF=1;CIF=1" default as
            // CreateCodec().
            return new CodecH263(fmtpString);
        }

        public CodecDescription CreateDescription()
        {
            // The 90000 Hz clock and single channel match what BaseH263Codec reports in SampleRate
            // and Channels.
            return new CodecDescription((int)CodecPayloadType.H263, EncodingName, 90000, 1, GetMediaType(), 0, 0, null, null);
        }

        public MediaType GetMediaType()
        {
            return MediaType.VIDEO;
        }

        public string GetFmtpValue()
        {
            // This must match the default fmtp in BaseH263Codec, which codecs built without one
            // carry.
            return "QCIF=1;CIF=1";
        }
    }

    /// <summary>
    /// This class represents an implementation of a simple (1996) H263 video codec.
    /// </summary>
    /// <remarks>
    /// Primarily this class is used internally by the SDK and is not designed for direct usage.
    /// </remarks>
    /// <seealso cref="BaseH263Codec"/>
    public class CodecH263 : BaseH263Codec
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public CodecH263(): base(VideoType.H263) { }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fmtp"></param>
        public CodecH263(string fmtp) : base(VideoType.H263, fmtp) { }

        /// <summary>
        /// Gets the textual description of the codec
        /// </summary>
        public override string Description
        {
            get { return "H263"; }
        }

        /// <summary>
        /// Gets the specified type of the payload that implements the given codec
        /// </summary>
        public override CodecPayloadType PayloadType
        {
            get { return CodecPayloadType.H263; }
        }

        /// <summary>
        /// Gets string describing the encoding type
        /// </summary>
        public override string EncodingName
        {
            get { return "H263"; }
        }
    }
}
