using System;

namespace Ozeki.Media
{
    /// <summary>
    /// A codec: encodes PCM (or pictures) into its payload and decodes it back.
    /// </summary>
    public interface ICodec
    {
        /// <summary>Encodes one frame; null when it can't.</summary>
        byte[] Encode(byte[] data);

        /// <summary>Decodes one payload; null when it can't.</summary>
        byte[] Decode(byte[] data);

        /// <summary>A readable name.</summary>
        string Description { get; }

        /// <summary>The clock rate.</summary>
        int SampleRate { get; }

        /// <summary>The RTP payload type.</summary>
        CodecPayloadType PayloadType { get; }

        /// <summary>Audio or video.</summary>
        MediaType MediaType { get; }

        /// <summary>The SDP encoding name.</summary>
        string EncodingName { get; }

        /// <summary>The number of channels.</summary>
        int Channels { get; }

        /// <summary>Milliseconds of audio in one packet.</summary>
        int PacketizationTime { get; }

        /// <summary>The bit rate.</summary>
        int Bitrate { get; }

        /// <summary>The SDP fmtp value (null when none).</summary>
        string GetFmtp();
    }

    /// <summary>
    /// Creates the codec of one payload type and describes it for SDP.
    /// </summary>
    public interface ICodecFactory
    {
        /// <summary>The RTP payload type.</summary>
        CodecPayloadType PayloadType { get; }

        /// <summary>The SDP encoding name.</summary>
        string EncodingName { get; }

        /// <summary>Creates a codec with the default settings.</summary>
        ICodec CreateCodec();

        /// <summary>Creates a codec with the settings of an SDP fmtp value.</summary>
        ICodec CreateCodec(string fmtpString);

        /// <summary>The SDP description of the codec.</summary>
        CodecDescription CreateDescription();

        /// <summary>Audio or video.</summary>
        MediaType GetMediaType();

        /// <summary>The fmtp value offered in SDP (null when none).</summary>
        string GetFmtpValue();
    }

    /// <summary>
    /// The SDP description of a codec: payload number, encoding name, clock rate and channels.
    /// </summary>
    public class CodecDescription
    {
        /// <summary>
        /// Creates the description.
        /// </summary>
        public CodecDescription(int payloadType, string encodingName, int clockRate, int channels, MediaType mediaType,
            int bitRate = 0, int packetizationTime = 0, string fmtp = null, object tag = null)
        {
            PayloadType = payloadType;
            CodecType = (Ozeki.Media.CodecPayloadType)payloadType;
            EncodingName = encodingName;
            ClockRate = clockRate;
            Channels = channels;
            MediaType = mediaType;
            BitRate = bitRate;
            PacketizationTime = packetizationTime;
            Fmtp = fmtp;
            Tag = tag;
        }

        /// <summary>The RTP payload number.</summary>
        public int PayloadType { get; private set; }

        /// <summary>
        /// The codec as a payload type: the payload number's, or the codec's own where a dynamic
        /// number stands for it.
        /// </summary>
        public Ozeki.Media.CodecPayloadType CodecType { get; internal set; }

        /// <summary>The RTP payload number (another name of <see cref="PayloadType"/>).</summary>
        public int CodecPayloadType => PayloadType;

        /// <summary>The SDP encoding name.</summary>
        public string EncodingName { get; private set; }

        /// <summary>The clock rate.</summary>
        public int ClockRate { get; private set; }

        /// <summary>The number of channels.</summary>
        public int Channels { get; private set; }

        /// <summary>Audio or video.</summary>
        public MediaType MediaType { get; private set; }

        /// <summary>The bit rate (or sample size) given with the description.</summary>
        public int BitRate { get; private set; }

        /// <summary>Milliseconds of audio in one packet (0: not given).</summary>
        public int PacketizationTime { get; private set; }

        /// <summary>The fmtp value (null when none).</summary>
        public string Fmtp { get; private set; }

        /// <summary>Any extra data given with the description.</summary>
        public object Tag { get; private set; }

        /// <summary>
        /// True for a description of the same payload number, encoding name (in any case), clock
        /// rate and channels.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is CodecDescription other && other.PayloadType == PayloadType && other.ClockRate == ClockRate
                && other.Channels == Channels && string.Equals(other.EncodingName, EncodingName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The hash of the payload number and clock rate.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(PayloadType, ClockRate);
        }

        /// <summary>
        /// "payload name/rate/channels".
        /// </summary>
        public override string ToString()
        {
            return PayloadType + " " + EncodingName + "/" + ClockRate + (Channels > 1 ? "/" + Channels : "");
        }
    }

    /// <summary>
    /// Helpers of <see cref="ICodec"/>.
    /// </summary>
    public static class CodecEx
    {
        /// <summary>
        /// The SDP description of a codec.
        /// </summary>
        public static CodecDescription AsCodecDescription(this ICodec codec)
        {
            return new CodecDescription((int)codec.PayloadType, codec.EncodingName, codec.SampleRate, codec.Channels, codec.MediaType,
                codec.Bitrate, codec.PacketizationTime, codec.GetFmtp());
        }
    }

    /// <summary>
    /// The common part of the two G.711 codecs: 8 kHz mono, one byte a sample.
    /// </summary>
    public abstract class CodecG711 : ICodec, ICodecFactory
    {
        /// <summary>
        /// Encodes 16-bit little-endian PCM, one byte a sample.
        /// </summary>
        public byte[] Encode(byte[] data)
        {
            byte[] result = new byte[data.Length / 2];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = EncodeSample((short)(data[2 * i] | data[2 * i + 1] << 8));
            }
            return result;
        }

        /// <summary>
        /// Decodes to 16-bit little-endian PCM.
        /// </summary>
        public byte[] Decode(byte[] data)
        {
            byte[] result = new byte[data.Length * 2];
            for (int i = 0; i < data.Length; i++)
            {
                short sample = DecodeSample(data[i]);
                result[2 * i] = (byte)sample;
                result[2 * i + 1] = (byte)(sample >> 8);
            }
            return result;
        }

        /// <summary>Codes one sample.</summary>
        protected abstract byte EncodeSample(short sample);

        /// <summary>Decodes one sample.</summary>
        protected abstract short DecodeSample(byte code);

        /// <summary>A readable name.</summary>
        public string Description => EncodingName;

        /// <summary>8000 Hz.</summary>
        public int SampleRate => 8000;

        /// <summary>The RTP payload type.</summary>
        public abstract CodecPayloadType PayloadType { get; }

        /// <summary>Audio.</summary>
        public MediaType MediaType => MediaType.Audio;

        /// <summary>The SDP encoding name.</summary>
        public abstract string EncodingName { get; }

        /// <summary>Mono.</summary>
        public int Channels => 1;

        /// <summary>20 ms.</summary>
        public int PacketizationTime => 20;

        /// <summary>64 kbit/s.</summary>
        public int Bitrate => 64000;

        /// <summary>No fmtp.</summary>
        public string GetFmtp()
        {
            return null;
        }

        /// <summary>The codec itself (it keeps no state).</summary>
        public ICodec CreateCodec()
        {
            return this;
        }

        /// <summary>The codec itself; G.711 has no fmtp settings.</summary>
        public ICodec CreateCodec(string fmtpString)
        {
            return this;
        }

        /// <summary>The SDP description.</summary>
        public CodecDescription CreateDescription()
        {
            return this.AsCodecDescription();
        }

        /// <summary>Audio.</summary>
        public MediaType GetMediaType()
        {
            return MediaType;
        }

        /// <summary>No fmtp.</summary>
        public string GetFmtpValue()
        {
            return null;
        }
    }

    /// <summary>
    /// G.711 A-law (PCMA).
    /// </summary>
    public class CodecG711ALaw : CodecG711
    {
        /// <summary>PCMA.</summary>
        public override CodecPayloadType PayloadType => CodecPayloadType.G711A;

        /// <summary>PCMA.</summary>
        public override string EncodingName => "PCMA";

        /// <summary>Codes one sample (13-bit magnitude, segment and step, even bits inverted).</summary>
        protected override byte EncodeSample(short sample)
        {
            int sign = sample >= 0 ? 0x80 : 0;
            int magnitude = sample >= 0 ? sample : -sample - 1;
            magnitude = Math.Min(magnitude >> 3, 0xFFF);
            int segment = 0;
            while (segment < 7 && magnitude >= (32 << segment))
            {
                segment++;
            }
            int step = segment == 0 ? magnitude >> 1 : (magnitude >> segment) & 0x0F;
            return (byte)((sign | segment << 4 | step) ^ 0x55);
        }

        /// <summary>Decodes one sample.</summary>
        protected override short DecodeSample(byte code)
        {
            code ^= 0x55;
            int segment = (code >> 4) & 7;
            int step = code & 0x0F;
            int magnitude = segment == 0 ? (step << 4) + 8 : ((step << 4) + 0x108) << (segment - 1);
            return (short)((code & 0x80) != 0 ? magnitude : -magnitude);
        }
    }

    /// <summary>
    /// G.711 u-law (PCMU).
    /// </summary>
    public class CodecG711uLaw : CodecG711
    {
        private const int Bias = 0x84;

        /// <summary>PCMU.</summary>
        public override CodecPayloadType PayloadType => CodecPayloadType.G711U;

        /// <summary>PCMU.</summary>
        public override string EncodingName => "PCMU";

        /// <summary>Codes one sample (biased magnitude, segment and step, all bits inverted).</summary>
        protected override byte EncodeSample(short sample)
        {
            int sign = sample < 0 ? 0x80 : 0;
            int magnitude = Math.Min(sample < 0 ? -sample : sample, 32635) + Bias;
            int segment = 7;
            while (segment > 0 && (magnitude & (0x4000 >> (7 - segment))) == 0)
            {
                segment--;
            }
            int step = (magnitude >> (segment + 3)) & 0x0F;
            return (byte)~(sign | segment << 4 | step);
        }

        /// <summary>Decodes one sample.</summary>
        protected override short DecodeSample(byte code)
        {
            code = (byte)~code;
            int segment = (code >> 4) & 7;
            int magnitude = (((code & 0x0F) << 3) + Bias) << segment;
            magnitude -= Bias;
            return (short)((code & 0x80) != 0 ? -magnitude : magnitude);
        }
    }
}
