using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki.Camera
{
    /// <summary>
    /// An RTSP message as the camera server reads and writes it: the request line or status,
    /// CSeq, the other headers as text in order, and the body.
    /// </summary>
    internal class RtspMessage
    {
        private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();

        /// <summary>Request or response.</summary>
        public RtspMessageType MessageType { get; set; }

        /// <summary>The status of a response.</summary>
        public RtspStatusCode StatusCode { get; set; }

        /// <summary>The sequence number (CSeq header).</summary>
        public int CSeq { get; set; }

        /// <summary>The method of a request.</summary>
        public RtspMethod Method { get; set; }

        /// <summary>The URI of a request.</summary>
        public string Uri { get; set; }

        /// <summary>The body (null when none).</summary>
        public string Body { get; set; }

        /// <summary>
        /// Sets a header, replacing one of the same name (names are case-insensitive).
        /// </summary>
        public void SetHeader(string name, string value)
        {
            _headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            _headers.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>The names of the headers besides CSeq and Content-Length, in order.</summary>
        public IEnumerable<string> GetHeaders()
        {
            return _headers.Select(h => h.Key).ToList();
        }

        /// <summary>The value of a header, or null.</summary>
        public string GetHeaderValue(string name)
        {
            return _headers.Where(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Select(h => h.Value).FirstOrDefault();
        }

        /// <summary>
        /// The length in bytes of the first whole message at the start of a TCP stream: an
        /// interleaved binary frame ("$", channel, 16-bit length) or a text message ending with its
        /// blank line and Content-Length bytes of body; 0 while it is incomplete.
        /// </summary>
        public static int GetLength(byte[] data)
        {
            if (data.Length > 0 && data[0] == '$')
            {
                return data.Length >= 4 && data.Length >= 4 + (data[2] << 8 | data[3]) ? 4 + (data[2] << 8 | data[3]) : 0;
            }
            int end = data.AsSpan().IndexOf("\r\n\r\n"u8);
            if (end < 0)
            {
                return 0;
            }
            RtspMessage head = Parse(Encoding.UTF8.GetString(data, 0, end + 4));
            int length = end + 4 + (int.TryParse(head?.GetHeaderValue("Content-Length"), out int body) ? body : 0);
            return data.Length >= length ? length : 0;
        }

        /// <summary>
        /// Reads one message; null when its first line is neither a request line nor a status line.
        /// </summary>
        public static RtspMessage Parse(string text)
        {
            int headEnd = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            string[] lines = (headEnd < 0 ? text : text.Substring(0, headEnd)).Split("\r\n");
            RtspMessage message = new RtspMessage();
            RtspRequestLine requestLine = new RtspRequestLineParser().Parse(lines[0]);
            RtspResponseStatusLine statusLine = requestLine == null ? new RtspResponseStatusLineParser().Parse(lines[0]) : null;
            if (requestLine != null)
            {
                message.MessageType = RtspMessageType.Request;
                message.Method = requestLine.Method;
                message.Uri = requestLine.Location;
            }
            else if (statusLine != null)
            {
                message.MessageType = RtspMessageType.Response;
                message.StatusCode = statusLine.Status;
            }
            else
            {
                return null;
            }
            foreach (string line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }
                string name = line.Substring(0, colon).Trim();
                string value = line.Substring(colon + 1).Trim();
                if (string.Equals(name, "CSeq", StringComparison.OrdinalIgnoreCase))
                {
                    message.CSeq = int.TryParse(value, out int cseq) ? cseq : 0;
                }
                else
                {
                    message._headers.Add(new KeyValuePair<string, string>(name, value));
                }
            }
            if (headEnd >= 0 && headEnd + 4 < text.Length)
            {
                message.Body = text.Substring(headEnd + 4);
            }
            return message;
        }

        /// <summary>
        /// The message as RTSP text: start line, CSeq, the headers, Content-Length when there is a
        /// body, the blank line and the body.
        /// </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            if (MessageType == RtspMessageType.Response)
            {
                text.Append("RTSP/1.0 ").Append(StatusCode.ToRtspString()).Append("\r\n");
            }
            else
            {
                text.Append(Method.AsRtspString()).Append(' ').Append(Uri).Append(" RTSP/1.0\r\n");
            }
            text.Append("CSeq: ").Append(CSeq).Append("\r\n");
            foreach (KeyValuePair<string, string> header in _headers)
            {
                text.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
            }
            if (!string.IsNullOrEmpty(Body))
            {
                text.Append("Content-Length: ").Append(Encoding.UTF8.GetByteCount(Body)).Append("\r\n");
            }
            return text.Append("\r\n").Append(Body).ToString();
        }
    }
}
