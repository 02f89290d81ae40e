using System;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// Wraps a transport factory so that a failure of the real factory never reaches the caller:
    /// an exception is logged and answered as "no transport" (null, false, Error).
    /// </summary>
    public class ProtectedTransportFactory : ITransportFactory
    {
        private readonly ILog _logger = LogManager.GetLogger("Network.ProtectedTransportFactory");

        /// <summary>The wrapped factory.</summary>
        public ITransportFactory RealTransportFactory { get; private set; }

        /// <summary>
        /// Wraps the factory of the protocol.
        /// </summary>
        public ProtectedTransportFactory(ITransportFactory realTransportFactory, TransportType transportType)
        {
            RealTransportFactory = realTransportFactory;
            TransportType = transportType;
        }

        /// <summary>The lowest port of the range.</summary>
        public int MinPort
        {
            get { return RealTransportFactory.MinPort; }
            set { RealTransportFactory.MinPort = value; }
        }

        /// <summary>The highest port of the range.</summary>
        public int MaxPort
        {
            get { return RealTransportFactory.MaxPort; }
            set { RealTransportFactory.MaxPort = value; }
        }

        /// <summary>The local address.</summary>
        public string LocalAddress => RealTransportFactory.LocalAddress;

        /// <summary>The protocol given.</summary>
        public TransportType TransportType { get; private set; }

        /// <summary>A transport on a free port, or null.</summary>
        public ITransport CreateTransport(bool preferEvenPort)
        {
            return Protect(() => RealTransportFactory.CreateTransport(preferEvenPort), null);
        }

        /// <summary>A transport on the port, or null.</summary>
        public ITransport CreateTransport(int localPort)
        {
            return Protect(() => RealTransportFactory.CreateTransport(localPort), null);
        }

        /// <summary>Listens on the port; false on failure.</summary>
        public bool ListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback)
        {
            return Protect(() => RealTransportFactory.ListenPort(port, callback), false);
        }

        /// <summary>Stops listening on the port; Error on failure.</summary>
        public UnsubscribePortResult UnsubscribeListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback)
        {
            return Protect(() => RealTransportFactory.UnsubscribeListenPort(port, callback), UnsubscribePortResult.Error);
        }

        /// <summary>Removes a transport.</summary>
        public void Remove(ITransport transport)
        {
            Protect(() => { RealTransportFactory.Remove(transport); return true; }, false);
        }

        /// <summary>Closes the factory.</summary>
        public void Close()
        {
            Protect(() => { RealTransportFactory.Close(); return true; }, false);
        }

        private T Protect<T>(Func<T> action, T failed)
        {
            try
            {
                return action();
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, 10112, ex.Message);
                return failed;
            }
        }
    }

    /// <summary>
    /// The NAT side of the signalling transports of one stack. No NAT traversal runs at the
    /// transport level (a public address is asked for where it is written into a message), so it
    /// holds nothing yet; the NAT transport factories of the stack share it.
    /// </summary>
    public class NatTransportContainer : INatTransportFactory
    {
        /// <summary>
        /// Creates the container of the stack whose dependencies the container holds.
        /// </summary>
        public NatTransportContainer(DependencyContainer container)
        {
        }
    }

    /// <summary>
    /// Wraps a UDP factory of the signalling stack. With no NAT traversal at the transport level
    /// (see <see cref="NatTransportContainer"/>) every call hands straight on.
    /// </summary>
    public class NatTransportFactory : ITransportFactory
    {
        private readonly ITransportFactory _factory;

        /// <summary>
        /// Wraps the factory of the stack that the container belongs to.
        /// </summary>
        public NatTransportFactory(ITransportFactory factory, NatTransportContainer container)
        {
            _factory = factory;
        }

        /// <summary>The lowest port of the range.</summary>
        public int MinPort
        {
            get { return _factory.MinPort; }
            set { _factory.MinPort = value; }
        }

        /// <summary>The highest port of the range.</summary>
        public int MaxPort
        {
            get { return _factory.MaxPort; }
            set { _factory.MaxPort = value; }
        }

        /// <summary>The local address.</summary>
        public string LocalAddress => _factory.LocalAddress;

        /// <summary>The protocol of the wrapped factory.</summary>
        public TransportType TransportType => _factory.TransportType;

        /// <summary>A transport on a free port, or null.</summary>
        public ITransport CreateTransport(bool preferEvenPort) => _factory.CreateTransport(preferEvenPort);

        /// <summary>A transport on the port, or null.</summary>
        public ITransport CreateTransport(int localPort) => _factory.CreateTransport(localPort);

        /// <summary>Listens on the port.</summary>
        public bool ListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback) => _factory.ListenPort(port, callback);

        /// <summary>Stops listening on the port.</summary>
        public UnsubscribePortResult UnsubscribeListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback) => _factory.UnsubscribeListenPort(port, callback);

        /// <summary>Removes a transport.</summary>
        public void Remove(ITransport transport) => _factory.Remove(transport);

        /// <summary>Closes the factory.</summary>
        public void Close() => _factory.Close();
    }
}
