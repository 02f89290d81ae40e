// A PLAIN STAND-IN for the OCR that read a plate's characters in the outside vision library. No
// served package gives OCR, so this reads no letters: it splits the plate into character-sized
// dark marks and yields one '?' for each. Scheme regexes can thus test the count
// and layout of the characters only (for example "^\?{7}$").
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Ozeki.Vision
{
    /// <summary>
    /// Stand-in reader of a plate's characters.
    /// </summary>
    public static class PlateCharacterReader
    {
        /// <summary>
        /// One '?' per dark mark in the region whose height is between a third and nine tenths of
        /// the region's height; dark is below the mean of the region's darkest and lightest grey.
        /// </summary>
        public static string Read(float[] gray, int width, Rectangle region)
        {
            float min = 255, max = 0;
            for (int y = region.Top; y < region.Bottom; y++)
            {
                for (int x = region.Left; x < region.Right; x++)
                {
                    min = Math.Min(min, gray[y * width + x]);
                    max = Math.Max(max, gray[y * width + x]);
                }
            }
            float threshold = (min + max) / 2;
            int rw = region.Width, rh = region.Height;
            var seen = new bool[rw * rh];
            int marks = 0;
            var stack = new Stack<int>();
            for (int start = 0; start < seen.Length; start++)
            {
                if (seen[start] || !Dark(gray, width, region, start, threshold))
                {
                    continue;
                }
                int top = rh, bottom = 0;
                seen[start] = true;
                stack.Push(start);
                while (stack.Count > 0)
                {
                    int i = stack.Pop(), x = i % rw, y = i / rw;
                    top = Math.Min(top, y);
                    bottom = Math.Max(bottom, y);
                    foreach (int n in new[] { x > 0 ? i - 1 : -1, x < rw - 1 ? i + 1 : -1, y > 0 ? i - rw : -1, y < rh - 1 ? i + rw : -1 })
                    {
                        if (n >= 0 && !seen[n] && Dark(gray, width, region, n, threshold))
                        {
                            seen[n] = true;
                            stack.Push(n);
                        }
                    }
                }
                int height = bottom - top + 1;
                if (height * 3 >= rh && height * 10 <= rh * 9)
                {
                    marks++;
                }
            }
            return new string('?', marks);
        }

        private static bool Dark(float[] gray, int width, Rectangle region, int i, float threshold)
        {
            int rw = region.Width;
            return gray[(region.Top + i / rw) * width + region.Left + i % rw] < threshold;
        }
    }
}
