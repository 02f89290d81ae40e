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
        public void NextPort_RotatesThroughTheRange_AndSkipsOddPortsWhenEvenIsWanted()
        {
            var any = new PortCounter(10000, 10005);
            Assert.Equal(new[] { 10001, 10002, 10003, 10004, 10005, 10000, 10001 }, Enumerable.Range(0, 7).Select(i => any.Next(false)));

            var even = new PortCounter(10000, 10005);
            Assert.Equal(new[] { 10002, 10004, 10000, 10002 }, Enumerable.Range(0, 4).Select(i => even.Next(true)));

            // A range of one odd port has no even port.
            Assert.Equal(0, new PortCounter(10001, 10001).Next(true));
        }

        [Theory]
        [InlineData(0, "0.0.0.0")]
        [InlineData(8, "255.0.0.0")]
        [InlineData(19, "255.255.224.0")]
        [InlineData(31, "255.255.255.254")]
        [InlineData(32, "255.255.255.255")]
        public void PrefixAndMask_ConvertBothWays(int prefix, string mask)
        {
            Assert.Equal(mask, NetworkAddressHelper.ConvertPrefixToSubnet(prefix));
            Assert.Equal(prefix, NetworkAddressHelper.ConvertSubnetToPrefix(mask));
        }

        [Fact]
        public void Ipv6SubnetCompare_UsesWholeBytesThenTheHighBitsOfTheNext()
        {
            IPAddress a = IPAddress.Parse("2001:db8:0:10::1");
            Assert.True(IPAddressExtensions.IsInSameSubnetIPv6(a, IPAddress.Parse("2001:db8:0:1f::2"), 60));
            Assert.False(IPAddressExtensions.IsInSameSubnetIPv6(a, IPAddress.Parse("2001:db8:0:20::1"), 60));
            Assert.Throws<ArgumentOutOfRangeException>(() => IPAddressExtensions.IsInSameSubnetIPv6(a, a, -1));
        }

        [Theory]
        [InlineData("host.test", "host.test", 7)]
        [InlineData("host.test:5080", "host.test", 5080)]
        [InlineData("[::1]:5081", "::1", 5081)]
        [InlineData("[::1]", "::1", 7)]
        [InlineData("fe80::1", "fe80::1", 7)]
        [InlineData("host.test:bad", "host.test", 7)]
        public void SplitAddress_TakesHostAndPort(string address, string host, int port)
        {
            OzTuple<string, int> split = IPHelper.SplitAddress(address, 7);
            Assert.Equal(host, split.Item1);
            Assert.Equal(port, split.Item2);
        }

        [Fact]
        public void DependencyContainer_ResolvesSingletonsOnceAndLazily_AndFactoriesEveryTime()
        {
            var container = new DependencyContainer();
            int created = 0;
            ITransportFactoryContainer factories = null;
            container.AddDependency<ITransportFactoryContainer>(() => { created++; return factories; }, true);
            container.AddDependency<ListenPortContainer>(() => new ListenPortContainer(), false);
            Assert.Throws<InvalidOperationException>(() => container.Resolve<NetworkChangeHandler>());

            // The singleton's factory runs at the first resolve, so it sees a field set afterwards.
            factories = new TransportFactoryContainer();
            var handler = new NetworkChangeHandler(container);
            Assert.Same(factories, container.Resolve<ITransportFactoryContainer>());
            Assert.Equal(1, created);
            Assert.NotSame(container.Resolve<ListenPortContainer>(), container.Resolve<ListenPortContainer>());
        }

        [Fact]
        public void LogManager_FormatsRegisteredCodes_ForAttachedLoggersAtTheirLevel()
        {
            var sink = new Sink();
            LogManager.RegisterLogMessage(LogLevel.Warning, 19001, "Port {0} busy");
            ILog log = LogManager.GetLogger("Test.Log");
            Logger.Attach(sink, new LogConfig(LogLevel.Warning));
            Logger.Open();
            try
            {
                LogManager.LogWithCode(log, 19001, 5060);
                LogManager.LogWithCode(log, 19002, "unregistered, Debug level");
                Assert.Equal(new[] { "Port 5060 busy" }, sink.Messages);
            }
            finally
            {
                Logger.Detach(sink);
            }
        }

        private class Sink : ILogger
        {
            public List<string> Messages { get; } = new List<string>();

            public void Append(LogEvent logEvent)
            {
                if (logEvent.LoggerName == "Test.Log")
                {
                    Messages.Add(logEvent.Message);
                }
            }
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
