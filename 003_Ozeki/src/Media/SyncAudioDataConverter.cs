using System;
using System.Threading;

namespace Ozeki.Media
{
  /// <summary>
  /// Makes an IAudioDataConverter thread safe by encapsulating it and
  /// making all the important methods synchronized.
  /// </summary>
  public class SyncAudioDataConverter : IAudioDataConverter
  {
    /// <summary>
    /// Guards every Convert so the wrapped converter never runs on two threads at once.
    /// </summary>
    private object sync;
    private IAudioDataConverter dataConverter;
    /// <summary>
    /// Set to 1 once by Interlocked.Exchange, so the inner converter is disposed at most once.
    /// </summary>
    private int disposed;

    /// <summary>
    /// Constructor of the class.
    /// </summary>
    /// <param name="dataConverter">The object to synchronize.</param>
    public SyncAudioDataConverter(IAudioDataConverter dataConverter)
    {
      this.sync = new object();
      this.dataConverter = dataConverter;
    }

    /// <summary>
    /// Destructor automatically calls the Dispose(bool) method to be able to
    /// free up resources.
    /// </summary>
    ~SyncAudioDataConverter()
    {
      // false, because it's automatically called from destructor.
      Dispose(false);
    }

    /// <summary>
    /// The type of the converter.
    /// </summary>
    public AudioConverterType Type
    {
      get
      {
        return dataConverter.Type;
      }
    }

    /// <summary>
    /// The input audio format of the converter.
    /// </summary>
    public WaveFormat InputFormat
    {
      get
      {
        return dataConverter.InputFormat;
      }
    }

    /// <summary>
    /// The output audio format of the converter.
    /// </summary>
    public WaveFormat OutputFormat
    {
      get
      {
        return dataConverter.OutputFormat;
      }
    }

    /// <summary>
    /// Gets whether the dispose function is already called, so the resources
    /// are freed up.
    /// </summary>
    public bool Disposed
    {
      get
      {
        // Reports the wrapped converter's state rather than this wrapper's own flag.
        return dataConverter.Disposed;
      }
    }

    /// <summary>
    /// Converts the given data synchronously.
    /// </summary>
    /// <param name="data">The data to convert.</param>
    /// <returns>The converted data.</returns>
    public byte[] Convert(byte[] data)
    {
      lock (sync)
        return dataConverter.Convert(data);
    }

    /// <summary>
    /// Disposes internal structures so the garbage collector can free up the resources
    /// of this converter.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      // The finalizer has nothing left to do after an explicit dispose.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Checks whether the disposed field is set to 0 or not and sets it to 1.
    /// If it was 0, it will dispose the internal dataConverter.
    /// </summary>
    /// <param name="disposing">True if it was not automatically called from the destructor,
    /// false otherwise.</param>
    protected virtual void Dispose(bool disposing)
    {
      // The exchange makes concurrent or repeated calls dispose the inner converter only once.
      if (Interlocked.Exchange(ref disposed, 1) != 0)
      {
        return;
      }
      // Also runs from the finalizer, where the wrapped converter may already have been finalized.
      dataConverter.Dispose();
    }
  }
}
