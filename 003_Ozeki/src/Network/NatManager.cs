using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Ozeki.Network
{
    /// <summary>
    /// Finds and keeps the public addresses of the local interfaces.
    /// </summary>
    public interface IPublicAddressResolver
    {
        /// <summary>Finds the public address of each local address (it may take long).</summary>
        void QueryPublicAddresses(IEnumerable<string> localAddresses, INatConfiguration natConfig);

        /// <summary>The public address to show to the remote address from the local one.</summary>
        string GetPublicIP(string localAddress, string remoteAddress, INatConfiguration natConfig);
    }

    /// <summary>
    /// Finds the public address of a local address.
    /// </summary>
    public interface INatManager
    {
        /// <summary>The public address, or null when it cannot be found.</summary>
        string GetPublicAddress(string localAddress, INatConfiguration natConfig);
    }

    /// <summary>
    /// Finds public addresses as the NAT configuration says: the static address of a manual
    /// configuration, or the mapped address a STUN server (RFC 5389 Binding request) reports.
    /// </summary>
    public partial class NatManager : INatManager
    {
        private const uint MagicCookie = 0x2112A442;

        /// <summary>Creates the manager.</summary>
        public NatManager(DependencyContainer container)
        {
        }

        /// <summary>How long a STUN answer is waited for, in milliseconds.</summary>
        public int StunTimeout { get; set; } = 2000;

        /// <summary>
        /// The static address (manual), the STUN server's answer (STUN; the configuration's
        /// server, else <see cref="FixedAddresses.StunServer"/>), or null.
        /// </summary>
        public string GetPublicAddress(string localAddress, INatConfiguration natConfig)
        {
            if (natConfig == null || natConfig.TraversalMethodType == NatTraversalMethod.None)
            {
                return null;
            }
            if (natConfig.TraversalMethodType == NatTraversalMethod.Manual)
            {
                return string.IsNullOrEmpty(natConfig.StaticPublicAddress) ? null : natConfig.StaticPublicAddress;
            }
            string server = string.IsNullOrEmpty(natConfig.StunServer?.Address) ? FixedAddresses.StunServer : natConfig.StunServer.Address;
            OzTuple<string, int> hostPort = IPHelper.SplitAddress(server, 3478);
            IPAddress local = IPAddress.Parse(localAddress);
            IPEndPoint remote = IPEndPointResolver.CreateIPEndPoint(hostPort.Item1, hostPort.Item2, local.AddressFamily == AddressFamily.InterNetworkV6);
            return remote == null ? null : QueryStun(local, remote)?.Address.ToString();
        }

        /// <summary>Sends a Binding request from the local address; the mapped end point of the answer, or null.</summary>
        private IPEndPoint QueryStun(IPAddress local, IPEndPoint server)
        {
            var transactionID = new byte[12];
            Random.Shared.NextBytes(transactionID);
            var request = new byte[20];
            request[1] = 0x01;
            WriteUInt32(request, 4, MagicCookie);
            transactionID.CopyTo(request, 8);
            using (var socket = new Socket(local.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
            {
                socket.Bind(new IPEndPoint(local, 0));
                socket.ReceiveTimeout = StunTimeout;
                socket.SendTo(request, server);
                var buffer = new byte[1024];
                try
                {
                    int length = socket.Receive(buffer);
                    return length >= 20 && buffer[0] == 0x01 && buffer[1] == 0x01 && buffer.Skip(8).Take(12).SequenceEqual(transactionID)
                        ? ReadMappedAddress(buffer, length)
                        : null;
                }
                catch (SocketException)
                {
                    return null;
                }
            }
        }

        private static IPEndPoint ReadMappedAddress(byte[] message, int length)
        {
            int offset = 20;
            while (offset + 4 <= length)
            {
                int type = (message[offset] << 8) | message[offset + 1];
                int attributeLength = (message[offset + 2] << 8) | message[offset + 3];
                int value = offset + 4;
                if ((type == 0x0020 || type == 0x0001) && value + 4 <= length)
                {
                    bool xor = type == 0x0020;
                    int port = (message[value + 2] << 8) | message[value + 3];
                    int addressLength = message[value + 1] == 0x02 ? 16 : 4;
                    var address = new byte[addressLength];
                    Array.Copy(message, value + 4, address, 0, addressLength);
                    if (xor)
                    {
                        port ^= (int)(MagicCookie >> 16);
                        for (int i = 0; i < addressLength; i++)
                        {
                            address[i] ^= message[4 + i];
                        }
                    }
                    return new IPEndPoint(new IPAddress(address), port);
                }
                offset = value + ((attributeLength + 3) & ~3);
            }
            return null;
        }

        private static void WriteUInt32(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }
}
