/*
 * Exercises network helpers on loopback sockets: a TCP client noticing a peer hang-up, the UDP
 * proxy keeping two remotes apart when their end point hashes combine alike, port rotation in a
 * factory range, prefix and mask conversion, IPv6 subnet comparison, address text splitting and
 * DependencyContainer lifetimes. Each factory gets its own 40-port range from Loopback.RangeStart,
 * so factories in tests running in parallel do not share ports. PortCounter subclasses
 * BaseTransportFactory only to reach NextPort.
 */
using System.Net;
using Ozeki.Common;
using Ozeki.Network;
using Xunit;

namespace Ozeki.Tests.Network
{
    /// <summary>
    /// The rules the network jobs rest on: port rotation, subnet arithmetic, address splitting and
    /// the dependency container.
    /// </summary>
    public class NetworkRuleTests
    {
        [Fact]
        public void DotNetTcpClient_Closes_WhenThePeerHangsUp()
        {
            // Port 0 lets the system choose the listening port, which the test reads back from
            // LocalEndpoint.
            var server = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            server.Start();
            // min to min + 39 is exactly the 40 ports RangeStart reserves for one factory.
            int min = Loopback.RangeStart();
            var factory = new DotNetTcpClientFactory("127.0.0.1", min, min + 39);
            ITransport client = factory.CreateTransport(false);
            var closed = new TaskCompletionSource<bool>();
            client.Closed += (s, e) => closed.TrySetResult(true);
            Assert.True(client.Connect("127.0.0.1", ((IPEndPoint)server.LocalEndpoint).Port));

            // Accepting and at once closing the server side is the hang-up; Closed must then fire,
            // and Loopback.Wait fails the test after five seconds.
            server.AcceptSocket().Close();

            Assert.True(closed.Wait());
            server.Stop();
        }

        [Fact]
        public void UdpProxy_CallsBackForEachRemote_WhenTheEndPointHashesOfTwoPairsCombineAlike()
        {
            // 48 * -1521134295 wraps to -2128: remote hashes 48 apart and local hashes 2128 apart
            // combined the two pairs into one number.
            var (remote1, remote2) = PortsWithHashesApart(48, 0x2000);
            // The two searches start at different bases, so the 4096-port windows of the remote
            // pair and the local pair do not overlap.
            var (local1, local2) = PortsWithHashesApart(2128, 0x3000);
            int min = Loopback.RangeStart();
            var factory = new UDPProxyTransportFactory("127.0.0.1", min, min + 39);
            var accepted = new System.Collections.Concurrent.BlockingCollection<ITransport>();
            EventHandler<GenericEventArgs<ITransport>> callback = (s, e) => accepted.Add(e.Item);
            // Both ports share one callback, so transports accepted on either land in the same
            // collection.
            Assert.True(factory.ListenPort(local1, callback));
            Assert.True(factory.ListenPort(local2, callback));
            using var peer1 = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Loopback, remote1));
            using var peer2 = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Loopback, remote2));

            peer1.Send(new byte[] { 1 }, 1, new IPEndPoint(IPAddress.Loopback, local1));
            // Taking the first transport before sending the second fixes the order, so the final
            // check can expect remote1 and then remote2; the second packet must still bring its
            // own callback although the two pairs combine to the same number.
            Assert.True(accepted.TryTake(out ITransport first, 5000));
            peer2.Send(new byte[] { 2 }, 1, new IPEndPoint(IPAddress.Loopback, local2));

            Assert.True(accepted.TryTake(out ITransport second, 5000));
            Assert.Equal(new[] { remote1, remote2 }, new[] { first.RemotePort, second.RemotePort });
            factory.Close();
        }

        [Fact]
        public void NextPort_RotatesThroughTheRange_AndSkipsOddPortsWhenEvenIsWanted()
        {
            var any = new PortCounter(10000, 10005);
            // Going by the expected values, the first call gives min + 1 and after max it wraps to
            // min; wanting even skips odd candidates, giving 10002, 10004, 10000, 10002.
            Assert.Equal(new[] { 10001, 10002, 10003, 10004, 10005, 10000, 10001 }, Enumerable.Range(0, 7).Select(i => any.Next(false)));

            var even = new PortCounter(10000, 10005);
            Assert.Equal(new[] { 10002, 10004, 10000, 10002 }, Enumerable.Range(0, 4).Select(i => even.Next(true)));

            // A range of one odd port has no even port.
            Assert.Equal(0, new PortCounter(10001, 10001).Next(true));
        }

        // A partial octet followed by zero octets, and a full mask (the job test has /25).
        [Theory]
        [InlineData(19, "255.255.224.0")]
        [InlineData(32, "255.255.255.255")]
        public void PrefixAndMask_ConvertBothWays(int prefix, string mask)
        {
            // For 19 the first two octets are full and the third has its top 3 bits set, 11100000
            // = 224; for 32 all four are 255.
            Assert.Equal(mask, NetworkAddressHelper.ConvertPrefixToSubnet(prefix));
            Assert.Equal(prefix, NetworkAddressHelper.ConvertSubnetToPrefix(mask));
        }

        [Fact]
        public void Ipv6SubnetCompare_UsesWholeBytesThenTheHighBitsOfTheNext()
        {
            IPAddress a = IPAddress.Parse("2001:db8:0:10::1");
            // Prefix 60 is seven whole bytes plus the high 4 bits of the eighth; the eighth bytes
            // 0x10 and 0x1f share the high nibble 1, while 0x20 has 2.
            Assert.True(IPAddressExtensions.IsInSameSubnetIPv6(a, IPAddress.Parse("2001:db8:0:1f::2"), 60));
            Assert.False(IPAddressExtensions.IsInSameSubnetIPv6(a, IPAddress.Parse("2001:db8:0:20::1"), 60));
            Assert.Throws<ArgumentOutOfRangeException>(() => IPAddressExtensions.IsInSameSubnetIPv6(a, a, -1));
        }

        [Theory]
        [InlineData("127.0.0.1", "127.0.0.1", 0)]
        [InlineData("127.0.0.1:5080", "127.0.0.1", 5080)]
        [InlineData("[::1]", "::1", 0)]
        [InlineData("fe80::1", "fe80::1", 0)]
        [InlineData("127.0.0.1:bad", "127.0.0.1", 0)]
        public void AddressText_IsSplitIntoHostAndPort(string address, string host, int port)
        {
            // "fe80::1" has colons but no brackets and is read as a whole IPv6 address, and a port
            // that does not parse, as in ":bad", gives port 0 rather than an exception.
            Assert.Equal(new IPEndPoint(IPAddress.Parse(host), port), IPEndPointResolver.CreateIPEndPoint(address));
        }

        [Fact]
        public void DependencyContainer_ResolvesSingletonsOnceAndLazily_AndFactoriesEveryTime()
        {
            var container = new DependencyContainer();
            int created = 0;
            ITransportFactoryContainer factories = null;
            // The true flag makes this a singleton, and created counts how often its factory runs;
            // the false registration below builds a new instance on every resolve.
            container.AddDependency<ITransportFactoryContainer>(() => { created++; return factories; }, true);
            container.AddDependency<ListenPortContainer>(() => new ListenPortContainer(), false);
            // Nothing was registered for NetworkChangeHandler itself, so resolving it throws.
            Assert.Throws<InvalidOperationException>(() => container.Resolve<NetworkChangeHandler>());

            // The singleton's factory runs at the first resolve, so it sees a field set afterwards.
            factories = new TransportFactoryContainer();
            var handler = new NetworkChangeHandler(container);
            // Whatever the handler's constructor resolved, the explicit resolve returns the
            // field's value set after registration and the factory has run once in all.
            Assert.Same(factories, container.Resolve<ITransportFactoryContainer>());
            Assert.Equal(1, created);
            Assert.NotSame(container.Resolve<ListenPortContainer>(), container.Resolve<ListenPortContainer>());
        }

        /// <summary>
        /// Two free loopback ports of the 4096 from the given one whose end point hashes differ by
        /// the given amount (first minus second).
        /// </summary>
        private static (int, int) PortsWithHashesApart(int difference, int from)
        {
            // ToDictionary keys each port by its end point hash and throws if two ports of the
            // window share a hash.
            var ports = Enumerable.Range(from, 4096).ToDictionary(p => new IPEndPoint(IPAddress.Loopback, p).GetHashCode());
            // Pairs each port with the one whose hash is exactly difference lower, then keeps the
            // first pair whose two UDP ports bind now; First throws if no pair qualifies.
            return ports.Where(p => ports.ContainsKey(p.Key - difference))
                .Select(p => (p.Value, ports[p.Key - difference]))
                .First(p => Loopback.UdpPortFree(p.Item1) && Loopback.UdpPortFree(p.Item2));
        }

        /// <summary>
        /// The real port rotation of the transport factories, without sockets.
        /// </summary>
        private class PortCounter : BaseTransportFactory
        {
            public PortCounter(int min, int max) : base("127.0.0.1", min, max)
            {
            }

            public int Next(bool even) => NextPort(even);

            /// <summary>
            /// Every member but the port rotation throws, so a test that reached any of them would
            /// fail at once.
            /// </summary>
            public override IEnumerable<int> ReservedPorts => throw new NotSupportedException();
            public override TransportType TransportType => throw new NotSupportedException();
            public override ITransport CreateTransport(bool evenPort) => throw new NotSupportedException();
            public override ITransport CreateTransport(int localPort) => throw new NotSupportedException();
            public override bool ListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback) => throw new NotSupportedException();
            public override UnsubscribePortResult UnsubscribeListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback) => throw new NotSupportedException();
            public override void Remove(ITransport transport) => throw new NotSupportedException();
            public override void Close() => throw new NotSupportedException();
        }
    }
}
