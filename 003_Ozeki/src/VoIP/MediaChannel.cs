using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using Ozeki.Common;
using Ozeki.Media;
using System.Threading;
using Ozeki.Network;
using System.Threading.Tasks;

namespace Ozeki.VoIP
{
    /// <summary>
    /// This is the base class of every EndPoint class in the VoIP framework.<br/>
    /// The VoIP framework core object.
    /// </summary>
	public abstract class MediaChannel : IMediaChannel
	{
        /// <summary>
        /// The counter that measures MediaChannel's data usage.
        /// </summary>
		
		DataCounter _dataCounter;
        /// <summary>
        /// A class that creates and reads information from RTCP packets.
        /// </summary>
		private RTCPManager _rtcpManager;


        private List<RTPPacket> _receivedRTPPackets; //packets that are received

        private  readonly uint _selfSSRC;
        private ushort _sequenceNumber;        

        /// <summary>
        /// The <see cref="TimeMapper"/> used to convert received RTCP TimeStamps to <see cref="SystemTime"/>
        /// </summary>
        protected TimeMapper timeMapper;
        /// <summary>
        /// This time mapper is used to convert timestamps for outgoing RTP packets. It can be updated if the audio codec is changed.
        /// </summary>
        protected TimeMapper sendTimeMapper = new TimeMapper();


		
		private bool _rtcpEnabled;
        private RtcpInfo _rtcpInfo;

        private IRTPTransportLayer _rtpTransportLayer;
        private ITransport _rtcpTransport;

        /// <summary>
        /// Packet providers of the active packet types.
        /// </summary>
        private readonly ConcurrentDictionary<MediaPacketType, IRTPPacketProvider> _rtpPacketProviders;
        
        private readonly ConcurrentDictionary<MediaPacketType, IRTPPacketProvider> _mediaPacketProviders;
        private readonly StaticRTPProviderFactory _rtpPacketProviderFactory = new StaticRTPProviderFactory();

        private IRTPMediaDataBuffer _sendMediaBuffer;

        private readonly object _sync;
        private readonly object _encoderLock;
        private IRTPCrypto _rtpCrypto;

        /// <summary>
        /// Reliability level of the channel.
        /// </summary>
        public const int Reliability = 1;

        private ITransportFactory _transportFactory;
        private MediaInactivityTimeoutConfig _mediaInactivityTimeoutConfig;
        private CancellationTokenSource _mediaTimeoutTimerCts;
        private int _lastRtpTicks;
        private int _lastRtcpTicks;
        private int _firedTimeoutNormal;
        private int _firedTimeoutOnHold;

#region Public Properties


        /// <summary>
        /// Gets the creation settings
        /// </summary>
        protected ChannelMediaStrategy MediaStrategy { get; private set; }

        /// <summary>
        /// Gets or sets the remote rtsp server address for RTSP to RTP stream connections.
        /// </summary>
        /// <remarks>
        /// For internal usage
        /// </remarks>
        public string RemoteRtspServerAddress { get; set; }

        /// <summary>
        /// Gets or sets the logger
        /// </summary>
        protected ILog Logger { get; set; }

        private void StartMediaTimeoutMonitoring()
        {
            // Cancels any earlier loop first, so repeated connects never run two checkers.
            StopMediaTimeoutMonitoring();
            if (_mediaInactivityTimeoutConfig.AudioTimeoutSeconds <= 0 && _mediaInactivityTimeoutConfig.AudioOnHoldTimeoutSeconds <= 0)
            {
                return;
            }

            // Both activity times start at the moment of connect, so silence is measured from here
            // and not from construction.
            int nowTicks = Environment.TickCount;
            _lastRtpTicks = nowTicks;
            _lastRtcpTicks = nowTicks;

            _mediaTimeoutTimerCts = new CancellationTokenSource();
            // The check loop is not awaited. Cancelling the token in StopMediaTimeoutMonitoring is
            // the only way it ends.
            _ = RunMediaTimeoutCheckAsync(_mediaTimeoutTimerCts.Token);
        }

        private void StopMediaTimeoutMonitoring()
        {
            _mediaTimeoutTimerCts?.Cancel();
            _mediaTimeoutTimerCts?.Dispose();
            _mediaTimeoutTimerCts = null;
        }

        private async Task RunMediaTimeoutCheckAsync(CancellationToken ct)
        {
            try
            {
                using (var timer = new PeriodicTimer(TimeSpan.FromSeconds(1)))
                {
                    while (await timer.WaitForNextTickAsync(ct))
                    {
                        CheckMediaTimeout();
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Runs once a second. Example with AudioTimeoutSeconds 30 and AudioOnHoldTimeoutSeconds
        /// 120: 31 s of silence raises MediaDataTimedOut with 30, and 121 s raises it again with
        /// 120. Each level fires at most once until its flag is cleared below.
        /// </summary>
        private void CheckMediaTimeout()
        {
            MediaInactivityTimeoutConfig config = _mediaInactivityTimeoutConfig ?? new MediaInactivityTimeoutConfig();
            if (config.AudioTimeoutSeconds <= 0 && config.AudioOnHoldTimeoutSeconds <= 0)
            {
                return;
            }
            int lastActivity = _lastRtpTicks;
            // With CountRtcpAsActivity, the later of the RTP and RTCP timestamps counts as the
            // last activity. Otherwise only RTP keeps the channel alive.
            if (config.CountRtcpAsActivity && _lastRtcpTicks > lastActivity)
            {
                lastActivity = _lastRtcpTicks;
            }
            int nowTicks = Environment.TickCount;
            // Environment.TickCount wraps about every 24.9 days; int subtraction in an unchecked
            // context still gives the true gap while it stays under that span. Seconds are
            // multiplied by 1000 to match millisecond ticks. No timeout is judged until the
            // startup grace has passed, e.g. grace 5 and a gap of 3000 ms returns here.
            if (nowTicks - lastActivity < config.AudioStartupGraceSeconds * 1000) return;
            if (_firedTimeoutNormal == 0 && config.AudioTimeoutSeconds > 0)
            {
                if (nowTicks - lastActivity <= config.AudioTimeoutSeconds * 1000) return;
                // CompareExchange sets the flag and raises the event in one step, so a level
                // reports only once even if a check overlaps it.
                if (Interlocked.CompareExchange(ref _firedTimeoutNormal, 1, 0) == 0)
                {
                    OnMediaDataTimedOut(config, config.AudioTimeoutSeconds);
                    return;
                }
            }

            // The on-hold level is considered only when it is longer than the normal one. An equal
            // or shorter value never fires on its own.
            if (_firedTimeoutOnHold == 0 && config.AudioOnHoldTimeoutSeconds > 0 && config.AudioOnHoldTimeoutSeconds > config.AudioTimeoutSeconds)
            {
                if (nowTicks - lastActivity <= config.AudioOnHoldTimeoutSeconds * 1000) return;
                if (Interlocked.CompareExchange(ref _firedTimeoutOnHold, 1, 0) == 0)
                {
                    OnMediaDataTimedOut(config, config.AudioOnHoldTimeoutSeconds);
                    return;
                }
            }
            // This is reached only when no branch above returned. Once the gap is back within the
            // longest configured timeout, both flags clear, so a later silence can fire again.
            int maxConfiguredSeconds = Math.Max(config.AudioTimeoutSeconds, config.AudioOnHoldTimeoutSeconds);
            if (nowTicks - lastActivity <= maxConfiguredSeconds * 1000)
            {
                Interlocked.Exchange(ref _firedTimeoutNormal, 0);
                Interlocked.Exchange(ref _firedTimeoutOnHold, 0);
            }

        }

        /// <summary>
        /// Enqueues uncompressed media data in the send media buffer.<br/>
        /// Sends the same uncompressed, uncoded media data to multiple destinations.<br/>
        /// This method queues uncompressed, uncoded media data to ensure that all MediaChannel objects
        /// connected to the same CallMedia object receive the same data.<br/>
        /// Derived classes must separate the encryption and send functions with calls to EnqueueMediaData() and SendUncompressedMediaData().
        /// </summary>
        /// <param name="mediaData">mediaData to queue and send</param>
        protected void EnqueueMediaData(MediaData mediaData)
        {
            LogManager.LogWithCode(Logger, LogCode.M_ENQUEUE_MEDIADATA, mediaData.MediaType);
            // The buffer raises SendIndication, which encodes and sends through
            // SendUncompressedMediaData.
            _sendMediaBuffer.Put(mediaData);
        }
        /// <summary>
        /// Occurs when media data is received by a specific MediaChannel.
        /// </summary>
        public event EventHandler<MediaDataReceivedEventArgs> MediaDataReceived;

        /// <summary>
        /// Occurs when media data is not received by a specific MediaChannel within given timeout.
        /// </summary>
        public event EventHandler<MediaDataTimedOutEventArgs> MediaDataTimedOut;

        /// <summary>
        /// Occurs when the relevant encoder (codec) of the channel is changed
        /// </summary>
        public event EventHandler<PayloadTypeChangedEventArgs> EncoderChanged;

        /// <summary>
        /// Sends an audio event. The receiving party will be notified of the event received.
        /// </summary>
        /// <param name="payloadType">The type of the audio event, for example, the code of a telephone event such as dual-tone multi-frequency)</param>
        /// <param name="data">The content of the audio event</param>
        public void SendRTPEvent(int payloadType, AudioData data)
        {
            // An event is encoded and sent like ordinary media under the given payload type.
            this.SendUncompressedMediaData(payloadType, data);
        }
        /// <summary>
        /// Starts the RTCP manager's report cycle and tells it where to send rtcp messages.
        /// </summary>
        /// <param name="remoteEp">IPEndPoint of the RTCP receiver</param>
        /// <param name="port">Single, local RTCP port to use in a connection with another client</param>
		public void StartRTCP(IPEndPoint remoteEp, int port)
        {
            if (!_rtcpEnabled)
            {
                return;
            }

            if (_rtcpManager == null)
            {
                return;
            }

            // The RTCP transport is connected only when a separate one exists. Multiplexed RTCP
            // goes out over the RTP layer.
            if (_rtcpTransport != null)
                _rtcpTransport.Connect(remoteEp.Address.ToString(), port);

            // A later connect (re-INVITE) must not add the handler a second time.
            _rtcpManager.ReportReadyToSend -= RtcpManager_ReportReadyToSend;
            _rtcpManager.ReportReadyToSend += RtcpManager_ReportReadyToSend;

             _rtcpManager.Start();
        }

        void RtcpManager_ReportReadyToSend(RTCPPacket obj)
        {
            try
            {

                RTCPPacketRaw pktraw = RTCPPacketRaw.From(obj);
                var encraw = this._rtpCrypto.Encrypt(pktraw);
                // A report that fails to encrypt is dropped silently.
                if (encraw == null)
                    return;

                // Multiplexed reports share the RTP socket; otherwise they go through the
                // dedicated RTCP transport.
                if (_rtcpInfo.IsMultiplexed)
                {
                    if (_rtpTransportLayer == null) return;
                    _rtpTransportLayer.SendPacket(encraw);
                }
                else
                {

                    if (_rtcpTransport == null)
                        return;
                    _rtcpTransport.Send(encraw);
                }
            }
            catch (Exception) {}
        }

        /// <summary>
        /// Sends encoded media packet to the endpoint. Packet is encrypted if crypto is initiated.
        /// </summary>
        /// <param name="mediaPacket">The media packet</param>
        public void SendMediaPacket(MediaPacket mediaPacket)
        {

            if (!_rtpPacketProviders.ContainsKey(mediaPacket.MediaPacketType))
            {
                LogManager.LogWithCode(Logger, LogCode.RTP_MEDIA_PIPELINE_PACKET_TYPE_LATE_ADD, mediaPacket.MediaPacketType);
                // A packet type unseen at setup gets a provider on first use. TryAdd may lose a
                // race with another thread; the lookup below then uses whichever provider was
                // stored.
                _rtpPacketProviders.TryAdd(mediaPacket.MediaPacketType, _rtpPacketProviderFactory.CreateRTPPacketProvider(mediaPacket.MediaPacketType));
            }

            if (!_rtpPacketProviders.TryGetValue(mediaPacket.MediaPacketType, out IRTPPacketProvider provider))
            {
                LogManager.LogWithCode(Logger, LogCode.RTP_MEDIA_PIPELINE_NO_PACKET_PROVIDER, mediaPacket.MediaPacketType);
                return;
            }

            // Packet building, sequence number update and sending share one lock. Concurrent
            // senders therefore cannot interleave packets or reuse a sequence number.
            lock (_sync)
            {
                List<RTPPacket> rtpPackets;
                if (mediaPacket.RtpPackets.Count == 0)
                {
                    // With no prepared RTP packets, the provider builds them from the current
                    // SSRC, external time and sequence number.
                    rtpPackets = provider.CreateRTPPackets(mediaPacket, _selfSSRC, this.timeMapper.ExternalTime, this._sequenceNumber);
                }
                else
                {
                    // Prepared packets keep their own sequence numbers and timestamps. Only the
                    // SSRC and payload type are rewritten to this channel's values.
                    rtpPackets = mediaPacket.RtpPackets;
                    foreach (var packet in rtpPackets)
                    {
                        packet.SSRCIdentifier = _selfSSRC;
                        packet.PayloadType = mediaPacket.PayloadType;
                    }
                }

                List<RTPPacketRaw> rtpRaws = new List<RTPPacketRaw>(rtpPackets.Count);
                if (rtpPackets.Count > 0)
                {
                    foreach (RTPPacket rtpPacket in rtpPackets)
                    {
                        var rawPacket = new RTPPacketRaw(rtpPacket.Bytes);
                        _rtpCrypto.Encrypt(rawPacket);
                        rtpRaws.Add(rawPacket);
                        // The RTCP manager and the data counter both see the packet after
                        // encryption, so their sent byte counts include the crypto overhead.
                        if (this._rtcpEnabled && this._rtcpManager != null)
                        {
                            this._rtcpManager.HandleRtpPacketSent(rawPacket);
                        }
                    }
                    var lastRtpPacket = rtpPackets.ElementAt(rtpPackets.Count - 1);
                    // The last packet's sequence number becomes the starting value for the next
                    // provider call.
                    this._sequenceNumber = lastRtpPacket.SequenceNumber;
                }

                foreach (var packet in rtpRaws)
                {
                    if (packet == null)
                        continue;
                    if (this._dataCounter != null)
                    {
                        this._dataCounter.Add(packet.Bytes.Length);
                    }
                    this._rtpTransportLayer.SendPacket(packet);   
                }
            }
        }


        /// <summary>
        /// Stops and closes all connections.
        /// </summary>
		public void Close()
        {
            // Monitoring stops first, so no timeout event fires during teardown.
            StopMediaTimeoutMonitoring();

            // Each handler is detached before its source is stopped or closed, so no callback
            // reaches a half-closed channel.
            if (this._rtcpEnabled && this._rtcpManager != null)
            {
                _rtcpManager.Stop();
                _rtcpManager.ReportReadyToSend -= RtcpManager_ReportReadyToSend;
            }

            if (this._rtpTransportLayer != null)
            {
                this._rtpTransportLayer.PacketReceived -= RtpTransportLayer_PacketReceived;
                this._rtpTransportLayer.Close();
            }

            // The buffer is unsubscribed before closing, so a final send indication cannot reach
            // the closed transport.
            _sendMediaBuffer.SendIndication -= MediaDataSender_SendIndication;
            _sendMediaBuffer.Close(); 
            BandwidthMonitor.Instance.RemoveDataCounter(this._dataCounter);
            _rtpPacketProviders.Clear();
            _mediaPacketProviders.Clear();

            if(_rtcpTransport != null)
            {
                _rtcpTransport.PacketReceived -= RtcpTransport_PacketReceived;
                this._transportFactory.Remove(_rtcpTransport);
            }

            LogManager.LogWithCode(Logger, LogCode.M_CLOSED);
        }



        /// <summary>
        /// Starts to listen for RTP packets sent from endpoint with the given IP address and port number.
        /// </summary>
        /// <param name="remoteIpEndPoint">Destination endpoint</param>
        /// <param name="port">Destination port</param>
        /// <param name="dummySourceDesc">If port-restricted cone NAT is detected, desired media channel</param>
        public void ConnectToRemoteHost(string remoteIpEndPoint, int port, MediaChannelDescription dummySourceDesc)
        {
            if (this._rtpTransportLayer == null)
            {
                return;
            }
            // Dummy packets are sent only after a successful connect and only behind a
            // port-restricted cone NAT.
            if (this._rtpTransportLayer.Connect(remoteIpEndPoint, port))
            {
                if (NatManager.PortRestrictedConeNAT)
                {
                    SendDummyPackets(dummySourceDesc);
                }
            }

            if (this._rtcpEnabled == true)
            {
                // The address string must parse as an IPEndPoint, otherwise Parse throws before
                // RTCP or timeout monitoring start.
                IPEndPoint ipep = IPEndPoint.Parse(remoteIpEndPoint);
                // By default RTCP uses the port above RTP, e.g. 5004 gives 5005. Values from the
                // RTCP info replace it, and a port of -1 means none was given.
                var rtcpPort = port + 1;

                if (this._rtcpInfo.IpAddress != null)
                    ipep = this._rtcpInfo.IpAddress;
                if (this._rtcpInfo.Port > -1)
                    rtcpPort = this._rtcpInfo.Port;

                this.StartRTCP(ipep, rtcpPort);
            }

            // Timeout monitoring starts whether or not RTCP is enabled.
            StartMediaTimeoutMonitoring();
        }

        /// <summary>
        /// Sets the RTCP info of the channel
        /// </summary>
        /// <param name="info">Remote RTCP params</param>
        public void SetRtcpInfo(RtcpInfo info)
        {
            this._rtcpInfo = info;
            // A multiplexed peer forces RTCP on; a non-multiplexed one leaves the flag unchanged.
            // This must happen before CreateTransportLayer to avoid opening a second socket.
            if (info.IsMultiplexed)
            {
                this._rtcpEnabled = true;
            }
        }


        /// <summary>
        /// Sets a media strategy (mediaStrategy) to the current channel.
        /// </summary>
        public void SetMediaStrategy(ChannelMediaStrategy mediaStrategy)
        {
            lock (_sync)
            {
                MediaStrategy = mediaStrategy;
                foreach (var provider in _mediaPacketProviders.Values)
                {
                    provider.SetChannelStrategy(mediaStrategy);
                }
            }
        }
        /// <summary>
        /// Sets codec order of preference.
        /// </summary>
        /// <param name="codecOrder">Codec order of preference</param>
        public void SetDefaultPayloadTypes(List<CodecPayloadType> codecOrder)
        {
            lock (_sync)
            {
                string[] codecStrings = codecOrder.Select(codec => codec.ToString()).ToArray();
                CodecConfig.SetDefaultPayloadTypes(codecOrder);
                LogManager.LogWithCode(Logger, LogCode.M_CODEC_CONFIG_DEFAULT_ORDER, String.Join(",", codecStrings));
                this.UpdateSelectedCodec();
            }
        }

        /// <summary>
        /// Updates clients media codec settings on runtime
        /// </summary>
        /// <param name="config">Peer codec configuration</param>
        /// <returns></returns>
        public bool SetChannelConfig(MediaChannelConfig config)
        {
            // A null config changes nothing and reports false.
            if (config == null)
            {
                return false;
            }
            lock (_sync)
            {
                CodecConfig.Update(config);
       
                // The codec is reselected only when the peer sent a preference list. The jitter
                // buffer setting always applies.
                if (config.PreferredPayloadTypes != null)
                {
                    var codecPool = config.PreferredPayloadTypes.Select(codec => codec.ToString()).ToArray();             
                    LogManager.LogWithCode(Logger, LogCode.M_CODEC_CONFIG_PEER_ORDER, String.Join(",", codecPool));
                    this.UpdateSelectedCodec();
                }
                _sendMediaBuffer.UpdateJitterBuffer(config.UseJitterBuffer);
                return true;
            }
        }

        /// <summary>
        /// Sets the remote and the local crypto parameters.
        /// </summary>
        /// <param name="localParameter">Our {@link CryptoDescription} that specifies the crypto options we use in sending an encrypted stream.</param>
        /// <param name="remoteParamater">The {@link CryptoDescription} that specifies the cryptographic options used by the client that will send the encrypted stream.</param>
        public void SetCryptoParameters(CryptoDescription localParameter, CryptoDescription remoteParamater)
        {
            // If either side is missing, the plain RTPCrypto replaces any SRTP setup.
            if (localParameter == null || remoteParamater == null)
            {
                _rtpCrypto = new RTPCrypto();
                return;
            }

            LogManager.LogWithCode(Logger, LogCode.M_CRYPTO_CONFIG, localParameter, remoteParamater);
            _rtpCrypto = new SRTPCrypto(localParameter, remoteParamater);
        }
        /// <summary>
        /// Validates the compatibility of local audio codecs and remote audio codecs to determine if decoding is required.
        /// </summary>
        /// <param name="audioTypes">Remote audio codecs</param>
        public virtual bool CheckDecodeRequired(ICollection<IEnumerable<AudioType>> audioTypes)
        {
            return true;
        }
        /// <summary>
        /// Validates the compatibility of local video codecs and remote video codecs to determine if decoding is required.
        /// </summary>
        /// <param name="videoTypes">Remote video codecs</param>
        public virtual bool CheckDecodeRequired(ICollection<IEnumerable<VideoType>> videoTypes)
        {
            return true;
        }
        /// <summary>
        /// Handles the media packet received via the transport layer.
        /// </summary>
        /// <param name="packet">RTP packet</param>
        /// <param name="remoteEndPoint">RTP packet sender's IPEndPoint</param>>
        public void RTPPacketReceived(RTPPacketRaw packet, IPEndPoint remoteEndPoint)
        {
            if (MediaStrategy == null)
            {
                return;
            }

            MediaPacketType mediaPacketType = MediaStrategy.CreateLocalMediaPacketType(packet.PayloadType);

            // A provider is created per local packet type on the first packet of that type. It
            // gets the media strategy before it can be looked up.
            if (!_mediaPacketProviders.ContainsKey(mediaPacketType))
            {
                IRTPPacketProvider rtpProvider = _rtpPacketProviderFactory.CreateRTPPacketProvider(mediaPacketType);
                rtpProvider.SetChannelStrategy(MediaStrategy);
                _mediaPacketProviders.TryAdd(mediaPacketType, rtpProvider);
            }

            if (!_mediaPacketProviders.TryGetValue(mediaPacketType, out var provider))
            {
                LogManager.LogWithCode(Logger, LogCode.IMPORTANT_CREATE_MEDIA_PACKET_FAILED_NO_PACKET_PROVIDER, mediaPacketType);
                return;
            }

            RTPPacketRaw decrypt_packet = _rtpCrypto.Decrypt(packet);
            if (decrypt_packet == null)
                return;
            // Activity is recorded only after a successful decrypt. A packet that later decodes as
            // an error packet still counts.
            this._lastRtpTicks = Environment.TickCount;
            RTPPacket rtpPacket = RTPPacket.Decode(decrypt_packet.GetPacketBytes());

            if (rtpPacket.ErrorPacket)
            {
                return;
            }

            if (this._rtcpEnabled && this._rtcpManager != null)
            {
                this._rtcpManager.HandleRtpPacketReceived(decrypt_packet);
            }

            MediaPacket mediaPacket = provider.CreateMediaPacket(rtpPacket);
            // Packets collect here while the provider returns null. When it yields a complete
            // media packet, all collected packets are attached to it, or to its first aggregated
            // part, and collection starts over.
            lock (this._receivedRTPPackets)
            {
                _receivedRTPPackets.Add(rtpPacket);
                if (mediaPacket == null)
                {
                    return;
                }


                if (mediaPacket.AggregatedMediaPackets == null)
                {
                    mediaPacket.RtpPackets.AddRange(this._receivedRTPPackets);
                }
                else
                {
                    mediaPacket.AggregatedMediaPackets[0].RtpPackets.AddRange(this._receivedRTPPackets);
                }
                this._receivedRTPPackets = new List<RTPPacket>();
            }


            // An aggregated packet is delivered as separate media packets, each with its own codec
            // lookup and timestamp.
            if (mediaPacket.AggregatedMediaPackets != null)
            {
                foreach (MediaPacket mp in mediaPacket.AggregatedMediaPackets)
                {
                    MediaPacketReceived(mp, remoteEndPoint);
                }
            }
            else
            {
                MediaPacketReceived(mediaPacket, remoteEndPoint);
            }
         }
        #endregion
        
        #region IMediaChannel Members

        /// <summary>
        /// When uncompressed media data is sent to the channel, then it is converted to the codec that was agreed upon in the program.<br/>
        /// This process is similar to the Encode method of a codec, except that here we also send the data with an aggregated RTP package.<br/>
        /// <i><b>WARNING:</b></i> Do not confuse SendMediaPacket, where data is converted to a MediaPacket object, with SendMediaData from the GenericEndPoint class, where an event notification takes place.<br/>
        /// Also check SendMediaData documentation from the IMediaChannel interface as it is its inherited function.
        /// </summary>
        /// <param name="mediaData">Raw media data to convert to MediaPacket instance</param>
        public abstract void SendMediaData(MediaData mediaData);

        /// <summary>
        /// Creates a new MediaData object from raw media input.<br/>
        /// Note that "codec" parameter is compulsory and should never be null.
        /// </summary>
        protected abstract MediaData CreateMediaData(ICodec codec, byte[] data, bool decoded, uint timestamp, int dynamicPayload = -1);
        #endregion

        /// <param name="codec">Codec used to encode the data</param>
        /// <param name="mediaData">Data to encode</param>
        protected virtual byte[] EncodeMediaData(ICodec codec, MediaData mediaData)
		{
            // Encoding is serialized per channel. A null return means the frame was not encoded,
            // and the caller drops it.
            lock(_encoderLock)
            {
                try
                {
                    LogManager.LogWithCode(Logger, LogCode.M_START_TO_ENCODE, codec.EncodingName, codec.SampleRate);

                    byte[] payload = null;
                    // Native codec failures are caught by NativeExceptions.Try; managed exceptions
                    // fall to the catch below. Both paths log and yield null.
                    if (!NativeExceptions.Try(() => { payload = codec.Encode(mediaData.Data); }))
                    {
                        LogManager.LogWithCode(Logger, LogCode.M_FAILED_TO_ENCODE, codec.EncodingName, codec.SampleRate);
                    }
                    return payload;
                }
                catch
                {
                    LogManager.LogWithCode(Logger, LogCode.M_FAILED_TO_ENCODE, codec.EncodingName, codec.SampleRate);
                }

                return null;
            }
		}

        private void OnMediaDataReceived(MediaData mediaData, int payloadType)
        {

            EventHandler<MediaDataReceivedEventArgs> localCopy = MediaDataReceived;
            if (localCopy != null)
            {
                localCopy(this, new MediaDataReceivedEventArgs(this, mediaData, payloadType));
            }
        }

        private void OnMediaDataTimedOut(MediaInactivityTimeoutConfig policy, int timeoutSeconds)
        {
            EventHandler<MediaDataTimedOutEventArgs> localCopy = MediaDataTimedOut;
            if (localCopy != null)
            {
                localCopy(this, new MediaDataTimedOutEventArgs(this, policy, timeoutSeconds));
            }
        }

        private void OnEncoderChanged(CodecDescription desc)
        {
            EventHandler<PayloadTypeChangedEventArgs> localCopy = EncoderChanged;
            if (localCopy != null)
            {
                localCopy(this, new PayloadTypeChangedEventArgs(desc));
            }
        }

        private bool TryReconnect(IPEndPoint remoteEndPoint)
        {
            bool reconnect = NeedReconnect(remoteEndPoint);
            if (reconnect)
            {
                _rtpTransportLayer.Connect(remoteEndPoint.Address.ToString(), remoteEndPoint.Port);
            }
            return reconnect;
        }

        private void ReconnectRtcpIfNeeded(IPEndPoint remoteEp)
        {
            // Only reconnect when the datagram source differs from the current destination.
            if (IsRtcpEndpointMismatch(remoteEp))
            {
                _rtcpTransport.Connect(remoteEp.Address.ToString(), remoteEp.Port);
            }
        }

        private bool NeedReconnect(IPEndPoint remoteEndPoint)
        {
            // Compares string forms of the address and the port against the current RTP
            // destination.
            if (remoteEndPoint.Address.ToString() != this.RemoteAddress)
            {
                return true;
            }
            if (remoteEndPoint.Port != this.RemotePort)
            {
                return true;
            }
            return false;
        }

        private bool IsRtcpEndpointMismatch(IPEndPoint remoteEp)
        {
            // Compares against the RTCP transport's current destination, not the RTP one.
            string remoteAddress = _rtcpTransport.RemoteAddress;
            int remotePort = _rtcpTransport.RemotePort;
            if (remoteEp.Address.ToString() != remoteAddress)
            {
                return true;
            }
            if (remoteEp.Port != remotePort)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// iLBC RTP timestamps have a sample rate of 8.000 Hz even though 40 ms and 20 ms ticks are used.
        /// </summary>
        private static int GetClockRate(AudioFormat audioFormat)
        {
            switch (audioFormat.AudioCodecType)
            {
                case Media.AudioType.iLBC:
                    return 8000;
                case Media.AudioType.Opus48000:
                    return 48000;
                default:
                    return audioFormat.SampleRate;
            }
        }
 #region Constructor Methods

        /// <summary>
        /// Constructs an instance of a class derived from MediaChannel.
        /// </summary>
        /// <param name="mediaType">Media type. (Audio, video)</param>
        /// <param name="rtcpEnabled">Specifies if RTCP should be turned on or not. <i>(Enabled by default)</i></param>
        /// <param name="mediaInactivityTimeoutConfig">Settings of the media inactivity timeout. <i>(Default settings if null)</i></param>
        protected MediaChannel
            (MediaType mediaType, bool rtcpEnabled = true, MediaInactivityTimeoutConfig mediaInactivityTimeoutConfig = null)
		{
            MediaType = mediaType;
            _mediaInactivityTimeoutConfig = mediaInactivityTimeoutConfig ?? new MediaInactivityTimeoutConfig();

		    _rtpPacketProviders = new ConcurrentDictionary<MediaPacketType, IRTPPacketProvider>();
            _mediaPacketProviders = new ConcurrentDictionary<MediaPacketType, IRTPPacketProvider>();

            _sendMediaBuffer = MediaDataBufferFactory.Create(mediaType);
            _sendMediaBuffer.SendIndication += new EventHandler<MediaDataSendIndicationEventArgs>(MediaDataSender_SendIndication);

            this.timeMapper = new TimeMapper();
            // The external start time is the current millisecond times 100, e.g. 437 ms gives
            // 43700, so it stays within 0..99900.
            this.timeMapper.SetExternalStartTime((uint)(DateTime.Now.Millisecond * 100));
            // The SSRC lies in 1..int.MaxValue-1, so ChannelID, its int cast, is always positive.
            this._selfSSRC = (uint)_random.Next(1, int.MaxValue);
            // The starting sequence number lies in 5000..14999.
            this._sequenceNumber = (ushort)_random.Next(5000, 15000);
            this._rtcpEnabled = rtcpEnabled;
            this._rtcpInfo = new RtcpInfo();

            // The RTCP manager is bound to this channel's SSRC.
            this._rtcpManager = new RTCPManager(_selfSSRC, 0);

            this._sync = new object();
            _encoderLock = new object();
            this._rtpCrypto = new RTPCrypto();
            this.CodecConfig = new MediaChannelConfig();

            this._receivedRTPPackets = new List<RTPPacket>();
		}

        internal bool CreateTransportLayer(ITransportFactory transportFactory, int localRtpPort)
        {
            _transportFactory = transportFactory;

            ITransport rtpTransport;
            ITransport rtcpTransport;
            // (combined) rtcp mux
            if (_rtcpEnabled && !_rtcpInfo.IsMultiplexed)
            {
                // Item1 is the transport created with preferEvenPort true, and it becomes the RTP
                // transport.
                var tuple = CreateTransports(transportFactory, localRtpPort);
                rtpTransport = tuple.Item1;
                rtcpTransport = tuple.Item2;
            }
            else
            {
                rtpTransport = CreateRTPTransport(transportFactory, localRtpPort);
                rtcpTransport = null;
            }

            if(rtcpTransport != null)
            {
                rtcpTransport.PacketReceived += RtcpTransport_PacketReceived;
                _rtcpTransport = rtcpTransport;
            }

           

            if(rtpTransport == null)
            {
                return false;
            }

            _rtpTransportLayer = new RTPTransportLayer(transportFactory, rtpTransport);
            _rtpTransportLayer.PacketReceived += RtpTransportLayer_PacketReceived;
            _rtpTransportLayer.ControlPacketReceived += RtpTransportLayer_ControlPacketReceived;
            return true;
        }

        private OzTuple<ITransport, ITransport> CreateTransports(ITransportFactory transportFactory, int localRtpPort)
        {
            ITransport rtcpTransport = transportFactory.CreateTransport(preferEvenPort: true);
            ITransport rtpTransport = transportFactory.CreateTransport(preferEvenPort: false);
            return new OzTuple<ITransport, ITransport>(rtcpTransport, rtpTransport);
        }
        private ITransport CreateRTPTransport(ITransportFactory transportFactory, int port = -1)
        {

            ITransport rtpTransport;
            // A port of zero or less lets the factory choose one, preferring an even port.
            if (port <= 0)
            {
                rtpTransport = transportFactory.CreateTransport(preferEvenPort: true);
            }
            else
            {
                rtpTransport = transportFactory.CreateTransport(port);
            }

            if (rtpTransport == null)
            {
                LogManager.LogWithCode(Logger, LogCode.M_CONFIGURE_FAILED_RTP_TRANSPORT);
            }
            else
            {
                LogManager.LogWithCode(Logger, LogCode.M_CONFIGURED_RTP_PORT, rtpTransport.LocalAddress, rtpTransport.LocalPort);
            }

            return rtpTransport;
        }

        #endregion

        #region IMediaChannel Members

        /// <summary>
        /// Gets the channels unique id.
        /// </summary> 
        public int ChannelID { get { return ((int)this._selfSSRC); } }

        /// <summary>
        /// Gets the media type of the channel.
        /// </summary>
        public MediaType MediaType { get; private set; }

        /// <summary>
        /// Gets the local port that the channel is currently configured for.
        /// </summary>
        public int LocalPort { get { if (this._rtpTransportLayer == null) return 0; else return this._rtpTransportLayer.LocalPort; } }

        /// <summary>
        /// Gets the local IP the channel is currently configured for.
        /// </summary>
        public string LocalAddress { get { if (this._rtpTransportLayer == null) return string.Empty; else return this._rtpTransportLayer.LocalAddress; } }

        /// <summary>
        /// Gets the remote port that the channel is currently configured for.
        /// </summary>
        public int RemotePort { get { if (this._rtpTransportLayer == null) return 0; else return this._rtpTransportLayer.RemotePort; } }

        /// <summary>
        /// Gets the remote IP that the channel is currently configured for.
        /// </summary>
        public string RemoteAddress { get { if (this._rtpTransportLayer == null) return string.Empty; else return this._rtpTransportLayer.RemoteAddress; } }

        /// <summary>
        /// Gets or sets the supported codecs for the current channel.
        /// </summary>
        public MediaChannelConfig CodecConfig { get; set; }

        /// <summary>
        /// Gets or sets the IRTPTransportLayer object of the channel that will be used for this object to receive and send rtp packets.
        /// </summary>
        public IRTPTransportLayer TransportLayer
        {
            get { return this._rtpTransportLayer; }
            set
            {
                // Handlers move from the old layer to the new one, so events from a replaced layer
                // stop reaching this channel.
                if (_rtpTransportLayer != null)
                {
                    _rtpTransportLayer.PacketReceived -= RtpTransportLayer_PacketReceived;
                    _rtpTransportLayer.ControlPacketReceived -= RtpTransportLayer_ControlPacketReceived;
                }

                _rtpTransportLayer = value;
                _rtpTransportLayer.PacketReceived += RtpTransportLayer_PacketReceived;        
                _rtpTransportLayer.ControlPacketReceived += RtpTransportLayer_ControlPacketReceived;
            }
        }



        /// <summary>
        /// Sets the data counter of the channel and registers it at the bandwidth monitor.
        /// </summary>
        /// <param name="dataCounter">Data counter</param>
        public void AttachDataCounter(DataCounter dataCounter)
        {
            this._dataCounter = dataCounter;
            // The counter is registered globally, and Close removes it again.
            BandwidthMonitor.Instance.AddDataCounter(dataCounter);
        }
        
        #endregion

        #region Privates

        //Handles the RTP packet received event of TransportLayer
		void RtpTransportLayer_PacketReceived(object sender, RTPPacketArgs e)
		{
            this.RTPPacketReceived(e.RTPPacket, e.RemoteEndPoint);
		}

        //Handles the RTCP packet received event of TransportLayer
        private void RtpTransportLayer_ControlPacketReceived(object sender, RTCPPacketArgs e)
		{
            this.RtcpPacketReceived(e.RTCPPacket);
		}

        private void RtcpTransport_PacketReceived(object sender, GenericEventArgs<OzTuple<IPEndPoint, byte[]>> e)
        {
            try
            {
                RTCPPacketRaw pkt = new RTCPPacketRaw(e.Item.Item2);
                if (!this._rtcpEnabled || _rtcpManager == null)
                {
                    return;
                }

                RTCPPacketRaw decRTCP = _rtpCrypto.Decrypt(pkt);
                if (decRTCP == null)
                    return;
                ReconnectRtcpIfNeeded(e.Item.Item1);
                // RTCP activity is recorded only for datagrams that decrypt. The RTCP destination
                // is retargeted to the datagram source only after that point.
                this._lastRtcpTicks = Environment.TickCount;
                _rtcpManager.HandleRtcpPacketReceived(decRTCP);
            }
            catch (Exception){}
        }

        private void RtcpPacketReceived(RTCPPacketRaw pkt)
        {
            if (!this._rtcpEnabled || _rtcpManager == null)
            {
                return;
            }

            RTCPPacketRaw decRTCP = _rtpCrypto.Decrypt(pkt);
            if (decRTCP == null)
                return;
            this._lastRtcpTicks  = Environment.TickCount;
            _rtcpManager.HandleRtcpPacketReceived(decRTCP);
        }

        //Handle a received media packet.
        private void MediaPacketReceived(MediaPacket packet, IPEndPoint remoteEndPoint)
        {
            ICodec codec = MediaStrategy.GetLocalCodec(packet.PayloadType);
            if (codec == null)
            {
                LogManager.LogWithCode(Logger, LogCode.M_UNKNOWN_INCOMING_PAYLOAD_ID, packet.PayloadType);
                return;
            }

            // Sending follows the address and port the media actually arrives from. This is done
            // only after the packet decrypted, decoded and matched a local codec.
            TryReconnect(remoteEndPoint);

            // The receive time mapper is rebuilt when the incoming codec's sample rate differs.
            // Timestamps of different clock rates are then never mixed.
            if (this.timeMapper == null
                || this.timeMapper.ClockRate != codec.SampleRate)
            {
                this.timeMapper = new TimeMapper(codec.SampleRate);
            }

            // A packet is dropped when the mapper does not accept its timestamp.
            if (!this.timeMapper.UpdateExternalTime(packet.TimeStamp))
            {
                return;
            }

            MediaData data = CreateMediaData(codec, packet.Payload, false, this.timeMapper.SystemTime, packet.PayloadType);
            if (data != null)
            {
                data.SetRtpPackets(packet.RtpPackets);
                OnMediaDataReceived(data, packet.PayloadType);
            }
        }

        //Start sending dummy packets to endpoint to help the provider identify ip source
        private void SendDummyPackets(MediaChannelDescription dummySourceDesc)
        {
            CodecDescription codecDesc = null;
            int iPayload = 0;
            if (dummySourceDesc != null)
            {
                // The first supported codec supplies the payload type; with no description or
                // codecs it is 0.
                codecDesc = dummySourceDesc.SupportedCodecs.FirstOrDefault();
            }
            if (codecDesc != null)
            {
                iPayload = codecDesc.CodecPayloadType;
            }

            byte[] dummyData = new byte[0];
            MediaPacket dummyMediaPacket = new MediaPacket(MediaPacketType.RTP_Dummy, dummyData, iPayload, 0);
            

            //Packets for NAT traversal
            SendMediaPacket(dummyMediaPacket);
            SendMediaPacket(dummyMediaPacket);

        }

       
        /// <summary>
        /// Iterates through listed codecs and chooses the first supported by the MediaStrategy
        /// </summary>
        private void UpdateSelectedCodec()
        {
            if (MediaStrategy == null)
            {
                return;
            }

            bool sel = false;

            CodecDescription selected = null;

            lock (this._sync)
            {
                CodecDescription currentSelected = CodecConfig.SelectedCodec;
                selected = SelectCodec();
                // With no match, the current codec stays selected.
                if (selected == null)
                {
                    return;
                }
                
                // The buffer and EncoderChanged are updated only on an actual change, so repeated
                // calls with the same result raise nothing.
                if (currentSelected == null || !currentSelected.Equals(selected))
                {
                    CodecConfig.SetSelectedCodec(selected);
                    _sendMediaBuffer.UpdateSelectedCodec(selected, MediaStrategy);
                    sel = true;
                }
            }
            if (sel)
            {
                LogManager.LogWithCode(Logger, LogCode.M_CODEC_CHANGED, selected);
                this.OnEncoderChanged(selected);
            }
        }

        /// <summary>
        /// Preference order wins over the strategy's order. For preferences A, B and strategy
        /// codecs B, A, the result is A. Telephone events are never chosen as the encoder, and null
        /// means no match.
        /// </summary>
        private CodecDescription SelectCodec()
        {
            if (MediaStrategy == null)
            {
                return null;
            }

            CodecDescription selected = null;

            IEnumerable<CodecPayloadType> prefs = CodecConfig.GetPreferredCodecList();
            IEnumerable<CodecDescription> descs = MediaStrategy.GetCodecDescriptions();

            foreach (CodecPayloadType pref in prefs)
            {
                //Avoid event codecs here
                if (pref == CodecPayloadType.telephone_event)
                {
                    continue;
                }
                foreach (CodecDescription desc in descs)
                {
                    if (desc.CodecType == pref)
                    {
                        selected = desc;
                        break;
                    }
                }
                if (selected != null)
                {
                    break;
                }
            }

            return selected;
        }

		protected void SendUncompressedMediaData(int payloadType, MediaData mediaData)
		{
            if (MediaStrategy == null)
            {
                return;
            }

            // Outgoing data uses the remote codec for the payload type. Unknown payload types are
            // logged and dropped.
            ICodec codec = MediaStrategy.GetRemoteCodec(payloadType);
            if(codec == null)
            {
                LogManager.LogWithCode(Logger, LogCode.M_NO_CODEC_PAYLOAD_ID, payloadType);
                return;
            }

		    byte[] payload = EncodeMediaData(codec, mediaData);

            if (payload == null)
            {
                return;
            }

            SendEncodedMediaData(payloadType, payload, mediaData);
		}

        protected virtual void SendEncodedMediaData(int payloadType, byte[] payload, MediaData mediaData)
        {

            MediaPacketType encodedPacketType = MediaStrategy.CreateRemoteMediaPacketType(payloadType);

            //Figure out which timestamp to use for the outgoing packet
            uint timestamp;
            List<RTPPacket> rtpPackets = mediaData.GetRtpPackets();
            // Forwarded media already carries RTP packets. Their first timestamp is reused so the
            // outgoing stream keeps the source timing.
            if (rtpPackets.Count > 0)
            {

                //Sometimes media data includes rtp packets (where the timestamp was already calculated)
                timestamp = rtpPackets[0].Timestamp;
            }
            else
            {

                //Otherwise we need to calculate the timestamp with the time mapper.
                AudioData audioData = mediaData as AudioData;
                VideoData videoData = mediaData as VideoData;
                if (audioData != null)
                {
                    // The send mapper and the RTCP manager are kept at the same clock rate, so
                    // RTCP reports match the RTP timestamps. At 8000 Hz, 20 ms of audio spans 160
                    // timestamp units.
                    if (sendTimeMapper.ClockRate != GetClockRate(audioData.Format))
                    {
                        sendTimeMapper.ClockRate = GetClockRate(audioData.Format);
                    }
                    if (_rtcpEnabled && this._rtcpManager != null
                        && _rtcpManager.ClockRate != GetClockRate(audioData.Format))
                    {
                        _rtcpManager.ClockRate = GetClockRate(audioData.Format);
                    }
                }
                if (videoData != null)
                {
                    // Video always uses a 90000 Hz clock, so 40 ms is 3600 units regardless of
                    // frame rate.
                    if (sendTimeMapper.ClockRate != 90000)
                    {
                        sendTimeMapper.ClockRate = 90000;
                    }
                    if (_rtcpEnabled && this._rtcpManager != null
                        && _rtcpManager.ClockRate != 90000)
                    {
                        _rtcpManager.ClockRate = 90000;
                    }
                }
                sendTimeMapper.UpdateSystemTime(mediaData.Timestamp);
                timestamp = sendTimeMapper.ExternalTime;
            }

            MediaPacket mediaPacket = new MediaPacket(encodedPacketType, payload, payloadType, timestamp);

            // When packets are attached, SendMediaPacket sends those instead of building new ones
            // from the payload.
            List<RTPPacket> extraPackets = mediaData.GetRtpPackets();
            mediaPacket.RtpPackets.AddRange(extraPackets);

            SendMediaPacket(mediaPacket);

		}
        

		void MediaDataSender_SendIndication(object sender, MediaDataSendIndicationEventArgs args)
		{
            SendUncompressedMediaData(args.PayloadType, args.MediaData);
		}
 #endregion

        private static readonly Random _random = new Random();
    }
}
