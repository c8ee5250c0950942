/*
 * Edits the process settings held by ProcSettingJson. On load, the values in the cached settings
 * root are copied into the controls. Save first checks the IP address text. It then copies the
 * control values back into that same cached object, writes the JSON, and closes the form. An
 * invalid address leaves the settings untouched and the form open. There is one cached instance,
 * built again after disposal.
 */
using OBSCURAS.Json;
using System;
using System.Net;
using System.Windows.Forms;

namespace OBSCURAS.Forms
{
    /// <summary>
    /// 設定値変更フォーム（ProcSetting）
    /// </summary>
    public class SettingForm : BaseForm
    {
        // インスタンス
        private static SettingForm _SettingForm = null;

        private Label lblIpAddress;
        private TextBox txtIpAddress;
        private Label lblPort;
        private NumericUpDown nudPort;
        private Label lblMaxSizeRollBackups;
        private NumericUpDown nudMaxSizeRollBackups;
        private CheckBox cbxShowDetectEdgeResult;
        private Button btnSave;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private SettingForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 設定値変更画面のインスタンスを返す
        /// </summary>
        internal static SettingForm GetSettingFormInstance()
        {
            if (_SettingForm == null || _SettingForm.IsDisposed)
            {
                _SettingForm = new SettingForm();
            }
            return _SettingForm;
        }

        /// <summary>
        /// 画面インスタンスを解放する
        /// </summary>
        public static void ReleaseFormInstance()
        {
            BaseForm.ReleaseFormInstance(_SettingForm);
        }

        /// <summary>
        /// [Event] Form Loaded
        /// </summary>
        private void SettingForm_Load(object sender, EventArgs e)
        {
            var setting = ProcSettingJson.GetProcSettingRoot().ProcSetting;
            this.txtIpAddress.Text = setting.IpAddress;
            // Assigning a NumericUpDown value outside Minimum..Maximum throws
            // ArgumentOutOfRangeException. The stored port must therefore be within 0–65535, and
            // the backup count within 0–1000.
            this.nudPort.Value = setting.Port;
            this.nudMaxSizeRollBackups.Value = setting.MaxSizeRollBackups;
            this.cbxShowDetectEdgeResult.Checked = setting.ShowDetectEdgeResult;
        }

        /// <summary>
        /// 保存ボタン
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            IPAddress address;
            // IPAddress.TryParse accepts both IPv4 and IPv6 text. The text is stored exactly as
            // typed, not as the parsed address.
            if (!IPAddress.TryParse(this.txtIpAddress.Text, out address))
            {
                this.ShowErrorDialog(Properties.Resources.MessageIncorrectlyIP, Properties.Resources.ErrorMessageTitle);
                return;
            }

            // The cached settings are changed and written back; the server reads them at its next start.
            var setting = ProcSettingJson.GetProcSettingRoot().ProcSetting;
            setting.IpAddress = this.txtIpAddress.Text;
            // These casts cannot overflow, because the controls cap the values at 65535 and 1000
            // and show no decimal places.
            setting.Port = (int)this.nudPort.Value;
            setting.MaxSizeRollBackups = (int)this.nudMaxSizeRollBackups.Value;
            setting.ShowDetectEdgeResult = this.cbxShowDetectEdgeResult.Checked;
            ProcSettingJson.WriteJson();
            // Closing is the last step, so an exception from WriteJson would leave the form open.
            this.Close();
        }

        /// <summary>
        /// デザイナー サポートに必要なメソッド
        /// </summary>
        private void InitializeComponent()
        {
            this.lblIpAddress = new Label();
            this.txtIpAddress = new TextBox();
            this.lblPort = new Label();
            this.nudPort = new NumericUpDown();
            this.lblMaxSizeRollBackups = new Label();
            this.nudMaxSizeRollBackups = new NumericUpDown();
            this.cbxShowDetectEdgeResult = new CheckBox();
            this.btnSave = new Button();
            this.SuspendLayout();
            // 
            // lblIpAddress
            // 
            this.lblIpAddress.AutoSize = true;
            this.lblIpAddress.Location = new System.Drawing.Point(12, 15);
            this.lblIpAddress.Text = "IP address";
            // 
            // txtIpAddress
            // 
            this.txtIpAddress.Location = new System.Drawing.Point(150, 12);
            this.txtIpAddress.Name = "txtIpAddress";
            this.txtIpAddress.Size = new System.Drawing.Size(150, 20);
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(12, 45);
            this.lblPort.Text = "Port";
            // 
            // nudPort
            // 
            this.nudPort.Location = new System.Drawing.Point(150, 42);
            this.nudPort.Maximum = 65535;
            this.nudPort.Name = "nudPort";
            this.nudPort.Size = new System.Drawing.Size(150, 20);
            // 
            // lblMaxSizeRollBackups
            // 
            this.lblMaxSizeRollBackups.AutoSize = true;
            this.lblMaxSizeRollBackups.Location = new System.Drawing.Point(12, 75);
            this.lblMaxSizeRollBackups.Text = "Log backups";
            // 
            // nudMaxSizeRollBackups
            // 
            this.nudMaxSizeRollBackups.Location = new System.Drawing.Point(150, 72);
            this.nudMaxSizeRollBackups.Maximum = 1000;
            this.nudMaxSizeRollBackups.Name = "nudMaxSizeRollBackups";
            this.nudMaxSizeRollBackups.Size = new System.Drawing.Size(150, 20);
            // 
            // cbxShowDetectEdgeResult
            // 
            this.cbxShowDetectEdgeResult.AutoSize = true;
            this.cbxShowDetectEdgeResult.Location = new System.Drawing.Point(12, 102);
            this.cbxShowDetectEdgeResult.Name = "cbxShowDetectEdgeResult";
            this.cbxShowDetectEdgeResult.Text = "Show edge detection result";
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(200, 132);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(100, 25);
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            // 
            // SettingForm
            // 
            this.ClientSize = new System.Drawing.Size(314, 170);
            this.Controls.Add(this.lblIpAddress);
            this.Controls.Add(this.txtIpAddress);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.nudPort);
            this.Controls.Add(this.lblMaxSizeRollBackups);
            this.Controls.Add(this.nudMaxSizeRollBackups);
            this.Controls.Add(this.cbxShowDetectEdgeResult);
            this.Controls.Add(this.btnSave);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "SettingForm";
            this.Text = Properties.Resources.IconMenuSetting;
            this.Load += new EventHandler(this.SettingForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
