using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ComputerVisionDemo;
using ComputerVisionDemo.SettingsWindows;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ComputerVisionDemo.Tests
{
    /// <summary>
    /// Synthetic pictures and ways to reach the windows' controls as a user would.
    /// </summary>
    internal static class Scene
    {
        /// <summary>
        /// Every scene starts on dark grey rather than black, so a pure black pixel in a result
        /// means the picture itself was not drawn under it.
        /// </summary>
        public static Bitmap Draw(int w, int h, Action<Graphics> draw)
        {
            var bitmap = new Bitmap(w, h);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.FromArgb(60, 60, 60));
                draw(g);
            }
            return bitmap;
        }

        /// <summary>A white plate with a black frame and <paramref name="text"/> on it.</summary>
        public static void Plate(Graphics g, int x, int y, string text)
        {
            // The 4-pixel black frame gives the plate a 200x50 outline, so its area is 10000.
            g.FillRectangle(Brushes.Black, x, y, 200, 50);
            g.FillRectangle(Brushes.White, x + 4, y + 4, 192, 42);
            using (var font = new Font(FontFamily.GenericSansSerif, 28, FontStyle.Bold, GraphicsUnit.Pixel))
            {
                g.DrawString(text, font, Brushes.Black, new RectangleF(x + 4, y + 4, 192, 42), new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center });
            }
        }

        public static Bitmap Barcode(string text, BarcodeFormat format, int w, int h, bool inverted = false)
        {
            // The margin of 4 leaves a quiet zone around the code.
            var writer = new BarcodeWriter { Format = format, Options = new EncodingOptions { Width = w, Height = h, Margin = 4 } };
            if (inverted)
            {
                // Swapping the colours gives light bars on a dark ground, which the reader misses
                // unless inverting is on.
                writer.Renderer = new BitmapRenderer { Foreground = Color.White, Background = Color.Black };
            }
            return writer.Write(text);
        }

        /// <summary>A rectangle, a circle, a QR code and a plate.</summary>
        public static Bitmap Everything()
        {
            // Layout: rectangle 20..120 x 20..100, circle centred at x = 165 + 70/2 = 200, QR code
            // at 300..460 x 10..170, plate at 60..260 x 200..250; all fit in 480x300.
            return Draw(480, 300, g =>
            {
                g.FillRectangle(Brushes.White, 20, 20, 100, 80);
                g.FillEllipse(Brushes.Gold, 165, 25, 70, 70);
                using (var qr = Barcode("hello", BarcodeFormat.QR_CODE, 160, 160))
                {
                    g.DrawImage(qr, 300, 10, 160, 160);
                }
                Plate(g, 60, 200, "ABC123");
            });
        }

        public static string Save(Bitmap bitmap)
        {
            // A fresh name per call keeps pictures from different tests apart.
            string path = Path.Combine(Path.GetTempPath(), "cvd-" + Guid.NewGuid().ToString("N") + ".png");
            bitmap.Save(path, ImageFormat.Png);
            return path;
        }

        public static MainForm Open(Bitmap picture)
        {
            string path = Save(picture);
            var main = new MainForm(path);
            // The file is gone before Show, so the tests need MainForm to read the picture in its
            // constructor and keep no handle on it, since File.Delete throws on a locked file on
            // Windows.
            File.Delete(path);
            main.Show();
            return main;
        }

        public static T Find<T>(Control root, string name) where T : Control
        {
            // Searches all descendants, and Single throws unless exactly one control has that
            // name.
            return (T)root.Controls.Find(name, true).Single();
        }

        public static ToolStripItem Item(MainForm main, string name)
        {
            var items = main.MainMenuStrip.Items;
            // Top-level items are tried first, then the settings submenu; a name found in neither
            // gives null.
            return items[name] ?? ((ToolStripMenuItem)items["mi_settings"]).DropDownItems[name];
        }

        public static string Status(MainForm main)
        {
            return Find<StatusStrip>(main, "statusStrip").Items["lbl_status"].Text;
        }

        public static Image Shown(MainForm main)
        {
            return Find<PictureBox>(main, "pictureBox").Image;
        }

        /// <summary>Chooses the detector (which runs it) and runs it again from the menu.</summary>
        public static string Run(MainForm main, int detector)
        {
            ((ToolStripComboBox)Item(main, "cb_detector")).SelectedIndex = detector;
            Item(main, "mi_run").PerformClick();
            return Status(main);
        }

        public static T OpenDialog<T>(MainForm main, string menuItem) where T : Form
        {
            Item(main, menuItem).PerformClick();
            // Exactly one owned dialog of that type must exist, so opening the same dialog twice
            // fails here.
            var dialog = main.OwnedForms.OfType<T>().Single();
            Assert.Same(main, dialog.Owner);
            return dialog;
        }

        public static void Type(Form dialog, string box, string text)
        {
            Find<TextBox>(dialog, box).Text = text;
        }

        public static void Click(Form dialog, string button)
        {
            Find<Button>(dialog, button).PerformClick();
        }
    }

    /// <summary>
    /// The demo's jobs, driven through the main window and the settings dialogs.
    /// </summary>
    public class DemoJobTests
    {
        [Fact]
        public void MainWindow_OpensWithThePicture_OrEmpty()
        {
            using (var picture = Scene.Everything())
            using (var main = Scene.Open(picture))
            {
                Assert.Equal(picture.Size, Scene.Shown(main).Size);
                Assert.Contains("480 x 300", Scene.Status(main));
            }
            // An empty path shows no picture, and a missing file is reported on the status bar
            // rather than thrown.
            using (var empty = new MainForm(""))
            using (var missing = new MainForm("/no/such/picture.png"))
            {
                empty.Show();
                Assert.Null(Scene.Shown(empty));
                Assert.StartsWith("Open a picture first", Scene.Run(empty, 0));
                Assert.Equal("File not found: /no/such/picture.png", Scene.Status(missing));
            }
        }

        [Fact]
        public void EachDetector_RunsOnThePicture_AndShowsItsResult()
        {
            using (var main = Scene.Open(Scene.Everything()))
            {
                var before = Scene.Shown(main);
                // At least one edge pixel, written without a leading zero.
                Assert.Matches(@"^Edges: [1-9]\d* pixels$", Scene.Run(main, 0));
                Assert.NotSame(before, Scene.Shown(main));
                Scene.Run(main, 1);
                Assert.True(main.LineDetector.Lines.Count >= 4, Scene.Status(main));
                Assert.Equal("Circles: 1", Scene.Run(main, 2));
                // The circle is drawn at x 165 with width 70, so its centre is at 200.
                Assert.InRange(main.CircleDetector.Circles[0].Center.X, 198, 202);
                // The QR code alone has more corners than the 50 kept.
                Assert.Equal("Corners: 50", Scene.Run(main, 3));
                Assert.Equal("Barcode (QR_CODE): hello", Scene.Run(main, 4));
                Assert.Equal("Plates: 1 [ABC123]", Scene.Run(main, 5));
            }
        }

        [Fact]
        public void EdgeSettings_ShowValues_SetThem_AndCancelCloses()
        {
            using (var main = Scene.Open(Scene.Everything()))
            {
                var dialog = Scene.OpenDialog<EdgeDetectionSettings>(main, "mi_EdgeSettings");
                Assert.Equal("100", Scene.Find<TextBox>(dialog, "tb_EdgeThresh1").Text);
                Scene.Find<CheckBox>(dialog, "chk_EdgeColorized").Checked = true;
                Scene.Click(dialog, "btn_edgeSet");
                Scene.Run(main, 0);
                // The white rectangle's left edge, coloured by its direction instead of white.
                var edge = ((Bitmap)Scene.Shown(main)).GetPixel(19, 60).ToArgb();
                Assert.True(edge != Color.White.ToArgb() && edge != Color.Black.ToArgb());
                // A first threshold this high leaves no edges; an unparsable second one is stored
                // as 0, not rejected.
                Scene.Type(dialog, "tb_EdgeThresh1", "100000");
                Scene.Type(dialog, "tb_EdgeThresh2", "not a number");
                Scene.Click(dialog, "btn_edgeSet");
                Assert.Equal(0, main.EdgeDetector.CannyThresholdLinking);
                Assert.Equal("Edges: 0 pixels", Scene.Run(main, 0));
                Scene.Click(dialog, "btn_CancelSettings");
                // Cancel may either dispose or hide the dialog.
                Assert.True(dialog.IsDisposed || !dialog.Visible);
            }
        }

        [Fact]
        public void LineSettings_SetThresholds_AndShowImageAppliesAtOnce()
        {
            using (var main = Scene.Open(Scene.Everything()))
            {
                var dialog = Scene.OpenDialog<LineDetectionSettings>(main, "mi_LineSettings");
                Assert.Equal("255", Scene.Find<TextBox>(dialog, "tb_LineRed").Text);
                Scene.Find<CheckBox>(dialog, "chk_LineShowImage").Checked = false;
                // The Show image box applies when ticked, without pressing Set.
                Assert.False(main.LineDetector.ShowImage);
                Scene.Type(dialog, "tb_LineThresh1", "100000");
                Scene.Type(dialog, "tb_LineThresh2", "100000");
                Scene.Type(dialog, "tb_LineBlue", "255");
                Scene.Click(dialog, "btn_LineSet");
                // Red keeps the 255 the dialog showed, and green keeps 0 because its box was left
                // untouched, while blue was set to 255.
                Assert.Equal(Color.FromArgb(255, 0, 255), main.LineDetector.DrawColor);
                Assert.Equal("Lines: 0", Scene.Run(main, 1));
                // Without the picture under them, the result is all black.
                Assert.Equal(Color.Black.ToArgb(), ((Bitmap)Scene.Shown(main)).GetPixel(70, 60).ToArgb());
            }
        }

        [Fact]
        public void CircleSettings_RaisingTheAccumulatorThreshold_LosesTheCircle()
        {
            using (var main = Scene.Open(Scene.Everything()))
            {
                Assert.Equal("Circles: 1", Scene.Run(main, 2));
                var dialog = Scene.OpenDialog<CircleDetectionSettings>(main, "mi_CircleSettings");
                Assert.Equal("60", Scene.Find<TextBox>(dialog, "tb_CircleThresh2").Text);
                Scene.Type(dialog, "tb_CircleThresh2", "100000");
                Scene.Type(dialog, "tb_CircleThickness", "");
                Scene.Click(dialog, "btn_CircleSet");
                // An empty thickness box is stored as 0.
                Assert.Equal(0, main.CircleDetector.DrawThickness);
                Assert.Equal("Circles: 0", Scene.Run(main, 2));
            }
        }

        [Fact]
        public void CornerSettings_MaxDetectedObjects_LimitsTheNextRun()
        {
            using (var main = Scene.Open(Scene.Everything()))
            {
                var dialog = Scene.OpenDialog<CornerDetectionSettings>(main, "mi_CornerSettings");
                Assert.Equal("3", Scene.Find<TextBox>(dialog, "tb_CornerBlockSize").Text);
                Scene.Type(dialog, "tb_CornerMaxObjects", "2");
                Scene.Type(dialog, "tb_CornerWinX", "3");
                Scene.Click(dialog, "btn_CornerSet");
                // Only the X size was changed; the height of 5 is kept.
                Assert.Equal(new Size(3, 5), main.CornerDetector.SearchWindowSize);
                Assert.Equal("Corners: 2", Scene.Run(main, 3));
            }
        }

        [Fact]
        public void BarcodeSettings_InvertBox_LetsTheNextRunReadLightBarsOnDark()
        {
            using (var main = Scene.Open(Scene.Barcode("inverted", BarcodeFormat.QR_CODE, 200, 200, true)))
            {
                Assert.Equal("Barcode: none found", Scene.Run(main, 4));
                var dialog = Scene.OpenDialog<BarcodeDetectionSettings>(main, "mi_BarcodeSettings");
                Scene.Find<CheckBox>(dialog, "chk_Invert").Checked = true;
                Assert.True(main.BarcodeDetector.Invert);
                Assert.Equal("Barcode (QR_CODE): inverted", Scene.Run(main, 4));
            }
        }

        [Fact]
        public void LicensePlateSettings_SetAreasAndAddScheme_ChangeWhatIsKept()
        {
            using (var main = Scene.Open(Scene.Everything()))
            {
                var dialog = Scene.OpenDialog<LicensePlateDetectionSettings>(main, "mi_LicensePlateSettings");
                Assert.Equal("1000", Scene.Find<TextBox>(dialog, "lic_minAreaBox").Text);
                // The plate's outline covers 200 x 50 = 10000, below this minimum, so it is
                // dropped.
                Scene.Type(dialog, "lic_minAreaBox", "20000");
                Scene.Click(dialog, "btn_LicenseSet");
                Assert.Equal("Plates: 0", Scene.Run(main, 5));
                Scene.Type(dialog, "lic_minAreaBox", "1000");
                Scene.Click(dialog, "btn_LicenseSet");
                // Digits first: ABC123 does not match, so no plate is kept.
                Scene.Type(dialog, "lic_regexBox", @"^[0-9]{3}[A-Z]{3}$");
                Scene.Click(dialog, "btn_addRegex");
                Assert.Equal("Plates: 0", Scene.Run(main, 5));
                // Schemes accumulate; ABC123 matches this second one and is kept again.
                Scene.Type(dialog, "lic_regexBox", @"^[A-Z]{3}[0-9]{3}$");
                Scene.Click(dialog, "btn_addRegex");
                Assert.Equal("Plates: 1 [ABC123]", Scene.Run(main, 5));
            }
        }
    }
}
