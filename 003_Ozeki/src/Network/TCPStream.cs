using System;

namespace Ozeki.Network
{
    /// <summary>
    /// Collects the bytes of a TCP connection until a parser consumes them: Write appends, Read
    /// returns every unconsumed byte, SetPosition drops the bytes a parser used.
    /// </summary>
    public class TCPStream
    {
        private readonly object _sync = new object();
        private byte[] _data = new byte[0];

        /// <summary>
        /// Appends received bytes.
        /// </summary>
        public void Write(byte[] data)
        {
            lock (_sync)
            {
                byte[] joined = new byte[_data.Length + data.Length];
                Buffer.BlockCopy(_data, 0, joined, 0, _data.Length);
                Buffer.BlockCopy(data, 0, joined, _data.Length, data.Length);
                _data = joined;
            }
        }

        /// <summary>
        /// Returns a copy of the unconsumed bytes.
        /// </summary>
        public byte[] Read()
        {
            lock (_sync)
            {
                return (byte[])_data.Clone();
            }
        }

        /// <summary>
        /// Drops the first <paramref name="consumed"/> unconsumed bytes.
        /// </summary>
        public void SetPosition(int consumed)
        {
            lock (_sync)
            {
                consumed = Math.Clamp(consumed, 0, _data.Length);
                _data = _data.AsSpan(consumed).ToArray();
            }
        }

        /// <summary>
        /// Drops every byte.
        /// </summary>
        public void Close()
        {
            lock (_sync)
            {
                _data = new byte[0];
            }
        }
    }
}
