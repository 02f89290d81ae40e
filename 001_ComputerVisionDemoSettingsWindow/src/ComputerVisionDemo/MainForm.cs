/*
 * Shows the demo's main window: it loads a picture into a private original, runs whichever of six
 * detectors the combo box selects on that original, and shows the returned image in a zoomed
 * picture box with a line of status text. The original is kept apart from what is on screen, so
 * each run gets the loaded picture and not the previous result. ShowImage disposes each image it
 * replaces, except the original and the image being shown. The detectors are created once with the
 * form, and the settings dialogs are given the form. The constructor must run InitializeComponent
 * before OpenImage, because OpenImage writes to the status label.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ComputerVisionDemo.SettingsWindows;
using Ozeki.Vision;

namespace ComputerVisionDemo
{
    /// <summary>
    /// Main window: shows a picture, runs the chosen detector on it and shows the result, and opens
    /// the detectors' settings dialogs. The detectors live as long as the window, so what a dialog
    /// sets is used by the next run.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// The loaded original that every run starts from; it stays null until a file loads, and
        /// RunDetector checks for that.
        /// </summary>
        private Bitmap _picture;
        private MenuStrip menuStrip;
        private ToolStripMenuItem mi_file;
        private ToolStripMenuItem mi_open;
        private ToolStripMenuItem mi_exit;
        private ToolStripComboBox cb_detector;
        private ToolStripMenuItem mi_run;
        private ToolStripMenuItem mi_settings;
        private PictureBox pictureBox;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel lbl_status;

        /// <summary>
        /// Opens the window with the picture at <paramref name="fileToRead"/>, or empty when it is "".
        /// </summary>
        public MainForm(string fileToRead)
        {
            InitializeComponent();
            // A null path is not caught here, but it still goes safely through OpenImage:
            // File.Exists(null) is false, so the status bar reports the file as not found.
            if (fileToRead != "")
            {
                OpenImage(fileToRead);
            }
        }

        /// <summary>Canny edge detector.</summary>
        public EdgeDetector EdgeDetector { get; } = new EdgeDetector();

        /// <summary>Hough line detector.</summary>
        public LineDetector LineDetector { get; } = new LineDetector();

        /// <summary>Hough circle detector.</summary>
        public CircleDetector CircleDetector { get; } = new CircleDetector();

        /// <summary>Shi-Tomasi corner detector.</summary>
        public CornerDetector CornerDetector { get; } = new CornerDetector();

        /// <summary>Barcode reader.</summary>
        public BarcodeDetector BarcodeDetector { get; } = new BarcodeDetector();

        /// <summary>Licence plate finder.</summary>
        public LicensePlateRecogniser LicensePlateRecogniser { get; } = new LicensePlateRecogniser();

        /// <summary>
        /// Loads a picture and shows it; a missing or unreadable file leaves the window as it was
        /// and says so in the status bar.
        /// </summary>
        public void OpenImage(string path)
        {
            if (!File.Exists(path))
            {
                lbl_status.Text = "File not found: " + path;
                return;
            }
            try
            {
                // A copy, so that the file is not held open.
                using (var image = Image.FromFile(path))
                {
                    _picture = new Bitmap(image);
                }
            }
            catch (Exception ex) when (ex is ArgumentException || ex is OutOfMemoryException)
            {
                lbl_status.Text = "Not a picture: " + path;
                return;
            }
            // _picture is already the new bitmap at this point, so if the previous original is
            // still on screen, ShowImage sees that it is no longer _picture and disposes it.
            ShowImage(_picture);
            Text = "Computer Vision Demo - " + Path.GetFileName(path);
            lbl_status.Text = $"{Path.GetFileName(path)}: {_picture.Width} x {_picture.Height}";
        }

        /// <summary>
        /// Runs the chosen detector on the picture and shows its result.
        /// </summary>
        private void RunDetector()
        {
            if (_picture == null)
            {
                lbl_status.Text = "Open a picture first (File > Open).";
                return;
            }
            try
            {
                // The cases follow the order of the combo box items. For example, choosing
                // "Barcode", the fifth item, gives index 4. The list allows no free text and
                // starts at 0, so default is only reached at index 5, "License plate".
                switch (cb_detector.SelectedIndex)
                {
                    case 0:
                        ShowImage(EdgeDetector.Process(_picture));
                        lbl_status.Text = EdgeDetector.Summary;
                        break;
                    case 1:
                        ShowImage(LineDetector.Process(_picture));
                        lbl_status.Text = LineDetector.Summary;
                        break;
                    case 2:
                        ShowImage(CircleDetector.Process(_picture));
                        lbl_status.Text = CircleDetector.Summary;
                        break;
                    case 3:
                        ShowImage(CornerDetector.Process(_picture));
                        lbl_status.Text = CornerDetector.Summary;
                        break;
                    case 4:
                        ShowImage(BarcodeDetector.Process(_picture));
                        lbl_status.Text = BarcodeDetector.Summary;
                        break;
                    default:
                        ShowImage(LicensePlateRecogniser.Process(_picture));
                        lbl_status.Text = LicensePlateRecogniser.Summary;
                        break;
                }
            }
            catch (ArgumentException ex)
            {
                // A setting the detector can't work with, such as an aperture size of 4.
                lbl_status.Text = cb_detector.Text + ": " + ex.Message;
            }
        }

        private void ShowImage(Bitmap image)
        {
            var old = pictureBox.Image;
            pictureBox.Image = image;
            // The picture box owns only result images. The original is skipped so the next run can
            // still use it, and the new image is skipped in case the same bitmap is shown again.
            if (old != null && old != _picture && old != image)
            {
                old.Dispose();
            }
        }

        private void mi_open_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Filter = "Pictures|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff|All files|*.*";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    OpenImage(dialog.FileName);
                }
            }
        }

        private void mi_exit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void mi_run_Click(object sender, EventArgs e)
        {
            RunDetector();
        }

        /// <summary>
        /// Re-running only when a picture is loaded keeps a change of detector from replacing the
        /// status text with the "Open a picture first" hint.
        /// </summary>
        private void cb_detector_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_picture != null)
            {
                RunDetector();
            }
        }

        private void mi_settings_Click(object sender, EventArgs e)
        {
            Form dialog;
            // Each case must match a Name given in InitializeComponent. The last item,
            // "mi_LicensePlateSettings", and any other name fall to the default case.
            switch (((ToolStripItem)sender).Name)
            {
                case "mi_EdgeSettings":
                    dialog = new EdgeDetectionSettings(this);
                    break;
                case "mi_LineSettings":
                    dialog = new LineDetectionSettings(this);
                    break;
                case "mi_CircleSettings":
                    dialog = new CircleDetectionSettings(this);
                    break;
                case "mi_CornerSettings":
                    dialog = new CornerDetectionSettings(this);
                    break;
                case "mi_BarcodeSettings":
                    dialog = new BarcodeDetectionSettings(this);
                    break;
                default:
                    dialog = new LicensePlateDetectionSettings(this);
                    break;
            }
            // Not modal: the user can change a value, Set it and run again with the dialog open.
            dialog.Show(this);
        }

        /// <summary>
        /// A null handler, used for the File and Settings parents, is allowed, because adding null
        /// to an event does nothing.
        /// </summary>
        private ToolStripMenuItem MenuItem(string name, string text, EventHandler click)
        {
            var item = new ToolStripMenuItem(text);
            item.Name = name;
            item.Click += click;
            return item;
        }

        /// <summary>
        /// SelectedIndex is set to 0 before cb_detector_SelectedIndexChanged is attached, so no run
        /// fires while the form is being built.
        /// </summary>
        private void InitializeComponent()
        {
            this.menuStrip = new MenuStrip();
            this.mi_file = MenuItem("mi_file", "&File", null);
            this.mi_open = MenuItem("mi_open", "&Open...", mi_open_Click);
            this.mi_exit = MenuItem("mi_exit", "E&xit", mi_exit_Click);
            this.cb_detector = new ToolStripComboBox();
            this.mi_run = MenuItem("mi_run", "&Run", mi_run_Click);
            this.mi_settings = MenuItem("mi_settings", "&Settings", null);
            this.pictureBox = new PictureBox();
            this.statusStrip = new StatusStrip();
            this.lbl_status = new ToolStripStatusLabel();
            this.SuspendLayout();
            // menuStrip: File, the detector to run, Run, and one settings dialog per detector
            this.mi_open.ShortcutKeys = Keys.Control | Keys.O;
            this.mi_file.DropDownItems.AddRange(new ToolStripItem[] { this.mi_open, new ToolStripSeparator(), this.mi_exit });
            this.cb_detector.Name = "cb_detector";
            this.cb_detector.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cb_detector.Items.AddRange(new object[] { "Edge", "Line", "Circle", "Corner", "Barcode", "License plate" });
            this.cb_detector.SelectedIndex = 0;
            this.cb_detector.SelectedIndexChanged += new EventHandler(this.cb_detector_SelectedIndexChanged);
            this.mi_run.ShortcutKeys = Keys.F5;
            this.mi_settings.DropDownItems.AddRange(new ToolStripItem[]
            {
                MenuItem("mi_EdgeSettings", "&Edge Detection...", mi_settings_Click),
                MenuItem("mi_LineSettings", "&Line Detection...", mi_settings_Click),
                MenuItem("mi_CircleSettings", "&Circle Detection...", mi_settings_Click),
                MenuItem("mi_CornerSettings", "C&orner Detection...", mi_settings_Click),
                MenuItem("mi_BarcodeSettings", "&Barcode Detection...", mi_settings_Click),
                MenuItem("mi_LicensePlateSettings", "License &Plate Detection...", mi_settings_Click)
            });
            this.menuStrip.Items.AddRange(new ToolStripItem[] { this.mi_file, this.cb_detector, this.mi_run, this.mi_settings });
            this.menuStrip.Name = "menuStrip";
            // pictureBox
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Dock = DockStyle.Fill;
            this.pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureBox.BackColor = Color.DimGray;
            // statusStrip
            this.lbl_status.Name = "lbl_status";
            this.lbl_status.Text = "Open a picture (File > Open), choose a detector and Run.";
            this.statusStrip.Items.Add(this.lbl_status);
            this.statusStrip.Name = "statusStrip";
            // MainForm
            this.ClientSize = new Size(800, 600);
            this.Controls.Add(this.pictureBox);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Computer Vision Demo";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
