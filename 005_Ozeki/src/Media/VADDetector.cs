using System;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Voice audio detection.
    /// </summary>
    public class VADDetector: IVADDetector, IDisposable
    {
        #region private

        private IntPtr instance;
        private int disposed;

        #endregion

        #region constructor

        /// <summary>
        /// Initializes this instance of class.
        /// </summary>
        public VADDetector()
        {
            // A nonzero result means the native detector was not created.
            if (NativeAPI.CreateVADDetector(out instance) != 0)
            {
                throw new MediaException(20002, "VADDetector creation failed.");
            }
        }

        #endregion

        #region destructor

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        ~VADDetector()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            // Only the first call releases the native handle; later calls and the finalizer return
            // here.
            if (Interlocked.Exchange(ref disposed, 1) != 0)
                return;

            NativeAPI.ReleaseVADDetector(instance);
        }

        public Int32 ActivationLevel { set; get; }
        #endregion

        #region IVADDetector

        /// <summary>
        /// Detect voice from raw data.
        /// </summary>
        /// <param name="data">PCM data byte array.</param>
        /// <returns>VADStatus.</returns>
        public VADStatus DetectVoice(byte[] data)
        {
            // Splits the input into two 160-byte blocks, the size Detect requires. Data must hold
            // at least 320 bytes or Array.Copy throws, and anything past 320 is ignored.
            byte[] pcmData1 = new byte[160];
            byte[] pcmData2 = new byte[160];
            Array.Copy(data, 0, pcmData1, 0, 160);
            Array.Copy(data, 160, pcmData2, 0, 160);

            VADStatus res1 = this.Detect(pcmData1);
            VADStatus res2 = this.Detect(pcmData2);

            // Voice in either block marks the whole buffer as speech.
            if(res1 == VADStatus.VoiceStarted || res2 == VADStatus.VoiceStarted)
                return VADStatus.VoiceStarted;
            else
                return VADStatus.VoiceEnded;
        }
        #endregion

        #region public methods
        /// <summary>
        /// Detect voice from raw data.
        /// </summary>
        /// <param name="pcmData">PCM data byte array (lenght must be equal with 160).</param>
        /// <returns>VADStatus.</returns>
        /// <exception cref="Ozeki.Common.MediaException"></exception>
        public VADStatus Detect(byte[] pcmData)
        {
            // Checked first so a released native handle is never passed to DetectVoice.
            if (disposed == 1)
            {
                throw new MediaException(20003, "VADDetector already disposed.");
            }

            if (pcmData.Length != 160)
            {
                throw new MediaException(20004, "PCM data length must be equal 160.");
            }

            VADStatus resVAD;

            // A nonzero native result is an error; resVAD is used only on success.
            if (NativeAPI.DetectVoice(instance, pcmData, out resVAD) != 0)
            {
                throw new MediaException(20005, "Unexpected error occurred.");
            }
            return resVAD;
        }
        #endregion

        #region Dispose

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
