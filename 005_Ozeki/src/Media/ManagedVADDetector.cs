using System;
using System.Linq;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Voice started detector class.
    /// </summary>
    public class ManagedVADDetector : IVADDetector
    {
        #region private variables
        private SampleAggregator _sampleAggregator;
        private bool detected;
        private int disposed;
        #endregion

        #region constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ManagedVADDetector"/> class.
        /// </summary>
        public ManagedVADDetector()
        {
            // Interval in milliseconds handed to the aggregator.
            int intervalMilliSec = 800;
            _sampleAggregator = new SampleAggregator(intervalMilliSec);
            _sampleAggregator.LevelCalculated += new EventHandler<GenericEventArgs<float>>(sampleAggregator_LevelCalculated);
        }

        void sampleAggregator_LevelCalculated(object sender, GenericEventArgs<float> e)
        {
            // A level strictly above 0.01 counts as voice; exactly 0.01 reports no voice.
            if (e.Item > 0.01f)
                detected = true;
            else
                detected = false;
        }
        #endregion

        #region public methods
        /// <summary>
        /// Detect voice from raw data.
        /// </summary>
        /// <param name="pcmData">PCM data byte array.</param>
        /// <returns>VADStatus.</returns>
        public VADStatus DetectVoice(byte[] pcmData)
        {
            // Reports the last level the aggregator raised, during this call or earlier; the
            // result is VoiceEnded until the first level arrives.
            _sampleAggregator.Add(pcmData);
            if (detected)
                return VADStatus.VoiceStarted;
            else
                return VADStatus.VoiceEnded;
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        ~ManagedVADDetector()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            // Only the first caller runs cleanup; a second Dispose or the finalizer returns here.
            if (Interlocked.Exchange(ref disposed, 1) != 0)
                return;
            // A new delegate to the same method on this instance compares equal, so this detaches
            // the constructor's handler.
            _sampleAggregator.LevelCalculated -= new EventHandler<GenericEventArgs<float>>(sampleAggregator_LevelCalculated);
            _sampleAggregator.Close();
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
