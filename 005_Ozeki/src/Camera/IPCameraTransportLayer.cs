using System;
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.Camera
{
    /// <summary>
    /// The camera server's RTSP connections: listens through the camera transport factory, makes
    /// an <see cref="IPCameraClient"/> for each accepted connection, cuts what arrives into RTSP
    /// messages for it (interleaved binary frames from the client are skipped) and sends its answers.
    /// </summary>
    internal class IPCameraTransportLayer : IIPCameraTransportLayer
    {
        private readonly DependencyContainer _container;
        private readonly IIPCameraTransportFactory _transportFactory;
        private readonly IPCameraClientContainer _clients;
        /// <summary>
        /// Connections are keyed by their endpoints. Data for a connection that is not in the
        /// dictionary, or has already closed, is silently dropped.
        /// </summary>
        private readonly ConcurrentDictionary<TransportInfo, ITransport> _transports = new ConcurrentDictionary<TransportInfo, ITransport>();

        public event EventHandler<GenericEventArgs<IInternalIPCameraClient>> ClientConnected;

        public event EventHandler<GenericEventArgs<IInternalIPCameraClient>> ClientDisconnected;

        public IPCameraTransportLayer(DependencyContainer container)
        {
            _container = container;
            _transportFactory = container.Resolve<IIPCameraTransportFactory>();
            _clients = container.Resolve<IPCameraClientContainer>();
            _transportFactory.TransportConnected += TransportFactory_TransportConnected;
        }

        public bool ListenPort(string localAddress, int port, TransportType protocol)
        {
            return _transportFactory.ListenPort(localAddress, port, protocol);
        }

        public bool StopListen(string localAddress, int port, TransportType protocol)
        {
            return _transportFactory.UnsubscribeListenPort(localAddress, port, protocol);
        }

        public void SendMessage(TransportInfo transport, string message)
        {
            SendData(transport, Encoding.UTF8.GetBytes(message));
        }

        public void SendData(TransportInfo transport, byte[] data)
        {
            if (_transports.TryGetValue(transport, out ITransport connection))
            {
                // Answers and the tracks' RTP share the connection: one write at a time.
                lock (connection)
                {
                    connection.Send(new BytesPacket(data));
                }
            }
        }

        private void TransportFactory_TransportConnected(object sender, GenericEventArgs<ITransport> e)
        {
            ITransport transport = e.Item;
            TransportInfo info = new TransportInfo(new IPEndPoint(IPAddress.Parse(transport.LocalAddress), transport.LocalPort), transport.Protocol,
                new IPEndPoint(IPAddress.Parse(transport.RemoteAddress), transport.RemotePort));
            IPCameraClient client = new IPCameraClient(_container, info);
            // Each connection has its own buffer, which holds a partial message until the rest of
            // it arrives.
            TCPStream received = new TCPStream();
            // The connection and client are registered before PacketReceived is hooked, so the
            // answer to the very first message can find its connection.
            _transports[info] = transport;
            _clients.Add(info, client);
            transport.PacketReceived += (s, packet) => OnDataReceived(client, received, packet.Item.Item2);
            transport.Closed += (s, args) => OnClosed(info);
            client.Disconnecting += (s, args) => _transportFactory.RemoveTransport(transport);
            ClientConnected?.Invoke(this, new GenericEventArgs<IInternalIPCameraClient>(client));
        }

        private static void OnDataReceived(IPCameraClient client, TCPStream received, byte[] data)
        {
            received.Write(data);
            while (true)
            {
                byte[] pending = received.Read();
                // A length of 0 means the buffered bytes do not yet hold a whole message; the loop
                // waits for more data.
                int length = RtspMessage.GetLength(pending);
                if (length == 0)
                {
                    return;
                }
                // Every complete message is consumed, including '$' frames, so the next message
                // starts at the front of the buffer.
                received.SetPosition(length);
                // Interleaved binary frames, which start with '$', are skipped; only text messages
                // reach the client.
                if (pending[0] != '$')
                {
                    client.OnMessageReceived(Encoding.UTF8.GetString(pending, 0, length));
                }
            }
        }

        private void OnClosed(TransportInfo info)
        {
            _transports.TryRemove(info, out _);
            // Remove returns null once the client is gone, so media is stopped and
            // ClientDisconnected is raised at most once per connection.
            IInternalIPCameraClient client = _clients.Remove(info);
            if (client == null)
            {
                return;
            }
            client.StopMedia();
            client.MediaManager.MediaSession.Close();
            ClientDisconnected?.Invoke(this, new GenericEventArgs<IInternalIPCameraClient>(client));
        }

        private sealed class BytesPacket : Ozeki.Network.IPacket
        {
            public BytesPacket(byte[] bytes)
            {
                Bytes = bytes;
            }

            public byte[] Bytes { get; private set; }
        }
    }
}
