using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// A SIP message: start line, headers in order, and body.
    /// </summary>
    public abstract class SIPMessage : ISIPMessagePart
    {
        private readonly List<Header> _headers;

        /// <summary>
        /// Creates the message; the list is kept (not copied). A null body is an empty one.
        /// </summary>
        protected SIPMessage(List<Header> headers, string body)
        {
            _headers = headers ?? new List<Header>();
            Body = body ?? string.Empty;
        }

        /// <summary>The headers in order.</summary>
        public IEnumerable<Header> Headers => _headers;

        /// <summary>The body text (empty when none).</summary>
        public string Body { get; private set; }

        /// <summary>The parsed SDP body (null when the body is not SDP or not parsed yet).</summary>
        public SDPMessage SDP { get; set; }

        /// <summary>The transport the message arrived on or leaves by.</summary>
        public TransportInfo TransportInfo { get; set; }

        /// <summary>The first line without its line end.</summary>
        public abstract string StartLine { get; }

        /// <summary>The CSeq header (null when missing).</summary>
        public CSeq CSeq => GetHeader<CSeq>();

        /// <summary>The Call-ID header (null when missing).</summary>
        public CallID CallID => GetHeader<CallID>();

        /// <summary>The From header (null when missing).</summary>
        public From From => GetHeader<From>();

        /// <summary>The To header (null when missing).</summary>
        public To To => GetHeader<To>();

        /// <summary>
        /// Replaces the body; a Content-Length header is set to its length in bytes.
        /// </summary>
        public void SetBody(string body)
        {
            Body = body ?? string.Empty;
            int index = _headers.FindIndex(h => h.HeaderType == HeaderType.ContentLength);
            if (index >= 0)
            {
                _headers[index] = new ContentLength(Encoding.UTF8.GetByteCount(Body));
            }
        }

        /// <summary>
        /// Adds a header after the others.
        /// </summary>
        public void AddHeader(Header header)
        {
            _headers.Add(header);
        }

        /// <summary>The first header of the type, or null.</summary>
        public Header GetHeader(HeaderType type)
        {
            return _headers.FirstOrDefault(h => h.HeaderType == type);
        }

        /// <summary>The first header of the class, or null.</summary>
        public T GetHeader<T>() where T : Header
        {
            return _headers.OfType<T>().FirstOrDefault();
        }

        /// <summary>The top Via header (null when missing).</summary>
        public Via GetFirstVia()
        {
            return GetHeader<Via>();
        }

        /// <summary>
        /// The message text: start line, headers, Content-Length (added when missing), blank
        /// line, body.
        /// </summary>
        public string SIPStringPart()
        {
            StringBuilder text = new StringBuilder(StartLine).Append("\r\n");
            foreach (Header header in _headers)
            {
                text.Append(header.SIPStringPart()).Append("\r\n");
            }
            if (!_headers.Any(h => h.HeaderType == HeaderType.ContentLength))
            {
                text.Append(new ContentLength(Encoding.UTF8.GetByteCount(Body)).SIPStringPart()).Append("\r\n");
            }
            return text.Append("\r\n").Append(Body).ToString();
        }

        /// <summary>The message text.</summary>
        public override string ToString()
        {
            return SIPStringPart();
        }
    }

    /// <summary>
    /// The request line: method, Request-URI, version.
    /// </summary>
    public class RequestLine : ISIPMessagePart
    {
        /// <summary>The method.</summary>
        public Method Method { get; private set; }

        /// <summary>The Request-URI.</summary>
        public AddrSpec Uri { get; private set; }

        /// <summary>Creates the line (SIP/2.0).</summary>
        public RequestLine(Method method, AddrSpec uri)
        {
            Method = method;
            Uri = uri;
        }

        /// <summary>"METHOD uri SIP/2.0".</summary>
        public string SIPStringPart()
        {
            return Method.SIPStringPart() + " " + Uri.SIPStringPart() + " " + SIPVersion.Singleton().SIPStringPart();
        }
    }

    /// <summary>
    /// The status line: version, code, reason phrase.
    /// </summary>
    public class StatusLine : ISIPMessagePart
    {
        /// <summary>The status code.</summary>
        public int StatusCode { get; private set; }

        /// <summary>The reason phrase.</summary>
        public string ReasonPhrase { get; private set; }

        /// <summary>Creates the line (SIP/2.0).</summary>
        public StatusLine(int statusCode, string reasonPhrase)
        {
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
        }

        /// <summary>"SIP/2.0 code phrase".</summary>
        public string SIPStringPart()
        {
            return SIPVersion.Singleton().SIPStringPart() + " " + StatusCode + " " + ReasonPhrase;
        }
    }

    /// <summary>
    /// A SIP request.
    /// </summary>
    public class Request : SIPMessage
    {
        /// <summary>The request line.</summary>
        public RequestLine RequestLine { get; private set; }

        /// <summary>Creates the request.</summary>
        public Request(RequestLine requestLine, List<Header> headers, string body)
            : base(headers, body)
        {
            RequestLine = requestLine;
        }

        /// <summary>The request line text.</summary>
        public override string StartLine => RequestLine.SIPStringPart();
    }

    /// <summary>
    /// A SIP response.
    /// </summary>
    public class Response : SIPMessage
    {
        /// <summary>The status line.</summary>
        public StatusLine StatusLine { get; private set; }

        /// <summary>Creates the response.</summary>
        public Response(StatusLine statusLine, List<Header> headers, string body)
            : base(headers, body)
        {
            StatusLine = statusLine;
        }

        /// <summary>The status line text.</summary>
        public override string StartLine => StatusLine.SIPStringPart();
    }
}
