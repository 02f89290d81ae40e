using System;

namespace Ozeki.Media
{
    /// <summary>
    /// The trial's video filter: while running it hands each picture on with the trial mark, a
    /// band of black and white blocks across its bottom sixteenth; coded frames, which it cannot
    /// mark, pass unchanged. Stopped, it hands nothing on.
    /// </summary>
    internal class DemoVideo : IVideoReceiver, IVideoSender, IDisposable
    {
        private const int BlockWidth = 8;

        private volatile bool _running = true;

        public event EventHandler<VideoData> DataSent;

        /// <summary>Hands pictures on again.</summary>
        public void Start()
        {
            _running = true;
        }

        /// <summary>Hands no more pictures on.</summary>
        public void Stop()
        {
            _running = false;
        }

        public void OnDataReceived(object sender, VideoData data)
        {
            if (!_running || data == null)
            {
                return;
            }
            if (data.Format.CodecType == VideoType.RAW)
            {
                data = new VideoData(data.Format, Mark(data.Data, data.Format.Width, data.Format.Height), data.Timestamp);
            }
            DataSent?.Invoke(this, data);
        }

        // A copy of the BGR24 picture with the trial band drawn over its bottom rows.
        private static byte[] Mark(byte[] picture, int width, int height)
        {
            byte[] marked = (byte[])picture.Clone();
            if (width <= 0 || height <= 0 || marked.Length < width * height * 3)
            {
                return marked;
            }
            int band = Math.Max(1, height / 16);
            for (int y = height - band; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    byte value = (x / BlockWidth + y / BlockWidth) % 2 == 0 ? (byte)255 : (byte)0;
                    int i = (y * width + x) * 3;
                    marked[i] = marked[i + 1] = marked[i + 2] = value;
                }
            }
            return marked;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
