// Stands in for the OCR that read a plate's characters in the outside vision library. It hands the
// plate region on to Debian's Tesseract (libtesseract5 with its English data, tesseract-ocr-eng)
// through Tesseract's C API (libtesseract.so.5), read as one line of capital letters and digits.
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Ozeki.Vision
{
    /// <summary>
    /// Reads a plate's characters with Tesseract.
    /// </summary>
    public static class PlateCharacterReader
    {
        private const string Tesseract = "libtesseract.so.5";
        private const int SingleLine = 7;

        [DllImport(Tesseract)] private static extern IntPtr TessBaseAPICreate();
        [DllImport(Tesseract)] private static extern void TessBaseAPIDelete(IntPtr handle);
        [DllImport(Tesseract)] private static extern int TessBaseAPIInit3(IntPtr handle, string dataPath, string language);
        [DllImport(Tesseract)] private static extern int TessBaseAPISetVariable(IntPtr handle, string name, string value);
        [DllImport(Tesseract)] private static extern void TessBaseAPISetPageSegMode(IntPtr handle, int mode);
        [DllImport(Tesseract)] private static extern void TessBaseAPISetImage(IntPtr handle, byte[] imageData, int width, int height, int bytesPerPixel, int bytesPerLine);
        [DllImport(Tesseract)] private static extern void TessBaseAPISetSourceResolution(IntPtr handle, int ppi);
        [DllImport(Tesseract)] private static extern IntPtr TessBaseAPIGetUTF8Text(IntPtr handle);
        [DllImport(Tesseract)] private static extern void TessDeleteText(IntPtr text);

        /// <summary>
        /// The characters Tesseract reads in the region of the grey picture (capital letters and
        /// digits, blanks left out).
        /// </summary>
        public static string Read(float[] gray, int width, Rectangle region)
        {
            var pixels = new byte[region.Width * region.Height];
            for (int y = 0; y < region.Height; y++)
            {
                for (int x = 0; x < region.Width; x++)
                {
                    pixels[y * region.Width + x] = (byte)Math.Min(255, Math.Max(0, gray[(region.Top + y) * width + region.Left + x]));
                }
            }
            IntPtr api = TessBaseAPICreate();
            try
            {
                if (TessBaseAPIInit3(api, null, "eng") != 0)
                {
                    throw new InvalidOperationException("Tesseract has no English data (tesseract-ocr-eng).");
                }
                TessBaseAPISetVariable(api, "tessedit_char_whitelist", "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789");
                TessBaseAPISetPageSegMode(api, SingleLine);
                TessBaseAPISetImage(api, pixels, region.Width, region.Height, 1, region.Width);
                TessBaseAPISetSourceResolution(api, 300);
                IntPtr text = TessBaseAPIGetUTF8Text(api);
                string read = Marshal.PtrToStringAnsi(text) ?? "";
                TessDeleteText(text);
                return string.Concat(read.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            }
            finally
            {
                TessBaseAPIDelete(api);
            }
        }
    }
}
