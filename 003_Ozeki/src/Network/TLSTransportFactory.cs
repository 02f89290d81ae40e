using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// Creates TLS transports: outgoing ones bound to a port of the range (the TLS handshake runs in
    /// Connect, with the client certificates the selector gives for the host), and incoming ones
    /// for each connection accepted on a listened port (the handshake uses Certificate).
    /// </summary>
    public class TLSTransportFactory : BaseTransportFactory
    {
        private const int BUFFER_SIZE = 65536;

        private readonly ConcurrentDictionary<int, (Socket Socket, EventHandler<GenericEventArgs<ITransport>> Callback)> _listeners
            = new ConcurrentDictionary<int, (Socket, EventHandler<GenericEventArgs<ITransport>>)>();
        private readonly ConcurrentDictionary<TLSTransportSSLStream, byte> _transports = new ConcurrentDictionary<TLSTransportSSLStream, byte>();
        private readonly ILog _logger = LogManager.GetLogger("Network.TLS.TransportFactory");

        /// <summary>
        /// Creates the factory for a local address and port range.
        /// </summary>
        public TLSTransportFactory(string localAddress, int portRangeMinimum, int portRangeMaximum)
            : base(localAddress, portRangeMinimum, portRangeMaximum)
        {
        }

        /// <summary>The server certificate of accepted connections (none: they are refused).</summary>
        public X509Certificate Certificate { get; set; }

        /// <summary>Picks the client certificates for a host (null: none are sent).</summary>
        public TLSTransportSSLStream.ClientCertificateSelector ClientCertificateSelector { get; set; }

        /// <summary>Whether a server certificate must name the host connected to.</summary>
        public bool EnableServerNameValidation { get; set; } = true;

        /// <summary>The listened ports.</summary>
        public override IEnumerable<int> ReservedPorts => _listeners.Keys;

        /// <summary>TLS.</summary>
        public override TransportType TransportType => TransportType.Tls;

        /// <summary>
        /// Creates an outgoing transport on the next free port of the range; null if none.
        /// </summary>
        public override ITransport CreateTransport(bool evenPort)
        {
            for (int limit = (MaxPort - MinPort) * 2; limit > 0; limit--)
            {
                ITransport transport = CreateTransport(NextPort(evenPort));
                if (transport != null)
                {
                    return transport;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates an outgoing transport bound to the port; null if it cannot be bound.
        /// </summary>
        public override ITransport CreateTransport(int localPort)
        {
            Socket socket = SocketFactory.CreateSocket(TransportType.Tcp, LocalAddress, localPort, BUFFER_SIZE, _logger);
            return socket == null ? null : Track(new TLSTransportSSLStream(socket, this));
        }

        private TLSTransportSSLStream Track(TLSTransportSSLStream transport)
        {
            _transports.TryAdd(transport, 0);
            transport.Closed += (sender, e) => _transports.TryRemove(transport, out _);
            return transport;
        }

        /// <summary>
        /// Listens on the port; each accepted connection is handed to the callback once its
        /// handshake succeeded. False if the port is listened already or cannot be bound.
        /// </summary>
        public override bool ListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback)
        {
            if (_listeners.ContainsKey(port))
            {
                return false;
            }
            Socket socket = SocketFactory.CreateSocket(TransportType.Tcp, LocalAddress, port, BUFFER_SIZE, _logger);
            if (socket == null)
            {
                return false;
            }
            if (!_listeners.TryAdd(port, (socket, callback)))
            {
                socket.Close();
                return false;
            }
            socket.Listen(100);
            _ = AcceptLoop(socket, port);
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
                    return;
                }
                _ = AcceptConnection(Track(new TLSTransportSSLStream(accepted, this)), listener, port);
            }
        }

        private async Task AcceptConnection(TLSTransportSSLStream transport, Socket listener, int port)
        {
            if (!await transport.AuthenticateAsServerAsync(Certificate).ConfigureAwait(false))
            {
                return;
            }
            if (_listeners.TryGetValue(port, out var entry) && entry.Socket == listener)
            {
                entry.Callback?.Invoke(this, new GenericEventArgs<ITransport>(transport));
            }
            transport.StartReceive();
        }

        /// <summary>
        /// Stops listening on the port; accepted connections stay open.
        /// </summary>
        public override UnsubscribePortResult UnsubscribeListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback)
        {
            if (!_listeners.TryGetValue(port, out var entry))
            {
                return UnsubscribePortResult.NotContains;
            }
            if (entry.Callback != callback)
            {
                return UnsubscribePortResult.NotSuccess;
            }
            _listeners.TryRemove(port, out _);
            entry.Socket.Close();
            return UnsubscribePortResult.Success;
        }

        /// <summary>
        /// Closes a transport of this factory.
        /// </summary>
        public override void Remove(ITransport transport)
        {
            if (transport is TLSTransportSSLStream tls && _transports.ContainsKey(tls))
            {
                tls.Close();
            }
        }

        /// <summary>
        /// Stops every listening and closes every transport.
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
            foreach (TLSTransportSSLStream transport in _transports.Keys)
            {
                transport.Close();
            }
        }

        internal bool ValidateServerCertificate(string host, X509Certificate certificate, SslPolicyErrors errors)
        {
            if (!EnableServerNameValidation)
            {
                errors &= ~SslPolicyErrors.RemoteCertificateNameMismatch;
            }
            if (errors == SslPolicyErrors.None)
            {
                LogManager.LogWithCode(_logger, 10304);
                return true;
            }
            int code = errors.HasFlag(SslPolicyErrors.RemoteCertificateNotAvailable) ? 10302
                : errors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch) ? 10301 : 10303;
            LogManager.LogWithCode(_logger, code);
            return false;
        }
    }

    /// <summary>
    /// A TLS connection as a transport: each decrypted chunk is raised as a packet; the transport
    /// closes itself when the peer closes.
    /// </summary>
    public class TLSTransportSSLStream : ITransport
    {
        /// <summary>
        /// Picks the client certificates to offer to a host (null for none).
        /// </summary>
        public delegate X509CertificateCollection ClientCertificateSelector(string host, bool preferIPv6);

        private readonly Socket _socket;
        private readonly TLSTransportFactory _factory;
        private readonly byte[] _buffer = new byte[65536];
        private readonly object _sendLock = new object();
        private SslStream _stream;
        private IPEndPoint _remoteEndPoint;
        private int _closed;

        internal TLSTransportSSLStream(Socket socket, TLSTransportFactory factory)
        {
            _socket = socket;
            _factory = factory;
            var local = (IPEndPoint)socket.LocalEndPoint;
            AddressFamily = local.AddressFamily;
            LocalAddress = local.Address.ToString();
            LocalPort = local.Port;
            if (socket.Connected)
            {
                SetRemote((IPEndPoint)socket.RemoteEndPoint);
            }
        }

        /// <summary>The address family of the local end point.</summary>
        public AddressFamily AddressFamily { get; private set; }

        /// <summary>The remote address.</summary>
        public string RemoteAddress { get; private set; }

        /// <summary>The remote port.</summary>
        public int RemotePort { get; private set; }

        /// <summary>The local address.</summary>
        public string LocalAddress { get; private set; }

        /// <summary>The local port.</summary>
        public int LocalPort { get; private set; }

        /// <summary>TLS.</summary>
        public TransportType Protocol => TransportType.Tls;

        /// <summary>True while the secured connection is up.</summary>
        public bool IsConnected { get; private set; }

        /// <summary>A handler the owner keeps with the transport.</summary>
        public EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketHandler { get; set; }

        /// <summary>Raised with each decrypted chunk.</summary>
        public event EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketReceived;

        /// <summary>Raised once when the transport closes.</summary>
        public event EventHandler<EventArgs> Closed;

        private void SetRemote(IPEndPoint remote)
        {
            _remoteEndPoint = remote;
            RemoteAddress = remote.Address.ToString();
            RemotePort = remote.Port;
        }

        /// <summary>
        /// Connects, runs the client handshake with the host name given, and starts receiving;
        /// false on any failure.
        /// </summary>
        public bool Connect(string host, int port)
        {
            if (IsConnected)
            {
                return false;
            }
            bool ipv6 = AddressFamily == AddressFamily.InterNetworkV6;
            IPEndPoint remote = IPEndPointResolver.CreateIPEndPoint(host, port, ipv6);
            if (remote == null)
            {
                return false;
            }
            try
            {
                _socket.Connect(remote);
                SetRemote(remote);
                _stream = new SslStream(new NetworkStream(_socket, false), false,
                    (sender, certificate, chain, errors) => _factory.ValidateServerCertificate(host, certificate, errors));
                X509CertificateCollection certificates = _factory.ClientCertificateSelector?.Invoke(host, ipv6) ?? new X509CertificateCollection();
                _stream.AuthenticateAsClient(host, certificates, false);
            }
            catch (Exception)
            {
                Close();
                return false;
            }
            IsConnected = true;
            StartReceive();
            return true;
        }

        internal async Task<bool> AuthenticateAsServerAsync(X509Certificate certificate)
        {
            if (certificate == null)
            {
                Close();
                return false;
            }
            try
            {
                _stream = new SslStream(new NetworkStream(_socket, false), false);
                await _stream.AuthenticateAsServerAsync(certificate, false, false).ConfigureAwait(false);
                IsConnected = true;
                return true;
            }
            catch (Exception)
            {
                Close();
                return false;
            }
        }

        /// <summary>
        /// Sends the bytes encrypted (the end point argument is ignored); a failed send closes the
        /// transport.
        /// </summary>
        public void Send(IPacket packet, IPEndPoint remoteEP = null)
        {
            try
            {
                lock (_sendLock)
                {
                    _stream.Write(packet.Bytes);
                }
            }
            catch (Exception)
            {
                Close();
            }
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
                    int count = await _stream.ReadAsync(_buffer, 0, _buffer.Length).ConfigureAwait(false);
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
        public void Close()
        {
            if (Interlocked.Exchange(ref _closed, 1) != 0)
            {
                return;
            }
            IsConnected = false;
            try
            {
                _stream?.Dispose();
            }
            catch (Exception)
            {
            }
            _socket.Close();
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
