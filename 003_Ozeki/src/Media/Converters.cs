namespace Ozeki.Media
{
  /// <summary>
  /// Class containing static or extension methods for data conversion.
  /// </summary>
  public static class Converters
  {
    /// <summary>
    /// Converts signed to unsigned bytes or vica versa.
    /// </summary>
    /// <param name="data">The data to convert.</param>
    /// <returns>The converter data.</returns>
    public static byte[] ConvertSignedUnsigned(this byte[] data)
    {
      // Flips the top bit of each byte, so 0 becomes 128 and 200 becomes 72; applying it twice
      // gives back the input.
      byte[] result = new byte[data.Length];

      for (int i = 0; i < data.Length; i++)
      {
        result[i] = (byte)(data[i] - 128);
      }

      return result;
    }

    /// <summary>
    /// Reads 16-bit little-endian PCM bytes as samples.
    /// </summary>
    /// <param name="data">The PCM bytes (an odd last byte is ignored).</param>
    /// <returns>The samples.</returns>
    public static short[] ToShortArray(byte[] data)
    {
      short[] result = new short[data.Length / 2];
      for (int i = 0; i < result.Length; i++)
      {
        result[i] = (short)(data[2 * i] | data[2 * i + 1] << 8);
      }
      return result;
    }

    /// <summary>
    /// Writes samples as 16-bit little-endian PCM bytes.
    /// </summary>
    /// <param name="data">The samples.</param>
    /// <returns>The PCM bytes.</returns>
    public static byte[] ToByteArray(short[] data)
    {
      byte[] result = new byte[data.Length * 2];
      for (int i = 0; i < data.Length; i++)
      {
        result[2 * i] = (byte)data[i];
        result[2 * i + 1] = (byte)(data[i] >> 8);
      }
      return result;
    }
  }
}
