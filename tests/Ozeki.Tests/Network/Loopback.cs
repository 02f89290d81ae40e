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

        /// <summary>
        /// A port nothing listens on at the moment (TCP and UDP).
        /// </summary>
        internal static int FreePort()
        {
            using var tcp = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            tcp.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            int port = ((IPEndPoint)tcp.LocalEndPoint).Port;
            using var udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            udp.Bind(new IPEndPoint(IPAddress.Loopback, port));
            return port;
        }

        /// <summary>
        /// The first port of a range of 40 ports for a factory (even, between 20000 and 30000).
        /// </summary>
        internal static int RangeStart()
        {
            return 20000 + 2 * Random.Shared.Next(5000 - 20);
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
