using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.VoIP;

namespace Ozeki.Camera
{
    /// <summary>
    /// The codecs the camera server sends each media type with.
    /// </summary>
    internal interface ISDPCodecDescriptionFactory
    {
        /// <summary>The descriptions of the codecs of a media type, in order of preference.</summary>
        List<CodecDescription> CreateCodecDescriptions(MediaType mediaType);

        /// <summary>A codec of a payload type the descriptions name.</summary>
        ICodec CreateCodec(int payloadType);
    }

    /// <summary>
    /// The first enabled codec of the codec manager that the server's channels packetize: H.264
    /// video (RFC 6184), G.711 audio (PCMU, else PCMA). A track names one codec: an RTSP client
    /// has no say in it, and may take a track's last rtpmap for all of its formats.
    /// </summary>
    internal class CodecDescriptionFactory : ISDPCodecDescriptionFactory
    {
        private static readonly CodecPayloadType[] Served = { CodecPayloadType.H264, CodecPayloadType.G711U, CodecPayloadType.G711A };
        private readonly DependencyContainer _container;

        public CodecDescriptionFactory(DependencyContainer container)
        {
            _container = container;
        }

        public List<CodecDescription> CreateCodecDescriptions(MediaType mediaType)
        {
            IDictionary<int, ICodecFactory> factories = _container.Resolve<ICodecFactoryManager>().GetEnabledCodecFactories();
            return Served.Where(pt => factories.ContainsKey((int)pt) && factories[(int)pt].GetMediaType() == mediaType)
                .Select(pt => factories[(int)pt].CreateDescription()).Take(1).ToList();
        }

        public ICodec CreateCodec(int payloadType)
        {
            IDictionary<int, ICodecFactory> factories = _container.Resolve<ICodecFactoryManager>().GetEnabledCodecFactories();
            return factories.TryGetValue(payloadType, out ICodecFactory factory) ? factory.CreateCodec() : null;
        }
    }

    /// <summary>
    /// Describes the media the server offers, under the session name.
    /// </summary>
    internal interface IMediaDescriptionFactory
    {
        /// <summary>The session name ("s=" line).</summary>
        string SessionName { get; }

        /// <summary>An "m=" section of a media type with its codecs and its control URL.</summary>
        MediaChannelDescription CreateMediaDescription(MediaType mediaType, string control);
    }

    /// <summary>
    /// Writes the server's media sections: port 0 (RTSP sets the ports up), RTP/AVP, one format a
    /// codec with its rtpmap and fmtp, and the track's control URL.
    /// </summary>
    internal class MediaDescriptionFactory : IMediaDescriptionFactory
    {
        private readonly DependencyContainer _container;

        public MediaDescriptionFactory(DependencyContainer container, string sessionName)
        {
            _container = container;
            SessionName = sessionName;
        }

        public string SessionName { get; private set; }

        public MediaChannelDescription CreateMediaDescription(MediaType mediaType, string control)
        {
            SDPMedia media = MediaChannelDescription.Create(mediaType, 0, MediaProtocol.RTP, null).Media;
            foreach (CodecDescription codec in _container.Resolve<ISDPCodecDescriptionFactory>().CreateCodecDescriptions(mediaType))
            {
                media.Formats.Add(codec.PayloadType.ToString());
                string channels = codec.Channels > 1 ? "/" + codec.Channels : string.Empty;
                media.Lines.Add(new KeyValuePair<char, string>('a', "rtpmap:" + codec.PayloadType + " " + codec.EncodingName + "/" + codec.ClockRate + channels));
                if (!string.IsNullOrEmpty(codec.Fmtp))
                {
                    media.Lines.Add(new KeyValuePair<char, string>('a', "fmtp:" + codec.PayloadType + " " + codec.Fmtp));
                }
            }
            media.Lines.Add(new KeyValuePair<char, string>('a', "control:" + control));
            return new MediaChannelDescription(media);
        }
    }

    /// <summary>
    /// The session description of the camera: origin and connection on the local address, the
    /// aggregate control URL "*", then a media section a track ("trackID=0", "trackID=1", ...).
    /// </summary>
    internal class SDPFactory : ISDPFactory
    {
        private readonly DependencyContainer _container;

        public SDPFactory(DependencyContainer container)
        {
            _container = container;
        }

        public SDPMessage CreateSDP(string localAddress, IList<MediaType> media)
        {
            IMediaDescriptionFactory mediaFactory = _container.Resolve<IMediaDescriptionFactory>();
            string version = localAddress.Contains(':') ? "IP6 " : "IP4 ";
            SDPMessage sdp = new SDPMessage();
            sdp.SessionLines.Add(new KeyValuePair<char, string>('v', "0"));
            sdp.SessionLines.Add(new KeyValuePair<char, string>('o', "- " + _container.Resolve<CameraServerConfigurer>().SessionId + " 1 IN " + version + localAddress));
            sdp.SessionLines.Add(new KeyValuePair<char, string>('s', mediaFactory.SessionName));
            sdp.SessionLines.Add(new KeyValuePair<char, string>('c', "IN " + version + localAddress));
            sdp.SessionLines.Add(new KeyValuePair<char, string>('t', "0 0"));
            sdp.SessionLines.Add(new KeyValuePair<char, string>('a', "control:*"));
            for (int track = 0; track < media.Count; track++)
            {
                sdp.Media.Add(mediaFactory.CreateMediaDescription(media[track], "trackID=" + track).Media);
            }
            return sdp;
        }

        public SDPMessage CreateSDPMessage(MediaDescription mediaDescription)
        {
            return mediaDescription?.SDP;
        }

        public MediaDescription CreateMediaDescription(SDPMessage sdp)
        {
            return new MediaDescription(sdp);
        }
    }

    /// <summary>
    /// The SRTP crypto suites offered in "a=crypto" lines; the camera server offers plain RTP
    /// (RTP/AVP) only, so nothing asks it for one.
    /// </summary>
    internal interface ISRTPCryptoSuiteFactory
    {
    }

    /// <summary>
    /// See <see cref="ISRTPCryptoSuiteFactory"/>.
    /// </summary>
    internal class SRTPCryptoSuiteFactory : ISRTPCryptoSuiteFactory
    {
    }
}
