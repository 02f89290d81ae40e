using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The codecs of one media channel by payload type: the local ones decode what arrives (the
    /// payload numbers this side offered), the remote ones encode what is sent (the numbers the
    /// remote side offered); with per-payload settings such as a decoder configuration header.
    /// </summary>
    public class ChannelMediaStrategy
    {
        private readonly Dictionary<int, ICodec> _localCodecs;
        private readonly Dictionary<int, ICodec> _remoteCodecs;
        private readonly Dictionary<int, object> _codecSettings;

        /// <summary>
        /// Creates the strategy of a channel.
        /// </summary>
        public ChannelMediaStrategy(int channelID, MediaType mediaType, Dictionary<int, ICodec> localCodecs,
            Dictionary<int, ICodec> remoteCodecs, Dictionary<int, object> codecSettings)
        {
            ChannelID = channelID;
            MediaType = mediaType;
            _localCodecs = localCodecs ?? new Dictionary<int, ICodec>();
            _remoteCodecs = remoteCodecs ?? new Dictionary<int, ICodec>();
            _codecSettings = codecSettings ?? new Dictionary<int, object>();
        }

        /// <summary>The channel the strategy belongs to.</summary>
        public int ChannelID { get; private set; }

        /// <summary>Audio or video.</summary>
        public MediaType MediaType { get; private set; }

        /// <summary>
        /// The codec that decodes a received payload type, or null.
        /// </summary>
        public ICodec GetLocalCodec(int payloadType)
        {
            _localCodecs.TryGetValue(payloadType, out ICodec codec);
            return codec;
        }

        /// <summary>
        /// The codec that encodes for a payload type of the remote side, or null.
        /// </summary>
        public ICodec GetRemoteCodec(int payloadType)
        {
            _remoteCodecs.TryGetValue(payloadType, out ICodec codec);
            return codec;
        }

        /// <summary>
        /// The descriptions of the codecs the channel can send with, under the remote payload
        /// numbers, each with its codec's own payload type (so a codec under a dynamic number is
        /// still found by its type).
        /// </summary>
        public IEnumerable<CodecDescription> GetCodecDescriptions()
        {
            return _remoteCodecs.Where(pair => pair.Value != null).Select(pair => new CodecDescription(pair.Key,
                pair.Value.EncodingName, pair.Value.SampleRate, pair.Value.Channels, pair.Value.MediaType,
                pair.Value.Bitrate, pair.Value.PacketizationTime, pair.Value.GetFmtp()) { CodecType = pair.Value.PayloadType }).ToList();
        }

        /// <summary>
        /// The setting given for a payload type (such as an MPEG-4 configuration header), or null.
        /// </summary>
        public object GetParameter(int payloadType)
        {
            _codecSettings.TryGetValue(payloadType, out object value);
            return value;
        }

        /// <summary>
        /// How packets of a received payload type travel.
        /// </summary>
        public MediaPacketType CreateLocalMediaPacketType(int payloadType)
        {
            return GetPacketType(GetLocalCodec(payloadType));
        }

        /// <summary>
        /// How packets of a payload type sent to the remote side travel.
        /// </summary>
        public MediaPacketType CreateRemoteMediaPacketType(int payloadType)
        {
            return GetPacketType(GetRemoteCodec(payloadType));
        }

        private static MediaPacketType GetPacketType(ICodec codec)
        {
            switch (codec?.EncodingName?.ToUpperInvariant())
            {
                case "TELEPHONE-EVENT":
                    return MediaPacketType.RTP_EVENT;
                case "H264":
                    return MediaPacketType.H264;
                case "H263":
                    return MediaPacketType.H263;
                case "H263-1998":
                case "H263-2000":
                    return MediaPacketType.H263Plus;
                case "MP4V-ES":
                    return MediaPacketType.MPEG4;
                default:
                    return MediaPacketType.RTP;
            }
        }
    }

    /// <summary>
    /// The codec choice of a channel: the default order of preference, the peer's order, the
    /// selected codec and the jitter buffer switch.
    /// </summary>
    public class MediaChannelConfig
    {
        private List<CodecPayloadType> _defaultPayloadTypes = new List<CodecPayloadType>();

        /// <summary>The peer's order of preference (null: the default order is used).</summary>
        public List<CodecPayloadType> PreferredPayloadTypes { get; set; }

        /// <summary>The codec the channel sends with.</summary>
        public CodecDescription SelectedCodec { get; private set; }

        /// <summary>True when sent audio is paced by its packet time.</summary>
        public bool UseJitterBuffer { get; set; }

        /// <summary>
        /// The order of preference: the peer's when given, else the default one.
        /// </summary>
        public IEnumerable<CodecPayloadType> GetPreferredCodecList()
        {
            return PreferredPayloadTypes ?? _defaultPayloadTypes;
        }

        /// <summary>
        /// Sets the default order of preference.
        /// </summary>
        public void SetDefaultPayloadTypes(List<CodecPayloadType> payloadTypes)
        {
            _defaultPayloadTypes = payloadTypes ?? new List<CodecPayloadType>();
        }

        /// <summary>
        /// Sets the codec the channel sends with.
        /// </summary>
        public void SetSelectedCodec(CodecDescription codec)
        {
            SelectedCodec = codec;
        }

        /// <summary>
        /// Takes the peer's order (when given) and the jitter buffer switch of another config.
        /// </summary>
        public void Update(MediaChannelConfig config)
        {
            if (config.PreferredPayloadTypes != null)
            {
                PreferredPayloadTypes = new List<CodecPayloadType>(config.PreferredPayloadTypes);
            }
            UseJitterBuffer = config.UseJitterBuffer;
        }
    }
}
