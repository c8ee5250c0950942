/*
 * Lets the user view and change one camera's exposure, gain and white balance values while the
 * form is open. On load it pauses the communication check and lists the connected devices.
 * Choosing one of them reopens the camera on that device, and each selection reads the camera's
 * values into _CameraSettingRoot and then into the controls. Every control edit goes through
 * Setting_Changed, which writes that one parameter to the camera and into the held settings,
 * except while _IsLoading is set. The import, export and default buttons replace, save or reset
 * the settings, and closing passes _ClosingConfig with the held settings to a closing action run
 * behind a wait dialog.
 */
using OBSCURAS.Camera;
using OBSCURAS.Common.DialogFormAction;
using OBSCURAS.Controllers;
using OBSCURAS.Json;
using OBSCURAS.Log;
using OBSCURAS.SetteingFactory;
using Sentech.GenApiDotNET;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using static OBSCURAS.Json.CameraSettingJson;

namespace OBSCURAS.Forms
{
    /// <summary>
    /// カメラ設定フォーム（露光・ゲイン・ホワイトバランス）
    /// </summary>
    public class CameraSettingForm : BaseForm
    {
        // インスタンス
        private static CameraSettingForm _CameraSettingForm = null;

        /// <summary>
        /// Used only at load, to list the connected devices offered as cameras.
        /// </summary>
        private CutDeviceController _CutDeviceController = new CutDeviceController();
        /// <summary>
        /// Kept in the same order as the combo box items after index 0, so combo index i maps to
        /// _DeviceList[i - 1].
        /// </summary>
        private List<ConnectCutDevice> _DeviceList = new List<ConnectCutDevice>();
        /// <summary>
        /// Starts from defaults, is overwritten field by field by ReadCameraParameter, is replaced
        /// by Import, is written by Export and is handed to the closing action; Setting_Changed
        /// keeps it in step with each control edit.
        /// </summary>
        private CameraSettingRoot _CameraSettingRoot = CameraSettingJson.SetDefault();
        /// <summary>
        /// Collects the flags and results recorded during the form's lifetime, which FormClosing
        /// passes to CameraSettingFormClosingAction.
        /// </summary>
        private CameraSettingFormClosingConfig _ClosingConfig = new CameraSettingFormClosingConfig();

        /// <summary>
        /// True while the controls are filled from the camera, so that filling them writes nothing back.
        /// </summary>
        private bool _IsLoading;

        private Label lblCamera;
        private ComboBox cbxUseCamera;
        private Label lblCameraStatus;
        private TabControl tabSetting;
        private TabPage tabExposure;
        private TabPage tabGain;
        private TabPage tabWhiteBalance;
        private CheckBox cbxExposureOfFrameRate;
        private CheckBox cbxAutoExposure;
        private NumericUpDown nudExposureTime;
        private NumericUpDown nudExposureLimitMin;
        private NumericUpDown nudExposureLimitMax;
        private NumericUpDown nudAutoLuminanceTarget;
        private CheckBox cbxAutoGain;
        /// <summary>
        /// nudGainValue1 and nudGainValue2 both map to the camera's Gain node, under GainSelector 0
        /// and 1 respectively.
        /// </summary>
        private NumericUpDown nudGainValue1;
        private NumericUpDown nudGainValue2;
        private NumericUpDown nudGainLimitMin;
        private NumericUpDown nudGainLimitMax;
        private CheckBox cbxAutoWhiteBalance;
        /// <summary>
        /// The three ratios map to BalanceRatio under BalanceRatioSelector 0, 3 and 4, in that
        /// order.
        /// </summary>
        private NumericUpDown nudRatioRed;
        private NumericUpDown nudRatioGreen;
        private NumericUpDown nudRatioBlue;
        private Button btnImport;
        private Button btnExport;
        private Button btnDefault;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private CameraSettingForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// カメラ設定画面のインスタンスを返す
        /// </summary>
        internal static CameraSettingForm GetCameraSettingFormInstance
        {
            get
            {
                // A closed form is disposed, so asking for the instance again after closing builds
                // a fresh form with fresh fields.
                if (_CameraSettingForm == null || _CameraSettingForm.IsDisposed)
                {
                    _CameraSettingForm = new CameraSettingForm();
                }
                return _CameraSettingForm;
            }
        }

        /// <summary>
        /// Returns true while an instance exists and is not disposed, whether or not it is visible.
        /// </summary>
        public static bool IsOpend()
        {
            if (_CameraSettingForm == null || _CameraSettingForm.IsDisposed)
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
            BaseForm.ReleaseFormInstance(_CameraSettingForm);
        }

        /// <summary>
        /// [Event] Form Loaded
        /// </summary>
        private void CameraSettingForm_Load(object sender, EventArgs e)
        {
            // 画面表示中は通信確認を止める（閉じる処理で再開）
            ExternalComm.CommunicationSequencer.GetInstance().StopCommCheckTask();

            // Records the connection state at load (whether a cut device is configured and whether
            // the camera is open) so the closing action has it.
            this._ClosingConfig.ConnectedDeviceFormLoad = CutDeviceSettingsFactory.GetCutDevice() != null;
            this._ClosingConfig.ConnectedCameraFormLoad = CameraCommand.IsOpend;
            this._ClosingConfig.SaveImageFormat = "yyyyMMddHHmmss";

            // The tab is only removed from view; its controls are still filled by
            // ReadCameraParameter and still raise Setting_Changed.
            if (!AppSettingJson.GetAppSettingRoot().AppSetting.IsEnableGainTabInUserMode)
            {
                this.tabSetting.TabPages.Remove(this.tabGain);
            }

            // カメラ選択：未使用（接続中のカメラのまま）＋接続中の装置のカメラ
            this._DeviceList = this._CutDeviceController.GetDeviceList() ?? new List<ConnectCutDevice>();
            // Index 0 is the "no use" entry, which keeps the currently connected camera.
            this.cbxUseCamera.Items.Add(Properties.Resources.NoUseCamera);
            foreach (var device in this._DeviceList)
            {
                this.cbxUseCamera.Items.Add(device.CameraId);
            }
            // Changing from -1 to 0 raises SelectedIndexChanged, so this line is what first reads
            // the camera into the controls on load.
            this.cbxUseCamera.SelectedIndex = 0;
        }

        /// <summary>
        /// [Event] カメラの選択
        /// </summary>
        private void cbxUseCamera_SelectedIndexChanged(object sender, EventArgs e)
        {
            var cameraCommand = CameraCommand.Getinstance();
            // True when a listed device's camera is chosen instead of the "no use" entry.
            this._ClosingConfig.CbxUseCamera = 0 < this.cbxUseCamera.SelectedIndex;
            if (0 < this.cbxUseCamera.SelectedIndex)
            {
                // 選択した装置のカメラに接続し直す（閉じる処理で設定の装置のカメラに戻す）
                var device = this._DeviceList[this.cbxUseCamera.SelectedIndex - 1];
                // An open camera is closed first, so at most one camera is open when OpenCamera is
                // called.
                if (CameraCommand.IsOpend)
                {
                    cameraCommand.CloseCamera();
                }
                cameraCommand.OpenCamera(new CutDevice { Model = device.ModelName, DeviceName = device.DeviceName, Port = device.OutputPort, IPAddress = device.IPAddress });
                // Set even when the open fails, so going back to "no use" still reopens the
                // configured device's camera; LastCameraID likewise keeps the chosen ID.
                this._ClosingConfig.FlagCameraUsed = true;
                this._ClosingConfig.LastCameraID = device.CameraId;
                // A failed open is detected only through IsOpend afterward; ReadCameraParameter
                // then shows the disconnected state.
                if (!CameraCommand.IsOpend)
                {
                    this.ShowErrorDialog(Properties.Resources.ErrorMessageFailedConnectCamera, Properties.Resources.ErrorMessageTitle);
                }
            }
            else if (this._ClosingConfig.FlagCameraUsed)
            {
                // 未使用に戻したときは設定の装置のカメラに戻す
                if (CameraCommand.IsOpend)
                {
                    cameraCommand.CloseCamera();
                }
                cameraCommand.OpenCamera(CutDeviceSettingsFactory.GetCutDevice());
                this._ClosingConfig.FlagCameraUsed = false;
            }
            // Runs for every selection, so the controls always reflect whichever camera is now
            // open or show the disconnected state.
            this.ReadCameraParameter();
        }

        /// <summary>
        /// カメラの値を画面に表示
        /// </summary>
        private void ReadCameraParameter()
        {
            // Export is not toggled here, so the held settings can be saved even without a camera.
            this.lblCameraStatus.Text = CameraCommand.IsOpend ? CameraCommand.Getinstance().ConnectCameraId : Properties.Resources.DisconnectCamera;
            this.tabSetting.Enabled = CameraCommand.IsOpend;
            this.btnImport.Enabled = CameraCommand.IsOpend;
            this.btnDefault.Enabled = CameraCommand.IsOpend;
            if (!CameraCommand.IsOpend)
            {
                return;
            }

            var cameraCommand = CameraCommand.Getinstance();
            var setting = this._CameraSettingRoot.CameraSetting;
            // Unchecked maps to any non-zero ExposureMode; the auto flags below treat any non-zero
            // enum value as on.
            setting.ExposureOfFrameRate = cameraCommand.GetEnumValue("ExposureMode") == 0;
            setting.AutoExposure = cameraCommand.GetEnumValue("ExposureAuto") != 0;
            setting.ExposureTime = cameraCommand.GetFloatValue<FloatNode>("ExposureTime");
            setting.ExposureLimitMin = cameraCommand.GetFloatValue<FloatNode>("ExposureAutoLimitMin");
            setting.ExposureLimitMax = cameraCommand.GetFloatValue<FloatNode>("ExposureAutoLimitMax");
            // The int cast drops the fraction of each float gain and ratio value below, so a
            // camera value of 3.7 is shown and held as 3.
            setting.AutoLuminanceTarget = (int)cameraCommand.GetIntegerValue<IntegerNode>("AutoLuminanceTarget");
            setting.AutoGain = cameraCommand.GetEnumValue("GainAuto") != 0;
            // GainSelector decides which gain the Gain node reports, so it must be set before each
            // read; it is left at 1 afterward.
            cameraCommand.SetEnumParameter("GainSelector", 0);
            setting.GainValue1 = (int)cameraCommand.GetFloatValue<FloatNode>("Gain");
            cameraCommand.SetEnumParameter("GainSelector", 1);
            setting.GainValue2 = (int)cameraCommand.GetFloatValue<FloatNode>("Gain");
            setting.GainLimitMin = (int)cameraCommand.GetFloatValue<FloatNode>("GainAutoLimitMin");
            setting.GainLimitMax = (int)cameraCommand.GetFloatValue<FloatNode>("GainAutoLimitMax");
            setting.AutoWhiteBalance = cameraCommand.GetEnumValue("BalanceWhiteAuto") != 0;
            // Selects the ratio channel and reads BalanceRatio in one call, with selector values
            // 0, 3 and 4 for red, green and blue.
            setting.RatioRed = (int)cameraCommand.GetEnumAndNumericFloatParmeter("BalanceRatioSelector", "BalanceRatio", 0);
            setting.RatioGreen = (int)cameraCommand.GetEnumAndNumericFloatParmeter("BalanceRatioSelector", "BalanceRatio", 3);
            setting.RatioBlue = (int)cameraCommand.GetEnumAndNumericFloatParmeter("BalanceRatioSelector", "BalanceRatio", 4);

            // While this flag is set, each change event that ShowSetting raises returns at once in
            // Setting_Changed, so filling the controls writes nothing back to the camera and does
            // not switch selectors.
            this._IsLoading = true;
            this.ShowSetting();
            this._IsLoading = false;
        }

        /// <summary>
        /// 設定値を画面に表示（読み込み中でなければ変わった値はカメラに書かれる）
        /// </summary>
        private void ShowSetting()
        {
            // A control raises its change event only when its value really changes, so outside
            // loading only differing values reach Setting_Changed and the camera, in the order
            // assigned here.
            var setting = this._CameraSettingRoot.CameraSetting;
            this.cbxExposureOfFrameRate.Checked = setting.ExposureOfFrameRate;
            this.cbxAutoExposure.Checked = setting.AutoExposure;
            this.nudExposureTime.Value = (decimal)setting.ExposureTime;
            this.nudExposureLimitMin.Value = (decimal)setting.ExposureLimitMin;
            this.nudExposureLimitMax.Value = (decimal)setting.ExposureLimitMax;
            this.nudAutoLuminanceTarget.Value = setting.AutoLuminanceTarget;
            this.cbxAutoGain.Checked = setting.AutoGain;
            this.nudGainValue1.Value = setting.GainValue1;
            this.nudGainValue2.Value = setting.GainValue2;
            this.nudGainLimitMin.Value = setting.GainLimitMin;
            this.nudGainLimitMax.Value = setting.GainLimitMax;
            this.cbxAutoWhiteBalance.Checked = setting.AutoWhiteBalance;
            this.nudRatioRed.Value = setting.RatioRed;
            this.nudRatioGreen.Value = setting.RatioGreen;
            this.nudRatioBlue.Value = setting.RatioBlue;
        }

        /// <summary>
        /// [Event] 設定値の変更：変わった値をカメラに書き、設定値に反映
        /// </summary>
        private void Setting_Changed(object sender, EventArgs e)
        {
            // Skips the events raised while ReadCameraParameter fills the controls.
            if (this._IsLoading)
            {
                return;
            }
            var cameraCommand = CameraCommand.Getinstance();
            var setting = this._CameraSettingRoot.CameraSetting;
            try
            {
                // The sender decides the parameter: one event updates exactly one setting field
                // and one camera node.
                if (sender == this.cbxExposureOfFrameRate)
                {
                    setting.ExposureOfFrameRate = this.cbxExposureOfFrameRate.Checked;
                    // Checked writes ExposureMode 0 and unchecked writes 1, mirroring the read in
                    // ReadCameraParameter.
                    cameraCommand.SetEnumParameter("ExposureMode", setting.ExposureOfFrameRate ? 0 : 1);
                }
                else if (sender == this.cbxAutoExposure)
                {
                    setting.AutoExposure = this.cbxAutoExposure.Checked;
                    // Checked writes 2 and unchecked writes 0; the read side accepts any non-zero
                    // value as on.
                    cameraCommand.SetEnumParameter("ExposureAuto", setting.AutoExposure ? 2 : 0);
                }
                else if (sender == this.nudExposureTime)
                {
                    setting.ExposureTime = (double)this.nudExposureTime.Value;
                    cameraCommand.SetFloatParameter("ExposureTime", setting.ExposureTime);
                }
                else if (sender == this.nudExposureLimitMin)
                {
                    setting.ExposureLimitMin = (double)this.nudExposureLimitMin.Value;
                    cameraCommand.SetFloatParameter("ExposureAutoLimitMin", setting.ExposureLimitMin);
                }
                else if (sender == this.nudExposureLimitMax)
                {
                    setting.ExposureLimitMax = (double)this.nudExposureLimitMax.Value;
                    cameraCommand.SetFloatParameter("ExposureAutoLimitMax", setting.ExposureLimitMax);
                }
                else if (sender == this.nudAutoLuminanceTarget)
                {
                    setting.AutoLuminanceTarget = (int)this.nudAutoLuminanceTarget.Value;
                    cameraCommand.SetIntegerParameter("AutoLuminanceTarget", setting.AutoLuminanceTarget);
                }
                else if (sender == this.cbxAutoGain)
                {
                    setting.AutoGain = this.cbxAutoGain.Checked;
                    cameraCommand.SetEnumParameter("GainAuto", setting.AutoGain ? 2 : 0);
                }
                else if (sender == this.nudGainValue1)
                {
                    setting.GainValue1 = (int)this.nudGainValue1.Value;
                    // The selector must be written before Gain, because Gain applies to whichever
                    // channel is currently selected.
                    cameraCommand.SetEnumParameter("GainSelector", 0);
                    cameraCommand.SetFloatParameter("Gain", setting.GainValue1);
                }
                else if (sender == this.nudGainValue2)
                {
                    setting.GainValue2 = (int)this.nudGainValue2.Value;
                    cameraCommand.SetEnumParameter("GainSelector", 1);
                    cameraCommand.SetFloatParameter("Gain", setting.GainValue2);
                }
                else if (sender == this.nudGainLimitMin)
                {
                    setting.GainLimitMin = (int)this.nudGainLimitMin.Value;
                    cameraCommand.SetFloatParameter("GainAutoLimitMin", setting.GainLimitMin);
                }
                else if (sender == this.nudGainLimitMax)
                {
                    setting.GainLimitMax = (int)this.nudGainLimitMax.Value;
                    cameraCommand.SetFloatParameter("GainAutoLimitMax", setting.GainLimitMax);
                }
                else if (sender == this.cbxAutoWhiteBalance)
                {
                    setting.AutoWhiteBalance = this.cbxAutoWhiteBalance.Checked;
                    cameraCommand.SetEnumParameter("BalanceWhiteAuto", setting.AutoWhiteBalance ? 2 : 0);
                }
                else if (sender == this.nudRatioRed)
                {
                    setting.RatioRed = (int)this.nudRatioRed.Value;
                    // As with gain, the channel selector (0, 3 or 4) is written before
                    // BalanceRatio.
                    cameraCommand.SetEnumParameter("BalanceRatioSelector", 0);
                    cameraCommand.SetFloatParameter("BalanceRatio", setting.RatioRed);
                }
                else if (sender == this.nudRatioGreen)
                {
                    setting.RatioGreen = (int)this.nudRatioGreen.Value;
                    cameraCommand.SetEnumParameter("BalanceRatioSelector", 3);
                    cameraCommand.SetFloatParameter("BalanceRatio", setting.RatioGreen);
                }
                else if (sender == this.nudRatioBlue)
                {
                    setting.RatioBlue = (int)this.nudRatioBlue.Value;
                    cameraCommand.SetEnumParameter("BalanceRatioSelector", 4);
                    cameraCommand.SetFloatParameter("BalanceRatio", setting.RatioBlue);
                }
                // Reached only if the write did not throw; it makes closing ask whether to save to
                // the camera ROM.
                this._ClosingConfig.WriteOfClosed = true;
            }
            catch (Exception ex)
            {
                // Any failure from a write is logged and shown, and WriteOfClosed is left as it
                // was.
                Loggg.ExceptionError("Failed set camera parameter.", ex);
                this.ShowErrorDialog(Properties.Resources.ErrorMessageFailedSaveParameter, Properties.Resources.ErrorMessageTitle);
            }
        }

        /// <summary>
        /// 読込ボタン：JSON の設定値をカメラに書く
        /// </summary>
        private void btnImport_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Filter = Properties.Resources.FileTypeJson;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                // A file that yields no root or no CameraSetting leaves the held settings and the
                // camera unchanged.
                var root = CameraSettingJson.GetCameraSettingRoot(dialog.FileName);
                if (root?.CameraSetting == null)
                {
                    return;
                }
                // ShowSetting runs here without _IsLoading, so each control whose imported value
                // differs raises Setting_Changed and writes that value to the camera and into the
                // new root.
                this._CameraSettingRoot = root;
                this.ShowSetting();
            }
        }

        /// <summary>
        /// 書出ボタン：画面の設定値を JSON に保存
        /// </summary>
        private void btnExport_Click(object sender, EventArgs e)
        {
            using (var dialog = new SaveFileDialog())
            {
                dialog.Filter = Properties.Resources.FileTypeJson;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    // Saves the held root as last read, imported or edited, including values on a
                    // hidden Gain tab.
                    CameraSettingJson.WriteJson(this._CameraSettingRoot, dialog.FileName);
                }
                catch (Exception ex)
                {
                    Loggg.ExceptionError("Failed save camera setting json.", ex);
                    this.ShowErrorDialog(Properties.Resources.ErrorMessageFailedSaveJson, Properties.Resources.ErrorMessageTitle);
                }
            }
        }

        /// <summary>
        /// 初期値ボタン
        /// </summary>
        private void btnDefault_Click(object sender, EventArgs e)
        {
            try
            {
                // Write failures are caught below, so the two flags are set only when the defaults
                // were applied.
                CameraCommand.Getinstance().SetDefaultGaltenexParameter();
                this._ClosingConfig.InitGaltenexParam = true;
                this._ClosingConfig.WriteOfClosed = true;
            }
            catch (Exception ex)
            {
                Loggg.ExceptionError("Failed set default parameter.", ex);
                this.ShowErrorDialog(Properties.Resources.ErrorMessageFailedSetDefaultParameter, Properties.Resources.ErrorMessageTitle);
            }
            // Re-read even after a failure, so the controls show whatever the camera now holds.
            this.ReadCameraParameter();
        }

        /// <summary>
        /// [Event] Form closing：カメラROMへの保存を確認し、閉じる処理を待機画面の裏で実行
        /// </summary>
        private void CameraSettingForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The default is No; the ROM save question is asked only when a camera is open and
            // something was written during this session.
            this._ClosingConfig.Result = DialogResult.No;
            if (CameraCommand.IsOpend && this._ClosingConfig.WriteOfClosed)
            {
                this._ClosingConfig.Result = this.ShowConfirmDialog(Properties.Resources.ConfirmMessageSaveCameraRom, Properties.Resources.ConfirmMessageTitle);
            }
            // Passes the current held settings, which may have been replaced by Import, to the
            // closing action.
            this._ClosingConfig.CameraSettingRoot = this._CameraSettingRoot;
            // ShowDialog is modal, so FormClosing does not return until the wait dialog and its
            // action have finished.
            new WaitDialog(new CameraSettingFormClosingAction(this._ClosingConfig), Properties.Resources.MessageBoxLoading).ShowDialog(this);
        }

        /// <summary>
        /// 項目名と入力欄を1行追加
        /// </summary>
        private void AddRow(TabPage page, string text, Control control)
        {
            // Each row adds a label and a control, so Count / 2 is the row index; the third row
            // (Count 4) gets top = 12 + 2 * 30 = 72, with its label at y 75.
            int top = 12 + (page.Controls.Count / 2) * 30;
            page.Controls.Add(new Label { AutoSize = true, Location = new System.Drawing.Point(10, top + 3), Text = text });
            control.Location = new System.Drawing.Point(200, top);
            control.Size = new System.Drawing.Size(120, 20);
            if (control is NumericUpDown)
            {
                ((NumericUpDown)control).Maximum = 100000000;
                ((NumericUpDown)control).ValueChanged += new EventHandler(this.Setting_Changed);
            }
            else
            {
                ((CheckBox)control).CheckedChanged += new EventHandler(this.Setting_Changed);
            }
            // The control is added after its label, which keeps the label-then-control pairing
            // that the row formula depends on.
            page.Controls.Add(control);
        }

        /// <summary>
        /// デザイナー サポートに必要なメソッド
        /// </summary>
        private void InitializeComponent()
        {
            this.lblCamera = new Label();
            this.cbxUseCamera = new ComboBox();
            this.lblCameraStatus = new Label();
            this.tabSetting = new TabControl();
            this.tabExposure = new TabPage();
            this.tabGain = new TabPage();
            this.tabWhiteBalance = new TabPage();
            this.cbxExposureOfFrameRate = new CheckBox();
            this.cbxAutoExposure = new CheckBox();
            this.nudExposureTime = new NumericUpDown();
            this.nudExposureLimitMin = new NumericUpDown();
            this.nudExposureLimitMax = new NumericUpDown();
            this.nudAutoLuminanceTarget = new NumericUpDown();
            this.cbxAutoGain = new CheckBox();
            this.nudGainValue1 = new NumericUpDown();
            this.nudGainValue2 = new NumericUpDown();
            this.nudGainLimitMin = new NumericUpDown();
            this.nudGainLimitMax = new NumericUpDown();
            this.cbxAutoWhiteBalance = new CheckBox();
            this.nudRatioRed = new NumericUpDown();
            this.nudRatioGreen = new NumericUpDown();
            this.nudRatioBlue = new NumericUpDown();
            this.btnImport = new Button();
            this.btnExport = new Button();
            this.btnDefault = new Button();
            this.SuspendLayout();
            // 
            // lblCamera / cbxUseCamera / lblCameraStatus
            // 
            this.lblCamera.AutoSize = true;
            this.lblCamera.Location = new System.Drawing.Point(12, 15);
            this.lblCamera.Text = "Camera";
            this.cbxUseCamera.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbxUseCamera.Location = new System.Drawing.Point(80, 12);
            this.cbxUseCamera.Name = "cbxUseCamera";
            this.cbxUseCamera.Size = new System.Drawing.Size(160, 21);
            this.cbxUseCamera.SelectedIndexChanged += new EventHandler(this.cbxUseCamera_SelectedIndexChanged);
            this.lblCameraStatus.AutoSize = true;
            this.lblCameraStatus.Location = new System.Drawing.Point(250, 15);
            this.lblCameraStatus.Name = "lblCameraStatus";
            // 
            // tabSetting
            // 
            this.tabExposure.Text = "Exposure";
            this.AddRow(this.tabExposure, Properties.Resources.ItemNameFrameRateDependent, this.cbxExposureOfFrameRate);
            this.AddRow(this.tabExposure, Properties.Resources.LabelAutoExposure, this.cbxAutoExposure);
            this.nudExposureTime.DecimalPlaces = 1;
            this.AddRow(this.tabExposure, Properties.Resources.LabelExposureTime, this.nudExposureTime);
            this.nudExposureLimitMin.DecimalPlaces = 1;
            this.AddRow(this.tabExposure, Properties.Resources.LabelExposureLimitMin, this.nudExposureLimitMin);
            this.nudExposureLimitMax.DecimalPlaces = 1;
            this.AddRow(this.tabExposure, Properties.Resources.LabelExposureLimitMax, this.nudExposureLimitMax);
            this.AddRow(this.tabExposure, Properties.Resources.LabelAutoLuminanceTarget, this.nudAutoLuminanceTarget);
            this.tabGain.Text = "Gain";
            this.AddRow(this.tabGain, Properties.Resources.LabelAutoGain, this.cbxAutoGain);
            this.AddRow(this.tabGain, Properties.Resources.LabelGain1, this.nudGainValue1);
            this.AddRow(this.tabGain, Properties.Resources.LabelGain2, this.nudGainValue2);
            this.AddRow(this.tabGain, Properties.Resources.LabelGainLimitMin, this.nudGainLimitMin);
            this.AddRow(this.tabGain, Properties.Resources.LabelGainLimitMax, this.nudGainLimitMax);
            this.tabWhiteBalance.Text = Properties.Resources.LabelWhiteBalance;
            this.AddRow(this.tabWhiteBalance, Properties.Resources.LabelAutoWhiteBalance, this.cbxAutoWhiteBalance);
            this.AddRow(this.tabWhiteBalance, Properties.Resources.LabelWhiteBalanceRed, this.nudRatioRed);
            this.AddRow(this.tabWhiteBalance, Properties.Resources.LabelWhiteBalanceGreen, this.nudRatioGreen);
            this.AddRow(this.tabWhiteBalance, Properties.Resources.LabelWhiteBalanceBlue, this.nudRatioBlue);
            this.tabSetting.Controls.Add(this.tabExposure);
            this.tabSetting.Controls.Add(this.tabGain);
            this.tabSetting.Controls.Add(this.tabWhiteBalance);
            this.tabSetting.Location = new System.Drawing.Point(12, 45);
            this.tabSetting.Name = "tabSetting";
            this.tabSetting.Size = new System.Drawing.Size(360, 230);
            // 
            // btnImport / btnExport / btnDefault
            // 
            this.btnImport.Location = new System.Drawing.Point(12, 285);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(100, 25);
            this.btnImport.Text = "Import";
            this.btnImport.Click += new EventHandler(this.btnImport_Click);
            this.btnExport.Location = new System.Drawing.Point(142, 285);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(100, 25);
            this.btnExport.Text = "Export";
            this.btnExport.Click += new EventHandler(this.btnExport_Click);
            this.btnDefault.Location = new System.Drawing.Point(272, 285);
            this.btnDefault.Name = "btnDefault";
            this.btnDefault.Size = new System.Drawing.Size(100, 25);
            this.btnDefault.Text = "Default";
            this.btnDefault.Click += new EventHandler(this.btnDefault_Click);
            // 
            // CameraSettingForm
            // 
            this.ClientSize = new System.Drawing.Size(384, 322);
            this.Controls.AddRange(new Control[] { this.lblCamera, this.cbxUseCamera, this.lblCameraStatus, this.tabSetting,
                this.btnImport, this.btnExport, this.btnDefault });
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "CameraSettingForm";
            this.Text = Properties.Resources.IconMenuCameraSetting;
            this.Load += new EventHandler(this.CameraSettingForm_Load);
            this.FormClosing += new FormClosingEventHandler(this.CameraSettingForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
