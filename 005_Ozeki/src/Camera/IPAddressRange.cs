using System.Net.Sockets;
using System.Net;

namespace Ozeki.Camera
{
    internal class IPAddressRange
    {
        public AddressFamily LowerAddressFamily { get; private set; }

        public AddressFamily UpperAddressFamily { get; private set; }

        /// <summary>
        /// Four bytes for IPv4 or sixteen for IPv6, in the network byte order that GetAddressBytes
        /// returns.
        /// </summary>
        public byte[] LowerBytes { get; private set; }

        public byte[] UpperBytes { get; private set; }

        public IPAddress Lower { get; private set; }

        public IPAddress Upper { get; private set; }

        /// <summary>
        /// Endpoints are not checked for order or matching family, so an IPv6 lower with a null
        /// upper gives byte arrays of 16 and 4 bytes.
        /// </summary>
        public IPAddressRange(IPAddress lower, IPAddress upper)
        {
            this.Lower = lower;
            this.Upper = upper;

            IPAddress alternativeLow, alternativeHigh;
            if (Lower != null)
            {
                LowerAddressFamily = lower.AddressFamily;
                LowerBytes = lower.GetAddressBytes();
            }
            else
            {
                alternativeLow = IPAddress.Parse("0.0.0.1");
                LowerAddressFamily = alternativeLow.AddressFamily;
                LowerBytes = alternativeLow.GetAddressBytes();
            }

            if (Upper != null)
            {
                UpperAddressFamily = upper.AddressFamily;
                UpperBytes = upper.GetAddressBytes();
            }
            else
            {
                alternativeHigh = IPAddress.Parse("255.255.255.255");
                UpperAddressFamily = alternativeHigh.AddressFamily;
                UpperBytes = alternativeHigh.GetAddressBytes();
            }
        }
    }
}
