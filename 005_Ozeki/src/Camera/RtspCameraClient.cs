/*
 * Drives an RTSP camera session over a transport layer. Connect opens the connection and sends the
 * first request. Each received chunk is buffered until it forms a complete message, then parsed
 * and handed to the state handler, whose next request is sent back; data that does not parse as a
 * response goes to the state handler as TCP-carried RTP. The client relays the state handler's and
 * media channel handler's events and log messages to its own subscribers. Disconnect sends a
 * TEARDOWN and starts a two-second timer whose expiry feeds the state handler a synthetic OK
 * reply. One lock object serialises connecting, receiving and sending.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;
using Timer = System.Timers.Timer;

namespace Ozeki.Camera
{
    internal class RtspCameraClient : IRtspClient, IDisposable
    {
        /// <summary>
        /// Guards the transport, the receive buffer and Send. Send takes it again inside callers
        /// that already hold it, which C# lock allows because Monitor is reentrant on the same
        /// thread.
        /// </summary>
        private object _sync;
        internal RtspConfig Config;
        internal RtspClientInfo ClientInfo { get; set; }
        internal RtspStateHandler StateHandler { get; private set; }

        private RtspTransportLayer _transportLayer;
        private RtspParser _parser;
        private MediaChannelHandler _mediaChannelHandler;
        private Timer _tearDownTimer;
        /// <summary>
        /// True from the streaming-started event until a data timeout or error. While true,
        /// received chunks without a blank-line header terminator are parsed at once instead of
        /// waiting for more data.
        /// </summary>
        private bool _playing;

        /// <summary>
        /// Markers used to find messages in the buffer: the status-line prefix, the length header
        /// and the blank line that ends RTSP headers.
        /// </summary>
        private readonly string RTSP = "RTSP";
        private readonly string ContentLength = "Content-Length:";
        private readonly string DoubleCRLF = "\r\n\r\n";

        /// <summary>
        /// Receive buffer. Chunks are appended here until a complete message is found, and
        /// RtspParse empties it after every parse attempt, so bytes trailing a parsed message are
        /// dropped.
        /// </summary>
        private string _rtspMessage;
        private bool _isLogSubscribed;
        /// <summary>
        /// CSeq of the last TEARDOWN sent. A value of -1 means none has been sent, and the timer's
        /// synthetic reply then uses CSeq 1.
        /// </summary>
        private int _tearDownCseq = -1;
        /// <summary>
        /// Stops Disconnect from sending a second TEARDOWN; only Connect clears it.
        /// </summary>
        private bool _tearDownRequested = false;

        public bool IsRunning { get; private set; }
        public RtspConnectionInfo ConnectionInfo { get; private set; }
        public event EventHandler<MediaData> MediaDataReceived;
        public event EventHandler<EventArgs> DataTimeoutOccurred;
        public event EventHandler<EventArgs> StreamingStarted;
        public event EventHandler<RtspErrorEventArgs> ErrorOccurred;
        public event EventHandler<GenericEventArgs<RtspClientInfo>> SetupCompleted;
        public event EventHandler Disposed;

        public event EventHandler<RtspHeadReceivedArgs> RtspHeadRecevied;

        /// <summary>
        /// With a null config the constructor returns after creating the lock, and every component
        /// stays null until Config is set and Init is called.
        /// </summary>
        internal RtspCameraClient(DependencyContainer container, RtspConfig config, RtspClientInfo info = null)
        {
            _sync = new object();
            if (config == null)
            {
                return;
            }
            Config = config;
            Init(container, info);
        }

        /// <summary>
        /// Init reads Config, so Config must already be set. A given info is reused as it is: its
        /// supported methods are copied into the connection info, with authentication marked not
        /// required. Otherwise a fresh info is filled from the config's URI, credentials and
        /// protocol.
        /// </summary>
        internal void Init(DependencyContainer container, RtspClientInfo info = null)
        {
            _sync = new object();
            // Two-second limit for the camera's TEARDOWN reply; the Elapsed handler supplies the
            // fallback.
            _tearDownTimer = new Timer(2000);
            _tearDownTimer.Elapsed += _tearDownTimer_Elapsed;
            ConnectionInfo = new RtspConnectionInfo(Config);
            _mediaChannelHandler = new MediaChannelHandler(container, ConnectionInfo);
            _parser = new RtspParser();

            if (info != null)
            {
                ClientInfo = info;
                ConnectionInfo.SetSupportedMethods(ClientInfo.SupportedMethods);
                ConnectionInfo.AuthenticationRequired = false;
            }
            else
            {
                ClientInfo = new RtspClientInfo();
                ClientInfo.OriginalRtspUri = Config.OriginalRtspUri;
                ClientInfo.Username = Config.Credential.UserName;
                ClientInfo.Password = Config.Credential.Password;
                ClientInfo.Protocol = Config.Protocol;
            }

            StateHandler = new RtspStateHandler(container, ConnectionInfo, _mediaChannelHandler, ClientInfo);

            // A stored SDP is passed to the state handler, so a reused client info carries its
            // earlier session description.
            if (!string.IsNullOrEmpty(ClientInfo.SDP))
            {
                StateHandler.SetSDP(ClientInfo.SDP);
            }

            _transportLayer = new RtspTransportLayer(container);
            OnLogged(LogLevel.Debug, "Rtsp client is created.");
            LogSubscribe();

            _rtspMessage = string.Empty;
        }

        private static readonly OzLogSource LogSource = OzLogSource.Create("Rtsp Client");

        public event EventHandler<OzLoggerEventArgs> Logged;

        /// <summary>
        /// Messages are raised only while subscribed, so anything logged before LogSubscribe runs
        /// is discarded.
        /// </summary>
        private void OnLogged(LogLevel level, string message)
        {
            if (_isLogSubscribed)
            {
                OzLogMessage message1 = new OzLogMessage(LogSource, level, string.Empty, message, false);
                Logged?.Invoke(this, new OzLoggerEventArgs(message1));
            }
        }

        private void OnLogged(OzLogMessage message)
        {
            if (_isLogSubscribed)
            {
                Logged?.Invoke(this, new OzLoggerEventArgs(message));
            }
        }

        /// <summary>
        /// Subscribes to the logger events if it is not subscribed yet.
        /// </summary>
        internal void LogSubscribe()
        {
            if (!_isLogSubscribed)
            {
                if (ConnectionInfo != null)
                {
                    ConnectionInfo.Logged += On_Logged;
                }

                if (_mediaChannelHandler != null)
                {
                    _mediaChannelHandler.Logged += On_Logged;
                }

                if (_transportLayer != null)
                {
                    _transportLayer.Logged += On_Logged;
                }

                if (StateHandler != null)
                {
                    StateHandler.Logged += On_Logged;
                }

                _isLogSubscribed = true;
            }
        }

        /// <summary>
        /// Unsubscribes to the logger events if it is subscribed.
        /// </summary>
        internal void LogUnSubscribe()
        {
            if (_isLogSubscribed)
            {
                if (ConnectionInfo != null)
                {
                    ConnectionInfo.Logged -= On_Logged;
                }

                if (_mediaChannelHandler != null)
                {
                    _mediaChannelHandler.Logged -= On_Logged;
                }

                if (_transportLayer != null)
                {
                    _transportLayer.Logged -= On_Logged;
                }

                if (StateHandler != null)
                {
                    StateHandler.Logged -= On_Logged;
                }

                _isLogSubscribed = false;
            }
        }

        private void On_Logged(object sender, OzLoggerEventArgs e)
        {
            OnLogged(e.LogMessage);
        }

        private void WireUpEvents()
        {
            StateHandler.TeardownRequested += _messageHandler_TeardownRequested;
            StateHandler.SetupCompleted += StateHandler_SetupCompleted;
            StateHandler.RefreshSessionTimeout += _messageHandler_RefreshSessionTimeout;
            StateHandler.StreamingStarted += _stateHandler_StreamingStarted;
            StateHandler.ErrorOccurred += _stateHandler_ErrorOccurred;
            _mediaChannelHandler.MediaDataReceived += _mediaChannelHandler_MediaDataReceived;
            _mediaChannelHandler.DataTimeoutOccurred += _mediaChannelHandler_DataTimeoutOccurred;
            _transportLayer.MessageReceived += _transportLayer_RtspMessageReceived;
        }

        private void StateHandler_SetupCompleted(object sender, EventArgs e)
        {
            OnSetupCompleted();
        }

        private void OnSetupCompleted()
        {
            SetupCompleted?.Invoke(this, new GenericEventArgs<RtspClientInfo>(ClientInfo));
        }

        private void WireDownEvents()
        {
            StateHandler.TeardownRequested -= _messageHandler_TeardownRequested;
            StateHandler.RefreshSessionTimeout -= _messageHandler_RefreshSessionTimeout;
            StateHandler.SetupCompleted -= StateHandler_SetupCompleted;
            StateHandler.StreamingStarted -= _stateHandler_StreamingStarted;
            StateHandler.ErrorOccurred -= _stateHandler_ErrorOccurred;
            _mediaChannelHandler.MediaDataReceived -= _mediaChannelHandler_MediaDataReceived;
            _mediaChannelHandler.DataTimeoutOccurred -= _mediaChannelHandler_DataTimeoutOccurred;
            _transportLayer.MessageReceived -= _transportLayer_RtspMessageReceived;
        }

        /// <summary>
        /// Keeps the server session alive by sending the request the state handler supplies. Send
        /// drops it if the client is no longer running.
        /// </summary>
        private void _messageHandler_RefreshSessionTimeout(object sender, RefreshSessionTimeoutEventArgs e)
        {
            RtspRequest request = e.GetParameterRequest;
            Send(request);
            OnLogged(LogLevel.Debug, $"Refresh session time out");
        }

        private void _mediaChannelHandler_MediaDataReceived(object sender, MediaData e)
        {
            OnMediaDataReceived(e);
        }

        /// <summary>
        /// Handles the state handler's teardown event. The timer is stopped so it cannot fire
        /// again, the transport is closed under the lock, and all handlers are detached.
        /// </summary>
        private void _messageHandler_TeardownRequested(object sender, EventArgs e)
        {
            _tearDownTimer.Stop();
            IsRunning = false;
            _playing = false;

            lock (_sync)
            {
                _transportLayer.Close();
            }

            WireDownEvents();
            OnLogged(LogLevel.Debug, $"Tear down requested");
        }

        private void _stateHandler_StreamingStarted(object sender, EventArgs e)
        {
            OnStreamingStarted();
            _playing = true; 
        }

        /// <summary>
        /// Clearing _playing makes the receive path wait again for complete headers.
        /// </summary>
        private void _mediaChannelHandler_DataTimeoutOccurred(object sender, EventArgs e)
        {
            _playing = false;
            OnDataTimeoutOccurred();
            OnLogged(LogLevel.Error, "Data time out occured in media channel.");
        }

        /// <summary>
        /// An error clears IsRunning, so Connect may be called again and Send stops transmitting.
        /// </summary>
        private void _stateHandler_ErrorOccurred(object sender, RtspErrorEventArgs e)
        {
            _playing = false;
            IsRunning = false;
            OnErrorOccurred(e);
            OnLogged(LogLevel.Error, $"Error type: {e.ErrorType}");
        }

        private void OnMediaDataReceived(MediaData e)
        {
            MediaDataReceived?.Invoke(this, e);
        }

        private void OnDataTimeoutOccurred()
        {
            DataTimeoutOccurred?.Invoke(this, EventArgs.Empty);
        }

        private void OnStreamingStarted()
        {
            StreamingStarted?.Invoke(this, EventArgs.Empty);
        }

        private void OnErrorOccurred(RtspErrorEventArgs e)
        {
            ErrorOccurred?.Invoke(this, e);
        }

        private void OnRtspHeadReceived(string message)
        {
            RtspHeadRecevied?.Invoke(this, new RtspHeadReceivedArgs(message));
        }

        public void Dispose()
        {
            // Disconnect returns true only when the client was running.
            if (Disconnect())
            {
                OnLogged(LogLevel.Debug, $"RTSP client disconnected is successful.");
                // The reply and the timer are unwired below, so a pending teardown is finished
                // now: the media channels close and the teardown handler closes the transport.
                // The lock is taken first, as the reply handler does, before the state handler's.
                lock (_sync)
                {
                    if (_tearDownRequested)
                    {
                        // The timer is passed as the sender because the handler stops its sender.
                        _tearDownTimer_Elapsed(_tearDownTimer, null);
                    }
                }
            }
            else
            {
                OnLogged(LogLevel.Debug, $"RTSP client is already disconnected.");
            }
            // Unwiring runs on both branches. It is harmless when the teardown handler has already
            // removed the handlers, since removing a detached delegate does nothing.
            WireDownEvents();
            _tearDownTimer.Elapsed -= _tearDownTimer_Elapsed;
            _tearDownTimer.Stop();
            _tearDownTimer.Dispose();
            Disposed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns false without doing anything if already running. It also returns false, after
        /// raising a Connection error, if the transport cannot connect.
        /// </summary>
        public bool Connect()
        {
            lock (_sync)
            {
                if (IsRunning)
                {
                    return false;
                }

                // Unwiring first makes the rewiring idempotent, so repeated Connect calls never
                // attach the same handler twice.
                WireDownEvents();
                WireUpEvents();

                if (!_transportLayer.Connect(Config))
                {
                    RtspErrorEventArgs error = new RtspErrorEventArgs(RtspErrorType.Connection);
                    OnErrorOccurred(error);
                    OnLogged(LogLevel.Error, $"Error type: {error.ErrorType}");
                    return false;
                }
                
                
                // Set before the first Send, which silently drops requests while the client is not
                // running.
                IsRunning = true;

                //Maybe the camera ip address has changed during network traversal
                if (StateHandler.AfterFirstConnect)
                {
                    StateHandler.State = RtspState.Initial;
                    StateHandler.TrackIndex = 0;
                    StateHandler.AfterFirstConnect = false;
                    ConnectionInfo.ClearTrack();
                    ConnectionInfo.ClearPendingRequests();
                    ConnectionInfo.RtspUri = ConnectionInfo.OriginalRtspUri;
                }
                else
                {
                    // A first connection keeps its tracks and pending requests and resets only the
                    // state and the authentication flag.
                    StateHandler.State = RtspState.Initial;
                    StateHandler.ConnectionInfo.AuthenticationRequired = false;
                }

                // Each connection starts a fresh RTSP session: CSeq counting restarts, the session
                // ID is empty and a new TEARDOWN is allowed.
                StateHandler.RequestFactory.ResetCSeq();
                ConnectionInfo.Session = string.Empty;
                _tearDownRequested = false;

                // With no response to react to, the state handler yields the opening request for
                // the Initial state.
                RtspRequest request = StateHandler.GetNextRequest(null);
                Send(request);
                OnLogged(LogLevel.Debug, $"Rtsp client is connected");
                return true;
            }
        }

        /// <summary>
        /// Returns false when not running. Otherwise it tears down and returns true, even when
        /// TearDown sends nothing because a teardown is already pending or the state handler gives
        /// none.
        /// </summary>
        public bool Disconnect()
        {
            lock (_sync)
            {
                if (!IsRunning)
                {
                    return false;
                }

                OnLogged(LogLevel.Debug, $"Rtsp client is disconnected");
                TearDown();
                return true;
            }
        }

        /// <summary>
        /// Runs for every chunk the transport receives. Bytes are decoded with Encoding.Default and
        /// appended to the buffer, so a reply split across chunks is reassembled. Any exception
        /// during parsing is logged, and this handler does not clear the buffer.
        /// </summary>
        private void _transportLayer_RtspMessageReceived(object sender, GenericEventArgs<OzTuple<IPEndPoint, byte[]>> e)
        {
            lock (_sync)
            {
                if (!IsRunning)
                {
                    return;
                }

                try
                {
                    string rtspMessage = Encoding.Default.GetString(e.Item.Item2);

                    if (string.IsNullOrEmpty(rtspMessage))
                    {
                        return;
                    }
                    OnLogged(LogLevel.Debug, $"RTSP message received:\r\n{rtspMessage}");
                    // Bare LF, bare CR and LF-CR each become CRLF. For example, "CSeq: 2\nSession:
                    // 5\n\n" becomes "CSeq: 2\r\nSession: 5\r\n\r\n", so the blank-line checks
                    // below see one terminator form.
                    _rtspMessage += Regex.Replace(rtspMessage, @"\r\n?|\n\r?", "\r\n");

                    parseRtspMessage(_rtspMessage, e);
                }
                catch (Exception)
                {
                    OnLogged(LogLevel.Error, $"Error occured during RTSP parse. Message: {_rtspMessage}");
                }
            }
        }

        /// <summary>
        /// Decides whether the buffer holds a complete message. With a blank line and no
        /// Content-Length, the buffer is parsed. With Content-Length, the body length decides. If
        /// that length cannot be read, the buffer is parsed only while streaming and is otherwise
        /// kept.
        /// </summary>
        private void parseRtspMessage(string rtspMessage, GenericEventArgs<OzTuple<IPEndPoint, byte[]>> e)
        {
            if (!rtspMessage.Contains(DoubleCRLF) && !_playing) return; // This is the case if only starts with RTSP or data is incomplete
            if (rtspMessage.Contains(DoubleCRLF) && !rtspMessage.Contains(ContentLength))
            {
                RtspParse(rtspMessage, e);
                return;
            }
            if (parseRtspMessage_IfContentLengthDefined(rtspMessage, e)) 
                return;

            if (!_playing) return;
            RtspParse(rtspMessage, e);
        }

        /// <summary>
        /// Returns true when it has either parsed the buffer or decided to wait for more body
        /// bytes. It returns false when there is no blank line, no Content-Length, or no readable
        /// length in the first part.
        /// </summary>
        private bool parseRtspMessage_IfContentLengthDefined(string rtspMessage, GenericEventArgs<OzTuple<IPEndPoint, byte[]>> e)
        {
            if (!rtspMessage.Contains(DoubleCRLF) || !rtspMessage.Contains(ContentLength)) return false;

            // Splitting on the blank line yields the header and the body. Empty entries are
            // removed, so a message that ends in the blank line loses it from its last part.
            string[] rtspMessageParts = rtspMessage.Split(new string[] { DoubleCRLF }, StringSplitOptions.RemoveEmptyEntries);
            int contentLength = getContentLength(rtspMessageParts[0]);
            if (contentLength < 0) return false;

            // Example: headers with "Content-Length: 10" followed by a 7-character body give two
            // parts. Since 7 < 10, true is returned and the buffer is kept until the next chunk
            // completes the body.
            if (rtspMessageParts.Length == 2)
            {
                if (rtspMessage.EndsWith(DoubleCRLF))
                {
                    // Restores the trailing blank line that the split removed, because it counts
                    // toward the body length.
                    rtspMessageParts[1] += DoubleCRLF;
                }

                if (rtspMessageParts[1].Length < contentLength) 
                    return true;

                RtspParse(rtspMessage, e);
                return true;
            }

            // With only a header part, or more than two parts, a positive length waits for more
            // data; a length of zero means the message is complete.
            if (contentLength > 0)
            {
                return true;
            }
            RtspParse(rtspMessage, e);
            return true;
        }

        /// <summary>
        /// Reads the number after the first case-sensitive "Content-Length:" up to the line end.
        /// int.TryParse accepts the leading space, so "Content-Length: 120" gives 120. A missing
        /// header, empty input or a non-number gives -1.
        /// </summary>
        private int getContentLength(string rtspMessage)
        {
            if (string.IsNullOrEmpty(rtspMessage))
            {
                return -1;
            }

            if (!rtspMessage.Contains(ContentLength))
            {
                return -1;
            }

            string message = rtspMessage.Substring(rtspMessage.IndexOf(ContentLength) + ContentLength.Length);

            if (message.Contains("\r\n"))
            {
                message = message.Substring(0, message.IndexOf("\r\n"));
            }

            if (!int.TryParse(message, out int contentLength))
            {
                return -1;
            }

            return contentLength;
        }

        private void RtspParse(string rtspMessage, GenericEventArgs<OzTuple<IPEndPoint, byte[]>> e)
        {
            string message = rtspMessage;
            // Only a buffer that starts with the status line raises the head event, and the event
            // carries the whole buffer, including any body.
            if (message.StartsWith(RTSP))
            {
                OnRtspHeadReceived(rtspMessage);
            }

            // When other bytes precede the first "RTSP", parsing starts there and stops before the
            // first blank line, so any body is left out.
            if (!message.StartsWith(RTSP) && message.Contains(RTSP))
            {
                string tempMessage = message.Substring(message.IndexOf(RTSP));
                if (tempMessage.Contains("\r\n\r\n"))
                {
                    rtspMessage = tempMessage.Substring(0, tempMessage.IndexOf("\r\n\r\n"));
                }
                else
                {
                    rtspMessage = tempMessage;
                }
            }

            RtspResponse response = _parser.Parse(rtspMessage) as RtspResponse;
            // Anything that is not a response with a status line is treated as RTP over TCP. The
            // raw bytes of this receive event, not the buffer, go to the state handler, and the
            // buffer is emptied.
            if (response == null || response.StatusLine == null)
            {
                if (e != null)
                {
                    StateHandler.OnTcpRtpReceived(e.Item.Item1, e.Item.Item2);
                }

                _rtspMessage = string.Empty;
                return;
            }

            // The state handler turns the response into the next request. A null result means it
            // has nothing to send, which is logged with the status.
            RtspRequest request = StateHandler.GetNextRequest(response);

            if (request == null)
            {
                OnLogged(LogLevel.Error, $"Rtsp request is null. {response.StatusLine.Status}");
            }
            else
            {
                Send(request);
                OnLogged(LogLevel.Debug, $"Send CSEQ: {request.Cseq}");
            }
            _rtspMessage = string.Empty;
        }

        /// <summary>
        /// Requests are dropped while the client is not running. A request is recorded as pending
        /// only after the transport reports success.
        /// </summary>
        private void Send(RtspRequest request)
        {
            lock (_sync)
            {
                if (!IsRunning)
                {
                    return;
                }

                if (request != null)
                {
                    OnLogged(LogLevel.Debug, $"Sending request:\r\n{MaskAuthorization(request.ToRtspString())}");
                    if (_transportLayer.Send(request))
                    {
                        ConnectionInfo.AddPendingRequest(request);
                        OnLogged(LogLevel.Debug, $"Request {request.Cseq} sending is successfull");
                    }
                    else
                    {
                        OnLogged(LogLevel.Error, $"Request {request.Cseq} sending is failed");
                    }
                }
                else
                {
                    OnLogged(LogLevel.Error, $"Request is null");
                }
            }
        }

        /// <summary>
        /// Hides credentials in logs. Matching is case-insensitive: a line starting with
        /// "Authorization:" keeps the header name and the rest becomes " ***", so "Authorization:
        /// Basic abc" becomes "Authorization: ***".
        /// </summary>
        private static string MaskAuthorization(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return message;
            }

            return Regex.Replace(message, @"(?im)^(Authorization:)[^\r\n]*", "$1 ***");
        }

        /// <summary>
        /// Fallback for a camera that does not answer TEARDOWN within 2000 ms. A synthetic
        /// "RTSP/1.0 200 OK" carrying the teardown's CSeq is fed to the state handler as its reply,
        /// and the request it returns is not sent.
        /// </summary>
        private void _tearDownTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            (sender as Timer).Stop();

            RtspResponse response = new RtspResponse(new RtspResponseStatusLine("RTSP/1.0", RtspStatusCode.OK));
            response.AddHeader(new CSeqHeader(_tearDownCseq == -1 ? 1 : _tearDownCseq));
            RtspRequest request = StateHandler.GetNextRequest(response);
        }

        /// <summary>
        /// Sends at most one TEARDOWN per connection. The flag, timer and CSeq are set before Send,
        /// so the timer fallback runs even if sending fails.
        /// </summary>
        private void TearDown()
        {
            if (_tearDownRequested) return;
            RtspRequest request = StateHandler.GetTeardown();
            if (request == null) return;

            _tearDownRequested = true;
            _tearDownTimer.Start();
            _tearDownCseq = request.Cseq;
            Send(request);
        }
    }
}
