// A plain stand-in for the iLBC and G.728 coders of the maker's native codec library: no served
// library (Debian or NuGet) codes either of them. It keeps each codec's frame sizes (iLBC 38 or 50
// bytes, G.728 20 bytes per 80 samples) and carries a coarse copy of the signal: the frame is
// resampled to two values a byte, each a 4-bit logarithmic code, and stretched back on decoding.
// Its bytes are not iLBC or G.728 and no other implementation reads them.

using System;
using System.Collections.Generic;

namespace Ozeki.Media
{
    /// <summary>
    /// The plain coder: frames of a fixed sample count to frames of a fixed byte count.
    /// </summary>
    internal class PlainCoder
    {
        private readonly int _samples;
        private readonly int _bytes;
        private readonly List<byte> _pending = new List<byte>();

        /// <summary>
        /// Creates the coder of one frame size.
        /// </summary>
        public PlainCoder(int samples, int bytes)
        {
            _samples = samples;
            _bytes = bytes;
        }

        /// <summary>
        /// Codes every whole frame of the PCM given so far.
        /// </summary>
        public byte[] Encode(byte[] pcm)
        {
            _pending.AddRange(pcm);
            var output = new List<byte>();
            int values = _bytes * 2;
            while (_pending.Count >= _samples * 2)
            {
                byte[] frame = new byte[_bytes];
                for (int v = 0; v < values; v++)
                {
                    int i = (int)((v + 0.5) * _samples / values);
                    int code = Code((short)(_pending[2 * i] | _pending[2 * i + 1] << 8));
                    frame[v / 2] |= (byte)(v % 2 == 0 ? code << 4 : code);
                }
                _pending.RemoveRange(0, _samples * 2);
                output.AddRange(frame);
            }
            return output.ToArray();
        }

        /// <summary>
        /// Decodes whole frames back to 16-bit PCM.
        /// </summary>
        public byte[] Decode(byte[] data)
        {
            int values = _bytes * 2;
            var output = new List<byte>();
            for (int start = 0; start + _bytes <= data.Length; start += _bytes)
            {
                double[] points = new double[values];
                for (int v = 0; v < values; v++)
                {
                    int b = data[start + v / 2];
                    points[v] = Level(v % 2 == 0 ? b >> 4 : b & 0x0F);
                }
                for (int s = 0; s < _samples; s++)
                {
                    double position = Math.Clamp((s + 0.5) * values / _samples - 0.5, 0, values - 1);
                    int left = (int)position;
                    int right = Math.Min(left + 1, values - 1);
                    short sample = (short)(points[left] + (points[right] - points[left]) * (position - left));
                    output.Add((byte)sample);
                    output.Add((byte)(sample >> 8));
                }
            }
            return output.ToArray();
        }

        // Sign and seven octaves of magnitude from 64 up.
        private static int Code(short sample)
        {
            int magnitude = Math.Abs((int)sample);
            int octave = 0;
            while (octave < 7 && magnitude >= 64 << octave)
            {
                octave++;
            }
            return (sample < 0 ? 8 : 0) | octave;
        }

        private static double Level(int code)
        {
            int octave = code & 7;
            double magnitude = octave == 0 ? 0 : 48 << octave;
            return (code & 8) != 0 ? -magnitude : magnitude;
        }
    }
}
