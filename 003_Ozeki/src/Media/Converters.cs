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
  }
}
