using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// Creates TLS transports: the TCP factory's connections with a TLS handshake on top. An
    /// outgoing connection runs the client handshake in Connect, offering the client certificates
    /// the selector gives for the host; an accepted one runs the server handshake with Certificate
    /// before it is handed to the listener (without a certificate it is dropped).
    /// </summary>
    public class TLSTransportFactory : TCPTransportFactory
    {
        private readonly ILog _logger = LogManager.GetLogger("Network.TLS.TransportFactory");

        /// <summary>
        /// Creates the factory for a local address and port range.
        /// </summary>
        public TLSTransportFactory(string localAddress, int portRangeMinimum, int portRangeMaximum)
            : base(localAddress, portRangeMinimum, portRangeMaximum)
        {
        }

        /// <summary>The server certificate of accepted connections.</summary>
        public X509Certificate Certificate { get; set; }

        /// <summary>Picks the client certificates for a host (null: none are sent).</summary>
        public TLSTransportSSLStream.ClientCertificateSelector ClientCertificateSelector { get; set; }

        /// <summary>Whether a server certificate must name the host connected to.</summary>
        public bool EnableServerNameValidation { get; set; } = true;

        /// <summary>TLS.</summary>
        public override TransportType TransportType => TransportType.Tls;

        internal override TCPTransport CreateConnection(Socket socket)
        {
            return new TLSTransport(socket, this);
        }

        internal override async Task<bool> AcceptConnectionAsync(TCPTransport transport)
        {
            return await ((TLSTransport)transport).AuthenticateAsServerAsync(Certificate).ConfigureAwait(false);
        }

        internal bool ValidateServerCertificate(SslPolicyErrors errors)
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
    /// The TLS side of the transports.
    /// </summary>
    public static class TLSTransportSSLStream
    {
        /// <summary>
        /// Picks the client certificates to offer to a host (null for none).
        /// </summary>
        public delegate X509CertificateCollection ClientCertificateSelector(string host, bool preferIPv6);
    }

    /// <summary>
    /// A TLS connection: the bytes go through an SslStream over the socket.
    /// </summary>
    internal class TLSTransport : TCPTransport
    {
        private readonly TLSTransportFactory _factory;
        private readonly object _sendLock = new object();
        private SslStream _stream;

        public TLSTransport(Socket socket, TLSTransportFactory factory)
            : base(socket)
        {
            _factory = factory;
        }

        public override TransportType Protocol => TransportType.Tls;

        protected override bool OnConnected(string host)
        {
            try
            {
                _stream = new SslStream(new NetworkStream(Socket, false), false,
                    (sender, certificate, chain, errors) => _factory.ValidateServerCertificate(errors));
                bool ipv6 = AddressFamily == AddressFamily.InterNetworkV6;
                X509CertificateCollection certificates = _factory.ClientCertificateSelector?.Invoke(host, ipv6) ?? new X509CertificateCollection();
                _stream.AuthenticateAsClient(host, certificates, false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal async Task<bool> AuthenticateAsServerAsync(X509Certificate certificate)
        {
            try
            {
                if (certificate == null)
                {
                    throw new InvalidOperationException("No server certificate.");
                }
                _stream = new SslStream(new NetworkStream(Socket, false), false);
                await _stream.AuthenticateAsServerAsync(certificate, false, false).ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                Close();
                return false;
            }
        }

        protected override void Write(byte[] bytes)
        {
            lock (_sendLock)
            {
                _stream.Write(bytes);
            }
        }

        protected override async Task<int> ReadAsync(byte[] buffer)
        {
            return await _stream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
        }

        public override void Close()
        {
            _stream?.Dispose();
            base.Close();
        }
    }
}
