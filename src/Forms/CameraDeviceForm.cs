/*
 * Shows the camera device settings in a single reused window. On load it fills five text boxes
 * from the camera device JSON. Save checks the name and IP address, writes a new file from the
 * boxes, reloads the JSON and closes. A disposed window is replaced by a fresh one the next time
 * the instance is requested.
 */
using OBSCURAS.Common;
using OBSCURAS.Json;
using OBSCURAS.Log;
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace OBSCURAS.Forms
{
    /// <summary>
    /// カメラ確認フォーム（CameraDevice.json の表示・登録）
    /// </summary>
    public class CameraDeviceForm : BaseForm
    {
        // インスタンス
        private static CameraDeviceForm _CameraDeviceForm = null;

        /// <summary>
        /// Supplies the camera device file path, used both to tell a missing file from an
        /// unreadable one and as the save target.
        /// </summary>
        private Const _Const = new Const();

        private Label lblNo;
        private TextBox txtNo;
        private Label lblInputName;
        private TextBox txtInputName;
        private Label lblModel;
        private TextBox txtModel;
        private Label lblDeviceID;
        private TextBox txtDeviceID;
        private Label lblIPAddress;
        private TextBox txtIPAddress;
        private Button btnSave;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private CameraDeviceForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// カメラ確認画面のインスタンスを返す
        /// </summary>
        internal static CameraDeviceForm GetCameraDeviceFormInstance
        {
            get
            {
                // A disposed window cannot be shown again, so a new one is created; otherwise the
                // same window is returned.
                if (_CameraDeviceForm == null || _CameraDeviceForm.IsDisposed)
                {
                    _CameraDeviceForm = new CameraDeviceForm();
                }
                return _CameraDeviceForm;
            }
        }

        /// <summary>
        /// 画面インスタンスを解放する
        /// </summary>
        public static void ReleaseFormInstance()
        {
            // The base helper ignores a null or disposed instance.
            BaseForm.ReleaseFormInstance(_CameraDeviceForm);
        }

        /// <summary>
        /// [Event] Form Loaded
        /// </summary>
        private void CameraDeviceForm_Load(object sender, EventArgs e)
        {
            CameraDeviceJson.RenewJson();
            var root = CameraDeviceJson.GetInstance().CameraDeviceRootItem;
            // A file that exists but could not be read is reported; a missing file starts empty.
            if (root == null && File.Exists(this._Const.FILE_NAME_CAMERA_DEVICE))
            {
                this.ShowErrorDialog(Properties.Resources.ErrorMessageFailedUpdateCameraList, Properties.Resources.ErrorMessageTitle);
            }
            // Without a root, an empty CameraDevice is used, and null values leave the boxes
            // empty.
            var device = root?.CameraDevice ?? new CameraDevice();
            this.txtNo.Text = device.No;
            this.txtInputName.Text = device.InputName;
            this.txtModel.Text = device.Model;
            this.txtDeviceID.Text = device.DeviceID;
            this.txtIPAddress.Text = device.IPAddress;
        }

        /// <summary>
        /// 登録ボタン
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            // IsNullOrEmpty lets a name made only of spaces through.
            if (string.IsNullOrEmpty(this.txtInputName.Text))
            {
                this.ShowErrorDialog(Properties.Resources.MessageNoInputDeviceName, Properties.Resources.ErrorMessageTitle);
                return;
            }
            IPAddress address;
            if (!IPAddress.TryParse(this.txtIPAddress.Text, out address))
            {
                this.ShowErrorDialog(Properties.Resources.MessageIncorrectlyIP, Properties.Resources.ErrorMessageTitle);
                return;
            }

            try
            {
                // A new root is built from the boxes rather than changing the loaded one.
                var root = new CameraDeviceRoot();
                root.CameraDevice.No = this.txtNo.Text;
                root.CameraDevice.InputName = this.txtInputName.Text;
                root.CameraDevice.Model = this.txtModel.Text;
                root.CameraDevice.DeviceID = this.txtDeviceID.Text;
                root.CameraDevice.IPAddress = this.txtIPAddress.Text;
                Json.Utility.WriteJson(root, this._Const.FILE_NAME_CAMERA_DEVICE);
                // Reloaded after writing, and the form closes only if the write and the reload
                // both succeed, so a failure keeps the input for another try.
                CameraDeviceJson.RenewJson();
                this.Close();
            }
            catch (Exception ex)
            {
                // The exception goes to the log, and the user sees only the resource message.
                Loggg.ExceptionError("Failed regist camera device.", ex);
                this.ShowErrorDialog(Properties.Resources.ErrorMessageFailedRegistCameraDevice, Properties.Resources.ErrorMessageTitle);
            }
        }

        /// <summary>
        /// デザイナー サポートに必要なメソッド
        /// </summary>
        private void InitializeComponent()
        {
            this.lblNo = new Label();
            this.txtNo = new TextBox();
            this.lblInputName = new Label();
            this.txtInputName = new TextBox();
            this.lblModel = new Label();
            this.txtModel = new TextBox();
            this.lblDeviceID = new Label();
            this.txtDeviceID = new TextBox();
            this.lblIPAddress = new Label();
            this.txtIPAddress = new TextBox();
            this.btnSave = new Button();
            this.SuspendLayout();
            // 
            // lblNo / txtNo
            // 
            this.lblNo.AutoSize = true;
            this.lblNo.Location = new System.Drawing.Point(12, 15);
            this.lblNo.Text = "No.";
            this.txtNo.Location = new System.Drawing.Point(120, 12);
            this.txtNo.Name = "txtNo";
            this.txtNo.Size = new System.Drawing.Size(180, 20);
            // 
            // lblInputName / txtInputName
            // 
            this.lblInputName.AutoSize = true;
            this.lblInputName.Location = new System.Drawing.Point(12, 45);
            this.lblInputName.Text = "Input name";
            this.txtInputName.Location = new System.Drawing.Point(120, 42);
            this.txtInputName.Name = "txtInputName";
            this.txtInputName.Size = new System.Drawing.Size(180, 20);
            // 
            // lblModel / txtModel
            // 
            this.lblModel.AutoSize = true;
            this.lblModel.Location = new System.Drawing.Point(12, 75);
            this.lblModel.Text = "Model";
            this.txtModel.Location = new System.Drawing.Point(120, 72);
            this.txtModel.Name = "txtModel";
            this.txtModel.Size = new System.Drawing.Size(180, 20);
            // 
            // lblDeviceID / txtDeviceID
            // 
            this.lblDeviceID.AutoSize = true;
            this.lblDeviceID.Location = new System.Drawing.Point(12, 105);
            this.lblDeviceID.Text = Properties.Resources.LabelCameraID;
            this.txtDeviceID.Location = new System.Drawing.Point(120, 102);
            this.txtDeviceID.Name = "txtDeviceID";
            this.txtDeviceID.Size = new System.Drawing.Size(180, 20);
            // 
            // lblIPAddress / txtIPAddress
            // 
            this.lblIPAddress.AutoSize = true;
            this.lblIPAddress.Location = new System.Drawing.Point(12, 135);
            this.lblIPAddress.Text = "IP address";
            this.txtIPAddress.Location = new System.Drawing.Point(120, 132);
            this.txtIPAddress.Name = "txtIPAddress";
            this.txtIPAddress.Size = new System.Drawing.Size(180, 20);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(200, 165);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(100, 25);
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            // 
            // CameraDeviceForm
            // 
            this.ClientSize = new System.Drawing.Size(314, 202);
            this.Controls.AddRange(new Control[] { this.lblNo, this.txtNo, this.lblInputName, this.txtInputName, this.lblModel, this.txtModel,
                this.lblDeviceID, this.txtDeviceID, this.lblIPAddress, this.txtIPAddress, this.btnSave });
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "CameraDeviceForm";
            this.Text = Properties.Resources.IconMenuCamera;
            this.Load += new EventHandler(this.CameraDeviceForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
