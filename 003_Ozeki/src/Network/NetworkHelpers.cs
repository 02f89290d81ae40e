using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Ozeki.Network
{
    /// <summary>
    /// The fixed public addresses the network code falls back to: the IPv4 and IPv6 targets that
    /// pick the outgoing interface (nothing is sent to them), the DNS server used when the system
    /// names none (IPv4 too), the default STUN server, and the DNS port. A run that must stay on
    /// this machine, such as the tests, points them at it.
    /// </summary>
    public static class FixedAddresses
    {
        /// <summary>The public IPv4 address (local address probe and fallback DNS server).</summary>
        public static string IPv4 { get; set; } = "8.8.8.8";

        /// <summary>The public IPv6 address (local address probe).</summary>
        public static string IPv6 { get; set; } = "2001:4860:4860::8888";

        /// <summary>The default STUN server, as host:port.</summary>
        public static string StunServer { get; set; } = "stun.l.google.com:19302";

        /// <summary>The port DNS requests are sent to.</summary>
        public static int DnsPort { get; set; } = 53;
    }

    /// <summary>
    /// Address text helpers.
    /// </summary>
    public static class IPHelper
    {
        /// <summary>
        /// Splits "host", "host:port", "[v6]", "[v6]:port" or a bare IPv6 address into host and
        /// port; IPv6 hosts come back without brackets, and a missing or bad port gives defaultPort.
        /// </summary>
        public static OzTuple<string, int> SplitAddress(string address, int defaultPort = 0)
        {
            string host = address;
            string port = null;
            if (!string.IsNullOrEmpty(address))
            {
                int close = address.IndexOf(']');
                if (address.StartsWith("[") && close > 0)
                {
                    host = address.Substring(1, close - 1);
                    if (address.Length > close + 1 && address[close + 1] == ':')
                    {
                        port = address.Substring(close + 2);
                    }
                }
                else if (address.IndexOf(':') >= 0 && address.IndexOf(':') == address.LastIndexOf(':'))
                {
                    host = address.Substring(0, address.IndexOf(':'));
                    port = address.Substring(address.IndexOf(':') + 1);
                }
            }
            return new OzTuple<string, int>(host, int.TryParse(port, out int value) ? value : defaultPort);
        }
    }

    /// <summary>
    /// Reads interface settings.
    /// </summary>
    internal static class IPInfoTools
    {
        /// <summary>
        /// The IPv4 mask of the named interface's first IPv4 address; "0.0.0.0" if it has none.
        /// </summary>
        public static string GetIPv4Mask(string interfaceName)
        {
            UnicastIPAddressInformation address = NetworkInterface.GetAllNetworkInterfaces()
                .Where(i => i.Name == interfaceName)
                .SelectMany(i => i.GetIPProperties().UnicastAddresses)
                .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
            return address?.IPv4Mask?.ToString() ?? "0.0.0.0";
        }
    }
}
