using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// Creates TCP transports that each own their connection: outgoing ones bound to a port of the
    /// range, and incoming ones for every connection accepted on a listened port.
    /// </summary>
    public class TCPTransportFactory : BaseTransportFactory
    {
        private const int BUFFER_SIZE = 65536;

        private readonly ConcurrentDictionary<int, (Socket Socket, EventHandler<GenericEventArgs<ITransport>> Callback)> _listeners;
        private readonly ConcurrentDictionary<TCPTransport, byte> _transports;
        private readonly ILog _logger;

        /// <summary>
        /// Creates the factory for a local address and port range.
        /// </summary>
        public TCPTransportFactory(string localAddress, int portRangeMinimum, int portRangeMaximum)
            : base(localAddress, portRangeMinimum, portRangeMaximum)
        {
            _listeners = new ConcurrentDictionary<int, (Socket, EventHandler<GenericEventArgs<ITransport>>)>();
            _transports = new ConcurrentDictionary<TCPTransport, byte>();
            _logger = LogManager.GetLogger("Network.TCP.TransportFactory");
            LogManager.LogWithCode(_logger, 10100, localAddress);
        }

        /// <summary>The listened ports.</summary>
        public override IEnumerable<int> ReservedPorts => _listeners.Keys;

        /// <summary>TCP.</summary>
        public override TransportType TransportType => TransportType.Tcp;

        /// <summary>
        /// Creates an outgoing transport on the next free port of the range (an even one if asked);
        /// null if none can be bound.
        /// </summary>
        public override ITransport CreateTransport(bool evenPort)
        {
            int limit = (MaxPort - MinPort) * 2;
            int port = 0;
            while (0 < --limit)
            {
                port = NextPort(evenPort);
                ITransport transport = CreateTransport(port);
                if (transport != null)
                {
                    return transport;
                }
            }
            LogManager.LogWithCode(_logger, 10108, port);
            return null;
        }

        /// <summary>
        /// Creates an outgoing transport bound to the local port; Connect opens the connection.
        /// Null if the port cannot be bound.
        /// </summary>
        public override ITransport CreateTransport(int localPort)
        {
            Socket socket = SocketFactory.CreateSocket(TransportType.Tcp, LocalAddress, localPort, BUFFER_SIZE, _logger);
            if (socket == null)
            {
                return null;
            }
            return Track(CreateConnection(socket));
        }

        /// <summary>
        /// The transport of a bound or accepted socket.
        /// </summary>
        internal virtual TCPTransport CreateConnection(Socket socket)
        {
            return new TCPTransport(socket);
        }

        /// <summary>
        /// Readies an accepted transport before it is handed to the listener; false drops it.
        /// </summary>
        internal virtual Task<bool> AcceptConnectionAsync(TCPTransport transport)
        {
            return Task.FromResult(true);
        }

        private TCPTransport Track(TCPTransport transport)
        {
            _transports.TryAdd(transport, 0);
            transport.Closed += (sender, e) => _transports.TryRemove(transport, out _);
            return transport;
        }

        /// <summary>
        /// Listens on the port and calls back with a new transport for each accepted connection.
        /// False if the port is already listened or cannot be bound.
        /// </summary>
        public override bool ListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback)
        {
            if (_listeners.ContainsKey(port))
            {
                LogManager.LogWithCode(_logger, 10102, port, "Already listened");
                return false;
            }
            Socket socket = SocketFactory.CreateSocket(TransportType.Tcp, LocalAddress, port, BUFFER_SIZE, _logger);
            if (socket == null)
            {
                LogManager.LogWithCode(_logger, 10102, port, "Cannot create socket");
                return false;
            }
            if (!_listeners.TryAdd(port, (socket, callback)))
            {
                socket.Close();
                return false;
            }
            socket.Listen(100);
            _ = AcceptLoop(socket, port);
            LogManager.LogWithCode(_logger, 10101, port);
            return true;
        }

        private async Task AcceptLoop(Socket listener, int port)
        {
            while (true)
            {
                Socket accepted;
                try
                {
                    accepted = await listener.AcceptAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // The listening socket was closed.
                    return;
                }
                TCPTransport transport = Track(CreateConnection(accepted));
                if (!await AcceptConnectionAsync(transport).ConfigureAwait(false))
                {
                    continue;
                }
                LogManager.LogWithCode(_logger, 10110, LocalAddress, transport.RemoteAddress, transport.RemotePort);
                try
                {
                    if (_listeners.TryGetValue(port, out var entry) && entry.Socket == listener)
                    {
                        entry.Callback?.Invoke(this, new GenericEventArgs<ITransport>(transport));
                    }
                }
                catch (Exception ex)
                {
                    LogManager.LogWithCode(_logger, 10112, ex.Message);
                }
                // Receiving starts after the callback, so its subscribers get the first bytes.
                transport.StartReceive();
            }
        }

        /// <summary>
        /// Stops listening on the port; accepted connections stay open.
        /// </summary>
        public override UnsubscribePortResult UnsubscribeListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback)
        {
            if (!_listeners.TryGetValue(port, out var entry))
            {
                LogManager.LogWithCode(_logger, 10104, port);
                return UnsubscribePortResult.NotContains;
            }
            if (entry.Callback != callback)
            {
                return UnsubscribePortResult.NotSuccess;
            }
            try
            {
                _listeners.TryRemove(port, out _);
                entry.Socket.Close();
                LogManager.LogWithCode(_logger, 10103, port);
                return UnsubscribePortResult.Success;
            }
            catch (Exception ex)
            {
                LogManager.LogWithCode(_logger, 10105, ex.Message);
                return UnsubscribePortResult.Error;
            }
        }

        /// <summary>
        /// Closes a transport of this factory.
        /// </summary>
        public override void Remove(ITransport transport)
        {
            if (transport is TCPTransport tcpTransport && _transports.ContainsKey(tcpTransport))
            {
                tcpTransport.Close();
            }
        }

        /// <summary>
        /// Stops every listening and closes every transport of this factory.
        /// </summary>
        public override void Close()
        {
            foreach (int port in _listeners.Keys)
            {
                if (_listeners.TryRemove(port, out var entry))
                {
                    entry.Socket.Close();
                }
            }
            foreach (TCPTransport transport in _transports.Keys)
            {
                Remove(transport);
            }
        }
    }

    /// <summary>
    /// A TCP connection as a transport: each received chunk is raised as a packet, and the
    /// transport closes itself when the peer closes the connection.
    /// </summary>
    internal class TCPTransport : ITransport
    {
        private readonly Socket _socket;
        private readonly byte[] _buffer = new byte[65536];
        private IPEndPoint _remoteEndPoint;
        private int _closed;

        public TCPTransport(Socket socket)
        {
            _socket = socket;
            var local = (IPEndPoint)socket.LocalEndPoint;
            AddressFamily = local.AddressFamily;
            LocalAddress = local.Address.ToString();
            LocalPort = local.Port;
            if (socket.Connected)
            {
                SetRemote((IPEndPoint)socket.RemoteEndPoint);
            }
        }

        public AddressFamily AddressFamily { get; private set; }

        public string RemoteAddress { get; private set; }

        public int RemotePort { get; private set; }

        public string LocalAddress { get; private set; }

        public int LocalPort { get; private set; }

        public virtual TransportType Protocol => TransportType.Tcp;

        public bool IsConnected { get; private set; }

        public EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketHandler { get; set; }

        public event EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketReceived;

        public event EventHandler<EventArgs> Closed;

        private void SetRemote(IPEndPoint remote)
        {
            _remoteEndPoint = remote;
            RemoteAddress = remote.Address.ToString();
            RemotePort = remote.Port;
            IsConnected = true;
        }

        /// <summary>
        /// Connects the bound socket and starts receiving; false if already connected or it fails.
        /// </summary>
        public bool Connect(string host, int port)
        {
            if (IsConnected)
            {
                return false;
            }
            IPEndPoint remote = IPEndPointResolver.CreateIPEndPoint(host, port, AddressFamily == AddressFamily.InterNetworkV6);
            if (remote == null)
            {
                return false;
            }
            try
            {
                _socket.Connect(remote);
            }
            catch (Exception)
            {
                return false;
            }
            SetRemote(remote);
            if (!OnConnected(host))
            {
                Close();
                return false;
            }
            StartReceive();
            return true;
        }

        /// <summary>
        /// Sends the bytes on the connection (the end point argument is ignored); a failed send
        /// closes the transport.
        /// </summary>
        public void Send(IPacket packet, IPEndPoint remoteEP = null)
        {
            try
            {
                Write(packet.Bytes);
            }
            catch (Exception)
            {
                Close();
            }
        }

        /// <summary>
        /// Runs after the socket connected; false fails the connect.
        /// </summary>
        protected virtual bool OnConnected(string host)
        {
            return true;
        }

        /// <summary>The socket of the connection.</summary>
        protected Socket Socket => _socket;

        /// <summary>Writes bytes to the connection.</summary>
        protected virtual void Write(byte[] bytes)
        {
            _socket.Send(bytes);
        }

        /// <summary>Reads the next bytes of the connection (0 when it closed).</summary>
        protected virtual async Task<int> ReadAsync(byte[] buffer)
        {
            return await _socket.ReceiveAsync(buffer, SocketFlags.None).ConfigureAwait(false);
        }

        internal void StartReceive()
        {
            _ = ReceiveLoop();
        }

        private async Task ReceiveLoop()
        {
            try
            {
                while (true)
                {
                    int count = await ReadAsync(_buffer).ConfigureAwait(false);
                    if (count == 0)
                    {
                        break;
                    }
                    byte[] data = _buffer.AsSpan(0, count).ToArray();
                    PacketReceived?.Invoke(this, new GenericEventArgs<OzTuple<IPEndPoint, byte[]>>(new OzTuple<IPEndPoint, byte[]>(_remoteEndPoint, data)));
                }
            }
            catch (Exception)
            {
            }
            Close();
        }

        /// <summary>
        /// Closes the connection once and raises Closed.
        /// </summary>
        public virtual void Close()
        {
            if (Interlocked.Exchange(ref _closed, 1) != 0)
            {
                return;
            }
            IsConnected = false;
            try
            {
                if (_socket.Connected)
                {
                    _socket.Shutdown(SocketShutdown.Both);
                }
            }
            catch (Exception)
            {
            }
            _socket.Close();
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
    /// <summary>
    /// A TCP factory that only accepts connections on its listened ports (TransportType.TcpPassive,
    /// e.g. an RTSP server); its transports name that protocol, so they are found again by it.
    /// </summary>
    public class PassiveTCPTransportFactory : TCPTransportFactory
    {
        /// <summary>
        /// Creates the factory for a local address and port range.
        /// </summary>
        public PassiveTCPTransportFactory(string localAddress, int portRangeMinimum, int portRangeMaximum)
            : base(localAddress, portRangeMinimum, portRangeMaximum)
        {
        }

        /// <summary>TCP that only accepts connections.</summary>
        public override TransportType TransportType => TransportType.TcpPassive;

        internal override TCPTransport CreateConnection(Socket socket)
        {
            return new PassiveTCPTransport(socket);
        }

        private class PassiveTCPTransport : TCPTransport
        {
            public PassiveTCPTransport(Socket socket) : base(socket)
            {
            }

            public override TransportType Protocol => TransportType.TcpPassive;
        }
    }
}
