using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Ozeki.Camera
{
    /// <summary>
    /// An object that can copy itself.
    /// </summary>
    /// <typeparam name="T">The type of the copy.</typeparam>
    public interface ICloneable<T>
    {
        /// <summary>
        /// Creates a copy of this object.
        /// </summary>
        T Clone();
    }

    /// <summary>
    /// Parses the value of one header.
    /// </summary>
    /// <typeparam name="T">The type of the parsed header.</typeparam>
    public interface IHeaderParser<T>
    {
        /// <summary>
        /// Parses the header value; null when it does not match.
        /// </summary>
        T Parse(string data);
    }

    /// <summary>
    /// The base of the RTSP headers: a name and a value written as "Name: value".
    /// </summary>
    public abstract class BaseRtspHeader : IRtspString
    {
        /// <summary>
        /// Gets the name of the header.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The lock of a header whose value is a list.
        /// </summary>
        protected object Sync { get; private set; }

        /// <summary>
        /// Creates a header with the given name.
        /// </summary>
        protected BaseRtspHeader(string name)
        {
            Name = name;
            Sync = new object();
        }

        /// <summary>
        /// Gets the value of the header in string.
        /// </summary>
        public abstract string GetValue();

        /// <summary>
        /// Returns the header line without its line end, e.g. "CSeq: 2".
        /// </summary>
        public string ToRtspString()
        {
            return Name + ": " + GetValue();
        }

        /// <summary>
        /// Returns the RTSP string of the header.
        /// </summary>
        public override string ToString()
        {
            return ToRtspString();
        }
    }

    /// <summary>
    /// The CSeq header: the sequence number pairing a request with its response.
    /// </summary>
    public class CSeqHeader : BaseRtspHeader, ICloneable<CSeqHeader>
    {
        /// <summary>
        /// Gets the sequence number.
        /// </summary>
        public int CSeq { get; private set; }

        internal CSeqHeader(int cseq)
            : base("CSeq")
        {
            CSeq = cseq;
        }

        /// <summary>
        /// Creates a copy of the header.
        /// </summary>
        public CSeqHeader Clone()
        {
            return new CSeqHeader(CSeq);
        }

        /// <summary>
        /// Gets the value of the header in string.
        /// </summary>
        public override string GetValue()
        {
            return CSeq.ToString();
        }
    }

    /// <summary>
    /// The Accept header: the content types the client takes.
    /// </summary>
    public class AcceptHeader : BaseRtspHeader, ICloneable<AcceptHeader>
    {
        /// <summary>
        /// Gets the accepted content type, e.g. application/sdp.
        /// </summary>
        public string ContentType { get; private set; }

        internal AcceptHeader(string contentType)
            : base("Accept")
        {
            ContentType = contentType;
        }

        /// <summary>
        /// Creates a copy of the header.
        /// </summary>
        public AcceptHeader Clone()
        {
            return new AcceptHeader(ContentType);
        }

        /// <summary>
        /// Gets the value of the header in string.
        /// </summary>
        public override string GetValue()
        {
            return ContentType;
        }
    }

    /// <summary>
    /// The Content-Base header: the base URI of the relative URIs in the body.
    /// </summary>
    public class ContentBaseHeader : BaseRtspHeader, ICloneable<ContentBaseHeader>
    {
        /// <summary>
        /// Gets the base URI.
        /// </summary>
        public string ContentBase { get; private set; }

        internal ContentBaseHeader(string contentBase)
            : base("Content-Base")
        {
            ContentBase = contentBase;
        }

        /// <summary>
        /// Creates a copy of the header.
        /// </summary>
        public ContentBaseHeader Clone()
        {
            return new ContentBaseHeader(ContentBase);
        }

        /// <summary>
        /// Gets the value of the header in string.
        /// </summary>
        public override string GetValue()
        {
            return ContentBase;
        }
    }

    /// <summary>
    /// The Content-Encoding header.
    /// </summary>
    public class ContentEncodingHeader : BaseRtspHeader, ICloneable<ContentEncodingHeader>
    {
        /// <summary>
        /// Gets the encoding.
        /// </summary>
        public string ContentEncoding { get; private set; }

        internal ContentEncodingHeader(string contentEncoding)
            : base("Content-Encoding")
        {
            ContentEncoding = contentEncoding;
        }

        /// <summary>
        /// Creates a copy of the header.
        /// </summary>
        public ContentEncodingHeader Clone()
        {
            return new ContentEncodingHeader(ContentEncoding);
        }

        /// <summary>
        /// Gets the value of the header in string.
        /// </summary>
        public override string GetValue()
        {
            return ContentEncoding;
        }
    }

    /// <summary>
    /// The Content-Length header: the length of the body.
    /// </summary>
    public class ContentLengthHeader : BaseRtspHeader, ICloneable<ContentLengthHeader>
    {
        /// <summary>
        /// Gets the length of the body.
        /// </summary>
        public int ContentLength { get; private set; }

        internal ContentLengthHeader(int contentLength)
            : base("Content-Length")
        {
            ContentLength = contentLength;
        }

        /// <summary>
        /// Creates a copy of the header.
        /// </summary>
        public ContentLengthHeader Clone()
        {
            return new ContentLengthHeader(ContentLength);
        }

        /// <summary>
        /// Gets the value of the header in string.
        /// </summary>
        public override string GetValue()
        {
            return ContentLength.ToString();
        }
    }

    /// <summary>
    /// The Content-Type header: the type of the body.
    /// </summary>
    public class ContentTypeHeader : BaseRtspHeader, ICloneable<ContentTypeHeader>
    {
        /// <summary>
        /// Gets the type of the body.
        /// </summary>
        public RtspContentType ContentType { get; private set; }

        internal ContentTypeHeader(RtspContentType contentType)
            : base("Content-Type")
        {
            ContentType = contentType;
        }

        /// <summary>
        /// Creates a copy of the header.
        /// </summary>
        public ContentTypeHeader Clone()
        {
            return new ContentTypeHeader(ContentType);
        }

        /// <summary>
        /// Gets the value of the header in string.
        /// </summary>
        public override string GetValue()
        {
            return ContentType.ToRtspString();
        }
    }

    /// <summary>
    /// The Transport header: the transports a client offers in SETUP, or the one the server chose.
    /// </summary>
    public class TransportHeader : BaseRtspHeader, ICloneable<TransportHeader>
    {
        private List<TransportSpec> _specs;

        /// <summary>
        /// Gets the transports, in the order of preference.
        /// </summary>
        public IEnumerable<TransportSpec> Specs
        {
            get
            {
                lock (Sync)
                {
                    return _specs.ToList();
                }
            }
        }

        internal TransportHeader(List<TransportSpec> specs)
            : base("Transport")
        {
            _specs = specs;
        }

        /// <summary>
        /// Creates a copy of the header (the transports are shared).
        /// </summary>
        public TransportHeader Clone()
        {
            return new TransportHeader(Specs.ToList());
        }

        /// <summary>
        /// Gets the value of the header in string: the transports joined by commas.
        /// </summary>
        public override string GetValue()
        {
            return string.Join(",", Specs.Select(spec => spec.ToRtspString()));
        }
    }

    /// <summary>
    /// The WWW-Authenticate header: the challenges of a 401 response.
    /// </summary>
    public class WWWAuthenticateHeader : BaseRtspHeader, ICloneable<WWWAuthenticateHeader>
    {
        private List<AuthSpec> _specs = new List<AuthSpec>();

        /// <summary>
        /// Gets the challenges.
        /// </summary>
        public IEnumerable<AuthSpec> Specs
        {
            get
            {
                lock (Sync)
                {
                    return _specs.ToList();
                }
            }
        }

        internal WWWAuthenticateHeader()
            : base("WWW-Authenticate")
        {
        }

        /// <summary>
        /// Adds a challenge.
        /// </summary>
        public void AddSpec(AuthSpec spec)
        {
            lock (Sync)
            {
                _specs.Add(spec);
            }
        }

        /// <summary>
        /// Creates a copy of the header (the challenges are shared).
        /// </summary>
        public WWWAuthenticateHeader Clone()
        {
            WWWAuthenticateHeader header = new WWWAuthenticateHeader();
            foreach (AuthSpec spec in Specs)
            {
                header.AddSpec(spec);
            }
            return header;
        }

        /// <summary>
        /// Gets the value of the header in string.
        /// </summary>
        public override string GetValue()
        {
            return string.Join(", ", Specs.Select(spec => spec.ToRtspString()));
        }
    }

    /// <summary>
    /// One authentication challenge: a scheme and its parameters, e.g. Digest realm="x", nonce="y".
    /// </summary>
    public class AuthSpec : IRtspString
    {
        private List<AuthParam> _params = new List<AuthParam>();

        /// <summary>
        /// Gets the scheme (Digest or Basic).
        /// </summary>
        public AuthenticationSchemes Scheme { get; private set; }

        /// <summary>
        /// Gets the parameters in the order they came.
        /// </summary>
        public IEnumerable<AuthParam> Params
        {
            get
            {
                lock (_params)
                {
                    return _params.ToList();
                }
            }
        }

        /// <summary>
        /// Creates a challenge of the given scheme.
        /// </summary>
        public AuthSpec(AuthenticationSchemes scheme)
        {
            Scheme = scheme;
        }

        /// <summary>
        /// Adds a parameter.
        /// </summary>
        public void AddParam(AuthParam param)
        {
            lock (_params)
            {
                _params.Add(param);
            }
        }

        /// <summary>
        /// Returns the scheme and its parameters joined by commas.
        /// </summary>
        public string ToRtspString()
        {
            return Scheme + " " + string.Join(", ", Params.Select(param => param.ToRtspString()));
        }
    }
}
