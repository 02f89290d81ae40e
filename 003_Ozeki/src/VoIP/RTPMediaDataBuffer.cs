using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Maps the system time (milliseconds) of media to RTP time (clock-rate units) and back.
    /// Sending: <see cref="UpdateSystemTime"/> gives <see cref="ExternalTime"/> counted from the
    /// external start time. Receiving: <see cref="UpdateExternalTime"/> gives
    /// <see cref="SystemTime"/> counted from the first timestamp, across timestamp wrap.
    /// </summary>
    public class TimeMapper
    {
        private static readonly Random _random = new Random();
        private int _clockRate;
        private uint _externalStart;
        private long _systemStart;
        private bool _systemStarted;
        private bool _externalStarted;
        private uint _lastExternal;
        private long _externalElapsed;
        private long _systemTime;

        /// <summary>
        /// A mapper at 8000 Hz with a random external start time (RFC 3550 5.1).
        /// </summary>
        public TimeMapper() : this(8000)
        {
            _externalStart = (uint)_random.Next();
            ExternalTime = _externalStart;
        }

        /// <summary>
        /// A mapper at the clock rate, starting at external time 0.
        /// </summary>
        public TimeMapper(int clockRate)
        {
            _clockRate = clockRate;
        }

        /// <summary>
        /// The RTP clock rate. A change keeps the current times and counts on from them.
        /// </summary>
        public int ClockRate
        {
            get { return _clockRate; }
            set
            {
                if (value == _clockRate)
                {
                    return;
                }
                _externalStart = ExternalTime;
                _systemStart = _systemTime;
                _externalElapsed = 0;
                _clockRate = value;
            }
        }

        /// <summary>The latest RTP time.</summary>
        public uint ExternalTime { get; private set; }

        /// <summary>The latest system time in milliseconds.</summary>
        public uint SystemTime => (uint)_systemTime;

        /// <summary>
        /// Sets the RTP time that the first system time maps to.
        /// </summary>
        public void SetExternalStartTime(uint externalTime)
        {
            _externalStart = externalTime;
            ExternalTime = externalTime;
        }

        /// <summary>
        /// Takes the system time (ms) of media to send and sets <see cref="ExternalTime"/>.
        /// </summary>
        public void UpdateSystemTime(long systemTime)
        {
            if (!_systemStarted)
            {
                _systemStarted = true;
                _systemStart = systemTime;
            }
            _systemTime = systemTime;
            ExternalTime = unchecked(_externalStart + (uint)((systemTime - _systemStart) * _clockRate / 1000));
        }

        /// <summary>
        /// Takes the RTP timestamp of received media and sets <see cref="SystemTime"/>; false when
        /// no clock rate is set, so the time can't be mapped.
        /// </summary>
        public bool UpdateExternalTime(uint externalTime)
        {
            if (_clockRate <= 0)
            {
                return false;
            }
            if (!_externalStarted)
            {
                _externalStarted = true;
                _lastExternal = externalTime;
                _systemStart = _systemTime;
            }
            _externalElapsed += unchecked((int)(externalTime - _lastExternal));
            _lastExternal = externalTime;
            ExternalTime = externalTime;
            _systemTime = _systemStart + _externalElapsed * 1000 / _clockRate;
            return true;
        }
    }

    /// <summary>
    /// The send buffer of a media channel: takes uncompressed media data and indicates when a
    /// piece is due to be encoded and sent with the selected codec.
    /// </summary>
    public interface IRTPMediaDataBuffer
    {
        /// <summary>Raised with each piece due to be sent and its payload type.</summary>
        event EventHandler<MediaDataSendIndicationEventArgs> SendIndication;

        /// <summary>Takes a piece of media data.</summary>
        void Put(MediaData mediaData);

        /// <summary>Switches pacing by packet time on or off.</summary>
        void UpdateJitterBuffer(bool useJitterBuffer);

        /// <summary>Sets the codec the data is sent with.</summary>
        void UpdateSelectedCodec(CodecDescription codec, ChannelMediaStrategy strategy);

        /// <summary>Drops what is queued and stops.</summary>
        void Close();
    }

    /// <summary>
    /// Creates the send buffer of a media type.
    /// </summary>
    public static class MediaDataBufferFactory
    {
        /// <summary>
        /// The send buffer: audio is cut into frames of the codec's packet time; video goes on
        /// as it comes.
        /// </summary>
        public static IRTPMediaDataBuffer Create(MediaType mediaType)
        {
            return new RTPMediaDataBuffer(mediaType);
        }
    }

    /// <summary>
    /// Audio is cut into frames of the selected codec's packet time, each stamped with its
    /// time in milliseconds (a running count, moved on when the audio pauses); video pieces are
    /// handed on whole. With pacing on, frames go out one packet time apart.
    /// </summary>
    internal class RTPMediaDataBuffer : IRTPMediaDataBuffer
    {
        private readonly MediaType _mediaType;
        private readonly object _sync = new object();
        private readonly List<byte> _pending = new List<byte>();
        private readonly Queue<MediaData> _paced = new Queue<MediaData>();
        private readonly Stopwatch _clock = new Stopwatch();
        private CodecDescription _codec;
        private int _packetTime = 20;
        private long _nextTimestamp;
        private CancellationTokenSource _pacing;
        private bool _closed;

        public RTPMediaDataBuffer(MediaType mediaType)
        {
            _mediaType = mediaType;
        }

        public event EventHandler<MediaDataSendIndicationEventArgs> SendIndication;

        public void UpdateSelectedCodec(CodecDescription codec, ChannelMediaStrategy strategy)
        {
            lock (_sync)
            {
                _codec = codec;
                ICodec remote = strategy?.GetRemoteCodec(codec.PayloadType);
                int packetTime = codec.PacketizationTime > 0 ? codec.PacketizationTime : remote?.PacketizationTime ?? 0;
                _packetTime = packetTime > 0 ? packetTime : 20;
                _pending.Clear();
            }
        }

        public void UpdateJitterBuffer(bool useJitterBuffer)
        {
            lock (_sync)
            {
                if (useJitterBuffer && _pacing == null && !_closed)
                {
                    _pacing = new CancellationTokenSource();
                    _ = PaceAsync(_pacing.Token);
                }
                else if (!useJitterBuffer && _pacing != null)
                {
                    StopPacing();
                }
            }
        }

        public void Put(MediaData mediaData)
        {
            List<MediaData> due = new List<MediaData>();
            int payloadType;
            lock (_sync)
            {
                if (_codec == null || _closed || mediaData?.Data == null)
                {
                    return;
                }
                payloadType = _codec.PayloadType;
                AudioData audio = mediaData as AudioData;
                if (_mediaType != MediaType.Audio || audio == null)
                {
                    due.Add(mediaData);
                }
                else
                {
                    CutFrames(audio, due);
                }
                if (_pacing != null)
                {
                    due.ForEach(_paced.Enqueue);
                    return;
                }
            }
            foreach (MediaData data in due)
            {
                OnSendIndication(data, payloadType);
            }
        }

        private void CutFrames(AudioData audio, List<MediaData> due)
        {
            AudioFormat format = audio.Format;
            int frameBytes = format.SampleRate * format.Channels * format.BitRate / 8 * _packetTime / 1000;
            if (frameBytes <= 0)
            {
                due.Add(audio);
                return;
            }
            _pending.AddRange(audio.Data);
            while (_pending.Count >= frameBytes)
            {
                byte[] frame = _pending.GetRange(0, frameBytes).ToArray();
                _pending.RemoveRange(0, frameBytes);
                if (!_clock.IsRunning)
                {
                    _clock.Start();
                }
                long elapsed = _clock.ElapsedMilliseconds;
                if (elapsed > _nextTimestamp + 5 * _packetTime)
                {
                    _nextTimestamp = elapsed;
                }
                due.Add(new AudioData(format, frame, _nextTimestamp));
                _nextTimestamp += _packetTime;
            }
        }

        private async Task PaceAsync(CancellationToken token)
        {
            try
            {
                using (PeriodicTimer timer = new PeriodicTimer(TimeSpan.FromMilliseconds(_packetTime)))
                {
                    while (await timer.WaitForNextTickAsync(token))
                    {
                        MediaData data = null;
                        int payloadType = 0;
                        lock (_sync)
                        {
                            if (_paced.Count > 0 && _codec != null)
                            {
                                data = _paced.Dequeue();
                                payloadType = _codec.PayloadType;
                            }
                        }
                        if (data != null)
                        {
                            OnSendIndication(data, payloadType);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void StopPacing()
        {
            _pacing.Cancel();
            _pacing.Dispose();
            _pacing = null;
            _paced.Clear();
        }

        public void Close()
        {
            lock (_sync)
            {
                _closed = true;
                if (_pacing != null)
                {
                    StopPacing();
                }
                _pending.Clear();
            }
        }

        private void OnSendIndication(MediaData data, int payloadType)
        {
            SendIndication?.Invoke(this, new MediaDataSendIndicationEventArgs(data, payloadType));
        }
    }
}
