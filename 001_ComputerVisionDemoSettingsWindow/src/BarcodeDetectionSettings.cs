/*
 * Lets the user toggle four on/off options of the main form's barcode detector. On load the
 * checkboxes are filled from the detector's current values. From then on each tick writes straight
 * to the detector, so there is no apply step and Cancel only closes the window.
 */
namespace ComputerVisionDemo.SettingsWindows
{
    using Ozeki.Vision;

    public partial class BarcodeDetectionSettings : Form
    {
        MainForm _parent;
        public BarcodeDetectionSettings(MainForm mainForm)
        {
            InitializeComponent();
            _parent = mainForm;
        }

        private void btn_cancelSettings_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void BarcodeDetectionSettings_Load(object sender, EventArgs e)
        {
            InitBarcodeGui();
        }

        private void InitBarcodeGui()
        {
            InvokeGui(new Action(() =>
            {
                // Setting Checked raises CheckedChanged when the value differs from the designer
                // default of unchecked, which writes the same value back to the detector.
                chk_Rotate.Checked = _parent.BarcodeDetector.Rotation;
                chk_Invert.Checked = _parent.BarcodeDetector.Invert;
                chk_DeeperAnalysis.Checked = _parent.BarcodeDetector.DeeperAnalysis;
                chk_Monochrome.Checked = _parent.BarcodeDetector.Monochrome;
            }));
        }

        private void chk_checkbox_CheckChanged(object sender, EventArgs e)
        {
            var check = (CheckBox)sender;
            if (check is null)
            {
                return;
            }

            // The option is picked by the checkbox caption, so a caption changed in the designer
            // falls to default and changes nothing.
            switch (check.Text)
            {
                case "Rotate":
                    _parent.BarcodeDetector.Rotation = check.Checked;
                    break;
                case "Invert":
                    _parent.BarcodeDetector.Invert = check.Checked;
                    break;
                case "Deeper Analysis":
                    _parent.BarcodeDetector.DeeperAnalysis = check.Checked;
                    break;
                case "Monochrome":
                    _parent.BarcodeDetector.Monochrome = check.Checked;
                    break;
                default:
                    return;
            }
        }

        private void InvokeGui(Action action)
        {
            Invoke(action);
        }
    }
}
