using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// The transport protocols. UDP and TCP are also spelled in capitals; those spellings are the
    /// same values. The default (0) is no supported protocol.
    /// </summary>
    public enum TransportType
    {
        /// <summary>UDP.</summary>
        Udp = 1,
        /// <summary>TCP.</summary>
        Tcp = 2,
        /// <summary>TLS over TCP.</summary>
        Tls = 3,
        /// <summary>SCTP.</summary>
        Stcp = 4,
        /// <summary>Secure WebSocket.</summary>
        Wss = 5,
        /// <summary>TCP that only accepts connections.</summary>
        TcpPassive = 6,
        /// <summary>UDP (alternate spelling).</summary>
        UDP = Udp,
        /// <summary>TCP (alternate spelling).</summary>
        TCP = Tcp,
    }

    /// <summary>
    /// Whether a transport owns its socket or shares it with other transports.
    /// </summary>
    public enum TransportShareMode
    {
        /// <summary>One socket per transport.</summary>
        Exclusive,
        /// <summary>One socket shared by several transports.</summary>
        Shared,
    }

    /// <summary>
    /// The outcome of stopping to listen on a port. IsClosed and CannotClosed are other spellings
    /// of Success and NotContains.
    /// </summary>
    public enum UnsubscribePortResult
    {
        /// <summary>The listening stopped.</summary>
        Success,
        /// <summary>The listening could not be stopped (e.g. another callback holds it).</summary>
        NotSuccess,
        /// <summary>The port was not listened on.</summary>
        NotContains,
        /// <summary>An error occurred.</summary>
        Error,
        /// <summary>The listening stopped (alternate spelling).</summary>
        IsClosed = Success,
        /// <summary>The port was not listened on (alternate spelling).</summary>
        CannotClosed = NotContains,
    }

    /// <summary>
    /// A packet that can be sent through a transport.
    /// </summary>
    public interface IPacket
    {
        /// <summary>The bytes to send.</summary>
        byte[] Bytes { get; }
    }

    /// <summary>
    /// A network transport: a socket towards one remote end point.
    /// </summary>
    public interface ITransport
    {
        /// <summary>The address family of the local end point.</summary>
        AddressFamily AddressFamily { get; }

        /// <summary>The remote address.</summary>
        string RemoteAddress { get; }

        /// <summary>The remote port.</summary>
        int RemotePort { get; }

        /// <summary>The local address.</summary>
        string LocalAddress { get; }

        /// <summary>The local port.</summary>
        int LocalPort { get; }

        /// <summary>The protocol of the transport.</summary>
        TransportType Protocol { get; }

        /// <summary>True while connected to the remote end point.</summary>
        bool IsConnected { get; }

        /// <summary>A handler the owner keeps with the transport for its received packets.</summary>
        EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketHandler { get; set; }

        /// <summary>Raised with the sender and the bytes of each received packet.</summary>
        event EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketReceived;

        /// <summary>Raised when the transport is closed.</summary>
        event EventHandler<EventArgs> Closed;

        /// <summary>
        /// Sends a packet to the remote end point (or to the one given, where the transport allows).
        /// </summary>
        void Send(IPacket packet, IPEndPoint remoteEP = null);

        /// <summary>
        /// Connects to a remote host; true on success.
        /// </summary>
        bool Connect(string host, int port);
    }

    /// <summary>
    /// Creates transports on one local address from a port range, and listens on ports.
    /// </summary>
    public interface ITransportFactory
    {
        /// <summary>The lowest port of the range.</summary>
        int MinPort { get; set; }

        /// <summary>The highest port of the range.</summary>
        int MaxPort { get; set; }

        /// <summary>The local address of the transports.</summary>
        string LocalAddress { get; }

        /// <summary>The protocol of the transports.</summary>
        TransportType TransportType { get; }

        /// <summary>
        /// Creates a transport on a free port of the range (an even one if preferred); null if none.
        /// </summary>
        ITransport CreateTransport(bool preferEvenPort);

        /// <summary>
        /// Creates a transport on the given local port; null if it cannot be had.
        /// </summary>
        ITransport CreateTransport(int localPort);

        /// <summary>
        /// Listens on a port and calls back with a transport for each new remote end point.
        /// </summary>
        bool ListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback);

        /// <summary>
        /// Stops the listening that callback started on the port.
        /// </summary>
        UnsubscribePortResult UnsubscribeListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback);

        /// <summary>
        /// Removes and closes a transport made by this factory.
        /// </summary>
        void Remove(ITransport transport);

        /// <summary>
        /// Closes the sockets of the factory.
        /// </summary>
        void Close();
    }

    /// <summary>
    /// Keeps transport factories by local address, protocol and share mode.
    /// </summary>
    public interface ITransportFactoryContainer
    {
        /// <summary>Adds a factory under its address and protocol with the share mode.</summary>
        bool TryAddFactory(ITransportFactory transportFactory, TransportShareMode shareMode);

        /// <summary>Removes (and closes) the factories of both share modes.</summary>
        bool TryRemoveFactory(string localAddress, TransportType transportType);

        /// <summary>Returns the factories of a protocol.</summary>
        IEnumerable<ITransportFactory> TryGetFactories(TransportType transportType);

        /// <summary>Returns every factory.</summary>
        IEnumerable<ITransportFactory> GetAll();

        /// <summary>Returns the factory of the key, or null.</summary>
        ITransportFactory TryGetFactory(string localAddress, TransportType transportType, TransportShareMode mode = TransportShareMode.Exclusive);

        /// <summary>True if a factory has the key.</summary>
        bool ContainsFactory(string localAddress, TransportType transportType, TransportShareMode mode);

        /// <summary>Returns the local addresses of the factories.</summary>
        List<string> GetLocalAddresses();

        /// <summary>Closes every factory and empties the container.</summary>
        void Reset();

        /// <summary>Creates a transport on any free port through the factory of the key.</summary>
        ITransport CreateTransport(string localAddress, TransportType protocol, TransportShareMode mode = TransportShareMode.Exclusive);

        /// <summary>Creates a transport on a port (any free one if 0) through the factory of the key.</summary>
        ITransport CreateTransport(string localAddress, int port, TransportType protocol, TransportShareMode mode);

        /// <summary>Removes a transport through the factory that made it.</summary>
        void RemoveTransport(ITransport transport);
    }

    /// <summary>
    /// A change of a shared-socket transport's remote end point. A handler refuses the change by
    /// setting Result to false.
    /// </summary>
    public class ConnectionInformation
    {
        /// <summary>The remote end point before the change (null if none).</summary>
        public IPEndPoint OldEndPoint { get; private set; }

        /// <summary>The new remote end point.</summary>
        public IPEndPoint NewEndPoint { get; private set; }

        /// <summary>Whether the change is accepted; true unless a handler refuses it.</summary>
        public bool Result { get; set; }

        /// <summary>
        /// Creates the change record, accepted by default.
        /// </summary>
        public ConnectionInformation(IPEndPoint oldEndPoint, IPEndPoint newEndPoint)
        {
            OldEndPoint = oldEndPoint;
            NewEndPoint = newEndPoint;
            Result = true;
        }
    }

    /// <summary>
    /// The platform's notifications of network changes.
    /// </summary>
    public interface INetworkChange
    {
        /// <summary>Raised when the network becomes available or unavailable.</summary>
        event EventHandler NetworkAvailabilityChanged;

        /// <summary>Raised when a local address changes.</summary>
        event EventHandler NetworkAddressChanged;
    }

    /// <summary>
    /// The local addresses that appeared and disappeared.
    /// </summary>
    public class NetworkAddressChangedEventArgs : EventArgs
    {
        /// <summary>The new addresses.</summary>
        public IEnumerable<string> NewAddresses { get; private set; }

        /// <summary>The removed addresses.</summary>
        public IEnumerable<string> RemovedAddresses { get; private set; }

        /// <summary>
        /// Creates the event data.
        /// </summary>
        public NetworkAddressChangedEventArgs(IEnumerable<string> newAddresses, IEnumerable<string> removedAddresses)
        {
            NewAddresses = newAddresses;
            RemovedAddresses = removedAddresses;
        }
    }

    /// <summary>
    /// A TCP peer of a <see cref="TCPListener"/>.
    /// </summary>
    public interface ITCPClient
    {
        /// <summary>The remote address.</summary>
        string RemoteAddress { get; }

        /// <summary>The remote port.</summary>
        int RemotePort { get; }

        /// <summary>Raised once when the connection is closed.</summary>
        event EventHandler Disconnected;
    }

    /// <summary>
    /// Cuts packets of one protocol out of a TCP byte stream and processes them.
    /// </summary>
    public interface IProtocolHandler
    {
        /// <summary>
        /// Parses the first packet of the buffer; null if no whole packet is there yet.
        /// </summary>
        /// <param name="buffer">The unprocessed bytes.</param>
        /// <param name="remainingLength">The number of bytes left after the packet.</param>
        object ParsePacket(byte[] buffer, out int remainingLength);

        /// <summary>
        /// Processes a packet that ParsePacket returned.
        /// </summary>
        void ProcessPacket(object packet);
    }
}
