/*
 * Drives IPEndPointResolver and SipDomainNameResolver against a small UDP DNS server run inside
 * the test, which takes over queries by writing its own port to the static FixedAddresses.DnsPort.
 * Srv, Name and Label build record data in DNS wire format; DnsStandIn reads each query's name and
 * type, records the name, asks the test's function for answer records and sends them back. Each
 * server sets the shared port and the last test points it at a port with no server, so the tests
 * stay in one class and run one after another.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Ozeki.Network;
using Xunit;

namespace Ozeki.Tests.Network
{
    /// <summary>
    /// Host names resolve through the project's DNS client (SRV, then A/AAAA) against a stand-in DNS
    /// server on 127.0.0.1. One class, so the DNS port setting is never changed by two tests at once.
    /// </summary>
    public class ResolutionTests
    {
        /// <summary>
        /// Record type codes as the DNS standard numbers them.
        /// </summary>
        private const int A = 1, TXT = 16, AAAA = 28, SRV = 33;

        [Fact]
        public void HostName_ResolvesThroughSrvThenAddress_UsesSrvPort_AndIsCached()
        {
            // Literal addresses need no DNS, with or without a port in the text.
            Assert.Equal(new IPEndPoint(IPAddress.Loopback, 5070), IPEndPointResolver.CreateIPEndPoint("127.0.0.1", 5070));
            // A bracketed IPv6 address with a port keeps that port, and no query is made.
            Assert.Equal(new IPEndPoint(IPAddress.IPv6Loopback, 5071), IPEndPointResolver.CreateIPEndPoint("[::1]:5071"));

            using var dns = new DnsStandIn((name, type) =>
                name == "_sip._udp.voip.example.test" && type == SRV ? new[] { Srv(SRV, 10, 0, 5080, Name("pbx.example.test")) }
                : name == "pbx.example.test" && type == A ? new[] { (A, new byte[] { 127, 0, 0, 1 }) }
                : name == "pbx.example.test" && type == AAAA ? new[] { (AAAA, IPAddress.IPv6Loopback.GetAddressBytes()) }
                : Array.Empty<(int, byte[])>());
            // Empties the resolver's cache, so the query counts below start from this server only.
            IPEndPointResolver.FlushDNS();

            Assert.Equal(new IPEndPoint(IPAddress.Loopback, 5080), IPEndPointResolver.CreateIPEndPoint("voip.example.test", 5060, TransportType.Udp));
            // Two queries: the SRV for _sip._udp.voip.example.test, then the A record of its
            // target; the SRV port 5080 replaces the asked 5060.
            Assert.Equal(2, dns.Queries);
            Assert.Equal(new IPEndPoint(IPAddress.Loopback, 5080), IPEndPointResolver.CreateIPEndPoint("voip.example.test", 5060));
            // Asking again without a transport type sends no new query, so the answer comes from
            // the cache.
            Assert.Equal(2, dns.Queries);
            // The true argument asks for IPv6, which gives the target's AAAA address, still with
            // the SRV port.
            Assert.Equal(new IPEndPoint(IPAddress.IPv6Loopback, 5080), IPEndPointResolver.CreateIPEndPoint("voip.example.test", 5060, true));

            // Without SRV records the address comes from the system resolver, with the asked port.
            Assert.Equal(5062, IPEndPointResolver.CreateIPEndPoint("localhost", 5062).Port);
            // A second port for the same name shows the port comes from each call, not from an
            // earlier result.
            Assert.Equal(5064, IPEndPointResolver.CreateIPEndPoint("localhost", 5064).Port);

            // A name without SRV records, or a DNS server that does not answer, gives null.
            Assert.Null(SipDomainNameResolver.GetSipServerAddress("none.example.test", SRVService.Sip, SRVProtocol.UDP, IPAddress.Loopback));
            // A port just checked free has no server behind it, so the query gets no reply and the
            // resolver returns null.
            FixedAddresses.DnsPort = Loopback.FreePort();
            Assert.Null(SipDomainNameResolver.GetSipServerAddress("voip.example.test", SRVService.Sip, SRVProtocol.UDP, IPAddress.Loopback));
        }

        [Fact]
        public void SrvAnswers_AreParsedWithCompression_AndTheLowestPriorityThenWeightWins()
        {
            // Question name "_sips._tcp.example.test" starts at offset 12; "example.test" at 12 + 6 + 5.
            byte[] exampleTest = { 0xC0, 12 + 6 + 5 };
            // The TXT record must be skipped for its type; priority 10 beats 20, and within 10 the
            // lower weight 5 of "light" is chosen over 60, giving light's A address with port
            // 40000.
            using var dns = new DnsStandIn((name, type) =>
                type == SRV ? new[]
                {
                    (TXT, new byte[] { 3, (byte)'a', (byte)'b', (byte)'c' }),
                    Srv(SRV, 20, 0, 5090, Name("far.example.test")),
                    Srv(SRV, 10, 60, 5070, Label("heavy", exampleTest)),
                    Srv(SRV, 10, 5, 40000, Label("light", exampleTest)),
                }
                : name == "light.example.test" && type == A ? new[] { (A, new byte[] { 127, 0, 0, 9 }) }
                : Array.Empty<(int, byte[])>());

            IPEndPoint endPoint = SipDomainNameResolver.GetSipServerAddress("example.test", SRVService.Sips, SRVProtocol.TCP, IPAddress.Loopback);

            Assert.Equal(new IPEndPoint(IPAddress.Parse("127.0.0.9"), 40000), endPoint);
            // Only the SRV query and the winner's A query were sent, and the target name built
            // from a label plus a compression pointer was read as light.example.test.
            Assert.Equal(new[] { "_sips._tcp.example.test", "light.example.test" }, dns.Names);
        }

        [Fact]
        public void SrvPriorityAndWeightAbove32767_SortAfterLowerOnes()
        {
            using var dns = new DnsStandIn((name, type) =>
                type == SRV ? new[]
                {
                    Srv(SRV, 40000, 0, 5090, Name("backup.example.test")),
                    Srv(SRV, 10, 40000, 5070, Name("heavy.example.test")),
                    Srv(SRV, 10, 5, 5080, Name("light.example.test")),
                }
                : type == A ? new[] { (A, new byte[] { 127, 0, 0, 1 }) }
                : Array.Empty<(int, byte[])>());

            // Priority 40000 and weight 40000 must be read as unsigned 16-bit values, so they sort
            // after 10 and 5, and port 5080 of "light" wins.
            Assert.Equal(new IPEndPoint(IPAddress.Loopback, 5080), SipDomainNameResolver.GetSipServerAddress("example.test", SRVService.Sip, SRVProtocol.UDP, IPAddress.Loopback));
        }

        private static (int, byte[]) Srv(int type, int priority, int weight, int port, byte[] target)
        {
            // Priority, weight and port go out as two-byte big-endian values before the target
            // name; port 5080 is 0x13D8, giving bytes 0x13 and 0xD8.
            return (type, new byte[] { (byte)(priority >> 8), (byte)priority, (byte)(weight >> 8), (byte)weight, (byte)(port >> 8), (byte)port }.Concat(target).ToArray());
        }

        private static byte[] Name(string name)
        {
            // Each label gets a length byte and a zero byte ends the name, so "pbx.example.test"
            // becomes 3 pbx 7 example 4 test 0.
            return name.Split('.').SelectMany(l => new[] { (byte)l.Length }.Concat(Encoding.ASCII.GetBytes(l))).Append((byte)0).ToArray();
        }

        private static byte[] Label(string label, byte[] pointer)
        {
            // One length-prefixed label followed by a compression pointer, so "light" plus the
            // pointer to "example.test" reads as light.example.test.
            return new[] { (byte)label.Length }.Concat(Encoding.ASCII.GetBytes(label)).Concat(pointer).ToArray();
        }

        /// <summary>
        /// A stand-in DNS server on 127.0.0.1: it answers each query with the records the test
        /// gives for the asked name and type (the owner name points at the question).
        /// </summary>
        private sealed class DnsStandIn : IDisposable
        {
            /// <summary>
            /// Binding port 0 takes whatever free port the system gives.
            /// </summary>
            private readonly UdpClient _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            private readonly Func<string, int, (int Type, byte[] Data)[]> _records;
            private readonly List<string> _names = new List<string>();

            public DnsStandIn(Func<string, int, (int, byte[])[]> records)
            {
                _records = records;
                // Points the static DNS port at this server; every later query goes here until
                // something else sets it.
                FixedAddresses.DnsPort = ((IPEndPoint)_udp.Client.LocalEndPoint).Port;
                // Serve runs unawaited and ends when Dispose closes the socket.
                _ = Serve();
            }

            public int Queries
            {
                get { lock (_names) return _names.Count; }
            }

            public string[] Names
            {
                get { lock (_names) return _names.ToArray(); }
            }

            private async Task Serve()
            {
                try
                {
                    while (true)
                    {
                        UdpReceiveResult query = await _udp.ReceiveAsync();
                        byte[] q = query.Buffer;
                        // The question name starts after the 12-byte header; the loop reads
                        // length-prefixed labels until the zero byte, so a compressed name in the
                        // query would not be read.
                        int end = 12;
                        var labels = new List<string>();
                        while (q[end] != 0)
                        {
                            labels.Add(Encoding.ASCII.GetString(q, end + 1, q[end]));
                            end += q[end] + 1;
                        }
                        string name = string.Join(".", labels);
                        // The query type is the two big-endian bytes after that zero byte.
                        int type = q[end + 1] << 8 | q[end + 2];
                        lock (_names) _names.Add(name);
                        var answers = _records(name, type);
                        // Copies the query's two-byte ID, gives one question and answers.Length
                        // answers, and the answer count is held in one byte.
                        var response = new List<byte> { q[0], q[1], 0x81, 0x80, 0, 1, 0, (byte)answers.Length, 0, 0, 0, 0 };
                        // Copies the question back from offset 12: name, zero byte, type and
                        // class, which is end + 5 - 12 bytes.
                        response.AddRange(q.Skip(12).Take(end + 5 - 12));
                        foreach (var (answerType, data) in answers)
                        {
                            // Each answer's owner is a compression pointer to offset 12, the
                            // question name, followed by the type, class 1, a TTL of 60 seconds
                            // and a two-byte data length.
                            response.AddRange(new byte[] { 0xC0, 12, 0, (byte)answerType, 0, 1, 0, 0, 0, 60, (byte)(data.Length >> 8), (byte)data.Length });
                            response.AddRange(data);
                        }
                        await _udp.SendAsync(response.ToArray(), response.Count, query.RemoteEndPoint);
                    }
                }
                catch (Exception)
                {
                    // Disposed.
                }
            }

            public void Dispose()
            {
                // Closing the socket makes the pending ReceiveAsync throw, which ends Serve
                // through its catch.
                _udp.Dispose();
            }
        }
    }
}
