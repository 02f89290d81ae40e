/*
 * A dialog for viewing and changing the owner's line detector settings. On load it copies the
 * detector's two Canny thresholds, draw colour, draw thickness and show-image flag into its
 * controls. Set parses the text boxes back and assigns them to the detector, while the checkbox
 * writes its flag as soon as it changes. The detector is reached through the MainForm passed to
 * the constructor, so every change acts on the object that form holds.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Ozeki.Vision;

namespace ComputerVisionDemo.SettingsWindows;

public class LineDetectionSettings : Form
{
	private MainForm _parent;

	private IContainer components;

	private Button btn_cancelSettings;

	private Button btn_LineSet;

	private TextBox tb_LineThickness;

	private Label label21;

	private Label label1;

	private TextBox tb_LineThresh1;

	private GroupBox groupBox3;

	private TextBox tb_LineBlue;

	private Label label5;

	private TextBox tb_LineGreen;

	private Label label4;

	private TextBox tb_LineRed;

	private Label label3;

	private TextBox tb_LineThresh2;

	private Label label2;

	private CheckBox chk_LineShowImage;

	public LineDetectionSettings(MainForm owner)
	{
		InitializeComponent();
		_parent = owner;
	}

	private void btn_LineSet_Click(object sender, EventArgs e)
	{
		// TryParse sets the out value to 0 when the text is not a number, so empty or bad input
		// sets the threshold to 0 instead of keeping the old one.
		double.TryParse(tb_LineThresh1.Text, out var cannyThreshold);
		double.TryParse(tb_LineThresh2.Text, out var cannyThresholdLinking);
		_parent.LineDetector.CannyThreshold = cannyThreshold;
		_parent.LineDetector.CannyThresholdLinking = cannyThresholdLinking;
		// Colour parts outside 0–255 are clamped into that range before Color.FromArgb.
		int.TryParse(tb_LineRed.Text, out var red);
		int.TryParse(tb_LineGreen.Text, out var green);
		int.TryParse(tb_LineBlue.Text, out var blue);
		((ICVProcesser)_parent.LineDetector).DrawColor = Color.FromArgb(Math.Min(255, Math.Max(0, red)), Math.Min(255, Math.Max(0, green)), Math.Min(255, Math.Max(0, blue)));
		// Thickness is assigned as parsed, so unreadable text gives 0.
		int.TryParse(tb_LineThickness.Text, out var thickness);
		((ICVProcesser)_parent.LineDetector).DrawThickness = thickness;
	}

	private void chk_LineShowImage_CheckedChanged(object sender, EventArgs e)
	{
		((ICVProcesser)_parent.LineDetector).ShowImage = chk_LineShowImage.Checked;
	}

	private void LineDetectionSettings_Load(object sender, EventArgs e)
	{
		InitLineGui();
	}

	private void btn_cancelSettings_Click(object sender, EventArgs e)
	{
		Close();
	}

	private void InitLineGui()
	{
		InvokeGui(delegate
		{
			tb_LineThresh1.Text = _parent.LineDetector.CannyThreshold.ToString();
			tb_LineThresh2.Text = _parent.LineDetector.CannyThresholdLinking.ToString();
			tb_LineRed.Text = ((ICVProcesser)_parent.LineDetector).DrawColor.R.ToString();
			tb_LineGreen.Text = ((ICVProcesser)_parent.LineDetector).DrawColor.G.ToString();
			tb_LineBlue.Text = ((ICVProcesser)_parent.LineDetector).DrawColor.B.ToString();
			// Assigning Checked raises CheckedChanged when the value differs, which writes this
			// same value straight back to the detector.
			chk_LineShowImage.Checked = ((ICVProcesser)_parent.LineDetector).ShowImage;
			tb_LineThickness.Text = ((ICVProcesser)_parent.LineDetector).DrawThickness.ToString();
		});
	}

	private void InvokeGui(Action action)
	{
		// Invoke runs the action synchronously on the thread that owns this form, and the Load
		// event already runs on that thread.
		Invoke(action);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		btn_cancelSettings = new Button();
		btn_LineSet = new Button();
		tb_LineThickness = new TextBox();
		label21 = new Label();
		label1 = new Label();
		tb_LineThresh1 = new TextBox();
		groupBox3 = new GroupBox();
		tb_LineBlue = new TextBox();
		label5 = new Label();
		tb_LineGreen = new TextBox();
		label4 = new Label();
		tb_LineRed = new TextBox();
		label3 = new Label();
		tb_LineThresh2 = new TextBox();
		label2 = new Label();
		chk_LineShowImage = new CheckBox();
		groupBox3.SuspendLayout();
		SuspendLayout();
		btn_cancelSettings.Location = new Point(237, 183);
		btn_cancelSettings.Name = "btn_cancelSettings";
		btn_cancelSettings.Size = new Size(90, 23);
		btn_cancelSettings.TabIndex = 24;
		btn_cancelSettings.Text = "Cancel";
		btn_cancelSettings.UseVisualStyleBackColor = true;
		btn_cancelSettings.Click += new EventHandler(btn_cancelSettings_Click);
		btn_LineSet.Location = new Point(141, 183);
		btn_LineSet.Name = "btn_LineSet";
		btn_LineSet.Size = new Size(90, 23);
		btn_LineSet.TabIndex = 23;
		btn_LineSet.Text = "Set";
		btn_LineSet.UseVisualStyleBackColor = true;
		btn_LineSet.Click += new EventHandler(btn_LineSet_Click);
		tb_LineThickness.Location = new Point(237, 127);
		tb_LineThickness.Name = "tb_LineThickness";
		tb_LineThickness.Size = new Size(90, 20);
		tb_LineThickness.TabIndex = 22;
		label21.AutoSize = true;
		label21.Location = new Point(175, 130);
		label21.Name = "label21";
		label21.Size = new Size(59, 13);
		label21.TabIndex = 21;
		label21.Text = "Thickness:";
		label1.AutoSize = true;
		label1.Location = new Point(185, 34);
		label1.Name = "label1";
		label1.Size = new Size(49, 13);
		label1.TabIndex = 17;
		label1.Text = "Thresh1:";
		tb_LineThresh1.Location = new Point(237, 31);
		tb_LineThresh1.Name = "tb_LineThresh1";
		tb_LineThresh1.Size = new Size(90, 20);
		tb_LineThresh1.TabIndex = 15;
		groupBox3.Controls.Add(tb_LineBlue);
		groupBox3.Controls.Add(label5);
		groupBox3.Controls.Add(tb_LineGreen);
		groupBox3.Controls.Add(label4);
		groupBox3.Controls.Add(tb_LineRed);
		groupBox3.Controls.Add(label3);
		groupBox3.Location = new Point(12, 12);
		groupBox3.Name = "groupBox3";
		groupBox3.Size = new Size(167, 103);
		groupBox3.TabIndex = 20;
		groupBox3.TabStop = false;
		groupBox3.Text = "Color";
		tb_LineBlue.Location = new Point(47, 71);
		tb_LineBlue.Name = "tb_LineBlue";
		tb_LineBlue.Size = new Size(90, 20);
		tb_LineBlue.TabIndex = 5;
		label5.AutoSize = true;
		label5.Location = new Point(14, 74);
		label5.Name = "label5";
		label5.Size = new Size(31, 13);
		label5.TabIndex = 4;
		label5.Text = "Blue:";
		tb_LineGreen.Location = new Point(47, 45);
		tb_LineGreen.Name = "tb_LineGreen";
		tb_LineGreen.Size = new Size(90, 20);
		tb_LineGreen.TabIndex = 3;
		label4.AutoSize = true;
		label4.Location = new Point(6, 48);
		label4.Name = "label4";
		label4.Size = new Size(39, 13);
		label4.TabIndex = 2;
		label4.Text = "Green:";
		tb_LineRed.Location = new Point(47, 19);
		tb_LineRed.Name = "tb_LineRed";
		tb_LineRed.Size = new Size(90, 20);
		tb_LineRed.TabIndex = 1;
		label3.AutoSize = true;
		label3.Location = new Point(15, 22);
		label3.Name = "label3";
		label3.Size = new Size(30, 13);
		label3.TabIndex = 0;
		label3.Text = "Red:";
		tb_LineThresh2.Location = new Point(237, 57);
		tb_LineThresh2.Name = "tb_LineThresh2";
		tb_LineThresh2.Size = new Size(90, 20);
		tb_LineThresh2.TabIndex = 16;
		label2.AutoSize = true;
		label2.Location = new Point(185, 60);
		label2.Name = "label2";
		label2.Size = new Size(49, 13);
		label2.TabIndex = 18;
		label2.Text = "Thresh2:";
		chk_LineShowImage.AutoSize = true;
		chk_LineShowImage.CheckAlign = ContentAlignment.MiddleRight;
		chk_LineShowImage.Checked = true;
		chk_LineShowImage.CheckState = CheckState.Checked;
		chk_LineShowImage.Location = new Point(237, 86);
		chk_LineShowImage.Name = "chk_LineShowImage";
		chk_LineShowImage.Size = new Size(82, 17);
		chk_LineShowImage.TabIndex = 19;
		chk_LineShowImage.Text = "ShowImage";
		chk_LineShowImage.UseVisualStyleBackColor = true;
		chk_LineShowImage.CheckedChanged += new EventHandler(chk_LineShowImage_CheckedChanged);
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		ClientSize = new Size(340, 215);
		Controls.Add(btn_cancelSettings);
		Controls.Add(btn_LineSet);
		Controls.Add(tb_LineThickness);
		Controls.Add(label21);
		Controls.Add(label1);
		Controls.Add(tb_LineThresh1);
		Controls.Add(groupBox3);
		Controls.Add(tb_LineThresh2);
		Controls.Add(label2);
		Controls.Add(chk_LineShowImage);
		Name = "LineDetectionSettings";
		StartPosition = FormStartPosition.CenterParent;
		Text = "Line Detection Settings";
		Load += new EventHandler(LineDetectionSettings_Load);
		groupBox3.ResumeLayout(false);
		groupBox3.PerformLayout();
		ResumeLayout(false);
		PerformLayout();
	}
}
