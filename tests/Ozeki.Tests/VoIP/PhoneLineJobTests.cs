/*
 * Runs end-to-end tests of phone lines built by SoftPhoneComposition, against a real kamailio
 * registrar, a bare SipStack peer, or plain UDP sockets that read what the line sends. Line events
 * go into BlockingCollections, and the test thread takes them one at a time with a 5 s limit each.
 * The static helpers here (Compose, Config, DirectLine, Registered, States, NextState and Next)
 * are also used by PbxRuleTests and PhoneLineRuleTests. Every test closes its composition in
 * finally, so a failed assert does not leave ports bound.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Ozeki.Network;
using Ozeki.Tests.Network;
using Ozeki.VoIP;
using Xunit;

namespace Ozeki.Tests.VoIP
{
    /// <summary>
    /// Phone lines made through the library's composition: registration with kamailio,
    /// direct-IP lines, instant messages, keep-alive.
    /// </summary>
    public class PhoneLineJobTests
    {
        /// <summary>
        /// T1 is the transaction layer's base SIP timer in milliseconds. The tests lower it (100,
        /// or 20 for the unanswered registrar) so that retransmissions and timeouts finish well
        /// inside the 5 s waits.
        /// </summary>
        internal static SoftPhoneComposition Compose(int t1 = 100)
        {
            int min = Loopback.RangeStart();
            // Each composition gets a block of 40 ports, min to min + 39.
            var composition = new SoftPhoneComposition(min, min + 39);
            composition.TransactionLayer.T1 = t1;
            return composition;
        }

        internal static PhoneLineConfiguration Config(string user, string password, int port, bool register = true)
        {
            return new PhoneLineConfiguration(new SIPAccount(register, user, user, user, password, "127.0.0.1", port));
        }

        /// <summary>A direct-IP line on a free port of 127.0.0.1.</summary>
        internal static AbstractPhoneLine DirectLine(SoftPhoneComposition composition, out int port)
        {
            // port is returned to the caller so another line or peer can send to this line.
            port = Loopback.FreePort();
            return composition.PhoneLineFactory.CreateDirectIPPhoneLine(new DirectIPPhoneLineConfig("127.0.0.1", port));
        }

        /// <summary>A line of the user (password: the name and "pw") registered with the registrar.</summary>
        internal static AbstractPhoneLine Registered(SoftPhoneComposition composition, string user, int registrarPort)
        {
            // The states are subscribed to before Register; otherwise the first events could fire
            // before anyone listens.
            AbstractPhoneLine line = composition.PhoneLineFactory.CreatePhoneLine(Config(user, user + "pw", registrarPort));
            var states = States(line);
            line.Register();
            Assert.Equal(RegState.RegistrationSucceeded, NextState(states).State);
            return line;
        }

        /// <summary>The registration states the line goes through, in order.</summary>
        internal static BlockingCollection<RegistrationStateChangedArgs> States(AbstractPhoneLine line)
        {
            var states = new BlockingCollection<RegistrationStateChangedArgs>();
            // Subscribe before calling Register or Unregister, or the first events may be missed.
            line.RegistrationStateChanged += (s, e) => states.Add(e);
            return states;
        }

        /// <summary>The next state that is not a request on its way.</summary>
        internal static RegistrationStateChangedArgs NextState(BlockingCollection<RegistrationStateChangedArgs> states)
        {
            RegistrationStateChangedArgs state;
            do
            {
                // Each take waits up to 5 s. Requested states are skipped, so the caller sees only
                // the result: success, error or not registered.
                Assert.True(states.TryTake(out state, TimeSpan.FromSeconds(5)), "No registration state came.");
            }
            while (state.State == RegState.RegistrationRequested || state.State == RegState.UnregRequested);
            return state;
        }

        internal static T Next<T>(BlockingCollection<T> items)
        {
            // Fails the test if nothing arrives within 5 s.
            Assert.True(items.TryTake(out T item, TimeSpan.FromSeconds(5)), "Nothing came.");
            return item;
        }

        [Fact]
        public void LineRegistersAfterTheChallengeAndUnregisters()
        {
            using var kamailio = new Kamailio();
            var composition = Compose();
            try
            {
                AbstractPhoneLine line = composition.PhoneLineFactory.CreatePhoneLine(Config("alice", "alicepw", kamailio.Port));
                var states = States(line);
                line.Register();

                // The registrar's digest challenge is answered inside the line, so the first
                // result after the skipped requested states is already the success.
                RegistrationStateChangedArgs registered = NextState(states);
                Assert.Equal(RegState.RegistrationSucceeded, registered.State);
                Assert.Equal(200, registered.StatusCode);
                Assert.Equal(RegState.RegistrationSucceeded, line.RegState);
                Assert.Equal(3600, line.RegistrationInfo.Expires);
                // RemainingExpires counts down from the granted 3600, and the range allows up to
                // 10 s to pass since the registration.
                Assert.InRange(line.RegistrationInfo.RemainingExpires, 3590, 3600);

                Assert.True(line.Unregister());
                Assert.Equal(RegState.NotRegistered, NextState(states).State);
                Assert.False(line.RegistrationInfo.IsRegistered);
            }
            finally
            {
                composition.Close();
            }
        }

        [Fact]
        public void WrongPasswordOrSilentRegistrarEndsInTheErrorState()
        {
            using var kamailio = new Kamailio();
            var composition = Compose(t1: 20);
            try
            {
                AbstractPhoneLine wrong = composition.PhoneLineFactory.CreatePhoneLine(Config("alice", "wrong", kamailio.Port));
                var wrongStates = States(wrong);
                wrong.Register();
                RegistrationStateChangedArgs refused = NextState(wrongStates);
                Assert.Equal(RegState.Error, refused.State);
                Assert.Equal(401, refused.StatusCode);
                Assert.Equal(RegError.AuthenticationError, refused.Error);

                // The socket is bound to a free loopback port and never answers, so the REGISTER
                // runs out its retransmissions and ends in a 408 connection error.
                using var silent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
                AbstractPhoneLine unanswered = composition.PhoneLineFactory.CreatePhoneLine(Config("alice", "alicepw", ((IPEndPoint)silent.Client.LocalEndPoint).Port));
                var unansweredStates = States(unanswered);
                unanswered.Register();
                RegistrationStateChangedArgs timedOut = NextState(unansweredStates);
                Assert.Equal(RegState.Error, timedOut.State);
                Assert.Equal(RegError.ConnectionError, timedOut.Error);
                Assert.Equal(408, timedOut.StatusCode);
            }
            finally
            {
                composition.Close();
            }
        }

        [Fact]
        public void DirectIPLineListensWithoutRegisteringAndAnswersOptions()
        {
            var composition = Compose();
            // The peer is a bare SIP stack; it checks the line's answer on the wire, outside the
            // composition.
            using var peer = new SipStack();
            try
            {
                AbstractPhoneLine line = DirectLine(composition, out int port);
                // A direct-IP line listens on its own endpoint and stays NotRegistered, since
                // there is no registrar.
                Assert.True(line.IsDirectIPLine);
                Assert.Equal(new IPEndPoint(IPAddress.Loopback, port), line.TransportInfo.LocalEndPoint);
                Assert.Equal(RegState.NotRegistered, line.RegState);

                var target = new IPEndPoint(IPAddress.Loopback, port);
                peer.Listen(TransportType.Udp);
                peer.Layer.TransmitMessage(peer.OptionsTo(target));

                Response answer = peer.Next<Response>();
                Assert.Equal(200, answer.StatusLine.StatusCode);
                // The Allow header of the 200 is expected to list MESSAGE and OPTIONS.
                string allow = ((ValueHeader)answer.GetHeader(HeaderType.Allow)).Value;
                Assert.Contains("MESSAGE", allow);
                Assert.Contains("OPTIONS", allow);
            }
            finally
            {
                composition.Close();
            }
        }

        [Fact]
        public void RegisteredLinesExchangeAMessageThroughTheRegistrarAndDirectLinesStraight()
        {
            using var kamailio = new Kamailio();
            var composition = Compose();
            try
            {
                AbstractPhoneLine alice = Registered(composition, "alice", kamailio.Port);
                AbstractPhoneLine bob = Registered(composition, "bob", kamailio.Port);

                var received = new BlockingCollection<InstantMessage>();
                var answers = new BlockingCollection<SIPInstantMessageResult>();
                bob.InstantMessaging.MessageReceived += (s, e) => received.Add(e);
                alice.InstantMessaging.ResponseReceived += (s, e) => answers.Add(e);
                // True only means the message went out; delivery is checked by bob's
                // MessageReceived and by the 200 that comes back to alice.
                Assert.True(alice.InstantMessaging.SendMessage(new InstantMessage("1", "alice", "bob", "Hello Bob", "text/plain")));

                InstantMessage message = Next(received);
                Assert.Equal("Hello Bob", message.Content);
                Assert.Equal("text/plain", message.ContentType);
                // The sender is given as alice's user at the registrar's host, not as the bare
                // name "alice".
                Assert.StartsWith("alice@", message.Sender);
                Assert.Equal(200, Next(answers).StatusCode);

                AbstractPhoneLine directA = DirectLine(composition, out _);
                AbstractPhoneLine directB = DirectLine(composition, out int portB);
                var directReceived = new BlockingCollection<InstantMessage>();
                var directAnswers = new BlockingCollection<SIPInstantMessageResult>();
                directB.InstantMessaging.MessageReceived += (s, e) => directReceived.Add(e);
                directA.InstantMessaging.ResponseReceived += (s, e) => directAnswers.Add(e);
                // The direct message goes straight to host:port; no registrar is involved.
                Assert.True(directA.InstantMessaging.SendDirectIPMessage(new InstantMessage("2", "a", "b", "Hi B"), "127.0.0.1:" + portB));

                Assert.Equal("Hi B", Next(directReceived).Content);
                Assert.Equal(200, Next(directAnswers).StatusCode);
            }
            finally
            {
                composition.Close();
            }
        }

        [Fact]
        public void KeepAliveGoesOutOnItsIntervalInTheModeSet()
        {
            var composition = Compose();
            using var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            try
            {
                // register: false, but the account still points at the silent socket, and that
                // socket is where the keep-alive datagrams arrive.
                PhoneLineConfiguration config = Config("alice", "alicepw", ((IPEndPoint)server.Client.LocalEndPoint).Port, register: false);
                config.KeepAliveMode = KeepAliveMode.OPTIONS;
                AbstractPhoneLine line = composition.PhoneLineFactory.CreatePhoneLine(config);
                var keepAlive = (KeepAliveManager)((SIPUAC)line.UAInstance).KeepAliveManager;
                // A keep-alive "second" is set to 20 ms, so the interval of 6 below means about
                // 120 ms between datagrams.
                keepAlive.SecondMilliseconds = 20;
                Assert.True(keepAlive.SetKeepAliveInterval(6));
                line.Register();

                Assert.StartsWith("OPTIONS sip:127.0.0.1:", Receive(server));
                // OPTIONS datagrams sent before the mode change can still be queued, so they are
                // skipped until the first CRLF keep-alive, "\r\n\r\n", arrives.
                Assert.True(keepAlive.SetKeepAliveMode(KeepAliveMode.CRLF));
                string datagram;
                do
                {
                    datagram = Receive(server);
                }
                while (datagram.StartsWith("OPTIONS"));
                Assert.Equal("\r\n\r\n", datagram);

                // An interval of 0 is refused. 100 is accepted and means 100 × 20 = 2000 ms. The
                // test then waits 200 ms, drains what is queued, and expects no CRLF in the next
                // 1000 ms, which ends before the 2000 ms are up.
                Assert.False(keepAlive.SetKeepAliveInterval(0));
                Assert.True(keepAlive.SetKeepAliveInterval(100));
                Thread.Sleep(200);
                while (server.Available > 0)
                {
                    Receive(server);
                }
                Assert.False(CRLFWithin(server, 1000));
                // Disposing the line before the composition closes ends its keep-alive timer
                // first.
                line.Dispose();
            }
            finally
            {
                composition.Close();
            }
        }

        private static string Receive(UdpClient server)
        {
            // With a 5000 ms receive timeout, Receive throws a SocketException instead of blocking
            // forever when nothing comes.
            server.Client.ReceiveTimeout = 5000;
            IPEndPoint from = null;
            return Encoding.ASCII.GetString(server.Receive(ref from));
        }

        private static bool CRLFWithin(UdpClient server, int ms)
        {
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(ms);
            TimeSpan left;
            while ((left = deadline - DateTime.UtcNow) > TimeSpan.Zero)
            {
                // Poll takes microseconds and returns true once a datagram is waiting. Datagrams
                // other than CRLF are read and dropped, and the loop keeps waiting until the
                // deadline.
                if (server.Client.Poll((int)left.TotalMicroseconds, SelectMode.SelectRead) && Receive(server) == "\r\n\r\n")
                {
                    return true;
                }
            }
            return false;
        }
    }
}
