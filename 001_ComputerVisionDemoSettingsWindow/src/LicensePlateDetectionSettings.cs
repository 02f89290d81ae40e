/*
 * Edits the license-plate recogniser settings held by the main form. On Load, the current values
 * are copied into the text boxes, and the Set button parses them back and writes them all at once.
 * The ShowImage checkbox and the regex Add button act on the recogniser immediately, each through
 * its own event. Cancel only closes the window, so nothing applied earlier is undone.
 */
namespace ComputerVisionDemo.SettingsWindows
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    public class LicensePlateDetectionSettings : Form
    {
        /// <summary>
        /// Owner of the recogniser that every handler reads or writes. It is stored without a
        /// check, so a null here fails at the first event that touches it, which is Load.
        /// </summary>
        private MainForm _parent;
        private IContainer components;
        private Button btn_CancelSettings;
        private Button btn_addRegex;
        private TextBox lic_regexBox;
        private Label label47;
        private Label label46;
        private Label label45;
        private Label label44;
        private Label label43;
        private Label label42;
        private Label label41;
        private Label label40;
        private TextBox lic_rightPadding2Box;
        private TextBox lic_rightPadding1Box;
        private TextBox lic_leftPadding2Box;
        private TextBox lic_leftPadding1Box;
        private TextBox lic_maxRatioBox;
        private TextBox lic_minRatioBox;
        private TextBox lic_maxAreaBox;
        private TextBox lic_minAreaBox;
        private TextBox lic_apertureBox;
        private TextBox lic_thicknessBox;
        private Label label39;
        private CheckBox lic_showImgChkBox;
        private Button btn_LicenseSet;
        private Label label37;
        private TextBox lic_thresh1Box;
        private TextBox lic_thresh2Box;
        private Label label38;
        private GroupBox groupBox11;
        private TextBox lic_blueBox;
        private Label label34;
        private TextBox lic_greenBox;
        private Label label35;
        private TextBox lic_redBox;
        private Label label36;

        /// <summary>
        /// Controls are built before the parent is stored. This order is harmless because no
        /// handler can run until the form is shown and Load fires.
        /// </summary>
        public LicensePlateDetectionSettings(MainForm mainForm)
        {
            this.InitializeComponent();
            _parent = mainForm;
        }
	
	
        /// <summary>
        /// Reads each box with Int32.TryParse, whose out value is 0 when the text is not an
        /// integer, and assigns that value regardless, so a cleared or mistyped box sets its
        /// property to 0. For example, red "300", green "abc" and blue "12" give the colour (255,
        /// 0, 12).
        /// </summary>
        private void btn_LicenseSet_Click(object sender, EventArgs e)
        {
	    int red;
	    Int32.TryParse(lic_redBox.Text, out red);
	    int green;
	    Int32.TryParse(lic_greenBox.Text, out green);
	    int blue;
	    Int32.TryParse(lic_blueBox.Text, out blue);

	    // A component outside 0-255 is clamped to that range. Alpha is always 255, so a
	    // translucent colour becomes opaque after Set.
	    _parent.LicensePlateRecogniser.DrawColor = Color.FromArgb(Math.Min(255, Math.Max(0, red)), Math.Min(255, Math.Max(0, green)), Math.Min(255, Math.Max(0, blue)));

            // Unlike the colour, these values reach the recogniser without any range check.
            int thickness;
            Int32.TryParse(lic_thicknessBox.Text, out thickness);
            _parent.LicensePlateRecogniser.DrawThickness = thickness;

            int thresh1;
            Int32.TryParse(lic_thresh1Box.Text, out thresh1);
            _parent.LicensePlateRecogniser.CannyThreshold = thresh1;

            int thresh2;
            Int32.TryParse(lic_thresh2Box.Text, out thresh2);
            _parent.LicensePlateRecogniser.CannyThresholdLinking = thresh2;

            int aperture;
            Int32.TryParse(lic_apertureBox.Text, out aperture);
            _parent.LicensePlateRecogniser.ApertureSize = aperture;

            int minArea;
            Int32.TryParse(lic_minAreaBox.Text, out minArea);
            _parent.LicensePlateRecogniser.MinArea = minArea;

            int maxArea;
            Int32.TryParse(lic_maxAreaBox.Text, out maxArea);
            _parent.LicensePlateRecogniser.MaxArea = maxArea;

            int minRatio;
            Int32.TryParse(lic_minRatioBox.Text, out minRatio);
            _parent.LicensePlateRecogniser.MinWidthHeightRatio = minRatio;

            int maxRatio;
            Int32.TryParse(lic_maxRatioBox.Text, out maxRatio);
            _parent.LicensePlateRecogniser.MaxWidthHeightRatio = maxRatio;

            // Each padding pair maps the first box to Size.Width and the second to Size.Height,
            // matching how InitLicenseGui fills them, so pressing Set right after load writes back
            // the same sizes.
            int leftPadding1;
            Int32.TryParse(lic_leftPadding1Box.Text, out leftPadding1);
            int leftPadding2;
            Int32.TryParse(lic_leftPadding2Box.Text, out leftPadding2);
            _parent.LicensePlateRecogniser.PlateLeftPadding = new Size(leftPadding1, leftPadding2);

            int rightPadding1;
            Int32.TryParse(lic_rightPadding1Box.Text, out rightPadding1);
            int rightPadding2;
            Int32.TryParse(lic_rightPadding2Box.Text, out rightPadding2);
            _parent.LicensePlateRecogniser.PlateRightPadding = new Size(rightPadding1, rightPadding2);
        }

        /// <summary>
        /// Settings already applied by Set, Add or the checkbox stay in effect; closing does not
        /// revert them.
        /// </summary>
        private void btn_CancelSettings_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Each click compiles the box text into a new Regex and passes it as a one-element array.
        /// A pattern the Regex constructor rejects throws ArgumentException here, before
        /// AddSchemeRegex is called.
        /// </summary>
        private void btn_addRegex_Click(object sender, EventArgs e)
        {
            Regex regex = new Regex(lic_regexBox.Text);
            _parent.LicensePlateRecogniser.AddSchemeRegex(new Regex[] { regex });
        }

        private void LicensePlateDetectionSettings_Load(object sender, EventArgs e)
        {
	    InitLicenseGui();
        }

        /// <summary>
        /// Applies at once, without Set. Assigning Checked in InitLicenseGui also raises this event
        /// when the value differs from the designer default of true; a recogniser with ShowImage
        /// false then gets false written back, which leaves it unchanged.
        /// </summary>
        private void lic_showImgChkBox_CheckedChanged(object sender, EventArgs e)
        {
            _parent.LicensePlateRecogniser.ShowImage = lic_showImgChkBox.Checked;
        }
	
	/// <summary>
	/// Copies every recogniser value into its control, the reverse of btn_LicenseSet_Click. Only R,
	/// G and B are shown, so alpha cannot be edited.
	/// </summary>
	private void InitLicenseGui(){
	    InvokeGui(
		delegate()
		{
		    lic_redBox.Text = _parent.LicensePlateRecogniser.DrawColor.R.ToString();
		    lic_greenBox.Text = _parent.LicensePlateRecogniser.DrawColor.G.ToString();
		    lic_blueBox.Text = _parent.LicensePlateRecogniser.DrawColor.B.ToString();
		    lic_showImgChkBox.Checked = _parent.LicensePlateRecogniser.ShowImage;

		    lic_thicknessBox.Text = _parent.LicensePlateRecogniser.DrawThickness.ToString();
		    lic_thresh1Box.Text = _parent.LicensePlateRecogniser.CannyThreshold.ToString();
		    lic_thresh2Box.Text = _parent.LicensePlateRecogniser.CannyThresholdLinking.ToString();
		    lic_apertureBox.Text = _parent.LicensePlateRecogniser.ApertureSize.ToString();
		    lic_minAreaBox.Text = _parent.LicensePlateRecogniser.MinArea.ToString();
		    lic_maxAreaBox.Text = _parent.LicensePlateRecogniser.MaxArea.ToString();
		    lic_minRatioBox.Text = _parent.LicensePlateRecogniser.MinWidthHeightRatio.ToString();
		    lic_maxRatioBox.Text = _parent.LicensePlateRecogniser.MaxWidthHeightRatio.ToString();
		    lic_leftPadding1Box.Text = _parent.LicensePlateRecogniser.PlateLeftPadding.Width.ToString();
		    lic_leftPadding2Box.Text = _parent.LicensePlateRecogniser.PlateLeftPadding.Height.ToString();
		    lic_rightPadding1Box.Text = _parent.LicensePlateRecogniser.PlateRightPadding.Width.ToString();
		    lic_rightPadding2Box.Text = _parent.LicensePlateRecogniser.PlateRightPadding.Height.ToString();
		}
	    );
        }


        /// <summary>
        /// Control.Invoke runs the delegate synchronously on the thread that owns the form's handle
        /// and needs that handle to exist, which it does by the time Load fires.
        /// </summary>
        private void InvokeGui(Action action)
        {
            Invoke(action);
        }

        /// <summary>
        /// Disposes the designer components only on explicit disposal, not from a finalizer, then
        /// lets Form release its controls and window handle.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and positions the controls and wires Click, CheckedChanged and Load to the
        /// handlers above. Layout is suspended while children are added, so it is computed once at
        /// the end.
        /// </summary>
        private void InitializeComponent()
        {
            this.btn_CancelSettings = new System.Windows.Forms.Button();
            this.btn_addRegex = new System.Windows.Forms.Button();
            this.lic_regexBox = new System.Windows.Forms.TextBox();
            this.label47 = new System.Windows.Forms.Label();
            this.label46 = new System.Windows.Forms.Label();
            this.label45 = new System.Windows.Forms.Label();
            this.label44 = new System.Windows.Forms.Label();
            this.label43 = new System.Windows.Forms.Label();
            this.label42 = new System.Windows.Forms.Label();
            this.label41 = new System.Windows.Forms.Label();
            this.label40 = new System.Windows.Forms.Label();
            this.lic_rightPadding2Box = new System.Windows.Forms.TextBox();
            this.lic_rightPadding1Box = new System.Windows.Forms.TextBox();
            this.lic_leftPadding2Box = new System.Windows.Forms.TextBox();
            this.lic_leftPadding1Box = new System.Windows.Forms.TextBox();
            this.lic_maxRatioBox = new System.Windows.Forms.TextBox();
            this.lic_minRatioBox = new System.Windows.Forms.TextBox();
            this.lic_maxAreaBox = new System.Windows.Forms.TextBox();
            this.lic_minAreaBox = new System.Windows.Forms.TextBox();
            this.lic_apertureBox = new System.Windows.Forms.TextBox();
            this.lic_thicknessBox = new System.Windows.Forms.TextBox();
            this.label39 = new System.Windows.Forms.Label();
            this.lic_showImgChkBox = new System.Windows.Forms.CheckBox();
            this.btn_LicenseSet = new System.Windows.Forms.Button();
            this.label37 = new System.Windows.Forms.Label();
            this.lic_thresh1Box = new System.Windows.Forms.TextBox();
            this.lic_thresh2Box = new System.Windows.Forms.TextBox();
            this.label38 = new System.Windows.Forms.Label();
            this.groupBox11 = new System.Windows.Forms.GroupBox();
            this.lic_blueBox = new System.Windows.Forms.TextBox();
            this.label34 = new System.Windows.Forms.Label();
            this.lic_greenBox = new System.Windows.Forms.TextBox();
            this.label35 = new System.Windows.Forms.Label();
            this.lic_redBox = new System.Windows.Forms.TextBox();
            this.label36 = new System.Windows.Forms.Label();
            this.groupBox11.SuspendLayout();
            this.SuspendLayout();
            // 
            // btn_CancelSettings
            // 
            this.btn_CancelSettings.Location = new System.Drawing.Point(302, 261);
            this.btn_CancelSettings.Name = "btn_CancelSettings";
            this.btn_CancelSettings.Size = new System.Drawing.Size(90, 23);
            this.btn_CancelSettings.TabIndex = 67;
            this.btn_CancelSettings.Text = "Cancel";
            this.btn_CancelSettings.UseVisualStyleBackColor = true;
            this.btn_CancelSettings.Click += new System.EventHandler(this.btn_CancelSettings_Click);
            // 
            // btn_addRegex
            // 
            this.btn_addRegex.Location = new System.Drawing.Point(247, 232);
            this.btn_addRegex.Name = "btn_addRegex";
            this.btn_addRegex.Size = new System.Drawing.Size(42, 23);
            this.btn_addRegex.TabIndex = 66;
            this.btn_addRegex.Text = "Add";
            this.btn_addRegex.UseVisualStyleBackColor = true;
            this.btn_addRegex.Click += new System.EventHandler(this.btn_addRegex_Click);
            // 
            // lic_regexBox
            // 
            this.lic_regexBox.Location = new System.Drawing.Point(98, 234);
            this.lic_regexBox.Name = "lic_regexBox";
            this.lic_regexBox.Size = new System.Drawing.Size(143, 20);
            this.lic_regexBox.TabIndex = 65;
            // 
            // label47
            // 
            this.label47.AutoSize = true;
            this.label47.Location = new System.Drawing.Point(9, 237);
            this.label47.Name = "label47";
            this.label47.Size = new System.Drawing.Size(83, 13);
            this.label47.TabIndex = 64;
            this.label47.Text = "Scheme Regex:";
            // 
            // label46
            // 
            this.label46.AutoSize = true;
            this.label46.Location = new System.Drawing.Point(198, 207);
            this.label46.Name = "label46";
            this.label46.Size = new System.Drawing.Size(101, 13);
            this.label46.TabIndex = 63;
            this.label46.Text = "PlateRight Padding:";
            // 
            // label45
            // 
            this.label45.AutoSize = true;
            this.label45.Location = new System.Drawing.Point(205, 181);
            this.label45.Name = "label45";
            this.label45.Size = new System.Drawing.Size(94, 13);
            this.label45.TabIndex = 62;
            this.label45.Text = "PlateLeft Padding:";
            // 
            // label44
            // 
            this.label44.AutoSize = true;
            this.label44.Location = new System.Drawing.Point(185, 155);
            this.label44.Name = "label44";
            this.label44.Size = new System.Drawing.Size(114, 13);
            this.label44.TabIndex = 61;
            this.label44.Text = "MaxWidthHeightRatio:";
            // 
            // label43
            // 
            this.label43.AutoSize = true;
            this.label43.Location = new System.Drawing.Point(188, 129);
            this.label43.Name = "label43";
            this.label43.Size = new System.Drawing.Size(111, 13);
            this.label43.TabIndex = 60;
            this.label43.Text = "MinWidthHeightRatio:";
            // 
            // label42
            // 
            this.label42.AutoSize = true;
            this.label42.Location = new System.Drawing.Point(36, 207);
            this.label42.Name = "label42";
            this.label42.Size = new System.Drawing.Size(55, 13);
            this.label42.TabIndex = 59;
            this.label42.Text = "Max Area:";
            // 
            // label41
            // 
            this.label41.AutoSize = true;
            this.label41.Location = new System.Drawing.Point(39, 181);
            this.label41.Name = "label41";
            this.label41.Size = new System.Drawing.Size(52, 13);
            this.label41.TabIndex = 58;
            this.label41.Text = "Min Area:";
            // 
            // label40
            // 
            this.label40.AutoSize = true;
            this.label40.Location = new System.Drawing.Point(18, 155);
            this.label40.Name = "label40";
            this.label40.Size = new System.Drawing.Size(73, 13);
            this.label40.TabIndex = 57;
            this.label40.Text = "Aperture Size:";
            // 
            // lic_rightPadding2Box
            // 
            this.lic_rightPadding2Box.Location = new System.Drawing.Point(350, 204);
            this.lic_rightPadding2Box.Name = "lic_rightPadding2Box";
            this.lic_rightPadding2Box.Size = new System.Drawing.Size(42, 20);
            this.lic_rightPadding2Box.TabIndex = 56;
            // 
            // lic_rightPadding1Box
            // 
            this.lic_rightPadding1Box.Location = new System.Drawing.Point(302, 204);
            this.lic_rightPadding1Box.Name = "lic_rightPadding1Box";
            this.lic_rightPadding1Box.Size = new System.Drawing.Size(42, 20);
            this.lic_rightPadding1Box.TabIndex = 55;
            // 
            // lic_leftPadding2Box
            // 
            this.lic_leftPadding2Box.Location = new System.Drawing.Point(350, 178);
            this.lic_leftPadding2Box.Name = "lic_leftPadding2Box";
            this.lic_leftPadding2Box.Size = new System.Drawing.Size(42, 20);
            this.lic_leftPadding2Box.TabIndex = 54;
            // 
            // lic_leftPadding1Box
            // 
            this.lic_leftPadding1Box.Location = new System.Drawing.Point(302, 178);
            this.lic_leftPadding1Box.Name = "lic_leftPadding1Box";
            this.lic_leftPadding1Box.Size = new System.Drawing.Size(42, 20);
            this.lic_leftPadding1Box.TabIndex = 53;
            // 
            // lic_maxRatioBox
            // 
            this.lic_maxRatioBox.Location = new System.Drawing.Point(302, 152);
            this.lic_maxRatioBox.Name = "lic_maxRatioBox";
            this.lic_maxRatioBox.Size = new System.Drawing.Size(90, 20);
            this.lic_maxRatioBox.TabIndex = 52;
            // 
            // lic_minRatioBox
            // 
            this.lic_minRatioBox.Location = new System.Drawing.Point(302, 126);
            this.lic_minRatioBox.Name = "lic_minRatioBox";
            this.lic_minRatioBox.Size = new System.Drawing.Size(90, 20);
            this.lic_minRatioBox.TabIndex = 51;
            // 
            // lic_maxAreaBox
            // 
            this.lic_maxAreaBox.Location = new System.Drawing.Point(94, 204);
            this.lic_maxAreaBox.Name = "lic_maxAreaBox";
            this.lic_maxAreaBox.Size = new System.Drawing.Size(90, 20);
            this.lic_maxAreaBox.TabIndex = 50;
            // 
            // lic_minAreaBox
            // 
            this.lic_minAreaBox.Location = new System.Drawing.Point(94, 178);
            this.lic_minAreaBox.Name = "lic_minAreaBox";
            this.lic_minAreaBox.Size = new System.Drawing.Size(90, 20);
            this.lic_minAreaBox.TabIndex = 49;
            // 
            // lic_apertureBox
            // 
            this.lic_apertureBox.Location = new System.Drawing.Point(94, 152);
            this.lic_apertureBox.Name = "lic_apertureBox";
            this.lic_apertureBox.Size = new System.Drawing.Size(90, 20);
            this.lic_apertureBox.TabIndex = 48;
            // 
            // lic_thicknessBox
            // 
            this.lic_thicknessBox.Location = new System.Drawing.Point(94, 125);
            this.lic_thicknessBox.Name = "lic_thicknessBox";
            this.lic_thicknessBox.Size = new System.Drawing.Size(90, 20);
            this.lic_thicknessBox.TabIndex = 47;
            // 
            // label39
            // 
            this.label39.AutoSize = true;
            this.label39.Location = new System.Drawing.Point(32, 128);
            this.label39.Name = "label39";
            this.label39.Size = new System.Drawing.Size(59, 13);
            this.label39.TabIndex = 46;
            this.label39.Text = "Thickness:";
            // 
            // lic_showImgChkBox
            // 
            this.lic_showImgChkBox.AutoSize = true;
            this.lic_showImgChkBox.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lic_showImgChkBox.Checked = true;
            this.lic_showImgChkBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.lic_showImgChkBox.Location = new System.Drawing.Point(302, 89);
            this.lic_showImgChkBox.Name = "lic_showImgChkBox";
            this.lic_showImgChkBox.Size = new System.Drawing.Size(82, 17);
            this.lic_showImgChkBox.TabIndex = 45;
            this.lic_showImgChkBox.Text = "ShowImage";
            this.lic_showImgChkBox.UseVisualStyleBackColor = true;
            this.lic_showImgChkBox.CheckedChanged += new System.EventHandler(this.lic_showImgChkBox_CheckedChanged);
            // 
            // btn_LicenseSet
            // 
            this.btn_LicenseSet.Location = new System.Drawing.Point(302, 232);
            this.btn_LicenseSet.Name = "btn_LicenseSet";
            this.btn_LicenseSet.Size = new System.Drawing.Size(90, 23);
            this.btn_LicenseSet.TabIndex = 39;
            this.btn_LicenseSet.Text = "Set";
            this.btn_LicenseSet.UseVisualStyleBackColor = true;
            this.btn_LicenseSet.Click += new System.EventHandler(this.btn_LicenseSet_Click);
            // 
            // label37
            // 
            this.label37.AutoSize = true;
            this.label37.Location = new System.Drawing.Point(250, 37);
            this.label37.Name = "label37";
            this.label37.Size = new System.Drawing.Size(49, 13);
            this.label37.TabIndex = 43;
            this.label37.Text = "Thresh1:";
            // 
            // lic_thresh1Box
            // 
            this.lic_thresh1Box.Location = new System.Drawing.Point(302, 34);
            this.lic_thresh1Box.Name = "lic_thresh1Box";
            this.lic_thresh1Box.Size = new System.Drawing.Size(90, 20);
            this.lic_thresh1Box.TabIndex = 41;
            // 
            // lic_thresh2Box
            // 
            this.lic_thresh2Box.Location = new System.Drawing.Point(302, 60);
            this.lic_thresh2Box.Name = "lic_thresh2Box";
            this.lic_thresh2Box.Size = new System.Drawing.Size(90, 20);
            this.lic_thresh2Box.TabIndex = 42;
            // 
            // label38
            // 
            this.label38.AutoSize = true;
            this.label38.Location = new System.Drawing.Point(250, 63);
            this.label38.Name = "label38";
            this.label38.Size = new System.Drawing.Size(49, 13);
            this.label38.TabIndex = 44;
            this.label38.Text = "Thresh2:";
            // 
            // groupBox11
            // 
            this.groupBox11.Controls.Add(this.lic_blueBox);
            this.groupBox11.Controls.Add(this.label34);
            this.groupBox11.Controls.Add(this.lic_greenBox);
            this.groupBox11.Controls.Add(this.label35);
            this.groupBox11.Controls.Add(this.lic_redBox);
            this.groupBox11.Controls.Add(this.label36);
            this.groupBox11.Location = new System.Drawing.Point(12, 12);
            this.groupBox11.Name = "groupBox11";
            this.groupBox11.Size = new System.Drawing.Size(191, 103);
            this.groupBox11.TabIndex = 40;
            this.groupBox11.TabStop = false;
            this.groupBox11.Text = "Color";
            // 
            // lic_blueBox
            // 
            this.lic_blueBox.Location = new System.Drawing.Point(82, 71);
            this.lic_blueBox.Name = "lic_blueBox";
            this.lic_blueBox.Size = new System.Drawing.Size(90, 20);
            this.lic_blueBox.TabIndex = 5;
            // 
            // label34
            // 
            this.label34.AutoSize = true;
            this.label34.Location = new System.Drawing.Point(49, 74);
            this.label34.Name = "label34";
            this.label34.Size = new System.Drawing.Size(31, 13);
            this.label34.TabIndex = 4;
            this.label34.Text = "Blue:";
            // 
            // lic_greenBox
            // 
            this.lic_greenBox.Location = new System.Drawing.Point(82, 45);
            this.lic_greenBox.Name = "lic_greenBox";
            this.lic_greenBox.Size = new System.Drawing.Size(90, 20);
            this.lic_greenBox.TabIndex = 3;
            // 
            // label35
            // 
            this.label35.AutoSize = true;
            this.label35.Location = new System.Drawing.Point(41, 48);
            this.label35.Name = "label35";
            this.label35.Size = new System.Drawing.Size(39, 13);
            this.label35.TabIndex = 2;
            this.label35.Text = "Green:";
            // 
            // lic_redBox
            // 
            this.lic_redBox.Location = new System.Drawing.Point(82, 19);
            this.lic_redBox.Name = "lic_redBox";
            this.lic_redBox.Size = new System.Drawing.Size(90, 20);
            this.lic_redBox.TabIndex = 1;
            // 
            // label36
            // 
            this.label36.AutoSize = true;
            this.label36.Location = new System.Drawing.Point(50, 22);
            this.label36.Name = "label36";
            this.label36.Size = new System.Drawing.Size(30, 13);
            this.label36.TabIndex = 0;
            this.label36.Text = "Red:";
            // 
            // LicensePlateDetectionSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(402, 293);
            this.Controls.Add(this.btn_CancelSettings);
            this.Controls.Add(this.btn_addRegex);
            this.Controls.Add(this.lic_regexBox);
            this.Controls.Add(this.label47);
            this.Controls.Add(this.label46);
            this.Controls.Add(this.label45);
            this.Controls.Add(this.label44);
            this.Controls.Add(this.label43);
            this.Controls.Add(this.label42);
            this.Controls.Add(this.label41);
            this.Controls.Add(this.label40);
            this.Controls.Add(this.lic_rightPadding2Box);
            this.Controls.Add(this.lic_rightPadding1Box);
            this.Controls.Add(this.lic_leftPadding2Box);
            this.Controls.Add(this.lic_leftPadding1Box);
            this.Controls.Add(this.lic_maxRatioBox);
            this.Controls.Add(this.lic_minRatioBox);
            this.Controls.Add(this.lic_maxAreaBox);
            this.Controls.Add(this.lic_minAreaBox);
            this.Controls.Add(this.lic_apertureBox);
            this.Controls.Add(this.lic_thicknessBox);
            this.Controls.Add(this.label39);
            this.Controls.Add(this.lic_showImgChkBox);
            this.Controls.Add(this.btn_LicenseSet);
            this.Controls.Add(this.label37);
            this.Controls.Add(this.lic_thresh1Box);
            this.Controls.Add(this.lic_thresh2Box);
            this.Controls.Add(this.label38);
            this.Controls.Add(this.groupBox11);
            this.Name = "LicensePlateDetectionSettings";
            this.Text = "Licenseplate Detection Settings";
            this.Load += new System.EventHandler(this.LicensePlateDetectionSettings_Load);
            this.groupBox11.ResumeLayout(false);
            this.groupBox11.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
