/*
 * Describes DTMF telephone events as an 8000 Hz mono audio codec that passes payloads through
 * unchanged. The same object also acts as its own factory, so every CreateCodec call returns this
 * one instance and any fmtp string is ignored.
 */
namespace Ozeki.Media
{
    public class DTMFEventCodec : ICodec, ICodecFactory
    {
        public DTMFEventCodec()
        {

        }
        /// <summary>
        /// Returns the input array itself rather than a copy, so the caller and receiver share one
        /// buffer.
        /// </summary>
        public byte[] Encode(byte[] data)
        {
            return data;
        }

        public byte[] Decode(byte[] data)
        {
            return data;
        }

        public string Description
        {
            get { return "telephone-event"; }
        }

        public int SampleRate
        {
            get { return 8000; }
        }

        public CodecPayloadType PayloadType
        {
            get { return CodecPayloadType.TELEPHONE_EVENT; }
        }

        public MediaType MediaType
        {
            get { return MediaType.Audio; }
        }

        public string EncodingName
        {
            get { return "telephone-event"; }
        }

        public int Channels
        {
            get { return 1; }
        }

        public int PacketizationTime
        {
            get { return 20; }
        }

        public int Bitrate
        {
            get { return 16; }
        }

        public string GetFmtp()
        {
            return null;
        }

        /// <summary>
        /// Both overloads return this same instance, so every user shares one codec object and the
        /// fmtp argument has no effect.
        /// </summary>
        public ICodec CreateCodec()
        {
            return this;
        }

        public ICodec CreateCodec(string fmtpString)
        {
            return this;
        }

        public CodecDescription CreateDescription()
        {
            return this.AsCodecDescription();
        }

        MediaType ICodecFactory.GetMediaType()
        {
            return MediaType;
        }

        public string GetFmtpValue()
        {
            return null; 
        }
    }
}
