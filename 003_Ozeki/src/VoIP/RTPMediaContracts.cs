using System;
using System.Collections.Generic;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// A media channel: sends media data to its remote end and raises what arrives.
    /// </summary>
    public interface IMediaChannel
    {
        /// <summary>The channel's unique id.</summary>
        int ChannelID { get; }

        /// <summary>Audio or video.</summary>
        MediaType MediaType { get; }

        /// <summary>Raised with the decoded media data that arrived.</summary>
        event EventHandler<MediaDataReceivedEventArgs> MediaDataReceived;

        /// <summary>Encodes uncompressed media data with the selected codec and sends it.</summary>
        void SendMediaData(MediaData mediaData);

        /// <summary>Connects the channel to the remote RTP end point.</summary>
        void ConnectToRemoteHost(string remoteIpEndPoint, int port, MediaChannelDescription dummySourceDesc);

        /// <summary>Stops and closes the channel.</summary>
        void Close();
    }

    /// <summary>
    /// Sends and receives RTP (and multiplexed RTCP) packets through one transport.
    /// </summary>
    public interface IRTPTransportLayer
    {
        /// <summary>The local port.</summary>
        int LocalPort { get; }

        /// <summary>The local address.</summary>
        string LocalAddress { get; }

        /// <summary>The remote port.</summary>
        int RemotePort { get; }

        /// <summary>The remote address.</summary>
        string RemoteAddress { get; }

        /// <summary>Raised with each received RTP packet.</summary>
        event EventHandler<RTPPacketArgs> PacketReceived;

        /// <summary>Raised with each received RTCP packet.</summary>
        event EventHandler<RTCPPacketArgs> ControlPacketReceived;

        /// <summary>Sets the remote end point; true on success.</summary>
        bool Connect(string address, int port);

        /// <summary>Sends a packet to the remote end point.</summary>
        void SendPacket(IPacket rtpPacket);

        /// <summary>Stops sending and receiving.</summary>
        void Close();
    }

    /// <summary>
    /// Orders received RTP packets and hands them on.
    /// </summary>
    public interface IRTPSequencer
    {
        /// <summary>Raised with each packet handed on.</summary>
        event EventHandler<RTPPacketArgs> PacketReceived;

        /// <summary>Takes a received packet.</summary>
        void Put(RTPPacketArgs packet);

        /// <summary>Forgets the packets of an earlier stream.</summary>
        void Reset();
    }

    /// <summary>
    /// Turns media packets into RTP packets and RTP packets back into media packets.
    /// </summary>
    public interface IRTPPacketProvider
    {
        /// <summary>
        /// The RTP packets of a media packet; their sequence numbers follow sequenceNumber.
        /// </summary>
        List<RTPPacket> CreateRTPPackets(MediaPacket mediaPacket, uint selfSSRC, uint timeStamp, ushort sequenceNumber);

        /// <summary>
        /// The media packet completed by a received RTP packet, or null while it is incomplete.
        /// </summary>
        MediaPacket CreateMediaPacket(RTPPacket rtpPacket);

        /// <summary>Sets the codec settings of the channel.</summary>
        void SetChannelStrategy(ChannelMediaStrategy strategy);
    }

    /// <summary>
    /// Creates the packet provider of a media packet type.
    /// </summary>
    public interface IPacketProviderFactory
    {
        /// <summary>The provider of a media packet type.</summary>
        IRTPPacketProvider CreateRTPPacketProvider(MediaPacketType mediaPacketType);

        /// <summary>The provider of a channel's payload type.</summary>
        IRTPPacketProvider CreateRTPPacketProvider(int channelID, int payloadType);
    }

    /// <summary>
    /// Encrypts and decrypts RTP and RTCP packets; a decryption that fails gives null.
    /// </summary>
    public interface IRTPCrypto
    {
        /// <summary>Encrypts the packet (its bytes are replaced).</summary>
        RTPPacketRaw Encrypt(RTPPacketRaw packet);

        /// <summary>Decrypts the packet; null when it fails authentication.</summary>
        RTPPacketRaw Decrypt(RTPPacketRaw packet);

        /// <summary>Encrypts the packet.</summary>
        RTCPPacketRaw Encrypt(RTCPPacketRaw packet);

        /// <summary>Decrypts the packet; null when it fails authentication.</summary>
        RTCPPacketRaw Decrypt(RTCPPacketRaw packet);
    }

    /// <summary>
    /// How a payload travels in RTP.
    /// </summary>
    public enum MediaPacketType
    {
        /// <summary>One payload in one RTP packet.</summary>
        RTP,
        /// <summary>RFC 4733 telephone events.</summary>
        RTP_EVENT,
        /// <summary>An empty packet that opens a NAT binding.</summary>
        RTP_Dummy,
        /// <summary>MPEG-4 video frames.</summary>
        MPEG4,
        /// <summary>H.263 (RFC 2190).</summary>
        H263,
        /// <summary>H.263+ (RFC 4629).</summary>
        H263Plus,
        /// <summary>H.264 (RFC 6184).</summary>
        H264,
    }

    /// <summary>
    /// A coded piece of media with its payload type and timestamp, and the RTP packets it came in.
    /// </summary>
    public class MediaPacket
    {
        /// <summary>
        /// Creates the packet.
        /// </summary>
        public MediaPacket(MediaPacketType mediaPacketType, byte[] payload, int payloadType, uint timeStamp)
        {
            MediaPacketType = mediaPacketType;
            Payload = payload;
            PayloadType = payloadType;
            TimeStamp = timeStamp;
        }

        /// <summary>How the payload travels.</summary>
        public MediaPacketType MediaPacketType { get; private set; }

        /// <summary>The coded media.</summary>
        public byte[] Payload { get; private set; }

        /// <summary>The RTP payload type.</summary>
        public int PayloadType { get; private set; }

        /// <summary>The RTP timestamp.</summary>
        public uint TimeStamp { get; private set; }

        /// <summary>The RTP packets the media came in (or is to be sent in).</summary>
        public List<RTPPacket> RtpPackets { get; private set; } = new List<RTPPacket>();

        /// <summary>The packets one RTP packet carried several of (null when it carried one).</summary>
        public List<MediaPacket> AggregatedMediaPackets { get; set; }
    }

    /// <summary>
    /// Where the remote RTCP goes: multiplexed with RTP, or an address and port of its own.
    /// </summary>
    public class RtcpInfo
    {
        /// <summary>True when RTCP shares the RTP port (RFC 5761).</summary>
        public bool IsMultiplexed { get; set; }

        /// <summary>The remote RTCP end point (null: the RTP address).</summary>
        public System.Net.IPEndPoint IpAddress { get; set; }

        /// <summary>The remote RTCP port (-1: the RTP port + 1).</summary>
        public int Port { get; set; } = -1;
    }

    /// <summary>
    /// When a channel reports that no media arrived. A timeout of 0 is off.
    /// </summary>
    public class MediaInactivityTimeoutConfig
    {
        /// <summary>Seconds without media before MediaDataTimedOut (0: off).</summary>
        public int AudioTimeoutSeconds { get; set; }

        /// <summary>Seconds without media, while on hold, before MediaDataTimedOut (0: off).</summary>
        public int AudioOnHoldTimeoutSeconds { get; set; }

        /// <summary>Seconds after the start in which no timeout is reported.</summary>
        public int AudioStartupGraceSeconds { get; set; } = 5;

        /// <summary>True when received RTCP counts as media activity.</summary>
        public bool CountRtcpAsActivity { get; set; } = true;
    }

    /// <summary>
    /// Media data that arrived on a channel.
    /// </summary>
    public class MediaDataReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the event data.
        /// </summary>
        public MediaDataReceivedEventArgs(MediaChannel channel, MediaData mediaData, int payloadType)
        {
            MediaChannel = channel;
            MediaData = mediaData;
            PayloadType = payloadType;
        }

        /// <summary>The channel.</summary>
        public MediaChannel MediaChannel { get; private set; }

        /// <summary>The decoded media data.</summary>
        public MediaData MediaData { get; private set; }

        /// <summary>The RTP payload type it came with.</summary>
        public int PayloadType { get; private set; }
    }

    /// <summary>
    /// No media arrived on a channel within the timeout.
    /// </summary>
    public class MediaDataTimedOutEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the event data.
        /// </summary>
        public MediaDataTimedOutEventArgs(MediaChannel channel, MediaInactivityTimeoutConfig config, int timeoutSeconds)
        {
            MediaChannel = channel;
            Config = config;
            TimeoutSeconds = timeoutSeconds;
        }

        /// <summary>The channel.</summary>
        public MediaChannel MediaChannel { get; private set; }

        /// <summary>The timeout settings.</summary>
        public MediaInactivityTimeoutConfig Config { get; private set; }

        /// <summary>The timeout that passed, in seconds.</summary>
        public int TimeoutSeconds { get; private set; }
    }

    /// <summary>
    /// The codec a channel sends with changed.
    /// </summary>
    public class PayloadTypeChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the event data.
        /// </summary>
        public PayloadTypeChangedEventArgs(CodecDescription codec)
        {
            Codec = codec;
        }

        /// <summary>The codec now sent with.</summary>
        public CodecDescription Codec { get; private set; }
    }

    /// <summary>
    /// A piece of media data that is due to be encoded and sent with a payload type.
    /// </summary>
    public class MediaDataSendIndicationEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the event data.
        /// </summary>
        public MediaDataSendIndicationEventArgs(MediaData mediaData, int payloadType)
        {
            MediaData = mediaData;
            PayloadType = payloadType;
        }

        /// <summary>The media data.</summary>
        public MediaData MediaData { get; private set; }

        /// <summary>The payload type to send it with.</summary>
        public int PayloadType { get; private set; }
    }

    /// <summary>
    /// The log codes of the media channel (unregistered: logged at Debug level with their
    /// arguments).
    /// </summary>
    public enum LogCode
    {
        /// <summary>Media data queued for sending.</summary>
        M_ENQUEUE_MEDIADATA = 20500,
        /// <summary>The channel closed.</summary>
        M_CLOSED = 20501,
        /// <summary>The send codec changed.</summary>
        M_CODEC_CHANGED = 20502,
        /// <summary>The default codec order was set.</summary>
        M_CODEC_CONFIG_DEFAULT_ORDER = 20503,
        /// <summary>The peer's codec order was set.</summary>
        M_CODEC_CONFIG_PEER_ORDER = 20504,
        /// <summary>No RTP transport could be created.</summary>
        M_CONFIGURE_FAILED_RTP_TRANSPORT = 20505,
        /// <summary>The RTP transport's address and port.</summary>
        M_CONFIGURED_RTP_PORT = 20507,
        /// <summary>SRTP keys were set.</summary>
        M_CRYPTO_CONFIG = 20508,
        /// <summary>A codec failed to encode.</summary>
        M_FAILED_TO_ENCODE = 20509,
        /// <summary>No codec for the payload type to send with.</summary>
        M_NO_CODEC_PAYLOAD_ID = 20510,
        /// <summary>Encoding started.</summary>
        M_START_TO_ENCODE = 20511,
        /// <summary>A packet came with a payload type no codec is set for.</summary>
        M_UNKNOWN_INCOMING_PAYLOAD_ID = 20512,
        /// <summary>No packet provider for a media packet type.</summary>
        RTP_MEDIA_PIPELINE_NO_PACKET_PROVIDER = 20513,
        /// <summary>A packet provider was added on the first packet of its type.</summary>
        RTP_MEDIA_PIPELINE_PACKET_TYPE_LATE_ADD = 20514,
        /// <summary>No packet provider for a received packet.</summary>
        IMPORTANT_CREATE_MEDIA_PACKET_FAILED_NO_PACKET_PROVIDER = 20515,
    }
}
