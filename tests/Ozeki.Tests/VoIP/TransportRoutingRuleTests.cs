/*
 * Exercises the SIP transport layer's routing and TCP framing over loopback by pairing SipStack
 * instances with raw UdpClient and TcpClient sockets. Each test builds its own stacks and sends an
 * OPTIONS request, either through a stack's layer or as raw bytes from a socket. It then waits on
 * SipStack.Next or on a socket receive, each bounded to five seconds. A stack whose Answer is
 * SipStack.Ok replies to every request with a 200 OK, so response routing is checked from
 * whichever end gets the reply. NothingArrives closes several tests to prove no extra message
 * came, adding half a second each time it succeeds.
 */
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
    /// The routing rules of the transport layer (RFC 3261 section 18, RFC 3581) and its TCP
    /// framing, on 127.0.0.1.
    /// </summary>
    public class TransportRoutingRuleTests
    {
        /// <summary>
        /// Makes the callee listen on a free loopback port of the given type and connects a caller
        /// transport to it; the callee answers every request with 200 OK, and the test owns
        /// disposal of both stacks.
        /// </summary>
        private static (SipStack Caller, SipStack Callee, IPEndPoint Listened, TransportInfo Transport) Pair(TransportType type)
        {
            var caller = new SipStack();
            var callee = new SipStack { Answer = SipStack.Ok };
            IPEndPoint listened = callee.Listen(type);
            TransportInfo transport = caller.Layer.CreateAndConnectTransport("127.0.0.1", type, listened, "127.0.0.1");
            return (caller, callee, listened, transport);
        }

        [Fact]
        public void UdpResponse_GoesToReceivedAddressAndSentByPort_WithoutRport()
        {
            // The Via names an unresolvable .invalid host, no rport and the port of a separate
            // socket, so the 200 OK reaches viaTarget only if it goes to the request's source
            // address with the sent-by port.
            var (caller, callee, listened, transport) = Pair(TransportType.Udp);
            using (caller)
            using (callee)
            using (var viaTarget = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int viaPort = ((IPEndPoint)viaTarget.Client.LocalEndPoint).Port;
                Request request = SipStack.Options(listened, TransportType.Udp, "caller.invalid:" + viaPort);
                request.TransportInfo = transport;
                caller.Layer.TransmitMessage(request);

                callee.Next<Request>();
                // The receive starts after the callee saw the request, but a datagram already
                // queued on the socket is still returned, so this order loses nothing.
                Task<UdpReceiveResult> datagram = viaTarget.ReceiveAsync();
                Assert.True(datagram.Wait(TimeSpan.FromSeconds(5)));
                // The raw datagram is parsed with a fresh parser; the matching Call-ID ties the
                // response to this request.
                var response = (Response)new SIP3261Parser().Parse(Encoding.UTF8.GetString(datagram.Result.Buffer));
                Assert.Equal(request.CallID.Value, response.CallID.Value);
                // The caller's own transport must not also get the response.
                Assert.True(caller.NothingArrives());
            }
        }

        [Fact]
        public void Request_GoesToItsRoute_ThroughANewTransportThatReceivesTheAnswer()
        {
            var (caller, callee, listened, _) = Pair(TransportType.Udp);
            using (caller)
            using (callee)
            using (var elsewhere = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // The message's transport and its Request-URI point elsewhere; its Route names the callee.
                var elsewhereEP = (IPEndPoint)elsewhere.Client.LocalEndPoint;
                TransportInfo transport = caller.Layer.CreateAndConnectTransport("127.0.0.1", TransportType.Udp, elsewhereEP, "127.0.0.1");
                // An empty rport asks the callee to record the source port the request really came
                // from; the sent-by port 9 is never used.
                Request request = SipStack.Options(elsewhereEP, TransportType.Udp, "caller.invalid:9", new ViaParams("rport", null));
                var route = new AddrSpec(AddrSpecType.Sip, null, listened.ToString(), new List<UriParameter> { new UriParameter("lr") }, null);
                request.AddHeader(new Route(new[] { new RouteParam(new NameAddress(null, route), null) }));
                request.TransportInfo = transport;
                caller.Layer.TransmitMessage(request);

                Request received = callee.Next<Request>();
                // The filled-in rport differs from the given transport's port, showing the caller
                // sent through another transport chosen by the Route.
                Assert.NotEqual(transport.LocalEndPoint.Port.ToString(), received.GetFirstVia().FirstViaParam.GetExtensionParam("rport").Value);
                // The 200 OK still comes back to the caller, on the transport that carried the
                // request to the Route target.
                Assert.Equal(request.CallID.Value, caller.Next<Response>().CallID.Value);
                // Nothing was sent to the Request-URI's end point.
                Assert.Equal(0, elsewhere.Available);
            }
        }

        [Fact]
        public void Datagrams_FromNewPeers_ArriveOnce_OnListenedAndOnClientSockets()
        {
            using var stack = new SipStack();
            IPEndPoint listened = stack.Listen(TransportType.Udp);
            // Each peer binds its own ephemeral port, so each is a distinct source for the
            // listened socket.
            var peers = Enumerable.Range(0, 4).Select(_ => new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))).ToList();
            try
            {
                // Peers calling the listened port each become an accepted transport.
                foreach (UdpClient peer in peers)
                {
                    byte[] request = Encoding.UTF8.GetBytes(SipStack.Options(listened, TransportType.Udp, "127.0.0.1:9").SIPStringPart());
                    peer.Send(request, request.Length, listened);
                    // Each request must arrive before the next peer sends, one per peer.
                    stack.Next<Request>();
                }
                // No datagram was delivered a second time.
                Assert.True(stack.NothingArrives());

                // A peer the stack never called sends to the stack's own client socket.
                TransportInfo client = stack.Layer.CreateAndConnectTransport("127.0.0.1", TransportType.Udp, (IPEndPoint)peers[0].Client.LocalEndPoint, "127.0.0.1");
                // The stray request is addressed to the client transport's local end point and
                // sent by peers[1], not by the peer that transport connected to.
                byte[] stray = Encoding.UTF8.GetBytes(SipStack.Options(client.LocalEndPoint, TransportType.Udp, "127.0.0.1:9").SIPStringPart());
                peers[1].Send(stray, stray.Length, client.LocalEndPoint);
                stack.Next<Request>();
            }
            finally
            {
                // Peers are disposed in finally because the list is not covered by a using block.
                peers.ForEach(peer => peer.Dispose());
            }
        }

        [Fact]
        public void Answer_ToAPeerWithoutTransport_GoesOutOnATransportThatReceivesItsNextRequest()
        {
            using var stack = new SipStack { Answer = SipStack.Ok };
            using var called = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            using var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // A peer the stack never called sends to the stack's client socket, so no transport of the layer is its.
            TransportInfo client = stack.Layer.CreateAndConnectTransport("127.0.0.1", TransportType.Udp, (IPEndPoint)called.Client.LocalEndPoint, "127.0.0.1");
            // The Via names the peer's port, so the 200 OK is sent back to that peer.
            string sentBy = "127.0.0.1:" + ((IPEndPoint)peer.Client.LocalEndPoint).Port;
            byte[] request = Encoding.UTF8.GetBytes(SipStack.Options(client.LocalEndPoint, TransportType.Udp, sentBy).SIPStringPart());
            peer.Send(request, request.Length, client.LocalEndPoint);
            stack.Next<Request>();
            // The 200 OK from Answer is awaited on the peer; its source end point is the transport
            // the layer picked for it.
            Task<UdpReceiveResult> answer = peer.ReceiveAsync();
            Assert.True(answer.Wait(TimeSpan.FromSeconds(5)));

            // The next request goes to that source end point, and the test passes only if the
            // stack takes it in there.
            byte[] next = Encoding.UTF8.GetBytes(SipStack.Options(answer.Result.RemoteEndPoint, TransportType.Udp, sentBy).SIPStringPart());
            peer.Send(next, next.Length, answer.Result.RemoteEndPoint);
            stack.Next<Request>();
        }

        [Fact]
        public void Request_OnATransportWhoseRemoteWasCleared_ArrivesFromItsSource()
        {
            using var stack = new SipStack();
            IPEndPoint listened = stack.Listen(TransportType.Udp);
            using var first = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            using var second = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // The same bytes are sent from two peers to the listened port, so the stack gets two
            // requests from two sources.
            byte[] request = Encoding.UTF8.GetBytes(SipStack.Options(listened, TransportType.Udp, "127.0.0.1:9").SIPStringPart());
            first.Send(request, request.Length, listened);
            second.Send(request, request.Length, listened);
            stack.Next<Request>();
            stack.Next<Request>();

            // Moving the first peer's transport onto the second peer is refused and leaves it without a remote.
            var firstEP = (IPEndPoint)first.Client.LocalEndPoint;
            // The TransportInfo picks the first peer's transport by listened port, type and
            // remote; connecting it to the second peer's port must return false.
            Assert.False(stack.Layer.ConnectTransport(new TransportInfo(listened, TransportType.Udp, firstEP), "127.0.0.1", ((IPEndPoint)second.Client.LocalEndPoint).Port));
            first.Send(request, request.Length, listened);

            // Even so, a later datagram from the first peer is reported with that peer's end point
            // as its remote.
            Assert.Equal(firstEP, stack.Next<Request>().TransportInfo.RemoteEndPoint);
        }

        [Fact]
        public void UasInstanceInfo_TakesTheAddressOfTheRequestsContact()
        {
            // Options puts the sent-by string into both the Via and the Contact, while the
            // Request-URI uses port 5060.
            Request request = SipStack.Options(new IPEndPoint(IPAddress.Loopback, 5060), TransportType.Udp, "127.0.0.1:5070");

            SIPAddress contact = SIPUASInstanceInfo.FromRequest(request).Contact;

            Assert.Equal("alice", contact.UserName);
            Assert.Equal(5070, contact.Port);
        }

        [Fact]
        public void CreateServerTransport_IsFalse_WhenTheConnectFails()
        {
            using var stack = new SipStack();
            // The test opens no listener on this port, so the TCP connect is expected to fail and
            // CreateServerTransport to return false.
            var nobody = new IPEndPoint(IPAddress.Loopback, Loopback.FreePort());
            var info = new TransportInfo(new IPEndPoint(IPAddress.Loopback, 0), TransportType.Tcp, nobody);

            Assert.False(stack.Layer.CreateServerTransport(info));
        }

        [Fact]
        public void TcpStream_IsCutIntoMessages_AroundKeepAlivesAndAcrossReads()
        {
            using var callee = new SipStack();
            IPEndPoint listened = callee.Listen(TransportType.Tcp);
            using var client = new TcpClient();
            client.Connect(listened);
            NetworkStream stream = client.GetStream();
            // The TCP type adds transport=tcp to the Request-URI and puts TCP in the Via.
            string first = SipStack.Options(listened, TransportType.Tcp, "127.0.0.1:9").SIPStringPart();
            Request second = SipStack.Options(listened, TransportType.Tcp, "127.0.0.1:9");
            second.AddHeader(new ValueHeader(HeaderType.ContentType, "text/plain"));
            // The body itself holds a blank line, so the framing must use Content-Length rather
            // than the first empty line to find the end of this message.
            second.SetBody("two\r\n\r\nlines");
            string secondText = second.SIPStringPart();

            // Two messages and a keep-alive in one write, then the rest of a third in a later one.
            byte[] together = Encoding.UTF8.GetBytes(first + "\r\n\r\n" + secondText + first.Substring(0, 30));
            // This write carries the first message, a bare CRLFCRLF keep-alive, the second
            // message, and the first 30 characters of another copy of the first.
            stream.Write(together);
            stream.Flush();
            // The pause gives the receiver time to read the first write alone, so the third
            // message is split across two reads.
            Thread.Sleep(200);
            stream.Write(Encoding.UTF8.GetBytes(first.Substring(30)));

            // Messages must come out in send order: first, the one with a body, then the joined
            // third.
            Assert.Equal(MethodType.Options, callee.Next<Request>().RequestLine.Method.Type);
            Request withBody = callee.Next<Request>();
            Assert.Equal(second.CallID.Value, withBody.CallID.Value);
            // The body keeps its inner blank line, showing the message was not cut there.
            Assert.Equal("two\r\n\r\nlines", withBody.Body);
            Assert.Equal(MethodType.Options, callee.Next<Request>().RequestLine.Method.Type);
            // The keep-alive produced no message of its own.
            Assert.True(callee.NothingArrives());
        }
    }
}
