using System;
using System.Drawing;
using System.Linq;
using Ozeki.Vision;
using Xunit;
using ZXing;

namespace ComputerVisionDemo.Tests
{
    /// <summary>
    /// The rules of the vision stand-in that the demo's jobs rest on.
    /// </summary>
    public class DetectorRuleTests
    {
        [Fact]
        public void Canny_KeepsAWeakEdgeOnlyWhereItJoinsAStrongOne()
        {
            // A step of 150 on the left half, 25 on the right half of one row, and a lone step of 25
            // lower down: L1 Sobel gives 600 and 100 against thresholds of 400 and 50.
            var picture = Scene.Draw(100, 100, g =>
            {
                g.Clear(Color.Black);
                g.FillRectangle(new SolidBrush(Color.FromArgb(150, 150, 150)), 0, 0, 50, 30);
                g.FillRectangle(new SolidBrush(Color.FromArgb(25, 25, 25)), 50, 0, 50, 30);
                g.FillRectangle(new SolidBrush(Color.FromArgb(25, 25, 25)), 0, 70, 100, 30);
            });
            var map = ImageOps.Canny(picture, 400, 50);
            Assert.True(map.Edge[29 * 100 + 20] && map.Edge[29 * 100 + 80]);
            Assert.DoesNotContain(Enumerable.Range(0, 100), x => map.Edge[69 * 100 + x]);
        }

        [Fact]
        public void Lines_LieOnTheRectangleSides_AndShortSegmentsAreLeftOut()
        {
            var picture = Scene.Draw(200, 160, g =>
            {
                g.FillRectangle(Brushes.White, 40, 30, 100, 80);
                g.FillRectangle(Brushes.White, 160, 140, 20, 4);
            });
            var detector = new LineDetector();
            detector.Process(picture);
            Assert.Equal(4, detector.Lines.Count);
            var vertical = detector.Lines.Where(l => Math.Abs(l.Theta) < 0.02).Select(l => l.Rho).OrderBy(r => r);
            var horizontal = detector.Lines.Where(l => Math.Abs(l.Theta - Math.PI / 2) < 0.02).Select(l => l.Rho).OrderBy(r => r);
            Assert.Equal(new double[] { 39, 139 }, vertical);
            Assert.Equal(new double[] { 29, 109 }, horizontal);
        }

        [Fact]
        public void Circle_IsFoundWithItsCentreAndRadius_ButASquareIsNoCircle()
        {
            var picture = Scene.Draw(300, 160, g =>
            {
                g.FillEllipse(Brushes.White, 60, 40, 80, 80);
                g.FillRectangle(Brushes.White, 180, 40, 80, 80);
            });
            var detector = new CircleDetector();
            detector.Process(picture);
            var circle = Assert.Single(detector.Circles);
            // Canny marks the pixels before the left and top borders, and the last ones inside the
            // right and bottom borders, so the edge ring's middle is (99, 79).
            Assert.InRange(circle.Center.X, 98, 100);
            Assert.InRange(circle.Center.Y, 78, 80);
            Assert.InRange(circle.Radius, 39, 41);
        }

        [Fact]
        public void Corners_AreTheSquaresCorners_KeptApartByMinDistance()
        {
            var picture = Scene.Draw(120, 120, g => g.FillRectangle(Brushes.White, 30, 30, 60, 60));
            var detector = new CornerDetector();
            detector.Process(picture);
            Assert.Equal(4, detector.Corners.Count);
            foreach (var p in detector.Corners)
            {
                Assert.True(Math.Min(Math.Abs(p.X - 29.5), Math.Abs(p.X - 89.5)) < 1.5 && Math.Min(Math.Abs(p.Y - 29.5), Math.Abs(p.Y - 89.5)) < 1.5, p.ToString());
            }
            detector.MinDistance = 100;
            detector.Process(picture);
            Assert.Single(detector.Corners);
        }

        [Fact]
        public void CornerRefinement_MovesToTheSubPixelCorner_WithinItsWindow()
        {
            // A bright square from (40.3, 40.6) on, each pixel as bright as the share of it covered
            // (pixel i spans i - 0.5 to i + 0.5).
            var picture = new Bitmap(80, 80);
            for (int y = 0; y < 80; y++)
            {
                for (int x = 0; x < 80; x++)
                {
                    double cover = Clamp(x + 0.5 - 40.3) * Clamp(y + 0.5 - 40.6);
                    int v = (int)Math.Round(40 + 200 * cover);
                    picture.SetPixel(x, y, Color.FromArgb(v, v, v));
                }
            }
            var detector = new CornerDetector { MaxDetectedObjects = 1, SearchWindowSize = new Size(0, 0) };
            detector.Process(picture);
            var rough = Assert.Single(detector.Corners);
            Assert.Equal(Math.Round(rough.X), rough.X);
            detector.SearchWindowSize = new Size(5, 5);
            detector.Process(picture);
            var fine = Assert.Single(detector.Corners);
            Assert.True(Math.Abs(fine.X - 40.3) < 0.2 && Math.Abs(fine.Y - 40.6) < 0.2, fine + " from " + rough);
        }

        private static double Clamp(double v)
        {
            return Math.Max(0, Math.Min(1, v));
        }

        [Fact]
        public void Barcode_RotationReadsALinearCodeTurnedBy90Degrees()
        {
            // Turned by drawing (libgdiplus's RotateFlip crashes on this bitmap under Mono).
            var code = Scene.Draw(80, 240, g =>
            {
                g.TranslateTransform(80, 0);
                g.RotateTransform(90);
                g.DrawImage(Scene.Barcode("ROT-90", BarcodeFormat.CODE_128, 240, 80), 0, 0, 240, 80);
            });
            var detector = new BarcodeDetector();
            detector.Process(code);
            Assert.Null(detector.Text);
            detector.Rotation = true;
            var marked = detector.Process(code);
            Assert.Equal("ROT-90", detector.Text);
            // The found points are marked on the picture as given, at both ends of the code.
            var green = Enumerable.Range(0, 240).Where(y => marked.GetPixel(40, y).ToArgb() == Color.LimeGreen.ToArgb()).ToList();
            Assert.True(green.Count > 0 && green.Last() - green.First() > 120, string.Join(",", green));
            Assert.Equal("CODE_128", detector.Format);
        }

        [Fact]
        public void Plate_IsItsOutlinePadded_WithinTheRatios_AndApertureMustBe3To7()
        {
            var picture = Scene.Draw(320, 120, g => Scene.Plate(g, 60, 30, "XY9876"));
            var recogniser = new LicensePlateRecogniser { PlateLeftPadding = Size.Empty, PlateRightPadding = Size.Empty };
            recogniser.Process(picture);
            // The frame's inner border lies inside the outer one and is not a second plate.
            var outline = Assert.Single(recogniser.Plates).Region;
            Assert.True(Math.Abs(outline.X - 60) <= 1 && Math.Abs(outline.Width - 200) <= 2, outline.ToString());
            Assert.Equal("XY9876", recogniser.Plates[0].Text);

            recogniser.PlateLeftPadding = new Size(5, 1);
            recogniser.PlateRightPadding = new Size(3, 4);
            recogniser.ApertureSize = 5;
            recogniser.Process(picture);
            Assert.Equal(Rectangle.FromLTRB(outline.Left - 5, outline.Top - 1, outline.Right + 3, outline.Bottom + 4), recogniser.Plates[0].Region);

            recogniser.MaxWidthHeightRatio = 3;
            recogniser.Process(picture);
            Assert.Empty(recogniser.Plates);

            recogniser.ApertureSize = 4;
            Assert.Throws<ArgumentOutOfRangeException>(() => recogniser.Process(picture));
        }
    }
}
