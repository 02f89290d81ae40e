using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// An RTP channel of audio: PCM sent in is cut into frames of the selected codec's packet
    /// time, encoded with the codec of the remote payload type and sent; received payloads are
    /// decoded by the codec of their payload type (telephone events pass through as their 4-byte
    /// RFC 4733 payload).
    /// </summary>
    public class AudioMediaChannel : MediaChannel
    {
        /// <summary>
        /// Creates the channel; its transport is made by a <see cref="MediaChannelFactory"/>.
        /// </summary>
        public AudioMediaChannel(bool rtcpEnabled = true, MediaInactivityTimeoutConfig mediaInactivityTimeoutConfig = null)
            : base(MediaType.Audio, rtcpEnabled, mediaInactivityTimeoutConfig)
        {
        }

        /// <summary>
        /// Queues PCM audio (<see cref="AudioData"/>) to be encoded and sent; other data is ignored.
        /// </summary>
        public override void SendMediaData(MediaData mediaData)
        {
            if (mediaData is AudioData)
            {
                EnqueueMediaData(mediaData);
            }
        }

        /// <summary>
        /// Decodes a received payload (unless it is decoded already) into 16-bit PCM audio at the
        /// codec's rate.
        /// </summary>
        protected override MediaData CreateMediaData(ICodec codec, byte[] data, bool decoded, uint timestamp, int dynamicPayload = -1)
        {
            byte[] pcm = decoded ? data : codec.Decode(data);
            if (pcm == null)
            {
                return null;
            }
            AudioFormat format = new AudioFormat(codec.SampleRate, codec.Channels, 16, codec.PacketizationTime);
            return new AudioData(format, pcm, timestamp);
        }
    }

    /// <summary>
    /// An RTP channel of video: coded frames sent in go out with the packetizer of the selected
    /// codec (H.264, H.263, H.263+); received frames are joined and handed on coded, labelled with
    /// the codec of their payload type.
    /// </summary>
    public class VideoMediaChannel : MediaChannel
    {
        /// <summary>
        /// Creates the channel; its transport is made by a <see cref="MediaChannelFactory"/>.
        /// </summary>
        public VideoMediaChannel(bool rtcpEnabled = true, MediaInactivityTimeoutConfig mediaInactivityTimeoutConfig = null)
            : base(MediaType.Video, rtcpEnabled, mediaInactivityTimeoutConfig)
        {
        }

        /// <summary>
        /// Queues a frame (<see cref="VideoData"/>) to be encoded and sent; other data is ignored.
        /// </summary>
        public override void SendMediaData(MediaData mediaData)
        {
            if (mediaData is VideoData)
            {
                EnqueueMediaData(mediaData);
            }
        }

        /// <summary>
        /// Hands a received frame on as it came, labelled with its codec's video type (the
        /// receiver decodes it).
        /// </summary>
        protected override MediaData CreateMediaData(ICodec codec, byte[] data, bool decoded, uint timestamp, int dynamicPayload = -1)
        {
            VideoFormat format = new VideoFormat(GetVideoType(codec.EncodingName), new OzResolution(), OzPixelFormat.BGR24);
            return new VideoData(format, data, timestamp);
        }

        private static VideoType GetVideoType(string encodingName)
        {
            switch (encodingName?.ToUpperInvariant())
            {
                case "H264":
                    return VideoType.H264;
                case "H263":
                    return VideoType.H263;
                case "H263-1998":
                case "H263-2000":
                    return VideoType.H263_PLUS;
                case "MP4V-ES":
                    return VideoType.MPEG4;
                default:
                    return VideoType.RAW;
            }
        }
    }
}
