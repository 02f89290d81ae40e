using System.Collections.Concurrent;
using System.Net;
using System.Text;
using Ozeki.Common;
using Ozeki.Network;
using Xunit;

namespace Ozeki.Tests.Network
{
    /// <summary>
    /// UDP and TCP transports from their factories, and the factory and port registries, all on
    /// 127.0.0.1.
    /// </summary>
    public class TransportJobTests
    {
        [Fact]
        public void UdpFactories_ExchangeDatagrams_CallBackForNewRemote_AndFreeTheirPorts()
        {
            // Both UDP factories draw from the same 40-port block; for example, if the incremented
            // counter is 3, the block is 25000 + 40 * 3 = 25120 through 25159.
            int min = Loopback.RangeStart();
            var proxyFactory = new UDPProxyTransportFactory("127.0.0.1", min, min + 39);
            var realFactory = new UDPRealTransportFactory("127.0.0.1", min, min + 39);

            // The listening side: a proxy port that calls back with a transport per new remote.
            int listenPort = Loopback.FreePort();
            // TrySetResult keeps only the first transport; any later callback is ignored instead
            // of throwing.
            var accepted = new TaskCompletionSource<ITransport>();
            EventHandler<GenericEventArgs<ITransport>> callback = (s, e) => accepted.TrySetResult(e.Item);
            // ListenPort gives true once the proxy factory holds the port and will call back for
            // each new remote.
            Assert.True(proxyFactory.ListenPort(listenPort, callback));

            // The calling side: a real transport on an even port of the range.
            ITransport caller = realFactory.CreateTransport(true);
            Assert.NotNull(caller);
            Assert.InRange(caller.LocalPort, min, min + 39);
            Assert.Equal(0, caller.LocalPort % 2);
            var callerReceived = new TaskCompletionSource<string>();
            // Item2 of the event's item holds the payload bytes; only the first datagram settles
            // the task.
            caller.PacketReceived += (s, e) => callerReceived.TrySetResult(Encoding.UTF8.GetString(e.Item.Item2));
            Assert.True(caller.Connect("127.0.0.1", listenPort));
            caller.Send(new StringPacket("hello"));

            // The first datagram waits in the new transport until someone subscribes.
            ITransport callee = accepted.Wait();
            // The new transport's remote port is the caller's local port, so the callback was
            // raised for this datagram's sender.
            Assert.Equal(caller.LocalPort, callee.RemotePort);
            var calleeReceived = new TaskCompletionSource<string>();
            callee.PacketReceived += (s, e) => calleeReceived.TrySetResult(Encoding.UTF8.GetString(e.Item.Item2));
            // The subscription comes after the datagram arrived; if that datagram had been dropped
            // instead of kept, this wait would time out.
            Assert.Equal("hello", calleeReceived.Wait());
            callee.Send(new StringPacket("world"));
            // The reply goes from the listened port back to the caller's range port, so the pair
            // works in both directions.
            Assert.Equal("world", callerReceived.Wait());

            // A second proxy transport shares nothing with the first and gets another port.
            ITransport other = proxyFactory.CreateTransport(false);
            // CreateTransport(false) must not hand out the listened port again, even though that
            // port is still open.
            Assert.NotEqual(listenPort, other.LocalPort);

            // The listened port frees once its callback is gone and its last transport removed.
            Assert.Equal(UnsubscribePortResult.NotSuccess, proxyFactory.UnsubscribeListenPort(listenPort, (s, e) => { }));
            Assert.Equal(UnsubscribePortResult.Success, proxyFactory.UnsubscribeListenPort(listenPort, callback));
            // Unsubscribing the callback alone keeps the socket, because callee still uses the
            // listened port.
            Assert.False(Loopback.UdpPortFree(listenPort));
            proxyFactory.Remove(callee);
            // Removing the port's last transport releases it.
            Assert.True(Loopback.UdpPortFree(listenPort));
            // Once the port is released the factory no longer knows it, hence NotContains rather
            // than NotSuccess.
            Assert.Equal(UnsubscribePortResult.NotContains, proxyFactory.UnsubscribeListenPort(listenPort, callback));

            // A listened port that never got a transport frees when its callback unsubscribes.
            int idlePort = Loopback.FreePort();
            Assert.True(proxyFactory.ListenPort(idlePort, callback));
            Assert.Equal(UnsubscribePortResult.Success, proxyFactory.UnsubscribeListenPort(idlePort, callback));
            Assert.True(Loopback.UdpPortFree(idlePort));

            // The caller's range port is released by Remove on its own factory.
            realFactory.Remove(caller);
            Assert.True(Loopback.UdpPortFree(caller.LocalPort));
            // Close also releases a transport that was never removed one by one, as other's port
            // shows.
            proxyFactory.Close();
            Assert.True(Loopback.UdpPortFree(other.LocalPort));
        }

        [Fact]
        public void TcpClient_ExchangesData_AndTcpListenerParsesSeveralPacketsPerChunk()
        {
            // The server: a TCPListener that frames packets with a one-byte length.
            var handler = new LengthPrefixedProtocol();
            // The listener is bound to an address and gets its protocol handler before Listen.
            var listener = new TCPListener("127.0.0.1");
            listener.AddProtocol(handler);
            int port = Loopback.FreePort();
            Assert.True(listener.Listen(port));
            // Listening again on a port this listener already holds fails.
            Assert.False(listener.Listen(port));

            int min = Loopback.RangeStart();
            var clientFactory = new DotNetTcpClientFactory("127.0.0.1", min, min + 39);
            ITransport client = clientFactory.CreateTransport(false);
            Assert.InRange(client.LocalPort, min, min + 39);
            // The client's range port is checked first; Connect then opens the connection to the
            // listener.
            Assert.True(client.Connect("127.0.0.1", port));

            // Two packets in one chunk, then one split over two chunks.
            client.Send(new BytePacket(2, (byte)'h', (byte)'i', 3, (byte)'a', (byte)'b', (byte)'c'));
            Assert.Equal("hi", handler.Next());
            Assert.Equal("abc", handler.Next());
            // The length byte 4 announces four characters, but only 'w' follows, so ParsePacket
            // returns null and these two bytes have to wait for more data.
            client.Send(new BytePacket(4, (byte)'w'));
            // The pause makes it likely that the next Send arrives as a separate chunk, so joining
            // partial data is really exercised.
            Thread.Sleep(50);
            client.Send(new BytePacket((byte)'x', (byte)'y', (byte)'z'));
            // "wxyz" shows that the held 4,'w' was joined with the later x,y,z.
            Assert.Equal("wxyz", handler.Next());

            // And the other way: a server-side transport answers the client.
            var server = new TCPTransportFactory("127.0.0.1", min, min + 39);
            int echoPort = Loopback.FreePort();
            var accepted = new TaskCompletionSource<ITransport>();
            Assert.True(server.ListenPort(echoPort, (s, e) => accepted.TrySetResult(e.Item)));
            ITransport second = clientFactory.CreateTransport(false);
            var answer = new TaskCompletionSource<string>();
            second.PacketReceived += (s, e) => answer.TrySetResult(Encoding.UTF8.GetString(e.Item.Item2));
            Assert.True(second.Connect("127.0.0.1", echoPort));
            ITransport serverSide = accepted.Wait();
            // The accepted transport's remote port is the second client's local port.
            Assert.Equal(second.LocalPort, serverSide.RemotePort);
            serverSide.Send(new StringPacket("pong"));
            Assert.Equal("pong", answer.Wait());

            Assert.True(listener.StopListen());
            // The port was listened by the TCPListener, not by server, so server reports
            // NotContains; a null handler gets that answer without an exception.
            Assert.Equal(UnsubscribePortResult.NotContains, server.UnsubscribeListenPort(port, null));
            clientFactory.Remove(client);
            clientFactory.Remove(second);
            server.Close();
        }

        [Fact]
        public void FactoryContainer_And_ListenPortContainer_KeepEntriesByAddressAndType()
        {
            int min = Loopback.RangeStart();
            var container = new TransportFactoryContainer();
            var udp = new UDPProxyTransportFactory("127.0.0.1", min, min + 39);
            var tcp = new TCPTransportFactory("127.0.0.2", min, min + 39);
            Assert.True(container.TryAddFactory(udp, TransportShareMode.Shared));
            // The same factory can't be added twice.
            Assert.False(container.TryAddFactory(udp, TransportShareMode.Shared));
            Assert.True(container.TryAddFactory(tcp, TransportShareMode.Exclusive));

            Assert.Same(udp, container.TryGetFactory("127.0.0.1", TransportType.Udp, TransportShareMode.Shared));
            // The two-argument lookup doesn't find the factory added as Shared, so the share mode
            // is part of the key.
            Assert.Null(container.TryGetFactory("127.0.0.1", TransportType.Udp));
            Assert.Same(tcp, container.TryGetFactory("127.0.0.2", TransportType.TCP));
            // Each address is listed once; the order isn't fixed, hence the sort.
            Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, container.GetLocalAddresses().OrderBy(a => a));

            // With port 0 the test expects a port from the shared UDP factory's range.
            ITransport transport = container.CreateTransport("127.0.0.1", 0, TransportType.Udp, TransportShareMode.Shared);
            Assert.InRange(transport.LocalPort, min, min + 39);
            // RemoveTransport reaches the factory that made the transport, and that factory
            // releases its port.
            container.RemoveTransport(transport);
            Assert.True(Loopback.UdpPortFree(transport.LocalPort));

            // The loopback factory stays; any other one can be removed.
            Assert.False(container.TryRemoveFactory("127.0.0.1", TransportType.Udp));
            Assert.True(container.TryRemoveFactory("127.0.0.2", TransportType.Tcp));
            Assert.False(container.ContainsFactory("127.0.0.2", TransportType.Tcp, TransportShareMode.Exclusive));
            // Reset empties the container completely, including the loopback factory that
            // TryRemoveFactory had kept.
            container.Reset();
            Assert.Empty(container.GetAll());

            // ListenPortContainer keeps duplicates: two adds of UDP 5060 give two entries, each
            // removal takes one, and a third removal fails.
            var ports = new ListenPortContainer();
            ports.TryAddPort("127.0.0.1", 5060, TransportType.Udp);
            ports.TryAddPort("127.0.0.1", 5060, TransportType.Udp);
            ports.TryAddPort("127.0.0.1", 5061, TransportType.Tcp);
            Assert.Equal(new[] { 5060, 5060 }, ports.TryGetListenPorts("127.0.0.1", TransportType.Udp));
            Assert.True(ports.TryRemovePort("127.0.0.1", 5060, TransportType.Udp));
            Assert.True(ports.TryRemovePort("127.0.0.1", 5060, TransportType.Udp));
            Assert.False(ports.TryRemovePort("127.0.0.1", 5060, TransportType.Udp));
            // Only the TCP 5061 entry remains.
            Assert.Single(ports.Collection);
        }

        [Fact]
        public void BandwidthMonitor_ReportsKbitPerSecondEachSecond()
        {
            var counter = new DataCounter();
            var reports = new BlockingCollection<ByteCounterEventArgs>();
            counter.Elapsed += (s, e) => reports.Add(e);
            // 2000 bytes are counted before the monitor takes the counter: 2000 * 8 = 16000 bits
            // in one second is the 16 kbit/s asserted below.
            counter.Add(2000);
            BandwidthMonitor.Instance.AddDataCounter(counter);
            try
            {
                // The report comes from the monitor's own timing; five seconds leave room for
                // several once-a-second reports.
                Assert.True(reports.TryTake(out ByteCounterEventArgs report, TimeSpan.FromSeconds(5)));
                Assert.Equal(16, report.KBitsPerSec);
            }
            finally
            {
                // BandwidthMonitor.Instance is shared by the whole run, so the counter is taken
                // out even when an assert fails.
                BandwidthMonitor.Instance.RemoveDataCounter(counter);
            }
        }

        /// <summary>
        /// Packets of one length byte and that many ASCII characters.
        /// </summary>
        private class LengthPrefixedProtocol : IProtocolHandler
        {
            /// <summary>
            /// Hands each parsed packet from the listener's thread to the test thread, where Next
            /// takes it.
            /// </summary>
            private readonly BlockingCollection<string> _packets = new BlockingCollection<string>();

            /// <summary>
            /// Returns null and leaves remainingLength as the whole buffer until the length byte
            /// and all the characters it announces are there; otherwise it returns one packet and
            /// the count of bytes after it. For example, [2,'h','i',3,'a','b','c'] has 7 bytes,
            /// which is at least 1 + 2, so it gives "hi" with remainingLength = 7 - 1 - 2 = 4.
            /// </summary>
            public object ParsePacket(byte[] buffer, out int remainingLength)
            {
                remainingLength = buffer.Length;
                // The empty check comes first, so buffer[0] is never read from an empty buffer.
                if (buffer.Length == 0 || buffer.Length < 1 + buffer[0])
                {
                    return null;
                }
                remainingLength = buffer.Length - 1 - buffer[0];
                return Encoding.ASCII.GetString(buffer, 1, buffer[0]);
            }

            public void ProcessPacket(object packet)
            {
                _packets.Add((string)packet);
            }

            public string Next()
            {
                Assert.True(_packets.TryTake(out string packet, TimeSpan.FromSeconds(5)), "No packet.");
                return packet;
            }
        }

        /// <summary>
        /// A packet whose Bytes are exactly the given bytes, so one Send can carry part of a packet
        /// or several packets.
        /// </summary>
        private class BytePacket : IPacket
        {
            public BytePacket(params byte[] bytes)
            {
                Bytes = bytes;
            }

            public byte[] Bytes { get; }
        }
    }
}
