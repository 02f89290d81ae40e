using System;
using System.Runtime.InteropServices;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Wraps a native VP8 encoder; Encode returns null until Init succeeds and after Dispose.
    /// </summary>
    public class VP8Encoder : IVideoEncoder, IDisposable
    {
        // Used for thread synchronization
        private readonly static object _sync = new object();

        private OzNativeCodecParameters _params;
        protected SafeHandle _codecHandle;
        protected VideoFormat _format;
        private long _initDone = 0L;
        private long _disposed = 0L;


        /// <summary>
        /// Gets the current timestamp of the codec, useful for verifying
        /// wait timing
        /// </summary>
        public long CurrentTimestamp
        { get; private set; }


        /// <summary>
        /// True if the codec finished initializing successfully, otherwise false
        /// </summary>
        public bool InitSuccess
        {
            get
            {
                return Interlocked.Read(ref _initDone) == 1L;
            }
        }

        public VP8Encoder()
        {
            IntPtr h = OzNativeCodecApi.Instance.CreateNativeVideoEncoder(OzNativeCodec.VP8Encoder);
            // The native encoder is released through the safe handle, so Dispose of the handle
            // frees it.
            _codecHandle = new DelegatingSafeHandleZeroOneIsInvalid(h, OzNativeCodecApi.Instance.ReleaseNativeVideoEncoder, this);

            _params = OzNativeCodecParameters.CreateEmptyParams();

            _params.gop_size = 1;
            _params.thread_count = 4;
            // The numeric settings below are passed unchanged to the native encoder through
            // _params.
            _params.flags = 0x00080000;
            _params.keyint_min = 10;
            _params.slices = 8;
            _params.thread_type = 0x02;
            _params.qmin = 4;
            // The maximum quantizer complements the qmin value set on the line above.
            _params.qmax = 56;
            _params.priv_data = "quality=realtime;cpu-used=0;deadline=30;preset=ultrafast;speed=4;passes=1;end-usage=cbr";
            _params.thread_count = 4;
        }

        /// <summary>
        /// Encodes the given videodata.
        /// The data will be internally resized during the encoding to achieve the 
        /// desired encodable frame size.
        /// </summary>
        /// <param name="data">Raw BGR24 videodata to encode</param>
        public VideoData Encode(VideoData data)
        {
            // Checking if encoder is initiallized
            if (Interlocked.Read(ref _initDone) == 0L || Interlocked.Read(ref _disposed) == 1L)
            {
                return null;
            }
            
            // The parameters filled by the unmanaged function
            IntPtr outdata = IntPtr.Zero;
            int outlength = 0;
            long timestamp = 0;
            
            // We lock here to let the process run within a guranteed single thread
            lock (_sync)
            {
                // The native call runs under a lock shared by all instances, so only one encode
                // runs at a time across encoders.
                var status = _codecHandle.WithHandle<StatusCode>(h =>
                {
                    return OzNativeCodecApi.Instance.NativeVideoEncode(h, data.Data, data.Data.Length, out outdata, out outlength, out timestamp);
                });

                // The timestamp is stored even when encoding fails.
                this.CurrentTimestamp = timestamp;

                // If it did not succeed we return null and let it propogate
                if (status != StatusCode.OK)
                {
                    return null;
                }
            }

            // all is well, let's copy the pixel data into our format and return it
            byte[] b = new byte[outlength];
            Marshal.Copy(outdata, b, 0, outlength);

            // The input frame's timestamp is kept on the encoded output, not the native timestamp.
            return new VideoData(_format, b, data.Timestamp);
        }

        /// <summary>
        /// Initializes this codec.
        /// </summary>
        /// <param name="resolution">The final frame's resolution</param>
        /// <param name="framerate">The number of frames the encoding is done in a second</param>
        /// <param name="bitrate">The encoding bitrate</param>
        /// <returns>True if success, otherwise false</returns>
        public bool Init(OzResolution resolution, int framerate, int bitrate)
        {
            // The rate control buffer is three times the bitrate and starts holding one bitrate's
            // worth, e.g. 500000 gives 1500000 and 500000.
            this._params.rc_buffer_size = bitrate * 3;
            this._params.rc_initial_buffer_occupancy = bitrate;

            // Encode returns null while Init is running again, until the native init reports OK.
            Interlocked.Exchange(ref _initDone, 0L);

             var status = _codecHandle.WithHandle<StatusCode>(h =>
            {
                return OzNativeCodecApi.Instance.InitNativeVideoEncoder(h, resolution.Width, resolution.Height, framerate, bitrate, 0, 0, _params);
            });

                // The format is set even when init fails, but Encode still returns null until init
                // succeeds.
                this._format = new VideoFormat(VideoType.VP8, resolution, OzPixelFormat.BGR24);
            
            if (status == StatusCode.OK)
            {
                Interlocked.Exchange(ref _initDone, 1L);
            }

            return status == StatusCode.OK;
        }

        public void Dispose()
        {
            // Only the first call disposes; later calls return at once.
            if (Interlocked.Exchange(ref _disposed, 1L) == 1L)
            {
                return;
            }

            this._codecHandle?.Dispose(); _codecHandle = null;
        }

    }
}
