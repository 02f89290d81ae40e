/*
 * Drives the client side of an RTSP session: GetNextRequest gets each reply (null on a new
 * connection) and returns the next request to send, moving State from Initial through
 * AfterOptions, AfterDescribe and AfterSetup to AfterPlay. Replies are paired with their requests
 * by CSeq through ConnectionInfo, so a 401 can resend the refused request with digest credentials
 * and a keep-alive reply is recognized and left alone. After PLAY, a timer that runs only when
 * SETUP announced a timeout raises RefreshSessionTimeout with a GET_PARAMETER for the caller to
 * send. Failures and teardown both end in AfterTeardown, closing the media channels and raising
 * TeardownRequested. GetNextRequest, GetTeardown and the timer callback share one lock.
 */
using System;
using System.Linq;
using System.Net;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.VoIP;
using Timer = System.Timers.Timer;

namespace Ozeki.Camera
{
    /// <summary>
    /// The state machine of the RTSP client: OPTIONS, DESCRIBE (the session description), one
    /// SETUP per track, PLAY, then GET_PARAMETER to keep the session alive, and TEARDOWN. A 401
    /// reply is answered once with digest credentials; a second one, or any other failure, is an
    /// error.
    /// </summary>
    internal class RtspStateHandler
    {
        private static readonly OzLogSource LogSource = OzLogSource.Create("Rtsp State Handler");

        /// <summary>
        /// Needed because System.Timers.Timer raises Elapsed on a thread-pool thread, concurrently
        /// with replies being handled.
        /// </summary>
        private readonly object _sync = new object();
        private readonly MediaChannelHandler _mediaChannelHandler;
        private readonly RtspClientInfo _clientInfo;
        /// <summary>
        /// Credentials are computed from realm and nonce only, without qop.
        /// </summary>
        private readonly IDigestScheme _digestScheme = new DigestMD5WithoutQopScheme();
        /// <summary>
        /// AutoReset makes it fire repeatedly; its Interval comes from the Session timeout in
        /// OnSetUp.
        /// </summary>
        private readonly Timer _keepAliveTimer;
        /// <summary>
        /// Null until a 401 is answered; from then on Authorize adds credentials to every request.
        /// </summary>
        private Challenge _challenge;
        /// <summary>
        /// Allows one retry per connection, so a second 401 is treated as failure.
        /// </summary>
        private bool _authenticationAnswered;
        private bool _sessionHasTimeout;
        /// <summary>
        /// Set once a SETUP was produced, and cleared when the channels are closed, so they are
        /// closed at most once per setup.
        /// </summary>
        private bool _mediaOpen;

        internal RtspStateHandler(DependencyContainer container, RtspConnectionInfo connectionInfo, MediaChannelHandler mediaChannelHandler, RtspClientInfo clientInfo)
        {
            ConnectionInfo = connectionInfo;
            _mediaChannelHandler = mediaChannelHandler;
            _clientInfo = clientInfo;
            RequestFactory = new RtspRequestFactory(connectionInfo, mediaChannelHandler);
            _keepAliveTimer = new Timer { AutoReset = true };
            // The handler runs on the timer's thread, so OnKeepAlive takes the lock itself.
            _keepAliveTimer.Elapsed += (s, e) => OnKeepAlive();
        }

        public RtspState State { get; set; }

        public int TrackIndex { get; set; }

        public bool AfterFirstConnect { get; set; }

        public RtspConnectionInfo ConnectionInfo { get; private set; }

        public RtspRequestFactory RequestFactory { get; private set; }

        public event EventHandler<EventArgs> TeardownRequested;

        public event EventHandler<EventArgs> SetupCompleted;

        public event EventHandler<RefreshSessionTimeoutEventArgs> RefreshSessionTimeout;

        public event EventHandler<EventArgs> StreamingStarted;

        public event EventHandler<RtspErrorEventArgs> ErrorOccurred;

        public event EventHandler<OzLoggerEventArgs> Logged;

        /// <summary>
        /// Loads a stored session description.
        /// </summary>
        public void SetSDP(string sdp)
        {
            ConnectionInfo.SetSDP(sdp);
        }

        public void OnTcpRtpReceived(IPEndPoint endPoint, byte[] data)
        {
            RequestFactory.OnTcpRtpReceived(endPoint, data);
        }

        /// <summary>
        /// The request that follows a reply (null: the first request of a connection); null when
        /// nothing is to be sent.
        /// </summary>
        public RtspRequest GetNextRequest(RtspResponse response)
        {
            lock (_sync)
            {
                if (response == null)
                {
                    AfterFirstConnect = true;
                    // A new connection starts without credentials and answers a 401 afresh.
                    _challenge = null;
                    _authenticationAnswered = false;
                    // Known methods (a stored client) need no OPTIONS.
                    if (ConnectionInfo.SupportedMethods.Count > 0)
                    {
                        State = RtspState.AfterOptions;
                        // The stored methods are wrapped in a built OK reply, so DESCRIBE is made
                        // the same way as after a real OPTIONS.
                        return Authorize(RequestFactory.CreateDescribeRequest(KnownMethodsReply()));
                    }
                    State = RtspState.Initial;
                    return Authorize(RequestFactory.CreateOptionsRequest());
                }

                // Taken first so the pending entry is removed even when this reply ends the
                // session; null when nothing with that CSeq is pending.
                RtspRequest answered = ConnectionInfo.TakePendingRequest(response.Cseq);
                if (State == RtspState.AfterTeardown)
                {
                    // During teardown any reply, whatever its status, completes it and nothing
                    // more is sent.
                    FinishTeardown();
                    return null;
                }
                if (response.StatusLine.Status == RtspStatusCode.Unauthorized)
                {
                    // Checked before the OK test because 401 is the one non-OK status that does
                    // not end the session at once.
                    return Reauthorize(response, answered);
                }
                if (response.StatusLine.Status != RtspStatusCode.OK)
                {
                    return Fail(RtspErrorType.Connection, "Reply: " + response.StatusLine.ToRtspString());
                }
                if (answered != null && answered.RequestLine.Method == RtspMethod.GET_PARAMETER)
                {
                    // Keep-alive replies arrive in AfterPlay and must not advance the state
                    // machine.
                    return null;
                }

                switch (State)
                {
                    case RtspState.Initial:
                        State = RtspState.AfterOptions;
                        _clientInfo.SupportedMethods = null;
                        RtspRequest describe = RequestFactory.CreateDescribeRequest(response);
                        _clientInfo.SupportedMethods = ConnectionInfo.SupportedMethods;
                        // A null DESCRIBE from the factory ends the session as an error.
                        return describe == null ? Fail(RtspErrorType.Connection, "The server does not describe the stream.") : Authorize(describe);
                    case RtspState.AfterOptions:
                        return OnDescribed(response);
                    case RtspState.AfterDescribe:
                        return OnSetUp(response);
                    case RtspState.AfterSetup:
                        State = RtspState.AfterPlay;
                        // Does nothing when SETUP gave no timeout.
                        StartKeepAlive();
                        _mediaChannelHandler.StartTimeoutCheck();
                        StreamingStarted?.Invoke(this, EventArgs.Empty);
                        return null;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// The TEARDOWN of the session; when the server has none, the teardown is done at once.
        /// </summary>
        public RtspRequest GetTeardown()
        {
            lock (_sync)
            {
                // Stopped first so no GET_PARAMETER is produced after TEARDOWN; OnKeepAlive's
                // state check blocks it as well.
                _keepAliveTimer.Stop();
                _mediaChannelHandler.StopTimeoutCheck();
                State = RtspState.AfterTeardown;
                // With no session id there is nothing to tear down: FinishTeardown runs now and
                // Authorize passes the null through.
                RtspRequest request = string.IsNullOrEmpty(ConnectionInfo.Session) ? null : RequestFactory.CreateTeardownRequest();
                if (request == null)
                {
                    FinishTeardown();
                }
                return Authorize(request);
            }
        }

        private RtspRequest OnDescribed(RtspResponse response)
        {
            if (string.IsNullOrEmpty(response.Body))
            {
                return Fail(RtspErrorType.Connection, "The description is empty.");
            }
            try
            {
                // A FormatException here is turned into a failure instead of escaping to the
                // caller.
                ConnectionInfo.SetSDP(response.Body);
            }
            catch (FormatException ex)
            {
                return Fail(RtspErrorType.Connection, "The description is not SDP: " + ex.Message);
            }
            _clientInfo.SDP = response.Body;
            ContentBaseHeader contentBase = response.GetHeader<ContentBaseHeader>();
            if (contentBase != null && !string.IsNullOrEmpty(contentBase.GetValue()))
            {
                // Later requests are built on the server's Content-Base, without its trailing "/".
                ConnectionInfo.RtspUri = contentBase.GetValue().TrimEnd('/');
            }
            State = RtspState.AfterDescribe;
            TrackIndex = 0;
            return NextSetup();
        }

        private RtspRequest OnSetUp(RtspResponse response)
        {
            SessionHeader session = response.GetHeader<SessionHeader>();
            if (session != null)
            {
                ConnectionInfo.Session = session.Session;
                // A missing or zero timeout leaves the keep-alive timer off.
                _sessionHasTimeout = session.HasTimeout && session.Timeout > 0;
                if (_sessionHasTimeout)
                {
                    // Fires at half the timeout, at least each second: timeout 60 gives 30000 ms,
                    // timeout 1 gives 500, raised to 1000.
                    _keepAliveTimer.Interval = Math.Max(1000, session.Timeout * 1000 / 2);
                }
            }
            // The reply belongs to the track at TrackIndex, so the index moves on only after that
            // track's transport is read.
            ReadTransport(response.GetHeader<TransportHeader>(), ConnectionInfo.Tracks[TrackIndex]);
            TrackIndex++;
            return NextSetup();
        }

        // The SETUP of the next track that can be set up, or PLAY after the last one.
        private RtspRequest NextSetup()
        {
            // Tracks the factory returns no SETUP for are skipped; TrackIndex stays on the track
            // sent, so OnSetUp reads the reply into it.
            for (; TrackIndex < ConnectionInfo.Tracks.Count; TrackIndex++)
            {
                RtspRequest setup = RequestFactory.CreateSetupRequest(TrackIndex);
                if (setup != null)
                {
                    _mediaOpen = true;
                    return Authorize(setup);
                }
            }
            // No SETUP reply carried a Session header, so PLAY has nothing to refer to.
            if (string.IsNullOrEmpty(ConnectionInfo.Session))
            {
                return Fail(RtspErrorType.Connection, "No track could be set up.");
            }
            State = RtspState.AfterSetup;
            // Raised before PLAY is sent.
            SetupCompleted?.Invoke(this, EventArgs.Empty);
            return Authorize(RequestFactory.CreatePlayRequest());
        }

        // The server's RTP port (UDP) or interleaved channel (TCP) of the track.
        private void ReadTransport(TransportHeader transport, RtspTrack track)
        {
            TransportSpec spec = transport?.Specs.FirstOrDefault();
            if (spec == null)
            {
                return;
            }
            InterleavedTransportParam interleaved = spec.Params.OfType<InterleavedTransportParam>().FirstOrDefault();
            if (interleaved != null)
            {
                // The channel is stored whenever the server names one; a server port is read
                // separately below.
                track.InterleavedChannel = interleaved.FirstChannel;
            }
            PortTransportParam serverPort = spec.Params.OfType<PortTransportParam>().FirstOrDefault(p => p.Type == TransportParamType.ServerPort);
            if (serverPort == null)
            {
                return;
            }
            MediaChannelInfo channel = track.Type == MediaType.Video ? RequestFactory.VideoChannel : RequestFactory.AudioChannel;
            if (track.Type == MediaType.Video)
            {
                ConnectionInfo.VideoRtpPort = serverPort.RtpPort;
            }
            else
            {
                ConnectionInfo.AudioRtpPort = serverPort.RtpPort;
            }
            // The channel connects to the host of the original URI, not of Content-Base, at the
            // server's RTP port.
            channel?.MediaChannel.ConnectToRemoteHost(new Uri(ConnectionInfo.OriginalRtspUri).Host, serverPort.RtpPort, channel.MediaChannelDescription);
        }

        // Answers the first 401 with digest credentials by sending the refused request again.
        private RtspRequest Reauthorize(RtspResponse response, RtspRequest refused)
        {
            // Only a Digest challenge is used; a 401 offering no Digest fails.
            AuthSpec digest = response.GetHeader<WWWAuthenticateHeader>()?.Specs.FirstOrDefault(s => s.Scheme == AuthenticationSchemes.Digest);
            if (_authenticationAnswered || refused == null || digest == null)
            {
                return Fail(RtspErrorType.Authentication, "Authentication failed.");
            }
            _authenticationAnswered = true;
            ConnectionInfo.AuthenticationRequired = true;
            // Names are lower-cased and values unquoted: nonce="abc" becomes name "nonce", value
            // "abc"; a missing realm or nonce becomes an empty string.
            var elements = digest.Params.Where(p => p.Name != null).Select(p => new { Name = p.Name.Trim().ToLowerInvariant(), Value = (p.Value ?? string.Empty).Trim().Trim('"') });
            _challenge = new Challenge("Digest", new[]
            {
                new DigestElement(DigElementType.Realm, elements.FirstOrDefault(e => e.Name == "realm")?.Value ?? string.Empty),
                new DigestElement(DigElementType.Nonce, elements.FirstOrDefault(e => e.Name == "nonce")?.Value ?? string.Empty),
            });
            // The resent copy drops the old Authorization and gets a new CSeq before new
            // credentials are added.
            RtspRequest again = refused.Clone();
            GenericRtspHeader oldAuthorization = again.Headers.OfType<GenericRtspHeader>().FirstOrDefault(h => h.Name == "Authorization");
            if (oldAuthorization != null)
            {
                again.RemoveHeader(oldAuthorization);
            }
            RequestFactory.UpdateCSeqHeader(again);
            return Authorize(again);
        }

        // Adds the Authorization header once the server has asked for credentials.
        private RtspRequest Authorize(RtspRequest request)
        {
            if (request == null || _challenge == null)
            {
                return request;
            }
            // Credentials cover the method and request URI, so each request is signed on its own;
            // a null username or password counts as empty.
            Credentials credentials = _digestScheme.ComputeCredentials(_challenge, request.RequestLine.Method.AsRtspString(), request.RequestLine.Location,
                _clientInfo.Username ?? string.Empty, _clientInfo.Password ?? string.Empty, null);
            request.AddHeader(new GenericRtspHeader("Authorization", credentials.SIPStringPart()));
            return request;
        }

        private RtspResponse KnownMethodsReply()
        {
            var reply = new RtspResponse(new RtspResponseStatusLine("RTSP/1.0", RtspStatusCode.OK));
            reply.AddHeader(new PublicHeader(ConnectionInfo.SupportedMethods));
            return reply;
        }

        private void StartKeepAlive()
        {
            if (_sessionHasTimeout)
            {
                _keepAliveTimer.Start();
            }
        }

        private void OnKeepAlive()
        {
            RtspRequest request;
            lock (_sync)
            {
                // Before PLAY or after teardown a tick produces nothing.
                if (State != RtspState.AfterPlay)
                {
                    return;
                }
                request = Authorize(RequestFactory.CreateGetParameter(_sessionHasTimeout));
            }
            if (request != null)
            {
                // Raised after the lock is released; the subscriber is the one who sends the
                // request.
                RefreshSessionTimeout?.Invoke(this, new RefreshSessionTimeoutEventArgs(request));
            }
        }

        // Stops the keep-alive, closes the session's media channels and lets the client close.
        private void FinishTeardown()
        {
            _keepAliveTimer.Stop();
            if (_mediaOpen)
            {
                _mediaOpen = false;
                RequestFactory.VideoChannel?.MediaChannel.Close();
                RequestFactory.AudioChannel?.MediaChannel.Close();
            }
            TeardownRequested?.Invoke(this, EventArgs.Empty);
        }

        private RtspRequest Fail(RtspErrorType error, string message)
        {
            OnLogged(LogLevel.Error, message);
            _keepAliveTimer.Stop();
            _mediaChannelHandler.StopTimeoutCheck();
            ErrorOccurred?.Invoke(this, new RtspErrorEventArgs(error));
            // Later replies then only complete the teardown; null means nothing more is sent.
            State = RtspState.AfterTeardown;
            FinishTeardown();
            return null;
        }

        private void OnLogged(LogLevel level, string message)
        {
            Logged?.Invoke(this, new OzLoggerEventArgs(new OzLogMessage(LogSource, level, string.Empty, message, false)));
        }
    }
}
