// Stands in for the outside vision library's corner detector (Shi-Tomasi "good features to track"
// with sub-pixel refinement), which can't be had.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Ozeki.Vision
{
    /// <summary>
    /// Finds corners where the smaller eigenvalue of the gradients' structure tensor is large, and
    /// refines each to sub-pixel accuracy.
    /// </summary>
    public class CornerDetector : CVProcesser
    {
        /// <summary>Most corners kept (0 or less keeps all).</summary>
        public int MaxDetectedObjects { get; set; } = 50;

        /// <summary>A corner's strength must exceed this share of the strongest corner's.</summary>
        public double QualityLevel { get; set; } = 0.05;

        /// <summary>Least distance between two kept corners, in pixels.</summary>
        public double MinDistance { get; set; } = 10;

        /// <summary>Side of the square over which the gradients are summed.</summary>
        public int BlockSize { get; set; } = 3;

        /// <summary>Half the width and height of the refinement window.</summary>
        public Size SearchWindowSize { get; set; } = new Size(5, 5);

        /// <summary>Half size of the middle of the window left out of the refinement (negative: none).</summary>
        public Size ZeroZoneSize { get; set; } = new Size(-1, -1);

        /// <summary>Most refinement steps.</summary>
        public int MaxIteration { get; set; } = 20;

        /// <summary>Refinement stops once a step moves the corner less than this.</summary>
        public double Epsilon { get; set; } = 0.03;

        /// <summary>The corners the last run found, strongest first.</summary>
        public List<PointF> Corners { get; } = new List<PointF>();

        /// <summary>
        /// Finds the corners and draws a small circle at each.
        /// </summary>
        public Bitmap Process(Bitmap image)
        {
            int w = image.Width, h = image.Height;
            var gray = ImageOps.ToGray(image);
            ImageOps.Sobel(gray, w, h, 3, out var gx, out var gy);
            var strength = new float[w * h];
            int half = Math.Max(1, BlockSize) / 2;
            float best = 0;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    double a = 0, b = 0, c = 0;
                    for (int yy = Math.Max(0, y - half); yy <= Math.Min(h - 1, y + half); yy++)
                    {
                        for (int xx = Math.Max(0, x - half); xx <= Math.Min(w - 1, x + half); xx++)
                        {
                            int j = yy * w + xx;
                            a += gx[j] * gx[j];
                            b += gx[j] * gy[j];
                            c += gy[j] * gy[j];
                        }
                    }
                    float min = (float)((a + c - Math.Sqrt((a - c) * (a - c) + 4 * b * b)) / 2);
                    strength[y * w + x] = min;
                    best = Math.Max(best, min);
                }
            }
            var found = new List<int>();
            double threshold = QualityLevel * best;
            for (int y = 1; y < h - 1; y++)
            {
                for (int x = 1; x < w - 1; x++)
                {
                    int i = y * w + x;
                    if (strength[i] > threshold && IsLocalMax(strength, w, i))
                    {
                        found.Add(i);
                    }
                }
            }
            found.Sort((p, q) => strength[q].CompareTo(strength[p]));
            Corners.Clear();
            foreach (int i in found)
            {
                var p = new PointF(i % w, i / w);
                if (MaxDetectedObjects > 0 && Corners.Count >= MaxDetectedObjects)
                {
                    break;
                }
                if (!Corners.Exists(q => (q.X - p.X) * (q.X - p.X) + (q.Y - p.Y) * (q.Y - p.Y) < MinDistance * MinDistance))
                {
                    Corners.Add(p);
                }
            }
            for (int k = 0; k < Corners.Count; k++)
            {
                Corners[k] = Refine(gray, w, h, Corners[k]);
            }
            var canvas = Canvas(image);
            using (var g = Graphics.FromImage(canvas))
            using (var pen = MakePen())
            {
                foreach (var p in Corners)
                {
                    g.DrawEllipse(pen, p.X - 3, p.Y - 3, 6, 6);
                }
            }
            Summary = $"Corners: {Corners.Count}";
            return canvas;
        }

        private static bool IsLocalMax(float[] s, int w, int i)
        {
            for (int dy = -1; dy <= 1; dy++)
            {
                for (int dx = -1; dx <= 1; dx++)
                {
                    if (s[i + dy * w + dx] > s[i])
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Moves the corner to the point where the window's gradients are orthogonal to the
        /// vectors from it, step by step, until a step is shorter than Epsilon or MaxIteration
        /// steps are done. A corner that wanders out of the window keeps its first place.
        /// </summary>
        private PointF Refine(float[] gray, int w, int h, PointF start)
        {
            int ww = SearchWindowSize.Width, wh = SearchWindowSize.Height;
            if (ww <= 0 || wh <= 0)
            {
                return start;
            }
            var p = start;
            double eps = Epsilon * Epsilon;
            int iter = 0;
            double err;
            do
            {
                double a = 0, b = 0, c = 0, bb1 = 0, bb2 = 0;
                for (int py = -wh; py <= wh; py++)
                {
                    for (int px = -ww; px <= ww; px++)
                    {
                        if (Math.Abs(px) <= ZeroZoneSize.Width && Math.Abs(py) <= ZeroZoneSize.Height)
                        {
                            continue;
                        }
                        double m = Math.Exp(-(double)px * px / (ww * ww)) * Math.Exp(-(double)py * py / (wh * wh));
                        float x = p.X + px, y = p.Y + py;
                        double tgx = Sample(gray, w, h, x + 1, y) - Sample(gray, w, h, x - 1, y);
                        double tgy = Sample(gray, w, h, x, y + 1) - Sample(gray, w, h, x, y - 1);
                        double gxx = tgx * tgx * m, gxy = tgx * tgy * m, gyy = tgy * tgy * m;
                        a += gxx;
                        b += gxy;
                        c += gyy;
                        bb1 += gxx * px + gxy * py;
                        bb2 += gxy * px + gyy * py;
                    }
                }
                double det = a * c - b * b;
                if (Math.Abs(det) <= 1e-12)
                {
                    break;
                }
                var next = new PointF((float)(p.X + (c * bb1 - b * bb2) / det), (float)(p.Y + (a * bb2 - b * bb1) / det));
                err = (next.X - p.X) * (next.X - p.X) + (next.Y - p.Y) * (next.Y - p.Y);
                p = next;
                if (p.X < 0 || p.X >= w || p.Y < 0 || p.Y >= h)
                {
                    break;
                }
            }
            while (++iter < MaxIteration && err > eps);
            return Math.Abs(p.X - start.X) > ww || Math.Abs(p.Y - start.Y) > wh ? start : p;
        }

        // Bilinear sample; outside the picture the border pixel repeats.
        private static double Sample(float[] gray, int w, int h, float x, float y)
        {
            x = Math.Max(0, Math.Min(w - 1.001f, x));
            y = Math.Max(0, Math.Min(h - 1.001f, y));
            int x0 = (int)x, y0 = (int)y;
            float fx = x - x0, fy = y - y0;
            int i = y0 * w + x0;
            return (gray[i] * (1 - fx) + gray[i + 1] * fx) * (1 - fy) + (gray[i + w] * (1 - fx) + gray[i + w + 1] * fx) * fy;
        }
    }
}
