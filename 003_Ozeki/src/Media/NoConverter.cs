using Ozeki.Common;

namespace Ozeki.Media
{
  /// <summary>
  /// Class that represents a non-converter. It's not a real converter, because it doesn't do
  /// any conversion, it just returns back the given data unmodified.
  /// </summary>
  public class NoConverter : IAudioDataConverter
  {
    /// <summary>
    /// Constructor of the class.
    /// </summary>
    /// <param name="inputFormat">The input audio format.</param>
    /// <param name="outputFormat">The output audio format.</param>
    public NoConverter(WaveFormat inputFormat, WaveFormat outputFormat)
    {
      InputFormat = inputFormat;
      OutputFormat = outputFormat;
    }

    /// <summary>
    /// The type of the converter.
    /// </summary>
    public AudioConverterType Type
    {
      get
      {
        return AudioConverterType.Pcm;
      }
    }

    /// <summary>
    /// Gets the input format of the converter.
    /// </summary>
    public WaveFormat InputFormat
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the output format of the converter.
    /// </summary>
    public WaveFormat OutputFormat
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets whether the converter object is disposed from memory.
    /// </summary>
    public bool Disposed { get; private set; }

    /// <summary>
    /// It doesn't do any conversion, it just returns back the given data unmodified.
    /// </summary>
    /// <param name="data">The data to convert.</param>
    /// <returns>The original data unmodified.</returns>
    public byte[] Convert(byte[] data)
    {
      // Returns the same array instance, so changes by the caller affect the source.
      return data;
    }

    /// <summary>
    /// Sets the Disposed property to true.
    /// </summary>
    public void Dispose()
    {
      // Only sets the flag; Convert keeps working after disposal.
      this.Disposed = true;
    }
  }
}
