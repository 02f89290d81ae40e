// Stands in for the outside vision library's barcode reader, which can't be had; the reading is
// done by the ZXing.Net package.
using System;
using System.Drawing;
using ZXing;
using ZXing.Common;

namespace Ozeki.Vision
{
    /// <summary>
    /// Reads a 1D or 2D barcode from a picture.
    /// </summary>
    public class BarcodeDetector
    {
        /// <summary>Also tries the picture turned by 90 degrees (ZXing's AutoRotate).</summary>
        public bool Rotation { get; set; }

        /// <summary>Also tries light bars on a dark ground (ZXing's TryInverted).</summary>
        public bool Invert { get; set; }

        /// <summary>Spends more time looking (ZXing's TryHarder).</summary>
        public bool DeeperAnalysis { get; set; }

        /// <summary>Takes the picture as black and white: one threshold for the whole picture
        /// (ZXing's global histogram binarizer) instead of a threshold per area.</summary>
        public bool Monochrome { get; set; }

        /// <summary>Text of the barcode the last run read, or null.</summary>
        public string Text { get; private set; }

        /// <summary>Kind of the barcode the last run read, or null.</summary>
        public string Format { get; private set; }

        /// <summary>What the last run found, in a line of text.</summary>
        public string Summary { get; private set; } = "";

        /// <summary>
        /// Reads the barcode and returns a copy of the picture with its found points marked.
        /// </summary>
        public Bitmap Process(Bitmap image)
        {
            Func<LuminanceSource, Binarizer> binarizer = null;
            if (Monochrome)
            {
                binarizer = source => new GlobalHistogramBinarizer(source);
            }
            var reader = new BarcodeReader(null, bitmap => new BitmapLuminanceSource(bitmap), binarizer)
            {
                AutoRotate = Rotation,
                TryInverted = Invert
            };
            reader.Options.TryHarder = DeeperAnalysis;
            var result = reader.Decode(image);
            Text = result?.Text;
            Format = result?.BarcodeFormat.ToString();
            Summary = result == null ? "Barcode: none found" : $"Barcode ({Format}): {Text}";
            var canvas = new Bitmap(image);
            if (result != null)
            {
                // AutoRotate reads the picture turned counter-clockwise by ORIENTATION degrees and
                // gives the points on the turned picture: turn them back.
                int turns = Rotation && result.ResultMetadata != null && result.ResultMetadata.TryGetValue(ResultMetadataType.ORIENTATION, out var o) ? (int)o / 90 : 0;
                using (var g = Graphics.FromImage(canvas))
                {
                    foreach (var p in result.ResultPoints)
                    {
                        float x = p.X, y = p.Y;
                        for (int t = turns; t > 0; t--)
                        {
                            float back = ((t - 1) % 2 == 0 ? image.Width : image.Height) - 1 - y;
                            y = x;
                            x = back;
                        }
                        g.FillEllipse(Brushes.LimeGreen, x - 4, y - 4, 8, 8);
                    }
                }
            }
            return canvas;
        }
    }
}
