using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The scheme of a URI: sip, sips, or any other (an absolute URI such as tel:).
    /// </summary>
    public enum AddrSpecType
    {
        /// <summary>sip:</summary>
        Sip,
        /// <summary>sips:</summary>
        Sips,
        /// <summary>Any other scheme; the URI is kept as one text.</summary>
        AbsoluteUri
    }

    /// <summary>
    /// A URI (addr-spec): sip:user@host:port;params?headers, or an absolute URI kept whole.
    /// </summary>
    public class AddrSpec : ISIPMessagePart, ISIPCloneable<AddrSpec>
    {
        // RFC 3261 user: unreserved / escaped / user-unreserved.
        private const string UserChars = "-_.!~*'()&=+$,;?/";

        /// <summary>The scheme.</summary>
        public AddrSpecType Type { get; private set; }

        /// <summary>The user part (null when none; for an absolute URI always null).</summary>
        public string Username { get; private set; }

        /// <summary>host[:port]; for an absolute URI the whole URI.</summary>
        public string Address { get; private set; }

        /// <summary>The URI parameters.</summary>
        public List<UriParameter> UriParameters { get; private set; }

        /// <summary>The URI headers (after '?').</summary>
        public List<UriHeader> Headers { get; private set; }

        /// <summary>
        /// Creates the URI; null lists are taken as empty.
        /// </summary>
        public AddrSpec(AddrSpecType type, string username, string address, List<UriParameter> uriParameters, List<UriHeader> headers)
        {
            Type = type;
            Username = username;
            Address = address;
            UriParameters = uriParameters ?? new List<UriParameter>();
            Headers = headers ?? new List<UriHeader>();
        }

        /// <summary>
        /// The scheme text: "sip", "sips", or the text before the first ':' of an absolute URI.
        /// </summary>
        public static string GetUriScheme(AddrSpecType type, string address)
        {
            switch (type)
            {
                case AddrSpecType.Sip:
                    return "sip";
                case AddrSpecType.Sips:
                    return "sips";
                default:
                    int colon = address == null ? -1 : address.IndexOf(':');
                    return colon > 0 ? address.Substring(0, colon) : address;
            }
        }

        /// <summary>
        /// Escapes (%XX) the characters of the user part that may not stand there unescaped.
        /// </summary>
        public void EscapeUsername()
        {
            if (string.IsNullOrEmpty(Username))
            {
                return;
            }
            StringBuilder escaped = new StringBuilder();
            for (int i = 0; i < Username.Length; i++)
            {
                char c = Username[i];
                bool isEscape = c == '%' && i + 2 < Username.Length
                    && Uri.IsHexDigit(Username[i + 1]) && Uri.IsHexDigit(Username[i + 2]);
                if ((c < 128 && char.IsLetterOrDigit(c)) || UserChars.IndexOf(c) >= 0 || isEscape)
                {
                    escaped.Append(c);
                }
                else
                {
                    foreach (byte b in Encoding.UTF8.GetBytes(c.ToString()))
                    {
                        escaped.Append('%').Append(b.ToString("X2"));
                    }
                }
            }
            Username = escaped.ToString();
        }

        /// <summary>
        /// The value of a URI parameter (name ignoring case), or null.
        /// </summary>
        public string GetParameter(string name)
        {
            return UriParameters.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;
        }

        /// <summary>
        /// The transport the URI asks for: its transport parameter, else TLS for sips and UDP
        /// for sip.
        /// </summary>
        public TransportType GetTransportType()
        {
            string transport = GetParameter("transport");
            if (transport == null && Type == AddrSpecType.Sips)
            {
                return TransportType.Tls;
            }
            return TransportTypeEx.FromString(transport);
        }

        /// <summary>
        /// The host (without IPv6 brackets) and port; the port is the protocol's default when the
        /// URI names none.
        /// </summary>
        public OzTuple<string, int> GetAddressPort(TransportType transportType)
        {
            string host = Address;
            int port = transportType.GetDefaultPort();
            int colon = Address.LastIndexOf(':');
            int bracket = Address.LastIndexOf(']');
            bool hasPort = colon > 0 && (Address.StartsWith("[") ? colon > bracket : Address.IndexOf(':') == colon);
            if (hasPort && int.TryParse(Address.Substring(colon + 1), out int parsed))
            {
                host = Address.Substring(0, colon);
                port = parsed;
            }
            return new OzTuple<string, int>(host.Trim('[', ']'), port);
        }

        /// <summary>
        /// The URI text.
        /// </summary>
        public string SIPStringPart()
        {
            if (Type == AddrSpecType.AbsoluteUri)
            {
                return Address;
            }
            StringBuilder text = new StringBuilder(GetUriScheme(Type, Address)).Append(':');
            if (!string.IsNullOrEmpty(Username))
            {
                text.Append(Username).Append('@');
            }
            text.Append(Address);
            foreach (UriParameter parameter in UriParameters)
            {
                text.Append(';').Append(parameter.SIPStringPart());
            }
            if (Headers.Count > 0)
            {
                text.Append('?').Append(string.Join("&", Headers.Select(h => h.SIPStringPart())));
            }
            return text.ToString();
        }

        /// <summary>A deep copy.</summary>
        public AddrSpec SIPClone()
        {
            return new AddrSpec(Type, Username, Address, SIPClonableUtils.SIPCloneEnum(UriParameters), SIPClonableUtils.SIPCloneEnum(Headers));
        }

        /// <summary>The URI text.</summary>
        public override string ToString()
        {
            return SIPStringPart();
        }

        /// <summary>
        /// Equal scheme, user, address (ignoring case) and parameters.
        /// </summary>
        public override bool Equals(object obj)
        {
            AddrSpec other = obj as AddrSpec;
            return other != null && Type == other.Type && Username == other.Username
                && string.Equals(Address, other.Address, StringComparison.OrdinalIgnoreCase)
                && EnumUtils.StructuralEquality(UriParameters, other.UriParameters);
        }

        /// <summary>
        /// The hash of the scheme and the lower-case address.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(Type, (Address ?? "").ToLowerInvariant());
        }
    }

    /// <summary>
    /// name-addr: an optional display name and a URI in angle brackets.
    /// </summary>
    public class NameAddress : ISIPMessagePart, ISIPCloneable<NameAddress>
    {
        /// <summary>The display name (null when none).</summary>
        public string DisplayName { get; private set; }

        /// <summary>The URI.</summary>
        public AddrSpec AddrSpec { get; private set; }

        /// <summary>
        /// Creates the name-addr.
        /// </summary>
        public NameAddress(string displayName, AddrSpec addrSpec)
        {
            DisplayName = displayName;
            AddrSpec = addrSpec;
        }

        /// <summary>"\"Display\" &lt;uri&gt;" or "&lt;uri&gt;".</summary>
        public string SIPStringPart()
        {
            string uri = "<" + AddrSpec.SIPStringPart() + ">";
            return string.IsNullOrEmpty(DisplayName) ? uri : "\"" + DisplayName.Replace("\"", "\\\"") + "\" " + uri;
        }

        /// <summary>A deep copy.</summary>
        public NameAddress SIPClone()
        {
            return new NameAddress(DisplayName, AddrSpec.SIPClone());
        }
    }

    /// <summary>
    /// The transport token of a Via header or a transport URI parameter.
    /// </summary>
    public class Transport : ISIPMessagePart
    {
        /// <summary>The token as written, e.g. "UDP".</summary>
        public string Token { get; private set; }

        /// <summary>The protocol the token names (the default value when unknown).</summary>
        public TransportType Value { get; private set; }

        /// <summary>
        /// Creates the transport from its token.
        /// </summary>
        public Transport(string token)
        {
            Token = token;
            Value = TransportTypeEx.FromString(token);
        }

        /// <summary>
        /// The transport of a protocol, with its upper-case token ("UDP", "TCP", "TLS", "SCTP", "WSS").
        /// </summary>
        public static Transport CreateTransport(TransportType transportType)
        {
            switch (transportType)
            {
                case TransportType.Tcp:
                    return new Transport("TCP");
                case TransportType.Tls:
                    return new Transport("TLS");
                case TransportType.Stcp:
                    return new Transport("SCTP");
                case TransportType.Wss:
                    return new Transport("WSS");
                default:
                    return new Transport("UDP");
            }
        }

        /// <summary>The token.</summary>
        public string SIPStringPart()
        {
            return Token;
        }
    }
}

namespace Ozeki.VoIP
{
    /// <summary>
    /// Turns a <see cref="SIPAddress"/> into the URI of a message.
    /// </summary>
    public static class SIPAddressAddrSpecEx
    {
        /// <summary>
        /// The URI of the address: scheme, user, host[:port] and its parameters as URI
        /// parameters (an absolute URI as scheme:text).
        /// </summary>
        public static AddrSpec AsAddrSpec(this SIPAddress address)
        {
            if (address.AddrSpecType == AddrSpecType.AbsoluteUri)
            {
                return new AddrSpec(AddrSpecType.AbsoluteUri, null, address.UriScheme + ":" + address.Address, null, null);
            }
            List<UriParameter> parameters = (address.Parameters ?? new List<SIPParam>()).Select(p => new UriParameter(p.Name, p.Value)).ToList();
            return new AddrSpec(address.AddrSpecType, address.UserName, address.Address, parameters, null);
        }
    }
}
