using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ozeki.VoIP
{
    /// <summary>
    /// A header of a SIP message.
    /// </summary>
    public abstract class Header : ISIPMessagePart
    {
        private static readonly Dictionary<HeaderType, string> _specialNames = new Dictionary<HeaderType, string>
        {
            { HeaderType.CallID, "Call-ID" },
            { HeaderType.CSeq, "CSeq" },
            { HeaderType.MIMEVersion, "MIME-Version" },
            { HeaderType.WWWAuthenticate, "WWW-Authenticate" },
        };

        private static readonly Dictionary<string, HeaderType> _typesByName = Enum.GetValues<HeaderType>()
            .Where(t => t != HeaderType.Extension)
            .ToDictionary(t => GetName(t).ToLowerInvariant(), t => t);

        /// <summary>The type of the header.</summary>
        public abstract HeaderType HeaderType { get; }

        /// <summary>"Name: value" as it stands in the message.</summary>
        public abstract string SIPStringPart();

        /// <summary>A deep copy of the header.</summary>
        public abstract Header Clone();

        /// <summary>
        /// The canonical name of a header type, e.g. "Content-Length", "Call-ID".
        /// </summary>
        public static string GetName(HeaderType type)
        {
            if (_specialNames.TryGetValue(type, out string name))
            {
                return name;
            }
            return Regex.Replace(type.ToString(), "(?<=[a-z])(?=[A-Z])", "-");
        }

        /// <summary>
        /// The type of a (full) header name, ignoring case; Extension when it is not one of RFC 3261.
        /// </summary>
        public static HeaderType GetHeaderType(string name)
        {
            return _typesByName.TryGetValue(name.ToLowerInvariant(), out HeaderType type) ? type : HeaderType.Extension;
        }

        /// <summary>The header text.</summary>
        public override string ToString()
        {
            return SIPStringPart();
        }

        internal static string PrintParams(IEnumerable<ISIPMessagePart> parameters)
        {
            return string.Concat(parameters.Select(p => ";" + p.SIPStringPart()));
        }
    }

    /// <summary>
    /// A header the SDK keeps as name and text value.
    /// </summary>
    public class ExtensionHeader : AbstractExtensionHeader
    {
        /// <summary>The value text.</summary>
        public string Value { get; private set; }

        /// <summary>
        /// Creates the header.
        /// </summary>
        public ExtensionHeader(string name, string value)
            : base(name)
        {
            Value = value;
        }

        /// <summary>"Name: value".</summary>
        public override string SIPStringPart()
        {
            return Name + ": " + Value;
        }

        /// <summary>A copy.</summary>
        public override Header Clone()
        {
            return new ExtensionHeader(Name, Value);
        }
    }

    /// <summary>
    /// A header of RFC 3261 whose value the SDK keeps as text (Expires, Max-Forwards, Allow, ...).
    /// </summary>
    public class ValueHeader : Header
    {
        private readonly HeaderType _headerType;

        /// <summary>The value text.</summary>
        public string Value { get; private set; }

        /// <summary>
        /// Creates the header.
        /// </summary>
        public ValueHeader(HeaderType headerType, string value)
        {
            _headerType = headerType;
            Value = value;
        }

        /// <summary>The type given.</summary>
        public override HeaderType HeaderType => _headerType;

        /// <summary>"Name: value".</summary>
        public override string SIPStringPart()
        {
            return GetName(_headerType) + ": " + Value;
        }

        /// <summary>A copy.</summary>
        public override Header Clone()
        {
            return new ValueHeader(_headerType, Value);
        }
    }

    /// <summary>
    /// A header holding one address with parameters (From, To).
    /// </summary>
    public abstract class AddressHeader : Header
    {
        private readonly AddrSpec _addrSpec;

        /// <summary>The name-addr form (null when the address was written as a bare URI).</summary>
        public NameAddress NameAddress { get; private set; }

        /// <summary>The URI.</summary>
        public AddrSpec AddrSpec => NameAddress != null ? NameAddress.AddrSpec : _addrSpec;

        /// <summary>The header parameters.</summary>
        public List<GenericParam> Params { get; private set; }

        /// <summary>Creates the header from a name-addr.</summary>
        protected AddressHeader(NameAddress nameAddress, List<GenericParam> parameters)
        {
            NameAddress = nameAddress;
            Params = parameters ?? new List<GenericParam>();
        }

        /// <summary>Creates the header from a bare URI.</summary>
        protected AddressHeader(AddrSpec addrSpec, List<GenericParam> parameters)
        {
            _addrSpec = addrSpec;
            Params = parameters ?? new List<GenericParam>();
        }

        /// <summary>"Name: address;params".</summary>
        public override string SIPStringPart()
        {
            // A bare URI is written in angle brackets so that its parameters stay apart from the
            // header's (RFC 3261 section 20).
            string address = NameAddress != null ? NameAddress.SIPStringPart() : "<" + _addrSpec.SIPStringPart() + ">";
            return GetName(HeaderType) + ": " + address + PrintParams(Params);
        }
    }

    /// <summary>
    /// The From header.
    /// </summary>
    public class From : AddressHeader
    {
        /// <summary>Creates the header from a name-addr.</summary>
        public From(NameAddress nameAddress, List<GenericParam> parameters) : base(nameAddress, parameters) { }

        /// <summary>Creates the header from a bare URI.</summary>
        public From(AddrSpec addrSpec, List<GenericParam> parameters) : base(addrSpec, parameters) { }

        /// <summary>From.</summary>
        public override HeaderType HeaderType => HeaderType.From;

        /// <summary>A deep copy.</summary>
        public override Header Clone()
        {
            List<GenericParam> parameters = SIPClonableUtils.SIPCloneEnum(Params);
            return NameAddress != null ? new From(NameAddress.SIPClone(), parameters) : new From(AddrSpec.SIPClone(), parameters);
        }
    }

    /// <summary>
    /// The To header.
    /// </summary>
    public class To : AddressHeader
    {
        /// <summary>Creates the header from a name-addr.</summary>
        public To(NameAddress nameAddress, List<GenericParam> parameters) : base(nameAddress, parameters) { }

        /// <summary>Creates the header from a bare URI.</summary>
        public To(AddrSpec addrSpec, List<GenericParam> parameters) : base(addrSpec, parameters) { }

        /// <summary>To.</summary>
        public override HeaderType HeaderType => HeaderType.To;

        /// <summary>A deep copy.</summary>
        public override Header Clone()
        {
            List<GenericParam> parameters = SIPClonableUtils.SIPCloneEnum(Params);
            return NameAddress != null ? new To(NameAddress.SIPClone(), parameters) : new To(AddrSpec.SIPClone(), parameters);
        }
    }

    /// <summary>
    /// One address of a Contact header: name-addr or bare URI, with parameters (expires, q, ...).
    /// </summary>
    public class ContactParam : ISIPMessagePart, ISIPCloneable<ContactParam>
    {
        private readonly AddrSpec _addrSpec;

        /// <summary>The name-addr form (null when written as a bare URI).</summary>
        public NameAddress NameAddress { get; private set; }

        /// <summary>The URI.</summary>
        public AddrSpec AddrSpec => NameAddress != null ? NameAddress.AddrSpec : _addrSpec;

        /// <summary>The contact parameters.</summary>
        public List<GenericParam> Params { get; private set; }

        /// <summary>Creates the contact from a bare URI.</summary>
        public ContactParam(AddrSpec addrSpec, List<GenericParam> parameters)
        {
            _addrSpec = addrSpec;
            Params = parameters ?? new List<GenericParam>();
        }

        /// <summary>Creates the contact from a name-addr.</summary>
        public ContactParam(NameAddress nameAddress, List<GenericParam> parameters)
        {
            NameAddress = nameAddress;
            Params = parameters ?? new List<GenericParam>();
        }

        /// <summary>The address with its parameters.</summary>
        public string SIPStringPart()
        {
            string address = NameAddress != null ? NameAddress.SIPStringPart() : "<" + _addrSpec.SIPStringPart() + ">";
            return address + Header.PrintParams(Params);
        }

        /// <summary>A deep copy.</summary>
        public ContactParam SIPClone()
        {
            List<GenericParam> parameters = SIPClonableUtils.SIPCloneEnum(Params);
            return NameAddress != null ? new ContactParam(NameAddress.SIPClone(), parameters) : new ContactParam(_addrSpec.SIPClone(), parameters);
        }
    }

    /// <summary>
    /// The Contact header: one or more addresses, or "*".
    /// </summary>
    public class Contact : Header
    {
        /// <summary>True for "Contact: *".</summary>
        public bool IsStar { get; private set; }

        /// <summary>The addresses (empty for "*").</summary>
        public IEnumerable<ContactParam> ContactParam { get; private set; }

        /// <summary>Creates a header of one address.</summary>
        public Contact(ContactParam contactParam)
            : this(new List<ContactParam> { contactParam })
        {
        }

        /// <summary>Creates a header of several addresses.</summary>
        public Contact(IEnumerable<ContactParam> contactParams)
        {
            ContactParam = contactParams.ToList();
        }

        /// <summary>Creates "Contact: *".</summary>
        public static Contact CreateStar()
        {
            return new Contact(new List<ContactParam>()) { IsStar = true };
        }

        /// <summary>Contact.</summary>
        public override HeaderType HeaderType => HeaderType.Contact;

        /// <summary>"Contact: ..." .</summary>
        public override string SIPStringPart()
        {
            return "Contact: " + (IsStar ? "*" : Util.InnerSepPrintList(ContactParam.Cast<ISIPMessagePart>(), ", "));
        }

        /// <summary>A deep copy.</summary>
        public override Header Clone()
        {
            return IsStar ? CreateStar() : new Contact(SIPClonableUtils.SIPCloneEnum(ContactParam));
        }
    }

    /// <summary>
    /// One entry of a Route or Record-Route header.
    /// </summary>
    public class RouteParam : ISIPMessagePart, ISIPCloneable<RouteParam>
    {
        /// <summary>The address.</summary>
        public NameAddress NameAddress { get; private set; }

        /// <summary>The parameters after the address.</summary>
        public List<GenericParam> Params { get; private set; }

        /// <summary>Creates the entry.</summary>
        public RouteParam(NameAddress nameAddress, List<GenericParam> parameters)
        {
            NameAddress = nameAddress;
            Params = parameters ?? new List<GenericParam>();
        }

        /// <summary>The entry text.</summary>
        public string SIPStringPart()
        {
            return NameAddress.SIPStringPart() + Header.PrintParams(Params);
        }

        /// <summary>A deep copy.</summary>
        public RouteParam SIPClone()
        {
            return new RouteParam(NameAddress.SIPClone(), SIPClonableUtils.SIPCloneEnum(Params));
        }
    }

    /// <summary>
    /// The Route header.
    /// </summary>
    public class Route : Header
    {
        /// <summary>The entries in order.</summary>
        public IEnumerable<RouteParam> RouteParam { get; private set; }

        /// <summary>Creates the header.</summary>
        public Route(IEnumerable<RouteParam> routeParams)
        {
            RouteParam = routeParams.ToList();
        }

        /// <summary>Route.</summary>
        public override HeaderType HeaderType => HeaderType.Route;

        /// <summary>"Route: ...".</summary>
        public override string SIPStringPart()
        {
            return GetName(HeaderType) + ": " + Util.InnerSepPrintList(RouteParam.Cast<ISIPMessagePart>(), ", ");
        }

        /// <summary>A deep copy.</summary>
        public override Header Clone()
        {
            return new Route(SIPClonableUtils.SIPCloneEnum(RouteParam));
        }
    }

    /// <summary>
    /// The Record-Route header.
    /// </summary>
    public class RecordRoute : Route
    {
        /// <summary>Creates the header.</summary>
        public RecordRoute(IEnumerable<RouteParam> routeParams) : base(routeParams) { }

        /// <summary>RecordRoute.</summary>
        public override HeaderType HeaderType => HeaderType.RecordRoute;

        /// <summary>A deep copy.</summary>
        public override Header Clone()
        {
            return new RecordRoute(SIPClonableUtils.SIPCloneEnum(RouteParam));
        }
    }

    /// <summary>
    /// A parameter of a Via entry (branch, received, rport, maddr, ttl, ...).
    /// </summary>
    public class ViaParams : ISIPMessagePart, ISIPCloneable<ViaParams>
    {
        /// <summary>The name as written.</summary>
        public string Name { get; private set; }

        /// <summary>The value (null when the parameter has none, as a bare ";rport").</summary>
        public string Value { get; private set; }

        /// <summary>The kind of the parameter; Extension for any other name.</summary>
        public ViaParamsType Type { get; private set; }

        /// <summary>Creates the parameter.</summary>
        public ViaParams(string name, string value)
        {
            Name = name;
            Value = value;
            switch (name.ToLowerInvariant())
            {
                case "ttl": Type = ViaParamsType.Ttl; break;
                case "maddr": Type = ViaParamsType.MAddr; break;
                case "received": Type = ViaParamsType.Received; break;
                case "branch": Type = ViaParamsType.Branch; break;
                default: Type = ViaParamsType.Extension; break;
            }
        }

        /// <summary>"name" or "name=value".</summary>
        public string SIPStringPart()
        {
            return Value == null ? Name : Name + "=" + Value;
        }

        /// <summary>A copy.</summary>
        public ViaParams SIPClone()
        {
            return new ViaParams(Name, Value);
        }
    }

    /// <summary>
    /// The sent-protocol of a Via entry: "SIP/2.0/UDP".
    /// </summary>
    public class SendProtocol : ISIPMessagePart
    {
        /// <summary>The protocol name ("SIP").</summary>
        public string ProtocolName { get; private set; }

        /// <summary>The protocol version ("2.0").</summary>
        public string ProtocolVersion { get; private set; }

        /// <summary>The transport.</summary>
        public Transport Transport { get; private set; }

        /// <summary>Creates the sent-protocol.</summary>
        public SendProtocol(string protocolName, string protocolVersion, Transport transport)
        {
            ProtocolName = protocolName;
            ProtocolVersion = protocolVersion;
            Transport = transport;
        }

        /// <summary>"SIP/2.0/UDP".</summary>
        public string SIPStringPart()
        {
            return ProtocolName + "/" + ProtocolVersion + "/" + Transport.Token;
        }
    }

    /// <summary>
    /// One entry of a Via header: sent-protocol, sent-by and parameters.
    /// </summary>
    public class ViaParm : ISIPMessagePart, ISIPCloneable<ViaParm>
    {
        /// <summary>The sent-protocol.</summary>
        public SendProtocol SendProtocol { get; private set; }

        /// <summary>The sent-by host and port (null when no port is written).</summary>
        public OzTuple<string, int?> SentBy { get; private set; }

        /// <summary>The parameters in order.</summary>
        public List<ViaParams> Params { get; private set; }

        /// <summary>Creates the entry.</summary>
        public ViaParm(SendProtocol sendProtocol, OzTuple<string, int?> sentBy, List<ViaParams> parameters)
        {
            SendProtocol = sendProtocol;
            SentBy = sentBy;
            Params = parameters ?? new List<ViaParams>();
        }

        /// <summary>The first parameter of the kind, or null.</summary>
        public ViaParams GetParam(ViaParamsType type)
        {
            return Params.FirstOrDefault(p => p.Type == type);
        }

        /// <summary>The first parameter of the name (ignoring case), or null.</summary>
        public ViaParams GetExtensionParam(string name)
        {
            return Params.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Sets a parameter: replaces the value of the one of that name, or adds it at the end.
        /// </summary>
        public void SetParam(ViaParams parameter)
        {
            int index = Params.FindIndex(p => string.Equals(p.Name, parameter.Name, StringComparison.OrdinalIgnoreCase));
            if (index >= 0)
            {
                Params[index] = parameter;
            }
            else
            {
                Params.Add(parameter);
            }
        }

        /// <summary>"SIP/2.0/UDP host:port;params".</summary>
        public string SIPStringPart()
        {
            string host = SentBy.Item1.Contains(':') && !SentBy.Item1.StartsWith("[") ? "[" + SentBy.Item1 + "]" : SentBy.Item1;
            string sentBy = SentBy.Item2.HasValue ? host + ":" + SentBy.Item2.Value : host;
            return SendProtocol.SIPStringPart() + " " + sentBy + Header.PrintParams(Params);
        }

        /// <summary>A deep copy.</summary>
        public ViaParm SIPClone()
        {
            return new ViaParm(new SendProtocol(SendProtocol.ProtocolName, SendProtocol.ProtocolVersion, new Transport(SendProtocol.Transport.Token)),
                new OzTuple<string, int?>(SentBy.Item1, SentBy.Item2), SIPClonableUtils.SIPCloneEnum(Params));
        }
    }

    /// <summary>
    /// The Via header: one or more entries, the first being the top one.
    /// </summary>
    public class Via : Header
    {
        /// <summary>The entries in order.</summary>
        public List<ViaParm> ViaParms { get; private set; }

        /// <summary>Creates the header.</summary>
        public Via(IEnumerable<ViaParm> viaParms)
        {
            ViaParms = viaParms.ToList();
        }

        /// <summary>Creates the header of one entry.</summary>
        public Via(ViaParm viaParm)
            : this(new[] { viaParm })
        {
        }

        /// <summary>The first (top) entry.</summary>
        public ViaParm FirstViaParam => ViaParms[0];

        /// <summary>The sent-by of the first entry.</summary>
        public OzTuple<string, int?> SentBy => FirstViaParam.SentBy;

        /// <summary>
        /// Sets a parameter of the first entry (replacing one of the same name).
        /// </summary>
        public void AddFirstViaParam(ViaParams parameter)
        {
            FirstViaParam.SetParam(parameter);
        }

        /// <summary>Via.</summary>
        public override HeaderType HeaderType => HeaderType.Via;

        /// <summary>"Via: ...".</summary>
        public override string SIPStringPart()
        {
            return "Via: " + Util.InnerSepPrintList(ViaParms.Cast<ISIPMessagePart>(), ", ");
        }

        /// <summary>A deep copy.</summary>
        public override Header Clone()
        {
            return new Via(SIPClonableUtils.SIPCloneEnum(ViaParms));
        }
    }

    /// <summary>
    /// The CSeq header: sequence number and method.
    /// </summary>
    public class CSeq : Header
    {
        /// <summary>The sequence number.</summary>
        public int Value { get; private set; }

        /// <summary>The method.</summary>
        public Method Method { get; private set; }

        /// <summary>Creates the header.</summary>
        public CSeq(int value, Method method)
        {
            Value = value;
            Method = method;
        }

        /// <summary>CSeq.</summary>
        public override HeaderType HeaderType => HeaderType.CSeq;

        /// <summary>"CSeq: 1 INVITE".</summary>
        public override string SIPStringPart()
        {
            return "CSeq: " + Value + " " + Method.SIPStringPart();
        }

        /// <summary>A copy.</summary>
        public override Header Clone()
        {
            return new CSeq(Value, Method.SIPClone());
        }
    }

    /// <summary>
    /// The Call-ID header.
    /// </summary>
    public class CallID : ValueHeader
    {
        /// <summary>Creates the header (the call identifier).</summary>
        public CallID(string value)
            : base(HeaderType.CallID, value)
        {
        }

        /// <summary>A copy.</summary>
        public override Header Clone()
        {
            return new CallID(Value);
        }
    }

    /// <summary>
    /// The User-Agent header.
    /// </summary>
    public class UserAgentHeader : ValueHeader
    {
        /// <summary>Creates the header (the product text).</summary>
        public UserAgentHeader(string value)
            : base(HeaderType.UserAgent, value)
        {
        }

        /// <summary>A copy.</summary>
        public override Header Clone()
        {
            return new UserAgentHeader(Value);
        }
    }

    /// <summary>
    /// The Content-Length header.
    /// </summary>
    public class ContentLength : Header
    {
        /// <summary>The body length in bytes.</summary>
        public int Value { get; private set; }

        /// <summary>Creates the header.</summary>
        public ContentLength(int value)
        {
            Value = value;
        }

        /// <summary>ContentLength.</summary>
        public override HeaderType HeaderType => HeaderType.ContentLength;

        /// <summary>"Content-Length: n".</summary>
        public override string SIPStringPart()
        {
            return "Content-Length: " + Value;
        }

        /// <summary>A copy.</summary>
        public override Header Clone()
        {
            return new ContentLength(Value);
        }
    }

    /// <summary>
    /// The Content-Type header.
    /// </summary>
    public class ContentType : Header
    {
        /// <summary>The media type.</summary>
        public VoIPMediaType MediaType { get; private set; }

        /// <summary>The parameters (charset, ...).</summary>
        public List<GenericParam> Params { get; private set; }

        /// <summary>Creates the header.</summary>
        public ContentType(VoIPMediaType mediaType, List<GenericParam> parameters)
        {
            MediaType = mediaType;
            Params = parameters ?? new List<GenericParam>();
        }

        /// <summary>ContentType.</summary>
        public override HeaderType HeaderType => HeaderType.ContentType;

        /// <summary>"Content-Type: type/subtype;params".</summary>
        public override string SIPStringPart()
        {
            return "Content-Type: " + MediaType.SIPStringPart() + PrintParams(Params);
        }

        /// <summary>A copy.</summary>
        public override Header Clone()
        {
            return new ContentType(new VoIPMediaType(MediaType.Type, MediaType.SubType), SIPClonableUtils.SIPCloneEnum(Params));
        }
    }

    /// <summary>
    /// One range of an Accept header: a media range ("application/sdp", "text/*", "*/*") with
    /// parameters.
    /// </summary>
    public class AcceptRange : ISIPMessagePart, ISIPCloneable<AcceptRange>
    {
        /// <summary>The media range.</summary>
        public VoIPMediaType MediaRange { get; private set; }

        /// <summary>The parameters (q, ...).</summary>
        public List<GenericParam> Params { get; private set; }

        /// <summary>Creates the range.</summary>
        public AcceptRange(VoIPMediaType mediaRange, List<GenericParam> parameters)
        {
            MediaRange = mediaRange;
            Params = parameters ?? new List<GenericParam>();
        }

        /// <summary>"type/subtype;params".</summary>
        public string SIPStringPart()
        {
            return MediaRange.SIPStringPart() + Header.PrintParams(Params);
        }

        /// <summary>A copy.</summary>
        public AcceptRange SIPClone()
        {
            return new AcceptRange(new VoIPMediaType(MediaRange.Type, MediaRange.SubType), SIPClonableUtils.SIPCloneEnum(Params));
        }

        /// <summary>Equal media range and parameters.</summary>
        public override bool Equals(object obj)
        {
            AcceptRange other = obj as AcceptRange;
            return other != null && MediaRange.Equals(other.MediaRange) && EnumUtils.StructuralEquality(Params, other.Params);
        }

        /// <summary>The hash of the media range.</summary>
        public override int GetHashCode()
        {
            return MediaRange.GetHashCode();
        }
    }

    /// <summary>
    /// WWW-Authenticate or Proxy-Authenticate: a challenge.
    /// </summary>
    public class AuthenticateHeader : Header
    {
        private readonly HeaderType _headerType;

        /// <summary>The challenge.</summary>
        public Challenge Challenge { get; private set; }

        /// <summary>Creates the header (type WWWAuthenticate or ProxyAuthenticate).</summary>
        public AuthenticateHeader(HeaderType headerType, Challenge challenge)
        {
            _headerType = headerType;
            Challenge = challenge;
        }

        /// <summary>The type given.</summary>
        public override HeaderType HeaderType => _headerType;

        /// <summary>"WWW-Authenticate: Digest ...".</summary>
        public override string SIPStringPart()
        {
            return GetName(_headerType) + ": " + Challenge.SIPStringPart();
        }

        /// <summary>A deep copy.</summary>
        public override Header Clone()
        {
            return new AuthenticateHeader(_headerType, Challenge.SIPClone());
        }
    }

    /// <summary>
    /// Authorization or Proxy-Authorization: credentials.
    /// </summary>
    public class AuthorizationHeader : Header
    {
        private readonly HeaderType _headerType;

        /// <summary>The credentials.</summary>
        public Credentials Credentials { get; private set; }

        /// <summary>Creates the header (type Authorization or ProxyAuthorization).</summary>
        public AuthorizationHeader(HeaderType headerType, Credentials credentials)
        {
            _headerType = headerType;
            Credentials = credentials;
        }

        /// <summary>The type given.</summary>
        public override HeaderType HeaderType => _headerType;

        /// <summary>"Authorization: Digest ...".</summary>
        public override string SIPStringPart()
        {
            return GetName(_headerType) + ": " + Credentials.SIPStringPart();
        }

        /// <summary>A deep copy.</summary>
        public override Header Clone()
        {
            return new AuthorizationHeader(_headerType, Credentials.SIPClone());
        }
    }
}
