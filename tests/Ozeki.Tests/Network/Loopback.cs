using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Ozeki.Network;
using Xunit;

namespace Ozeki.Tests.Network
{
    /// <summary>
    /// Keeps every test run on this machine: the fixed public addresses of the network code and the
    /// DNS server of SRV lookups point at loopback before any test starts.
    /// </summary>
    internal static class Loopback
    {
        [ModuleInitializer]
        internal static void PointFixedAddressesHere()
        {
            FixedAddresses.IPv4 = "127.0.0.1";
            FixedAddresses.IPv6 = "::1";
            FixedAddresses.StunServer = "127.0.0.1:3478";
            IPEndPointResolver.DNSServerForSrvRequest = IPAddress.Loopback;
        }

        private static readonly HashSet<int> _handedOut = new HashSet<int>();

        /// <summary>
        /// A port nothing listens on at the moment (TCP and UDP), between 10000 and 19999: below the
        /// system's ephemeral ports (sockets bound to port 0 elsewhere can't take it before the test
        /// binds it) and the factories' ranges, and never the same port twice in a run.
        /// </summary>
        internal static int FreePort()
        {
            while (true)
            {
                int port = 10000 + Random.Shared.Next(10000);
                lock (_handedOut)
                {
                    if (_handedOut.Contains(port))
                    {
                        continue;
                    }
                    try
                    {
                        using var tcp = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        tcp.Bind(new IPEndPoint(IPAddress.Loopback, port));
                        using var udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        udp.Bind(new IPEndPoint(IPAddress.Loopback, port));
                    }
                    catch (SocketException)
                    {
                        continue;
                    }
                    _handedOut.Add(port);
                    return port;
                }
            }
        }

        private static int _ranges = Random.Shared.Next(192);

        /// <summary>
        /// The first port of a range of 40 ports for a factory (even, between 25000 and 32679: above
        /// the camera server's default RTP ports, below the system's ephemeral ports); the ranges of
        /// one run don't overlap until 192 have been handed out.
        /// </summary>
        internal static int RangeStart()
        {
            return 25000 + 40 * (Interlocked.Increment(ref _ranges) % 192);
        }

        /// <summary>
        /// True if a UDP socket can bind the loopback port now.
        /// </summary>
        internal static bool UdpPortFree(int port)
        {
            try
            {
                using var udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                udp.Bind(new IPEndPoint(IPAddress.Loopback, port));
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Waits for a task at most five seconds and returns its result.
        /// </summary>
        internal static T Wait<T>(this TaskCompletionSource<T> source)
        {
            Assert.True(source.Task.Wait(TimeSpan.FromSeconds(5)), "Timed out.");
            return source.Task.Result;
        }
    }
}
