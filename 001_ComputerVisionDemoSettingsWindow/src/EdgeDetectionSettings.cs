/*
 * Edits the main form's edge detector: Load copies its two Canny thresholds and colorized flag
 * into the controls, Set writes the edited values back without closing the form, and Cancel closes
 * it.
 */
namespace ComputerVisionDemo.SettingsWindows;

public partial class EdgeDetectionSettings : Form
{
    /// <summary>
    /// Every read and write of settings goes through this form's EdgeDetector.
    /// </summary>
    private MainForm _parent;

    public EdgeDetectionSettings(MainForm mainForm)
    {
        InitializeComponent();
        _parent = mainForm;
    }

    private void btn_edgeSet_Click(object sender, EventArgs e)
    {
        // Parse results are ignored, so text that isn't a number sets that threshold to 0.
        double.TryParse(tb_EdgeThresh1.Text, out var edgeThresh1);
        double.TryParse(tb_EdgeThresh2.Text, out var edgeThresh2);

        _parent.EdgeDetector.CannyThreshold = edgeThresh1;
        _parent.EdgeDetector.CannyThresholdLinking = edgeThresh2;
        _parent.EdgeDetector.Colorized = chk_EdgeColorized.Checked;
    }
    
    private void btn_CancelSettings_Click(object sender, EventArgs e)
    {
        Close();
    }

    private void EdgeDetectionSettings_Load(object sender, EventArgs e)
    {
        InitEdgeGui();
    }

    private void InitEdgeGui()
    {
        InvokeGui(() =>
        {
            tb_EdgeThresh1.Text = _parent.EdgeDetector.CannyThreshold.ToString();
            tb_EdgeThresh2.Text = _parent.EdgeDetector.CannyThresholdLinking.ToString();
            
            chk_EdgeColorized.Checked = _parent.EdgeDetector.Colorized;
        });
    }
    

    private void InvokeGui(Action action)
    {
        // Runs the action synchronously on the thread that owns this form's handle.
        Invoke(action);
    }
}
