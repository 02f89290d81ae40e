/*
 * A settings dialog for the main form's corner detector. When the form loads, it copies the
 * detector's current values into its text boxes and checkbox. Pressing Set parses the boxes and
 * writes most of them straight back to the same detector object. Cancel only closes the dialog.
 * The detector is reached through the main form on every read and write, so this form keeps no
 * copy of the settings.
 */
using Ozeki.Vision;
using System;
using System.Windows.Forms;

namespace ComputerVisionDemo.SettingsWindows
{
    public class CornerDetectionSettings : Form
    {
        /// <summary>
        /// The form whose CornerDetector is read on Load and written on Set. It is assigned after
        /// InitializeComponent, which is in time because Load fires only once the form is shown.
        /// </summary>
        private MainForm _parent;
        /// <summary>
        /// InitializeComponent as shown never assigns this, so Dispose's null check skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Button btn_CancelSettings;
        private TextBox tb_CornerZeroY;
        private TextBox tb_CornerZeroX;
        private TextBox tb_CornerWinY;
        private Label label32;
        private TextBox tb_CornerEpsilon;
        private Label label31;
        private TextBox tb_CornerMaxIteration;
        private Label label30;
        private Label label29;
        private TextBox tb_CornerWinX;
        private Label label28;
        private TextBox tb_CornerBlockSize;
        private Label label27;
        private TextBox tb_CornerMinDistance;
        private Label label26;
        private TextBox tb_CornerQualityLevel;
        private Label label25;
        private TextBox tb_CornerMaxObjects;
        private TextBox tb_CornerThickness;
        private Label label24;
        private Label label16;
        private TextBox tb_CornerThresh1;
        private Button btn_CornerSet;
        private GroupBox groupBox8;
        private TextBox tb_CornerBlue;
        private Label label17;
        private TextBox tb_CornerGreen;
        private Label label18;
        private TextBox tb_CornerRed;
        private Label label19;
        private TextBox tb_CornerThresh2;
        private Label label20;
        /// <summary>
        /// The designer starts this checked, but the Load handler replaces that with the detector's
        /// ShowImage value.
        /// </summary>
        private CheckBox chk_CornerShowImage;

        /// <summary>
        /// mainForm is not checked for null; a null one fails with a NullReferenceException when
        /// Load reads its CornerDetector.
        /// </summary>
        public CornerDetectionSettings(MainForm mainForm)
        {
            InitializeComponent();
            this._parent = mainForm;
        }

        /// <summary>
        /// Each box is parsed with the current culture. Text that does not parse becomes 0 and is
        /// still applied. Values are written to the detector at once, in this order, with no range
        /// check here beyond clamping the colour.
        /// </summary>
        private void btn_CornerSet_Click(object sender, EventArgs e)
        {
            double thresh1;
            double.TryParse(this.tb_CornerThresh1.Text, out thresh1);

            double thresh2;
            double.TryParse(this.tb_CornerThresh2.Text, out thresh2);

            int r;
            int.TryParse(this.tb_CornerRed.Text, out r);

            int g;
            int.TryParse(this.tb_CornerGreen.Text, out g);

            int b;
            int.TryParse(this.tb_CornerBlue.Text, out b);
            // A component outside 0 to 255 is clamped to that range, for example 300 gives 255.
            this._parent.CornerDetector.DrawColor = System.Drawing.Color.FromArgb(Math.Min(255, Math.Max(0, r)), Math.Min(255, Math.Max(0, g)), Math.Min(255, Math.Max(0, b)));

            this._parent.CornerDetector.ShowImage = this.chk_CornerShowImage.Checked;

            int thickness;
            int.TryParse(this.tb_CornerThickness.Text, out thickness);
            // Failed parses still write here. For example, "abc" or an empty box gives thickness
            // 0.
            this._parent.CornerDetector.DrawThickness = thickness;

            int maxObjects;
            int.TryParse(this.tb_CornerMaxObjects.Text, out maxObjects);
            this._parent.CornerDetector.MaxDetectedObjects = maxObjects;

            double qualityLevel;
            double.TryParse(this.tb_CornerQualityLevel.Text, out qualityLevel);
            this._parent.CornerDetector.QualityLevel = qualityLevel;

            double minDistance;
            double.TryParse(this.tb_CornerMinDistance.Text, out minDistance);
            this._parent.CornerDetector.MinDistance = minDistance;

            int blockSize;
            int.TryParse(this.tb_CornerBlockSize.Text, out blockSize);
            this._parent.CornerDetector.BlockSize = blockSize;

            int windowX;
            int.TryParse(this.tb_CornerWinX.Text, out windowX);

            int windowY;
            int.TryParse(this.tb_CornerWinY.Text, out windowY);
            // Both sizes are built from two separate boxes. If one box parses and the other fails,
            // for example "5" and "x", the result is Size(5, 0).
            this._parent.CornerDetector.SearchWindowSize = new System.Drawing.Size(windowX, windowY);

            int zeroX;
            int.TryParse(this.tb_CornerZeroX.Text, out zeroX);

            int zeroY;
            int.TryParse(this.tb_CornerZeroY.Text, out zeroY);
            this._parent.CornerDetector.ZeroZoneSize = new System.Drawing.Size(zeroX, zeroY);

            int iterations;
            int.TryParse(this.tb_CornerMaxIteration.Text, out iterations);
            this._parent.CornerDetector.MaxIteration = iterations;

            double epsilon;
            double.TryParse(this.tb_CornerEpsilon.Text, out epsilon);
            this._parent.CornerDetector.Epsilon = epsilon;
        }

        /// <summary>
        /// Closing does not undo anything. Values already written by an earlier Set stay on the
        /// detector, because Set applies them immediately.
        /// </summary>
        private void btn_CancelSettings_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void CornerDetectionSettings_Load(object sender, EventArgs e)
        {
            // Filling the boxes on Load means every opening shows the detector's live values, not
            // the designer defaults.
            InitCornerGui();
        }

        private void InitCornerGui()
        {
            InvokeGui(() =>
            {
                // The components come from Color bytes, so they are always 0 to 255 and pass Set's
                // clamp unchanged.
                this.tb_CornerRed.Text = this._parent.CornerDetector.DrawColor.R.ToString();
                this.tb_CornerGreen.Text = this._parent.CornerDetector.DrawColor.G.ToString();
                this.tb_CornerBlue.Text = this._parent.CornerDetector.DrawColor.B.ToString();

                this.chk_CornerShowImage.Checked = this._parent.CornerDetector.ShowImage;

                this.tb_CornerThickness.Text = this._parent.CornerDetector.DrawThickness.ToString();
                this.tb_CornerMaxObjects.Text = this._parent.CornerDetector.MaxDetectedObjects.ToString();
                // The double values are formatted with the current culture, the same culture Set's
                // parsing uses, so the decimal separator matches when the text is read back.
                this.tb_CornerQualityLevel.Text = this._parent.CornerDetector.QualityLevel.ToString();
                this.tb_CornerMinDistance.Text = this._parent.CornerDetector.MinDistance.ToString();
                this.tb_CornerBlockSize.Text = this._parent.CornerDetector.BlockSize.ToString();
                this.tb_CornerWinX.Text = this._parent.CornerDetector.SearchWindowSize.Width.ToString();
                this.tb_CornerWinY.Text = this._parent.CornerDetector.SearchWindowSize.Height.ToString();
                this.tb_CornerZeroX.Text = this._parent.CornerDetector.ZeroZoneSize.Width.ToString();
                this.tb_CornerZeroY.Text = this._parent.CornerDetector.ZeroZoneSize.Height.ToString();
                this.tb_CornerMaxIteration.Text = this._parent.CornerDetector.MaxIteration.ToString();
                this.tb_CornerEpsilon.Text = this._parent.CornerDetector.Epsilon.ToString();
            });
        }

        /// <summary>
        /// Control.Invoke runs the action synchronously on the thread that owns the form's handle,
        /// which must already exist. Called from Load on the UI thread, the action simply runs in
        /// place.
        /// </summary>
        private void InvokeGui(Action action)
        {
            this.Invoke(action);
        }

        /// <summary>
        /// The base call comes last so the form's own controls are disposed after the container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: this creates all controls, places them, and wires the Set, Cancel and
        /// Load handlers. Suspend and Resume layout batch the placement so layout runs once at the
        /// end.
        /// </summary>
        private void InitializeComponent()
        {
            this.btn_CancelSettings = new Button();
            this.tb_CornerZeroY = new TextBox();
            this.tb_CornerZeroX = new TextBox();
            this.tb_CornerWinY = new TextBox();
            this.label32 = new Label();
            this.tb_CornerEpsilon = new TextBox();
            this.label31 = new Label();
            this.tb_CornerMaxIteration = new TextBox();
            this.label30 = new Label();
            this.label29 = new Label();
            this.tb_CornerWinX = new TextBox();
            this.label28 = new Label();
            this.tb_CornerBlockSize = new TextBox();
            this.label27 = new Label();
            this.tb_CornerMinDistance = new TextBox();
            this.label26 = new Label();
            this.tb_CornerQualityLevel = new TextBox();
            this.label25 = new Label();
            this.tb_CornerMaxObjects = new TextBox();
            this.tb_CornerThickness = new TextBox();
            this.label24 = new Label();
            this.label16 = new Label();
            this.tb_CornerThresh1 = new TextBox();
            this.btn_CornerSet = new Button();
            this.groupBox8 = new GroupBox();
            this.tb_CornerBlue = new TextBox();
            this.label17 = new Label();
            this.tb_CornerGreen = new TextBox();
            this.label18 = new Label();
            this.tb_CornerRed = new TextBox();
            this.label19 = new Label();
            this.tb_CornerThresh2 = new TextBox();
            this.label20 = new Label();
            this.chk_CornerShowImage = new CheckBox();
            this.groupBox8.SuspendLayout();
            this.SuspendLayout();
            // 
            // btn_CancelSettings
            // 
            this.btn_CancelSettings.Location = new System.Drawing.Point(283, 228);
            this.btn_CancelSettings.Name = "btn_CancelSettings";
            this.btn_CancelSettings.Size = new System.Drawing.Size(90, 23);
            this.btn_CancelSettings.TabIndex = 66;
            this.btn_CancelSettings.Text = "Cancel";
            this.btn_CancelSettings.UseVisualStyleBackColor = true;
            this.btn_CancelSettings.Click += new EventHandler(this.btn_CancelSettings_Click);
            // 
            // tb_CornerZeroY
            // 
            this.tb_CornerZeroY.Location = new System.Drawing.Point(333, 152);
            this.tb_CornerZeroY.Name = "tb_CornerZeroY";
            this.tb_CornerZeroY.Size = new System.Drawing.Size(40, 20);
            this.tb_CornerZeroY.TabIndex = 65;
            // 
            // tb_CornerZeroX
            // 
            this.tb_CornerZeroX.Location = new System.Drawing.Point(283, 152);
            this.tb_CornerZeroX.Name = "tb_CornerZeroX";
            this.tb_CornerZeroX.Size = new System.Drawing.Size(40, 20);
            this.tb_CornerZeroX.TabIndex = 64;
            // 
            // tb_CornerWinY
            // 
            this.tb_CornerWinY.Location = new System.Drawing.Point(333, 126);
            this.tb_CornerWinY.Name = "tb_CornerWinY";
            this.tb_CornerWinY.Size = new System.Drawing.Size(40, 20);
            this.tb_CornerWinY.TabIndex = 63;
            // 
            // label32
            // 
            this.label32.AutoSize = true;
            this.label32.Location = new System.Drawing.Point(236, 207);
            this.label32.Name = "label32";
            this.label32.Size = new System.Drawing.Size(44, 13);
            this.label32.TabIndex = 62;
            this.label32.Text = "Epsilon:";
            // 
            // tb_CornerEpsilon
            // 
            this.tb_CornerEpsilon.Location = new System.Drawing.Point(283, 204);
            this.tb_CornerEpsilon.Name = "tb_CornerEpsilon";
            this.tb_CornerEpsilon.Size = new System.Drawing.Size(90, 20);
            this.tb_CornerEpsilon.TabIndex = 61;
            // 
            // label31
            // 
            this.label31.AutoSize = true;
            this.label31.Location = new System.Drawing.Point(212, 181);
            this.label31.Name = "label31";
            this.label31.Size = new System.Drawing.Size(68, 13);
            this.label31.TabIndex = 60;
            this.label31.Text = "MaxIteration:";
            // 
            // tb_CornerMaxIteration
            // 
            this.tb_CornerMaxIteration.Location = new System.Drawing.Point(283, 178);
            this.tb_CornerMaxIteration.Name = "tb_CornerMaxIteration";
            this.tb_CornerMaxIteration.Size = new System.Drawing.Size(90, 20);
            this.tb_CornerMaxIteration.TabIndex = 59;
            // 
            // label30
            // 
            this.label30.AutoSize = true;
            this.label30.Location = new System.Drawing.Point(203, 155);
            this.label30.Name = "label30";
            this.label30.Size = new System.Drawing.Size(77, 13);
            this.label30.TabIndex = 58;
            this.label30.Text = "ZeroZoneSize:";
            // 
            // label29
            // 
            this.label29.AutoSize = true;
            this.label29.Location = new System.Drawing.Point(177, 129);
            this.label29.Name = "label29";
            this.label29.Size = new System.Drawing.Size(103, 13);
            this.label29.TabIndex = 57;
            this.label29.Text = "SearchWindowSize:";
            // 
            // tb_CornerWinX
            // 
            this.tb_CornerWinX.Location = new System.Drawing.Point(283, 126);
            this.tb_CornerWinX.Name = "tb_CornerWinX";
            this.tb_CornerWinX.Size = new System.Drawing.Size(40, 20);
            this.tb_CornerWinX.TabIndex = 56;
            // 
            // label28
            // 
            this.label28.AutoSize = true;
            this.label28.Location = new System.Drawing.Point(21, 233);
            this.label28.Name = "label28";
            this.label28.Size = new System.Drawing.Size(57, 13);
            this.label28.TabIndex = 55;
            this.label28.Text = "BlockSize:";
            // 
            // tb_CornerBlockSize
            // 
            this.tb_CornerBlockSize.Location = new System.Drawing.Point(81, 230);
            this.tb_CornerBlockSize.Name = "tb_CornerBlockSize";
            this.tb_CornerBlockSize.Size = new System.Drawing.Size(90, 20);
            this.tb_CornerBlockSize.TabIndex = 54;
            // 
            // label27
            // 
            this.label27.AutoSize = true;
            this.label27.Location = new System.Drawing.Point(9, 207);
            this.label27.Name = "label27";
            this.label27.Size = new System.Drawing.Size(69, 13);
            this.label27.TabIndex = 53;
            this.label27.Text = "MinDistance:";
            // 
            // tb_CornerMinDistance
            // 
            this.tb_CornerMinDistance.Location = new System.Drawing.Point(81, 204);
            this.tb_CornerMinDistance.Name = "tb_CornerMinDistance";
            this.tb_CornerMinDistance.Size = new System.Drawing.Size(90, 20);
            this.tb_CornerMinDistance.TabIndex = 52;
            // 
            // label26
            // 
            this.label26.AutoSize = true;
            this.label26.Location = new System.Drawing.Point(10, 181);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(68, 13);
            this.label26.TabIndex = 51;
            this.label26.Text = "QualityLevel:";
            // 
            // tb_CornerQualityLevel
            // 
            this.tb_CornerQualityLevel.Location = new System.Drawing.Point(81, 178);
            this.tb_CornerQualityLevel.Name = "tb_CornerQualityLevel";
            this.tb_CornerQualityLevel.Size = new System.Drawing.Size(90, 20);
            this.tb_CornerQualityLevel.TabIndex = 50;
            // 
            // label25
            // 
            this.label25.AutoSize = true;
            this.label25.Location = new System.Drawing.Point(12, 155);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(66, 13);
            this.label25.TabIndex = 49;
            this.label25.Text = "MaxObjects:";
            // 
            // tb_CornerMaxObjects
            // 
            this.tb_CornerMaxObjects.Location = new System.Drawing.Point(81, 152);
            this.tb_CornerMaxObjects.Name = "tb_CornerMaxObjects";
            this.tb_CornerMaxObjects.Size = new System.Drawing.Size(90, 20);
            this.tb_CornerMaxObjects.TabIndex = 48;
            // 
            // tb_CornerThickness
            // 
            this.tb_CornerThickness.Location = new System.Drawing.Point(81, 126);
            this.tb_CornerThickness.Name = "tb_CornerThickness";
            this.tb_CornerThickness.Size = new System.Drawing.Size(90, 20);
            this.tb_CornerThickness.TabIndex = 47;
            // 
            // label24
            // 
            this.label24.AutoSize = true;
            this.label24.Location = new System.Drawing.Point(19, 129);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(59, 13);
            this.label24.TabIndex = 46;
            this.label24.Text = "Thickness:";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(231, 34);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(49, 13);
            this.label16.TabIndex = 41;
            this.label16.Text = "Thresh1:";
            // 
            // tb_CornerThresh1
            // 
            this.tb_CornerThresh1.Location = new System.Drawing.Point(283, 31);
            this.tb_CornerThresh1.Name = "tb_CornerThresh1";
            this.tb_CornerThresh1.Size = new System.Drawing.Size(90, 20);
            this.tb_CornerThresh1.TabIndex = 39;
            // 
            // btn_CornerSet
            // 
            this.btn_CornerSet.Location = new System.Drawing.Point(187, 228);
            this.btn_CornerSet.Name = "btn_CornerSet";
            this.btn_CornerSet.Size = new System.Drawing.Size(90, 23);
            this.btn_CornerSet.TabIndex = 43;
            this.btn_CornerSet.Text = "Set";
            this.btn_CornerSet.UseVisualStyleBackColor = true;
            this.btn_CornerSet.Click += new EventHandler(this.btn_CornerSet_Click);
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.tb_CornerBlue);
            this.groupBox8.Controls.Add(this.label17);
            this.groupBox8.Controls.Add(this.tb_CornerGreen);
            this.groupBox8.Controls.Add(this.label18);
            this.groupBox8.Controls.Add(this.tb_CornerRed);
            this.groupBox8.Controls.Add(this.label19);
            this.groupBox8.Location = new System.Drawing.Point(12, 12);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Size = new System.Drawing.Size(167, 103);
            this.groupBox8.TabIndex = 45;
            this.groupBox8.TabStop = false;
            this.groupBox8.Text = "Color";
            // 
            // tb_CornerBlue
            // 
            this.tb_CornerBlue.Location = new System.Drawing.Point(69, 71);
            this.tb_CornerBlue.Name = "tb_CornerBlue";
            this.tb_CornerBlue.Size = new System.Drawing.Size(90, 20);
            this.tb_CornerBlue.TabIndex = 5;
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(36, 74);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(31, 13);
            this.label17.TabIndex = 4;
            this.label17.Text = "Blue:";
            // 
            // tb_CornerGreen
            // 
            this.tb_CornerGreen.Location = new System.Drawing.Point(69, 45);
            this.tb_CornerGreen.Name = "tb_CornerGreen";
            this.tb_CornerGreen.Size = new System.Drawing.Size(90, 20);
            this.tb_CornerGreen.TabIndex = 3;
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(28, 48);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(39, 13);
            this.label18.TabIndex = 2;
            this.label18.Text = "Green:";
            // 
            // tb_CornerRed
            // 
            this.tb_CornerRed.Location = new System.Drawing.Point(69, 19);
            this.tb_CornerRed.Name = "tb_CornerRed";
            this.tb_CornerRed.Size = new System.Drawing.Size(90, 20);
            this.tb_CornerRed.TabIndex = 1;
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(37, 22);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(30, 13);
            this.label19.TabIndex = 0;
            this.label19.Text = "Red:";
            // 
            // tb_CornerThresh2
            // 
            this.tb_CornerThresh2.Location = new System.Drawing.Point(283, 57);
            this.tb_CornerThresh2.Name = "tb_CornerThresh2";
            this.tb_CornerThresh2.Size = new System.Drawing.Size(90, 20);
            this.tb_CornerThresh2.TabIndex = 40;
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(231, 60);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(49, 13);
            this.label20.TabIndex = 42;
            this.label20.Text = "Thresh2:";
            // 
            // chk_CornerShowImage
            // 
            this.chk_CornerShowImage.AutoSize = true;
            this.chk_CornerShowImage.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chk_CornerShowImage.Checked = true;
            this.chk_CornerShowImage.CheckState = CheckState.Checked;
            this.chk_CornerShowImage.Location = new System.Drawing.Point(283, 86);
            this.chk_CornerShowImage.Name = "chk_CornerShowImage";
            this.chk_CornerShowImage.Size = new System.Drawing.Size(82, 17);
            this.chk_CornerShowImage.TabIndex = 44;
            this.chk_CornerShowImage.Text = "ShowImage";
            this.chk_CornerShowImage.UseVisualStyleBackColor = true;
            // 
            // CornerDetectionSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(379, 264);
            this.Controls.Add(this.btn_CancelSettings);
            this.Controls.Add(this.tb_CornerZeroY);
            this.Controls.Add(this.tb_CornerZeroX);
            this.Controls.Add(this.tb_CornerWinY);
            this.Controls.Add(this.label32);
            this.Controls.Add(this.tb_CornerEpsilon);
            this.Controls.Add(this.label31);
            this.Controls.Add(this.tb_CornerMaxIteration);
            this.Controls.Add(this.label30);
            this.Controls.Add(this.label29);
            this.Controls.Add(this.tb_CornerWinX);
            this.Controls.Add(this.label28);
            this.Controls.Add(this.tb_CornerBlockSize);
            this.Controls.Add(this.label27);
            this.Controls.Add(this.tb_CornerMinDistance);
            this.Controls.Add(this.label26);
            this.Controls.Add(this.tb_CornerQualityLevel);
            this.Controls.Add(this.label25);
            this.Controls.Add(this.tb_CornerMaxObjects);
            this.Controls.Add(this.tb_CornerThickness);
            this.Controls.Add(this.label24);
            this.Controls.Add(this.label16);
            this.Controls.Add(this.tb_CornerThresh1);
            this.Controls.Add(this.btn_CornerSet);
            this.Controls.Add(this.groupBox8);
            this.Controls.Add(this.tb_CornerThresh2);
            this.Controls.Add(this.label20);
            this.Controls.Add(this.chk_CornerShowImage);
            this.Name = "CornerDetectionSettings";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Corner Detection Settings";
            this.Load += new EventHandler(this.CornerDetectionSettings_Load);
            this.groupBox8.ResumeLayout(false);
            this.groupBox8.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
