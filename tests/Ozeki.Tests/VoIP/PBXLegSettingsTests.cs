/*
 * Checks what the PBX's call legs carry between two direct-IP softphone lines and what they take
 * from the PBX's settings. DTMF keys are sent both as SIP INFO and as RFC 2833 events. Codec
 * choices on the configurator decide the codec both phones use, in relay and in P2P mode. The
 * callee sees the caller's extension, and an extension status checker steers routing before
 * anything rings. Each test builds its own Pbx and answered call with PbxJobTests' Connect, and
 * collects events raised on other threads in blocking collections that the test then waits on.
 */
using System.Collections.Concurrent;
using Ozeki.Network;
using Ozeki.VoIP;
using Xunit;
using static Ozeki.Tests.VoIP.CallJobTests;
using static Ozeki.Tests.VoIP.PbxJobTests;
using static Ozeki.Tests.VoIP.PhoneLineJobTests;

namespace Ozeki.Tests.VoIP
{
    /// <summary>
    /// What the PBX's legs take from the phones and the PBX's settings: keys pressed, codecs,
    /// the caller's name, the extension status checker, the listened end points.
    /// </summary>
    public class PBXLegSettingsTests
    {
        [Fact]
        public void KeyPressedOnAPhone_AsInfoOrRfc2833Event_ReachesTheOtherParty()
        {
            using var pbx = new Pbx();
            // Connect returns only once both phones are InCall, so keys can be sent straight away.
            var call = Connect(pbx, pbx.Line("100"), pbx.Line("200"), "200");
            // DtmfReceived fires off the test thread, so keys go into a blocking collection that
            // Next waits on in arrival order.
            var keys = new BlockingCollection<DtmfNamedEvents>();
            call.Callee.DtmfReceived += (s, e) => keys.Add(e.Item);

            // StartDTMFSignal is reached through the concrete PhoneCall type. Its true result only
            // says the signal was started, so the key arriving at the callee is checked
            // separately.
            Assert.True(((PhoneCall)call.Caller).StartDTMFSignal(DtmfNamedEvents.Dtmf5, DtmfSignalingMode.SIPINFO));
            Assert.Equal(DtmfNamedEvents.Dtmf5, Next(keys));
            // A second, different key over the other signalling mode shows that both modes reach
            // the callee, and not just the first key.
            Assert.True(((PhoneCall)call.Caller).StartDTMFSignal(DtmfNamedEvents.Dtmf7, DtmfSignalingMode.RFC2833));
            Assert.Equal(DtmfNamedEvents.Dtmf7, Next(keys));
        }

        /// <summary>
        /// The test runs twice, so the codec rule is shown both when the PBX relays media and when
        /// the phones send it to each other.
        /// </summary>
        [Theory]
        [InlineData(SessionMode.ForceRelay)]
        [InlineData(SessionMode.ForceP2P)]
        public void ConfiguredCodecs_PcmuDisabled_TheCallThroughThePbxIsALaw(SessionMode mode)
        {
            using var pbx = new Pbx(mode);
            // 0 and 8 are the static RTP payload types for PCMU and PCMA. Disabling 0 and enabling
            // 8 leaves A-law as the common choice.
            pbx.Composition.Configurator.DisableCodec(0);
            pbx.Composition.Configurator.EnableCodec(8);
            var call = Connect(pbx, pbx.Line("100"), pbx.Line("200"), "200");

            // Both phones must end on payload 8. In ForceP2P this means the PBX's codec list still
            // shapes what the phones negotiate.
            foreach (var phone in new[] { (PhoneCall)call.Caller, (PhoneCall)call.Callee })
                Assert.Equal(8, phone.Manager.CodecOf(phone.Channel));
        }

        [Fact]
        public void CalleesInvite_NamesTheCallersExtension()
        {
            using var pbx = new Pbx();
            var call = Connect(pbx, pbx.Line("100"), pbx.Line("200"), "200");

            // The callee's view of the other party gives "100" as both user and display name, so
            // the INVITE the PBX sends to 200 carries the caller's extension.
            Assert.Equal("100", call.Callee.OtherParty.UserName);
            Assert.Equal("100", call.Callee.OtherParty.DisplayName);
        }

        /// <summary>
        /// Answers Busy for extension 200 and Available for any other, and counts each question.
        /// Interlocked keeps the count right if the PBX asks from more than one thread.
        /// </summary>
        private sealed class BusyChecker : IExtensionStatusChecker
        {
            public int Asked;
            public ExtensionStatusResult CheckStatus(RouteInfo routeParams)
            {
                Interlocked.Increment(ref Asked);
                return new ExtensionStatusResult(routeParams.Dialed.ExtensionID == "200" ? ExtensionStatus.Busy : ExtensionStatus.Available);
            }
        }

        [Fact]
        public void ExtensionStatusChecker_AskedBeforeRinging_BusyExtensionIsReroutedAsBusy()
        {
            using var pbx = new Pbx();
            AbstractPhoneLine alice = pbx.Line("100");
            AbstractPhoneLine bob = pbx.Line("200");
            AbstractPhoneLine carol = pbx.Line("300");
            bool bobRang = false;
            bob.IncomingCall += (s, e) => bobRang = true;
            var carolCalls = new BlockingCollection<IPhoneCall>();
            carol.IncomingCall += (s, e) => carolCalls.Add(e.Item);
            var checker = new BusyChecker();
            pbx.Composition.CallManagerExtensions.ExtensionStatusChecker = checker;
            // With OnFailureTo, a busy 200 is re-routed once to 300.
            pbx.Composition.CallManager.DialplanProvider = new OnFailureTo("300");

            IPhoneCall call = alice.Dial("200@127.0.0.1:" + pbx.Port);
            call.Start();
            Next(carolCalls);
            // Two questions: one for 200, reported busy, and one for 300, reported available,
            // after which 300 rings.
            Assert.Equal(2, checker.Asked);
            // Bob's line never saw an INVITE, because the checker's Busy answer was acted on
            // before ringing.
            Assert.False(bobRang);
            // The routing history keyed by the caller's call ID records the failed and the
            // re-routed destination in order.
            Assert.Equal(new[] { "200", "300" }, pbx.Composition.CallManager.GetRoutingHistory(call.CallID).Select(d => d.ExtensionID));
        }

        [Fact]
        public void PbxComposition_PublishesTheLinesListenedEndPoint()
        {
            using var pbx = new Pbx();

            Assert.NotNull(pbx.Composition.NetworkChangeHandler);
            // The PBX's own UDP end point on the loopback address is among those the configurator
            // reports as listened.
            Assert.Contains(new Endpoint("127.0.0.1", TransportType.Udp, pbx.Port), pbx.Composition.Configurator.ListenedEndpoints);
        }
    }
}
