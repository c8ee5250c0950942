/*
 * Runs as a hidden form whose only visible part is a notification-area icon with a right-click
 * menu that opens the application's singleton windows. The constructor builds the icon and menu
 * first. It then subscribes three observers to controller-side notification sources. Their events
 * arrive on the notifying thread and are passed to the UI thread through the context menu's
 * BeginInvoke before any form is touched. Teaching and edge-detection notifications show or stop
 * their forms, while an error from the cut-device version source shuts the application down by
 * releasing every form, disposing subscriptions and icon, and calling Application.Exit.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace OBSCURAS
{
    /// <summary>
    /// Hidden host form: ShowInTaskbar is false and the tray icon is the user's entry point.
    /// </summary>
    public class TaskBar : OBSCURAS.Forms.BaseForm
    {
        /// <summary>
        /// Static so the static CloseIcon can dispose the icon without a TaskBar instance.
        /// </summary>
        private static System.Windows.Forms.NotifyIcon tray;
        /// <summary>
        /// Also the UI-thread target for every observer callback, so it must have a created window
        /// handle before any notification arrives.
        /// </summary>
        private static ContextMenuStrip contextMS;

        /// <summary>
        /// Observer and subscription pairs are static; CloseIcon disposes the subscriptions so no
        /// further notifications are delivered.
        /// </summary>
        private static TeachingDataObserver TeachingDataObserver;
        private static IDisposable observerDispsable;
        /// <summary>
        /// Holds the menu's window handle; reading it in ShowIconInTaskbar is what forces the
        /// handle to be created.
        /// </summary>
        private static IntPtr contextHandle;

        private static CutDeviceVersionObserver CutDeviceVersionObserver;
        private static IDisposable cutDeviceObserverDisposable;

        private static DetectEdgeResultObserver DetectEdgeResultObserver;
        private static IDisposable DetectEdgeResultObserverDispsable;

        private System.ComponentModel.IContainer components;

        public TaskBar()
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            // Runs before the subscriptions below, so contextMS and its handle already exist when
            // the first notification calls BeginInvoke on it.
            ShowIconInTaskbar();

            TeachingDataObserver = new TeachingDataObserver();
            // Subscribe returns the IDisposable kept in observerDispsable; disposing it in
            // CloseIcon ends this subscription.
            observerDispsable = Controllers.OvserverTeachingData.GetOvserverTeachingDataInstance().Subscribe(TeachingDataObserver);
            EventHandler show = new EventHandler(ShowTeachingMarkForm);
            EventHandler stop = new EventHandler(StopTeachingMarkForm);
            // Changed fires on each teaching-data notification and Stoped on an error from the
            // source.
            TeachingDataObserver.Changed += show;
            TeachingDataObserver.Stoped += stop;

            CutDeviceVersionObserver = new CutDeviceVersionObserver();
            cutDeviceObserverDisposable = Controllers.ObserverCutDeviceVersion.GetOvserverCutDeviceVersionInstance().Subscribe(CutDeviceVersionObserver);
            EventHandler termCutDevice = new EventHandler(ExitAppFromCutDeviceVersion);
            // Only Stoped is wired here: an error from the version source ends the application.
            CutDeviceVersionObserver.Stoped += termCutDevice;

            DetectEdgeResultObserver = new DetectEdgeResultObserver();
            DetectEdgeResultObserverDispsable = Controllers.ObserverDetectEdgeResultData.GetObserverDetectResultInstance().Subscribe(DetectEdgeResultObserver);
            EventHandler showDetectEdgeResultForm = new EventHandler(ShowDetectEdgeResultForm);
            EventHandler stopDetectEdgeResultForm = new EventHandler(StopDetectEdgeResultForm);
            // Same pairing as the teaching observer: a result opens the confirmation form, an
            // error from the source closes it.
            DetectEdgeResultObserver.Changed += showDetectEdgeResultForm;
            DetectEdgeResultObserver.Stoped += stopDetectEdgeResultForm;

        }

        /// <summary>
        /// タスクバーにアイコンをの表示
        /// </summary>
        private void ShowIconInTaskbar()
        {
            // The menu is built before the NotifyIcon because the icon takes it as its
            // ContextMenuStrip.
            contextMS = AddContextMenu();

            //アイコン表示
            tray = new NotifyIcon()
            {
                Icon = OBSCURAS.Properties.Resources.OBSCURAS_icon,
                Visible = true,
                Text = "OBSCURAS",
                ContextMenuStrip = contextMS,
            };

            // Reading Control.Handle creates the menu's window handle if it does not exist yet;
            // BeginInvoke on a control without a handle throws InvalidOperationException, so this
            // lets background notifications be marshalled even if the menu was never opened.
            TaskBar.contextHandle = contextMS.Handle;
        }

        /// <summary>
        /// アイコンの右メニュー
        /// </summary>
        /// <returns></returns>
        private ContextMenuStrip AddContextMenu()
        {
            //ContextMenuStripインスタンスを生成
            var contextMenuStrip = new ContextMenuStrip();

            // 作業状況確認画面
            ToolStripMenuItem contextMenuDisplaySurveillance = new ToolStripMenuItem();
            // Items appear in the order they are added; the conditional entries below depend on
            // settings read once, when the constructor builds the menu.
            contextMenuDisplaySurveillance.Text = OBSCURAS.Properties.Resources.IconMenuSurveillance;
            contextMenuDisplaySurveillance.Click += new EventHandler(DisplaySurveillanceControllItem_Click);
            contextMenuStrip.Items.Add(contextMenuDisplaySurveillance);


            // 画像確認
            if (Json.AppSettingJson.GetAppSettingRoot().AppSetting.Debug)
            {
                ToolStripMenuItem contextMenu = new ToolStripMenuItem();
                contextMenu.Text = OBSCURAS.Properties.Resources.IconMenuDisplayImage;
                contextMenu.Click += new EventHandler(DisplayImageItem_Click);
                contextMenuStrip.Items.Add(contextMenu);
                contextMenuStrip.Items.Add(contextMenu);
            }



            // 断断装置画面
            ToolStripMenuItem contextMenuDisplayCutDevice = new ToolStripMenuItem();
            contextMenuDisplayCutDevice.Text = OBSCURAS.Properties.Resources.IconMenuCutDevice;
            contextMenuDisplayCutDevice.Click += new EventHandler(DisplayCutDeviceControllItem_Click);
            contextMenuStrip.Items.Add(contextMenuDisplayCutDevice);

            // The camera check entry depends on IsUseCameraConfig, evaluated once at menu
            // construction.
            if (Json.AppSettingJson.IsUseCameraConfig())
            {
                // カメラ確認画面
                ToolStripMenuItem contextMenuDisplayCamera = new ToolStripMenuItem();
                contextMenuDisplayCamera.Text = OBSCURAS.Properties.Resources.IconMenuCamera;
                contextMenuDisplayCamera.Click += new EventHandler(DisplayCameraControllItem_Click);
                contextMenuStrip.Items.Add(contextMenuDisplayCamera);
            }


            // カメラ設定画面
            ToolStripMenuItem contextMenuCameraSetting = new ToolStripMenuItem();
            contextMenuCameraSetting.Text = OBSCURAS.Properties.Resources.IconMenuCameraSetting;
            contextMenuCameraSetting.Click += new EventHandler(DisplayCameraSettingItem_Click);
            contextMenuStrip.Items.Add(contextMenuCameraSetting);

            // カメラ調整画面
            int cameraAdjustmentFunctionMode = Json.AppSettingJson.GetAppSettingRoot().AppSetting.CameraAdjustmentFunctionMode;
            // Only modes 0 and 1 add the adjustment entry; any other value, for example 2, leaves
            // it out of the menu.
            if (cameraAdjustmentFunctionMode == 0 || cameraAdjustmentFunctionMode == 1)
            {
                ToolStripMenuItem contextMenuSimpleAdjust = new ToolStripMenuItem();
                contextMenuSimpleAdjust.Text = OBSCURAS.Properties.Resources.IconSimpleAdjustment;
                contextMenuSimpleAdjust.Click += new EventHandler(SimpleAdjustmentItem_Click);
                contextMenuStrip.Items.Add(contextMenuSimpleAdjust);
            }

            // ログ確認画面
            ToolStripMenuItem contextMenuDispLog = new ToolStripMenuItem();
            contextMenuDispLog.Text = OBSCURAS.Properties.Resources.IconMenuDisplayLog;
            contextMenuDispLog.Click += new EventHandler(DisplayLogItem_Click);
            contextMenuStrip.Items.Add(contextMenuDispLog);

            // バージョン確認画面
            ToolStripMenuItem contextMenuDisplayVersion = new ToolStripMenuItem();
            contextMenuDisplayVersion.Text = OBSCURAS.Properties.Resources.IconMenuVersion;
            contextMenuDisplayVersion.Click += new EventHandler(DisplayVersionItem_Click);
            contextMenuStrip.Items.Add(contextMenuDisplayVersion);

            // 設定値変更画面
            ToolStripMenuItem contextMenuChangeSetting = new ToolStripMenuItem();
            contextMenuChangeSetting.Text = OBSCURAS.Properties.Resources.IconMenuSetting;
            contextMenuChangeSetting.Click += new EventHandler(SettingItem_Click);
            contextMenuStrip.Items.Add(contextMenuChangeSetting);

            // 終了
            ToolStripMenuItem contextMenuEnd= new ToolStripMenuItem();
            contextMenuEnd.Text = OBSCURAS.Properties.Resources.IconMenuExit;
            contextMenuEnd.Click += new EventHandler(EndItem_Click);
            contextMenuStrip.Items.Add(contextMenuEnd);

            return contextMenuStrip;
        }

        /// <summary>
        /// Activates and shows a form; every menu handler except SimpleAdjustmentItem_Click opens
        /// its window through this.
        /// </summary>
        private void ShorForm(System.Windows.Forms.Form form)
        {
            form.Activate();
            form.Show();
        }

        // 作業状況確認画面
        private void DisplaySurveillanceControllItem_Click(object sender, EventArgs e)
        {
            ShorForm(Forms.SurveillanceForm.GetSurveillanceFormInstance());
        }

        // カメラ調整画面
        private void SimpleAdjustmentItem_Click(object sender, EventArgs e)
        {
            // Camera adjustment, cutting device and camera setting windows exclude each other:
            // opening is refused while another of the three is open or camera settings are still
            // closing.
            if (IsOpenFormBlock1() == false)
            {
                return;
            }
            // Unlike ShorForm this only calls Show, without Activate.
            Forms.SimpleAdjustmentForm.GetSimpleAdjustmentFormInstance().Show();
        }


        // 画像確認
        private void DisplayImageItem_Click(object sender, EventArgs e)
        {
            // Here and in the next three handlers the instance is read as a property rather than
            // called as a method.
            ShorForm(Forms.DisplayImageForm.GetSDisplayImageFormInstance);
        }

        // カメラ確認画面
        private void DisplayCameraControllItem_Click(object sender, EventArgs e)
        {
            ShorForm(Forms.CameraDeviceForm.GetCameraDeviceFormInstance);
        }

        // 断断装置画面
        private void DisplayCutDeviceControllItem_Click(object sender, EventArgs e)
        {
            if (IsOpenFormBlock1() == false)
            {
                return;
            }
            ShorForm(Forms.CuttingDeviceForm.GetCutDeviceFormInstance);
        }

        //カメラ設定画面
        private void DisplayCameraSettingItem_Click(object sender, EventArgs e)
        {
            if (IsOpenFormBlock1() == false)
            {
                return;
            }
            ShorForm(Forms.CameraSettingForm.GetCameraSettingFormInstance);
        }

        // ログ確認画面
        private void DisplayLogItem_Click(object sender, EventArgs e)
        {
            ShorForm(Forms.DisplayLogForm.GetDisplayLogFormInstance());
        }

        // バージョン確認画面
        private void DisplayVersionItem_Click(object sender, EventArgs e)
        {
            ShorForm(Forms.VersionForm.GetVersionFormInstance());
        }

        // 設定値変更表示画面
        private void SettingItem_Click(object sender, EventArgs e)
        {
            ShorForm(Forms.SettingForm.GetSettingFormInstance());
        }

        // 終了
        private void EndItem_Click(object sender, EventArgs e)
        {
            // Nothing happens unless the user answers Yes.
            if (ShowConfirmDialog(OBSCURAS.Properties.Resources.ExitMessage, OBSCURAS.Properties.Resources.ExitMessageTitle) == DialogResult.Yes)
            {
                // Forms are released first, then the subscriptions and icon, then the message loop
                // is asked to exit.
                CloseAllForm();
                CloseIcon();
                System.Windows.Forms.Application.Exit();
                // Application.Exit returns to its caller, so this log line still runs after the
                // exit request.
                OBSCURAS.Log.Loggg.Info("******************** Application End **********************");
            }
        }

        /// <summary>
        /// Form操作箇所操作禁止フォームの確認
        /// </summary>
        /// <returns></returns>
        private bool IsOpenFormBlock1()
        {
            // Any of the three locking forms being open blocks: clicking the cutting-device entry
            // while the camera setting form is open shows ErrorMessageLockFormBlock1 and nothing
            // opens.
            if (Forms.CameraSettingForm.IsOpend() || Forms.CuttingDeviceForm.IsOpend() || Forms.SimpleAdjustmentForm.IsOpend())
            {
                MessageBox.Show(OBSCURAS.Properties.Resources.ErrorMessageLockFormBlock1);
                return false;
            }
            // A camera setting form whose closing flag is still set also blocks, with its own
            // message.
            if (Controllers.FlagContainer.IsCameraSettingClosing)
            {
                MessageBox.Show(OBSCURAS.Properties.Resources.ErrorMessageCameraSettingClosing);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 全Formの終了
        /// </summary>
        private void CloseAllForm()
        {
            // Releases each singleton through its own ReleaseFormInstance, including the teaching
            // and edge-detection forms that the menu does not open directly.
            Forms.DisplayLogForm.ReleaseFormInstance();
            Forms.CameraDeviceForm.ReleaseFormInstance();
            Forms.CameraSettingForm.ReleaseFormInstance();
            Forms.CuttingDeviceForm.ReleaseFormInstance();
            Forms.SimpleAdjustmentForm.ReleaseFormInstance();
            Forms.SettingForm.ReleaseFormInstance();
            Forms.DisplayLicenseForm.ReleaseFormInstance();
            Forms.VersionForm.ReleaseFormInstance();
            Forms.DisplayImageForm.ReleaseFormInstance();
            Forms.TeachingMarkForm.ReleaseFormInstance();
            Forms.DetectEdgeResultForm.ReleaseFormInstance();
        }

        /// <summary>
        /// Static shutdown step shared by the Exit menu item and the cut-device termination path.
        /// </summary>
        public static void CloseIcon()
        {
            // Exceptions from disposing the subscriptions are ignored, so that the tray icon is
            // still removed.
            try
            {
                // The null checks let this run even when a subscription was never created.
                if (observerDispsable != null)
                {
                    observerDispsable.Dispose();
                }
                cutDeviceObserverDisposable?.Dispose();
                DetectEdgeResultObserverDispsable?.Dispose();
            }
            catch
            {

            }

            if (tray != null)
            {
                // The icon image is cleared before the NotifyIcon itself is disposed.
                tray.Icon = null;
                tray.Dispose();
            }
        }
        // 教示用マーキング画面を表示
        internal void ShowTeachingMarkForm(object sender, EventArgs e)
        {
            // The cast relies on the observer passing TeachingEventArgs; args is captured for the
            // error path below.
            var args = (TeachingEventArgs)e;
            try
            {
                // BeginInvoke queues the lambda on the menu's UI thread and returns at once, so
                // this try only catches failures to queue; exceptions thrown inside the lambda
                // surface later on the UI thread, not here.
                contextMS.BeginInvoke(
                    new System.Windows.Forms.MethodInvoker(() =>
                    {
                        // Gets the singleton form, shows it, restores a minimized or maximized
                        // window, brings it to the front, and hands it the data last.
                        var form = Forms.TeachingMarkForm.GetTeachingMarkFormInstance();
                        form.Show();
                        form.WindowState = FormWindowState.Normal;
                        form.Activate();
                        form.ReceiveTeachingData(args.Data);
                    })); 
            }
            catch (Exception ex)
            {
                Log.Loggg.ExceptionError("TeachingMarkForm error.", ex);
                // When the form cannot be queued, a CameraError teaching result with zero values
                // is written for the notification's shooting ID, so a result is still recorded.
                ExternalComm.Data.Logic.MdlFunctionLogic.SetTeachingMarkResultData(args.Data.ShootingID, PhotographicResult.TeachingResultCode.CameraError, 0, 0);
            }
        }

        // 教示用マーキング画面に指示をして画面を終了させる
        internal void StopTeachingMarkForm(object sender, EventArgs e)
        {
            var args = (TeachingEventArgs)e;
            try
            {
                contextMS.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
                {
                    var form = Forms.TeachingMarkForm.GetTeachingMarkFormInstance();
                    // The stop command reaches the form before it is closed.
                    form.ReceiveStopCommannd();
                    form.Close();
                }));
            }
            catch (Exception ex)
            {
                Log.Loggg.ExceptionError("TeachingMarkForm error.", ex);
                ExternalComm.Data.Logic.MdlFunctionLogic.SetTeachingMarkResultData(args.Data.ShootingID, PhotographicResult.TeachingResultCode.CameraError, 0, 0);
            }
        }

        // エッジ検出確認画面を表示
        internal void ShowDetectEdgeResultForm(object sender, EventArgs e)
        {
            var args = (DetectEdgeResultEventArgs)e;
            try
            {
                contextMS.BeginInvoke(
                    new System.Windows.Forms.MethodInvoker(() =>
                    {
                        var form = Forms.DetectEdgeResultForm.GetDetectEdgeResultFormInstance();
                        // The data comes first: the Shown handler draws it, and Mono raises Shown
                        // inside Show().
                        form.ReceiveDetctionData(args.Data);
                        form.Show();
                        form.WindowState = FormWindowState.Normal;
                        form.Activate();
                    }));
            }
            catch (Exception ex)
            {
                Log.Loggg.ExceptionError("DetectEdgeResultForm error.", ex);
                // On failure to queue, the received result is marked ConnectionError and sent
                // through SetDetectEdgeResult so the detection still gets a result.
                args.Data.resultDto.ResultCode = PhotographicResult.ResultCode.ConnectionError;
                ExternalComm.Data.Logic.MdlFunctionLogic.SetDetectEdgeResult(args.Data);
            }
        }

        // エッジ検出確認画面に指示をして画面を終了させる
        internal void StopDetectEdgeResultForm(object sender, EventArgs e)
        {
            var args = (DetectEdgeResultEventArgs)e;
            try
            {
                contextMS.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
                {
                    var form = Forms.DetectEdgeResultForm.GetDetectEdgeResultFormInstance();
                    // Same order as the teaching form: stop command first, then Close.
                    form.ReceiveStopCommannd();
                    form.Close();
                }));
            }
            catch (Exception ex)
            {
                Log.Loggg.ExceptionError("DetectEdgeResultForm error.", ex);
                args.Data.resultDto.ResultCode = PhotographicResult.ResultCode.ConnectionError;
                ExternalComm.Data.Logic.MdlFunctionLogic.SetDetectEdgeResult(args.Data);
            }
        }

        /// <summary>
        /// Shuts down like the Exit menu item but with no confirmation dialog and no end log line;
        /// it goes through BeginInvoke because closing forms must happen on the UI thread.
        /// </summary>
        internal void ExitAppFromCutDeviceVersion(object sende, EventArgs e)
        {
            var args = (TermDeviceVersionEventArgs)e;
            try
            {
                contextMS.BeginInvoke(
                    new System.Windows.Forms.MethodInvoker(() =>
                    {
                        // Forms, then subscriptions and icon, then the message loop, the same
                        // order as EndItem_Click.
                        CloseAllForm();
                        CloseIcon();
                        System.Windows.Forms.Application.Exit();
                        return;
                    }));
            }
            catch (Exception ex)
            {
                // Only a failure to queue the shutdown is logged; in that case the application
                // keeps running.
                Log.Loggg.ExceptionError("CutDeviceVersionCheck error.", ex);
            }
        }

        #region リソースの破棄
        /// <summary>
        /// 使用されているリソースに後処理を実行します。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true。それ以外の場合は false。</param>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only when managed resources are being disposed and it has
            // been set; the base form is disposed in every case.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region デザイナ サポート コード
        /// <summary>
        /// デザイナ サポートに必要なメソッドです。
        /// このメソッドの内容をコード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(268, 85);
            this.Name = "TaskBar";
            this.ShowInTaskbar = false;
            this.Text = "Form1";
            this.ResumeLayout(false);
        }
        #endregion
    }

    /// <summary>
    /// 教示データイベント用のclass
    /// </summary>
    public class TeachingEventArgs : System.EventArgs
    {
        /// <summary>
        /// Payload carried from TeachingDataObserver.OnNext to the TaskBar handlers.
        /// </summary>
        public PhotographicResult.TeachingData Data { get; set; }
    }

    /// <summary>
    /// 教示データの通知を受け取る処理
    /// </summary>
    public class TeachingDataObserver : System.IObserver<PhotographicResult.TeachingData>
    {
        #region イベント
        /// <summary>
        /// 教示データ受け取りイベント
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// 教示データ通知終了イベント
        /// </summary>
        public event EventHandler Stoped;
        #endregion

        #region インターフェース
        /// <summary>
        /// Completion of the source raises nothing, so the teaching form is left as it is.
        /// </summary>
        public void OnCompleted() { }

        /// <summary>
        /// An error becomes a Stoped event with null event args; the error object itself is not
        /// passed on.
        /// </summary>
        public void OnError(Exception error)
        {
            Stoped(this, null);
        }

        /// <summary>
        /// Each notification is wrapped in new event args and raised synchronously on the notifying
        /// thread, which is why TaskBar marshals its handlers to the UI thread.
        /// </summary>
        public void OnNext(PhotographicResult.TeachingData value)
        {
            TeachingEventArgs e = new TeachingEventArgs();
            e.Data = value;
            Changed(this, e);
        }
        #endregion
    }

    /// <summary>
    /// Wraps a TermDeviceVersion for CutDeviceVersionObserver.Changed.
    /// </summary>
    public class TermDeviceVersionEventArgs : System.EventArgs
    {
        public Controllers.TermDeviceVersion Data { get; set; }
    }

    /// <summary>
    /// Same shape as TeachingDataObserver for cut-device version notifications; TaskBar uses its
    /// Stoped event to exit the application.
    /// </summary>
    public class CutDeviceVersionObserver : System.IObserver<Controllers.TermDeviceVersion>
    {
        #region イベント
        public event EventHandler Changed;
        public event EventHandler Stoped;
        #endregion

        #region インターフェース
        public void OnCompleted() { }
        /// <summary>
        /// Raises Stoped with null args; with TaskBar subscribed, this leads to application
        /// shutdown.
        /// </summary>
        public void OnError(Exception error)
        {
            Stoped(this, null);
        }
        /// <summary>
        /// Raises Changed with the version wrapped in TermDeviceVersionEventArgs.
        /// </summary>
        public void OnNext(Controllers.TermDeviceVersion value)
        {
            TermDeviceVersionEventArgs e = new TermDeviceVersionEventArgs();
            e.Data = value;
            Changed(this, e);
        }
        #endregion
    }
    /// <summary>
    /// エッジ検出結果イベント用のclass
    /// </summary>
    public class DetectEdgeResultEventArgs : System.EventArgs
    {
        /// <summary>
        /// Detection result passed to DetectEdgeResultForm; on a queueing failure TaskBar sets its
        /// resultDto.ResultCode and sends it back.
        /// </summary>
        public PhotographicResult.DetectEdgeResultSource Data { get; set; }
    }

    /// <summary>
    /// エッジ検出結果の通知を受け取る処理
    /// </summary>
    public class DetectEdgeResultObserver : System.IObserver<PhotographicResult.DetectEdgeResultSource>
    {
        #region イベント
        /// <summary>
        /// エッジ検出結果受け取りイベント
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// エッジ検出結果通知終了イベント
        /// </summary>
        public event EventHandler Stoped;
        #endregion

        #region インターフェース
        /// <summary>
        /// Completion is ignored, as in the other observers.
        /// </summary>
        public void OnCompleted() { }

        /// <summary>
        /// Raises Stoped with null args, which TaskBar uses to stop and close the detection form.
        /// </summary>
        public void OnError(Exception error)
        {
            Stoped(this, null);
        }

        /// <summary>
        /// Wraps each result and raises Changed on the notifying thread.
        /// </summary>
        public void OnNext(PhotographicResult.DetectEdgeResultSource value)
        {
            DetectEdgeResultEventArgs e = new DetectEdgeResultEventArgs();
            e.Data = value;
            Changed(this, e);
        }
        #endregion
    }
}
