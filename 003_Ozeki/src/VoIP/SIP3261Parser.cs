/*
 * Turns SIP message text into Request and Response objects. ParseNext reads one message: it skips
 * leading white space, cuts the head at the first blank line, unfolds it, turns each header line
 * into headers through ParseHeader and takes the body by Content-Length. It then moves a shared
 * position past that body, so ParseMany can call it again for the next message. ParseHeader maps
 * compact names to full ones and hands each header type to its reader. The URI, address, Via and
 * digest readers all split text with SplitOutside, which ignores separators inside quotes and
 * angle brackets. A malformed part raises FormatException, which ends the read of the whole
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Reads SIP messages from their text.
    /// </summary>
    public interface ISIPParser
    {
        /// <summary>
        /// Reads one message; null for a text with no message (only line ends). Throws
        /// <see cref="FormatException"/> on a malformed message.
        /// </summary>
        SIPMessage Parse(string message);

        /// <summary>
        /// Reads the messages that follow each other in the text (framed by Content-Length);
        /// empty for a text with no message.
        /// </summary>
        IEnumerable<SIPMessage> ParseMany(string messages);
    }

    /// <summary>
    /// The RFC 3261 message reader: folded header lines, compact header names, several values in
    /// one header line, several headers of one name, Content-Length framing.
    /// </summary>
    public class SIP3261Parser : ISIPParser
    {
        // RFC 3261 section 7.3.3 and the registered compact forms of later RFCs.
        private static readonly Dictionary<string, string> _compactForms = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "i", "Call-ID" }, { "m", "Contact" }, { "e", "Content-Encoding" }, { "l", "Content-Length" },
            { "c", "Content-Type" }, { "f", "From" }, { "s", "Subject" }, { "k", "Supported" },
            { "t", "To" }, { "v", "Via" }, { "r", "Refer-To" }, { "b", "Referred-By" }, { "o", "Event" },
            { "u", "Allow-Events" }, { "x", "Session-Expires" }, { "a", "Accept-Contact" },
        };

        // Each value once: the enum also carries other spellings of some names.
        private static readonly Dictionary<string, DigElementType> _digestNames = Enum.GetValues<DigElementType>().Distinct()
            .Where(t => t != DigElementType.AuthParam)
            .ToDictionary(t => DigestElement.RespString(t), t => t, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads one message (see <see cref="ISIPParser.Parse"/>).
        /// </summary>
        public SIPMessage Parse(string message)
        {
            int position = 0;
            // Position starts at zero and is not returned, so only the first message is read and
            // any text after its body is ignored.
            return ParseNext(message ?? string.Empty, ref position);
        }

        /// <summary>
        /// Reads the messages of the text (see <see cref="ISIPParser.ParseMany"/>).
        /// </summary>
        public IEnumerable<SIPMessage> ParseMany(string messages)
        {
            List<SIPMessage> result = new List<SIPMessage>();
            int position = 0;
            messages = messages ?? string.Empty;
            // Each pass reads the message at position and moves position past its body. The loop
            // ends at the first null, which ParseNext gives once only white space is left. An
            // exception from any message ends the whole call, so messages read before it are not
            // returned either.
            while (true)
            {
                SIPMessage message = ParseNext(messages, ref position);
                if (message == null)
                {
                    return result;
                }
                result.Add(message);
            }
        }

        /// <summary>
        /// Position is both input and output: on return it points just past the body of the message
        /// read, or at the end of the text when null is returned.
        /// </summary>
        private static SIPMessage ParseNext(string text, ref int position)
        {
            // Line ends (keep-alives) and stray white space before a message are skipped.
            while (position < text.Length && char.IsWhiteSpace(text[position]))
            {
                position++;
            }
            if (position >= text.Length)
            {
                return null;
            }

            int headEnd = text.IndexOf("\r\n\r\n", position, StringComparison.Ordinal);
            int separator = 4;
            int lfEnd = text.IndexOf("\n\n", position, StringComparison.Ordinal);
            // Whichever blank line comes first ends the head, CRLF CRLF or bare LF LF, and
            // separator records its length so the body starts right after it. For
            // "A\r\n\r\nB\n\nC", headEnd is 1, separator is 4 and the body begins at B.
            if (lfEnd >= 0 && (headEnd < 0 || lfEnd < headEnd))
            {
                headEnd = lfEnd;
                separator = 2;
            }
            // With no blank line at all, the whole rest of the text is head and the body is empty.
            if (headEnd < 0)
            {
                headEnd = text.Length;
                separator = 0;
            }

            List<string> lines = Unfold(text.Substring(position, headEnd - position));
            List<Header> headers = new List<Header>();
            // lines[0] is the start line and every later unfolded line must be a header, so the
            // loop starts at 1.
            for (int i = 1; i < lines.Count; i++)
            {
                headers.AddRange(ParseHeaderLine(lines[i]));
            }

            // The body is Content-Length bytes long; without the header it runs to the end.
            int bodyStart = Math.Min(headEnd + separator, text.Length);
            string rest = text.Substring(bodyStart);
            string body = rest;
            ContentLength contentLength = headers.OfType<ContentLength>().FirstOrDefault();
            if (contentLength != null)
            {
                // Content-Length counts bytes, so the rest is measured and cut in UTF-8. With
                // Content-Length 3 and a rest of "abcINVITE ...", the body is "abc" and the
                // following text is left for the next message.
                byte[] bytes = Encoding.UTF8.GetBytes(rest);
                // A declared length larger than the bytes present rejects the message instead of
                // returning a partial body.
                if (contentLength.Value > bytes.Length)
                {
                    throw new FormatException("The body is shorter than its Content-Length (" + contentLength.Value + ").");
                }
                body = Encoding.UTF8.GetString(bytes, 0, contentLength.Value);
            }
            // Advances by the body's characters. Without Content-Length the body is the whole
            // rest, so position reaches the end of the text and no further message is read.
            position = bodyStart + body.Length;

            return CreateMessage(lines[0], headers, body);
        }

        private static SIPMessage CreateMessage(string startLine, List<Header> headers, string body)
        {
            // At most three parts: the third keeps its inner spaces, so "SIP/2.0 183 Session
            // Progress" gives the reason phrase "Session Progress".
            string[] parts = startLine.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2)
            {
                throw new FormatException("Invalid start line: " + startLine);
            }
            // A start line beginning with a SIP version is a status line; any other must be
            // method, URI and version.
            if (parts[0].StartsWith("SIP/", StringComparison.OrdinalIgnoreCase))
            {
                // A non-number or a code outside 100 to 699 rejects the message; a missing reason
                // phrase becomes empty.
                if (!int.TryParse(parts[1], out int code) || code < 100 || code > 699)
                {
                    throw new FormatException("Invalid status line: " + startLine);
                }
                return new Response(new StatusLine(code, parts.Length > 2 ? parts[2] : string.Empty), headers, body);
            }
            // A request line needs all three parts, the last starting with "SIP/".
            if (parts.Length < 3 || !parts[2].StartsWith("SIP/", StringComparison.OrdinalIgnoreCase))
            {
                throw new FormatException("Invalid request line: " + startLine);
            }
            return new Request(new RequestLine(new Method(parts[0]), ParseAddrSpec(parts[1])), headers, body);
        }

        /// <summary>
        /// Splits the head into lines and joins each folded line (starting with a space or tab)
        /// to the one before it.
        /// </summary>
        private static List<string> Unfold(string head)
        {
            List<string> lines = new List<string>();
            foreach (string line in head.Replace("\r\n", "\n").Split('\n'))
            {
                // The first line is never taken as a continuation. A folded line is trimmed and
                // joined with one space, so "Subject: a" followed by "\t b" becomes "Subject: a
                // b".
                if (lines.Count > 0 && line.Length > 0 && (line[0] == ' ' || line[0] == '\t'))
                {
                    lines[lines.Count - 1] = lines[lines.Count - 1].TrimEnd() + " " + line.Trim();
                }
                else
                {
                    lines.Add(line);
                }
            }
            return lines;
        }

        private static IEnumerable<Header> ParseHeaderLine(string line)
        {
            int colon = line.IndexOf(':');
            // This covers both a line with no colon and one with an empty name. Only the first
            // colon splits, so values holding colons, such as URIs, stay whole.
            if (colon <= 0)
            {
                throw new FormatException("Invalid header line: " + line);
            }
            return ParseHeader(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
        }

        /// <summary>
        /// Reads a header from its (full or compact) name and value; a line carrying several
        /// comma-separated values of Via, Route, Record-Route or Contact gives one header of
        /// several entries, Accept one header of several ranges.
        /// </summary>
        public static IEnumerable<Header> ParseHeader(string name, string value)
        {
            // Compact names match case-insensitively; a name that is no compact form goes to the
            // type lookup as written.
            if (_compactForms.TryGetValue(name, out string fullName))
            {
                name = fullName;
            }
            HeaderType type = Header.GetHeaderType(name);
            switch (type)
            {
                case HeaderType.Via:
                    // Every comma-separated via-parm of the line becomes one entry of a single Via
                    // header.
                    return new[] { new Via(SplitList(value).Select(ParseViaParm)) };
                case HeaderType.From:
                    // The delegate picks the constructor: the name-addr form when angle brackets
                    // were present, the bare URI otherwise.
                    return new[] { ParseAddress(value, (na, spec, p) => na != null ? new From(na, p) : new From(spec, p)) };
                case HeaderType.To:
                    return new[] { ParseAddress(value, (na, spec, p) => na != null ? new To(na, p) : new To(spec, p)) };
                case HeaderType.Contact:
                    // Only an exact "*" is the wildcard contact; any other value is read as a list
                    // of addresses.
                    if (value == "*")
                    {
                        return new[] { Contact.CreateStar() };
                    }
                    return new[] { new Contact(SplitList(value).Select(v => ParseAddress(v, (na, spec, p) => na != null ? new ContactParam(na, p) : new ContactParam(spec, p)))) };
                case HeaderType.Route:
                    return new[] { new Route(SplitList(value).Select(ParseRouteParam)) };
                case HeaderType.RecordRoute:
                    return new[] { new RecordRoute(SplitList(value).Select(ParseRouteParam)) };
                case HeaderType.CSeq:
                    // Splits on any white space: "314159 INVITE" gives number 314159 and method
                    // INVITE. Any count other than two parts, or a non-numeric number, is
                    // rejected.
                    string[] cseq = value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (cseq.Length != 2 || !int.TryParse(cseq[0], out int number))
                    {
                        throw new FormatException("Invalid CSeq: " + value);
                    }
                    return new[] { new CSeq(number, new Method(cseq[1])) };
                case HeaderType.CallID:
                    return new[] { new CallID(value) };
                case HeaderType.UserAgent:
                    return new[] { new UserAgentHeader(value) };
                case HeaderType.ContentLength:
                    // Negative or non-numeric lengths are rejected here, so ParseNext can take
                    // Value as a byte count.
                    if (!int.TryParse(value, out int length) || length < 0)
                    {
                        throw new FormatException("Invalid Content-Length: " + value);
                    }
                    return new[] { new ContentLength(length) };
                case HeaderType.ContentType:
                    // The first part is the type and subtype, the rest are parameters:
                    // "application/sdp;charset=utf-8" gives application/sdp with charset=utf-8.
                    List<string> typeParts = SplitParams(value);
                    return new[] { new ContentType(ParseMediaType(typeParts[0]), ToGenericParams(typeParts.Skip(1))) };
                case HeaderType.Accept:
                    return new[] { new Accept(SplitList(value).Select(range =>
                    {
                        // Each comma-separated range keeps its own parameters.
                        List<string> rangeParts = SplitParams(range);
                        return new AcceptRange(ParseMediaType(rangeParts[0]), ToGenericParams(rangeParts.Skip(1)));
                    }).ToList()) };
                case HeaderType.WWWAuthenticate:
                case HeaderType.ProxyAuthenticate:
                    return new[] { new AuthenticateHeader(type, ParseChallenge(value)) };
                case HeaderType.Authorization:
                case HeaderType.ProxyAuthorization:
                    return new[] { new AuthorizationHeader(type, ParseCredentials(value)) };
                case HeaderType.Extension:
                    // Headers typed Extension keep the name (the full name for a compact form) and
                    // the raw value.
                    return new[] { new ExtensionHeader(name, value) };
                default:
                    // Other types keep their value unparsed.
                    return new[] { new ValueHeader(type, value) };
            }
        }

        /// <summary>
        /// Reads a URI: sip: or sips: with user, host[:port], parameters and headers; any other
        /// scheme is kept whole as an absolute URI.
        /// </summary>
        public static AddrSpec ParseAddrSpec(string uri)
        {
            uri = uri.Trim();
            AddrSpecType type;
            string rest;
            if (uri.StartsWith("sips:", StringComparison.OrdinalIgnoreCase))
            {
                type = AddrSpecType.Sips;
                rest = uri.Substring(5);
            }
            else if (uri.StartsWith("sip:", StringComparison.OrdinalIgnoreCase))
            {
                type = AddrSpecType.Sip;
                rest = uri.Substring(4);
            }
            else if (uri.IndexOf(':') > 0)
            {
                // A URI of another scheme, with a colon after at least one character, is kept
                // whole in the host slot with no user, parameters or headers; text with no such
                // colon is rejected.
                return new AddrSpec(AddrSpecType.AbsoluteUri, null, uri, null, null);
            }
            else
            {
                throw new FormatException("Invalid URI: " + uri);
            }

            List<UriHeader> headers = new List<UriHeader>();
            // URI headers are cut off first, so an '@' or ';' inside them is not taken for the
            // user or parameters. Each header splits at its first '='; one without '=' has no
            // value.
            int question = rest.IndexOf('?');
            if (question >= 0)
            {
                foreach (string header in rest.Substring(question + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    int equal = header.IndexOf('=');
                    headers.Add(equal < 0 ? new UriHeader(header) : new UriHeader(header.Substring(0, equal), header.Substring(equal + 1)));
                }
                rest = rest.Substring(0, question);
            }

            string user = null;
            // The last '@' ends the user, so the user part may itself hold '@', and semicolons
            // before it stay in the user.
            int at = rest.LastIndexOf('@');
            if (at >= 0)
            {
                user = rest.Substring(0, at);
                rest = rest.Substring(at + 1);
            }

            // hostParts[0] keeps any port: "sip:alice@host:5060;transport=tcp?subject=x" gives
            // user alice, host "host:5060", parameter transport=tcp and header subject=x.
            string[] hostParts = rest.Split(';');
            if (hostParts[0].Length == 0)
            {
                throw new FormatException("URI without host: " + uri);
            }
            List<UriParameter> parameters = new List<UriParameter>();
            // Empty pieces, from ";;" or a trailing ';', are skipped.
            foreach (string parameter in hostParts.Skip(1).Where(p => p.Length > 0))
            {
                int equal = parameter.IndexOf('=');
                parameters.Add(equal < 0 ? new UriParameter(parameter) : new UriParameter(parameter.Substring(0, equal), parameter.Substring(equal + 1)));
            }
            return new AddrSpec(type, user, hostParts[0], parameters, headers);
        }

        /// <summary>
        /// Reads a challenge: "Digest realm=\"r\", nonce=\"n\", qop=\"auth\", ...".
        /// </summary>
        public static Challenge ParseChallenge(string value)
        {
            string scheme = ReadScheme(ref value);
            return new Challenge(scheme, ParseDigestElements(value));
        }

        /// <summary>
        /// Reads credentials: "Digest username=\"u\", realm=\"r\", ...".
        /// </summary>
        public static Credentials ParseCredentials(string value)
        {
            string scheme = ReadScheme(ref value);
            return new Credentials(scheme, ParseDigestElements(value));
        }

        /// <summary>
        /// The text before the first space or tab is the scheme and the rest stays in value; with
        /// no space the whole text is the scheme and no elements follow.
        /// </summary>
        private static string ReadScheme(ref string value)
        {
            value = value.Trim();
            int space = value.IndexOfAny(new[] { ' ', '\t' });
            if (space < 0)
            {
                string scheme = value;
                value = string.Empty;
                return scheme;
            }
            string result = value.Substring(0, space);
            value = value.Substring(space + 1);
            return result;
        }

        private static List<DigestElement> ParseDigestElements(string value)
        {
            List<DigestElement> elements = new List<DigestElement>();
            // SplitList ignores commas inside quotes, so qop="auth,auth-int" stays one element.
            foreach (string item in SplitList(value))
            {
                int equal = item.IndexOf('=');
                // An item with no '=' or with an empty name is rejected.
                if (equal <= 0)
                {
                    throw new FormatException("Invalid auth-param: " + item);
                }
                string name = item.Substring(0, equal).Trim();
                string itemValue = Unquote(item.Substring(equal + 1).Trim());
                // Names found in _digestNames, case-insensitively, get their typed element; any
                // other keeps its name in a generic element.
                elements.Add(_digestNames.TryGetValue(name, out DigElementType type) ? new DigestElement(type, itemValue) : new DigestElement(name, itemValue));
            }
            return elements;
        }

        private static ViaParm ParseViaParm(string value)
        {
            // sent-protocol: "SIP / 2.0 / UDP" (white space allowed around the slashes)
            string[] protocol = value.Split('/', 3);
            // At most three pieces, so slashes in the parameters stay in the last one: "SIP / 2.0
            // / UDP host:5060;branch=z9" gives "SIP ", " 2.0 " and " UDP host:5060;branch=z9".
            if (protocol.Length < 3)
            {
                throw new FormatException("Invalid Via: " + value);
            }
            string transportAndRest = protocol[2].TrimStart();
            // The transport ends at the first space or tab; a Via with no sent-by after it is
            // rejected.
            int space = transportAndRest.IndexOfAny(new[] { ' ', '\t' });
            if (space < 0)
            {
                throw new FormatException("Invalid Via: " + value);
            }
            Transport transport = new Transport(transportAndRest.Substring(0, space));
            List<string> parts = SplitParams(transportAndRest.Substring(space + 1).Trim());

            string sentBy = parts[0];
            string host = sentBy;
            int? port = null;
            int colon = sentBy.LastIndexOf(':');
            // A port is split off only at a last colon that follows any ']', and only when the
            // host is bracketed or has a single colon: "[::1]:5060" gives host ::1 and port 5060,
            // while an unbracketed "::1" stays whole as host with no port.
            if (colon > 0 && colon > sentBy.LastIndexOf(']') && (sentBy.StartsWith("[") || sentBy.IndexOf(':') == colon))
            {
                if (!int.TryParse(sentBy.Substring(colon + 1), out int parsedPort))
                {
                    throw new FormatException("Invalid Via sent-by: " + sentBy);
                }
                host = sentBy.Substring(0, colon);
                port = parsedPort;
            }
            List<ViaParams> parameters = parts.Skip(1).Select(p =>
            {
                int equal = p.IndexOf('=');
                return equal < 0 ? new ViaParams(p, null) : new ViaParams(p.Substring(0, equal).Trim(), p.Substring(equal + 1).Trim());
            }).ToList();
            // Brackets are trimmed from the host only after the port has been split off.
            return new ViaParm(new SendProtocol(protocol[0].Trim(), protocol[1].Trim(), transport), new OzTuple<string, int?>(host.Trim('[', ']'), port), parameters);
        }

        private static RouteParam ParseRouteParam(string value)
        {
            // A bare URI is wrapped in a NameAddress without display name, so every route entry
            // carries a NameAddress.
            return ParseAddress(value, (nameAddress, addrSpec, parameters) => new RouteParam(nameAddress ?? new NameAddress(null, addrSpec), parameters));
        }

        /// <summary>
        /// Reads an address with parameters: a name-addr ("Name" &lt;uri&gt;;p=v) or a bare URI
        /// (uri;p=v, where the parameters belong to the header, RFC 3261 section 20).
        /// </summary>
        private static T ParseAddress<T>(string value, Func<NameAddress, AddrSpec, List<GenericParam>, T> create)
        {
            value = value.Trim();
            // A '<' inside a quoted display name does not count.
            int open = IndexOutsideQuotes(value, '<');
            if (open >= 0)
            {
                int close = value.IndexOf('>', open);
                if (close < 0)
                {
                    throw new FormatException("Unclosed '<' in: " + value);
                }
                string display = Unquote(value.Substring(0, open).Trim());
                AddrSpec spec = ParseAddrSpec(value.Substring(open + 1, close - open - 1));
                // The first piece is what stands between '>' and the first ';', normally empty,
                // and is dropped. For "\"Bob\" <sip:bob@host;lr>;tag=1", lr stays a URI parameter
                // and tag=1 becomes a header parameter.
                List<string> after = SplitParams(value.Substring(close + 1));
                return create(new NameAddress(display.Length > 0 ? display : null, spec), null, ToGenericParams(after.Skip(1)));
            }
            // Without brackets every ';' ends the URI, so "sip:bob@host;tag=1" gives the URI
            // sip:bob@host and the header parameter tag=1.
            List<string> parts = SplitParams(value);
            return create(null, ParseAddrSpec(parts[0]), ToGenericParams(parts.Skip(1)));
        }

        private static VoIPMediaType ParseMediaType(string value)
        {
            string[] parts = value.Trim().Split('/');
            // Exactly one slash is required.
            if (parts.Length != 2)
            {
                throw new FormatException("Invalid media type: " + value);
            }
            return new VoIPMediaType(parts[0].Trim(), parts[1].Trim());
        }

        private static List<GenericParam> ToGenericParams(IEnumerable<string> parameters)
        {
            // Empty pieces are dropped, and a parameter without '=' gets a null value.
            return parameters.Where(p => p.Length > 0).Select(p =>
            {
                int equal = p.IndexOf('=');
                return equal < 0 ? new GenericParam(p, null) : new GenericParam(p.Substring(0, equal).Trim(), p.Substring(equal + 1).Trim());
            }).ToList();
        }

        /// <summary>
        /// Splits at the commas that stand outside quotes and angle brackets.
        /// </summary>
        private static List<string> SplitList(string value)
        {
            // Blank entries, such as from a trailing comma, are dropped.
            return SplitOutside(value, ',').Select(v => v.Trim()).Where(v => v.Length > 0).ToList();
        }

        /// <summary>
        /// Splits at the semicolons that stand outside quotes and angle brackets.
        /// </summary>
        private static List<string> SplitParams(string value)
        {
            // Unlike SplitList, empty pieces are kept, so the result always has a first element
            // for callers that read parts[0], even for empty input.
            return SplitOutside(value, ';').Select(v => v.Trim()).ToList();
        }

        /// <summary>
        /// Walks the text once, tracking whether it is inside a quoted string and how deep inside
        /// angle brackets; only a separator outside both ends a piece. Inside quotes a backslash
        /// skips the next character, so an escaped quote does not end the string. The last piece is
        /// always added, so "a,b," gives "a", "b" and an empty piece.
        /// </summary>
        private static List<string> SplitOutside(string value, char separator)
        {
            List<string> parts = new List<string>();
            bool quoted = false;
            int angle = 0;
            int start = 0;
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (c == '\\' && quoted)
                {
                    i++;
                }
                else if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (!quoted && c == '<')
                {
                    angle++;
                }
                else if (!quoted && c == '>' && angle > 0)
                {
                    // A '>' with no open bracket leaves the depth at zero.
                    angle--;
                }
                else if (!quoted && angle == 0 && c == separator)
                {
                    parts.Add(value.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(value.Substring(start));
            return parts;
        }

        /// <summary>
        /// Only quotes are tracked here, not angle brackets or backslash escapes.
        /// </summary>
        private static int IndexOutsideQuotes(string value, char wanted)
        {
            bool quoted = false;
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '"')
                {
                    quoted = !quoted;
                }
                else if (!quoted && value[i] == wanted)
                {
                    return i;
                }
            }
            return -1;
        }

        private static string Unquote(string value)
        {
            // Only a value quoted at both ends is changed; escaped quotes and backslashes inside
            // it are unescaped.
            if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
            {
                return value.Substring(1, value.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\");
            }
            return value;
        }
    }
}
