using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Media;
using Ozeki.Network;
using Ozeki.VoIP;

namespace Ozeki.Camera
{
    /// <summary>
    /// The state of one RTSP connection: the URIs, the session, the server's methods, the
    /// requests waiting for a reply, and what the session description offers (tracks, codecs).
    /// </summary>
    public class RtspConnectionInfo
    {
        private static readonly OzLogSource LogSource = OzLogSource.Create("Rtsp Connection Info");

        private readonly object _sync = new object();
        private readonly Dictionary<int, RtspRequest> _pendingRequests = new Dictionary<int, RtspRequest>();
        private List<RtspMethod> _supportedMethods = new List<RtspMethod>();

        /// <summary>
        /// Creates the information of a connection made with that configuration.
        /// </summary>
        public RtspConnectionInfo(RtspConfig config)
        {
            OriginalRtspUri = config.OriginalRtspUri;
            RtspUri = config.OriginalRtspUri;
            Protocol = config.Protocol;
            Session = string.Empty;
            Tracks = new List<RtspTrack>();
            RemoteAudioCodecs = new List<IPCameraAudioCodecInfo>();
            RemoteVideoCodecs = new List<IPCameraVideoCodecInfo>();
        }

        /// <summary>The URI the session requests go to (the Content-Base once described).</summary>
        public string RtspUri { get; set; }

        /// <summary>The URI given for the camera.</summary>
        public string OriginalRtspUri { get; private set; }

        /// <summary>The transport of the media.</summary>
        public TransportType Protocol { get; private set; }

        /// <summary>The session id the server gave (empty before the first SETUP).</summary>
        public string Session { get; set; }

        /// <summary>True once the server asked for credentials.</summary>
        public bool AuthenticationRequired { get; set; }

        /// <summary>The methods the server supports.</summary>
        public List<RtspMethod> SupportedMethods
        {
            get
            {
                lock (_sync)
                {
                    return _supportedMethods.ToList();
                }
            }
        }

        /// <summary>The session description of the camera (null before DESCRIBE).</summary>
        public SDPMessage SDP { get; internal set; }

        /// <summary>The RTP port the server sends audio from (0 while unknown).</summary>
        public int AudioRtpPort { get; internal set; }

        /// <summary>The RTP port the server sends video from (0 while unknown).</summary>
        public int VideoRtpPort { get; internal set; }

        internal List<RtspTrack> Tracks { get; private set; }

        internal IEnumerable<IPCameraAudioCodecInfo> RemoteAudioCodecs { get; private set; }

        internal IEnumerable<IPCameraVideoCodecInfo> RemoteVideoCodecs { get; private set; }

        /// <summary>Raised with each log line.</summary>
        public event EventHandler<OzLoggerEventArgs> Logged;

        /// <summary>
        /// Stores the methods the server supports.
        /// </summary>
        public void SetSupportedMethods(List<RtspMethod> methods)
        {
            lock (_sync)
            {
                _supportedMethods = methods == null ? new List<RtspMethod>() : methods.ToList();
            }
            OnLogged("Supported methods: " + string.Join(", ", SupportedMethods));
        }

        internal void AddPendingRequest(RtspRequest request)
        {
            lock (_sync)
            {
                _pendingRequests[request.Cseq] = request;
            }
        }

        /// <summary>
        /// Takes out the request the reply of that CSeq answers (null when none waits).
        /// </summary>
        internal RtspRequest TakePendingRequest(int cseq)
        {
            lock (_sync)
            {
                if (_pendingRequests.TryGetValue(cseq, out RtspRequest request))
                {
                    _pendingRequests.Remove(cseq);
                }
                return request;
            }
        }

        internal void ClearPendingRequests()
        {
            lock (_sync)
            {
                _pendingRequests.Clear();
            }
        }

        internal void ClearTrack()
        {
            Tracks.Clear();
        }

        /// <summary>
        /// Reads a session description: one track per audio or video media (its a=control), and
        /// the codecs of its formats.
        /// </summary>
        internal void SetSDP(string sdp)
        {
            SDP = SDPMessage.Parse(sdp);
            Tracks.Clear();
            var audioCodecs = new List<IPCameraAudioCodecInfo>();
            var videoCodecs = new List<IPCameraVideoCodecInfo>();
            foreach (MediaChannelDescription channel in SDP.MediaChannels)
            {
                SessionAttribute control = channel.Attributes.FirstOrDefault(a => a.Name == "control");
                Tracks.Add(new RtspTrack(control?.Value ?? string.Empty, channel.MediaType));
                foreach (CodecDescription codec in channel.SupportedCodecs)
                {
                    CodecPayloadType type = PayloadTypeOf(codec);
                    if (channel.MediaType == MediaType.Video)
                    {
                        videoCodecs.Add(new IPCameraVideoCodecInfo { PayloadType = codec.PayloadType, Type = type.AsRtspVideoType() });
                    }
                    else
                    {
                        audioCodecs.Add(new IPCameraAudioCodecInfo { PayloadType = codec.PayloadType, Type = type.AsRtspAudioType() });
                    }
                }
            }
            RemoteAudioCodecs = audioCodecs;
            RemoteVideoCodecs = videoCodecs;
            OnLogged("Session description read: " + Tracks.Count + " track(s).");
        }

        // A dynamic payload number stands for the codec its rtpmap names.
        private static CodecPayloadType PayloadTypeOf(CodecDescription codec)
        {
            switch (codec.EncodingName?.ToUpperInvariant())
            {
                case "H264": return CodecPayloadType.H264;
                case "MP4V-ES": return CodecPayloadType.MPEG4;
                case "PCMU": return CodecPayloadType.G711U;
                case "PCMA": return CodecPayloadType.G711A;
                case "G726-16": return CodecPayloadType.G726_16;
                case "G726-24": return CodecPayloadType.G726_24;
                case "G726-32": return CodecPayloadType.G726_32;
                case "G726-40": return CodecPayloadType.G726_40;
                case "MPEG4-GENERIC": return CodecPayloadType.MPEG4_Audio_A2;
                default: return (CodecPayloadType)codec.PayloadType;
            }
        }

        private void OnLogged(string message)
        {
            Logged?.Invoke(this, new OzLoggerEventArgs(new OzLogMessage(LogSource, LogLevel.Debug, string.Empty, message, false)));
        }
    }

    /// <summary>
    /// One media track of the session: its control name, media type and interleaved channel.
    /// </summary>
    internal class RtspTrack
    {
        internal RtspTrack(string name, MediaType type)
        {
            Name = name;
            Type = type;
            InterleavedChannel = -1;
        }

        /// <summary>The a=control value of the track.</summary>
        public string Name { get; private set; }

        /// <summary>Audio or video.</summary>
        public MediaType Type { get; private set; }

        /// <summary>The interleaved channel the track's RTP comes on (-1 when not interleaved).</summary>
        public int InterleavedChannel { get; set; }
    }

    /// <summary>
    /// One "$" frame of RTP or RTCP interleaved in the RTSP connection.
    /// </summary>
    internal class RtspInterleavedFrame
    {
        internal RtspInterleavedFrame(int magic, int channel, int length, byte[] data)
        {
            Magic = magic;
            Channel = channel;
            Length = length;
            Data = data;
        }

        public int Magic { get; private set; }

        public int Channel { get; private set; }

        public int Length { get; private set; }

        public byte[] Data { get; private set; }

        /// <summary>True for a "$" frame whose payload has its declared length.</summary>
        public bool IsValid => Magic == '$' && Data != null && Data.Length == Length;
    }

    /// <summary>
    /// The RTP layer of a channel whose packets come interleaved in the RTSP connection: the
    /// packets the RTSP client cuts out are handed to the channel's own RTP layer; sending and the
    /// ports are the inner layer's.
    /// </summary>
    internal class RtspRtpTransportLayer : IRTPTransportLayer
    {
        private readonly RTPTransportLayer _inner;

        internal RtspRtpTransportLayer(RTPTransportLayer inner)
        {
            _inner = inner;
            _inner.PacketReceived += (s, e) => PacketReceived?.Invoke(this, e);
            _inner.ControlPacketReceived += (s, e) => ControlPacketReceived?.Invoke(this, e);
        }

        public int LocalPort => _inner.LocalPort;

        public string LocalAddress => _inner.LocalAddress;

        public int RemotePort => _inner.RemotePort;

        public string RemoteAddress => _inner.RemoteAddress;

        public event EventHandler<RTPPacketArgs> PacketReceived;

        public event EventHandler<RTCPPacketArgs> ControlPacketReceived;

        public bool Connect(string address, int port) => _inner.Connect(address, port);

        public void SendPacket(Ozeki.Network.IPacket rtpPacket) => _inner.SendPacket(rtpPacket);

        public void Close() => _inner.Close();

        /// <summary>
        /// Takes one RTP or RTCP packet cut from the RTSP connection.
        /// </summary>
        internal void OnDataReceived(System.Net.IPEndPoint endPoint, byte[] data)
        {
            _inner.OnDataReceived(endPoint, data);
        }
    }
}
