using System;
using System.Text;
using System.Threading;

namespace Ozeki.Media
{
    /// <summary>
    /// Codec for decoding MPEG4 video streams.
    /// </summary>
    public class CodecMPEG4: ICodec, IDisposable
    {
        private readonly MPEG4Decoder _decoder;
        private string fmtp;

        private int cleanedUp = 0;

        /// <summary>
        /// Constructor
        /// </summary>
        public CodecMPEG4()
        {
            // The decoder is created once per codec and released by Dispose.
            _decoder = new MPEG4Decoder();
        }

        /// <summary>
        /// MPEG4 codec does not support encoding.
        /// </summary>
        /// <param name="data">Data.</param>
        /// <returns></returns>
        public byte[] Encode(byte[] data)
        {
            // Encoding is not supported; callers get null rather than an exception.
            return null;
        }

        /// <summary>
        /// Decodes byte array.
        /// </summary>
        /// <param name="data">Data.</param>
        /// <returns></returns>
        public byte[] Decode(byte[] data)
        {
            // Output is whatever the decoder returns for this input.
            return _decoder.Decode(data);
        }

        #region ICodec Members

        /// <summary>
        /// Get the bitrate of the codec
        /// </summary>
        public int Bitrate
        {
            get { return 16; }
        }

        /// <summary>
        /// Get the name of the codec
        /// </summary>
        public string Description
        {
            get { return "MPEG4"; }
        }

        /// <summary>
        /// Get the sample rate of the MPEG4 codec.
        /// </summary>
        public int SampleRate
        {
            // 90000 is the RTP clock rate used for video, not an audio sample rate.
            get { return (90000); }
        }

        /// <summary>
        /// Get the payload type of the MPEG4 codec
        /// </summary>
        public CodecPayloadType PayloadType
        {
            get { return CodecPayloadType.Dynamic; }
        }

        /// <summary>
        /// Get the media type of the codec
        /// </summary>
        public MediaType MediaType
        {
            get { return MediaType.Video; }
        }

        /// <summary>
        /// Encoding name of the codec
        /// </summary>
        public string EncodingName
        {
            get { return "MP4V-ES"; }
        }
        /// <summary>
        /// Get number of channels of the codec
        /// </summary>
        public int Channels
        {
            get { return 1; }
        }

        /// <summary>
        /// Get the packetization time of the codec
        /// </summary>
        public int PacketizationTime
        {
            get { return 20; }
        }

        /// <summary>
        /// 'fmtp' value of the codec
        /// </summary>
        /// <returns></returns>
        public string GetFmtp()
        {
            return fmtp;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases the decoder associated with this codec.
        /// </summary>
        public void Dispose()
        {
            // Call our helper method
            CleanUp();

            // Tell the GC that the Finalize process no longer needs
            // to be run for this object.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes active video stream and cleans up memory.
        /// </summary>
        private void CleanUp()
        {
            // Interlocked.Exchange makes cleanup run at most once, even if Dispose is called
            // repeatedly or from several threads at once.
            if (Interlocked.Exchange(ref cleanedUp, 1) == 1)
                return;

            if (_decoder != null)
                _decoder.Dispose();
            
            if (_decoder != null)
                _decoder.Dispose();
        }

        #endregion
    }
}
