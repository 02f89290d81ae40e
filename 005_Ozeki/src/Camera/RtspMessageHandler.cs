/*
 * Answers each RTSP message from one client: text is parsed, responses and unreadable text are
 * dropped, and a request gets a reply on the transport it arrived on. Authenticate runs first, and
 * the 401 it may return is sent instead of a normal answer. Otherwise Answer picks a reply by
 * method. DESCRIBE fixes the track list (video before audio) and builds the SDP from it. SETUP
 * uses the trackID in the URI as an index into that same list and opens UDP or interleaved
 * transport on the client's media session. PLAY, TEARDOWN and GET_PARAMETER are checked against
 * the session id that SETUP handed out, tracked in _sessionSetUp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.Camera
{
    /// <summary>
    /// Answers the RTSP requests of one camera server client (RFC 2326): OPTIONS, DESCRIBE with
    /// the session description, SETUP of a track to UDP client ports or interleaved channels, PLAY,
    /// TEARDOWN and GET_PARAMETER (keep-alive); each request passes the server's digest
    /// authentication first.
    /// </summary>
    internal class RtspMessageHandler : IRtspMessageHandler
    {
        /// <summary>
        /// Lists the same methods Answer handles; it goes out in the Public header of both OPTIONS
        /// and 501 replies.
        /// </summary>
        private const string PublicMethods = "OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN, GET_PARAMETER";
        /// <summary>
        /// Sent as the timeout parameter of each Session header this handler writes.
        /// </summary>
        private const int SessionTimeoutSeconds = 60;

        private readonly DependencyContainer _container;
        private readonly IPCameraClient _client;
        private readonly IPCameraAuthManager _authManager;
        private readonly ICameraServer _server;
        /// <summary>
        /// Rebuilt by DESCRIBE, or built by SETUP if no DESCRIBE came first, so SETUP's trackID
        /// indexes the list the SDP was made from: with both senders, trackID=0 is video and
        /// trackID=1 is audio.
        /// </summary>
        private List<MediaType> _tracks;
        /// <summary>
        /// True from a successful SETUP until TEARDOWN; it decides whether a Session id is accepted
        /// and whether replies carry one.
        /// </summary>
        private bool _sessionSetUp;

        public RtspMessageHandler(DependencyContainer container, IPCameraClient client)
        {
            _container = container;
            _client = client;
            _authManager = container.Resolve<IPCameraAuthManager>();
            _server = container.Resolve<ICameraServer>();
        }

        /// <summary>
        /// Read on each use from the client's media manager, so SETUP and TEARDOWN act on whatever
        /// session the manager holds at that moment.
        /// </summary>
        private MediaSession Session => _client.MediaManager.MediaSession;

        /// <summary>
        /// Reads a message that arrived on the client's connection and handles it.
        /// </summary>
        public void OnMessageReceived(TransportInfo transportInfo, string message)
        {
            // Parse gives null when the first line is neither a request line nor a status line;
            // such text gets no reply at all.
            RtspMessage rtspMessage = RtspMessage.Parse(message);
            if (rtspMessage == null)
            {
                return;
            }
            if (rtspMessage.MessageType == RtspMessageType.Request)
            {
                OnRequestReceived(transportInfo, rtspMessage);
            }
            else
            {
                OnResponseReceived(rtspMessage);
            }
        }

        /// <summary>
        /// Answers a request on the connection it came on.
        /// </summary>
        public void OnRequestReceived(TransportInfo transportInfo, RtspMessage rtspMessage)
        {
            // Answer runs only when Authenticate returns null, so a refused request is never acted
            // on.
            RtspMessage response = Authenticate(rtspMessage) ?? Answer(rtspMessage);
            _container.Resolve<IIPCameraTransportLayer>().SendMessage(transportInfo, response.ToString());
        }

        /// <summary>
        /// The server sends no requests, so a response answers nothing and is dropped.
        /// </summary>
        public void OnResponseReceived(RtspMessage rtspMessage)
        {
        }

        /// <summary>
        /// Null when the request may go on: the server does not ask this client for
        /// authentication, or its Authorization header carries credentials the server accepts.
        /// Otherwise the 401 answer with a new challenge.
        /// </summary>
        private RtspMessage Authenticate(RtspMessage request)
        {
            // When this call returns true, the Authorization header is not looked at.
            if (_server.OnAuthenticationRequired(_client, request.Method))
            {
                return null;
            }
            // If validation yields no info, the server callback is not asked and a fresh challenge
            // is returned.
            BaseAuthenticationInfo info = _authManager.ValidateAuthHeader(_authManager.GetAuthHeader(request), request);
            if (info != null && _server.OnAuthenticationRequested(info, _client))
            {
                return null;
            }
            return _authManager.CreateRequestForAuth(request);
        }

        private RtspMessage Answer(RtspMessage request)
        {
            // Any method outside the switch gets 501 along with the Public list of what is
            // supported.
            switch (request.Method)
            {
                case RtspMethod.OPTIONS:
                    RtspMessage options = CreateResponse(request, RtspStatusCode.OK);
                    options.SetHeader("Public", PublicMethods);
                    return options;
                case RtspMethod.DESCRIBE:
                    return Describe(request);
                case RtspMethod.SETUP:
                    return Setup(request);
                case RtspMethod.PLAY:
                case RtspMethod.TEARDOWN:
                case RtspMethod.GET_PARAMETER:
                    return InSession(request);
                default:
                    RtspMessage notImplemented = CreateResponse(request, RtspStatusCode.NotImplemented);
                    notImplemented.SetHeader("Public", PublicMethods);
                    return notImplemented;
            }
        }

        private RtspMessage Describe(RtspMessage request)
        {
            // Rebuilding here keeps the SDP and later trackID numbering in step if the server's
            // senders changed since an earlier DESCRIBE.
            _tracks = GetTracks();
            if (_tracks.Count == 0)
            {
                return CreateResponse(request, RtspStatusCode.NotFound);
            }
            // The SDP carries the local address of this client's connection, the interface the
            // client reached.
            string localAddress = _client.TransportInfo.LocalEndPoint.Address.ToString();
            RtspMessage response = CreateResponse(request, RtspStatusCode.OK);
            response.SetHeader("Content-Base", request.Uri.EndsWith("/") ? request.Uri : request.Uri + "/");
            response.SetHeader("Content-Type", "application/sdp");
            response.Body = _container.Resolve<ISDPFactory>().CreateSDP(localAddress, _tracks).ToString();
            return response;
        }

        /// <summary>
        /// Video when the server has a video sender, audio when it has an audio sender.
        /// </summary>
        private List<MediaType> GetTracks()
        {
            List<MediaType> tracks = new List<MediaType>();
            if (_server.VideoSender != null)
            {
                tracks.Add(MediaType.Video);
            }
            if (_server.AudioSender != null)
            {
                tracks.Add(MediaType.Audio);
            }
            return tracks;
        }

        private RtspMessage Setup(RtspMessage request)
        {
            // With required false a first SETUP without a Session header is allowed; one naming
            // another id, or any id before a SETUP succeeded, gets 454.
            if (!SessionMatches(request, false))
            {
                return CreateResponse(request, RtspStatusCode.SessionNotFound);
            }
            _tracks ??= GetTracks();
            int at = request.Uri.LastIndexOf("trackID=", StringComparison.Ordinal);
            if (at < 0 || !int.TryParse(request.Uri.Substring(at + 8).TrimEnd('/'), out int track) || track < 0 || track >= _tracks.Count)
            {
                return CreateResponse(request, RtspStatusCode.NotFound);
            }
            string value = request.GetHeaderValue("Transport") ?? string.Empty;
            // A null parser, or a result that is not a TransportHeader, leaves spec null and gives
            // 461.
            TransportHeader header = new RtspHeaderParserFactory().Create("Transport", value)?.Parse(value) as TransportHeader;
            // Only the first transport the client offers is tried; its alternatives are ignored.
            TransportSpec spec = header?.Specs.FirstOrDefault();
            if (spec == null)
            {
                return CreateResponse(request, RtspStatusCode.UnsupportedTransport);
            }
            string transport;
            if (spec.Protocol.Protocol.EndsWith("/TCP", StringComparison.OrdinalIgnoreCase))
            {
                InterleavedTransportParam interleaved = spec.Params.OfType<InterleavedTransportParam>().FirstOrDefault();
                // Without an interleaved parameter each track gets its own pair: track 0 uses 0-1,
                // track 1 uses 2-3.
                int channel = interleaved != null ? interleaved.FirstChannel : 2 * track;
                if (!Session.SetupInterleaved(_tracks[track], channel))
                {
                    return CreateResponse(request, RtspStatusCode.InternalServerError);
                }
                // The pair is RTP on the first channel and RTCP on the next, e.g. interleaved=2-3.
                transport = "RTP/AVP/TCP;unicast;interleaved=" + channel + "-" + (channel + 1);
            }
            else
            {
                PortTransportParam clientPort = spec.Params.OfType<PortTransportParam>().FirstOrDefault(p => p.Type == TransportParamType.ClientPort);
                if (clientPort == null)
                {
                    return CreateResponse(request, RtspStatusCode.UnsupportedTransport);
                }
                // A return of 0 means the UDP setup failed; otherwise it is the server's RTP port,
                // and RTCP is reported one above it.
                int serverPort = Session.SetupUdp(_tracks[track], clientPort.RtpPort);
                if (serverPort == 0)
                {
                    return CreateResponse(request, RtspStatusCode.InternalServerError);
                }
                // When the client gave only an RTP port, RTCP is taken as the next one:
                // client_port=5000 becomes "5000-5001".
                transport = "RTP/AVP;unicast;client_port=" + clientPort.RtpPort + "-" + (clientPort.RtcpPort ?? clientPort.RtpPort + 1)
                    + ";server_port=" + serverPort + "-" + (serverPort + 1);
            }
            // Reached only after a transport was set up, so a failed SETUP does not mark the
            // session as set up.
            _sessionSetUp = true;
            RtspMessage response = CreateResponse(request, RtspStatusCode.OK);
            response.SetHeader("Transport", transport);
            response.SetHeader("Session", Session.SessionId + ";timeout=" + SessionTimeoutSeconds);
            return response;
        }

        private RtspMessage InSession(RtspMessage request)
        {
            // A keep-alive may come without a session; PLAY and TEARDOWN need the one SETUP made.
            if (!SessionMatches(request, request.Method != RtspMethod.GET_PARAMETER))
            {
                return CreateResponse(request, RtspStatusCode.SessionNotFound);
            }
            RtspMessage response = CreateResponse(request, RtspStatusCode.OK);
            if (request.Method == RtspMethod.PLAY)
            {
                _client.StartMedia();
                // "npt=0.000-" reports play from the start with no end.
                response.SetHeader("Range", "npt=0.000-");
            }
            else if (request.Method == RtspMethod.TEARDOWN)
            {
                _client.StopMedia();
                Session.Close();
                // Cleared so a later PLAY or TEARDOWN naming the old id gets 454.
                _sessionSetUp = false;
            }
            // False after TEARDOWN and for a GET_PARAMETER before SETUP, so those replies carry no
            // Session header.
            if (_sessionSetUp)
            {
                response.SetHeader("Session", Session.SessionId + ";timeout=" + SessionTimeoutSeconds);
            }
            return response;
        }

        /// <summary>
        /// True when the request's Session header names this client's session (set up by SETUP),
        /// or it has none and none is required.
        /// </summary>
        private bool SessionMatches(RtspMessage request, bool required)
        {
            // Only the part before the first ';' counts: "1234;timeout=60" is compared as "1234",
            // case-sensitively.
            string session = request.GetHeaderValue("Session")?.Split(';')[0].Trim();
            if (string.IsNullOrEmpty(session))
            {
                return !required;
            }
            return _sessionSetUp && session == Session.SessionId;
        }

        private static RtspMessage CreateResponse(RtspMessage request, RtspStatusCode statusCode)
        {
            // The CSeq is copied so the client can pair the reply with its request; callers add
            // headers and body.
            return new RtspMessage()
            {
                MessageType = RtspMessageType.Response,
                StatusCode = statusCode,
                CSeq = request.CSeq
            };
        }
    }
}
