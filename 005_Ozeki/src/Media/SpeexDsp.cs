using System;
using System.Runtime.InteropServices;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// The echo canceller of Debian's Speex DSP library (libspeexdsp1).
    /// </summary>
    public class SpeexEchoFilter : IEchoFilter
    {
        private const string Lib = "libspeexdsp.so.1";
        private const int SetSamplingRate = 24;

        [DllImport(Lib)] private static extern IntPtr speex_echo_state_init(int frameSize, int filterLength);
        [DllImport(Lib)] private static extern void speex_echo_state_destroy(IntPtr state);
        [DllImport(Lib)] private static extern int speex_echo_ctl(IntPtr state, int request, ref int value);
        [DllImport(Lib)] private static extern void speex_echo_cancellation(IntPtr state, short[] recorded, short[] played, short[] output);

        private readonly object _sync = new object();
        private readonly int _frameSize;
        private IntPtr _state;

        /// <summary>
        /// Creates the canceller of frames of frameSize samples; filterLength (in samples) is the
        /// length of the echo it learns.
        /// </summary>
        public SpeexEchoFilter(WaveFormat micFormat, int frameSize, int filterLength, WaveFormat speakerFormat)
        {
            _frameSize = frameSize;
            _state = speex_echo_state_init(frameSize, filterLength);
            int rate = micFormat.SampleRate;
            speex_echo_ctl(_state, SetSamplingRate, ref rate);
        }

        /// <summary>
        /// Removes the echo of the speaker frame from the microphone frame.
        /// </summary>
        public byte[] Filter(byte[] mic, byte[] speaker)
        {
            lock (_sync)
            {
                if (_state == IntPtr.Zero || mic.Length < _frameSize * 2 || speaker.Length < _frameSize * 2)
                {
                    return null;
                }
                short[] output = new short[_frameSize];
                speex_echo_cancellation(_state, Converters.ToShortArray(mic), Converters.ToShortArray(speaker), output);
                return Converters.ToByteArray(output);
            }
        }

        /// <summary>
        /// Frees the canceller.
        /// </summary>
        public void Dispose()
        {
            lock (_sync)
            {
                if (_state != IntPtr.Zero)
                {
                    speex_echo_state_destroy(_state);
                    _state = IntPtr.Zero;
                }
            }
        }
    }

    /// <summary>
    /// The preprocessor of Debian's Speex DSP library (libspeexdsp1): noise suppression and
    /// automatic gain control of frames of frameSize samples.
    /// </summary>
    public class SpeexPreprocessor : IDisposable
    {
        private const string Lib = "libspeexdsp.so.1";
        private const int SetDenoise = 0, SetAgc = 2, GetAgc = 3, SetVad = 4, SetNoiseSuppress = 18,
            SetAgcIncrement = 26, GetAgcIncrement = 27, SetAgcMaxGain = 30, GetAgcMaxGain = 31;

        [DllImport(Lib)] private static extern IntPtr speex_preprocess_state_init(int frameSize, int samplingRate);
        [DllImport(Lib)] private static extern void speex_preprocess_state_destroy(IntPtr state);
        [DllImport(Lib)] private static extern int speex_preprocess_ctl(IntPtr state, int request, ref int value);
        [DllImport(Lib)] private static extern int speex_preprocess_run(IntPtr state, short[] samples);

        private readonly object _sync = new object();
        private readonly int _frameSize;
        private IntPtr _state;
        private NoiseReductionLevel _noiseReductionLevel = NoiseReductionLevel.Medium;

        /// <summary>
        /// Creates the preprocessor; noise suppression starts at the medium level, gain control off.
        /// </summary>
        public SpeexPreprocessor(int frameSize, WaveFormat format)
        {
            _frameSize = frameSize;
            _state = speex_preprocess_state_init(frameSize, format.SampleRate);
        }

        private int Get(int request)
        {
            int value = 0;
            lock (_sync)
            {
                if (_state != IntPtr.Zero)
                {
                    speex_preprocess_ctl(_state, request, ref value);
                }
            }
            return value;
        }

        private void Set(int request, int value)
        {
            lock (_sync)
            {
                if (_state != IntPtr.Zero)
                {
                    speex_preprocess_ctl(_state, request, ref value);
                }
            }
        }

        /// <summary>Automatic gain control on or off.</summary>
        public bool AGC
        {
            get => Get(GetAgc) != 0;
            set => Set(SetAgc, value ? 1 : 0);
        }

        /// <summary>The highest gain of the gain control, in dB.</summary>
        public int AGCMaxGain
        {
            get => Get(GetAgcMaxGain);
            set => Set(SetAgcMaxGain, value);
        }

        /// <summary>How fast the gain may rise, in dB a second.</summary>
        public int AGCSpeed
        {
            get => Get(GetAgcIncrement);
            set => Set(SetAgcIncrement, value);
        }

        /// <summary>Voice detection on or off (set).</summary>
        internal bool VAD
        {
            set => Set(SetVad, value ? 1 : 0);
        }

        /// <summary>
        /// Processes one frame of samples in place; true when voice detection is on and hears voice.
        /// </summary>
        internal bool Run(short[] samples)
        {
            lock (_sync)
            {
                return _state != IntPtr.Zero && speex_preprocess_run(_state, samples) != 0;
            }
        }

        /// <summary>
        /// The noise suppression level.
        /// </summary>
        public NoiseReductionLevel GetNoiseReductionLevel()
        {
            return _noiseReductionLevel;
        }

        /// <summary>
        /// Sets the noise suppression: None switches it off, the others suppress by -10, -15 or -25 dB.
        /// </summary>
        public void SetNoiseReductionLevel(NoiseReductionLevel level)
        {
            _noiseReductionLevel = level;
            Set(SetDenoise, level == NoiseReductionLevel.None ? 0 : 1);
            if (level != NoiseReductionLevel.None)
            {
                Set(SetNoiseSuppress, level == NoiseReductionLevel.Low ? -10 : level == NoiseReductionLevel.Medium ? -15 : -25);
            }
        }

        /// <summary>
        /// Processes whole frames, one after another (the echo filter may hand on several); null
        /// when the data is not a whole number of frames.
        /// </summary>
        public byte[] Filter(byte[] data)
        {
            lock (_sync)
            {
                if (_state == IntPtr.Zero || data == null || data.Length == 0 || data.Length % (_frameSize * 2) != 0)
                {
                    return null;
                }
                short[] samples = Converters.ToShortArray(data);
                short[] frame = new short[_frameSize];
                for (int i = 0; i < samples.Length; i += _frameSize)
                {
                    Array.Copy(samples, i, frame, 0, _frameSize);
                    speex_preprocess_run(_state, frame);
                    Array.Copy(frame, 0, samples, i, _frameSize);
                }
                return Converters.ToByteArray(samples);
            }
        }

        /// <summary>
        /// Frees the preprocessor.
        /// </summary>
        public void Dispose()
        {
            lock (_sync)
            {
                if (_state != IntPtr.Zero)
                {
                    speex_preprocess_state_destroy(_state);
                    _state = IntPtr.Zero;
                }
            }
        }
    }
}
