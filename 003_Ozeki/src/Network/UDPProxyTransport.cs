using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    ///     This class represents a proxy UDP transport instance.
    /// </summary>
    /// <remarks>
    ///     Unlike UDPTransport, UDPProxyTransport does not really bind to the specified port.
    ///     This class is mostly used by UDPProxyTransportFactory.
    ///     Since the socket is bound to a fixed port, it can't be used by multiple producers.
    ///     The solution is to use a single socket and multiple UDPProxyTransport instances.
    ///
    ///     <pre>
    ///         In producer (before sending out packets):
    ///         {
    ///             UDPTransport transport = (UDPTransport)TransportFactory.Instance.CreateTransport(Name, TransportType.Udp,
    ///             null,
    ///             0,
    ///             230001,
    ///             TransportShareMode.Exclusive,
    ///             BufferSize);
    ///             transport.Bind();
    ///             transport.Connect(RemoteIpAddress, RemotePort);
    ///         }
    ///
    ///         In producer (when sending out packets):
    ///         {
    ///             byte[] data = new byte[2];
    ///             transport.Send(data);
    ///         }
    ///
    ///         In consumer:
    ///         {
    ///             UDPTransport listenerTransport =
    ///             (UDPTransport)
    ///             TransportFactory.Instance.CreateTransport(Name,
    ///             TransportType.Udp, null,
    ///             0,
    ///             230001,
    ///             TransportShareMode.Shared,
    ///             BufferSize);
    ///             listenerTransport.Bind();
    ///             listenerTransport.PacketReceived +=transport_PacketReceived; // Register
    ///         }
    ///
    ///         void transport_PacketReceived(object sender, GenericEventArgs&lt;OzTuple&lt;IPEndPoint, byte[]&gt;&gt; e)
    ///         {
    ///             // Do something with the data, e.g. start rtp stack
    ///         }
    ///     </pre>
    /// </remarks>
    internal class UDPProxyTransport : ITransport
    {
        /// <summary>
        ///     Logger member
        /// </summary>
        private ILog _logger;

        /// <summary>
        ///     Object to manage send SocketEventArgs
        /// </summary>
        private SocketEventArgsPool _eventArgsPool;

        /// <summary>
        ///     Received packets not handled
        /// </summary>
        private ConcurrentQueue<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> _receivedPackets;

        private int _closed;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="localEndPoint">Local end point</param>
        /// <param name="remoteEndPoint">Remote end point</param>
        /// <param name="socket">Socket</param>
        public UDPProxyTransport(IPEndPoint localEndPoint, IPEndPoint remoteEndPoint, Socket socket)
        {
            // Send arguments come from this pool and must always be returned to it, either in
            // SendCompleted or in the catch block of Send.
            _eventArgsPool = new SocketEventArgsPool(SendCompleted, 8192, 100, 0);
            _receivedPackets = new ConcurrentQueue<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>>();
            LocalEndPoint = localEndPoint;
            LocalAddress = localEndPoint.Address.ToString();
            LocalPort = localEndPoint.Port;
            RemoteEndPoint = remoteEndPoint;
            if (remoteEndPoint != null)
            {
                RemoteAddress = remoteEndPoint.Address.ToString();
                RemotePort = remoteEndPoint.Port;
                RemoteEndPoint = remoteEndPoint;
            }
            Socket = socket;
            _logger = LogManager.GetLogger("Network.UDP.Transport." + localEndPoint.ToString().Replace('.', '_'));
            LogManager.LogWithCode(_logger, 10000, "UDP");

        }

        /// <summary>
        ///     Local endpoint of the transport. The UDP socket is bound to this endpoint.
        /// </summary>
        public IPEndPoint LocalEndPoint { get; private set; }

        public Socket Socket { get; private set; }

        public event EventHandler<GenericEventArgs<ConnectionInformation>> ConnectionChanged;

        public IPEndPoint RemoteEndPoint { get; private set; }

        public EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketHandler { get; set; }

        /// <summary>
        /// This method should be called when a packet has been received.
        /// </summary>
        /// <param name="endPoint">Sender EndPoint (IPEndPoint)</param>
        /// <param name="buffer">Received packet.</param>
        public void OnDataReceived(EndPoint endPoint, byte[] buffer)
        {
            // A null sender or buffer is dropped silently, neither delivered nor queued.
            if (endPoint == null ||
                buffer == null)
                return;

            if (Logger.Opened && LoggerEx.NetworkTraceLevelEnabled())
            {
                LogManager.LogWithCode(_logger, 10011, Convert.ToBase64String(buffer));
            }

            GenericEventArgs<OzTuple<IPEndPoint, byte[]>> newPacket = new GenericEventArgs<OzTuple<IPEndPoint, byte[]>>(new OzTuple<IPEndPoint, byte[]>((IPEndPoint)endPoint, buffer));
            // The handler is copied first so that a concurrent unsubscribe cannot null it between
            // the check and the invoke.
            EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> packetReceivedLocal = packetReceived;
            if (packetReceivedLocal != null)
                packetReceivedLocal.Invoke(this,
                    newPacket);
            else
            {
                // Packets that arrive before anyone subscribes are kept here, capped at 100; once
                // the queue is full, newer packets are dropped, not older ones.
                if (_receivedPackets.Count < 100)
                    _receivedPackets.Enqueue(newPacket);
            }
        }

        #region ITransport members

        /// <summary>
        /// Returns the address family of the <see cref="LocalEndPoint"/>
        /// </summary>
        public AddressFamily AddressFamily => LocalEndPoint.AddressFamily;

        public string RemoteAddress { get; private set; }

        public string LocalAddress { get; private set; }

        public int LocalPort { get; private set; }

        public int RemotePort { get; private set; }

        public bool IsConnected { get; private set; }

        public TransportShareMode ShareMode => TransportShareMode.Shared;

        /// <summary>
        /// Sends a packet.
        /// </summary>
        /// <param name="packet">Packet to send.</param>
        /// <param name="remoteEP">Remote endpoint receiving the packet.</param>
        public void Send(IPacket packet, IPEndPoint remoteEP = null)
        {
            // After Close this transport no longer sends, but the shared socket itself is left
            // open.
            if (_closed == 1)
            {
                LogManager.LogWithCode(_logger, 10005);
                return;
            }

            // Sending is refused while no remote endpoint is set, even if remoteEP is given.
            if (RemoteEndPoint == null)
            {
                LogManager.LogWithCode(_logger, 10004);
                return;
            }
            remoteEP = remoteEP ?? RemoteEndPoint;
            var packetBuffer = packet.Bytes;
            var sendArgs = _eventArgsPool.CreateSendSocketEventArgs(packetBuffer, remoteEP);
            if (Logger.Opened && LoggerEx.NetworkTraceLevelEnabled())
                LogManager.LogWithCode(_logger, 10008, Convert.ToBase64String(packetBuffer));
            try
            {
                // SendToAsync returns false when it finished synchronously; the completion
                // callback is not raised then, so SendCompleted must run here or the pooled
                // arguments would never be returned.
                if (!Socket.SendToAsync(sendArgs))
                    SendCompleted(Socket, sendArgs);
            }
            catch (Exception ex)
            {
                // When SendToAsync throws, no completion will follow, so the arguments go back to
                // the pool here.
                _eventArgsPool.RemoveSendSocketEventArgs(sendArgs, true);
                LogManager.LogWithCode(_logger, 10112, ex.Message);
            }

        }

        /// <summary>
        /// Called when packet is sent.
        /// </summary>
        /// <param name="sender">Object sender of the event</param>
        /// <param name="e">SocketAsyncEventArgs which represents the operation.</param>
        private void SendCompleted(object sender, SocketAsyncEventArgs e)
        {
            // The pool callback may receive operations other than SendTo; only sends are released
            // here.
            if (e.LastOperation != SocketAsyncOperation.SendTo)
                return;

            if (e.SocketError != SocketError.Success)
            {
                LogManager.LogWithCode(_logger, 10009, e.BytesTransferred, e.SocketError);
            }

            _eventArgsPool.RemoveSendSocketEventArgs(e);

        }

        /// <summary>
        /// Returns true if there is a connection.
        /// </summary>
        /// <param name="remoteHost">Remote host.</param>
        /// <param name="remotePort">Remote port</param>
        /// <returns>Returns true if there is a valid connection; otherwise false and the remote endpoint is cleared.</returns>
        public bool Connect(string remoteHost, int remotePort)
        {
            // The previous endpoint is copied so ConnectionChanged handlers get both old and new
            // values.
            IPEndPoint oldRemoteEndPoint = null;
            if (RemoteEndPoint != null)
            {
                oldRemoteEndPoint = new IPEndPoint(RemoteEndPoint.Address, RemoteEndPoint.Port);
            }
            bool useIPv6 = AddressFamily == AddressFamily.InterNetworkV6;
            RemoteEndPoint = IPEndPointResolver.CreateIPEndPoint(remoteHost, remotePort, useIPv6);
            RemoteAddress = remoteHost;
            RemotePort = remotePort;
            ConnectionInformation information = new ConnectionInformation(oldRemoteEndPoint, RemoteEndPoint);
            EventHandler<GenericEventArgs<ConnectionInformation>> eventHandler = ConnectionChanged;
            if (eventHandler != null)
                eventHandler.Invoke(this,
                    new GenericEventArgs<ConnectionInformation>(information));
            // A ConnectionChanged handler decides the outcome through information.Result; on
            // failure every remote field is cleared, so Send logs and returns until Connect
            // succeeds.
            if (!information.Result)
            {
                RemoteEndPoint = null;
                RemoteAddress = null;
                RemotePort = 0;
                IsConnected = false;
                LogManager.LogWithCode(_logger, 10002, remoteHost, remotePort, "Connect failed");
                return false;
            }
            IsConnected = true;
            LogManager.LogWithCode(_logger, 10001, remoteHost, remotePort);
            return information.Result;
        }

        /// <summary>
        /// This event is raised when a packet is received.
        /// </summary>
        public event EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketReceived
        {
            add
            {
                var oldHandler = packetReceived;
                packetReceived += value;
                if (oldHandler == null)
                {
                    GenericEventArgs<OzTuple<IPEndPoint, byte[]>> packet = null;
                    EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> eventHandler = packetReceived;
                    // Only the first subscriber drains the backlog, because later subscribers find
                    // oldHandler non-null, so queued packets go out exactly once, in arrival
                    // order, before new traffic reaches that handler.
                    while (_receivedPackets.TryDequeue(out packet))
                    {
                        if (eventHandler != null && packet != null)
                        {
                            eventHandler.Invoke(this, packet);
                        }
                    }
                }

            }
            remove
            {
                packetReceived -= value;
            }
        }

        private event EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> packetReceived;

        /// <summary>
        /// This event is triggered when the transport is closed because of some reasons.
        /// </summary>
        public event EventHandler<EventArgs> Closed;

        /// <summary>
        /// The transport type which is implemented by this particularly class.
        /// </summary>
        public TransportType Protocol => TransportType.Udp;

        /// <summary>
        /// Closes the transport and releases all dependent resources.
        /// </summary>
        public void Close()
        {
            // Close runs its steps again on every call; only _closed is set atomically.
            Interlocked.Exchange(ref _closed, 1);
            _eventArgsPool.Dispose();
            LogManager.LogWithCode(_logger, 10006);
            var eventHandler = Closed;
            eventHandler?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
