/*
 * Wraps one UDP socket as an exclusive transport. Connect resolves and records a remote end point
 * and, on its first successful call, starts a receive loop. Send posts datagrams through pooled
 * SocketAsyncEventArgs. Close marks the transport closed, disposes the pool and passes the socket
 * to the factory's RemoveSocket. Asynchronous sends and receives both complete through
 * OperationCompleted, which routes on the last operation. Received datagrams are copied out and
 * raised through PacketReceived, and the loop keeps receiving until the transport closes or a
 * receive fails.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.Network
{
    internal class UDPRealTransport : ITransport
    {
        private ILog logger;
        private IPEndPoint remoteEndPoint;
        /// <summary>
        /// Set to 1 by Close through Interlocked.Exchange, so only the first Close does the
        /// teardown; Send and ProcessReceive read it to refuse work once closing has begun.
        /// </summary>
        private int closed = 0;//0 open, 1 closed.
        private Socket socket;
        /// <summary>
        /// Set in Close's finally block; ProcessReceive checks it after raising a packet, so a
        /// Close made from inside a PacketReceived handler stops the loop.
        /// </summary>
        private bool closedFlag;
        private object unusableEventArg;
        /// <summary>
        /// Receive args for the single receive loop, created on the first successful Connect and
        /// reused for every later receive.
        /// </summary>
        private SocketAsyncEventArgs receiveSocketAsyncEventArgs;
        private SocketEventArgsPool socketEventArgsPool;
        private UDPRealTransportFactory transportFactory;

        public UDPRealTransport(Socket socket, UDPRealTransportFactory transportFactory)
        {
            this.socket = socket;
            this.transportFactory = transportFactory;
            // OperationCompleted is the completion callback for every args the pool hands out,
            // both sends and receives.
            socketEventArgsPool = new SocketEventArgsPool(OperationCompleted, 8192, 100, 5);

            // The socket must already have a local end point, which supplies the address family
            // and the local address and port; otherwise the cast yields null and reading its
            // family throws.
            var idp = (IPEndPoint)socket.LocalEndPoint;
            this.AddressFamily = idp.AddressFamily;

            LocalAddress = idp.Address.ToString();
            LocalPort = idp.Port;

            unusableEventArg = new object();

            logger = LogManager.GetLogger("Network.UDP.Transport." + idp.ToString().Replace('.', '_'));
            LogManager.LogWithCode(logger, 10000, "UDP");
        }

        /// <summary>
        /// Returns the address family of the connection.
        /// </summary>
        public AddressFamily AddressFamily { get; private set; }

        public string RemoteAddress { get; private set; }

        public string LocalAddress { get; private set; }

        public int LocalPort { get; private set; }

        public int RemotePort { get; private set; }

        public bool IsConnected { get; private set; }

        public TransportShareMode ShareMode => TransportShareMode.Exclusive;

        public bool Connect(string host, int port)
        {
            // The same host string and port count as already connected and skip resolution; the
            // match is textual, so a host name and its IP address are different targets.
            if (host == RemoteAddress && port == RemotePort)
            {
                return true;
            }

            // The host is resolved in the socket's own family, so an IPv6 socket asks for an IPv6
            // end point.
            bool useIPv6 = AddressFamily == AddressFamily.InterNetworkV6;
            remoteEndPoint = IPEndPointResolver.CreateIPEndPoint(host, port, useIPv6);

            if (remoteEndPoint == null)
            {
                LogManager.LogWithCode(logger, 10003, host, port);
                return false;
            }
            
            RemoteAddress = host;
            RemotePort = port;
            
            // The receive loop takes datagrams from any source, so a running one goes on for the
            // new remote end point; only the first connect starts one.
            if (receiveSocketAsyncEventArgs == null)
            {
                // StartReceiveLoop may process datagrams inline before returning, so Connect can
                // raise PacketReceived on the caller's thread.
                receiveSocketAsyncEventArgs = socketEventArgsPool.CreateReceiveSocketEventArgs(remoteEndPoint);
                StartReceiveLoop(receiveSocketAsyncEventArgs);
            }

            IsConnected = true;
            LogManager.LogWithCode(logger, 10001, host, port);
            return true;
        }

        public void Send(IPacket packet, IPEndPoint remoteEP = null)
        {
            try
            {
                if (closed == 1)
                {
                    LogManager.LogWithCode(logger, 10005);
                    return;
                }

                // An explicit target wins; otherwise the connected end point is used, and with
                // neither the packet is dropped after a log entry.
                remoteEP = remoteEP ?? remoteEndPoint;

                if (remoteEP == null)
                {
                    LogManager.LogWithCode(logger, 10004);
                    return;
                }

                var packetBuffer = packet.Bytes;
                var sendArgs = socketEventArgsPool.CreateSendSocketEventArgs(packetBuffer, remoteEP);

                if (Logger.Opened && LoggerEx.NetworkTraceLevelEnabled())
                    LogManager.LogWithCode(logger, 10008, Convert.ToBase64String(packetBuffer));

                // SendToAsync returns false when the send finished synchronously; the completion
                // callback is then not raised, so SendCompleted is called here to return the args
                // to the pool.
                if (!socket.SendToAsync(sendArgs))
                    SendCompleted(sendArgs);

            }
            catch (ObjectDisposedException) // Just eat when the socket closed.
            {
            }
            catch (Exception e)
            {
                // Any other failure is logged, the transport is closed and the exception rethrown,
                // so the caller sees it after teardown.
                LogManager.LogWithCode(logger, 10112, e.Message);
                Close();
                throw;
            }
        }

        public event EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketReceived;
        public event EventHandler<EventArgs> Closed;

        public TransportType Protocol => TransportType.Udp;
        
        public EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> PacketHandler { get; set; }

        public void Close()
        {
            // Only the call that moves closed from 0 to 1 proceeds; repeated or concurrent calls
            // return at once.
            if (Interlocked.Exchange(ref closed, 1) != 0)
            {
                return;
            }
            try
            {
                socketEventArgsPool.Dispose();
                transportFactory.RemoveSocket(socket);
                LogManager.LogWithCode(logger, 10006);
            }
            catch
            {
                LogManager.LogWithCode(logger, 10007, "");
            }
            finally
            {
                // The finally block runs even if disposing the pool or removing the socket throws,
                // so IsConnected, closedFlag and the Closed event are always updated.
                IsConnected = false;
                closedFlag = true;
                OnClosed();
            }
        }

        private void OnClosed()
        {
            var handler = this.Closed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        
        private void OperationCompleted(object sender, SocketAsyncEventArgs e)
        {
            // One callback serves sends and receives, so the last operation decides the route.
            var operation = e.LastOperation;
            switch (operation)
            {
                case SocketAsyncOperation.ReceiveFrom:
                    ReceiveCompleted(e);
                    break;
                case SocketAsyncOperation.SendTo:
                    SendCompleted(e);
                    break;
                default:
                    logger.Log(Ozeki.LogLevel.Error, 10011, "Not expected operation.");
                    break;
            }
        }

        private void SendCompleted(SocketAsyncEventArgs e)
        {
            if (e.LastOperation != SocketAsyncOperation.SendTo)
                return;

            if (e.SocketError != SocketError.Success)
            {
                LogManager.LogWithCode(logger, 10009, e.BytesTransferred, e.SocketError);
            }

            // Whether the send succeeded or not, its args go back to the pool.
            socketEventArgsPool.RemoveSendSocketEventArgs(e);
        }

        private void ReceiveCompleted(SocketAsyncEventArgs e)
        {
            // False means the loop must stop (closed, args with a token, or a failure); otherwise
            // a new receive is posted.
            if(!ProcessReceive(e))
                return;

            StartReceiveLoop(e);
        }

        private void StartReceiveLoop(SocketAsyncEventArgs args)
        {
            // Loops rather than recursing while ReceiveFromAsync completes synchronously, so a
            // burst of ready datagrams doesn't deepen the stack; once a receive is pending,
            // OperationCompleted later resumes through ReceiveCompleted.
            do
            {
                bool pending;
                try
                {
                    pending = socket.ReceiveFromAsync(args);
                }
                catch (Exception e)
                {
                    LogManager.LogWithCode(logger, 10111, e.Message);
                    //We want no exceptions from this method because if something happens in a critical part of the code,
                    //part that we don't want to stop, OperationCompleted could stop.
                    return;
                }

                if (pending) return;
            } while (ProcessReceive(args));
        }

        private bool ProcessReceive(SocketAsyncEventArgs e)
        {
            try
            {
                if (e.LastOperation != SocketAsyncOperation.ReceiveFrom)
                {
                    //Should not come here!
                    return false;
                }
                
                if (closed == 1)
                {
                    return false;
                }

                // Args carrying a UserToken are handed back through RemoveReceiveSocketEventArgs
                // and end the loop.
                if (e.UserToken != null)
                {
                    socketEventArgsPool.RemoveReceiveSocketEventArgs(e);
                    return false;
                }

                byte[] buffer = null;
                IPEndPoint remoteEndpoint = null;

                // Zero bytes or a socket error raise no event but still return true below, so the
                // loop keeps receiving.
                if (e.BytesTransferred > 0 && e.SocketError == SocketError.Success)
                {
                    // The data is copied because e.Buffer is reused by the next receive; for
                    // example 172 bytes at offset 0 become a fresh 172-byte array.
                    buffer = new byte[e.BytesTransferred];
                    Array.Copy(e.Buffer, e.Offset, buffer, 0, e.BytesTransferred);
                    remoteEndpoint = (IPEndPoint)e.RemoteEndPoint;
                }

                if (buffer != null && remoteEndpoint != null)
                {
                    OnPacketReceived(remoteEndpoint, buffer);
                }
                
                if (closedFlag) return false;
                return true;
            }
            catch (ObjectDisposedException) // Just eat when the socket closed.
            {
                return false;
            }
            catch (Exception ex)
            {
                // Unexpected failures log the message with the stack trace and close the
                // transport, which also ends the loop.
                LogManager.LogWithCode(logger, 10012, ex.Message + "\n" + ex.StackTrace);
                Close();
                return false;
            }

        }

        private void OnPacketReceived(IPEndPoint remoteEndpoint, byte[] buffer)
        {
            // Copying the handler to a local keeps a concurrent unsubscribe from nulling it
            // between check and call; with no subscriber the datagram is dropped.
            var eventHandler = PacketReceived;
            if (eventHandler != null)
            {
                var eventArgs = new GenericEventArgs<OzTuple<IPEndPoint, byte[]>>(new OzTuple<IPEndPoint, byte[]>(remoteEndpoint, buffer));
                eventHandler(this, eventArgs);
            }
        }
    }
}
