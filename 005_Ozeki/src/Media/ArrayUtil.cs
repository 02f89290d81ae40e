/*
 * Cuts a byte array into equal-sized frames, and joins a list of frames back into one array.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.Media;

internal static class ArrayUtil
{
    public static List<byte[]> Split(byte[] array, int frameSize)
    {
        var result = new List<byte[]>();
        // The loop stops when fewer than frameSize bytes remain, so a trailing partial frame is
        // dropped; e.g. 10 bytes with frameSize 4 give two frames and lose the last 2 bytes.
        for (var i = 0; i <= array.Length - frameSize; i += frameSize)
        {
            var temp = new byte[frameSize];
            System.Array.Copy(array, i, temp, 0, frameSize);
            result.Add(temp);
        }
        return result;
    }

    public static byte[] Aggregate(List<byte[]> arrays)
    {
        var result = new byte[arrays.Sum(bytese => bytese.Length)];
        var actual = 0;
        foreach (var array in arrays)
        {
            System.Array.Copy(array, 0, result, actual, array.Length);
            actual += array.Length;
        }
        return result;
    }
}
