/*
 * Decodes MPEG-4 AAC audio into 16-bit PCM through a native decoder handle created in the
 * constructor. Init gives the native decoder the channel count, 16 bits, a sample rate and two
 * configuration bytes taken from the Conf hex string. Decode copies each native output buffer into
 * a managed array. For streams with two or more channels whose constructor rate divides 44100,
 * Decode also passes that buffer through a converter from rate / channels to rate.
 */
using System.Runtime.InteropServices;
using Ozeki.Common;

namespace Ozeki.Media
{
    internal class MPEG4AACDecoder: DisposableClass
    {
        private SafeHandle _codecHandle;
        private object _sync;
        private int _sampleRate;
        private int _channels;
        private int _disposed = 0;
        private ACMAudioDataConverter _converter;

        public string Conf { get; private set; }
        public MPEG4AACDecoder(int sampleRate, int channels, string mpeg4_aac_conf = "")
        {
            Conf = mpeg4_aac_conf;
            _sampleRate = sampleRate;
            _channels = channels;
            _sync = new object();
            var tmpPtr = NativeAPI.CreateAACAudioDecoder();
            if (tmpPtr == IntPtr.Zero)
            {
                throw new VoIPException(StatusCode.CODEC_INITIALIZE_FAILED, "MPEG4-AAC  codec initialization has failed.");
            }

            _codecHandle = new DelegatingSafeHandleZeroOneIsInvalid(tmpPtr, NativeAPI.ReleaseAACAudioDecoder, this);
        }

        public void Init(int sampleRate, int channels)
        {

            var tmpConf = new byte[2];
            // The first four hex characters become the two bytes. An empty or shorter Conf leaves
            // both bytes at zero.
            if (Conf != String.Empty && Conf.Length >= 4)
            {
                tmpConf[0] = Convert.ToByte(Conf.Substring(0, 2), 16);
                tmpConf[1] = Convert.ToByte(Conf.Substring(2, 2), 16);
            }


            lock (_sync)
            {
                if (channels >= 2)
                {
                    // For multichannel input, the rate passed on is divided by the channel count,
                    // e.g. 44100 with 2 channels becomes 22050. These arguments are separate from
                    // the constructor values that Decode uses.
                    sampleRate = sampleRate / channels;
                }

                if (_codecHandle.WithHandle(h => NativeAPI.AACAudioDecoderInit(h, channels, 16, sampleRate, tmpConf)) != StatusCode.OK)
                {
                    throw new VoIPException(StatusCode.CODEC_INITIALIZE_FAILED, "MPEG4-AAC  codec initialization has failed.");
                }
            }
        }

        public byte[] Decode(byte[] data)
        {
            //Decode the incoming data
            nint outData = 0;
            var outDataSize = 0;
            var status = _codecHandle.WithHandle(h =>
            {
                return NativeAPI.AACAudioDecode(h, data, data.Length, out outData, out outDataSize);
            });
            // A failed status or a null output pointer returns null instead of an empty array.
            if (status != StatusCode.OK || outData == 0)
            {
                return null;
            }

            //Construct a new byte array from the unmanaged pointer
            var tmpOutData = new byte[outDataSize];
            Marshal.Copy(outData, tmpOutData, 0, outDataSize);

            // platform dependent coding here ...
            // sometimes channel number is doubled for some reason
            if (44100 % _sampleRate == 0 && _channels >= 2)
            {
                // The converter is built on the first qualifying call and then reused. For
                // example, rate 44100 with 2 channels converts 22050 Hz input to 44100 Hz, while
                // 48000 does not divide 44100, so its output is returned unchanged.
                if (_converter == null)
                {
                    var srcWaveFormat = new WaveFormat(_sampleRate / _channels, 16, _channels);
                    var destWaveFormat = new WaveFormat(_sampleRate, 16, _channels);
                    _converter = new ACMAudioDataConverter(destWaveFormat, srcWaveFormat);
                }
                return _converter.Convert(tmpOutData);
            }
            else
            {
                return tmpOutData;
            }

        }
        protected override void Dispose(bool disposing)
        {
           // CompareExchange lets only the first Dispose run. The converter and handle are
           // released only on the explicit dispose path.
           if (Interlocked.CompareExchange(ref _disposed, 1, 0) != 0)
               return;
           
           if (disposing)
           {
               if (_converter != null)
               {
                   _converter.Dispose();
               }
               _codecHandle?.Dispose();
               _codecHandle = null;
               
           }
           base.Dispose(disposing);
        }
    }
}
