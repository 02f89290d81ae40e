using System;
using System.Collections.Generic;
using System.IO;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// A node of an audio pipeline: receives audio from the senders connected to it and sends audio
    /// on to its receivers.
    /// </summary>
    public abstract class AudioHandler : IAudioSender, IAudioReceiver, IDisposable
    {
        private AudioFormat[] _receiveFormats;

        /// <summary>
        /// Creates the handler with the format it sends (null: the format of GetAudioFormat).
        /// </summary>
        protected AudioHandler(AudioFormat format)
        {
            _receiveFormats = format == null ? new AudioFormat[0] : new[] { format };
        }

        /// <summary>Raised with each piece of audio sent.</summary>
        public event EventHandler<AudioData> DataSent;

        /// <summary>
        /// Sets the formats the handler takes.
        /// </summary>
        protected void SetReceiveFormats(AudioFormat[] formats)
        {
            _receiveFormats = formats ?? new AudioFormat[0];
        }

        /// <summary>
        /// Sends audio to the connected receivers.
        /// </summary>
        protected void SendData(AudioData data)
        {
            DataSent?.Invoke(this, data);
        }

        /// <summary>
        /// The format of the audio sent.
        /// </summary>
        public virtual AudioFormat GetAudioFormat()
        {
            return _receiveFormats.Length > 0 ? _receiveFormats[0] : new AudioFormat();
        }

        /// <summary>
        /// Takes one piece of audio.
        /// </summary>
        public abstract void OnDataReceived(object sender, AudioData data);

        /// <summary>
        /// Frees the handler.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees the handler; disposing is false from a finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            DataSent = null;
        }
    }

    /// <summary>
    /// Connects senders to receivers: each piece a sender sends reaches the receivers connected to it.
    /// </summary>
    public class MediaConnector : IDisposable
    {
        private readonly Dictionary<(object, object), Action> _links = new Dictionary<(object, object), Action>();

        /// <summary>
        /// Connects an audio sender to a receiver; false when either is null or they are connected.
        /// </summary>
        public bool Connect(IAudioSender sender, IAudioReceiver receiver)
        {
            if (sender == null || receiver == null)
            {
                return false;
            }
            EventHandler<AudioData> handler = receiver.OnDataReceived;
            return Link(sender, receiver, () => sender.DataSent += handler, () => sender.DataSent -= handler);
        }

        /// <summary>
        /// Connects a video sender to a receiver; false when either is null or they are connected.
        /// </summary>
        public bool Connect(IVideoSender sender, IVideoReceiver receiver)
        {
            if (sender == null || receiver == null)
            {
                return false;
            }
            EventHandler<VideoData> handler = receiver.OnDataReceived;
            return Link(sender, receiver, () => sender.DataSent += handler, () => sender.DataSent -= handler);
        }

        /// <summary>
        /// Disconnects an audio sender from a receiver; false when they are not connected.
        /// </summary>
        public bool Disconnect(IAudioSender sender, IAudioReceiver receiver)
        {
            return Unlink(sender, receiver);
        }

        /// <summary>
        /// Disconnects a video sender from a receiver; false when they are not connected.
        /// </summary>
        public bool Disconnect(IVideoSender sender, IVideoReceiver receiver)
        {
            return Unlink(sender, receiver);
        }

        private bool Link(object sender, object receiver, Action connect, Action disconnect)
        {
            lock (_links)
            {
                if (_links.ContainsKey((sender, receiver)))
                {
                    return false;
                }
                connect();
                _links.Add((sender, receiver), disconnect);
                return true;
            }
        }

        private bool Unlink(object sender, object receiver)
        {
            lock (_links)
            {
                if (sender == null || receiver == null || !_links.Remove((sender, receiver), out Action disconnect))
                {
                    return false;
                }
                disconnect();
                return true;
            }
        }

        /// <summary>
        /// Disconnects everything it connected.
        /// </summary>
        public void Dispose()
        {
            lock (_links)
            {
                foreach (Action disconnect in _links.Values)
                {
                    disconnect();
                }
                _links.Clear();
            }
        }
    }

    /// <summary>
    /// A receiver that hands each piece of audio to its DataReceived listeners.
    /// </summary>
    public class GenericAudioReceiver : IAudioReceiver, IDisposable
    {
        /// <summary>
        /// Creates the receiver of that format.
        /// </summary>
        public GenericAudioReceiver(AudioFormat format)
        {
            Format = format;
        }

        /// <summary>The format it takes.</summary>
        public AudioFormat Format { get; private set; }

        /// <summary>Raised with each piece of audio received.</summary>
        public event EventHandler<AudioData> DataReceived;

        /// <summary>
        /// Takes one piece of audio.
        /// </summary>
        public void OnDataReceived(object sender, AudioData data)
        {
            DataReceived?.Invoke(this, data);
        }

        /// <summary>
        /// Drops the listeners.
        /// </summary>
        public void Dispose()
        {
            DataReceived = null;
        }
    }

    /// <summary>
    /// The speaker: the audio it receives is what is played, and it tells its DataPlayed listeners
    /// about each piece.
    /// </summary>
    public class Speaker : IAudioReceiver
    {
        /// <summary>Raised with each piece of audio played.</summary>
        public event EventHandler<AudioData> DataPlayed;

        /// <summary>
        /// Plays one piece of audio.
        /// </summary>
        public void OnDataReceived(object sender, AudioData data)
        {
            DataPlayed?.Invoke(this, data);
        }
    }

    /// <summary>
    /// Sends what a speaker plays (the echo source of an echo canceller).
    /// </summary>
    public class SpeakerSender : IAudioSender, IDisposable
    {
        private Speaker _speaker;

        /// <summary>Raised with each piece of audio the speaker plays.</summary>
        public event EventHandler<AudioData> DataSent;

        /// <summary>
        /// Follows that speaker (null: none).
        /// </summary>
        public void SetSpeaker(Speaker speaker)
        {
            if (_speaker != null)
            {
                _speaker.DataPlayed -= Speaker_DataPlayed;
            }
            _speaker = speaker;
            if (_speaker != null)
            {
                _speaker.DataPlayed += Speaker_DataPlayed;
            }
        }

        private void Speaker_DataPlayed(object sender, AudioData data)
        {
            DataSent?.Invoke(this, data);
        }

        /// <summary>
        /// The format of the last audio played, or the default format.
        /// </summary>
        public AudioFormat GetAudioFormat()
        {
            return new AudioFormat();
        }

        /// <summary>
        /// Stops following the speaker.
        /// </summary>
        public void Dispose()
        {
            SetSpeaker(null);
            DataSent = null;
        }
    }

    /// <summary>
    /// A fixed-size byte queue: writes past its capacity drop the oldest bytes.
    /// </summary>
    public class CircularBufferStream : Stream
    {
        private readonly byte[] _buffer;
        private int _start;
        private int _count;

        /// <summary>
        /// Creates the queue.
        /// </summary>
        public CircularBufferStream(int capacity)
        {
            _buffer = new byte[capacity];
        }

        /// <summary>The bytes waiting to be read.</summary>
        public int Count => _count;

        /// <summary>
        /// Drops every byte.
        /// </summary>
        public void Reset()
        {
            _start = 0;
            _count = 0;
        }

        /// <summary>
        /// Adds bytes at the end.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                _buffer[(_start + _count) % _buffer.Length] = buffer[offset + i];
                if (_count < _buffer.Length)
                {
                    _count++;
                }
                else
                {
                    _start = (_start + 1) % _buffer.Length;
                }
            }
        }

        /// <summary>
        /// Takes bytes from the front; returns how many were taken.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = Math.Min(count, _count);
            for (int i = 0; i < read; i++)
            {
                buffer[offset + i] = _buffer[(_start + i) % _buffer.Length];
            }
            _start = (_start + read) % _buffer.Length;
            _count -= read;
            return read;
        }

        /// <summary>True.</summary>
        public override bool CanRead => true;

        /// <summary>False.</summary>
        public override bool CanSeek => false;

        /// <summary>True.</summary>
        public override bool CanWrite => true;

        /// <summary>The bytes waiting to be read.</summary>
        public override long Length => _count;

        /// <summary>Not supported.</summary>
        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        /// <summary>Nothing to flush.</summary>
        public override void Flush()
        {
        }

        /// <summary>Not supported.</summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        /// <summary>Not supported.</summary>
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Whether a piece of audio holds voice.
    /// </summary>
    public enum VADStatus
    {
        /// <summary>Voice is heard.</summary>
        VoiceStarted,
        /// <summary>No voice is heard.</summary>
        VoiceEnded,
    }

    /// <summary>
    /// Tells voice from silence in 8 kHz 16-bit mono PCM.
    /// </summary>
    public interface IVADDetector : IDisposable
    {
        /// <summary>
        /// Whether the audio holds voice.
        /// </summary>
        VADStatus DetectVoice(byte[] data);
    }

    /// <summary>
    /// Measures the level of 8 kHz 16-bit mono PCM: after each interval of audio added it raises
    /// LevelCalculated with the RMS level of that interval (0 silence, 1 full scale).
    /// </summary>
    public class SampleAggregator
    {
        private readonly int _samplesPerInterval;
        private double _sumOfSquares;
        private int _samples;
        private bool _closed;

        /// <summary>
        /// Creates the meter with an interval in milliseconds.
        /// </summary>
        public SampleAggregator(int intervalMilliseconds)
        {
            _samplesPerInterval = Math.Max(1, 8000 * intervalMilliseconds / 1000);
        }

        /// <summary>Raised with the level of each full interval.</summary>
        public event EventHandler<GenericEventArgs<float>> LevelCalculated;

        /// <summary>
        /// Adds PCM bytes.
        /// </summary>
        public void Add(byte[] pcm)
        {
            if (_closed || pcm == null)
            {
                return;
            }
            for (int i = 0; i + 1 < pcm.Length; i += 2)
            {
                double sample = (short)(pcm[i] | pcm[i + 1] << 8) / 32768.0;
                _sumOfSquares += sample * sample;
                if (++_samples == _samplesPerInterval)
                {
                    float level = (float)Math.Sqrt(_sumOfSquares / _samples);
                    _sumOfSquares = 0;
                    _samples = 0;
                    LevelCalculated?.Invoke(this, new GenericEventArgs<float>(level));
                }
            }
        }

        /// <summary>
        /// Stops measuring.
        /// </summary>
        public void Close()
        {
            _closed = true;
        }
    }

    /// <summary>
    /// Removes the echo of the speaker signal from the microphone signal.
    /// </summary>
    public interface IEchoFilter : IDisposable
    {
        /// <summary>
        /// Filters one microphone frame with the speaker frame played at the same time.
        /// </summary>
        byte[] Filter(byte[] mic, byte[] speaker);
    }

    /// <summary>
    /// How strongly noise is suppressed.
    /// </summary>
    public enum NoiseReductionLevel
    {
        /// <summary>No noise suppression.</summary>
        None,
        /// <summary>Light (-10 dB).</summary>
        Low,
        /// <summary>Medium (-15 dB).</summary>
        Medium,
        /// <summary>Strong (-25 dB).</summary>
        High,
    }

    /// <summary>
    /// Log codes of the audio quality enhancer.
    /// </summary>
    public enum AudioQualityEnhancerErrorCode
    {
        /// <summary>Created.</summary>
        ConstructorNormalBegin = 21000,
        /// <summary>Disposing.</summary>
        DisposeBegin,
        /// <summary>Disposed.</summary>
        DisposeEnd,
        /// <summary>Echo cancellation switched.</summary>
        SetAcousticEchoCancellationEnabled,
        /// <summary>Echo delay set.</summary>
        SetAecEchoDelay,
        /// <summary>Gain speed set.</summary>
        SetAgcGainSpeed,
        /// <summary>Echo source set.</summary>
        SetEchoSource,
        /// <summary>Maximum gain set.</summary>
        SetMaxGain,
        /// <summary>Noise reduction set.</summary>
        SetNoiseReductionLevel,
    }
}
