using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;
using System.Net;

namespace Ozeki.Camera
{
    /// <summary>
    /// The Ozeki RTSP Request Factory class is responsible for building RTSP request object from an RTSP response object.
    /// </summary>
    class RtspRequestFactory
    {
        private const string ContentEncoding = "utf-8";                // The text encoding format.
        private const string Version = "RTSP/1.0";                     // The RTSP version.
        /// <summary>
        /// Sent as the User-Agent header of every request this factory builds.
        /// </summary>
        private static readonly string UserAgent = "Ozeki Camera SDK " + VersionHelper.GetSDKVersionString();    // The client name.
        private object _sync = new object();
        /// <summary>
        /// Last CSeq handed out; NextCSeq returns 1 first, then 2, 3 and so on.
        /// </summary>
        private int _cseq = 0;
        private RtspConnectionInfo _connectionInfo; // Represents the RTSP connection information.
        private MediaChannelHandler _mediaChannelHandler;
        public MediaChannelInfo VideoChannel { get; private set; }
        public MediaChannelInfo AudioChannel { get; private set; }
        /// <summary>
        /// Constructor for the RtspRequestFactory class instances. These objects parse RTSP responses and creates the appropriate follow-up RTSP request messages.
        /// 
        /// RtspRequestFactory HAS-A RtspConnectionInfo.
        /// </summary>
        /// <param name="info">The RtspConnectionInfo object, that stores the status of the RTSP connection. This info can be needed during the creation of a request.</param>
        /// <param name="mediaChannelHandler">A MediaChannelHandler object to open media ports.</param>
        internal RtspRequestFactory(RtspConnectionInfo info, MediaChannelHandler mediaChannelHandler)
        {
            _connectionInfo = info;
            _mediaChannelHandler = mediaChannelHandler;
        }
        
        /// <summary>
        /// This method creates the OPTIONS request.
        /// </summary>
        /// <returns>Returns the generated RtspRequest object.</returns>
        internal RtspRequest CreateOptionsRequest()
        {
            return CreateBaseRequest(RtspMethod.OPTIONS);
        }
        /// <summary>
        /// This method creates the DESCRIBE request.
        /// </summary>
        /// <returns>Returns the generated RtspRequest object.</returns>
        internal RtspRequest CreateDescribeRequest(RtspResponse response)
        {
            // DESCRIBE is built only after the OPTIONS response has a Public header listing
            // DESCRIBE; that check also stores the supported methods for later requests.
            if (!CheckPublicHeader(response))
                return null;

            RtspRequest request = CreateBaseRequest(RtspMethod.DESCRIBE);

            AcceptHeader acceptHeader = new AcceptHeader(@"application/sdp");
            request.AddHeader(acceptHeader);

            return request;
        }
        /// <summary>
        /// This method creates the SETUP request.
        /// </summary>
        /// <returns>Returns the generated RtspRequest object.</returns>
        internal RtspRequest CreateSetupRequest(int trackIndex)
        {
            if (!IsSupported(RtspMethod.SETUP))
                return null;

            // Opens the local media channel before the request exists; a port of 0 means no valid
            // track or no audio or video type, and no SETUP is made.
            int port = InitChannel(trackIndex);
            if (port <= 0)
                return null;

            // SETUP goes to the track URI, not to the session URI used by other requests.
            string contentBase = ApplyContentBaseUri(trackIndex);

            RtspRequest request = CreateBaseRequest(RtspMethod.SETUP, contentBase);

                        List<TransportSpec> transportList = new List<TransportSpec>();
                        TransportSpec transportSpec = null;
                        // Both transport variants declare unicast delivery.
                        GenericTransportParam transportParam = new GenericTransportParam(string.Empty, "unicast");
            switch (_connectionInfo.Protocol)
            {
                case TransportType.UDP:
                    transportSpec = new TransportSpec(new ProtocolTransportParam("RTP/AVP"));
                    transportSpec.Add(transportParam);
                    // Client ports are the RTP port and the next one for RTCP, for example 5000
                    // gives client_port=5000-5001.
                    PortTransportParam portTransportParam = PortTransportParam.CreateClientPort(port, port + 1);
                    transportSpec.Add(portTransportParam);
                    break;
                case TransportType.TCP:
                    transportSpec = new TransportSpec(new ProtocolTransportParam("RTP/AVP/TCP"));
                    transportSpec.Add(transportParam);
                    // Interleaved channels: track 0 uses 0-1, track 1 uses 2-3, track 2 uses 4-5.
                    InterleavedTransportParam interleaveTransportParam = new InterleavedTransportParam((2 * trackIndex).ToString() + "-" + (2 * trackIndex + 1).ToString());
                    transportSpec.Add(interleaveTransportParam);
                    break;
            }
            // For a protocol other than UDP or TCP the Transport header is still added, with an
            // empty list.
            if (transportSpec != null)
            {
                transportList.Add(transportSpec);
            }

            TransportHeader transportHeader = new TransportHeader(transportList);
            request.AddHeader(transportHeader);

            // The first SETUP has no session yet; later SETUPs join the session the server
            // returned.
            if (!string.IsNullOrEmpty(_connectionInfo.Session))
            {
                SessionHeader sessionHeader = new SessionHeader(_connectionInfo.Session);
                request.AddHeader(sessionHeader);
            }

            return request;
        }
        /// <summary>
        /// This method creates the PLAY request.
        /// </summary>
        /// <returns>Returns the generated RtspRequest object.</returns>
        internal RtspRequest CreatePlayRequest()
        {
            if (!IsSupported(RtspMethod.PLAY))
                return null;

            RtspRequest request = CreateBaseRequest(RtspMethod.PLAY);

            // Range npt=0- asks for playback from the start with no end.
            RangeHeader rangeHeader = new RangeHeader(RtspRangeType.Npt, "0", "");
            request.AddHeader(rangeHeader);

            SessionHeader sessionHeader = new SessionHeader(_connectionInfo.Session);
            request.AddHeader(sessionHeader);

            return request;
        }
        /// <summary>
        /// This method creates the TEARDOWN request.
        /// </summary>
        /// <returns>Returns the generated RtspRequest object.</returns>
        internal RtspRequest CreateTeardownRequest()
        {
            if (!IsSupported(RtspMethod.TEARDOWN))
                return null;

            RtspRequest request = CreateBaseRequest(RtspMethod.TEARDOWN);
            SessionHeader sessionHeader = new SessionHeader(_connectionInfo.Session);
            request.AddHeader(sessionHeader);

            return request;
        }
        /// <summary>
        /// This method creates the GET_PARAMETER ping request.
        /// </summary>
        /// <returns>Returns the generated RtspRequest object.</returns>
        internal RtspRequest CreateGetParameter(bool setupHasSessionTimeout)
        {
            // Sent when the server lists GET_PARAMETER or when SETUP returned a session timeout,
            // so a keep-alive can still be attempted against a server that did not list the
            // method.
            if (!IsSupported(RtspMethod.GET_PARAMETER) && !setupHasSessionTimeout)
                return null;

            RtspRequest request = CreateBaseRequest(RtspMethod.GET_PARAMETER);
            SessionHeader sessionHeader = new SessionHeader(_connectionInfo.Session);
            request.AddHeader(sessionHeader);

            return request;
        }
        /// <summary>
        /// This method changes always the CSeq header of the request object to the next CSeq. So every request needs to call this method once before it will be sent, to maintain CSeq right through all request messages.
        /// </summary>
        /// <param name="request">RtspRequest object, we want to update.</param>
        internal void UpdateCSeqHeader(RtspRequest request)
        {
            if (request == null)
                return;

            CSeqHeader oldCSeqHeader = request.GetHeader<CSeqHeader>();
            if (oldCSeqHeader == null)
            {
                return;
            }

            // Removed and replaced because the header is treated as immutable and may be shared
            // with clones.
            request.RemoveHeader(oldCSeqHeader);

            CSeqHeader newCSeqHeader = new CSeqHeader(NextCSeq());
            request.AddHeader(newCSeqHeader);
        }

        internal void OnTcpRtpReceived(IPEndPoint endPoint, byte[] data)
        {
            _mediaChannelHandler.OnTcpRtpReceived(endPoint, data);
        }

        private int InitChannel(int trackIndex)
        {
            var port = 0;
            // Out of range or missing tracks give port 0, which stops SETUP creation.
            if (_connectionInfo.Tracks == null || trackIndex >= _connectionInfo.Tracks.Count)
            {
                return port;
            }

            // A malformed session URI is reset to the original one, and the host for media is
            // always taken from the original URI.
            if (!System.Uri.IsWellFormedUriString(_connectionInfo.RtspUri, System.UriKind.Absolute))
            {
                _connectionInfo.RtspUri = _connectionInfo.OriginalRtspUri;
            }
            System.Uri uri = new System.Uri(_connectionInfo.OriginalRtspUri);
            var ip = uri.Host;
            int rtpPort;
            var track = _connectionInfo.Tracks[trackIndex];
            if (track == null)
            {
                return port;
            }

            switch (track.Type)
            {
                case MediaType.Audio:
                    // The server's audio RTP port is known only from the SETUP reply; until
                    // then it is 0 and the channel only listens.
                    rtpPort = _connectionInfo.AudioRtpPort;
                    AudioChannel = _mediaChannelHandler.CreateMediaChannel(ip, rtpPort, MediaType.Audio);
                    port = AudioChannel.Port;
                    break;
                case MediaType.Video:
                    // The server's video RTP port is known only from the SETUP reply; until
                    // then it is 0 and the channel only listens.
                    rtpPort = _connectionInfo.VideoRtpPort;
                    VideoChannel = _mediaChannelHandler.CreateMediaChannel(ip, rtpPort, MediaType.Video);
                    port = VideoChannel.Port;
                    break;
            }

            return port;
        }

        // returns true, if the specified method is supported with the server
        private bool IsSupported(RtspMethod method)
        {
            // Returns false until CheckPublicHeader has stored the server's methods.
            return _connectionInfo.SupportedMethods.Any(supportedMethod => supportedMethod == method);
        }

        // creates a new request with the mandatory headers as the request line, CSeq and user agent
        private RtspRequest CreateBaseRequest(RtspMethod method, string rtspUri = "")
        {
            // An empty or null URI falls back to the session URI.
            string requestUri = !string.IsNullOrEmpty(rtspUri) ? rtspUri : _connectionInfo.RtspUri;

            RtspRequestLine requestLine = new RtspRequestLine(method, requestUri, Version);
            RtspRequest request = new RtspRequest(requestLine);

            ContentEncodingHeader encodingHeader = new ContentEncodingHeader(ContentEncoding);
            request.AddHeader(encodingHeader);

            // Every built request consumes a CSeq number, including ones that are later discarded.
            CSeqHeader cseqHeader = new CSeqHeader(NextCSeq());
            request.AddHeader(cseqHeader);

            UserAgentHeader userAgentHeader = new UserAgentHeader(UserAgent);
            request.AddHeader(userAgentHeader);

            return request;
        }
        
        // parses the response's public header
        private bool CheckPublicHeader(RtspResponse response)
        {
            PublicHeader publicHeader = response.GetHeader<PublicHeader>();
            // A response without a Public header, or with null methods, stops before DESCRIBE and
            // leaves the stored methods unchanged.
            if (publicHeader?.Methods == null)
            {
                return false;
            }

            var arrMethods = publicHeader.Methods.ToList();
            _connectionInfo.SetSupportedMethods(arrMethods);
            return _connectionInfo.SupportedMethods.Any(supportedMethod => supportedMethod == RtspMethod.DESCRIBE);
        }

        private string ApplyContentBaseUri(int trackIndex)
        {
            string rtspUri = _connectionInfo.RtspUri;
            string trackname = _connectionInfo.Tracks[trackIndex].Name;
            if (trackname.ToUpper().Trim().StartsWith("RTSP://"))
            {
                return trackname;
            }
            if (!trackname.StartsWith("/") && !rtspUri.EndsWith("/"))
            {
                trackname = string.Format("/{0}", trackname);
            }
            return string.Format("{0}{1}", rtspUri, trackname);
        }

        /// <summary>
        /// Lets the next request start again at CSeq 1.
        /// </summary>
        public void ResetCSeq()
        {
            lock (_sync)
            {
                _cseq = 0;
            }
        }

        /// <summary>
        /// Shared by all requests of this factory under a lock, so numbers stay unique and
        /// increasing across threads.
        /// </summary>
        private int NextCSeq()
        {
            lock (_sync)
            {
                _cseq = _cseq + 1;
                return _cseq;
            }
        }
    }
}
