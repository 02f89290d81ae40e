using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The session description of a message body (RFC 4566), read line by line: the session
    /// lines and, for each "m=" line, its media description.
    /// </summary>
    public class SDPMessage
    {
        /// <summary>The session-level lines (type letter and value) in order.</summary>
        public List<KeyValuePair<char, string>> SessionLines { get; private set; } = new List<KeyValuePair<char, string>>();

        /// <summary>The media descriptions in order.</summary>
        public List<SDPMedia> Media { get; private set; } = new List<SDPMedia>();

        /// <summary>The session-level connection address ("c=IN IP4 addr"), or null.</summary>
        public string ConnectionAddress => SDPMedia.AddressOf(SessionLines);

        /// <summary>The audio and video media descriptions, in order.</summary>
        public List<MediaChannelDescription> MediaChannels => Media
            .Where(m => m.MediaType == "audio" || m.MediaType == "video")
            .Select(m => new MediaChannelDescription(m, ConnectionAddress)).ToList();

        /// <summary>
        /// The description as text: the session lines, then each media line with its lines, each
        /// ended by CRLF.
        /// </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            SDPMedia.WriteLines(text, SessionLines);
            foreach (SDPMedia media in Media)
            {
                text.Append(media);
            }
            return text.ToString();
        }

        /// <summary>
        /// Reads a session description; throws <see cref="FormatException"/> when a line is not
        /// "x=value" or the text does not start with "v=".
        /// </summary>
        public static SDPMessage Parse(string text)
        {
            SDPMessage message = new SDPMessage();
            SDPMedia media = null;
            foreach (string rawLine in text.Replace("\r\n", "\n").Split('\n'))
            {
                string line = rawLine.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                if (line.Length < 2 || line[1] != '=')
                {
                    throw new FormatException("Invalid SDP line: " + line);
                }
                if (message.SessionLines.Count == 0 && line[0] != 'v')
                {
                    throw new FormatException("SDP must start with v=");
                }
                var entry = new KeyValuePair<char, string>(line[0], line.Substring(2));
                if (line[0] == 'm')
                {
                    media = new SDPMedia(entry.Value);
                    message.Media.Add(media);
                }
                else if (media != null)
                {
                    media.Lines.Add(entry);
                }
                else
                {
                    message.SessionLines.Add(entry);
                }
            }
            return message;
        }
    }

    /// <summary>
    /// One media description: "m=media port proto fmt ..." and the lines under it.
    /// </summary>
    public class SDPMedia
    {
        /// <summary>The media ("audio", "video", ...).</summary>
        public string MediaType { get; private set; }

        /// <summary>The port.</summary>
        public int Port { get; private set; }

        /// <summary>The transport protocol ("RTP/AVP", ...).</summary>
        public string Protocol { get; private set; }

        /// <summary>The formats (payload types).</summary>
        public List<string> Formats { get; private set; }

        /// <summary>The lines under the m= line (type letter and value) in order.</summary>
        public List<KeyValuePair<char, string>> Lines { get; private set; } = new List<KeyValuePair<char, string>>();

        /// <summary>The media-level connection address, or null.</summary>
        public string ConnectionAddress => AddressOf(Lines);

        /// <summary>The values of the "a=" lines.</summary>
        public IEnumerable<string> Attributes => Lines.Where(l => l.Key == 'a').Select(l => l.Value);

        /// <summary>
        /// Reads the value of an m= line.
        /// </summary>
        public SDPMedia(string value)
        {
            string[] parts = value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 3 || !int.TryParse(parts[1].Split('/')[0], out int port))
            {
                throw new FormatException("Invalid SDP media line: " + value);
            }
            MediaType = parts[0];
            Port = port;
            Protocol = parts[2];
            Formats = parts.Skip(3).ToList();
        }

        /// <summary>
        /// The media line and the lines under it, each ended by CRLF.
        /// </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            text.Append("m=").Append(MediaType).Append(' ').Append(Port).Append(' ').Append(Protocol);
            foreach (string format in Formats)
            {
                text.Append(' ').Append(format);
            }
            text.Append("\r\n");
            WriteLines(text, Lines);
            return text.ToString();
        }

        internal static void WriteLines(StringBuilder text, IEnumerable<KeyValuePair<char, string>> lines)
        {
            foreach (KeyValuePair<char, string> line in lines)
            {
                text.Append(line.Key).Append('=').Append(line.Value).Append("\r\n");
            }
        }

        internal static string AddressOf(IEnumerable<KeyValuePair<char, string>> lines)
        {
            string connection = lines.Where(l => l.Key == 'c').Select(l => l.Value).FirstOrDefault();
            string[] parts = connection?.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return parts != null && parts.Length >= 3 ? parts[2].Split('/')[0] : null;
        }
    }

    /// <summary>
    /// Fills <see cref="SIPMessage.SDP"/> from an SDP body.
    /// </summary>
    public class SIPMessageSDPParser
    {
        /// <summary>
        /// Reads the body when the Content-Type is application/sdp (or, with no Content-Type, the
        /// body starts with "v="); a body that does not read as SDP leaves SDP null.
        /// </summary>
        public void ParseSDP(SIPMessage message)
        {
            ContentType contentType = message.GetHeader<ContentType>();
            bool isSdp = contentType != null
                ? contentType.MediaType.Equals(new VoIPMediaType("application", "sdp"))
                : message.Body.TrimStart().StartsWith("v=");
            if (!isSdp || string.IsNullOrWhiteSpace(message.Body))
            {
                return;
            }
            try
            {
                message.SDP = SDPMessage.Parse(message.Body);
            }
            catch (FormatException)
            {
                message.SDP = null;
            }
        }
    }
}
