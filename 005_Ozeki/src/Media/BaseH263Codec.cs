using System;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// This class is used as superclass for both H263 and H263+ codecs.
    /// A video codec is used by Ozeki Phone SDK through lower level video APIs to encode video frames
    /// that are later transmitted correspondents and to decode video frames received from other parties.
    /// An instance of class VideoSender collects video images from webcam or other sources - performs necessary
    /// image conversions - and passes them to the codec for encoding. After encoding codec returns
    /// IP-packetized video stream to VideoSender that further puts the RTP-packetized data on the network.
    /// 
    /// For inbound video connections VideoReceiver receives RTP payloads from the network and passes
    /// these packets to the codec for decoding. The codec returns raw video data that is drawn on the screen
    /// by an instance of VideoReceiver class.
    /// </summary>
    /// <remarks>
    /// The members of this class supports both ICodec and IVideoCodecConfigurable interfaces and provides
    /// basic functionality for video encoding and decoding.
    /// </remarks>
    public abstract class BaseH263Codec : ICodec, IVideoCodecConfigurable, IDisposable
    {
        private H263Decoder decoder;
        private H263Encoder encoder;
        private string fmtp;
        private int disposed = 0;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="videoType">The type of the H263 video codec</param>
        /// <param name="fmtp">Standard fmtp string without the payload number (1998 uses: "CIF=1;QCIF=1;F=1;J=1;T=1",
        /// "2": "CIF4=1;QCIF=1")</param>
        protected BaseH263Codec(VideoType videoType, string fmtp = null)
        {
            // A null fmtp falls back to "QCIF=1;CIF=1"; an empty string is kept as given.
            this.fmtp = fmtp == null ? "QCIF=1;CIF=1" : fmtp;
            this.decoder = new H263Decoder();
            this.encoder = new H263Encoder(videoType);
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~BaseH263Codec()
        {
            // The finalizer passes false so the managed encoder and decoder are not touched during
            // finalization.
            Dispose( false );
        }

        /// <summary>
        /// Gets the bitrate
        /// </summary>
        public int Bitrate
        {
            // This constant is reported whatever values SetEncoderConfig received.
            get { return 16; }
        }

        /// <summary>
        /// Encodes pixels in RGB 24bits/pixel format.
        /// </summary>
        /// <param name="data">Data that needs to be encoded</param>
        /// <returns>Encoded data</returns>
        public virtual byte[] Encode(byte[] data)
        {
            return this.encoder.Encode(data);
        }

        /// <summary>
        /// Decodes encoded video frames to RGB 24bits/pixel format.
        /// </summary>
        /// <param name="data">Data that needs to be decoded</param>
        /// <returns>Decoded data</returns>
        public byte[] Decode(byte[] data)
        {
            return this.decoder.Decode(data);
        }

        /// <summary>
        /// Gets the sampling rate
        /// </summary>
        public int SampleRate
        {
            // This is the 90000 Hz video clock, matching the rate the H263 factories put in their
            // descriptions.
            get { return 90000; }
        }

        /// <summary>
        /// Gets the media type
        /// </summary>
        public MediaType MediaType
        {
            get { return MediaType.VIDEO; }
        }

        /// <summary>
        /// Gets the number of channels used
        /// </summary>
        public int Channels
        {
            get { return 1; }
        }

        /// <summary>
        /// Gets the packetization time
        /// </summary>
        public int PacketizationTime
        {
            get { return 20; }
        }

        /// <summary>
        /// Gets the fmt string of the format representation
        /// </summary>
        public string GetFmtp()
        {
            return this.fmtp;
        }

        /// <summary>
        /// Sets the config of the encoder in the specified width, height, framerate and bits per second
        /// </summary>
        public virtual bool SetEncoderConfig(int width, int height, double frameRate, double bitsPerPixel)
        {
            // The return value is encoder.Init's result. Afterwards, GetEncoderConfig reports the
            // encoder's current width, height and frame rate.
            return this.encoder.Init(width, height, frameRate, bitsPerPixel);
        }

        /// <summary>
        /// Gets the current encoder config
        /// </summary>
        public VideoCodecConfig GetEncoderConfig()
        {
           return new VideoCodecConfig(this.encoder.CurrentWidth, this.encoder.CurrentHeight, this.encoder.FrameRate);
        }

        /// <summary>
        /// Sets the decoder config
        /// </summary>
        public void SetDecoderConfig(int width, int height, double frameRate)
        {
            // The arguments are ignored. GetDecoderConfig reports the decoder's current size with
            // a fixed frame rate of 30.
            return;
        }

        /// <summary>
        /// Gets the current decoder config
        /// </summary>
        public VideoCodecConfig GetDecoderConfig()
        {
            return new VideoCodecConfig(this.decoder.CurrentWidth, this.decoder.CurrentHeight, 30);
        }

        /// <summary>
        /// Called when this instance is being disposed
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Exchange lets only the first Dispose call, from either path, go further. Later calls
            // return at once, even when they come from another thread.
            if (Interlocked.Exchange(ref this.disposed, 1) != 0)
                return;

            // From the finalizer, the encoder and decoder may already have been finalized, so they
            // are left alone.
            if (!disposing)
                return;

            if (this.encoder != null)
                this.encoder.Dispose();
            if (this.decoder != null)
                this.decoder.Dispose();
        }

        public abstract string Description { get; }
        public abstract CodecPayloadType PayloadType { get; }
        public abstract string EncodingName { get; }

        /// <summary>
        /// Disposes the codec instance
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Once disposed, the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }
    }
}
