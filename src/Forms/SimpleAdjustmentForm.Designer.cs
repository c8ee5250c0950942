namespace OBSCURAS.Forms
{
    partial class SimpleAdjustmentForm
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SimpleAdjustmentForm));
            this.btnGrab = new System.Windows.Forms.Button();
            this.btnReset = new System.Windows.Forms.Button();
            this.cbxCondition = new OBSCURAS.Forms.CustomControl.CustomComboBox();
            this.btnConditionSave = new System.Windows.Forms.Button();
            this.btnConditionDelete = new System.Windows.Forms.Button();
            this.pbxCaputure = new System.Windows.Forms.PictureBox();
            this.cbxAutoAdjustDetectionRange = new System.Windows.Forms.CheckBox();
            this.cbxDetectionMode = new OBSCURAS.Forms.CustomControl.CustomComboBox();
            this.cbxProcessingMode = new OBSCURAS.Forms.CustomControl.CustomComboBox();
            this.lblProcessingMode = new System.Windows.Forms.Label();
            this.lblDetectionMode = new System.Windows.Forms.Label();
            this.trackBarDetectionRange = new System.Windows.Forms.TrackBar();
            this.lblDetectionRange = new System.Windows.Forms.Label();
            this.trackBarBrightness = new System.Windows.Forms.TrackBar();
            this.lblBrightness = new System.Windows.Forms.Label();
            this.trackBarContrast = new System.Windows.Forms.TrackBar();
            this.lblContrast = new System.Windows.Forms.Label();
            this.nudDetectionRange = new System.Windows.Forms.NumericUpDown();
            this.nudBrightness = new System.Windows.Forms.NumericUpDown();
            this.nudContrast = new System.Windows.Forms.NumericUpDown();
            this.lblDetectionRangeValue = new System.Windows.Forms.Label();
            this.lblBrightnessValue = new System.Windows.Forms.Label();
            this.lblContrastValue = new System.Windows.Forms.Label();
            this.lblMarkerColor = new System.Windows.Forms.Label();
            this.cbxMarkerColor = new OBSCURAS.Forms.CustomControl.CustomComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbxCaputure)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarDetectionRange)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarBrightness)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarContrast)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudDetectionRange)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudBrightness)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudContrast)).BeginInit();
            this.SuspendLayout();
            // 
            // btnGrab
            // 
            resources.ApplyResources(this.btnGrab, "btnGrab");
            this.btnGrab.Name = "btnGrab";
            this.btnGrab.UseVisualStyleBackColor = true;
            this.btnGrab.Click += new System.EventHandler(this.btnGrab_Click);
            // 
            // btnReset
            // 
            resources.ApplyResources(this.btnReset, "btnReset");
            this.btnReset.Name = "btnReset";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // cbxCondition
            // 
            resources.ApplyResources(this.cbxCondition, "cbxCondition");
            this.cbxCondition.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxCondition.FormattingEnabled = true;
            this.cbxCondition.Name = "cbxCondition";
            this.cbxCondition.SelectedIndexChanged += new System.EventHandler(this.cbxCondition_SelectedIndexChanged);
            // 
            // btnConditionSave
            // 
            resources.ApplyResources(this.btnConditionSave, "btnConditionSave");
            this.btnConditionSave.Name = "btnConditionSave";
            this.btnConditionSave.UseVisualStyleBackColor = true;
            this.btnConditionSave.Click += new System.EventHandler(this.btnConditionSave_Click);
            // 
            // btnConditionDelete
            // 
            resources.ApplyResources(this.btnConditionDelete, "btnConditionDelete");
            this.btnConditionDelete.Name = "btnConditionDelete";
            this.btnConditionDelete.UseVisualStyleBackColor = true;
            this.btnConditionDelete.Click += new System.EventHandler(this.btnConditionDelete_Click);
            // 
            // pbxCaputure
            // 
            resources.ApplyResources(this.pbxCaputure, "pbxCaputure");
            this.pbxCaputure.BackColor = System.Drawing.Color.White;
            this.pbxCaputure.Name = "pbxCaputure";
            this.pbxCaputure.TabStop = false;
            // 
            // cbxAutoAdjustDetectionRange
            // 
            resources.ApplyResources(this.cbxAutoAdjustDetectionRange, "cbxAutoAdjustDetectionRange");
            this.cbxAutoAdjustDetectionRange.Name = "cbxAutoAdjustDetectionRange";
            this.cbxAutoAdjustDetectionRange.UseVisualStyleBackColor = true;
            this.cbxAutoAdjustDetectionRange.CheckedChanged += new System.EventHandler(this.cbxAutoAdjustDetectionRange_CheckedChanged);
            // 
            // cbxDetectionMode
            // 
            resources.ApplyResources(this.cbxDetectionMode, "cbxDetectionMode");
            this.cbxDetectionMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxDetectionMode.FormattingEnabled = true;
            this.cbxDetectionMode.Items.AddRange(new object[] {
            resources.GetString("cbxDetectionMode.Items"),
            resources.GetString("cbxDetectionMode.Items1"),
            resources.GetString("cbxDetectionMode.Items2"),
            resources.GetString("cbxDetectionMode.Items3"),
            resources.GetString("cbxDetectionMode.Items4"),
            resources.GetString("cbxDetectionMode.Items5"),
            resources.GetString("cbxDetectionMode.Items6"),
            resources.GetString("cbxDetectionMode.Items7"),
            resources.GetString("cbxDetectionMode.Items8"),
            resources.GetString("cbxDetectionMode.Items9"),
            resources.GetString("cbxDetectionMode.Items10"),
            resources.GetString("cbxDetectionMode.Items11"),
            resources.GetString("cbxDetectionMode.Items12"),
            resources.GetString("cbxDetectionMode.Items13"),
            resources.GetString("cbxDetectionMode.Items14"),
            resources.GetString("cbxDetectionMode.Items15"),
            resources.GetString("cbxDetectionMode.Items16"),
            resources.GetString("cbxDetectionMode.Items17")});
            this.cbxDetectionMode.Name = "cbxDetectionMode";
            this.cbxDetectionMode.SelectedIndexChanged += new System.EventHandler(this.cbxDetectionMode_SelectedIndexChanged);
            // 
            // cbxProcessingMode
            // 
            resources.ApplyResources(this.cbxProcessingMode, "cbxProcessingMode");
            this.cbxProcessingMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxProcessingMode.DropDownWidth = 183;
            this.cbxProcessingMode.FormattingEnabled = true;
            this.cbxProcessingMode.Items.AddRange(new object[] {
            resources.GetString("cbxProcessingMode.Items"),
            resources.GetString("cbxProcessingMode.Items1"),
            resources.GetString("cbxProcessingMode.Items2")});
            this.cbxProcessingMode.Name = "cbxProcessingMode";
            this.cbxProcessingMode.SelectedIndexChanged += new System.EventHandler(this.cbxProcessingMode_SelectedIndexChanged);
            // 
            // lblProcessingMode
            // 
            resources.ApplyResources(this.lblProcessingMode, "lblProcessingMode");
            this.lblProcessingMode.Name = "lblProcessingMode";
            // 
            // lblDetectionMode
            // 
            resources.ApplyResources(this.lblDetectionMode, "lblDetectionMode");
            this.lblDetectionMode.Name = "lblDetectionMode";
            // 
            // trackBarDetectionRange
            // 
            resources.ApplyResources(this.trackBarDetectionRange, "trackBarDetectionRange");
            this.trackBarDetectionRange.Maximum = 255;
            this.trackBarDetectionRange.Name = "trackBarDetectionRange";
            this.trackBarDetectionRange.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarDetectionRange.Value = 128;
            this.trackBarDetectionRange.Scroll += new System.EventHandler(this.trackBarDetectionRange_Scroll);
            this.trackBarDetectionRange.ValueChanged += new System.EventHandler(this.trackBarDetectionRange_ValueChanged);
            // 
            // lblDetectionRange
            // 
            resources.ApplyResources(this.lblDetectionRange, "lblDetectionRange");
            this.lblDetectionRange.Name = "lblDetectionRange";
            // 
            // trackBarBrightness
            // 
            resources.ApplyResources(this.trackBarBrightness, "trackBarBrightness");
            this.trackBarBrightness.Maximum = 255;
            this.trackBarBrightness.Minimum = -255;
            this.trackBarBrightness.Name = "trackBarBrightness";
            this.trackBarBrightness.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarBrightness.Scroll += new System.EventHandler(this.trackBarBrightness_Scroll);
            // 
            // lblBrightness
            // 
            resources.ApplyResources(this.lblBrightness, "lblBrightness");
            this.lblBrightness.Name = "lblBrightness";
            // 
            // trackBarContrast
            // 
            resources.ApplyResources(this.trackBarContrast, "trackBarContrast");
            this.trackBarContrast.Maximum = 400;
            this.trackBarContrast.Name = "trackBarContrast";
            this.trackBarContrast.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarContrast.Value = 100;
            this.trackBarContrast.Scroll += new System.EventHandler(this.trackBarContrast_Scroll);
            this.trackBarContrast.ValueChanged += new System.EventHandler(this.trackBarContrast_ValueChanged);
            // 
            // lblContrast
            // 
            resources.ApplyResources(this.lblContrast, "lblContrast");
            this.lblContrast.Name = "lblContrast";
            // 
            // nudDetectionRange
            // 
            resources.ApplyResources(this.nudDetectionRange, "nudDetectionRange");
            this.nudDetectionRange.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.nudDetectionRange.Name = "nudDetectionRange";
            this.nudDetectionRange.Value = new decimal(new int[] {
            128,
            0,
            0,
            0});
            this.nudDetectionRange.ValueChanged += new System.EventHandler(this.nudDetectionRange_ValueChanged);
            // 
            // nudBrightness
            // 
            resources.ApplyResources(this.nudBrightness, "nudBrightness");
            this.nudBrightness.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.nudBrightness.Minimum = new decimal(new int[] {
            255,
            0,
            0,
            -2147483648});
            this.nudBrightness.Name = "nudBrightness";
            this.nudBrightness.ValueChanged += new System.EventHandler(this.nudBrightness_ValueChanged);
            // 
            // nudContrast
            // 
            resources.ApplyResources(this.nudContrast, "nudContrast");
            this.nudContrast.DecimalPlaces = 2;
            this.nudContrast.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.nudContrast.Maximum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.nudContrast.Name = "nudContrast";
            this.nudContrast.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudContrast.ValueChanged += new System.EventHandler(this.nudContrast_ValueChanged);
            // 
            // lblDetectionRangeValue
            // 
            resources.ApplyResources(this.lblDetectionRangeValue, "lblDetectionRangeValue");
            this.lblDetectionRangeValue.Name = "lblDetectionRangeValue";
            // 
            // lblBrightnessValue
            // 
            resources.ApplyResources(this.lblBrightnessValue, "lblBrightnessValue");
            this.lblBrightnessValue.Name = "lblBrightnessValue";
            // 
            // lblContrastValue
            // 
            resources.ApplyResources(this.lblContrastValue, "lblContrastValue");
            this.lblContrastValue.Name = "lblContrastValue";
            // 
            // lblMarkerColor
            // 
            resources.ApplyResources(this.lblMarkerColor, "lblMarkerColor");
            this.lblMarkerColor.Name = "lblMarkerColor";
            // 
            // cbxMarkerColor
            // 
            resources.ApplyResources(this.cbxMarkerColor, "cbxMarkerColor");
            this.cbxMarkerColor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxMarkerColor.FormattingEnabled = true;
            this.cbxMarkerColor.Items.AddRange(new object[] {
            resources.GetString("cbxMarkerColor.Items"),
            resources.GetString("cbxMarkerColor.Items1"),
            resources.GetString("cbxMarkerColor.Items2")});
            this.cbxMarkerColor.Name = "cbxMarkerColor";
            this.cbxMarkerColor.SelectedIndexChanged += new System.EventHandler(this.cbxMarkerColor_SelectedIndexChanged);
            // 
            // SimpleAdjustmentForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblMarkerColor);
            this.Controls.Add(this.cbxMarkerColor);
            this.Controls.Add(this.lblContrastValue);
            this.Controls.Add(this.lblBrightnessValue);
            this.Controls.Add(this.lblDetectionRangeValue);
            this.Controls.Add(this.nudContrast);
            this.Controls.Add(this.nudBrightness);
            this.Controls.Add(this.nudDetectionRange);
            this.Controls.Add(this.trackBarContrast);
            this.Controls.Add(this.lblContrast);
            this.Controls.Add(this.trackBarBrightness);
            this.Controls.Add(this.lblBrightness);
            this.Controls.Add(this.trackBarDetectionRange);
            this.Controls.Add(this.lblDetectionRange);
            this.Controls.Add(this.lblDetectionMode);
            this.Controls.Add(this.lblProcessingMode);
            this.Controls.Add(this.cbxProcessingMode);
            this.Controls.Add(this.cbxDetectionMode);
            this.Controls.Add(this.cbxAutoAdjustDetectionRange);
            this.Controls.Add(this.pbxCaputure);
            this.Controls.Add(this.btnConditionDelete);
            this.Controls.Add(this.btnConditionSave);
            this.Controls.Add(this.cbxCondition);
            this.Controls.Add(this.btnReset);
            this.Controls.Add(this.btnGrab);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "SimpleAdjustmentForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SimpleAdjustmentForm_FormClosing);
            this.Load += new System.EventHandler(this.SimpleAdjustmentForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbxCaputure)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarDetectionRange)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarBrightness)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarContrast)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudDetectionRange)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudBrightness)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudContrast)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnGrab;
        private System.Windows.Forms.Button btnReset;
        private OBSCURAS.Forms.CustomControl.CustomComboBox cbxCondition;
        private System.Windows.Forms.Button btnConditionSave;
        private System.Windows.Forms.Button btnConditionDelete;
        private System.Windows.Forms.PictureBox pbxCaputure;
        private System.Windows.Forms.CheckBox cbxAutoAdjustDetectionRange;
        private OBSCURAS.Forms.CustomControl.CustomComboBox cbxDetectionMode;
        private OBSCURAS.Forms.CustomControl.CustomComboBox cbxProcessingMode;
        private System.Windows.Forms.Label lblProcessingMode;
        private System.Windows.Forms.Label lblDetectionMode;
        private System.Windows.Forms.TrackBar trackBarDetectionRange;
        private System.Windows.Forms.Label lblDetectionRange;
        private System.Windows.Forms.TrackBar trackBarBrightness;
        private System.Windows.Forms.Label lblBrightness;
        private System.Windows.Forms.TrackBar trackBarContrast;
        private System.Windows.Forms.Label lblContrast;
        private System.Windows.Forms.NumericUpDown nudDetectionRange;
        private System.Windows.Forms.NumericUpDown nudBrightness;
        private System.Windows.Forms.NumericUpDown nudContrast;
        private System.Windows.Forms.Label lblDetectionRangeValue;
        private System.Windows.Forms.Label lblBrightnessValue;
        private System.Windows.Forms.Label lblContrastValue;
        private System.Windows.Forms.Label lblMarkerColor;
        private OBSCURAS.Forms.CustomControl.CustomComboBox cbxMarkerColor;
    }
}
