using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.Network
{
    /// <summary>
    /// Hands out socket event arguments wired to one completion handler. Send arguments are reused
    /// after they are returned; receive arguments get a fresh buffer and are dropped when returned,
    /// because their operation may still be pending on a closing socket.
    /// </summary>
    internal class SocketEventArgsPool : IDisposable
    {
        private readonly EventHandler<SocketAsyncEventArgs> _completed;
        private readonly int _bufferSize;
        private readonly int _maxPooled;
        private readonly ConcurrentQueue<SocketAsyncEventArgs> _pool = new ConcurrentQueue<SocketAsyncEventArgs>();
        private int _disposed;

        /// <param name="completed">Attached to Completed of every argument, so the sender is the socket.</param>
        /// <param name="bufferSize">The receive buffer size.</param>
        /// <param name="maxPooled">At most this many returned arguments are kept.</param>
        /// <param name="prefill">This many arguments are made in advance.</param>
        public SocketEventArgsPool(EventHandler<SocketAsyncEventArgs> completed, int bufferSize = 8192, int maxPooled = 100, int prefill = 0)
        {
            _completed = completed;
            _bufferSize = bufferSize;
            _maxPooled = maxPooled;
            for (int i = 0; i < prefill && i < maxPooled; i++)
            {
                _pool.Enqueue(NewArgs());
            }
        }

        private SocketAsyncEventArgs NewArgs()
        {
            var args = new SocketAsyncEventArgs();
            args.Completed += _completed;
            return args;
        }

        private SocketAsyncEventArgs Take(byte[] buffer, IPEndPoint remote)
        {
            if (!_pool.TryDequeue(out SocketAsyncEventArgs args))
            {
                args = NewArgs();
            }
            args.SetBuffer(buffer, 0, buffer.Length);
            args.RemoteEndPoint = remote;
            args.UserToken = null;
            return args;
        }

        /// <summary>
        /// Arguments for a receive from any sender of the given address family, with a new buffer.
        /// </summary>
        public SocketAsyncEventArgs CreateReceiveSocketEventArgs(IPEndPoint remote)
        {
            return Take(new byte[_bufferSize], remote);
        }

        /// <summary>
        /// Arguments for sending the data to the remote end point.
        /// </summary>
        public SocketAsyncEventArgs CreateSendSocketEventArgs(byte[] data, IPEndPoint remote)
        {
            return Take(data, remote);
        }

        /// <summary>
        /// Returns send arguments after their operation ended; failed ones are not reused.
        /// </summary>
        public void RemoveSendSocketEventArgs(SocketAsyncEventArgs args, bool failed = false)
        {
            args.UserToken = null;
            if (failed || Volatile.Read(ref _disposed) != 0 || _pool.Count >= _maxPooled)
            {
                Drop(args);
                return;
            }
            args.SetBuffer(null, 0, 0);
            _pool.Enqueue(args);
        }

        /// <summary>
        /// Gives up receive arguments; a receive still pending on them ends with a null token.
        /// </summary>
        public void RemoveReceiveSocketEventArgs(SocketAsyncEventArgs args)
        {
            args.UserToken = null;
            Drop(args);
        }

        private void Drop(SocketAsyncEventArgs args)
        {
            args.Completed -= _completed;
            args.Dispose();
        }

        /// <summary>
        /// Drops the kept arguments; arguments returned later are dropped too.
        /// </summary>
        public void Dispose()
        {
            Interlocked.Exchange(ref _disposed, 1);
            while (_pool.TryDequeue(out SocketAsyncEventArgs args))
            {
                Drop(args);
            }
        }
    }

    /// <summary>
    /// Creates bound sockets.
    /// </summary>
    internal static class SocketFactory
    {
        /// <summary>
        /// Creates a socket of the protocol bound to the local address and port, with the given send
        /// and receive buffer size. Returns null if the address cannot be resolved (code 10107) or
        /// the port cannot be bound (code 10106).
        /// </summary>
        public static Socket CreateSocket(TransportType type, string localAddress, int localPort, int bufferSize, ILog logger)
        {
            IPEndPoint localEndPoint = IPEndPointResolver.CreateIPEndPoint(localAddress, localPort, false);
            if (localEndPoint == null)
            {
                LogManager.LogWithCode(logger, 10107, localAddress, localPort);
                return null;
            }
            bool udp = type == TransportType.Udp;
            var socket = new Socket(localEndPoint.AddressFamily, udp ? SocketType.Dgram : SocketType.Stream, udp ? ProtocolType.Udp : ProtocolType.Tcp);
            try
            {
                socket.SendBufferSize = bufferSize;
                socket.ReceiveBufferSize = bufferSize;
                socket.Bind(localEndPoint);
                return socket;
            }
            catch (SocketException ex)
            {
                LogManager.LogWithCode(logger, 10106, localPort, ex.Message);
                socket.Close();
                return null;
            }
        }
    }

    /// <summary>
    /// What a UDP proxy factory keeps per socket: the pending receive arguments, the listen callback
    /// and the number of transports sharing the socket.
    /// </summary>
    internal class Token
    {
        private int _transportsNumber;

        public Token(Socket socket, SocketAsyncEventArgs socketAsyncEventArgs)
        {
            Socket = socket;
            SocketAsyncEventArgs = socketAsyncEventArgs;
        }

        /// <summary>The socket; null once the token is invalidated.</summary>
        public Socket Socket { get; private set; }

        /// <summary>The receive arguments of the socket.</summary>
        public SocketAsyncEventArgs SocketAsyncEventArgs { get; private set; }

        /// <summary>The listen callback of the port, if any.</summary>
        public EventHandler<GenericEventArgs<ITransport>> Callback { get; set; }

        /// <summary>The number of transports sharing the socket.</summary>
        public int TransportsNumber => Volatile.Read(ref _transportsNumber);

        public void IncrementTransportsNumber()
        {
            Interlocked.Increment(ref _transportsNumber);
        }

        public void DecrementTransportsNumber()
        {
            Interlocked.Decrement(ref _transportsNumber);
        }

        /// <summary>
        /// Cuts the token from its socket, so a late receive completion stops.
        /// </summary>
        public void Invalidate()
        {
            Socket = null;
        }
    }
}
