/*
 * Tests RegisterManager's rules against a SipStack that plays the registrar: its Answer lambda
 * builds each response, and LayeredSipStack.NextOf hands the test each REGISTER it received. A
 * small RegisterManager.SecondMilliseconds turns the renewal timing into milliseconds. The other
 * tests need no network: they check how SIPAccount validates and splits its domain, port and
 * proxy, and how SIPUAManagerBase.ToRecipient turns a name into a SIP address.
 */
using System.Collections.Concurrent;
using System.Net;
using Ozeki.Common;
using Ozeki.Network;
using Ozeki.VoIP;
using Xunit;

namespace Ozeki.Tests.VoIP
{
    /// <summary>
    /// The register manager's rules against a registrar played by a bare SIP stack, the
    /// account's validation and the address handling of accounts and recipients.
    /// </summary>
    public class PhoneLineRuleTests
    {
        /// <summary>
        /// Copies the headers of the 200 that SipStack.Ok builds for the request, puts them under
        /// the given code and reason with no body, and adds the extra headers.
        /// </summary>
        private static Response Answer(Request request, int code, string reason, params Header[] extra)
        {
            Response response = SipStack.Ok(request);
            response = new Response(new StatusLine(code, reason), response.Headers.ToList(), null);
            foreach (Header header in extra)
            {
                response.AddHeader(header);
            }
            return response;
        }

        /// <summary>
        /// Echoes the first Contact address of the request with an expires parameter; this is how
        /// the fake registrar tells the line how long it granted.
        /// </summary>
        private static Contact ContactOf(Request request, int expires)
        {
            AddrSpec contact = request.GetHeader<Contact>().ContactParam.First().AddrSpec;
            return new Contact(new ContactParam(contact, new List<GenericParam> { new GenericParam("expires", expires.ToString()) }));
        }

        /// <summary>
        /// Reads the request's Expires header as whole seconds.
        /// </summary>
        private static int ExpiresOf(Request request) => int.Parse(((ValueHeader)request.GetHeader(HeaderType.Expires)).Value);

        /// <summary>A line of the composition registering with the stack as its registrar.</summary>
        private static AbstractPhoneLine LineTo(SoftPhoneComposition composition, SipStack registrar, Action<PhoneLineConfiguration> adjust = null)
        {
            // Listen returns the registrar's endpoint, and its port becomes the account's server
            // port.
            PhoneLineConfiguration config = PhoneLineJobTests.Config("alice", "alicepw", registrar.Listen(TransportType.Udp).Port);
            adjust?.Invoke(config);
            return composition.PhoneLineFactory.CreatePhoneLine(config);
        }

        [Fact]
        public void RegisterRetriesWithTheMinExpiresOfA423AndRenewsBeforeTheGrantedExpiryEnds()
        {
            var composition = PhoneLineJobTests.Compose();
            using var registrar = new SipStack();
            // Any request for less than 40 s gets a 423 with a Min-Expires of 40; anything else
            // gets a 200 that grants what was asked. So the line asks for 20, is refused, and asks
            // again for 40.
            registrar.Answer = request => ExpiresOf(request) < 40
                ? Answer(request, 423, "Interval Too Brief", new ValueHeader(HeaderType.MinExpires, "40"))
                : Answer(request, 200, "OK", ContactOf(request, ExpiresOf(request)));
            try
            {
                AbstractPhoneLine line = LineTo(composition, registrar, config =>
                {
                    // 20 s is below the registrar's minimum; RegisterBeforeExpires of 30 is the
                    // time to spare before the grant ends.
                    config.ExpirationTime = 20;
                    config.RegisterBeforeExpires = 30;
                });
                var register = (RegisterManager)((SIPUAC)line.UAInstance).Register;
                // One register "second" lasts 10 ms here, so the 10 s renewal delay takes about
                // 100 ms.
                register.SecondMilliseconds = 10;
                var states = PhoneLineJobTests.States(line);
                line.Register();

                Request first = LayeredSipStack.NextOf(registrar, MethodType.Register);
                Assert.Equal(20, ExpiresOf(first));
                Request retried = LayeredSipStack.NextOf(registrar, MethodType.Register);
                Assert.Equal(40, ExpiresOf(retried));
                Assert.Equal(RegState.RegistrationSucceeded, PhoneLineJobTests.NextState(states).State);
                Assert.Equal(40, line.RegistrationInfo.Expires);
                Assert.Equal(40, line.RegistrationInfo.ServerMinExpires);

                // Granted 40 s with 30 s to spare: renewed after 10 (here 10 x 10 ms), in the same
                // Call-ID with a higher CSeq, the line staying registered.
                Request renewal = LayeredSipStack.NextOf(registrar, MethodType.Register);
                Assert.Equal(first.CallID.Value, renewal.CallID.Value);
                Assert.True(renewal.CSeq.Value > retried.CSeq.Value);
                Assert.Equal(40, ExpiresOf(renewal));
                // The renewal raises no new state event within 300 ms.
                Assert.False(states.TryTake(out _, 300));
                Assert.Equal(RegState.RegistrationSucceeded, line.RegState);
                line.Dispose();
            }
            finally
            {
                composition.Close();
            }
        }

        [Fact]
        public void ReRegisterDelayLeavesTheTimeBeforeExpiryOrHalfOfAShortExpiry()
        {
            // For 3600 s with 30 s to spare, the renewal comes after 3600 − 30 = 3570. When the
            // grant is no longer than the time to spare, it comes after half the grant: 20 gives
            // 10. For 1 the test expects 1, not 0.
            Assert.Equal(3570, RegisterManager.ReRegisterDelay(3600, 30));
            Assert.Equal(10, RegisterManager.ReRegisterDelay(20, 30));
            Assert.Equal(1, RegisterManager.ReRegisterDelay(1, 30));
        }

        [Fact]
        public void AChallengeIsAnsweredOnceThenTheLineFails()
        {
            var composition = PhoneLineJobTests.Compose();
            using var registrar = new SipStack();
            Challenge challenge = new DigestMD5WithoutQopScheme().CreateChallenge("127.0.0.1", "abc123", false);
            // Every REGISTER gets the same 401, including the one that carries credentials.
            registrar.Answer = request => Answer(request, 401, "Unauthorized", new AuthenticateHeader(HeaderType.WWWAuthenticate, challenge));
            try
            {
                AbstractPhoneLine line = LineTo(composition, registrar);
                var states = PhoneLineJobTests.States(line);
                line.Register();

                Request first = LayeredSipStack.NextOf(registrar, MethodType.Register);
                // The first REGISTER goes out without credentials; the second answers the
                // challenge with the account's user and the registrar's nonce, in the same Call-ID
                // with a higher CSeq.
                Assert.Null(first.GetHeader<AuthorizationHeader>());
                Request authorized = LayeredSipStack.NextOf(registrar, MethodType.Register);
                Credentials credentials = authorized.GetHeader<AuthorizationHeader>().Credentials;
                Assert.Equal("alice", credentials.GetResponseItem(DigElementType.Username).Value);
                Assert.Equal("abc123", credentials.GetResponseItem(DigElementType.Nonce).Value);
                Assert.Equal(first.CallID.Value, authorized.CallID.Value);
                Assert.True(authorized.CSeq.Value > first.CSeq.Value);

                RegistrationStateChangedArgs failed = PhoneLineJobTests.NextState(states);
                Assert.Equal(RegState.Error, failed.State);
                Assert.Equal(401, failed.StatusCode);
                Assert.Equal(RegError.AuthenticationError, failed.Error);
                // After the second 401 the line gives up, and no third REGISTER reaches the
                // registrar.
                Assert.True(registrar.NothingArrives());
            }
            finally
            {
                composition.Close();
            }
        }

        [Fact]
        public void AccountRefusesAnEmptyDomainABadPortOrProxyAndTakesThePortWrittenInTheDomain()
        {
            // Refused: an empty domain, port 70000 (above 65535), and a proxy that cannot be
            // parsed.
            Assert.Throws<VoIPException>(() => new SIPAccount(true, "a", "a", "a", "pw", ""));
            Assert.Throws<VoIPException>(() => new SIPAccount(true, "a", "a", "a", "pw", "127.0.0.1", 70000));
            Assert.Throws<VoIPException>(() => new SIPAccount(true, "a", "a", "a", "pw", "127.0.0.1", "bad proxy"));

            // A port written in the domain wins over the port argument: 5070, not 5060.
            var account = new SIPAccount(true, "a", "a", "a", "pw", "127.0.0.1:5070", 5060);
            Assert.Equal("127.0.0.1", account.DomainServerHost);
            Assert.Equal(5070, account.DomainServerPort);
            // An IPv6 host is given back in brackets.
            Assert.Equal("[::1]", new SIPAccount(true, "a", "a", "a", "pw", "::1").DomainServerHost);
        }

        [Fact]
        public void HostPortLeavesOutTheDefaultPortAndTheProxyIsTheOutboundAddress()
        {
            // 5060 is left out for UDP as the default, but written for TLS, whose default port is
            // 5061.
            Assert.Equal("127.0.0.1", new SIPAccount(true, "a", "a", "a", "pw", "127.0.0.1").GetSIPHostPort(TransportType.Udp));
            Assert.Equal("127.0.0.1", new SIPAccount(true, "a", "a", "a", "pw", "127.0.0.1", 5060).GetSIPHostPort(TransportType.Udp));
            Assert.Equal("127.0.0.1:5060", new SIPAccount(true, "a", "a", "a", "pw", "127.0.0.1", 5060).GetSIPHostPort(TransportType.Tls));

            // With a proxy given, the outbound address is the proxy at the UDP default 5060; the
            // domain's 5070 is not used.
            Endpoint proxy = new SIPAccount(true, "a", "a", "a", "pw", "127.0.0.1:5070", "127.0.0.2").GetOutboundAddress(TransportType.Udp);
            Assert.Equal("127.0.0.2", proxy.Address);
            Assert.Equal(5060, proxy.Port);
            // Without a proxy, TLS goes to the domain server on 5061.
            Endpoint server = new SIPAccount(true, "a", "a", "a", "pw", "127.0.0.1").GetOutboundAddress(TransportType.Tls);
            Assert.Equal(5061, server.Port);
        }

        [Fact]
        public void RecipientIsAUserAtTheDomainOrTheAddressGiven()
        {
            // A bare user name gets the default address as it is given, port included.
            SIPAddress bare = SIPUAManagerBase.ToRecipient("bob", "127.0.0.1:5070");
            Assert.Equal("bob", bare.UserName);
            Assert.Equal("127.0.0.1:5070", bare.Address);

            // A user@host:port name keeps its own address in place of the default.
            SIPAddress full = SIPUAManagerBase.ToRecipient("bob@127.0.0.2:5080", "127.0.0.1:5070");
            Assert.Equal("127.0.0.2:5080", full.Address);

            // A SIP URI in angle brackets is parsed into user and host; the default address is not
            // used.
            SIPAddress uri = SIPUAManagerBase.ToRecipient("<sip:bob@127.0.0.2>", "127.0.0.1:5070");
            Assert.Equal("bob", uri.UserName);
            Assert.Equal("127.0.0.2", uri.Host);
        }
    }
}
