using Ozeki.Common;

namespace Ozeki.Media
{
    internal class CodecFactoryH263Plus : ICodecFactory
    {
        /// <summary>
        /// This reports -1, while CreateDescription and CodecH263Plus.PayloadType both use
        /// H263_1998.
        /// </summary>
        public CodecPayloadType PayloadType { get { return (CodecPayloadType)(-1); } }

        public string EncodingName { get { return "H263-1998"; } }

        public ICodec CreateCodec()
        {
            return new CodecH263Plus();
        }

        public ICodec CreateCodec(string fmtpString)
        {
            return new CodecH263Plus(fmtpString);
        }

        public CodecDescription CreateDescription()
        {
            return new CodecDescription((int)CodecPayloadType.H263_1998, EncodingName, 90000, 1, GetMediaType(), 0, 0, null, null);
        }

        public MediaType GetMediaType()
        {
            return MediaType.VIDEO;
        }

        public string GetFmtpValue()
        {
            // This is the same "QCIF=1;CIF=1" as plain H263; a codec built from a negotiated fmtp
            // keeps that string instead.
            return "QCIF=1;CIF=1";
        }

        public int DefaultPacketizationTime()
        {
            // This is 20 ms, matching BaseH263Codec.PacketizationTime.
            return 20;
        }
    }

    /// <summary>
    /// Implementation of H263+ codec
    /// </summary>
    public class CodecH263Plus : BaseH263Codec
    {
        /// <summary>
        /// Constructor for H263+ codec
        /// </summary>
        /// <param name="fmtp"></param>
        public CodecH263Plus(string fmtp) : base(VideoType.H263_PLUS, fmtp) { }
        /// <summary>
        /// Constructor for H263+ codec
        /// </summary>
        public CodecH263Plus() : base(VideoType.H263_PLUS) { }

        /// <summary>
        /// Gets the textual description of the codec
        /// </summary>
        public override string Description
        {
            // This display text differs from EncodingName "H263-1998", which is the name used in
            // descriptions.
            get { return "H.263+ (1998)"; }
        }

        /// <summary>
        /// Gets the specified type of the payload that implements the given codec
        /// </summary>
        public override CodecPayloadType PayloadType
        {
            get { return CodecPayloadType.H263_1998; }
        }

        /// <summary>
        /// Gets string describing the encoding type
        /// </summary>
        public override string EncodingName
        {
            get { return "H263-1998"; }
        }
    }
}
