using System.IO;

namespace Ozeki.Media
{
  /// <summary>
  /// Imports un-encoded sound file.
  /// </summary>
  public class RawFileReader : WaveFileStream
  {
    /// <summary>
    /// Initializes a new instance of the RawFileReader class.
    /// </summary>
    /// <param name="path">The file to read from.</param>
    /// <param name="format">The format of the wav file.</param>
    public RawFileReader(string path, WaveFormat format) : this(File.OpenRead(path), format)
    {
    }

    /// <summary>
    /// Initializes a new instance of the RawFileReader class.
    /// </summary>
    /// <param name="stream">The stream to read from.</param>
    /// <param name="format">The format of the wav file.</param>
    public RawFileReader(Stream stream, WaveFormat format) : base(stream)
    {
      // Raw data has no header, so the caller must supply the format.
      this.Format = format;
    }
  }
}
