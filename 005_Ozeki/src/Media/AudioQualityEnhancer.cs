using Ozeki.Common;
using System.Threading;
using Ozeki.Media;

namespace Ozeki.Media {
    public class AudioQualityEnhancer : AudioHandler {
        private AudioFormat _audioFormat;
        private EchoFilter _echoFilter;
        private SpeexPreprocessor _processor;
        private bool _aecEnabled;
        private int _echoDelay;
        private bool _agc;
        private int _agcMaxGain;
        private int _agcSpeed;
        private object _sync = new object();
        private int _disposed;

        private NoiseReductionLevel _noiseReductionLevel;

        private ILog _logger;

        private MediaConnector _connector;
        private SpeakerSender _speakerSender;
        private GenericAudioReceiver _remoteEcho;
        private bool _started;

        /// <summary>
        /// Enables or disables acoustic echo cancellation. When enabled, the handler cancels possible acoustic echo. The
        /// speaker, which the acoustic echo can leak from, can be specified in <see cref="SetEchoSource"/>. 
        ///
        /// By default, AEC is enabled.
        /// </summary>
        public bool AcousticEchoCancellation {
            get {
                return this._aecEnabled;
            }
            set {
                this._aecEnabled = value;
                LogManager.LogWithCode(this._logger, AudioQualityEnhancerErrorCode.SetAcousticEchoCancellationEnabled, value);
            }
        }

        /// <summary>
        /// Gets or sets the echo filter's estimation about the echo's delay. Before applying the filter on the audio data, the
        /// filter removes the estimation time frame from the data.
        ///
        /// In <see cref="OnDataReceived"/>, the filter analyzes the sample according to the estimation time frame. This means,
        /// the audio data can be categorized by timestamps representing their age. As the filter knows, how old is the
        /// processed data, it can filter it back with the samples getting from the speaker, which is stored by the remote echo.
        /// Through the stored samples, the filter can properly identify the echo component of the sample and eliminate it to get
        /// the echo-free audio.
        /// </summary>
        public int EchoDelay {
            get {
                return this._echoFilter.EchoDelay;
            }
            set {
                // The value goes to the live filter and is also cached so Refresh can reapply it
                // to a new filter.
                this._echoFilter.EchoDelay = value;
                this._echoDelay = value;
                LogManager.LogWithCode(this._logger, AudioQualityEnhancerErrorCode.SetAecEchoDelay, value);
            }
        }

        /// <summary>
        /// Enables or disables automatic gain control. When enabled, the filter boosts the audio signal in order to reach a
        /// desirable level which makes the audio more understandable and pleasant. As the filter needs a few seconds to analyze
        /// the signal and adapt to the right gain value, it should be enabled before starting the session, not during the
        /// session.
        /// </summary>
        public bool AutoGainControl {
            get {
                return this._processor.AGC;
            }
            set {
                // Cached in _agc so Refresh can carry it over to the rebuilt preprocessor.
                // MaxGain, GainSpeed and NoiseReductionLevel are cached the same way.
                this._processor.AGC = value;
                this._agc = value;
                LogManager.LogWithCode(this._logger, AudioQualityEnhancerErrorCode.SetAcousticEchoCancellationEnabled, value);
            }
        }

        /// <summary>
        /// Sets the maximum gain which can be applied by automatic gain control on the source audio signal.
        /// </summary>
        public int MaxGain {
            get {
                return this._processor.AGCMaxGain;
            }
            set {
                this._processor.AGCMaxGain = value;
                this._agcMaxGain = value;
                LogManager.LogWithCode(this._logger, AudioQualityEnhancerErrorCode.SetMaxGain, value);
            }
        }

        /// <summary>
        /// Sets the gain speed of automatic gain control. The value specifies how fast the filter adapts to the desirable gain
        /// level. Setting a higher speed means becoming faster at the expense of being less accurate.
        /// </summary>
        public int GainSpeed {
            get {
                return this._processor.AGCSpeed;
            }
            set {
                this._processor.AGCSpeed = value;
                this._agcSpeed = value;
                LogManager.LogWithCode(this._logger, AudioQualityEnhancerErrorCode.SetAgcGainSpeed, value);
            }
        }

        /// <summary>
        /// Sets the noise reduction level. Setting a stronger level kills more noise but may make the voice sound weaker or
        /// smoother.
        /// </summary>
        public NoiseReductionLevel NoiseReductionLevel {
            get {
                return this._processor.GetNoiseReductionLevel();
            }
            set {
                this._processor.SetNoiseReductionLevel(value);
                this._noiseReductionLevel = value;
                LogManager.LogWithCode(this._logger, AudioQualityEnhancerErrorCode.SetNoiseReductionLevel, value);
            }
        }

        /// <summary>
        /// If AEC is enabled (<see cref="AudioQualityEnhancer.AcousticEchoCancellation"/>), the filter needs to know
        /// the speaker object which the acoustic echo possibly can leak from
        /// </summary>
        public void SetEchoSource(Speaker handler) {
            // Links the speaker sender to the remote echo receiver, whose DataReceived feeds
            // EchoSource_DataSent. A null handler is accepted and logged as "null".
            this._connector.Connect(this._speakerSender, this._remoteEcho);
            this._speakerSender.SetSpeaker(handler);
            lock (this._sync) {
                string handlerHashCode = handler == null ? "null" : handler.GetHashCode().ToString();
                LogManager.LogWithCode(this._logger, AudioQualityEnhancerErrorCode.SetEchoSource, handlerHashCode);
            }
        }

        private void EchoSource_DataSent(object sender, AudioData audioData) {
            lock (this._sync) {
                // Speaker samples are buffered only while AEC is on and the enhancer is started,
                // so no far-end audio builds up while microphone frames are not being filtered.
                if (!this._aecEnabled) {
                    return;
                }
                if (!this._started) {
                    return;
                }
                this._echoFilter.AddRemoteSamples(audioData.Data, 0, audioData.Data.Length);
            }
        }

        public override AudioFormat GetAudioFormat() {
            // With no format set, a default AudioFormat is returned instead of null.
            if (this._audioFormat != null) {
                return this._audioFormat;
            }
            return new AudioFormat();
        }

        /// <summary>
        /// Starts audio quality enhancing on the input by analyzing, removing background noise, enhancing volume, and
        /// cancelling the possible acoustic echo (but this last part require an additional step, setting an echo source,
        /// see <see cref="AudioQualityEnhancer.SetEchoSource"/>).
        /// </summary>
        public void Start() {
            this._started = true;
        }

        /// <summary>
        /// In such case the handler is attached to the microphone to get audio where the mic records, the filter can be enhance
        /// the quality of the record, so the quality of the link itself. Therefore, if the mic is attached, the ebhancer should
        /// be started; otherwise the quality enhancement process can be skipped to save up the resources (mainly CPU time).
        /// In such case the data will pass directly through.
        /// </summary>
        public void Stop() {
            this._started = false;
        }

        /// <summary>
        /// Runs entirely under _sync so Refresh cannot swap, and Dispose cannot free, the filters
        /// while a frame is being processed. Once disposed, frames are dropped rather than
        /// forwarded.
        /// </summary>
        public override void OnDataReceived(object sender, AudioData data) {
            lock (this._sync) {
                if (this._disposed == 1) {
                    return;
                }
                // While stopped, the original frame goes out unchanged, with no filtering cost.
                if (!this._started)
                {
                    this.SendData(data);
                    return;
                }
                byte[] firstResult = null;
                // With AEC on, the echo filter gets the frame before the preprocessor, so noise
                // reduction and gain work on echo-cancelled audio. Filter() may return null, and
                // then the raw frame is used instead.
                if (this._aecEnabled) {
                    this._echoFilter.AddLocalSamples(data.Data, 0, data.Data.Length);
                    firstResult = this._echoFilter.Filter();
                }
                byte[] inputData = firstResult != null ? firstResult : data.Data;
                byte[] filteredBytes = this._processor.Filter(inputData);
                // A null result from the preprocessor keeps whatever the echo stage produced, so
                // one failing stage does not discard the other's output.
                if (filteredBytes != null)
                {
                    firstResult = filteredBytes;
                }
                // Only when neither stage produced output is the untouched input frame sent.
                if (firstResult == null) {
                    this.SendData(data);
                    return;
                }
                // The output is labelled with the mono format built in the constructor and keeps
                // the input timestamp.
                AudioData filtered = new AudioData(this._audioFormat, firstResult, data.Timestamp);
                this.SendData(filtered);
            }
        }

        /// <summary>
        /// Reinitializes the handler (in case the parameters, such as format has were changed).
        /// </summary>
        public void Refresh() {
            // Stops the enhancer, so audio passes through until Start is called again.
            this._started = false;
            // Frame size is half the format's byte size, e.g. 640 gives 320.
            int frameSize = this._audioFormat.GetByteSize() / 2;
            // New native filters are built outside the lock so incoming audio is not held up
            // during construction. The cached settings are reapplied so a rebuild keeps the
            // current configuration.
            SpeexPreprocessor speexPreprocessor = new SpeexPreprocessor(frameSize, WaveFormatEx.AsWaveFormat(this._audioFormat));
            speexPreprocessor.SetNoiseReductionLevel(this._noiseReductionLevel);
            speexPreprocessor.AGC = this._agc;
            speexPreprocessor.AGCSpeed = this._agcSpeed;
            speexPreprocessor.AGCMaxGain = this._agcMaxGain;
            EchoFilter echoFilter = new EchoFilter(WaveFormatEx.AsWaveFormat(this._audioFormat), frameSize, 700, 250, WaveFormatEx.AsWaveFormat(this._audioFormat));
            echoFilter.EchoDelay = this._echoDelay;
            SpeexPreprocessor oldProcessor;
            EchoFilter oldEchoFilter;
            // The swap happens under the lock so OnDataReceived never sees a half-replaced pair.
            // If Dispose won the race, the new objects are freed and nothing is swapped.
            lock (this._sync) {
                if (this._disposed == 1) {
                    speexPreprocessor.Dispose();
                    echoFilter.Dispose();
                    return;
                }
                oldProcessor = this._processor;
                oldEchoFilter = this._echoFilter;
                this._processor = speexPreprocessor;
                this._echoFilter = echoFilter;
            }
            // The old filters are disposed after the lock is released. No frame can still be using
            // them because processing only reads the fields under the same lock.
            oldProcessor.Dispose();
            oldEchoFilter.Dispose();
        }

        /// <param name="inputFormat">Format of the source data. The enhancer will not change the format of the source, it will pass it through.</param>
        public AudioQualityEnhancer(AudioFormat inputFormat) : base(null) {
            this._started = false;
            this._connector = new MediaConnector();
            // The handler always works in mono, keeping only the input's sample rate and bit rate.
            this._audioFormat = new AudioFormat(inputFormat.SampleRate, 1, inputFormat.BitRate);
            this._speakerSender = new SpeakerSender();
            this._remoteEcho = new GenericAudioReceiver(this._audioFormat);
            base.SetReceiveFormats(new AudioFormat[] { this._audioFormat });
            int frameSize = this._audioFormat.GetByteSize() / 2;
            this._processor = new SpeexPreprocessor(frameSize, WaveFormatEx.AsWaveFormat(_audioFormat));
            this._echoFilter = new EchoFilter(WaveFormatEx.AsWaveFormat(_audioFormat), frameSize, 700, 250, (WaveFormatEx.AsWaveFormat(this._audioFormat)));
            // The cache fields start from the native defaults, so a Refresh before any setter
            // keeps those defaults.
            this._noiseReductionLevel = this._processor.GetNoiseReductionLevel();
            this._agc = this._processor.AGC;
            this._agcSpeed = this._processor.AGCSpeed;
            this._agcMaxGain = this._processor.AGCMaxGain;
            this._echoDelay = this._echoFilter.EchoDelay;
            // AEC starts enabled, but it has no effect until SetEchoSource supplies speaker audio.
            this._aecEnabled = true;
            this._sync = new object();
            this._logger = LogManager.GetLogger("Media.AudioQualityEnhancer." + GetHashCode());
            LogManager.LogWithCode(this._logger, AudioQualityEnhancerErrorCode.ConstructorNormalBegin);
            this._remoteEcho.DataReceived += this.EchoSource_DataSent;
        }

        public AudioQualityEnhancer() : base(null) {
        }

        protected override void Dispose(bool disposing) {
            // Ensures the teardown runs only once, even with concurrent or repeated calls.
            if (Interlocked.CompareExchange(ref this._disposed, 1, 0) != 0) {
                return;
            }
            if (this._logger != null) {
                LogManager.LogWithCode(this._logger, AudioQualityEnhancerErrorCode.DisposeBegin);
            }
            if (disposing) {
                // Teardown takes the same lock as frame processing, so filters are not freed while
                // a frame is using them.
                lock (this._sync) {
                    if (this._connector != null) {
                        this._connector.Dispose();
                    }
                    if (this._echoFilter != null) {
                        this._echoFilter.Dispose();
                    }
                    if (this._speakerSender != null) {
                        this._speakerSender.Dispose();
                    }
                    if (this._remoteEcho != null) {
                        this._remoteEcho.Dispose();
                    }
                    if (this._processor != null) {
                        this._processor.Dispose();
                    }
                }
            }
            base.Dispose(disposing);
            if (this._logger != null) {
                LogManager.LogWithCode(this._logger, AudioQualityEnhancerErrorCode.DisposeEnd);
            }
        }
    }
}
