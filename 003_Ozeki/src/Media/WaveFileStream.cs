using System.IO;

namespace Ozeki.Media
{
    /// <summary>
    /// A read-only stream of PCM audio in a known <see cref="Format"/>, read from an inner stream
    /// (which it closes when disposed). Subclasses set the format.
    /// </summary>
    public class WaveFileStream : Stream
    {
        private readonly Stream _stream;

        /// <summary>
        /// Wraps the stream of audio data.
        /// </summary>
        public WaveFileStream(Stream stream)
        {
            _stream = stream;
        }

        /// <summary>The format of the audio.</summary>
        public WaveFormat Format { get; protected set; }

        /// <inheritdoc/>
        public override bool CanRead => _stream.CanRead;

        /// <inheritdoc/>
        public override bool CanSeek => _stream.CanSeek;

        /// <inheritdoc/>
        public override bool CanWrite => false;

        /// <inheritdoc/>
        public override long Length => _stream.Length;

        /// <inheritdoc/>
        public override long Position
        {
            get => _stream.Position;
            set => _stream.Position = value;
        }

        /// <inheritdoc/>
        public override int Read(byte[] buffer, int offset, int count)
        {
            return _stream.Read(buffer, offset, count);
        }

        /// <inheritdoc/>
        public override long Seek(long offset, SeekOrigin origin)
        {
            return _stream.Seek(offset, origin);
        }

        /// <inheritdoc/>
        public override void Flush()
        {
        }

        /// <inheritdoc/>
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _stream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
