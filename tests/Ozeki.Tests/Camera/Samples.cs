namespace Ozeki.Tests.Camera
{
    /// <summary>
    /// Samples the camera tests make: tones, speech-like bursts, coloured pictures, and their measures.
    /// </summary>
    internal static class Samples
    {
        /// <summary>16-bit mono PCM of a sine tone.</summary>
        public static byte[] Tone(int rate, double hz, double seconds, double amplitude = 0.4)
        {
            return Pcm((int)(rate * seconds), i => amplitude * Math.Sin(2 * Math.PI * hz * i / rate));
        }

        /// <summary>Speech-like PCM: a 150 Hz voice with harmonics, in syllables four times a second.</summary>
        public static byte[] Speech(int rate, double seconds, int seed = 1)
        {
            var random = new Random(seed);
            return Pcm((int)(rate * seconds), i =>
            {
                double t = (double)i / rate;
                double syllable = Math.Max(0, Math.Sin(2 * Math.PI * 4 * t));
                double voice = 0;
                for (int h = 1; h <= 8; h++)
                {
                    voice += Math.Sin(2 * Math.PI * 150 * h * t + h) / h;
                }
                return 0.25 * syllable * voice + 0.05 * syllable * (random.NextDouble() - 0.5);
            });
        }

        /// <summary>16-bit PCM from a signal of -1..1.</summary>
        public static byte[] Pcm(int samples, Func<int, double> signal)
        {
            byte[] pcm = new byte[samples * 2];
            for (int i = 0; i < samples; i++)
            {
                short value = (short)Math.Clamp(signal(i) * 32767, -32768, 32767);
                pcm[2 * i] = (byte)value;
                pcm[2 * i + 1] = (byte)(value >> 8);
            }
            return pcm;
        }

        /// <summary>The frequency of a tone in PCM (from its rising zero crossings, the first tenth skipped).</summary>
        public static double Frequency(byte[] pcm, int rate)
        {
            short[] samples = Ozeki.Media.Converters.ToShortArray(pcm);
            int first = -1, last = -1, crossings = 0;
            for (int i = samples.Length / 10; i < samples.Length; i++)
            {
                if (samples[i - 1] < 0 && samples[i] >= 0)
                {
                    if (first < 0)
                    {
                        first = i;
                    }
                    else
                    {
                        crossings++;
                    }
                    last = i;
                }
            }
            return crossings == 0 ? 0 : crossings * (double)rate / (last - first);
        }

        /// <summary>The RMS level (0..1) of 16-bit PCM.</summary>
        public static double Rms(byte[] pcm)
        {
            short[] samples = Ozeki.Media.Converters.ToShortArray(pcm);
            return samples.Length == 0 ? 0 : Math.Sqrt(samples.Average(s => (double)s * s)) / 32768;
        }

        /// <summary>The pieces of a byte array.</summary>
        public static IEnumerable<byte[]> Frames(byte[] data, int size)
        {
            for (int at = 0; at + size <= data.Length; at += size)
            {
                yield return data[at..(at + size)];
            }
        }

        /// <summary>A BGR24 picture (top row first): left half one colour, right half another.</summary>
        public static byte[] Picture(int width, int height, (byte B, byte G, byte R) left, (byte B, byte G, byte R) right)
        {
            byte[] bgr = new byte[width * height * 3];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    var c = x < width / 2 ? left : right;
                    int i = (y * width + x) * 3;
                    bgr[i] = c.B;
                    bgr[i + 1] = c.G;
                    bgr[i + 2] = c.R;
                }
            }
            return bgr;
        }

        /// <summary>The mean colour of a BGR24 region.</summary>
        public static (double B, double G, double R) Mean(byte[] bgr, int width, int x0, int y0, int w, int h)
        {
            double b = 0, g = 0, r = 0;
            for (int y = y0; y < y0 + h; y++)
            {
                for (int x = x0; x < x0 + w; x++)
                {
                    int i = (y * width + x) * 3;
                    b += bgr[i];
                    g += bgr[i + 1];
                    r += bgr[i + 2];
                }
            }
            int n = w * h;
            return (b / n, g / n, r / n);
        }
    }
}
