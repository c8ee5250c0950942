/*
 * Shows one status window that checks a fixed series of system conditions and shows the first one
 * that fails, or an all-OK message, in two labels. On load it runs the check once, then a WinForms
 * timer repeats it every second until the form closes. SurveillanceCondition picks the message,
 * advice and colors, and hands them to ShowCondition, which updates the labels through Invoke and
 * writes a debug log line. A static field keeps the one instance that GetSurveillanceFormInstance
 * hands out, and replaces it once it has been disposed.
 */
using OBSCURAS.Camera;
using OBSCURAS.Controllers;
using OBSCURAS.Log;
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace OBSCURAS.Forms
{
    /// <summary>
    /// 状態表示フォーム
    /// </summary>
    public partial class SurveillanceForm : BaseForm
    {
        // インスタンス
        private static SurveillanceForm _SurveillanceForm = null;

        /// <summary>
        /// 継続監視用タスク
        /// </summary>
        private Task _ContinuousSurveillanceTask { get; set; }

        /// <summary>
        /// 状態表示更新タイマー
        /// </summary>
        private System.Windows.Forms.Timer _Timer { get; set; }

        private CancellationTokenSource _CancelTokenSource { get; set; } = new CancellationTokenSource();

        // 状態表示更新インターバル
        private int _inervalMilliSec = 1000;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SurveillanceForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// [Event] Form Loaded
        /// </summary>
        private void ConsoleForm_Load(object sender, EventArgs e)
        {
            // 現在の状況表示
            this.SurveillanceCondition();

            // インターバルの設定（ミリ秒単位で記載する）
            this._inervalMilliSec = 1000;

            // タイマーを設定して継続的に状況表示を更新
            this._Timer = new System.Windows.Forms.Timer();
            // With 1000 ms the status refreshes about once a second. A WinForms timer raises Tick
            // on the UI thread, so each refresh runs there.
            this._Timer.Interval = this._inervalMilliSec;
            this._Timer.Tick += new EventHandler(this.Timer_Elapsed);
            this._Timer.Start();
        }

        /// <summary>
        /// [Event] Form closing action
        /// </summary>
        private void ConsoleForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // タイマーストップ
            this._Timer.Tick -= new EventHandler(this.Timer_Elapsed);
            // Removing the handler and stopping the timer here means no further ticks reach a form
            // that is being torn down.
            this._Timer.Stop();
        }

        /// <summary>
        /// 閉じるボタン
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            // Close raises FormClosing, which stops the refresh timer before the form goes away.
            this.Close();
        }

        /// <summary>
        /// このフォームのインスタンスを取得
        /// </summary>
        internal static SurveillanceForm GetSurveillanceFormInstance()
        {
            // A closed modeless form is disposed, so the IsDisposed check makes the next call
            // build a fresh form instead of returning a dead one.
            if (_SurveillanceForm == null || _SurveillanceForm.IsDisposed)
            {
                _SurveillanceForm = new SurveillanceForm();
            }
            return _SurveillanceForm;
        }

        /// <summary>
        /// [Event] 状態表示更新タイマー
        /// </summary>
        private void Timer_Elapsed(object sender, EventArgs e)
        {
            // An exception from one check is swallowed, so that tick shows nothing new, but the
            // timer keeps running and the next tick tries again.
            try
            {
                // 現在の状態を表示
                this.SurveillanceCondition();
            }
            catch (System.Exception ex)
            {
                // 例外は無視する。
            }
        }

        /// <summary>
        /// 現在の状態を表示
        /// </summary>
        private void SurveillanceCondition()
        {
            // The message colors set the status label's text color and backColorOk sets its
            // background. Gray marks the stages before device, camera and MDL are ready.
            // YellowGreen is used once only calibration is missing or everything is OK.
            var messageColorNg = Color.Red;
            var messageColorOk = Color.Black;
            var messageColorInit = Color.Gray;
            var backColorOk = Color.YellowGreen;

            // 未設定なら返す
            if (!SystemConditionContainer.ExistDeviceSetting)
            {
                // Each check returns at its first failure, so only the earliest unmet condition is
                // shown. For example, if the device is not connected and the camera is also
                // closed, only the device-not-found message appears.
                this.ShowCondition(Properties.Resources.LabelStatusCutDeviceUnSettings, Properties.Resources.LabelStatusAdviceCutDeviceUnSettings, messageColorNg, messageColorInit);
                return;
            }

            // 刃物機器が接続されているかチェック
            if (!SystemConditionContainer.IsConnectCFX())
            {
                this.ShowCondition(Properties.Resources.LabelStatusCutDeviceNotFound, Properties.Resources.LabelStatusAdviceCutDeviceNotFound, messageColorOk, messageColorInit);
                return;
            }

            // カメラが接続されているかチェック
            if (!CameraCommand.IsOpend)
            {
                this.ShowCondition(Properties.Resources.LabelStatusCameraUnConnected, Properties.Resources.LabelStatusAdviceCameraUnConnected, messageColorOk, messageColorInit);
                return;
            }

            // MDLからの応答をチェック
            if (!SystemConditionContainer.ValidateTimeOfMdlRecived(false))
            {
                this.ShowCondition(Properties.Resources.LabelStatusMdlUnRecived, Properties.Resources.LabelStatusAdviceMdlUnRecived, messageColorOk, messageColorInit);
                return;
            }

            // キャリブレーションデータの有無
            if (!SystemConditionContainer.ExistsCalibrationSize())
            {
                // Missing calibration data shows red text on the green background, unlike the
                // earlier failures, which use a gray background.
                this.ShowCondition(Properties.Resources.LabelStatusCalibrationDataNotFound, Properties.Resources.LabelStatusAdviceCalibrationDataNotFound, messageColorNg, backColorOk);
                return;
            }

            // 起動後、システム起動条件満たした
            this.ShowCondition(Properties.Resources.LabelStatusAllOK, Properties.Resources.LabelStatusAdviceAllOK, messageColorOk, backColorOk);
        }

        /// <summary>
        /// 状況を表示
        /// </summary>
        /// <param name="message">状況</param>
        /// <param name="advice">対処方法</param>
        /// <param name="messageColor">状況色</param>
        /// <param name="backColor">背景色</param>
        private void ShowCondition(string message, string advice, Color messageColor, Color backColor)
        {
            // If Invoke throws, for example when the form's handle is not created yet or is
            // already disposed, the catch drops the update and the debug log line is skipped too.
            try
            {
                // Invoke runs the label updates on the UI thread and waits for them to finish, so
                // ShowCondition also works when it is called from another thread.
                this.Invoke((MethodInvoker)(() =>
                {
                    // 状態メッセージ
                    this.lblCondition.ForeColor = messageColor;
                    this.lblCondition.Text = message;
                    this.lblCondition.BackColor = backColor;

                    // 指示メッセージ
                    this.lblAdvice.Text = advice;
                }));

                // デバッグログ出力
                Loggg.Debug("[SurveillanceForm]" + message);
            }
            catch (System.Exception ex)
            {
                // 例外は無視する。
            }
        }
    }
}
