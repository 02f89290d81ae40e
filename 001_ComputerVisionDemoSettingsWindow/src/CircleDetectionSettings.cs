/*
 * Edits the main form's circle detector: two thresholds, a draw color, a line thickness and
 * whether the image is shown. Load copies the detector's current values into the controls. The
 * text fields reach the detector only when Set is pressed, while the ShowImage checkbox applies at
 * once. Cancel closes without applying pending text edits.
 */
namespace ComputerVisionDemo.SettingsWindows
{
    using Ozeki.Vision;
    using System.Drawing;

    public partial class CircleDetectionSettings : Form
    {
        MainForm _parent;
        public CircleDetectionSettings(MainForm mainForm)
        {
            InitializeComponent();
            _parent = mainForm;
        }

        private void btn_CancelSettings_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btn_CircleSet_Click(object sender, EventArgs e)
        {
            // A field that fails to parse leaves its value at 0, so an empty or non-numeric entry
            // sets that setting to 0 rather than keeping the old one. Doubles are read in the
            // current culture.
            double.TryParse(tb_CircleThresh1.Text, out var cannyThresh);
            double.TryParse(tb_CircleThresh2.Text, out var circleThresh);
            _parent.CircleDetector.CannyThreshold = cannyThresh;
            _parent.CircleDetector.CircleAccumulatorThreshold = circleThresh;

            int.TryParse(tb_CircleRed.Text, out var r);
            int.TryParse(tb_CircleGreen.Text, out var g);
            int.TryParse(tb_CircleBlue.Text, out var b);
            // A component outside 0 to 255 is clamped to that range, for example Red "300" gives 255.
            _parent.CircleDetector.DrawColor = Color.FromArgb(Math.Min(255, Math.Max(0, r)), Math.Min(255, Math.Max(0, g)), Math.Min(255, Math.Max(0, b)));

            int.TryParse(tb_CircleThickness.Text, out var thickness);
            _parent.CircleDetector.DrawThickness = thickness;
        }

        private void CircleDetectionSettings_Load(object sender, EventArgs e)
        {
            InitCircleGui();
        }

        private void chk_CircleShowImage_CheckedChanged(object sender, EventArgs e)
        {
            // This also fires during load if the detector's value differs from the designer
            // default of checked, writing the same value back.
            _parent.CircleDetector.ShowImage = chk_CircleShowImage.Checked;
        }

        private void InvokeGui(Action action)
        {
            Invoke(action);
        }

        private void InitCircleGui()
        {
            InvokeGui(new Action(() =>
            {
                tb_CircleThresh1.Text = _parent.CircleDetector.CannyThreshold.ToString();
                tb_CircleThresh2.Text = _parent.CircleDetector.CircleAccumulatorThreshold.ToString();
                // DrawColor components are bytes, so these fields always start within 0 to 255.
                tb_CircleRed.Text = _parent.CircleDetector.DrawColor.R.ToString();
                tb_CircleGreen.Text = _parent.CircleDetector.DrawColor.G.ToString();
                tb_CircleBlue.Text = _parent.CircleDetector.DrawColor.B.ToString();
                chk_CircleShowImage.Checked = _parent.CircleDetector.ShowImage;
                tb_CircleThickness.Text = _parent.CircleDetector.DrawThickness.ToString();
            }));
        }
    }
}
