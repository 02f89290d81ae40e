using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;
using Ozeki.VoIP;

namespace Ozeki.Camera
{
    /// <summary>
    /// Creates the media session of one RTSP client connection.
    /// </summary>
    internal class ServerMediaManager
    {
        private readonly DependencyContainer _container;
        private readonly TransportInfo _transportInfo;

        public ServerMediaManager(DependencyContainer container, TransportInfo transportInfo)
        {
            _container = container;
            _transportInfo = transportInfo;
        }

        /// <summary>The session (null until Create).</summary>
        public MediaSession MediaSession { get; private set; }

        /// <summary>
        /// Creates the session of the connection.
        /// </summary>
        public void Create()
        {
            MediaSession = new MediaSession(_container, _transportInfo);
        }
    }

    /// <summary>
    /// The RTP session of one RTSP client: a media channel a track set up (video, audio), sending
    /// to the client's UDP ports or interleaved in its RTSP connection (RFC 2326 10.12). The
    /// channels packetize by 003's packet providers (H.264 by RFC 6184 FU-A, G.711 a frame a packet).
    /// </summary>
    internal class MediaSession
    {
        private readonly DependencyContainer _container;
        private readonly TransportInfo _transportInfo;
        private readonly ConcurrentDictionary<MediaType, MediaChannel> _channels = new ConcurrentDictionary<MediaType, MediaChannel>();

        public MediaSession(DependencyContainer container, TransportInfo transportInfo)
        {
            _container = container;
            _transportInfo = transportInfo;
            SessionId = Guid.NewGuid().ToString("N").Substring(0, 16);
        }

        /// <summary>The RTSP session id.</summary>
        public string SessionId { get; private set; }

        /// <summary>
        /// Sets the track of a media type up to send to the client's RTP port (RTCP to the next
        /// port); the server's RTP port, or 0 when no channel can be made.
        /// </summary>
        public int SetupUdp(MediaType mediaType, int clientRtpPort)
        {
            MediaChannel channel = CreateChannel(mediaType);
            if (channel == null)
            {
                return 0;
            }
            channel.ConnectToRemoteHost(_transportInfo.RemoteEndPoint.Address.ToString(), clientRtpPort, null);
            return channel.LocalPort;
        }

        /// <summary>
        /// Sets the track of a media type up to send its RTP interleaved on the channel number;
        /// false when no channel can be made.
        /// </summary>
        public bool SetupInterleaved(MediaType mediaType, int interleavedChannel)
        {
            MediaChannel channel = CreateChannel(mediaType);
            if (channel == null)
            {
                return false;
            }
            IRTPTransportLayer udp = channel.TransportLayer;
            channel.TransportLayer = new InterleavedTransportLayer(_container.Resolve<IIPCameraTransportLayer>(), _transportInfo, interleavedChannel);
            udp.Close();
            return true;
        }

        /// <summary>
        /// Sends media to the track of its type (nothing when that track is not set up).
        /// </summary>
        public void Send(MediaData data)
        {
            if (_channels.TryGetValue(data.MediaType, out MediaChannel channel))
            {
                channel.SendMediaData(data);
            }
        }

        /// <summary>
        /// Closes the channels.
        /// </summary>
        public void Close()
        {
            foreach (MediaType mediaType in _channels.Keys)
            {
                if (_channels.TryRemove(mediaType, out MediaChannel channel))
                {
                    channel.Close();
                }
            }
        }

        private MediaChannel CreateChannel(MediaType mediaType)
        {
            if (_channels.TryRemove(mediaType, out MediaChannel old))
            {
                old.Close();
            }
            string localAddress = _transportInfo.LocalEndPoint.Address.ToString();
            MediaChannelInfo info = _container.Resolve<IMediaChannelInfoFactory>().CreateMediaChannel(localAddress, mediaType, MediaProtocol.RTP, null, -1);
            if (info == null)
            {
                return null;
            }
            ISDPCodecDescriptionFactory codecFactory = _container.Resolve<ISDPCodecDescriptionFactory>();
            List<CodecDescription> descriptions = codecFactory.CreateCodecDescriptions(mediaType);
            Dictionary<int, ICodec> codecs = descriptions.ToDictionary(d => d.PayloadType, d => codecFactory.CreateCodec(d.PayloadType));
            MediaChannel channel = info.MediaChannel;
            channel.SetMediaStrategy(new ChannelMediaStrategy(channel.ChannelID, mediaType, codecs, codecs, new Dictionary<int, object>()));
            channel.SetDefaultPayloadTypes(descriptions.Select(d => (CodecPayloadType)d.PayloadType).ToList());
            _channels[mediaType] = channel;
            return channel;
        }

        /// <summary>
        /// Sends a channel's RTP in the RTSP connection: "$", the channel number, the 16-bit
        /// length, the packet. What the client sends on the channel (its RTCP reports) is not read.
        /// </summary>
        private class InterleavedTransportLayer : IRTPTransportLayer
        {
            private readonly IIPCameraTransportLayer _transportLayer;
            private readonly TransportInfo _transportInfo;
            private readonly byte _channel;
            private bool _closed;

            public InterleavedTransportLayer(IIPCameraTransportLayer transportLayer, TransportInfo transportInfo, int channel)
            {
                _transportLayer = transportLayer;
                _transportInfo = transportInfo;
                _channel = (byte)channel;
            }

            public int LocalPort => _transportInfo.LocalEndPoint.Port;

            public string LocalAddress => _transportInfo.LocalEndPoint.Address.ToString();

            public int RemotePort => _transportInfo.RemoteEndPoint.Port;

            public string RemoteAddress => _transportInfo.RemoteEndPoint.Address.ToString();

            public event EventHandler<RTPPacketArgs> PacketReceived { add { } remove { } }

            public event EventHandler<RTCPPacketArgs> ControlPacketReceived { add { } remove { } }

            public bool Connect(string address, int port)
            {
                return true;
            }

            public void SendPacket(Ozeki.Network.IPacket rtpPacket)
            {
                byte[] packet = rtpPacket.Bytes;
                if (_closed || packet.Length > ushort.MaxValue)
                {
                    return;
                }
                byte[] frame = new byte[packet.Length + 4];
                frame[0] = (byte)'$';
                frame[1] = _channel;
                frame[2] = (byte)(packet.Length >> 8);
                frame[3] = (byte)packet.Length;
                packet.CopyTo(frame, 4);
                _transportLayer.SendData(_transportInfo, frame);
            }

            public void Close()
            {
                _closed = true;
            }
        }
    }

    /// <summary>
    /// Passes the frames of the camera server's video sender on to the clients' receivers; made
    /// with the session of the first client, it serves every client connected to it.
    /// </summary>
    internal class IPCameraServerVideoForwarder : IVideoReceiver, IVideoSender
    {
        public IPCameraServerVideoForwarder(MediaSession session)
        {
        }

        public event EventHandler<VideoData> DataSent;

        public void OnDataReceived(object sender, VideoData data)
        {
            DataSent?.Invoke(this, data);
        }
    }

    /// <summary>
    /// A client's receiver of one media type: while started (PLAY), what it receives goes to the
    /// session's track of that type.
    /// </summary>
    internal abstract class ServerMediaReceiver
    {
        private readonly MediaSession _session;
        private volatile bool _started;

        protected ServerMediaReceiver(MediaSession session)
        {
            _session = session;
        }

        public void Start()
        {
            _started = true;
        }

        public void Stop()
        {
            _started = false;
        }

        protected void Forward(MediaData data)
        {
            if (_started)
            {
                _session.Send(data);
            }
        }
    }

    /// <summary>
    /// A client's video receiver: the coded frames go to the session's video track.
    /// </summary>
    internal class IPCameraServerVideoReceiver : ServerMediaReceiver, IVideoReceiver
    {
        public IPCameraServerVideoReceiver(MediaSession session) : base(session)
        {
        }

        public void OnDataReceived(object sender, VideoData data)
        {
            Forward(data);
        }
    }

    /// <summary>
    /// A client's audio receiver: the PCM goes to the session's audio track (encoded there with G.711).
    /// </summary>
    internal class IPCameraServerAudioReceiver : ServerMediaReceiver, IAudioReceiver
    {
        public IPCameraServerAudioReceiver(MediaSession session) : base(session)
        {
        }

        public void OnDataReceived(object sender, AudioData data)
        {
            Forward(data);
        }
    }
}
