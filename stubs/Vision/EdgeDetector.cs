// Stands in for the outside vision library's Canny edge detector, which can't be had.
using System;
using System.Drawing;

namespace Ozeki.Vision
{
    /// <summary>
    /// Canny edge detector.
    /// </summary>
    public class EdgeDetector
    {
        /// <summary>Gradient above which an edge starts.</summary>
        public double CannyThreshold { get; set; } = 100;

        /// <summary>Gradient above which an edge goes on from a neighbouring edge pixel.</summary>
        public double CannyThresholdLinking { get; set; } = 50;

        /// <summary>True colours each edge by its direction; false draws white edges.</summary>
        public bool Colorized { get; set; }

        /// <summary>Number of edge pixels the last run found.</summary>
        public int EdgeCount { get; private set; }

        /// <summary>What the last run found, in a line of text.</summary>
        public string Summary { get; private set; } = "";

        /// <summary>
        /// Finds the edges and returns them on black.
        /// </summary>
        public Bitmap Process(Bitmap image)
        {
            var map = ImageOps.Canny(image, CannyThreshold, CannyThresholdLinking);
            var pixels = new int[map.Width * map.Height];
            for (int i = 0; i < pixels.Length; i++)
            {
                if (!map.Edge[i])
                {
                    pixels[i] = Color.Black.ToArgb();
                }
                else if (Colorized)
                {
                    double angle = Math.Atan2(map.Gy[i], map.Gx[i]) * 180 / Math.PI + 180;
                    pixels[i] = Hue(angle);
                }
                else
                {
                    pixels[i] = Color.White.ToArgb();
                }
            }
            EdgeCount = map.EdgeCount;
            Summary = $"Edges: {EdgeCount} pixels";
            return ImageOps.FromPixels(pixels, map.Width, map.Height);
        }

        private static int Hue(double degrees)
        {
            double x = 1 - Math.Abs(degrees / 60 % 2 - 1);
            double r = 0, g = 0, b = 0;
            switch ((int)(degrees / 60) % 6)
            {
                case 0: r = 1; g = x; break;
                case 1: r = x; g = 1; break;
                case 2: g = 1; b = x; break;
                case 3: g = x; b = 1; break;
                case 4: r = x; b = 1; break;
                default: r = 1; b = x; break;
            }
            return Color.FromArgb((int)(r * 255), (int)(g * 255), (int)(b * 255)).ToArgb();
        }
    }
}
