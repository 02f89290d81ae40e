using System.Collections.Generic;
using System.Linq;
using Ozeki.VoIP;

namespace Ozeki.Media
{
    /// <summary>
    /// A media channel with the description of its local end for SDP.
    /// </summary>
    public class MediaChannelInfo
    {
        /// <summary>
        /// Creates the info.
        /// </summary>
        public MediaChannelInfo(MediaChannel mediaChannel, MediaChannelDescription mediaChannelDescription)
        {
            MediaChannel = mediaChannel;
            MediaChannelDescription = mediaChannelDescription;
        }

        /// <summary>The channel.</summary>
        public MediaChannel MediaChannel { get; private set; }

        /// <summary>The description of the local end (media, port, protocol, address).</summary>
        public MediaChannelDescription MediaChannelDescription { get; private set; }

        /// <summary>The local RTP port.</summary>
        public int Port => MediaChannel.LocalPort;
    }

    /// <summary>
    /// An "a=" line: the name before the first colon and the value after it (null for a flag
    /// such as "a=sendrecv").
    /// </summary>
    public class SessionAttribute
    {
        /// <summary>
        /// Creates the attribute.
        /// </summary>
        public SessionAttribute(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>The name ("rtpmap", "fmtp", "sendrecv", ...).</summary>
        public string Name { get; private set; }

        /// <summary>The value, or null.</summary>
        public string Value { get; private set; }

        /// <summary>
        /// Reads the value of an "a=" line.
        /// </summary>
        public static SessionAttribute Parse(string line)
        {
            int colon = line.IndexOf(':');
            return colon < 0 ? new SessionAttribute(line, null) : new SessionAttribute(line.Substring(0, colon), line.Substring(colon + 1));
        }

        /// <summary>
        /// "name:value" (or the name alone), as in an "a=" line.
        /// </summary>
        public override string ToString()
        {
            return Value == null ? Name : Name + ":" + Value;
        }
    }

    /// <summary>
    /// An audio or video media description read as a media channel: its media type, port,
    /// protocol, address, attributes and the codecs its formats name (by rtpmap, or by the static
    /// payload types of RFC 3551).
    /// </summary>
    public class MediaChannelDescription
    {
        private static readonly Dictionary<int, (string Name, int Clock, MediaType Media)> StaticPayloads =
            new Dictionary<int, (string, int, MediaType)>
            {
                { 0, ("PCMU", 8000, Ozeki.Media.MediaType.Audio) },
                { 3, ("GSM", 8000, Ozeki.Media.MediaType.Audio) },
                { 4, ("G723", 8000, Ozeki.Media.MediaType.Audio) },
                { 8, ("PCMA", 8000, Ozeki.Media.MediaType.Audio) },
                { 9, ("G722", 8000, Ozeki.Media.MediaType.Audio) },
                { 15, ("G728", 8000, Ozeki.Media.MediaType.Audio) },
                { 18, ("G729", 8000, Ozeki.Media.MediaType.Audio) },
                { 34, ("H263", 90000, Ozeki.Media.MediaType.Video) },
            };

        /// <summary>
        /// Reads a media description; the session's connection address stands in for a missing
        /// media-level one.
        /// </summary>
        public MediaChannelDescription(SDPMedia media, string sessionAddress = null)
        {
            Media = media;
            ConnectionAddress = media.ConnectionAddress ?? sessionAddress;
        }

        /// <summary>
        /// The description of a local channel: "m=audio|video port protocol" with a connection line.
        /// </summary>
        public static MediaChannelDescription Create(MediaType mediaType, int port, MediaProtocol protocol, string address)
        {
            string proto = protocol == MediaProtocol.SRTP ? "RTP/SAVP" : protocol == MediaProtocol.TCP_RTP ? "RTP/AVP/TCP" : "RTP/AVP";
            SDPMedia media = new SDPMedia((mediaType == Ozeki.Media.MediaType.Video ? "video " : "audio ") + port + " " + proto);
            if (address != null)
            {
                media.Lines.Add(new KeyValuePair<char, string>('c', (address.Contains(':') ? "IN IP6 " : "IN IP4 ") + address));
            }
            return new MediaChannelDescription(media);
        }

        /// <summary>The media description read.</summary>
        public SDPMedia Media { get; private set; }

        /// <summary>Audio or video.</summary>
        public MediaType MediaType => Media.MediaType == "video" ? Ozeki.Media.MediaType.Video : Ozeki.Media.MediaType.Audio;

        /// <summary>The RTP port.</summary>
        public int Port => Media.Port;

        /// <summary>The address the media goes to (media or session level), or null.</summary>
        public string ConnectionAddress { get; private set; }

        /// <summary>The attributes in order.</summary>
        public IEnumerable<SessionAttribute> Attributes => Media.Attributes.Select(SessionAttribute.Parse).ToList();

        /// <summary>
        /// The codecs of the formats in order of preference; formats with neither an rtpmap nor a
        /// static payload type are left out.
        /// </summary>
        public IEnumerable<CodecDescription> SupportedCodecs
        {
            get
            {
                List<SessionAttribute> attributes = Attributes.ToList();
                List<CodecDescription> codecs = new List<CodecDescription>();
                foreach (string format in Media.Formats)
                {
                    if (!int.TryParse(format, out int payloadType))
                    {
                        continue;
                    }
                    string fmtp = FindValue(attributes, "fmtp", format);
                    string rtpmap = FindValue(attributes, "rtpmap", format);
                    if (rtpmap != null)
                    {
                        string[] parts = rtpmap.Split('/');
                        int.TryParse(parts.Length > 1 ? parts[1] : "", out int clock);
                        int channels = parts.Length > 2 && int.TryParse(parts[2], out int count) ? count : 1;
                        codecs.Add(new CodecDescription(payloadType, parts[0], clock, channels, MediaType, fmtp: fmtp));
                    }
                    else if (StaticPayloads.TryGetValue(payloadType, out var known))
                    {
                        codecs.Add(new CodecDescription(payloadType, known.Name, known.Clock, 1, known.Media, fmtp: fmtp));
                    }
                }
                return codecs;
            }
        }

        private static string FindValue(List<SessionAttribute> attributes, string name, string format)
        {
            string prefix = format + " ";
            return attributes.Where(a => a.Name == name && a.Value != null && a.Value.StartsWith(prefix))
                .Select(a => a.Value.Substring(prefix.Length).Trim()).FirstOrDefault();
        }
    }

    /// <summary>
    /// Writes session descriptions: a camera's for a DESCRIBE, and the SDP of a call's media
    /// description (and back).
    /// </summary>
    public interface ISDPFactory
    {
        /// <summary>The description of the media types, each a track whose control URL is its index.</summary>
        SDPMessage CreateSDP(string localAddress, IList<MediaType> media);

        /// <summary>The SDP message of the media description.</summary>
        SDPMessage CreateSDPMessage(MediaDescription mediaDescription);

        /// <summary>The media description of the SDP message.</summary>
        MediaDescription CreateMediaDescription(SDPMessage sdp);
    }
}
