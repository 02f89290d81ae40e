/*
 * Pass-through codec for 16-bit linear samples. Encode and Decode hand back their input unchanged,
 * and the constructor stores the stream shape and derives a bitrate from it.
 */
namespace Ozeki.Media
{
    public class CodecL16 : ICodec
    {
        public CodecL16(int sampleRate, int channels)
        {
            SampleRate = sampleRate;
            Channels = channels;
            // Bytes per second at two bytes per sample per channel. For example, 8000 Hz stereo
            // gives 8000 * 2 * 2 = 32000.
            Bitrate = sampleRate * 2 * channels;
        }

        /// <summary>
        /// Returns the very same array, so the caller and the receiver share one buffer.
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
            get { return "L16"; }
        }

        public int SampleRate { get; private set; }

        public CodecPayloadType PayloadType
        {
            get { return CodecPayloadType.L16; }
        }

        public MediaType MediaType
        {
            get { return MediaType.Audio; }
        }

        public string EncodingName
        {
            get { return "L16"; }
        }

        public int Channels { get; private set; }

        public int PacketizationTime
        {
            get { return 20; }
        }

        public int Bitrate { get; private set; }

        public string GetFmtp()
        {
            return null;
        }
    }
}
