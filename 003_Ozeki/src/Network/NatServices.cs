using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// Finds the public address of a local address by the NAT settings.
    /// </summary>
    public interface INatManager
    {
        /// <summary>
        /// The public address of the local address, or null when it cannot be found.
        /// </summary>
        string GetPublicAddress(string localAddress, INatConfiguration natConfig);
    }

    /// <summary>
    /// Queries and keeps the public addresses of the local addresses.
    /// </summary>
    public interface IPublicAddressResolver
    {
        /// <summary>Queries the public addresses of the local addresses.</summary>
        void QueryPublicAddresses(IEnumerable<string> localAddresses, INatConfiguration natConfig);

        /// <summary>The public address for signalling between the two addresses.</summary>
        string GetPublicIP(string localAddress, string remoteAddress, INatConfiguration natConfig);
    }

    /// <summary>
    /// The NAT side a stack's transport factories share (see <see cref="NatTransportContainer"/>).
    /// </summary>
    public interface INatTransportFactory
    {
    }

    /// <summary>
    /// Creates the senders of NAT requests for a stack; registered with the NAT manager, nothing
    /// asks it for a sender yet (the manager sends its STUN request itself).
    /// </summary>
    public class NatRequestSenderFactory
    {
        /// <summary>
        /// Creates the factory of the stack whose dependencies the container holds.
        /// </summary>
        public NatRequestSenderFactory(DependencyContainer container)
        {
        }
    }

    /// <summary>
    /// Creates the NAT traversal methods of a stack; registered with the NAT manager, nothing asks
    /// it for a method yet (the manager follows the configured method itself).
    /// </summary>
    public class TraversalMethodFactory
    {
        /// <summary>
        /// Creates the factory of the stack whose dependencies the container holds.
        /// </summary>
        public TraversalMethodFactory(DependencyContainer container)
        {
        }
    }

    public partial class NatManager : INatManager
    {
        private const int StunTimeoutMilliseconds = 1000;

        /// <summary>
        /// Creates the NAT manager of a stack.
        /// </summary>
        public NatManager(DependencyContainer container)
        {
        }

        /// <summary>
        /// No traversal: the local address; manual: the static public address; STUN: the mapped
        /// address a STUN server (RFC 5389 Binding) sees for the local address (null when it does
        /// not answer in a second).
        /// </summary>
        public string GetPublicAddress(string localAddress, INatConfiguration natConfig)
        {
            if (natConfig == null || natConfig.TraversalMethodType == NatTraversalMethod.None)
            {
                return localAddress;
            }
            if (natConfig.TraversalMethodType == NatTraversalMethod.Manual)
            {
                return string.IsNullOrEmpty(natConfig.StaticPublicAddress) ? null : natConfig.StaticPublicAddress;
            }
            string server = natConfig.StunServer?.Address;
            int colon = server == null ? -1 : server.LastIndexOf(':');
            if (colon < 0 || !int.TryParse(server.Substring(colon + 1), out int port))
            {
                return null;
            }
            IPEndPoint stun = IPEndPointResolver.CreateIPEndPoint(server.Substring(0, colon), port);
            return stun == null ? null : QueryStun(localAddress, stun);
        }

        private static string QueryStun(string localAddress, IPEndPoint server)
        {
            byte[] request = new byte[20];
            request[1] = 0x01;
            BitConverter.TryWriteBytes(request.AsSpan(4), IPAddress.HostToNetworkOrder(0x2112A442));
            Random.Shared.NextBytes(request.AsSpan(8, 12));
            try
            {
                using Socket socket = new Socket(server.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                socket.Bind(new IPEndPoint(IPAddress.Parse(localAddress), 0));
                socket.ReceiveTimeout = StunTimeoutMilliseconds;
                socket.SendTo(request, server);
                byte[] answer = new byte[512];
                int length = socket.Receive(answer);
                // A Binding success answer of the transaction: attributes follow the 20-byte header.
                if (length < 20 || answer[0] != 0x01 || answer[1] != 0x01 || !answer.AsSpan(4, 16).SequenceEqual(request.AsSpan(4, 16)))
                {
                    return null;
                }
                for (int at = 20; at + 12 <= length;)
                {
                    int type = answer[at] << 8 | answer[at + 1];
                    int size = answer[at + 2] << 8 | answer[at + 3];
                    // XOR-MAPPED-ADDRESS (IPv4) is xored with the magic cookie; MAPPED-ADDRESS is plain.
                    if ((type == 0x0020 || type == 0x0001) && answer[at + 5] == 0x01)
                    {
                        byte[] address = answer.AsSpan(at + 8, 4).ToArray();
                        for (int i = 0; i < 4 && type == 0x0020; i++)
                        {
                            address[i] ^= request[4 + i];
                        }
                        return new IPAddress(address).ToString();
                    }
                    at += 4 + (size + 3) / 4 * 4;
                }
            }
            catch (SocketException)
            {
            }
            return null;
        }
    }
}
