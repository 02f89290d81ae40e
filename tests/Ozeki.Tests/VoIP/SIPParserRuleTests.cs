/*
 * Checks the SIP parser on one shared INVITE text packed with hard cases: compact header names,
 * folded lines, comma lists, a repeated Via and a non-ASCII body. It then writes the parsed
 * message back out and reads it again. Other tests frame several messages from one stream and
 * refuse malformed text with FormatException. They also run the message validator on missing
 * headers and a mismatched CSeq method, and check which digest scheme CredentialFactory picks for
 * a challenge's qop and algorithm, plus the responses those schemes compute.
 */
using System.Text;
using Ozeki.Network;
using Ozeki.VoIP;
using Xunit;

namespace Ozeki.Tests.VoIP
{
    /// <summary>
    /// The rules of the SIP message reader and writer (RFC 3261 sections 7 and 20), the message
    /// check, and the choice of digest scheme.
    /// </summary>
    public class SIPParserRuleTests
    {
        /// <summary>
        /// One instance shared by every test; ParseChallenge, ParseAddrSpec and ParseHeader are
        /// static and need no instance.
        /// </summary>
        private static readonly SIP3261Parser Parser = new SIP3261Parser();

        /// <summary>
        /// v, f, t, i, m, c and l are compact names. The first Via continues on a space-indented
        /// line and Subject on a tab-indented one. The quoted display name holds a comma that must
        /// not split the From header. l: 14 counts UTF-8 bytes, not characters: "v=0\r\n" is 5
        /// bytes, and "s=été\r\n" is 9 because each é is 2 bytes. The 12-character body is
        /// therefore only read whole if the length is taken in bytes.
        /// </summary>
        private const string Invite =
            "INVITE sip:bob@127.0.0.1:5070;transport=udp SIP/2.0\r\n" +
            "v: SIP/2.0/UDP 127.0.0.1:5080;branch=z9hG4bK1;rport,\r\n" +
            "   SIP/2.0/TCP [::1]:5090;branch=z9hG4bK2\r\n" +
            "Via: SIP/2.0/UDP proxy.invalid;branch=z9hG4bK3\r\n" +
            "f: \"Alice, A.\" <sip:alice@127.0.0.1>;tag=a1\r\n" +
            "t: sip:bob@127.0.0.1\r\n" +
            "i: call-1\r\n" +
            "CSeq: 7 INVITE\r\n" +
            "m: <sip:alice@127.0.0.1:5080>;expires=60, \"Second\" <sip:alice@127.0.0.1:5081>\r\n" +
            "Subject: a long\r\n\tfolded subject\r\n" +
            "X-Custom: one\r\n" +
            "c: application/sdp\r\n" +
            "l: 14\r\n" +
            "\r\n" +
            "v=0\r\ns=\u00e9t\u00e9\r\n";

        [Fact]
        public void Parse_ReadsCompactNames_FoldedLines_ListsAndRepeatedHeaders()
        {
            var request = (Request)Parser.Parse(Invite);

            Assert.Equal(MethodType.Invite, request.RequestLine.Method.Type);
            // The transport comes from the transport=udp parameter of the request URI.
            Assert.Equal(TransportType.Udp, request.RequestLine.Uri.GetTransportType());
            Assert.Equal("127.0.0.1", request.RequestLine.Uri.GetAddressPort(TransportType.Udp).Item1);
            Assert.Equal(5070, request.RequestLine.Uri.GetAddressPort(TransportType.Udp).Item2);

            // Two Via lines; the first one holds two comma-separated entries.
            Via[] vias = request.Headers.OfType<Via>().ToArray();
            // The folded "v:" line and its continuation form one Via header holding two entries,
            // and the "Via:" line is a second header, so there are two headers, not three.
            Assert.Equal(2, vias.Length);
            Assert.Same(vias[0], request.GetFirstVia());
            // SentBy pairs the host with a nullable port.
            Assert.Equal(("127.0.0.1", (int?)5080), (vias[0].SentBy.Item1, vias[0].SentBy.Item2));
            Assert.Equal("z9hG4bK1", vias[0].FirstViaParam.GetParam(ViaParamsType.Branch).Value);
            // rport has no value but is still kept, as an extension parameter.
            Assert.NotNull(vias[0].FirstViaParam.GetExtensionParam("rport"));
            // The second entry of the first Via header: the brackets around the IPv6 host are
            // dropped and the transport is read as TCP.
            Assert.Equal(("::1", (int?)5090, TransportType.Tcp), (vias[0].ViaParms[1].SentBy.Item1, vias[0].ViaParms[1].SentBy.Item2, vias[0].ViaParms[1].SendProtocol.Transport.Value));
            // A sent-by with no port gives null, not a default port.
            Assert.Null(vias[1].SentBy.Item2);

            // The quotes are removed from the display name and the comma inside them is kept.
            Assert.Equal("Alice, A.", request.From.NameAddress.DisplayName);
            Assert.Equal(("tag", "a1"), (request.From.Params.Single().Name, request.From.Params.Single().Value));
            // A bare URI's parameters belong to the header.
            Assert.Null(request.To.NameAddress);
            // With no angle brackets, To has no NameAddress and its URI is held directly in
            // AddrSpec.
            Assert.Equal("bob", request.To.AddrSpec.Username);
            Assert.Equal("call-1", request.CallID.Value);
            Assert.Equal((7, MethodType.Invite), (request.CSeq.Value, request.CSeq.Method.Type));

            // The compact m: line is one Contact header holding two comma-separated entries.
            ContactParam[] contacts = request.GetHeader<Contact>().ContactParam.ToArray();
            Assert.Equal(2, contacts.Length);
            // The URI is inside angle brackets, so expires=60 is a parameter of the contact entry,
            // not of the URI.
            Assert.Equal("60", contacts[0].Params.Single().Value);
            Assert.Equal("Second", contacts[1].NameAddress.DisplayName);
            Assert.Equal("alice@127.0.0.1:5081", contacts[1].AddrSpec.Username + "@" + contacts[1].AddrSpec.Address);

            // The tab-indented continuation is joined with a single space: "a long" + "folded
            // subject".
            Assert.Equal("a long folded subject", ((ValueHeader)request.GetHeader(HeaderType.Subject)).Value);
            // An unknown header is kept as an ExtensionHeader with its name as written.
            Assert.Equal(("X-Custom", "one"), request.Headers.OfType<ExtensionHeader>().Select(h => (h.Name, h.Value)).Single());
            // The body comes back as text with both é characters intact, which shows the byte
            // count of 14 was honoured.
            Assert.Equal("v=0\r\ns=\u00e9t\u00e9\r\n", request.Body);
        }

        [Fact]
        public void WrittenMessage_ReadsBackTheSame()
        {
            var request = (Request)Parser.Parse(Invite);

            // SIPStringPart writes the message; it is not expected to reproduce the original text.
            string text = request.SIPStringPart();
            var again = (Request)Parser.Parse(text);

            // Writing is stable: write, parse, write gives the same text twice.
            Assert.Equal(text, again.SIPStringPart());
            // Compact names are written in full, and the folded Via is written on one line with
            // its entries joined by ", ".
            Assert.StartsWith("INVITE sip:bob@127.0.0.1:5070;transport=udp SIP/2.0\r\nVia: SIP/2.0/UDP 127.0.0.1:5080;branch=z9hG4bK1;rport, SIP/2.0/TCP [::1]:5090;branch=z9hG4bK2\r\n", text);
            Assert.Contains("\r\nFrom: \"Alice, A.\" <sip:alice@127.0.0.1>;tag=a1\r\n", text);
            Assert.Contains("\r\nCall-ID: call-1\r\n", text);
            // Content-Length is written as 14 and comes last, right before the blank line and the
            // body.
            Assert.EndsWith("\r\nContent-Length: 14\r\n\r\nv=0\r\ns=\u00e9t\u00e9\r\n", text);
        }

        [Fact]
        public void ParseMany_FramesByContentLength_AndSkipsKeepAlives()
        {
            // Content-Length 0, so this message ends at its blank line.
            const string response = "SIP/2.0 180 Ringing\r\nVia: SIP/2.0/UDP 127.0.0.1;branch=z9hG4bK1\r\nFrom: <sip:a@127.0.0.1>;tag=1\r\nTo: <sip:b@127.0.0.1>\r\nCall-ID: c\r\nCSeq: 7 INVITE\r\nContent-Length: 0\r\n\r\n";

            // The leading CRLF pairs and the CRLF between the two messages are keep-alives and
            // yield no message. The INVITE's 14-byte body is cut by its Content-Length, so the
            // response starts right after it.
            SIPMessage[] messages = Parser.ParseMany("\r\n\r\n" + Invite + "\r\n" + response).ToArray();

            Assert.Equal(2, messages.Length);
            Assert.Equal("v=0\r\ns=\u00e9t\u00e9\r\n", messages[0].Body);
            Assert.Equal((180, "Ringing"), (((Response)messages[1]).StatusLine.StatusCode, ((Response)messages[1]).StatusLine.ReasonPhrase));
            // A stream holding only keep-alives gives an empty sequence.
            Assert.Empty(Parser.ParseMany("\r\n\r\n"));
        }

        /// <summary>
        /// The cases are: a 5-byte body under Content-Length 50, a header line with no colon, a
        /// non-numeric status code, and a request URI with no scheme.
        /// </summary>
        [Theory]
        [InlineData("INVITE sip:bob@127.0.0.1 SIP/2.0\r\nContent-Length: 50\r\n\r\nshort")]
        [InlineData("INVITE sip:bob@127.0.0.1 SIP/2.0\r\nno colon here\r\n\r\n")]
        [InlineData("SIP/2.0 abc OK\r\n\r\n")]
        [InlineData("INVITE bob SIP/2.0\r\n\r\n")]
        public void Malformed_IsRefused(string text)
        {
            // Malformed text throws FormatException rather than returning null.
            Assert.Throws<FormatException>(() => Parser.Parse(text));
        }

        [Theory]
        [InlineData(null, true)]
        [InlineData("Via", false)]
        [InlineData("CSeq", false)]
        public void Validator_WantsTheMandatoryHeaders(string missing, bool valid)
        {
            string[] lines = { "Via: SIP/2.0/UDP 127.0.0.1;branch=z9hG4bK1", "From: <sip:a@127.0.0.1>;tag=1", "To: <sip:b@127.0.0.1>", "Call-ID: c", "CSeq: 1 OPTIONS" };
            // A line is dropped only if it starts with the missing name plus ':'. When missing is
            // null, all five lines stay.
            string text = "OPTIONS sip:b@127.0.0.1 SIP/2.0\r\n" + string.Concat(lines.Where(line => missing == null || !line.StartsWith(missing + ":")).Select(line => line + "\r\n")) + "\r\n";

            // All five headers present gives a valid message; a message without Via or without
            // CSeq is refused.
            Assert.Equal(valid, new SIPMessageValidator().IsValid(Parser.Parse(text)));
        }

        [Fact]
        public void Validator_RefusesACSeqOfAnotherMethod()
        {
            // A CSeq method that differs from the request-line method makes the message invalid.
            Assert.False(new SIPMessageValidator().IsValid(Parser.Parse(Invite.Replace("CSeq: 7 INVITE", "CSeq: 7 BYE"))));
        }

        /// <summary>
        /// No qop and no algorithm gives MD5 without qop, and an algorithm alone selects the hash.
        /// qop auth-int or auth selects the qop variant. The fourth case shows the algorithm name
        /// is matched without regard to case.
        /// </summary>
        [Theory]
        [InlineData("", typeof(DigestMD5WithoutQopScheme))]
        [InlineData(", algorithm=SHA-256", typeof(DigestSHA256WithoutQopScheme))]
        [InlineData(", qop=\"auth-int\"", typeof(DigestMD5QopAuthIntScheme))]
        [InlineData(", qop=\"auth-int\", algorithm=sha-256", typeof(DigestSHA256QopAuthIntScheme))]
        [InlineData(", qop=\"auth\", algorithm=SHA-256", typeof(DigestSHA256QopAuthScheme))]
        public void CredentialFactory_PicksTheSchemeByQopAndAlgorithm(string rest, Type scheme)
        {
            Challenge challenge = SIP3261Parser.ParseChallenge("Digest realm=\"r\", nonce=\"n\"" + rest);

            Assert.IsType(scheme, new CredentialFactory().CreateDigestScheme(challenge));
        }

        [Fact]
        public void Sha256Scheme_AnswersTheRfc7616Example()
        {
            Challenge challenge = SIP3261Parser.ParseChallenge("Digest realm=\"http-auth@example.org\", qop=\"auth\", algorithm=SHA-256, nonce=\"7ypf/xlj9XXwfDPEoM4URrv/xwf94BcCAzFZH4GiTo0v\", opaque=\"FQhe/qaU925kfnzjCev0ciny7QMkPqMAFRtzCUYo5tdS\"");

            // The arguments are method, URI, user name, password, body (null) and a fixed cnonce.
            // The fixed cnonce makes the response reproducible, so it can be compared with a known
            // value for these inputs.
            Credentials credentials = new CredentialFactory().CreateDigestScheme(challenge)
                .ComputeCredentials(challenge, "GET", "/dir/index.html", "Mufasa", "Circle of Life", null, "f2/zT7a97P5mCZAqUtFGxw3td/Y9RiamEgwkNzqdDMAA");

            Assert.Equal("75368d0475354578ce151c3c2d774798bf19d2abefc139c4a97d99a8a4b23957", credentials.GetResponseItem(DigElementType.DResponse).Value);
        }

        [Fact]
        public void AuthIntScheme_HashesTheBody_AndNoQopSchemeLeavesCnonceOut()
        {
            Challenge challenge = SIP3261Parser.ParseChallenge("Digest realm=\"r\", nonce=\"n\", qop=\"auth-int\"");
            IDigestScheme authInt = new CredentialFactory().CreateDigestScheme(challenge);

            // The same cnonce "c" is used in both calls, so only the body differs; a different
            // response shows the auth-int scheme hashes the body.
            string first = authInt.ComputeCredentials(challenge, "MESSAGE", "sip:b@127.0.0.1", "u", "p", "body one", "c").GetResponseItem(DigElementType.DResponse).Value;
            string second = authInt.ComputeCredentials(challenge, "MESSAGE", "sip:b@127.0.0.1", "u", "p", "body two", "c").GetResponseItem(DigElementType.DResponse).Value;
            Assert.NotEqual(first, second);

            // The scheme is picked by hand and given the auth-int challenge. Its response still
            // follows the no-qop formula, and it adds no cnonce.
            Credentials noQop = new DigestMD5WithoutQopScheme().ComputeCredentials(challenge, "REGISTER", "sip:127.0.0.1", "u", "p", null);
            Assert.Null(noQop.GetResponseItem(DigElementType.CNonce));
            // MD5(MD5("u:r:p") + ":n:" + MD5("REGISTER:sip:127.0.0.1"))
            Assert.Equal(Md5(Md5("u:r:p") + ":n:" + Md5("REGISTER:sip:127.0.0.1")), noQop.GetResponseItem(DigElementType.DResponse).Value);
        }

        /// <summary>The lower-case hex MD5 of the text (the digest schemes' hash).</summary>
        internal static string Md5(string text)
        {
            // Convert.ToHexString gives upper-case hex, so the result is lowered to match the
            // schemes' lower-case output.
            return Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }
    }
}
