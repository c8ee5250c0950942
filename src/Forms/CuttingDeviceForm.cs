/*
 * Lists the cut devices currently connected and those registered in the cut device JSON file, and
 * lets the user register or delete entries. Selecting a connected row fills the model and port
 * inputs. Register appends a numbered entry built from those inputs and that row, rewrites the
 * file, renews CutDeviceJson, then searches the new device's camera ID behind a modal wait dialog.
 * Delete removes the entry at the selected registered row's index. A cancellation token shared
 * with the search is cancelled when the form closes.
 */
using OBSCURAS.Camera;
using OBSCURAS.Common;
using OBSCURAS.Common.DialogFormAction;
using OBSCURAS.Controllers;
using OBSCURAS.ExternalComm;
using OBSCURAS.Json;
using OBSCURAS.Log;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace OBSCURAS.Forms
{
    /// <summary>
    /// 断断装置フォーム（接続中の装置を CutDevice.json に登録・削除）
    /// </summary>
    public class CuttingDeviceForm : BaseForm
    {
        // インスタンス
        private static CuttingDeviceForm _CuttingDeviceForm = null;

        /// <summary>
        /// Supplies FILE_NAME_CUT_DEVICE, the file read and rewritten by Register and Delete.
        /// </summary>
        private Const _Const = new Const();
        private CutDeviceController _CutDeviceController = new CutDeviceController();
        /// <summary>
        /// Row i of dgvDeviceList always shows _DeviceList[i], which both the selection handler and
        /// Register rely on.
        /// </summary>
        private List<ConnectCutDevice> _DeviceList = new List<ConnectCutDevice>();

        /// <summary>
        /// Cancels a camera ID search still running when the screen closes.
        /// </summary>
        private CancellationTokenSource _CancelTokenSource = new CancellationTokenSource();

        private DataGridView dgvDeviceList;
        private Button btnUpdate;
        private Label lblModel;
        private ComboBox cbxModel;
        private Label lblPort;
        private TextBox txtPort;
        private Button btnRegist;
        private DataGridView dgvCutDevice;
        private Button btnDelete;
        private Label lblCameraId;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private CuttingDeviceForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 断断装置画面のインスタンスを返す
        /// </summary>
        internal static CuttingDeviceForm GetCutDeviceFormInstance
        {
            get
            {
                // A closed form is disposed, so the next request builds a new form with a new
                // token source.
                if (_CuttingDeviceForm == null || _CuttingDeviceForm.IsDisposed)
                {
                    _CuttingDeviceForm = new CuttingDeviceForm();
                }
                return _CuttingDeviceForm;
            }
        }

        public static bool IsOpend()
        {
            if (_CuttingDeviceForm == null || _CuttingDeviceForm.IsDisposed)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 画面インスタンスを解放する
        /// </summary>
        public static void ReleaseFormInstance()
        {
            BaseForm.ReleaseFormInstance(_CuttingDeviceForm);
        }

        /// <summary>
        /// [Event] Form Loaded
        /// </summary>
        private void CuttingDeviceForm_Load(object sender, EventArgs e)
        {
            // 機種リスト
            ModelJson.RenewJson();
            // When the model file fails to load, the combo box stays empty, so Register returns
            // early because no model can be selected.
            var modelRoot = ModelJson.GetInstance().ModelRootItem;
            if (modelRoot == null)
            {
                this.ShowErrorDialog(Properties.Resources.ErrorMessageFailedLoadModelFile, Properties.Resources.ErrorMessageTitle);
            }
            else
            {
                foreach (var model in modelRoot.Model)
                {
                    this.cbxModel.Items.Add(model.ModelName);
                }
            }

            // The connected list is built before the registered list, and both are built on every
            // load.
            this.UpdateDeviceList();
            this.ShowCutDeviceList();
        }

        /// <summary>
        /// [Event] Form closed
        /// </summary>
        private void CuttingDeviceForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Stops a camera ID search still running through the token handed to
            // SearchCameraIdAction.
            this._CancelTokenSource.Cancel();
        }

        /// <summary>
        /// 更新ボタン
        /// </summary>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            this.UpdateDeviceList();
        }

        /// <summary>
        /// 接続中の装置一覧を表示
        /// </summary>
        private void UpdateDeviceList()
        {
            // GetDeviceList logs its failure and returns null.
            List<ConnectCutDevice> list = this._CutDeviceController.GetDeviceList();
            // A failed lookup is shown once and treated as an empty list, so the grid is cleared
            // instead of keeping stale rows.
            if (list == null)
            {
                this.ShowErrorDialog(Properties.Resources.ErrorMessageFailedUpdateCutDeviceList, Properties.Resources.ErrorMessageTitle);
                list = new List<ConnectCutDevice>();
            }

            // The list is replaced before rows are added, so SelectionChanged raised while adding
            // rows indexes the new list.
            this._DeviceList = list;
            this.dgvDeviceList.Rows.Clear();
            foreach (var device in list)
            {
                this.dgvDeviceList.Rows.Add(device.ModelName, device.DeviceName, device.OutputPort, device.IPAddress, device.CameraId);
            }
        }

        /// <summary>
        /// 登録済みの装置一覧を表示
        /// </summary>
        private void ShowCutDeviceList()
        {
            this.dgvCutDevice.Rows.Clear();
            // Reads the cached root from CutDeviceJson, which is why Register and Delete renew it
            // before calling here; a null root leaves the grid empty.
            var root = CutDeviceJson.GetInstance().CutDeviceRootItem;
            if (root == null)
            {
                return;
            }
            foreach (var device in root.CutDevice)
            {
                this.dgvCutDevice.Rows.Add(device.No, device.Model, device.DeviceName, device.Port, device.IPAddress);
            }
        }

        /// <summary>
        /// [Event] 接続中の装置の選択
        /// </summary>
        private void dgvDeviceList_SelectionChanged(object sender, EventArgs e)
        {
            // Guards against no current row and against a row index beyond the list while the grid
            // is being refilled.
            if (this.dgvDeviceList.CurrentRow == null || this._DeviceList.Count <= this.dgvDeviceList.CurrentRow.Index)
            {
                return;
            }
            var device = this._DeviceList[this.dgvDeviceList.CurrentRow.Index];
            this.cbxModel.SelectedItem = device.ModelName;
            this.txtPort.Text = device.OutputPort;
        }

        /// <summary>
        /// 登録ボタン
        /// </summary>
        private void btnRegist_Click(object sender, EventArgs e)
        {
            if (this.dgvDeviceList.CurrentRow == null || this.cbxModel.SelectedItem == null)
            {
                return;
            }
            // An empty port blocks registration with a caution message.
            if (string.IsNullOrEmpty(this.txtPort.Text))
            {
                MessageBox.Show(Properties.Resources.CautionMessageNullPort, Properties.Resources.CautionMessageTitle);
                return;
            }

            // Name and IP come from the connected device, while the model and port come from the
            // inputs, which may differ from the row.
            var device = this._DeviceList[this.dgvDeviceList.CurrentRow.Index];
            var cutDevice = new CutDevice
            {
                Model = (string)this.cbxModel.SelectedItem,
                Port = this.txtPort.Text,
                DeviceName = device.DeviceName,
                IPAddress = device.IPAddress,
            };
            try
            {
                // A missing or unreadable file yields a new root, so the first registration gets
                // No "1".
                var root = Json.Utility.ReadJson<CutDeviceRoot>(this._Const.FILE_NAME_CUT_DEVICE) ?? new CutDeviceRoot();
                // No is the entry count after adding, as a string; with two entries already
                // stored, the new one gets "3".
                cutDevice.No = (root.CutDevice.Count + 1).ToString();
                root.CutDevice.Add(cutDevice);
                Json.Utility.WriteJson(root, this._Const.FILE_NAME_CUT_DEVICE);
                // Renewed after the write so ShowCutDeviceList sees the new entry.
                CutDeviceJson.RenewJson();
            }
            catch (Exception ex)
            {
                Loggg.ExceptionError("Failed regist cut device.", ex);
                this.ShowErrorDialog(Properties.Resources.ErrorMessageFailedRegistCutDevice, Properties.Resources.ErrorMessageTitle);
                // A failed registration skips the list refresh and the camera ID search.
                return;
            }
            this.ShowCutDeviceList();

            // 登録した装置のカメラIDを探索
            this.lblCameraId.Text = Properties.Resources.Connectting;
            // The search gets the form's token, so closing the form cancels it.
            var action = new SearchCameraIdAction(cutDevice, new TokenTransporter { Token = this._CancelTokenSource.Token });
            new WaitDialog(action, Properties.Resources.MessageBoxSearching).ShowDialog(this);
            // A null or empty CameraId is shown as disconnected; otherwise the label reads
            // "<camera ID label>: <id>".
            this.lblCameraId.Text = string.IsNullOrEmpty(action.CameraId)
                ? Properties.Resources.DisConnected
                : string.Format("{0}: {1}", Properties.Resources.LabelCameraID, action.CameraId);
        }

        /// <summary>
        /// 削除ボタン
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (this.dgvCutDevice.CurrentRow == null)
            {
                return;
            }
            try
            {
                // The grid row index is used as the list index, which matches because
                // ShowCutDeviceList adds rows in the list's order.
                var root = Json.Utility.ReadJson<CutDeviceRoot>(this._Const.FILE_NAME_CUT_DEVICE);
                root.CutDevice.RemoveAt(this.dgvCutDevice.CurrentRow.Index);
                Json.Utility.WriteJson(root, this._Const.FILE_NAME_CUT_DEVICE);
                CutDeviceJson.RenewJson();
            }
            catch (Exception ex)
            {
                Loggg.ExceptionError("Failed delete cut device.", ex);
                this.ShowErrorDialog(Properties.Resources.ErrorMessageFailedDelete, Properties.Resources.ErrorMessageTitle);
            }
            // Refreshed even after a failure, so the grid matches what CutDeviceJson holds.
            this.ShowCutDeviceList();
        }

        /// <summary>
        /// カメラID探索（待機画面の裏で実行）
        /// </summary>
        private class SearchCameraIdAction : IBackgroundAction
        {
            private CutDevice _CutDevice;
            private TokenTransporter _TokenTransporter;

            /// <summary>
            /// Set by ExeAction and read by the form after the wait dialog closes; it stays null if
            /// the action never runs.
            /// </summary>
            public string CameraId { get; private set; }

            public SearchCameraIdAction(CutDevice cutDevice, TokenTransporter tokenTransporter)
            {
                this._CutDevice = cutDevice;
                this._TokenTransporter = tokenTransporter;
            }

            public void ExeAction()
            {
                string cameraId;
                // SearcIpAddress returns the found ID through its out parameter, and the token
                // transporter carries the form's cancellation token.
                new CameraAccess().SearcIpAddress(this._CutDevice, out cameraId, this._TokenTransporter);
                this.CameraId = cameraId;
            }
        }

        /// <summary>
        /// デザイナー サポートに必要なメソッド
        /// </summary>
        private void InitializeComponent()
        {
            this.dgvDeviceList = new DataGridView();
            this.btnUpdate = new Button();
            this.lblModel = new Label();
            this.cbxModel = new ComboBox();
            this.lblPort = new Label();
            this.txtPort = new TextBox();
            this.btnRegist = new Button();
            this.dgvCutDevice = new DataGridView();
            this.btnDelete = new Button();
            this.lblCameraId = new Label();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDeviceList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvCutDevice)).BeginInit();
            this.SuspendLayout();
            // 
            // dgvDeviceList
            // 
            this.dgvDeviceList.AllowUserToAddRows = false;
            this.dgvDeviceList.AllowUserToDeleteRows = false;
            this.dgvDeviceList.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvDeviceList.Columns.Add("ModelName", "Model");
            this.dgvDeviceList.Columns.Add("DeviceName", "Device");
            this.dgvDeviceList.Columns.Add("OutputPort", "Port");
            this.dgvDeviceList.Columns.Add("IPAddress", "IP address");
            this.dgvDeviceList.Columns.Add("CameraId", Properties.Resources.LabelCameraID);
            this.dgvDeviceList.Location = new System.Drawing.Point(12, 12);
            this.dgvDeviceList.MultiSelect = false;
            this.dgvDeviceList.Name = "dgvDeviceList";
            this.dgvDeviceList.ReadOnly = true;
            this.dgvDeviceList.RowHeadersVisible = false;
            this.dgvDeviceList.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dgvDeviceList.Size = new System.Drawing.Size(560, 150);
            this.dgvDeviceList.SelectionChanged += new EventHandler(this.dgvDeviceList_SelectionChanged);
            // 
            // btnUpdate
            // 
            this.btnUpdate.Location = new System.Drawing.Point(472, 168);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(100, 25);
            this.btnUpdate.Text = "Update";
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Click += new EventHandler(this.btnUpdate_Click);
            // 
            // lblModel / cbxModel
            // 
            this.lblModel.AutoSize = true;
            this.lblModel.Location = new System.Drawing.Point(12, 205);
            this.lblModel.Text = "Model";
            this.cbxModel.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbxModel.Location = new System.Drawing.Point(60, 202);
            this.cbxModel.Name = "cbxModel";
            this.cbxModel.Size = new System.Drawing.Size(150, 21);
            // 
            // lblPort / txtPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(225, 205);
            this.lblPort.Text = "Port";
            this.txtPort.Location = new System.Drawing.Point(260, 202);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size(80, 20);
            // 
            // btnRegist
            // 
            this.btnRegist.Location = new System.Drawing.Point(472, 200);
            this.btnRegist.Name = "btnRegist";
            this.btnRegist.Size = new System.Drawing.Size(100, 25);
            this.btnRegist.Text = "Register";
            this.btnRegist.UseVisualStyleBackColor = true;
            this.btnRegist.Click += new EventHandler(this.btnRegist_Click);
            // 
            // dgvCutDevice
            // 
            this.dgvCutDevice.AllowUserToAddRows = false;
            this.dgvCutDevice.AllowUserToDeleteRows = false;
            this.dgvCutDevice.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvCutDevice.Columns.Add("No", "No.");
            this.dgvCutDevice.Columns.Add("Model", "Model");
            this.dgvCutDevice.Columns.Add("DeviceName", "Device");
            this.dgvCutDevice.Columns.Add("Port", "Port");
            this.dgvCutDevice.Columns.Add("IPAddress", "IP address");
            this.dgvCutDevice.Location = new System.Drawing.Point(12, 235);
            this.dgvCutDevice.MultiSelect = false;
            this.dgvCutDevice.Name = "dgvCutDevice";
            this.dgvCutDevice.ReadOnly = true;
            this.dgvCutDevice.RowHeadersVisible = false;
            this.dgvCutDevice.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dgvCutDevice.Size = new System.Drawing.Size(560, 100);
            // 
            // lblCameraId
            // 
            this.lblCameraId.AutoSize = true;
            this.lblCameraId.Location = new System.Drawing.Point(12, 347);
            this.lblCameraId.Name = "lblCameraId";
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(472, 341);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(100, 25);
            this.btnDelete.Text = "Delete";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new EventHandler(this.btnDelete_Click);
            // 
            // CuttingDeviceForm
            // 
            this.ClientSize = new System.Drawing.Size(584, 378);
            this.Controls.AddRange(new Control[] { this.dgvDeviceList, this.btnUpdate, this.lblModel, this.cbxModel, this.lblPort, this.txtPort,
                this.btnRegist, this.dgvCutDevice, this.lblCameraId, this.btnDelete });
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "CuttingDeviceForm";
            this.Text = Properties.Resources.IconMenuCutDevice;
            this.Load += new EventHandler(this.CuttingDeviceForm_Load);
            this.FormClosed += new FormClosedEventHandler(this.CuttingDeviceForm_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.dgvDeviceList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvCutDevice)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
