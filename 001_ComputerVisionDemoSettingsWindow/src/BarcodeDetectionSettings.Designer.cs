namespace ComputerVisionDemo.SettingsWindows
{
    partial class BarcodeDetectionSettings
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btn_cancelSettings = new System.Windows.Forms.Button();
            this.chk_Monochrome = new System.Windows.Forms.CheckBox();
            this.chk_DeeperAnalysis = new System.Windows.Forms.CheckBox();
            this.chk_Invert = new System.Windows.Forms.CheckBox();
            this.chk_Rotate = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // btn_cancelSettings
            // 
            this.btn_cancelSettings.Location = new System.Drawing.Point(175, 56);
            this.btn_cancelSettings.Name = "btn_cancelSettings";
            this.btn_cancelSettings.Size = new System.Drawing.Size(90, 23);
            this.btn_cancelSettings.TabIndex = 10;
            this.btn_cancelSettings.Text = "Cancel";
            this.btn_cancelSettings.UseVisualStyleBackColor = true;
            this.btn_cancelSettings.Click += new System.EventHandler(this.btn_cancelSettings_Click);
            // 
            // chk_Monochrome
            // 
            this.chk_Monochrome.AutoSize = true;
            this.chk_Monochrome.Location = new System.Drawing.Point(118, 33);
            this.chk_Monochrome.Name = "chk_Monochrome";
            this.chk_Monochrome.Size = new System.Drawing.Size(88, 17);
            this.chk_Monochrome.TabIndex = 9;
            this.chk_Monochrome.Text = "Monochrome";
            this.chk_Monochrome.UseVisualStyleBackColor = true;
            this.chk_Monochrome.CheckedChanged += new System.EventHandler(this.chk_checkbox_CheckChanged);
            // 
            // chk_DeeperAnalysis
            // 
            this.chk_DeeperAnalysis.AutoSize = true;
            this.chk_DeeperAnalysis.Location = new System.Drawing.Point(118, 9);
            this.chk_DeeperAnalysis.Name = "chk_DeeperAnalysis";
            this.chk_DeeperAnalysis.Size = new System.Drawing.Size(102, 17);
            this.chk_DeeperAnalysis.TabIndex = 8;
            this.chk_DeeperAnalysis.Text = "Deeper Analysis";
            this.chk_DeeperAnalysis.UseVisualStyleBackColor = true;
            this.chk_DeeperAnalysis.CheckedChanged += new System.EventHandler(this.chk_checkbox_CheckChanged);
            // 
            // chk_Invert
            // 
            this.chk_Invert.AutoSize = true;
            this.chk_Invert.Location = new System.Drawing.Point(10, 33);
            this.chk_Invert.Name = "chk_Invert";
            this.chk_Invert.Size = new System.Drawing.Size(53, 17);
            this.chk_Invert.TabIndex = 7;
            this.chk_Invert.Text = "Invert";
            this.chk_Invert.UseVisualStyleBackColor = true;
            this.chk_Invert.CheckedChanged += new System.EventHandler(this.chk_checkbox_CheckChanged);
            // 
            // chk_Rotate
            // 
            this.chk_Rotate.AutoSize = true;
            this.chk_Rotate.Location = new System.Drawing.Point(10, 9);
            this.chk_Rotate.Name = "chk_Rotate";
            this.chk_Rotate.Size = new System.Drawing.Size(58, 17);
            this.chk_Rotate.TabIndex = 6;
            this.chk_Rotate.Text = "Rotate";
            this.chk_Rotate.UseVisualStyleBackColor = true;
            this.chk_Rotate.CheckedChanged += new System.EventHandler(this.chk_checkbox_CheckChanged);
            // 
            // BarcodeDetectionSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(277, 91);
            this.Controls.Add(this.btn_cancelSettings);
            this.Controls.Add(this.chk_Monochrome);
            this.Controls.Add(this.chk_DeeperAnalysis);
            this.Controls.Add(this.chk_Invert);
            this.Controls.Add(this.chk_Rotate);
            this.Name = "BarcodeDetectionSettings";
            this.Text = "Barcode Detection Settings";
            this.Load += new System.EventHandler(this.BarcodeDetectionSettings_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button btn_cancelSettings;
        private System.Windows.Forms.CheckBox chk_Monochrome;
        private System.Windows.Forms.CheckBox chk_DeeperAnalysis;
        private System.Windows.Forms.CheckBox chk_Invert;
        private System.Windows.Forms.CheckBox chk_Rotate;
    }
}
