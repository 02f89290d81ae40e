/*
 * Keeps one TCP connection to an RTSP camera at a time. Connect closes any earlier connection,
 * connects within five seconds and starts a background thread that reads the socket until it ends.
 * Send writes a request's text as UTF-8 under the same lock that Connect and Close use to swap the
 * client and stream, so a write does not race that swap. The reader thread holds its own client
 * reference rather than the fields, so Close ends it by disposing that client: the read then fails
 * or returns zero and the loop exits.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.Camera
{
    /// <summary>
    /// The TCP connection of an RTSP client: connects to the host and port of the camera's URI
    /// (554 when none is given), writes requests and hands every chunk read (replies and
    /// interleaved media alike) to MessageReceived.
    /// </summary>
    internal class RtspTransportLayer : IRtspTransportLayer
    {
        private const int DefaultRtspPort = 554;
        private const int ConnectTimeoutMs = 5000;
        private static readonly OzLogSource LogSource = OzLogSource.Create("Rtsp Transport Layer");

        private readonly object _sync = new object();
        private TcpClient _client;
        private NetworkStream _stream;

        internal RtspTransportLayer(DependencyContainer container)
        {
        }

        public event EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> MessageReceived;

        public event EventHandler<OzLoggerEventArgs> Logged;

        public bool Connect(RtspConfig config)
        {
            try
            {
                Close();
                Uri uri = new Uri(config.OriginalRtspUri);
                int port = uri.Port > 0 ? uri.Port : DefaultRtspPort;
                var client = new TcpClient();
                // Wait blocks the caller for up to ConnectTimeoutMs; a refused connection surfaces
                // as an AggregateException, which the catch below logs.
                if (!client.ConnectAsync(uri.Host, port).Wait(ConnectTimeoutMs))
                {
                    client.Dispose();
                    OnLogged(LogLevel.Error, "Connection timed out: " + uri.Host + ":" + port);
                    return false;
                }
                lock (_sync)
                {
                    _client = client;
                    _stream = client.GetStream();
                }
                // Background thread, so an open connection does not keep the process alive.
                var reader = new Thread(() => ReadLoop(client)) { IsBackground = true, Name = "RTSP reader" };
                reader.Start();
                OnLogged(LogLevel.Debug, "Connected to " + uri.Host + ":" + port);
                return true;
            }
            catch (Exception ex)
            {
                OnLogged(LogLevel.Error, "Connection failed: " + ex.Message);
                return false;
            }
        }

        public bool Send(RtspRequest request)
        {
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(request.ToRtspString());
                lock (_sync)
                {
                    // Before Connect or after Close, this reports failure without a log entry.
                    if (_stream == null)
                    {
                        return false;
                    }
                    _stream.Write(bytes, 0, bytes.Length);
                }
                return true;
            }
            catch (Exception ex)
            {
                OnLogged(LogLevel.Error, "Sending failed: " + ex.Message);
                return false;
            }
        }

        public void Close()
        {
            lock (_sync)
            {
                _stream = null;
                _client?.Dispose();
                _client = null;
            }
        }

        private void ReadLoop(TcpClient client)
        {
            // Taken once, so every chunk is handed on with this same endpoint.
            var remote = (IPEndPoint)client.Client.RemoteEndPoint;
            byte[] buffer = new byte[65536];
            try
            {
                NetworkStream stream = client.GetStream();
                while (true)
                {
                    // Read returns 0 once the remote side closes. TCP keeps no message boundaries,
                    // so one chunk may hold part of a reply, several replies, or replies mixed
                    // with interleaved media, and handlers must reassemble them.
                    int read = stream.Read(buffer, 0, buffer.Length);
                    if (read <= 0)
                    {
                        break;
                    }
                    // Copied because the next Read reuses buffer while handlers may still hold the
                    // chunk.
                    byte[] chunk = new byte[read];
                    Buffer.BlockCopy(buffer, 0, chunk, 0, read);
                    MessageReceived?.Invoke(this, new GenericEventArgs<OzTuple<IPEndPoint, byte[]>>(new OzTuple<IPEndPoint, byte[]>(remote, chunk)));
                }
            }
            catch (Exception)
            {
            }
            // Logged both for an orderly end and for a read error, including one caused by Close.
            OnLogged(LogLevel.Debug, "Connection closed.");
        }

        private void OnLogged(LogLevel level, string message)
        {
            Logged?.Invoke(this, new OzLoggerEventArgs(new OzLogMessage(LogSource, level, string.Empty, message, false)));
        }
    }
}
