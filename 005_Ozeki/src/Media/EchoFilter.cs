using System;

namespace Ozeki.Media
{
    /// <summary>
    /// This class removes the echo from the soundsamples of the microphone.
    /// </summary>
    public class EchoFilter : IDisposable
    {
        private readonly IEchoFilter _filter;
        private readonly CircularBufferStream _localBuffer;
        private readonly CircularBufferStream _remoteBuffer;
        private readonly WaveFormat _format;
        private readonly int _dataSize;

        private readonly byte[] _remoteFrame;
        private readonly byte[] _localFrame;
        private byte[] _outputFrame;
        private int _delayInBytes;
        private int _delay;
        private int _remoteBytesRead;
        private readonly object _lockObj;

        /// <summary>
        /// Represents the delay of an echo.
        /// </summary>
        public int EchoDelay
        {
            get { return _delay; }
            set 
            { 
                _delay = value;
                _delayInBytes = _format.ConvertLatencyToByteSize(value);
                // Discards the buffered audio and the received-byte count so the new offset starts
                // from empty buffers.
                Reset();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EchoFilter" /> class.
        /// </summary>
        /// <param name="mic_format">Audio format of the microphone device.</param>
        /// <param name="frameSize">Audio samples available for processing.</param>
        /// <param name="filterLength">Determines the size of the reverb of the echoing room.</param>
        /// <param name="delay">Estimated delay of the echo. </param>
        /// <param name="speaker_format">Audio format of the speaker device.</param>
        public EchoFilter(WaveFormat mic_format, int frameSize, int filterLength, int delay, WaveFormat speaker_format)
        {
            _format = mic_format;
            _lockObj = new object();

            // frameSize counts 16-bit samples, so a frame is twice that in bytes: 160 samples give
            // 320.
            _dataSize = frameSize * 2;

            _remoteFrame = new byte[_dataSize];
            _localFrame = new byte[_dataSize];
            _outputFrame = new byte[_dataSize];
            _filter = new SpeexEchoFilter(mic_format, frameSize, filterLength, speaker_format);

            // Each side buffers five seconds of its own format. At 8000 Hz 16-bit mono that is
            // 16000 * 5 = 80000 bytes.
            _localBuffer = new CircularBufferStream(mic_format.AverageBytesPerSec * 5); //5s
            _remoteBuffer = new CircularBufferStream(speaker_format.AverageBytesPerSec * 5);

            _delay = delay;
            // The delay is converted with the microphone format, and the result is compared
            // against the count of speaker bytes received.
            _delayInBytes = mic_format.ConvertLatencyToByteSize(delay);
        }

        /// <summary>
        /// Adds local samples to the echo filter.
        /// </summary>
        /// <param name="buffer">Sound samples to be filtered.</param>
        /// <param name="offset">Offset of samples to add.</param>
        /// <param name="count">Number of samples to be added.</param>
        public void AddLocalSamples(byte[] buffer, int offset, int count)
        {
            lock (_lockObj)
            {
                // Microphone audio is dropped until at least the delay's worth of speaker bytes
                // has arrived, so the two streams start offset by the echo delay.
                if (_remoteBytesRead < _delayInBytes)
                {
                    return;
                }

                _localBuffer.Write(buffer, offset, count);
            }
        }

        /// <summary>
        /// Adds remote samples to the echo filter.
        /// </summary>
        /// <param name="buffer">Sound samples to be filtered.</param>
        /// <param name="offset">Offset of samples to add.</param>
        /// <param name="count">Number of samples to be added.</param>
        public void AddRemoteSamples(byte[] buffer, int offset, int count)
        {
            lock (_lockObj)
            {
                _remoteBuffer.Write(buffer, offset, count);

                _remoteBytesRead += count;
            }
        }

        /// <summary>
        /// Filters the samples and removes the echo.
        /// </summary>
        /// <returns>Sound samples without an echo.</returns>
        public byte[] Filter()
        {
            lock (_lockObj)
            {
                bool filtered = false;

                // Every complete pair of frames goes through the filter, and their outputs are
                // returned together, in order.
                while (_remoteBuffer.Count >= _dataSize && _localBuffer.Count >= _dataSize)
                {
                    _localBuffer.ReadExactly(_localFrame, 0, _dataSize);
                    _remoteBuffer.ReadExactly(_remoteFrame, 0, _dataSize);

                    byte[] output = _filter.Filter(_localFrame, _remoteFrame);
                    _outputFrame = filtered && _outputFrame != null ? [.. _outputFrame, .. output ?? []] : output;

                    filtered = true;
                }

                if (!filtered)
                {
                    // Once the speaker data has run dry after some was received, the buffers are
                    // reset. The delay gating then applies again when playback resumes.
                    if (_remoteBuffer.Count == 0 && _remoteBytesRead > 0)
                    {
                        Reset();
                    }

                    return null;
                }

                return _outputFrame;
            }
        }

        /// <summary>
        /// Resets the echo filter.
        /// </summary>
        public void Reset()
        {
            lock (_lockObj)
            {
                _localBuffer.Reset();
                _remoteBuffer.Reset();
                _remoteBytesRead = 0;
            }
        }

        #region Dispose

        /// <summary>
        /// Deconstructs the echo filter.
        /// </summary>
        public void Dispose()
        {
            _filter.Dispose();
            _localBuffer.Dispose();
            _remoteBuffer.Dispose();
        }
        #endregion
    }
}
