using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// The size of a picture in pixels.
    /// </summary>
    public class OzResolution
    {
        /// <summary>
        /// An empty (0 x 0) resolution.
        /// </summary>
        public OzResolution()
        {
        }

        /// <summary>
        /// Creates a resolution.
        /// </summary>
        public OzResolution(int width, int height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>The width in pixels.</summary>
        public int Width { get; set; }

        /// <summary>The height in pixels.</summary>
        public int Height { get; set; }

        /// <summary>
        /// "width x height".
        /// </summary>
        public override string ToString()
        {
            return Width + "x" + Height;
        }
    }
}

namespace Ozeki.Media
{
    /// <summary>
    /// The kind of media. The upper-case names are other spellings of the same values.
    /// </summary>
    public enum MediaType
    {
        /// <summary>Audio.</summary>
        Audio,
        /// <summary>Video.</summary>
        Video,
        /// <summary>Audio (other spelling).</summary>
        AUDIO = Audio,
        /// <summary>Voice audio (other spelling of Audio).</summary>
        VOICE = Audio,
        /// <summary>Video (other spelling).</summary>
        VIDEO = Video,
    }

    /// <summary>
    /// The media a channel of a call carries, as its codecs are set.
    /// </summary>
    public enum CodecMediaType
    {
        /// <summary>Audio.</summary>
        Audio,
        /// <summary>Video.</summary>
        Video,
    }

    /// <summary>
    /// RTP payload types (RFC 3551 static numbers; the dynamic ones are negotiated). Each spelling the
    /// parts use is a member; the alternates alias one value.
    /// </summary>
    public enum CodecPayloadType
    {
        /// <summary>Unknown payload.</summary>
        UNKNOWN = -2,
        /// <summary>G.711 u-law.</summary>
        G711U = 0,
        /// <summary>G.711 u-law (other spelling).</summary>
        G711ulaw = G711U,
        /// <summary>GSM 06.10.</summary>
        GSM = 3,
        /// <summary>G.723.1.</summary>
        G723 = 4,
        /// <summary>G.711 A-law.</summary>
        G711A = 8,
        /// <summary>G.711 A-law (other spelling).</summary>
        G711alaw = G711A,
        /// <summary>G.722.</summary>
        G722 = 9,
        /// <summary>L16 stereo at 44.1 kHz.</summary>
        PCM_44000_2 = 10,
        /// <summary>L16 mono at 44.1 kHz.</summary>
        PCM_44000 = 11,
        /// <summary>L16 (the static mono payload).</summary>
        L16 = PCM_44000,
        /// <summary>G.728.</summary>
        G728 = 15,
        /// <summary>G.729.</summary>
        G729 = 18,
        /// <summary>H.263 (RFC 2190).</summary>
        H263 = 34,
        /// <summary>The first dynamic payload number.</summary>
        DYNAMIC = 96,
        /// <summary>Dynamic (other spelling).</summary>
        Dynamic = DYNAMIC,
        /// <summary>Dynamic (other spelling).</summary>
        DynamicInstance = DYNAMIC,
        /// <summary>L16 mono at 8 kHz (dynamic).</summary>
        PCM_8000 = 97,
        /// <summary>iLBC (dynamic).</summary>
        ILBC = 98,
        /// <summary>H.264 (dynamic).</summary>
        H264 = 99,
        /// <summary>Opus (dynamic).</summary>
        OPUS = 120,
        /// <summary>RFC 4733 telephone events (dynamic).</summary>
        TELEPHONE_EVENT = 101,
        /// <summary>Telephone events (other spelling).</summary>
        telephone_event = TELEPHONE_EVENT,
        /// <summary>G.726 at 16 kbit/s (dynamic).</summary>
        G726_16 = 102,
        /// <summary>G.726-16 (other spelling).</summary>
        G726_16k = G726_16,
        /// <summary>G.726-16 (other spelling).</summary>
        G726_16000 = G726_16,
        /// <summary>G.726 at 24 kbit/s (dynamic).</summary>
        G726_24 = 103,
        /// <summary>G.726-24 (other spelling).</summary>
        G726_24k = G726_24,
        /// <summary>G.726-24 (other spelling).</summary>
        G726_24000 = G726_24,
        /// <summary>G.726 at 32 kbit/s (dynamic; the old static number 2).</summary>
        G726_32 = 2,
        /// <summary>G.726-32 (other spelling).</summary>
        G726_32k = G726_32,
        /// <summary>G.726-32 (other spelling).</summary>
        G726_32000 = G726_32,
        /// <summary>G.726 at 40 kbit/s (dynamic).</summary>
        G726_40 = 104,
        /// <summary>G.726-40 (other spelling).</summary>
        G726_40k = G726_40,
        /// <summary>G.726-40 (other spelling).</summary>
        G726_40000 = G726_40,
        /// <summary>Narrowband Speex (dynamic).</summary>
        SPEEX_8K = 105,
        /// <summary>Wideband Speex (dynamic).</summary>
        SPEEX_16K = 106,
        /// <summary>Ultra-wideband Speex (dynamic).</summary>
        SPEEX_32K = 107,
        /// <summary>H.263-1998 (dynamic).</summary>
        H263_1998 = 108,
        /// <summary>H.263-1998 (other spelling).</summary>
        H263_OLD = H263_1998,
        /// <summary>MPEG-4 audio (dynamic).</summary>
        MPEG4_Audio_A2 = 109,
        /// <summary>MPEG-4 part 2 video (MP4V-ES, a dynamic payload).</summary>
        MPEG4 = 110,
    }

    /// <summary>
    /// Video codecs and raw pictures.
    /// </summary>
    public enum VideoType
    {
        /// <summary>Uncompressed pictures.</summary>
        RAW,
        /// <summary>H.264.</summary>
        H264,
        /// <summary>VP8.</summary>
        VP8,
        /// <summary>H.263.</summary>
        H263,
        /// <summary>H.263-1998 (H.263+).</summary>
        H263_1998_Ozeki,
        /// <summary>H.263+ (payload format).</summary>
        H263_PLUS,
        /// <summary>MPEG-4 part 2.</summary>
        MPEG4,
    }

    /// <summary>
    /// The pixel layout of raw pictures.
    /// </summary>
    public enum OzPixelFormat
    {
        /// <summary>3 bytes a pixel: blue, green, red.</summary>
        BGR24,
        /// <summary>The same bytes under the System.Drawing name.</summary>
        Format24bppRgb = BGR24,
    }

    /// <summary>
    /// An audio format: rate, channels, bits per sample, packet time and, for coded audio, the codec.
    /// </summary>
    public class AudioFormat
    {
        /// <summary>
        /// 8000 Hz, mono, 16 bit, 20 ms packets.
        /// </summary>
        public AudioFormat() : this(8000, 1, 16, 20)
        {
        }

        /// <summary>
        /// A PCM format with 20 ms packets.
        /// </summary>
        public AudioFormat(int sampleRate, int channels, int bitRate) : this(sampleRate, channels, bitRate, 20)
        {
        }

        /// <summary>
        /// A PCM format with the given packet time in milliseconds.
        /// </summary>
        public AudioFormat(int sampleRate, int channels, int bitRate, int packetizationTime)
        {
            SampleRate = sampleRate;
            Channels = channels;
            BitRate = bitRate;
            PacketizationTime = packetizationTime;
            AudioCodecType = AudioType.PCML16;
        }

        /// <summary>Samples per second.</summary>
        public int SampleRate { get; set; }

        /// <summary>The number of channels.</summary>
        public int Channels { get; set; }

        /// <summary>Bits of one PCM sample.</summary>
        public int BitRate { get; set; }

        /// <summary>Milliseconds of audio in one packet.</summary>
        public int PacketizationTime { get; set; }

        /// <summary>The codec of the audio (PCML16 for plain PCM).</summary>
        public AudioType AudioCodecType { get; set; }

        /// <summary>The bit rate of the coded audio in bits per second (0: the codec's default).</summary>
        public int AudioCodecBitrate { get; set; }

        /// <summary>The AAC AudioSpecificConfig (hex) of an MPEG-4 audio stream.</summary>
        public string mpeg4_aac_conf { get; set; }

        /// <summary>
        /// The byte count of one packet of PCM in this format.
        /// </summary>
        public int GetByteSize()
        {
            return SampleRate * Channels * BitRate / 8 * PacketizationTime / 1000;
        }

        /// <summary>
        /// "rate Hz, channels, bits".
        /// </summary>
        public override string ToString()
        {
            return AudioCodecType + " " + SampleRate + " Hz, " + Channels + " ch, " + BitRate + " bit";
        }
    }

    /// <summary>
    /// Helpers of <see cref="AudioFormat"/>.
    /// </summary>
    public static class ExAudioFormat
    {
        /// <summary>
        /// The codec bit rate of the format, or the codec's default when none is set.
        /// </summary>
        public static int GetAudioCodecBitrate(AudioFormat format)
        {
            if (format.AudioCodecBitrate > 0)
            {
                return format.AudioCodecBitrate;
            }
            switch (format.AudioCodecType)
            {
                case AudioType.G722: return 64000;
                case AudioType.G723: return 6300;
                case AudioType.OPUS: return 64000;
                default: return format.SampleRate * format.Channels * format.BitRate;
            }
        }
    }

    /// <summary>
    /// Conversions to <see cref="WaveFormat"/>.
    /// </summary>
    public static class WaveFormatEx
    {
        /// <summary>
        /// The PCM wave format of an audio format.
        /// </summary>
        public static WaveFormat AsWaveFormat(AudioFormat format)
        {
            return new WaveFormat(format.SampleRate, format.BitRate, format.Channels);
        }
    }

    /// <summary>
    /// A video format: codec, size, frame rate, bit rate and pixel layout.
    /// </summary>
    public class VideoFormat
    {
        /// <summary>
        /// A format at 25 frames a second.
        /// </summary>
        public VideoFormat(VideoType codecType, OzResolution resolution, OzPixelFormat pixelFormat) : this(codecType, 25, resolution, pixelFormat)
        {
        }

        /// <summary>
        /// A format with the given frame rate.
        /// </summary>
        public VideoFormat(VideoType codecType, double maxFramerate, OzResolution resolution, OzPixelFormat pixelFormat)
        {
            CodecType = codecType;
            MaxFramerate = maxFramerate;
            Resolution = resolution ?? new OzResolution();
            PixelFormat = pixelFormat;
            MaxBitrate = 512000;
        }

        /// <summary>The codec (RAW for pictures).</summary>
        public VideoType CodecType { get; set; }

        /// <summary>The picture size.</summary>
        public OzResolution Resolution { get; set; }

        /// <summary>The picture width.</summary>
        public int Width => Resolution.Width;

        /// <summary>The picture height.</summary>
        public int Height => Resolution.Height;

        /// <summary>Frames a second.</summary>
        public double MaxFramerate { get; set; }

        /// <summary>Bits a second of the coded video.</summary>
        public int MaxBitrate { get; set; }

        /// <summary>The pixel layout of raw pictures.</summary>
        public OzPixelFormat PixelFormat { get; set; }

        /// <summary>Encoder settings handed to the encoder the factory creates (may be null).</summary>
        public object EncoderPrototype { get; set; }
    }

    /// <summary>
    /// An H.264 format with its profile and level.
    /// </summary>
    public class H264VideoFormat : VideoFormat
    {
        /// <summary>
        /// Creates the format.
        /// </summary>
        public H264VideoFormat(double maxFramerate, OzResolution resolution, int profile, int level)
            : base(VideoType.H264, maxFramerate, resolution, OzPixelFormat.BGR24)
        {
            Profile = profile;
            Level = level;
        }

        /// <summary>The profile_idc (66 baseline, 77 main, 100 high).</summary>
        public int Profile { get; set; }

        /// <summary>The level_idc (e.g. 31 for 3.1).</summary>
        public int Level { get; set; }
    }

    /// <summary>
    /// A piece of media: its bytes and time stamp.
    /// </summary>
    public abstract class MediaData
    {
        /// <summary>
        /// Creates the piece.
        /// </summary>
        protected MediaData(MediaType mediaType, byte[] data, long timestamp)
        {
            MediaType = mediaType;
            Data = data;
            Timestamp = timestamp;
        }

        /// <summary>Audio or video.</summary>
        public MediaType MediaType { get; private set; }

        /// <summary>The bytes.</summary>
        public byte[] Data { get; set; }

        /// <summary>The time stamp.</summary>
        public long Timestamp { get; set; }

        private List<Ozeki.VoIP.RTPPacket> _rtpPackets = new List<Ozeki.VoIP.RTPPacket>();

        /// <summary>
        /// The RTP packets the data came in (empty when it did not come over RTP).
        /// </summary>
        public List<Ozeki.VoIP.RTPPacket> GetRtpPackets()
        {
            return _rtpPackets;
        }

        /// <summary>
        /// Sets the RTP packets the data came in.
        /// </summary>
        public void SetRtpPackets(List<Ozeki.VoIP.RTPPacket> rtpPackets)
        {
            _rtpPackets = rtpPackets ?? new List<Ozeki.VoIP.RTPPacket>();
        }
    }

    /// <summary>
    /// A piece of audio.
    /// </summary>
    public class AudioData : MediaData
    {
        /// <summary>
        /// Creates the piece.
        /// </summary>
        public AudioData(AudioFormat format, byte[] data, long timestamp = 0) : base(MediaType.Audio, data, timestamp)
        {
            Format = format;
        }

        /// <summary>The format of the bytes.</summary>
        public AudioFormat Format { get; private set; }
    }

    /// <summary>
    /// A picture or a piece of coded video.
    /// </summary>
    public class VideoData : MediaData
    {
        /// <summary>
        /// Creates the piece.
        /// </summary>
        public VideoData(VideoFormat format, byte[] data, long timestamp = 0) : base(MediaType.Video, data, timestamp)
        {
            Format = format;
        }

        /// <summary>The format of the bytes.</summary>
        public VideoFormat Format { get; private set; }
    }

    /// <summary>
    /// Sends audio to the receivers connected to it.
    /// </summary>
    public interface IAudioSender
    {
        /// <summary>Raised with each piece of audio sent.</summary>
        event EventHandler<AudioData> DataSent;

        /// <summary>The format of the audio sent.</summary>
        AudioFormat GetAudioFormat();
    }

    /// <summary>
    /// Receives audio from the senders connected to it.
    /// </summary>
    public interface IAudioReceiver
    {
        /// <summary>Takes one piece of audio.</summary>
        void OnDataReceived(object sender, AudioData data);
    }

    /// <summary>
    /// Sends video to the receivers connected to it.
    /// </summary>
    public interface IVideoSender
    {
        /// <summary>Raised with each picture or piece of coded video sent.</summary>
        event EventHandler<VideoData> DataSent;
    }

    /// <summary>
    /// Receives video from the senders connected to it.
    /// </summary>
    public interface IVideoReceiver
    {
        /// <summary>Takes one picture or piece of coded video.</summary>
        void OnDataReceived(object sender, VideoData data);
    }
}
