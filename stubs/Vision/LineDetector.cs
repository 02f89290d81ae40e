// Stands in for the outside vision library's line detector (Canny edges, then a Hough transform),
// which can't be had.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Ozeki.Vision
{
    /// <summary>
    /// A straight line found by the Hough transform, clipped to the picture.
    /// </summary>
    public class HoughLine
    {
        /// <summary>Distance of the line from the top-left corner, in pixels.</summary>
        public double Rho;

        /// <summary>Angle of the line's normal, in radians (0 is a vertical line).</summary>
        public double Theta;

        /// <summary>Edge pixels on the line.</summary>
        public int Votes;

        /// <summary>Where the line enters and leaves the picture.</summary>
        public PointF P1, P2;
    }

    /// <summary>
    /// Finds straight lines on the Canny edges.
    /// </summary>
    public class LineDetector : CVProcesser
    {
        /// <summary>Gradient above which an edge starts.</summary>
        public double CannyThreshold { get; set; } = 100;

        /// <summary>Gradient above which an edge goes on.</summary>
        public double CannyThresholdLinking { get; set; } = 50;

        /// <summary>The lines the last run found, most votes first.</summary>
        public List<HoughLine> Lines { get; } = new List<HoughLine>();

        /// <summary>
        /// Finds the lines and draws them. A line needs as many edge pixels as a quarter of the
        /// picture's shorter side (at least 30).
        /// </summary>
        public Bitmap Process(Bitmap image)
        {
            var map = ImageOps.Canny(image, CannyThreshold, CannyThresholdLinking);
            int w = map.Width, h = map.Height, nTheta = 180;
            int diag = (int)Math.Ceiling(Math.Sqrt(w * w + h * h));
            int nRho = 2 * diag + 1;
            var cos = new double[nTheta];
            var sin = new double[nTheta];
            for (int t = 0; t < nTheta; t++)
            {
                cos[t] = Math.Cos(t * Math.PI / nTheta);
                sin[t] = Math.Sin(t * Math.PI / nTheta);
            }
            var acc = new int[nTheta * nRho];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    if (map.Edge[y * w + x])
                    {
                        for (int t = 0; t < nTheta; t++)
                        {
                            acc[t * nRho + (int)Math.Round(x * cos[t] + y * sin[t]) + diag]++;
                        }
                    }
                }
            }
            int threshold = Math.Max(30, Math.Min(w, h) / 4);
            Lines.Clear();
            for (int t = 0; t < nTheta; t++)
            {
                for (int r = 0; r < nRho; r++)
                {
                    int votes = acc[t * nRho + r];
                    if (votes >= threshold && IsPeak(acc, nTheta, nRho, t, r))
                    {
                        Lines.Add(Clip(r - diag, t * Math.PI / nTheta, votes, w, h));
                    }
                }
            }
            Lines.Sort((a, b) => b.Votes.CompareTo(a.Votes));
            var canvas = Canvas(image);
            using (var g = Graphics.FromImage(canvas))
            using (var pen = MakePen())
            {
                foreach (var line in Lines)
                {
                    g.DrawLine(pen, line.P1, line.P2);
                }
            }
            Summary = $"Lines: {Lines.Count}";
            return canvas;
        }

        // A peak has no neighbour within 2 steps of angle and distance with more votes (ties go
        // to the first). Past 180 degrees the angle comes round again with the distance negated.
        private static bool IsPeak(int[] acc, int nTheta, int nRho, int t, int r)
        {
            int votes = acc[t * nRho + r];
            for (int dt = -2; dt <= 2; dt++)
            {
                for (int dr = -2; dr <= 2; dr++)
                {
                    int nt = t + dt, nr = r + dr;
                    if (nt < 0 || nt >= nTheta)
                    {
                        nt = (nt + nTheta) % nTheta;
                        nr = nRho - 1 - nr;
                    }
                    if ((dt == 0 && dr == 0) || nr < 0 || nr >= nRho)
                    {
                        continue;
                    }
                    int other = acc[nt * nRho + nr];
                    if (other > votes || (other == votes && (dt < 0 || (dt == 0 && dr < 0))))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private static HoughLine Clip(double rho, double theta, int votes, int w, int h)
        {
            double c = Math.Cos(theta), s = Math.Sin(theta);
            var line = new HoughLine { Rho = rho, Theta = theta, Votes = votes };
            if (Math.Abs(s) > Math.Abs(c))
            {
                // Mostly horizontal: x runs across the picture.
                line.P1 = new PointF(0, (float)(rho / s));
                line.P2 = new PointF(w - 1, (float)((rho - (w - 1) * c) / s));
            }
            else
            {
                line.P1 = new PointF((float)(rho / c), 0);
                line.P2 = new PointF((float)((rho - (h - 1) * s) / c), h - 1);
            }
            return line;
        }
    }
}
