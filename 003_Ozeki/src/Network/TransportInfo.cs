using System;
using System.Net;

namespace Ozeki.Network
{
    /// <summary>
    /// The key of a transport: local end point, protocol and remote end point. Two infos with the
    /// same three parts are equal (the remote end point may be null for a listening transport).
    /// </summary>
    public class TransportInfo
    {
        /// <summary>The local end point.</summary>
        public IPEndPoint LocalEndPoint { get; private set; }

        /// <summary>The protocol.</summary>
        public TransportType Protocol { get; private set; }

        /// <summary>The remote end point (null when none).</summary>
        public IPEndPoint RemoteEndPoint { get; private set; }

        /// <summary>A number the creator attaches to the key; it takes no part in equality.</summary>
        public int Flags { get; private set; }

        /// <summary>
        /// Creates the key.
        /// </summary>
        public TransportInfo(IPEndPoint localEndPoint, TransportType protocol, IPEndPoint remoteEndPoint, int flags)
        {
            LocalEndPoint = localEndPoint;
            Protocol = protocol;
            RemoteEndPoint = remoteEndPoint;
            Flags = flags;
        }

        /// <summary>
        /// Creates the key.
        /// </summary>
        public TransportInfo(IPEndPoint localEndPoint, TransportType protocol, IPEndPoint remoteEndPoint)
            : this(localEndPoint, protocol, remoteEndPoint, 0)
        {
        }

        /// <summary>
        /// True when local end point, protocol and remote end point are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            TransportInfo other = obj as TransportInfo;
            if (other == null)
            {
                return false;
            }
            return Protocol == other.Protocol && Equals(LocalEndPoint, other.LocalEndPoint) && Equals(RemoteEndPoint, other.RemoteEndPoint);
        }

        /// <summary>
        /// The hash of the three parts.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(LocalEndPoint, Protocol, RemoteEndPoint);
        }

        /// <summary>
        /// "protocol local -> remote".
        /// </summary>
        public override string ToString()
        {
            return Protocol + " " + LocalEndPoint + " -> " + (RemoteEndPoint?.ToString() ?? "*");
        }
    }

    /// <summary>
    /// Helpers of <see cref="TransportType"/>.
    /// </summary>
    public static class TransportTypeEx
    {
        /// <summary>
        /// Reads a transport token ("udp", "TCP", "tls", "sctp", "wss"); null or empty is UDP, an
        /// unknown token the default (unsupported) value.
        /// </summary>
        public static TransportType FromString(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return TransportType.Udp;
            }
            switch (token.Trim().ToLowerInvariant())
            {
                case "udp":
                    return TransportType.Udp;
                case "tcp":
                    return TransportType.Tcp;
                case "tls":
                    return TransportType.Tls;
                case "sctp":
                    return TransportType.Stcp;
                case "wss":
                    return TransportType.Wss;
                default:
                    return default(TransportType);
            }
        }

        /// <summary>
        /// True for the stream protocols (TCP, TLS, SCTP, WSS).
        /// </summary>
        public static bool IsReliable(TransportType transportType)
        {
            return transportType != TransportType.Udp && transportType != default(TransportType);
        }

        /// <summary>
        /// The default SIP port of the protocol: 5061 for TLS, 5060 otherwise.
        /// </summary>
        public static int GetDefaultPort(this TransportType transportType)
        {
            return transportType == TransportType.Tls ? 5061 : 5060;
        }
    }

    /// <summary>
    /// Turns the end points of a <see cref="TransportInfo"/> into <see cref="Endpoint"/>s.
    /// </summary>
    public static class EndpointEx
    {
        /// <summary>The local end point with the protocol; null if the info has none.</summary>
        public static Endpoint LocalToEndpoint(TransportInfo info)
        {
            return ToEndpoint(info?.LocalEndPoint, info);
        }

        /// <summary>The remote end point with the protocol; null if the info has none.</summary>
        public static Endpoint RemoteToEndpoint(TransportInfo info)
        {
            return ToEndpoint(info?.RemoteEndPoint, info);
        }

        private static Endpoint ToEndpoint(IPEndPoint endPoint, TransportInfo info)
        {
            if (endPoint == null)
            {
                return null;
            }
            return new Endpoint(endPoint.Address.ToString(), info.Protocol, endPoint.Port);
        }
    }
}
