/*
 * Builds transport factories by local address, transport type and share mode, and registers them
 * in a container resolved from the dependency container. Every factory created here is wrapped in
 * a ProtectedTransportFactory, and UDP ones are first wrapped in a NAT layer; TLS settings are
 * later reached by unwrapping the protection layer. The port range, server name validation flag
 * and server certificates are stored here and applied to factories when they are created and again
 * when the settings change. Client certificates are looked up per host through a callback given to
 * each TLS factory. Construction and Reinitialize both register loopback UDP factories.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Ozeki.Network;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public class TransportFactoryManager
    {
        ITransportFactoryContainer _transportFactoryContainer;
        NatTransportContainer _natTransportContainer;

        /// <summary>
        /// Port range for factories created later; SetPortRange also pushes it into existing
        /// factories, while Reinitialize only stores it before the reset.
        /// </summary>
        int _minPort;
        int _maxPort;

        /// <summary>
        /// Guards the port range, the validation flag, the client certificate map reference and the
        /// container changes made here; the Certificates setter does not take it.
        /// </summary>
        object _lockObj;

        /// <summary>
        /// Server certificates keyed by local address; an entry with a null key is the fallback
        /// used when no address matches, as GetCertificate shows.
        /// </summary>
        IEnumerable<KeyValuePair<string, X509Certificate2>> _certificates;
        /// <summary>
        /// Replaced as a whole by SetClientCertificates and never changed in place; while it is
        /// still null, host lookups return null.
        /// </summary>
        ConcurrentDictionary<string, X509CertificateCollection> _clientCertificatesByHost;

        bool _serverNameValidation = true;

        /// <summary>
        /// Constructor of the service
        /// </summary>
        /// <param name="container">Dependency container</param>
        /// <param name="minPort">Minimal port number</param>
        /// <param name="maxPort">Maximal port number</param>
        public TransportFactoryManager(DependencyContainer container, int minPort, int maxPort)
        {
            // The lock object has to exist before AddTransportFactory below takes it.
            _lockObj = new object();
            _serverNameValidation = true;
            _transportFactoryContainer = container.Resolve<ITransportFactoryContainer>();
            _natTransportContainer = container.Resolve<NatTransportContainer>();
            _minPort = minPort;
            _maxPort = maxPort;

            // Registers the exclusive and shared loopback UDP factories, so a local transport is
            // present from construction.
            AddTransportFactory("127.0.0.1", TransportType.Udp);
        }

        /// <summary>
        /// Sets port range for all factories
        /// </summary>
        /// <param name="min">Minimal port number</param>
        /// <param name="max">Maximal port number</param>
        public void SetPortRange(int min, int max)
        {
            lock (_lockObj)
            {
                _minPort = min;
                _maxPort = max;

                // Existing factories get the new range here; new ones read _minPort and _maxPort
                // when they are created.
                foreach (var transportFactory in _transportFactoryContainer.GetAll())
                {
                    transportFactory.MinPort = min;
                    transportFactory.MaxPort = max;
                }
            }
        }

        /// <summary>
        /// Enables or disables the server name validation.
        /// </summary>
        public void EnableServerNameValidation(bool validate)
        {
            lock (_lockObj)
            {
                try
                {
                    // The flag is stored first, so factories created later still get it even if
                    // updating existing ones throws; any exception from the loop is discarded.
                    _serverNameValidation = validate;
                    var tlsFactories = _transportFactoryContainer.TryGetFactories(TransportType.Tls);
                    // Each TLS entry is cast down through its ProtectedTransportFactory wrapper to
                    // the TLSTransportFactory, matching how CreateTransportFactory builds them.
                    foreach (var item in tlsFactories)
                    {
                        ((TLSTransportFactory)((ProtectedTransportFactory)item).RealTransportFactory).EnableServerNameValidation = validate;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Reinitializes transport factories.
        /// </summary>
        /// <param name="minPort">Minimal listening port of transport stream</param>
        /// <param name="maxPort">Maximal listening port of transport stream</param>
        public void Reinitialize(int minPort, int maxPort)
        {
            // AddTransportFactory takes this same lock again; C# monitor locks are reentrant, so
            // the nested call does not block.
            lock (_lockObj)
            {
                _minPort = minPort;
                _maxPort = maxPort;

                _transportFactoryContainer.Reset();

                // After the container reset, the loopback UDP pair is registered again using the
                // new port range, as in the constructor.
                AddTransportFactory("127.0.0.1", TransportType.Udp);
            }
        }

        /// <summary>
        /// Adds transport factories for the given address and transport type.
        /// For UDP both an exclusive and a shared factory are added; for other types an exclusive one,
        /// together with the UDP factories of the same address.
        /// </summary>
        /// <param name="localAddress">IPv4 or IPv6 Address</param>
        /// <param name="transportType">Could be UDP, TCP or TLS</param>
        public bool AddTransportFactory(string localAddress, TransportType transportType)
        {
            if (transportType == TransportType.Udp)
            {
                // The non-short-circuit | makes sure both share modes are attempted, and the
                // result is true if either was newly added; if the exclusive factory already
                // exists but the shared one does not, false | true gives true.
                return AddTransportFactory(localAddress, transportType, TransportShareMode.Exclusive)
                    | AddTransportFactory(localAddress, transportType, TransportShareMode.Shared);
            }
            else
            {
                // A TCP, TcpPassive or TLS factory also brings in the UDP pair for the same
                // address, but only when it was newly added; the UDP result does not change the
                // returned value.
                var result = AddTransportFactory(localAddress, transportType, TransportShareMode.Exclusive);

                if (result && transportType != TransportType.Udp)
                {
                    AddTransportFactory(localAddress, TransportType.Udp);
                }

                return result;
            }
        }

        /// <summary>
        /// Adds a new transport factory with the given share mode. Nothing is added if such a factory already exists.
        /// </summary>
        /// <param name="localAddress">IPv4 or IPv6 Address</param>
        /// <param name="transportType">Could be UDP, TCP or TLS</param>
        /// <param name="mode">Transport factory mode</param>
        public bool AddTransportFactory(string localAddress, TransportType transportType, TransportShareMode mode)
        {
            lock (_lockObj)
            {
                // A null factory means one with this address, type and mode already exists, so
                // false is returned and the container is left untouched.
                ITransportFactory transportFactory = CreateTransportFactory(localAddress, transportType, mode);

                if (transportFactory == null)
                {
                    return false;
                }

                return _transportFactoryContainer.TryAddFactory(transportFactory, mode);
            }
        }

        /// <summary>
        /// Creates transport factory object by necessity. The returned object can be null.
        /// </summary>
        private ITransportFactory CreateTransportFactory(string localAddress, TransportType transportType, TransportShareMode mode)
        {
            ITransportFactory transportFactory = null;

            // The duplicate check comes before anything is built, so no factory object is
            // constructed for an existing entry.
            if (_transportFactoryContainer.ContainsFactory(localAddress, transportType, mode))
            {
                return null;
            }

            // UDP picks a real or a proxy factory and TCP a TCPTransportFactory or a
            // DotNetTcpClientFactory, depending on the mode; TcpPassive and TLS ignore the mode.
            switch (transportType)
            {
                case TransportType.Udp:
                    if (mode == TransportShareMode.Exclusive)
                    {
                        transportFactory = new UDPRealTransportFactory(localAddress, _minPort, _maxPort);
                    }
                    else if (mode == TransportShareMode.Shared)
                    {
                        transportFactory = new UDPProxyTransportFactory(localAddress, _minPort, _maxPort);
                    }
                    break;
                case TransportType.Tcp:
                    if (mode == TransportShareMode.Exclusive)
                    {
                        transportFactory = new TCPTransportFactory(localAddress, _minPort, _maxPort);
                    }
                    else if (mode == TransportShareMode.Shared)
                    {
                        transportFactory = new DotNetTcpClientFactory(localAddress, _minPort, _maxPort);
                    }
                    break;
                case TransportType.TcpPassive:
                    // Only accepts connections (the camera server's RTSP port); no shared mode.
                    transportFactory = new PassiveTCPTransportFactory(localAddress, _minPort, _maxPort);
                    break;
                case TransportType.Tls:
                    // The TLS factory gets the current certificate for its address and the
                    // validation flag; because its client certificate selector calls back into
                    // GetClientCertificatesForHost, later SetClientCertificates calls reach it
                    // without recreating it.
                    transportFactory = new TLSTransportFactory(localAddress, _minPort, _maxPort)
                    {
                        Certificate = GetCertificate(localAddress),
                        EnableServerNameValidation = _serverNameValidation,
                        ClientCertificateSelector = new TLSTransportSSLStream.ClientCertificateSelector(GetClientCertificatesForHost)
                    };
                    break;
            }

            // Reached for a transport type the switch does not handle, or for a UDP or TCP mode
            // other than Exclusive or Shared.
            if (transportFactory == null)
                throw new Exception("Cannot create transport factory: " + transportType.ToString());

            // Only UDP gets the NAT wrapper, and that wrapper sits inside the protection layer
            // added next.
            if (transportType == TransportType.Udp)
            {
                transportFactory = new NatTransportFactory(transportFactory, _natTransportContainer);
            }

            // Every factory returned is wrapped together with its transport type; the TLS casts
            // elsewhere in this class depend on this outer layer.
            transportFactory = new ProtectedTransportFactory(transportFactory, transportType);

            return transportFactory;
        }

        public IEnumerable<KeyValuePair<string, X509Certificate2>> Certificates
        {
            get { return _certificates; }
            // Setting the value picks the certificate again for each existing TLS factory by its
            // LocalAddress and reapplies the validation flag; this runs without taking _lockObj.
            set
            {
                _certificates = value;

                var tlsFactories = _transportFactoryContainer.TryGetFactories(TransportType.Tls);
                foreach (var item in tlsFactories)
                {
                    TLSTransportFactory transportFactory = ((TLSTransportFactory)((ProtectedTransportFactory)item).RealTransportFactory);

                    transportFactory.Certificate = GetCertificate(transportFactory.LocalAddress);
                    transportFactory.EnableServerNameValidation = _serverNameValidation;
                }
            }
        }

        private X509Certificate GetCertificate(string localAddress)
        {
            if (Certificates == null)
                return null;

            var cert = Certificates.Where(c => c.Key == localAddress).Select(c => c.Value).FirstOrDefault();

            if (cert != null)
                return cert;

            return Certificates.Where(c => c.Key == null).Select(c => c.Value).FirstOrDefault();
        }

        public void SetClientCertificates(Dictionary<string, X509CertificateCollection> certificatesByHost)
        {
            ArgumentNullException.ThrowIfNull(certificatesByHost, nameof(certificatesByHost));
            lock (_lockObj)
            {
                // The caller's dictionary is copied, so later changes to it are not seen; a lookup
                // that already holds the previous map keeps using it.
                _clientCertificatesByHost = new ConcurrentDictionary<string, X509CertificateCollection>(certificatesByHost);
            }
        }

        /// <summary>
        /// Acts as the TLS client certificate selector: it tries the host string as a key first,
        /// then the address that string resolves to.
        /// </summary>
        private X509CertificateCollection GetClientCertificatesForHost(string host, bool preferIPV6)
        {
            if (string.IsNullOrWhiteSpace(host))
            {
                return null;
            }

            ConcurrentDictionary<string, X509CertificateCollection> certificatesByHost;
            // Only the reference is read under the lock; the lookups below use that snapshot.
            lock (_lockObj)
            {
                certificatesByHost = _clientCertificatesByHost;
            }

            if (certificatesByHost == null)
            {
                return null;
            }

            // The copied dictionary uses the default string comparer, so keys must match exactly,
            // including case.
            if (certificatesByHost.TryGetValue(host, out X509CertificateCollection certificates))
            {
                return certificates;
            }

            try
            {
                string resolvedAddress = IPEndPointResolver
                    .CreateIPEndPoint(host, preferIPV6)
                    .Address
                    .ToString();

                if (certificatesByHost.TryGetValue(resolvedAddress, out certificates))
                {
                    return certificates;
                }
            }
            catch
            {
            }

            // Null means there is no client certificate for this host, and this also covers the
            // case where resolution threw and the error was ignored.
            return null;
        }
    }
}
