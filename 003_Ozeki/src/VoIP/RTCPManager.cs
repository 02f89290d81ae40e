/*
 * Keeps RTCP statistics for one local and one remote SSRC and raises ReportReadyToSend with
 * compound reports. The three Handle methods update the shared counters: packets and bytes sent,
 * sequence-number extension, interarrival jitter, and the time of the last remote sender report.
 * CreateReceptionReport turns those counters into loss and delay figures. Start emits one report
 * at once and arms a one-shot timer. Each tick sends a sender report if packets went out since the
 * previous tick, otherwise a receiver report, then re-arms with a randomized interval. Ticks stop
 * re-arming after 15 seconds without received RTP or RTCP.
 */
using Ozeki;
using Ozeki.Common;
using Ozeki.Media;
using System;
using System.Linq;
using System.Timers;

namespace Ozeki.VoIP
{
    internal class RTCPManager
    {
        private uint _selfSsrc;
        /// <summary>
        /// Zero means not yet known; HandleRtpPacketReceived then takes the SSRC of the first RTP
        /// packet.
        /// </summary>
        private uint _remoteSsrc;

        /// <summary>
        /// Random string sent as CNAME in every SDES chunk this manager builds.
        /// </summary>
        private readonly string _selfCname;
        private readonly Random _random;
        /// <summary>
        /// AutoReset is false, so each tick fires once and the handler must re-arm it.
        /// </summary>
        private readonly System.Timers.Timer _sendReportTimer;
        private const double RTCPMinTime = 5.0;   // seconds
        private const double RTCPSenderBwFraction = 0.25;
        private const double RTCPRcvrBwFraction = 0.75;
        private const double RTCPSizeGain = 0.0625; // 1/16

        private uint _newjitter;
        private uint _oldjitter;
        private uint _fractionlost;
        private uint _penultimateSendRTPTimeStamp;
        private uint _lastSendRTPTimeStamp;
        private uint _penultimateReceivedRTPTimeStamp;
        private uint _lastReceivedRTPTimeStamp;

        private uint _lastReportedExpected;
        private uint _lastReportedPacketsReceived;

        private uint _packetsSent;
        private uint _bytesSent;
        private uint _lastSentRtpTimestamp;

        /// <summary>
        /// Milliseconds from Environment.TickCount64 at the last received RTP or RTCP packet, or at
        /// Start.
        /// </summary>
        private long _lastPacketArrivalTicks;
        private ulong _lastReceivedSrNtpTimestamp;
        /// <summary>
        /// DateTime.MinValue means no sender report has been received, which makes the reported
        /// delay zero.
        /// </summary>
        private DateTime _lastSrReceivedAt;

        private uint _baseRtpSeqNum;
        private uint _packetsReceived;
        private uint _bytesReceived;
        private uint _lastReceivedRtpSeqNum;
        /// <summary>
        /// Sequence number of the last packet that looked like a large forward jump, kept to
        /// confirm the jump on the next packet.
        /// </summary>
        private uint _jumpRtpSeqNum;
        private uint _extendedLastSeqNoCycles;
        private uint _extendedLastSeqNoReceived;

        private uint _lastArrivalTimestamp;
        private uint _lastReceivedRtpTimestamp;
        private uint _lastTransit;
        private double _interarrivalJitter;



        private const double RtcpCompensationFactor = 1.21828; // e - 3/2
        private const double RtcpSizeGain = 0.0625; // 1/16

        /// <summary>
        /// Arrival times are converted to RTP units at this rate so they can be compared with
        /// packet timestamps; at 8000, 1 ms is 8 units.
        /// </summary>
        public double ClockRate = 8000;
        public double BandwidthBytesPerSec = 65536;

        /// <summary>
        /// Snapshot of _packetsSent at the previous tick; a larger current count means we sent
        /// since then.
        /// </summary>
        private uint _packetsSentPrevious;
        private double _avgRtcpPacketSize = 128.0; // default average compound RTCP packet size in bytes
        public RTCPManager(uint selfSsrc, uint remoteSsrc)
        {
            _selfSsrc = selfSsrc;
            _remoteSsrc = remoteSsrc;
            _selfCname = OzCommonStrings.RandomString();
            _random = new Random();
            _sendReportTimer = new System.Timers.Timer();
            _sendReportTimer.AutoReset = false;
        }

        public event Action<RTCPPacket> ReportReadyToSend;

        /// <summary>
        /// Sends the report first, then folds its size into the running average and schedules the
        /// next tick from that average.
        /// </summary>
        private void SendReportTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Returning here leaves the one-shot timer stopped, so no further reports go out
                // until Stop and Start are called again.
                if (Environment.TickCount64 - _lastPacketArrivalTicks > 15000)
                {
                    return;
                }

                bool weSent = _packetsSent > _packetsSentPrevious;
                _packetsSentPrevious = _packetsSent;
                var compound = CreateReportCompound(weSent);
                ReportReadyToSend?.Invoke(compound);

                int packetSizeBytes = compound.Bytes.Length;
                // A 1/16 moving average: with an average of 128 and an 80-byte report, the new
                // average is 128 + (-48)/16 = 125.
                double avgRtcpSize = _avgRtcpPacketSize + ((packetSizeBytes - _avgRtcpPacketSize) * RtcpSizeGain);
                _avgRtcpPacketSize = avgRtcpSize;
                // With two members, senders of 1 or 2 both exceed members × 0.25, so the interval
                // comes from the shared-bandwidth branch.
                double nextInterval = GetRtcpSessionInterval(
                    members: 2,
                    senders: weSent ? 2 : 1,
                    weSent: weSent,
                    avgRtcpSize: avgRtcpSize,
                    rtcpBandwidth: this.BandwidthBytesPerSec,
                    initial: false);

                _sendReportTimer.Interval = nextInterval * 1000.0;
                _sendReportTimer.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Alternative interval that also updates the running average size. With bandwidth 65536, 2
        /// members and 1 sender, 1 is not below 0.5, so n is 2. That gives t = 128 × 2 / 65536 ≈
        /// 0.004 s, which is scaled by 0.5–1.5 and then raised to the 5 s minimum (2.5 s when
        /// initial).
        /// </summary>
        private double RTCPInterval(double rtcpBandwidth, bool weSent, int packetSize, bool initial = false, int members = 2, int senders = 1)
        {
            double rtcpMinTime = RTCPMinTime;
            if (initial)
            {
                rtcpMinTime /= 2;
                _avgRtcpPacketSize = 128;
            }

            int n = members;
            if (senders > 0 && senders < (members * RTCPSenderBwFraction))
            {
                if (weSent)
                {
                    rtcpBandwidth *= RTCPSenderBwFraction;
                    n = senders;
                }
                else
                {
                    rtcpBandwidth *= RTCPRcvrBwFraction;
                    n -= senders;
                }
            }

            _avgRtcpPacketSize += (packetSize - _avgRtcpPacketSize) * RtcpSizeGain;
            double t = (_avgRtcpPacketSize * n) / rtcpBandwidth;
            t *= _random.NextDouble() + 0.5;
            if (t < rtcpMinTime) t = rtcpMinTime;

            return t;
        }

        private uint JitterNumber()
        {
            if (_penultimateReceivedRTPTimeStamp == 0 || _penultimateSendRTPTimeStamp == 0)
            {
                return 0;
            }
            uint newJitter = System.Convert.ToUInt32(System.Math.Abs((int)(_lastReceivedRTPTimeStamp - _penultimateReceivedRTPTimeStamp - (_lastSendRTPTimeStamp - _penultimateSendRTPTimeStamp))));
            return _oldjitter + (newJitter - _oldjitter / 16);
        }

        /// <summary>
        /// Hands out the stored value once and clears it, so the next call returns zero until it is
        /// set again.
        /// </summary>
        private uint FractionLostNumber()
        {
            uint fractionLost = _fractionlost;
            _fractionlost = 0;
            return fractionLost;
        }

        private RTCPPacket CreateReportCompound(bool weSent)
        {
            // A sender report is chosen only when packets went out since the previous tick;
            // otherwise a receiver report about the remote source is sent.
            if (weSent)
            {
                return CreateSenderReportCompound();
            }
            return CreateReceiverReportCompound();
        }

        private RTCPPacket CreateSenderReportCompound()
        {
            RTCPPacket senderReport = CreateSenderReport();
            RTCPPacket packetSdes = new RTCPPacketSDES(_selfSsrc, _selfCname);

            RTCPPacket[] packets = new[] { senderReport, packetSdes };
            return new RTCPPacketCompound(packets);
        }
        private RTCPPacket CreateReceiverReportCompound()
        {
            RTCPReceptionReport block = CreateReceptionReport();
            RTCPReceptionReport[] blocks = new[] { block };
            RTCPPacket receiverReport = new RTCPPacketRR(_selfSsrc, blocks);
            RTCPPacket packetSdes = new RTCPPacketSDES(_selfSsrc, _selfCname);

            RTCPPacket[] packets = new[] { receiverReport, packetSdes };
            return new RTCPPacketCompound(packets);
        }
        /// <summary>
        /// Builds SR, then SDES, then BYE, in that order, all under the local SSRC.
        /// </summary>
        private RTCPPacket CreateByeCompound()
        {
            RTCPPacket senderReport = CreateSenderReport();
            RTCPPacket packetSdes = new RTCPPacketSDES(_selfSsrc, _selfCname);
            RTCPPacketBYE packetBye = new RTCPPacketBYE(_selfSsrc);
            RTCPPacket[] packets = new[] { senderReport, packetSdes, packetBye };
            return new RTCPPacketCompound(packets);
        }

        /// <summary>
        /// The sender report carries one reception block about the remote source, so building it
        /// also advances the loss baseline in CreateReceptionReport.
        /// </summary>
        private RTCPPacket CreateSenderReport()
        {
            RTCPSenderInformation senderInformation = CreateSenderInformation();
            RTCPReceptionReport block = CreateReceptionReport();
            RTCPReceptionReport[] blocks = new[] { block };
            return new RTCPPacketSR(_selfSsrc, senderInformation, blocks);
        }

        private RTCPReceptionReport CreateReceptionReport()
        {
            // Compute delay since last SR (RFC 3550 §6.4.1)
            // This is the time (in seconds measured in 1/65536 seconds units per RFC 3550)
            // between when we received the last SR from the remote and when we formed this report.
            // The value is expressed as the difference in 32-bit fixed point "fraction" units.
            uint delaySinceLastSr = 0;
            if (_lastSrReceivedAt != DateTime.MinValue)
            {
                double secs = (DateTime.Now - _lastSrReceivedAt).TotalSeconds;
                // For example, 2.5 s since the last SR gives 2.5 × 65536 = 163840.
                delaySinceLastSr = (uint)(secs * 65536.0); // 32-bit fraction units
            }

            // Example with wrap: 1 cycle, base 65000, last 500 gives 65536 + 500 - 65000 + 1 =
            // 1037 expected.
            uint expected = (_extendedLastSeqNoCycles << 16) + _lastReceivedRtpSeqNum - _baseRtpSeqNum + 1;

            // Compute expected and received numbers since last interval
            uint expectedInterval = expected - _lastReportedExpected;
            uint received = _packetsReceived; // existing total counter
            uint receivedInterval = received - _lastReportedPacketsReceived;

            // Compute loss
            uint lost = expectedInterval - receivedInterval;
            // Duplicates can make received exceed expected; without this the unsigned subtraction
            // would wrap to a huge loss.
            if (receivedInterval > expectedInterval) lost = 0;

            // Fraction lost (numerator/denominator form per RFC 3550)
            byte fractionLost = 0;
            // With 50 expected and 5 lost, the value is (5 << 8) / 50 = 25, about 9.8%.
            if (expectedInterval != 0 && lost > 0)
            {
                // standard RFC: fraction lost = (lost << 8) / expected
                fractionLost = (byte)((lost << 8) / expectedInterval);
            }

            // Cumulative lost
            int cumulativeLost = (int)(expected - _packetsReceived);
            if (cumulativeLost < 0) cumulativeLost = 0; // guard

            // Save for next interval
            _lastReportedExpected = expected;
            // Each call sets the baseline for the next report, so two calls in a row give a zero
            // interval on the second.
            _lastReportedPacketsReceived = _packetsReceived;

            // LSR takes bits 16–47 (the middle 32 bits) of the 64-bit NTP timestamp; jitter is
            // truncated from the running double.
            return new RTCPReceptionReport()
            {
                Ssrc = _remoteSsrc,
                FractionLost = fractionLost,
                CumulativeLost = (uint)cumulativeLost,
                ExtendedHighestSeq = _extendedLastSeqNoReceived,
                Jitter = (uint)_interarrivalJitter,
                LastSrTimestamp = (uint)((_lastReceivedSrNtpTimestamp >> 16) & 0xFFFFFFFF),
                DelaySinceLastSr = delaySinceLastSr
            };
        }

        /// <summary>
        /// Pairs the current UTC wall clock with the RTP timestamp of the last packet sent, not a
        /// timestamp extrapolated to now.
        /// </summary>
        private RTCPSenderInformation CreateSenderInformation()
        {
            return new RTCPSenderInformation()
            {
                NtpTimestampUtc = DateTime.UtcNow,
                RtpTimestamp = _lastSentRtpTimestamp,
                SenderPacketCount = _packetsSent,
                SenderOctetCount = _bytesSent,
            };
        }

        /// <summary>
        /// Counts payload bytes only; the uint counters wrap after 2^32.
        /// </summary>
        public void HandleRtpPacketSent(RTPPacketRaw rtpPacket)
        {
            _packetsSent++;
            _bytesSent += (uint)rtpPacket.Payload.Length;
            _lastSentRtpTimestamp = rtpPacket.Timestamp;
        }

        /// <summary>
        /// Any RTCP arrival keeps the report timer alive. Only the first SR whose SSRC matches the
        /// remote source is used, and parse errors are swallowed.
        /// </summary>
        public void HandleRtcpPacketReceived(RTCPPacketRaw rtcpPacket)
        {
            try
            {
                _lastPacketArrivalTicks = Environment.TickCount64;

                // Parse compound packet to find sender report from remote
                var compound = RTCPPacketCompound.Parse(rtcpPacket.Bytes);
                var sr = compound.Packets
                    .FirstOrDefault(p => p.PacketType == RTCPPacketType.SR && p.GetSsrc() == _remoteSsrc) as RTCPPacketSR;

                if (sr != null)
                {
                    _lastReceivedSrNtpTimestamp = sr.SenderInfo.NtpTimestamp;
                    _lastSrReceivedAt = DateTime.Now;
                    var rb = sr.ReportBlocks.FirstOrDefault(b => b.Ssrc == _selfSsrc);
                }
            }
            catch (Exception)
            {
            }

        }

        public void HandleRtpPacketReceived(RTPPacketRaw rtpPacket)
        {
            try
            {
                _lastPacketArrivalTicks = Environment.TickCount64;

                // Adopts the SSRC of the first packet seen when none was given at construction.
                if (_remoteSsrc == 0)
                {
                    _remoteSsrc = rtpPacket.Ssrc;
                }

                // The post-increment makes only the first packet set the base sequence number.
                if (_packetsReceived++ == 0)
                {
                    _baseRtpSeqNum = rtpPacket.SequenceNumber;
                }

                _bytesReceived += (uint)rtpPacket.Payload.Length;
                UpdateExtendedLastSeqNoReceived(rtpPacket.SequenceNumber);

                // Update jitter estimate per RFC 3550
                uint arrivalTimestamp = (uint)((Environment.TickCount64 / 1000.0) * ClockRate);
                // For example, at TickCount64 10000 ms and 8000 Hz the arrival value is 80000; the
                // uint cast wraps on large tick counts.
                UpdateJitter(arrivalTimestamp, rtpPacket.Timestamp);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Last 65530 then 5: the backward gap of 65525 exceeds 30000, so a cycle is added and the
        /// extended value becomes 65541. Last 10 then 40000 is held back until 40001 follows. Last
        /// 3 then 65534 (a gap of at least 65436) is never confirmed and is ignored. The check
        /// starts with the second packet.
        /// </summary>
        private void UpdateExtendedLastSeqNoReceived(ushort seqNum)
        {
            // Pattern value (as per RFC)
            if (_packetsReceived > 1 && seqNum > _lastReceivedRtpSeqNum && (seqNum - _lastReceivedRtpSeqNum) > 30000)
            {
                // Late packet from before the wrap-around, or a jump of the stream; as in RFC 3550,
                // a jump is taken once the next packet follows it, and up to 100 behind is late.
                bool jumpConfirmed = seqNum == _jumpRtpSeqNum + 1 && seqNum - _lastReceivedRtpSeqNum < 65436;
                // Recorded even when confirmation fails, so the following packet can confirm it.
                _jumpRtpSeqNum = seqNum;
                if (!jumpConfirmed)
                {
                    return;
                }
            }
            if (seqNum < _lastReceivedRtpSeqNum)
            {
                // Handle wrap-around
                if ((_lastReceivedRtpSeqNum - seqNum) > 30000)
                {
                    _extendedLastSeqNoCycles++;
                }
            }
            _lastReceivedRtpSeqNum = seqNum;
            _extendedLastSeqNoReceived = (_extendedLastSeqNoCycles << 16) | seqNum;
        }

        /// <summary>
        /// RFC 3550 jitter update
        /// </summary>
        private void UpdateJitter(uint arrival, uint rtpTimestamp)
        {
            // Uses the difference between arrival spacing and timestamp spacing of consecutive
            // packets. At 8000 Hz, packets 20 ms apart by timestamp (160 units) that arrive 25 ms
            // apart (200 units) give 40, which moves jitter from 0 to 2.5. A stored zero counts as
            // no previous packet.
            if (_lastReceivedRtpTimestamp != 0 && _lastArrivalTimestamp != 0)
            {
                uint deltaArrival = arrival - _lastArrivalTimestamp;
                int deltaRtpTs = (int)(rtpTimestamp - _lastReceivedRtpTimestamp);
                int transit = (int)deltaArrival - deltaRtpTs;

                if (transit < 0)
                {
                    transit = -transit;
                }

                _interarrivalJitter += (transit - _interarrivalJitter) / 16.0;
            }

            _lastArrivalTimestamp = arrival;
            _lastReceivedRtpTimestamp = rtpTimestamp;
        }

        private bool _isStarted;

        public void Start()
        {
            if (_isStarted)
            {
                return;
            }

            double initialInterval = GetRtcpSessionInterval(
                members: 2,
                senders: 1,
                weSent: false,
                avgRtcpSize: _avgRtcpPacketSize,
                rtcpBandwidth: BandwidthBytesPerSec,
                initial: true);

            // The first interval is halved as an initial interval; the handler is attached before
            // starting so that the first tick is not missed. The start counts as activity, so
            // reports go on while the peer has sent nothing yet.
            _lastPacketArrivalTicks = Environment.TickCount64;
            _sendReportTimer.Stop();
            _sendReportTimer.Interval = (double)(initialInterval * 1000);
            _sendReportTimer.Elapsed += SendReportTimer_Elapsed;
            _sendReportTimer.Start();

            // This extra report does not update _packetsSentPrevious, so packets sent before Start
            // also count as sent at the first tick.
            bool weSent = _packetsSent > _packetsSentPrevious;
            var compound = CreateReportCompound(weSent);
            ReportReadyToSend?.Invoke(compound);

            _isStarted = true;
        }

        /// <summary>
        /// Detaching the handler keeps a later Start from attaching it a second time.
        /// </summary>
        public void Stop()
        {
            if (!_isStarted)
            {
                return;
            }

            _isStarted = false;
            _sendReportTimer.Stop();
            _sendReportTimer.Elapsed -= SendReportTimer_Elapsed;
        }
        /// <summary>
        /// Calls made here with members 2, senders 1, average 128 and bandwidth 65536 take the last
        /// branch: 128 / 65536 × 2 ≈ 0.004 s, raised to the minimum of 5 s (2.5 s initial). After
        /// the 0.5–1.5 factor and division by 1.21828, that gives about 2.05–6.16 s (1.03–3.08 s
        /// initial).
        /// </summary>
        private double GetRtcpSessionInterval(int members, int senders, bool weSent, double avgRtcpSize, double rtcpBandwidth, bool initial, double? rtcpSenderBandwidth = null, double? rtcpReceiverBandwidth = null)
        {
            if (members <= 0)
                throw new ArgumentException("Members must be greater than zero.", nameof(members));

            double senderFraction;
            double receiverFraction;

            // Both bandwidths must be given to replace the fixed 25/75 split; one alone is
            // ignored.
            if (rtcpSenderBandwidth.HasValue && rtcpReceiverBandwidth.HasValue)
            {
                double sender = rtcpSenderBandwidth.Value;
                double receiver = rtcpReceiverBandwidth.Value;
                double total = sender + receiver;
                if (total <= 0)
                    throw new ArgumentException("Sum of sender and receiver bandwidth must be greater than zero.");

                senderFraction = sender / total;
                receiverFraction = receiver / total;
            }
            else
            {
                senderFraction = RTCPSenderBwFraction;
                receiverFraction = RTCPRcvrBwFraction;
            }

            double deterministicInterval;
            int divisor;

            if (senders <= members * senderFraction)
            {
                if (weSent)
                {
                    deterministicInterval = avgRtcpSize / (senderFraction * rtcpBandwidth);
                    divisor = Math.Max(senders, 1);
                }
                else
                {
                    deterministicInterval = avgRtcpSize / (receiverFraction * rtcpBandwidth);
                    divisor = Math.Max(members - senders, 1);
                }
            }
            else
            {
                deterministicInterval = avgRtcpSize / rtcpBandwidth;
                divisor = members;
            }

            double minInterval = initial ? RTCPMinTime / 2 : RTCPMinTime;
            double interval = Math.Max(minInterval, divisor * deterministicInterval);

            double randomFactor = 0.5 + _random.NextDouble();
            interval *= randomFactor;
            interval /= RtcpCompensationFactor;

            return interval;
        }
    }
}
