/*
 * Shows a live, rotated camera image with a crosshair in a single-instance dialog so the operator
 * can pick a mark position. Each choice goes out through
 * MdlFunctionLogic.SetTeachingMarkResultData as a clicked offset, a centre (zero) offset, a
 * camera-move step, a cancel or an error. On Shown, CaptureImage starts a background loop that
 * checks the device link, takes and rotates a frame in ShowImage, and marshals it to the UI thread
 * with Invoke; repeated camera or calibration failures end the loop and close the form.
 * ReceiveTeachingData supplies each detection and re-enables the controls, and every commit or
 * move disables them again (isWait) until the next one arrives. _mountAngle, read from the model
 * of the first cut device, decides the picture box shape and how screen offsets map to device
 * axes.
 */
using OBSCURAS.Calibration;
using OBSCURAS.Camera;
using OBSCURAS.Common;
using OBSCURAS.Json;
using static OBSCURAS.Json.ApiConditionJson;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using Loggg = OBSCURAS.Log.Loggg;
using CutDevice = OBSCURAS.Json.CutDevice;
using Const = OBSCURAS.Common.Const;
using System.Diagnostics;

namespace OBSCURAS.Forms
{
    public class TeachingMarkForm : BaseForm
    {

        //取消フォームクローズイベント用
        [DllImport("USER32.DLL")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, uint bRevert);
        /// <summary>
        /// Used with GetSystemMenu in the constructor to take the Close item off the window's
        /// system menu.
        /// </summary>
        [DllImport("USER32.DLL")]
        private static extern uint RemoveMenu(IntPtr hMenu, uint nPosition, uint wFlags);
        /// <summary>
        /// Win32 system-command identifier for Close; with MF_BYCOMMAND, RemoveMenu looks the item
        /// up by this command ID rather than by position.
        /// </summary>
        private const uint SC_CLOSE = 0xF060;
        private const uint MF_BYCOMMAND = 0x00000000;

        //Altキーでアプリが終了するのを阻止
        private const int WM_SYSKEYDOWN = 0x0104;
        /// <summary>
        /// Virtual-key code for F4; WndProc compares it with the WParam of WM_SYSKEYDOWN, which is
        /// the message sent for Alt+F4.
        /// </summary>
        private const int VK_F4 = 0x73;
        
        /// <summary>
        /// The one live instance: created lazily by GetTeachingMarkFormInstance and set back to
        /// null in FormClosed, so the next request after a close builds a new form.
        /// </summary>
        private static TeachingMarkForm _TeachingMarkForm { get; set; }
        /// <summary>
        /// Returns the stored form while the field is non-null; the private constructor makes this
        /// the only way to get one.
        /// </summary>
        internal static TeachingMarkForm GetTeachingMarkFormInstance()
        {
            if (_TeachingMarkForm == null)
            {
                _TeachingMarkForm = new TeachingMarkForm();
            }
            return _TeachingMarkForm;
        }
        /// <summary>
        /// False when no form was created or it has been disposed; true for any other instance,
        /// including one not yet shown.
        /// </summary>
        public static bool IsOpend()
        {
            if (_TeachingMarkForm == null || _TeachingMarkForm.IsDisposed)
            {
                return false;
            }
            return true;
        }
        public static void ReleaseFormInstance()
        {
            // Hands the current static instance, which may be null, to the BaseForm overload.
            ReleaseFormInstance(_TeachingMarkForm);
        }

        /// <summary>
        /// Direction requested by an arrow button or arrow key; MoveCameraPosition turns it into a
        /// signed micrometre step on one axis.
        /// </summary>
        private enum CursolMove
        {
            UP,
            DOWN,
            LEFT,
            RIGHT
        }

        /// <summary>
        /// Latest rotated frame without the overlay; DrawMouseCursolOnImage draws on a copy of it,
        /// so crosshairs from earlier frames never pile up.
        /// </summary>
        private Image _cameraImage = null;
        /// <summary>
        /// Consecutive failed shots, reset to 0 by any frame that arrives; the loop gives up once
        /// it exceeds 2, i.e. on the third failure in a row.
        /// </summary>
        private int _cameraShotError = 0;
        /// <summary>
        /// Consecutive frames taken while no calibration size exists; reset by CaptureImage, by a
        /// frame with calibration, and while the camera is closed. Above 2 the loop ends with an
        /// error.
        /// </summary>
        private int _caribrationError = 0;
        /// <summary>
        /// Set only by ReceiveTeachingData; its ShootingID goes with every result sent, and it
        /// stays null until the first delivery.
        /// </summary>
        PhotographicResult.TeachingData _teachingData = null;
        /// <summary>
        /// Set by SetGrabStatus at the end of CaptureImage; the loop takes frames only while it is
        /// true, so the first few iterations after Task.Run can run before it flips.
        /// </summary>
        bool _IsGrabbing = false;

        private Task _ContinuousGrabTask { get; set; }
        /// <summary>
        /// Disposed and set to null by the loop's continuation when the loop ends; CaptureImage
        /// creates a new one when it finds null.
        /// </summary>
        private CancellationTokenSource _CancelTokenSource { get; set; } = new CancellationTokenSource();
        private ApiConditionRoot _ApiConditionRoot { get; set; }
        /// <summary>
        /// Crosshair colour read by DrawMouseCursolOnImage on every frame, so a new choice shows
        /// from the next frame on.
        /// </summary>
        private Color ImageMarkColor = Color.Red;

        //for 4x
        private static double magnification = 2.5; //2592 / 4x : 1.0368
        /// <summary>
        /// Side length, in image pixels, of the square drawn around the cursor; 150 puts each edge
        /// 75 pixels from the centre.
        /// </summary>
        private static int rectangleSize = 150;//線の両端が重なり、線幅が太くなるのを防止
        private static int rectangleWhiteSize = 150;//線の両端が重なり、線幅が太くなるのを防止

        private static int penWidth = 3;
        /// <summary>
        /// The white strokes are drawn first and 6 pixels wider than the coloured ones, leaving a
        /// 3-pixel white border on each side of every coloured line.
        /// </summary>
        private static int penWhiteWidth = 9;
        private static int penRectangleWhiteWidth = 9;

        /// <summary>
        /// Long and short side of the picture box; ReadModelInformation uses 512 x 410 for 0 and
        /// 180 degrees and 410 x 512 for 90 and 270.
        /// </summary>
        private int CampusSize1 = 512;
        private int CampusSize2 = 410;
        /// <summary>
        /// Static, so it is shared by every instance; ReadModelInformation resets it to 0 on each
        /// load before looking up the model angle.
        /// </summary>
        private static double _mountAngle = 0;

        #region SDBG移植FW041対応　回転方向を確認するため座標格納
        /// <summary>
        /// Cursor in image pixels, used to place the crosshair; (0,0) means no position, and the
        /// crosshair is then drawn at the image centre.
        /// </summary>
        private Point2d _mousePosition = new Point2d(0, 0); // Mouse Position
        /// <summary>
        /// Unscaled picture-box coordinates; CommitCursolPosition scales these itself when working
        /// out the clicked offset.
        /// </summary>
        private Point2d _mouseOriginPosition = new Point2d(0, 0);
        #endregion SDBG移植FW041対応　回転方向を確認するため座標格納

        /// <summary>
        /// Private so that instances come only from GetTeachingMarkFormInstance.
        /// </summary>
        private TeachingMarkForm()
        {
            InitializeComponent();

            // [閉じる]無効 (USER32 only exists on Windows)
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // With Close removed from the system menu, the title-bar close button is disabled
                // as well; WndProc blocks Alt+F4, leaving Cancel, the last commit and error paths
                // as the ways the form closes.
                RemoveMenu(GetSystemMenu(this.Handle, 0), SC_CLOSE, MF_BYCOMMAND);
            }
        }

        private Const _Const = new Const();
        Controllers.CutDeviceController _CutDeviceController { get; set; } = new Controllers.CutDeviceController();

        /// <summary>
        /// Starts true, so CommitCursolPosition does nothing until ReceiveTeachingData enables the
        /// controls; SetEnableCtrl keeps it equal to the opposite of the enabled state.
        /// </summary>
        private bool isWait = true;

        /// <summary>
        /// フォームロード
        /// </summary>
        private void TeachingMarkForm_Load(object sender, EventArgs e)
        {
            try
            {
                ModelRoot modelRoot = ModelJson.GetInstance().ModelRootItem;

                // combo box初期化
                 cbxMarkerColor.SelectedIndex = 0;
                // Runs before Shown starts the capture loop, so the picture box size and
                // _mountAngle are set before the first frame is rotated and drawn.
                ReadModelInformation(modelRoot);
            }
            catch (Exception ex)
            {
                // Any failure is logged and shown in a dialog, but the form stays open.
                Loggg.ExceptionError("[TeachingMarkForm] Load Error", ex);
                ShowErrorDialog(Properties.Resources.MessageTeachingMarkFailedOpen, Properties.Resources.ErrorMessageTitle);
            }
        }

        /// <summary>
        /// フォーム表示
        /// </summary>
        private void TeachingMarkForm_Shown(object sender, EventArgs e)
        {
            // The arrow images are built once here; the Paint handlers read only the button sizes,
            // so null sender and event arguments are not used.
            btnArrowUp_Paint(null, null);
            btnArrowDown_Paint(null, null);
            btnArrowLeft_Paint(null, null);
            btnArrowRight_Paint(null, null);

            // _IsGrabbing is still false here, so this call starts the loop; SetTeachingData then
            // fills the counters if data has already arrived.
            CaptureImage();
            SetTeachingData();
        }
        /// <summary>
        /// フォームアクティベート
        /// </summary>
        private void TeachingMarkForm_Activated(object sender, EventArgs e)
        {
            // Clears focus each time the form becomes active, so no control holds focus on entry.
            this.ActiveControl = null;
        }

        /// <summary>
        /// フォームクローズイベント
        /// </summary>
        private void TeachingMarkForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                Loggg.Info("【TeachingMarkForm】Form closing");
                // Only requests cancellation; the loop sees it on its next check, and closing does
                // not wait for the task to finish.
                StopContinuousGrabTask();
                Loggg.Info("【TeachingMarkForm】Form closed");
            }
            catch (Exception ex)
            {
                Loggg.ExceptionError("【TeachingMarkForm】Failed close form", ex);
            }
        }
        
        private void TeachingMarkForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Lets the next GetTeachingMarkFormInstance call create a new form instead of
            // returning this closed one.
            _TeachingMarkForm = null;
        }
        #region key destroy 
        //key destroy
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Arrow keys trigger the arrow buttons; PerformClick does nothing while a button is
            // disabled, so keys are ignored while waiting for teaching data.
            switch (keyData)
            {
                case Keys.Up:
                    btnArrowUp.PerformClick();
                    break;
                case Keys.Down:
                    btnArrowDown.PerformClick();
                    break;
                case Keys.Left:
                    btnArrowLeft.PerformClick();
                    break;
                case Keys.Right:
                    btnArrowRight.PerformClick();
                    break;
                default:
                    // Every other key keeps its normal dialog handling, such as Tab and Enter.
                    return base.ProcessDialogKey(keyData);
            }

            // Reports the arrow key as handled, so focus does not move between controls.
            return true;
        }
        #endregion
        /// <summary>
        /// Altキーでアプリが終了するのを防止する
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            //Alt+F4でFormClosedイベントが起こらないようにする
            if (m.Msg == WM_SYSKEYDOWN)
            {
                // WM_SYSKEYDOWN with VK_F4 is Alt+F4; returning without base.WndProc keeps the
                // default close from happening.
                if (m.WParam.ToInt32() == VK_F4)
                {
                    //Altキーが押されているとき
                    //WM_SYSKEYDOWNを無視して何も処理しないようにする
                    m.Result = IntPtr.Zero;
                    return;
                }
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// CAMERA IMAGE MouseMoveイベント
        /// </summary>
        #region SDBG移植FW041対応　回転方向を確認するため座標格納
        private void pbxCaputure_MouseMove(object sender, MouseEventArgs e)
        {
            // SDBG移植FW041対応　回転方向を確認するため座標格納
            // マウスの位置を計算（左上が原点）
            _mousePosition = CalcMausePostionForCanvus(e.X, e.Y);
            // The scaled point is used to draw the crosshair, and the raw point is used for the
            // committed offset.
            _mouseOriginPosition = new Point2d(e.X, e.Y);
        }
        #endregion SDBG移植FW041対応　回転方向を確認するため座標格納

        /// <summary>
        /// CAMERA IMAGE MouseLeaveイベント
        /// </summary>
        private void pbxCaputure_MouseLeave(object sender, EventArgs e)
        {
            // Back to (0,0) when the cursor leaves, so the crosshair returns to the image centre
            // on the next frame.
            _mousePosition = new Point2d(0, 0);
            _mouseOriginPosition = new Point2d(0, 0);
        }

        /// <summary>
        /// CAMERA IMAGE MouseClickイベント
        /// </summary>
        private void pbxCaputure_MouseClick(object sender, MouseEventArgs e)
        {
            // btnNext is disabled between a send and the next ReceiveTeachingData, so clicks
            // during that time are dropped.
            if (!btnNext.Enabled) return;
            // false sends the offset of the last cursor position rather than the centre.
            CommitCursolPosition(false);
        }

        /// <summary>
        /// CAMERA IMAGE DoubleClickイベント
        /// </summary>
        private void pbxCaputure_MouseDoubleClick(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// ボタンアップクリックイベント(cursol move)
        /// </summary>
        private void btnArrowUp_Click(object sender, EventArgs e)
        {
            // Only sends a move request to the device; the displayed image changes when the camera
            // delivers new frames.
            MoveCameraPosition(CursolMove.UP);
        }

        /// <summary>
        /// ボタンダウンクリックイベント(cursol move)
        /// </summary>
        private void btnArrowDown_Click(object sender, EventArgs e)
        {
            MoveCameraPosition(CursolMove.DOWN);
        }

        /// <summary>
        /// ボタンレフトクリックイベント(cursol move)
        /// </summary>
        private void btnArrowLeft_Click(object sender, EventArgs e)
        {
            MoveCameraPosition(CursolMove.LEFT);
        }

        /// <summary>
        /// ボタンライトクリックイベント(cursol move)
        /// </summary>
        private void btnArrowRight_Click(object sender, EventArgs e)
        {
            MoveCameraPosition(CursolMove.RIGHT);
        }

        /// <summary>
        /// ボタンアップ描画イベント
        /// </summary>
        private void btnArrowUp_Paint(object sender, PaintEventArgs e)
        {
            // 余白の幅
            int margin = 2;

            // 矢印の始点と終点の座標
            int startX = btnArrowUp.Width / 2;
            // Vertical line from margin to height minus margin with the arrowhead at the start
            // (top); a 40-pixel-high button gives y = 2 to 38.
            int startY = margin;
            int endX = btnArrowUp.Width / 2;
            int endY = btnArrowUp.Height - margin;

            btnArrowUp.Image = PaintCoursol(btnArrowUp, startX, startY, endX, endY, false);
        }

        /// <summary>
        /// ボタンダウン描画イベント
        /// </summary>
        private void btnArrowDown_Paint(object sender, PaintEventArgs e)
        {
            // 余白の幅
            int margin = 2;

            // 矢印の始点と終点の座標
            int startX = btnArrowDown.Width / 2;
            int startY = margin;
            int endX = btnArrowDown.Width / 2;
            int endY = btnArrowDown.Height - margin;

            // Same vertical line as the up arrow, but with the arrowhead at the end (bottom).
            btnArrowDown.Image = PaintCoursol(btnArrowUp, startX, startY, endX, endY, true);
        }

        /// <summary>
        /// ボタンレフト描画イベント
        /// </summary>
        private void btnArrowLeft_Paint(object sender, PaintEventArgs e)
        {
            // drawLength fits the line in the largest centred square; a 60 x 40 button gives
            // drawLength 36, margin 12 and a line from x = 12 to 48 at y = 20, with the arrowhead
            // at the left end.
            int penLength = 4;
            
            // 三角部を除く中心線の長さ
            int drawLength = Math.Min(btnArrowLeft.Width, btnArrowLeft.Height) - penLength;

            // マージン幅を中心線の長さから算出
            int margin = (btnArrowLeft.Width - drawLength) / 2;

            // 矢印の始点と終点の座標
            int startX = margin;
            int startY = btnArrowLeft.Height / 2;
            int endX = margin + drawLength;
            int endY = btnArrowLeft.Height / 2;

            btnArrowLeft.Image = PaintCoursol(btnArrowUp, startX, startY, endX, endY, false);
        }

        /// <summary>
        /// ボタンライト描画イベント
        /// </summary>
        private void btnArrowRight_Paint(object sender, PaintEventArgs e)
        {
            // Same geometry as the left arrow, with the arrowhead at the right end.
            int penLength = 4;

            // 三角部を除く中心線の長さ
            int drawLength = Math.Min(btnArrowRight.Width, btnArrowRight.Height) - penLength;

            // マージン幅を中心線の長さから算出 
            int margin = (btnArrowRight.Width - drawLength) / 2;

            // 矢印の始点と終点の座標
            int startX = margin;
            int startY = btnArrowRight.Height / 2;
            int endX = margin + drawLength;
            int endY = btnArrowRight.Height / 2;

            btnArrowRight.Image = PaintCoursol(btnArrowUp, startX, startY, endX, endY, true);
        }

        /// <summary>
        /// ボタン描画
        /// </summary>
        private Bitmap PaintCoursol(Button button, int startX, int startY, int endX, int endY, bool isEndCap)
        {
            // Builds a new transparent bitmap the size of the given button and draws one black
            // 10-pixel line on it; the caller takes the bitmap as the button image.
            int width = button.Width;
            int height = button.Height;

            Bitmap bitmap = new Bitmap(width, height);
            Graphics graphics = Graphics.FromImage(bitmap);
            var penWidth = 10; //上下ボタンと左右ボタンで矢印の長さが異なってしまうのを修正
            Pen pen = new Pen(Color.Black, penWidth);
            
            // isEndCap puts the arrowhead on the end point, otherwise on the start point; this is
            // what tells down from up and right from left.
            if (isEndCap)
            {
                pen.EndCap = LineCap.ArrowAnchor;
            }
            else
            {
                pen.StartCap = LineCap.ArrowAnchor;
            }
            graphics.DrawLine(pen, startX, startY, endX, endY);

            // Pen and Graphics are released here; the bitmap stays alive as the button's Image.
            pen.Dispose();
            graphics.Dispose();

            return bitmap;
        }

        /// <summary>
        /// 次へボタンクリックイベント
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            Loggg.Info("[TeachingMarkForm] Next button click.");
            // true sends a zero offset, i.e. the image centre, instead of the cursor position.
            CommitCursolPosition(true);
        }

        /// <summary>
        /// キャンセルボタンクリックイベント
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Only Yes sends UserCancel and closes; any other answer leaves the form and the loop
            // running.
            DialogResult dr = ShowConfirmDialog(Properties.Resources.MessageTeachingMarkConfirmCancel, Properties.Resources.ExitMessageTitle);
            if (dr == System.Windows.Forms.DialogResult.Yes)
            {
                // A cancel is reported with zero offsets for the current ShootingID.
                ExternalComm.Data.Logic.MdlFunctionLogic.SetTeachingMarkResultData(_teachingData.ShootingID, PhotographicResult.TeachingResultCode.UserCancel, 0, 0);
                Close();
            }
        }

        /// <summary>
        /// コンボボックス変更イベント
        /// </summary>
        private void cbxMarkerColor_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Indexes 0 to 2 choose red, cyan and yellow; any other index falls back to red.
            switch (cbxMarkerColor.SelectedIndex)
            {
                case 0:
                    ImageMarkColor = Color.Red;
                    break;
                case 1:
                    ImageMarkColor = Color.Cyan;
                    break;
                case 2:
                    ImageMarkColor = Color.Yellow;
                    break;
                default:
                    ImageMarkColor = Color.Red;
                    break;
            }
        }

        private void cbxMarkerColor_KeyDown(object sender, KeyEventArgs e)
        {
            // Arrow keys would otherwise change the combo selection; marking them handled and
            // clicking the arrow buttons keeps arrows moving the camera even while the combo has
            // focus.
            if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
            {
                e.Handled = true;
                switch (e.KeyCode)
                {
                    case Keys.Up:
                        btnArrowUp.PerformClick();
                        break;
                    case Keys.Down:
                        btnArrowDown.PerformClick();
                        break;
                    case Keys.Left:
                        btnArrowLeft.PerformClick();
                        break;
                    case Keys.Right:
                        btnArrowRight.PerformClick();
                        break;
                    default:
                        return;
                }
            }
        }
        /// <summary>
        /// Toggles capture: with _IsGrabbing false it starts the loop, otherwise it cancels it, and
        /// it then flips the flag.
        /// </summary>
        private void CaptureImage()
        {
            Loggg.Info("Start Capture in TeachingMarkForm");
            // The loop sleeps TeachingMarkIntervalTime milliseconds every
            // TeachingMarkIntervalCount iterations; a count of 0 sleeps after every iteration and
            // a negative time never sleeps. With count 3 and time 100, it sleeps 100 ms after
            // every third iteration.
            var teachingMarkIntervalCount = Properties.Settings.Default.TeachingMarkIntervalCount;
            var teachingMarkIntervalTime = Properties.Settings.Default.TeachingMarkIntervalTime;
            // Shared by the loop and its continuation; set when the loop ends because of an error,
            // which makes the continuation close the form.
            bool isCameraError = false;
            int waitCont = 0;
            this._caribrationError = 0;
            try
            {
                if (!this._IsGrabbing)
                {
                    if (this._CancelTokenSource == null)
                    {
                        this._CancelTokenSource = new CancellationTokenSource();
                    }
                    // The token is taken once, so the loop keeps checking the same source after
                    // the continuation nulls the field.
                    var token = this._CancelTokenSource.Token;
                     
                    // Runs on a pool thread, and all UI work goes through Invoke; if the token is
                    // already cancelled when Task.Run is called, the body never runs.
                    this._ContinuousGrabTask = Task.Run(() =>
                    {
                        while (isCameraError == false)
                        {
                            if (token.IsCancellationRequested)
                            {
                                break;
                            }
                            // Frames are taken and the device link is checked only while grabbing;
                            // the error counters and the delay are handled on every iteration.
                            if (this._IsGrabbing)
                            {
                                // A device link that is down, or a command that has not been
                                // received in time, ends the loop after one report.
                                if (ValidateCfxStatus())
                                {
                                    ShowImage();
                                }
                                else
                                {
                                    // Invoke blocks this thread until the UI thread has logged,
                                    // sent UserCancel and closed the modal dialog.
                                    this.Invoke((MethodInvoker)(() =>
                                    {
                                        Loggg.Error("[TeachingMarkForm]" + Properties.Resources.MessageTeachingMarkCutDeviceUnConnected);
                                        ExternalComm.Data.Logic.MdlFunctionLogic.SetTeachingMarkResultData(_teachingData.ShootingID, PhotographicResult.TeachingResultCode.UserCancel, 0, 0);
                                        ShowErrorDialog(Properties.Resources.MessageTeachingMarkCutDeviceUnConnected, Properties.Resources.ErrorMessageTitle);
                                    }));
                                    // With the flag set, the continuation closes the form after
                                    // this return.
                                    isCameraError = true;
                                    return;
                                }
                            }
                            // More than 2 means the third shot failure in a row; this is reported
                            // as CameraError.
                            if (_cameraShotError > 2)
                            {
                                isCameraError = true;
                                this.Invoke((MethodInvoker)(() =>
                                {
                                    Loggg.Error("[TeachingMarkForm]" + Properties.Resources.MessageTeachingMarkCameraUnConnected);
                                    ExternalComm.Data.Logic.MdlFunctionLogic.SetTeachingMarkResultData(_teachingData.ShootingID, PhotographicResult.TeachingResultCode.CameraError, 0, 0);
                                    ShowErrorDialog(Properties.Resources.MessageTeachingMarkCameraUnConnected, Properties.Resources.ErrorMessageTitle);
                                }));
                                return;
                            }
                            // More than 2 means calibration was missing for three frames in a row;
                            // this is also reported as CameraError, with the calibration message.
                            if (_caribrationError > 2)
                            {
                                isCameraError = true;
                                this.Invoke((MethodInvoker)(() =>
                                {
                                     Loggg.Error("[TeachingMarkForm]" + Properties.Resources.MessageTeachingMarkCaribrationNoData);
                                     ExternalComm.Data.Logic.MdlFunctionLogic.SetTeachingMarkResultData(_teachingData.ShootingID, PhotographicResult.TeachingResultCode.CameraError, 0, 0);
                                     ShowErrorDialog(Properties.Resources.MessageTeachingMarkCaribrationNoData, Properties.Resources.ErrorMessageTitle);
                                }));
                                return;
                            }
                            // Counts iterations since the last delay; it is reset to 0 whenever a
                            // delay is taken.
                            waitCont++;
                            if (0 <= teachingMarkIntervalTime)
                            {
                                if (teachingMarkIntervalCount == 0 || waitCont % teachingMarkIntervalCount == 0)
                                {
                                    waitCont = 0;
                                    // Wait blocks the pool thread for the whole delay instead of
                                    // yielding it.
                                    Task.Delay(teachingMarkIntervalTime).Wait();
                                }
                            }
                        }
                    }, token).ContinueWith(t =>
                    {
                        try
                        {
                            // Runs after the loop ends by error, return or cancellation;
                            // exceptions from Dispose are ignored, and nulling the field makes
                            // StopContinuousGrabTask do nothing afterwards.
                            this._CancelTokenSource.Dispose();
                        }
                        catch (Exception)
                        {

                        }
                        this._CancelTokenSource = null;
                        // Only error exits close the form here; a cancelled loop leaves closing to
                        // whoever cancelled it.
                        if (isCameraError)
                        {
                            this.Invoke((MethodInvoker)(() =>
                            {
                                Loggg.Error("[TeachingMarkForm]" + Properties.Resources.MessageTeachingMarkCameraUnConnected);
                                Close();
                            }));
                        }
                    });

                }
                else
                {
                    StopContinuousGrabTask();
                    Loggg.Debug("Camera continue shot stop.");
                }

                // Flips the flag after starting or stopping; a newly started loop begins taking
                // frames once this is true.
                SetGrabStatus(!this._IsGrabbing);
            }
            catch (Exception ex)
            {
                // If starting fails, grabbing is switched off, the camera error is shown and the
                // form closes.
                Loggg.ExceptionError("Failed grab start in TeachingMarkForm", ex);
                SetGrabStatus(false);
                ShowErrorDialog(Properties.Resources.MessageTeachingMarkCameraUnConnected, Properties.Resources.ErrorMessageTitle);

                Close();
            }
        }
        private void SetGrabStatus(bool isGrabbing)
        {
            this._IsGrabbing = isGrabbing;
        }

        private void StopContinuousGrabTask()
        {
            // Cancels only when a task exists and its token source has not yet been cleared by the
            // continuation; it does not wait for the task to finish.
            if (_ContinuousGrabTask != null && _CancelTokenSource != null)
            {
                _CancelTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Called on the loop thread; takes one frame, rotates it and hands it to the UI thread,
        /// updating the failure counters along the way.
        /// </summary>
        private void ShowImage()
        {
            Bitmap viewBitMap;
            CameraCommand camera = null;
            try
            {
                camera = CameraCommand.Getinstance();
                // A closed or faulted camera counts as a shot failure and resets the calibration
                // count, so calibration failures add up only while the camera works.
                if (!CameraCommand.IsOpend || CameraCommand.IsError)
                {
                    this._cameraShotError++;
                    this._caribrationError = 0;
                    return;
                }
                // The frame is still taken and shown when no calibration size exists; only the
                // counter records it.
                if(!Controllers.SystemConditionContainer.ExistsCalibrationSize())
                {
                    this._caribrationError++;
                }
                else
                {
                    this._caribrationError = 0;
                }

                // A null frame counts as a shot failure (see the else branch below).
                Mat frame = camera.TakeImageReturnNull(true);
                if (frame != null)
                {
                    // A frame that arrives ends any run of shot failures.
                    _cameraShotError = 0;
                    Loggg.Debug("rotation start.");
                    Bitmap frameBitMap = frame.ToBitmap();
                    // The angle is cast to int, so 90.0 becomes 90.
                    viewBitMap = FormImageConverter.RotateFlipBitMap(frameBitMap, (int)_mountAngle);
                    // Angle 0 returns the same bitmap; otherwise the unturned copy and the frame are
                    // no longer used.
                    if (viewBitMap != frameBitMap)
                    {
                        frameBitMap.Dispose();
                    }
                    frame.Dispose();
                    Loggg.Debug("rotation end.");
                    // Once closing has requested cancellation, the frame is not handed to the UI
                    // thread.
                    if (this._CancelTokenSource.IsCancellationRequested)
                    {
                        return;
                    }

                    this.Invoke((MethodInvoker)(() =>
                    {
                       // The counters and the Next/Complete text are refreshed with every frame.
                       SetTeachingData();
                       // The previous frame and its overlay are replaced below and freed after.
                       Image previousFrame = _cameraImage;
                       Image previousImage = pbxCaputure.Image;
                       // The new frame becomes _cameraImage, and DrawMouseCursolOnImage then
                       // replaces the picture box image with an overlaid copy, so _cameraImage
                       // keeps no crosshair.
                       pbxCaputure.Image = viewBitMap;
                       _cameraImage = pbxCaputure.Image;
                       DrawMouseCursolOnImage(_mousePosition);
                       previousFrame?.Dispose();
                       previousImage?.Dispose();
                       Loggg.Debug("image view end.");
                    }));
                }
                else
                {
                    _cameraShotError++;
                    return;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and dropped without touching either failure counter.
                Loggg.ExceptionError("Camera error." + ex.Message, ex);
                return;
            }
        }

        /// <summary>
        /// Draws on a copy of _cameraImage and shows the copy; it runs once per frame, so the
        /// crosshair follows the mouse only as fast as frames arrive.
        /// </summary>
        private void DrawMouseCursolOnImage(Point2d mousePosition)
        {
            if (_cameraImage == null)
            {
                return;
            }

            Loggg.Debug("DrawMouseCursolOnImage start");

            Bitmap bt = new Bitmap(_cameraImage);
            Graphics gra = Graphics.FromImage(bt);
            // Both values are the longer image side, so lines run past the shorter edge and GDI+
            // clips them; a 1000 x 800 image gives 1000 for both.
            int rightX = Math.Max(bt.Width, bt.Height);
            int bottomY = Math.Max(bt.Width, bt.Height);
            int centerX = bt.Width / 2;
            int centerY = bt.Height / 2;

            // MouseMoveの位置が取得できないときは中心位置に
            if (mousePosition.X == 0 && mousePosition.Y == 0)
            {
                // Any position of exactly (0,0) counts as no position and moves the crosshair to
                // the image centre.
                mousePosition = new Point2d(centerX, centerY);
            }

            // マウス位置を中心に十字線を描く
            Pen pen = new Pen(ImageMarkColor, penWidth);

            Pen penWhite = new Pen(Color.White, penWhiteWidth);
            Pen penRectangleWhite = new Pen(Color.White, penRectangleWhiteWidth);

            // White pass first, then the same square and lines in colour on top, so the marks stay
            // visible on dark and light backgrounds.
            gra.DrawRectangle(penRectangleWhite, (int)mousePosition.X - rectangleWhiteSize / 2, (int)mousePosition.Y - rectangleWhiteSize / 2, rectangleWhiteSize, rectangleWhiteSize); //縦線
            gra.DrawLine(penWhite, (int)mousePosition.X, 0, (int)mousePosition.X, rightX); //縦線
            gra.DrawLine(penWhite, 0, (int)mousePosition.Y, bottomY, (int)mousePosition.Y); //横線

            gra.DrawRectangle(pen, (int)mousePosition.X - rectangleSize / 2, (int)mousePosition.Y - rectangleSize / 2, rectangleSize, rectangleSize); //縦線
            gra.DrawLine(pen, (int)mousePosition.X, 0, (int)mousePosition.X, rightX); //縦線
            gra.DrawLine(pen, 0, (int)mousePosition.Y, bottomY, (int)mousePosition.Y); //横線

            // The pens and Graphics are released; the new bitmap stays as the picture box image.
            penWhite.Dispose();
            pen.Dispose();
            penRectangleWhite.Dispose();
            gra.Dispose();
           
            pbxCaputure.Image = bt;
            Loggg.Debug("DrawMouseCursolOnImage end");
        }

        private Point2d CalcMausePostionForCanvus(int x, int y)
        {
            // Scales and truncates: (101, 41) becomes (252.5, 102.5), stored as (252, 102).
            return new Point2d((int)(x * magnification), (int)(y * magnification));
        }

        private void SetTeachingData()
        {
            // Does nothing before the first ReceiveTeachingData.
            if (_teachingData != null)
            {
                lblMarkCounterNow.Text = _teachingData.DetectionNum.ToString();
                lblMarkCounterMax.Text = _teachingData.DetectionTotalNum.ToString();
                lblMarkCopyCounterNow.Text = _teachingData.DataNum.ToString();
                lblMarkCopyCounterMax.Text = _teachingData.TotalNum.ToString();

                // The button reads Complete once the current detection number equals the total: 2
                // of 3 shows Next, 3 of 3 shows Complete.
                if (lblMarkCounterNow.Text != lblMarkCounterMax.Text)
                {
                    btnNext.Text = Properties.Resources.TeachingMarkNextBtnText;
                }
                else
                {
                    btnNext.Text = Properties.Resources.TeachingMarkCompleteBtnText;
                }
            }
        }


        public void ReceiveTeachingData(PhotographicResult.TeachingData teachingData) 
        {
            // The field is stored before the Invoke, so the loop thread can see the new ShootingID
            // at once.
            _teachingData = teachingData;
            this.Invoke((MethodInvoker)(() =>
            {
                Loggg.Debug("ReceiveTeachingData.");
                SetTeachingData();
                // The only call that enables the controls and clears isWait.
                SetEnableCtrl(true);
            }));
        }
        public void ReceiveStopCommannd()
        {
            Loggg.Debug("ReceiveStopCommannd.");
            // Only shows a dialog; no result is sent and the form stays open.
            ShowErrorDialog(Properties.Resources.MessageTeachingMarkStopCommandRecieved, Properties.Resources.ErrorMessageTitle);
        }

        private void CommitCursolPosition( bool isCenter )
        {
            // Ignores commits while waiting for the next teaching data.
            if ( isWait )
            {
                return;
            }
            // Disabling first keeps a second click from sending twice for the same detection.
            SetEnableCtrl( false );

            // Picture box centre in camera pixels; a 512 x 410 box gives (640, 512.5).
            double baseXpixcel = ( pbxCaputure.Size.Width ) / 2.0 * magnification;
            double baseYpixcel = ( pbxCaputure.Size.Height ) / 2.0 * magnification;

            double calLength = 0.0;
            double calWidth = 0.0;

            double OnePixelSize_um;

            // Used only in the log line below.
            OnePixelSize_um = PixelData.GetInstance().OnePixelSize_um;

            if(!isCenter)
            {
                //SDBG移植FW041対応　回転に伴う補正を行う（サンプルを基にPCで確認した処理方法を踏襲）
                // 中心からの距離を求める（UIとカメラ画像の座標）
                var xum = _mouseOriginPosition.X * magnification - baseXpixcel;
                // y is taken from centre minus cursor, so points above the centre are positive.
                // For a 512 x 410 box and a click at (300, 100): xum = 750 - 640 = 110 and yum =
                // 512.5 - 250 = 262.5.
                var yum = baseYpixcel - _mouseOriginPosition.Y * magnification;

                // When IsSaved is on, the offsets are logged and the shown image, crosshair
                // included, is saved as a time-stamped bmp, but only if the folder already exists.
                if (Json.AppSettingJson.GetAppSettingRoot().AppSetting.IsSaved)
                {
                    Loggg.Debug($"mouse({_mouseOriginPosition.X},{_mouseOriginPosition.Y})," +
                        $"campus center({baseXpixcel},{baseYpixcel})" +
                        $",({xum},{yum}),Angle:{_mountAngle}");

                    string path = System.IO.Path.Combine(OBSCURAS.ExternalComm.Commons.CommonValue.ALLUSER_PROFILE_FOLDER, OBSCURAS.ExternalComm.Commons.CommonValue.IMAGE_SAVE_FOLDER);

                    if (Directory.Exists(path))
                    {
                        DateTime now = DateTime.Now;
                        string fileName = now.ToString("yyyyMMddHHmmssfff");
                        string fullpath = Path.Combine(path, "teaching_" + fileName + ".bmp");

                        pbxCaputure.Image.Save(fullpath);
                    }
                }

                // The view is turned with the image, so 180 and 270 flip both axes back before
                // the axis swap below.
                if (_mountAngle >= 180.0)  //SDBG移植FW041対応　sdbgの右左マウント
                {
                    xum *= -1;
                    yum *= -1;
                }

                //SDBG移植FW041対応　回転に伴う補正を行う
                OpenCvSharp.Point calValue = new OpenCvSharp.Point();
                // 90 and 270 swap the axes; 180 (already flipped above) and any other angle pass
                // through unchanged.
                switch (_mountAngle)
                {
                    case 0.0:
                        {
                            calValue = OBSCURAS.Mark.Coordinate.ConvertCoordinateToMicroMeter(xum, yum);
                            break;
                        }
                    case 90.0:
                    case 270.0:
                        {
                            // At 90 degrees, (110, 262.5) goes in as (262.5, -110); at 270 degrees
                            // the flip above first gives (-110, -262.5), which goes in as (-262.5,
                            // 110).
                            calValue = OBSCURAS.Mark.Coordinate.ConvertCoordinateToMicroMeter(yum, xum * -1);
                            break;
                        }
                    case 180.0:
                        {
                            calValue = OBSCURAS.Mark.Coordinate.ConvertCoordinateToMicroMeter(xum, yum);
                            break;
                        }
                    default:
                        {
                            calValue = OBSCURAS.Mark.Coordinate.ConvertCoordinateToMicroMeter(xum, yum);
                            break;
                        }
                }


                // calValue is an integer OpenCvSharp.Point, so the offsets sent are whole numbers.
                calLength = calValue.X;
                calWidth = calValue.Y;

            }
            else
            {
                // The centre commit saves the image under the same rule but keeps both offsets at
                // 0.
                if (Json.AppSettingJson.GetAppSettingRoot().AppSetting.IsSaved)
                {
                    Loggg.Debug("Next button.");
                    string path = System.IO.Path.Combine(OBSCURAS.ExternalComm.Commons.CommonValue.ALLUSER_PROFILE_FOLDER, OBSCURAS.ExternalComm.Commons.CommonValue.IMAGE_SAVE_FOLDER);

                    if (Directory.Exists(path))
                    {
                        DateTime now = DateTime.Now;
                        string fileName = now.ToString("yyyyMMddHHmmssfff");
                        string fullpath = Path.Combine(path, "teaching_" + fileName + ".bmp");

                        pbxCaputure.Image.Save(fullpath);
                    }
                }
            }
            Loggg.Info(string.Format("[TeachingMarkForm] Send.(x_um:{0}, y_um:{1}, CalibrationSize:{2})", calLength,calWidth,OnePixelSize_um));
            // Sends NoProblem with the offsets; the same ShootingID is used until new teaching
            // data replaces it.
            ExternalComm.Data.Logic.MdlFunctionLogic.SetTeachingMarkResultData(
                _teachingData.ShootingID, PhotographicResult.TeachingResultCode.NoProblem, calLength, calWidth);
            // Closes after the last detection; otherwise the form waits, disabled, for the next
            // ReceiveTeachingData.
            if (_teachingData.DetectionNum == _teachingData.DetectionTotalNum)
            {
                Loggg.Info(string.Format("[TeachingMarkForm] Closing.({0}/{1})", _teachingData.DetectionNum, _teachingData.DetectionTotalNum));
                Close();
            }
        }

        /// <summary>
        /// Sends a fixed-size camera-move step instead of a mark position.
        /// </summary>
        private void MoveCameraPosition(CursolMove cursolMove)
        {
            // These starting values are always replaced by the switch below.
            double xAxiosMoveValue = 20000;
            double yAxiosMoveValue = 15000;
            double x_um = 0; //仮
            double y_um = 0; //仮

            PhotographicResult.TeachingResultCode 
                    resultCode = PhotographicResult.TeachingResultCode.CameraMove;
            
            //SDBG移植FW041対応　左右マウントでは値を反転させる
            switch (_mountAngle)
            {
                // At 0, 180 and any other angle, UP and DOWN move 15000 and LEFT and RIGHT move
                // 20000; 90 and 270 swap the two sizes.
                case 0.0:
                case 180.0:
                default:
                    {
                        xAxiosMoveValue = 15000;
                        yAxiosMoveValue = 20000;
                        break;
                    }
                case 90.0:
                case 270.0:
                    {
                        xAxiosMoveValue = 20000;
                        yAxiosMoveValue = 15000;
                        break;
                    }
            }

            // UP and DOWN set only y_um, and LEFT and RIGHT set only x_um; at 0 degrees, UP gives
            // (0, 15000) and RIGHT gives (20000, 0).
            switch (cursolMove)
            {
                case CursolMove.UP:
                    y_um = xAxiosMoveValue;
                    break;
                case CursolMove.DOWN:
                    y_um = xAxiosMoveValue * -1;
                    break;
                case CursolMove.RIGHT:
                    x_um = yAxiosMoveValue;
                    break;
                case CursolMove.LEFT:
                    x_um = yAxiosMoveValue * -1;
                    break;
            }

            OpenCvSharp.Point moveCoordinate = new OpenCvSharp.Point();
            // The same axis swap as for clicked offsets; the flip that a click gets at 180 and 270
            // is not applied here. Example: UP at 90 sends (15000, 0) after the swap.
            switch (_mountAngle)
            {
                case 0.0:
                    {
                        moveCoordinate = new OpenCvSharp.Point(x_um, y_um);
                        break;
                    }
                case 90.0:
                case 270.0:
                    {
                        // At 90 degrees, UP sets y_um = 20000, which the swap sends as (20000, 0);
                        // RIGHT sets x_um = 15000, sent as (0, -15000).
                        moveCoordinate = new OpenCvSharp.Point(y_um, x_um * -1);
                        break;
                    }
                case 180.0:
                    {
                        moveCoordinate = new OpenCvSharp.Point(x_um, y_um);
                        break;
                    }
                default:
                    {
                        moveCoordinate = new OpenCvSharp.Point(x_um, y_um);
                        break;
                    }
            }

            x_um = moveCoordinate.X;
            y_um = moveCoordinate.Y;

            Loggg.Info(string.Format("[TeachingMarkForm] {0} button click.(x_um:{1}, y_um:{2})", cursolMove, x_um, y_um));
            // Sends CameraMove with the step for the current ShootingID.
            ExternalComm.Data.Logic.MdlFunctionLogic.SetTeachingMarkResultData(_teachingData.ShootingID, resultCode, x_um, y_um);
            // The controls stay disabled until the device sends new teaching data.
            SetEnableCtrl(false);
        }

        /// <summary>
        /// Both checks must pass: a CFX connection, and a recent MDL command; each failure is
        /// logged separately.
        /// </summary>
        private bool ValidateCfxStatus()
        {
            if (!Controllers.SystemConditionContainer.IsConnectCFX())
            {
                Loggg.Error("[TeachingMarkForm] device un coonected.");
                return false;
            }
            if (!Controllers.SystemConditionContainer.ValidateTimeOfMdlRecived(false))
            {
                Loggg.Error("[TeachingMarkForm] Command is not recived.");
                return false;
            }
            return true;
        }
        /// <summary>
        /// The colour combo box is not included, so the marker colour can still change while the
        /// form waits.
        /// </summary>
        private void SetEnableCtrl(bool enabled)
        {
            btnNext.Enabled = enabled;
            btnCancel.Enabled = enabled;

            btnArrowUp.Enabled = enabled;
            btnArrowDown.Enabled = enabled;
            btnArrowLeft.Enabled = enabled;
            btnArrowRight.Enabled = enabled;

            isWait = !enabled;
        }

        /// <summary>
        /// 型式の情報を読み込んでカメラ角度を更新する
        /// </summary>
        private void ReadModelInformation(ModelRoot modelRoot)
        {
            Model useModelInfo = null;
            var cutDeviceRoot = CutDeviceJson.GetInstance()?.CutDeviceRootItem;
            if (cutDeviceRoot != null && cutDeviceRoot.CutDevice != null && cutDeviceRoot.CutDevice.Count > 0)
            {
                var device = cutDeviceRoot.CutDevice[0];
                if (device != null)
                {
                    var modelName = device.Model;
                    foreach (Model m in modelRoot.Model)
                    {
                        if (modelName == m.ModelName)
                        {
                            useModelInfo = m;
                            break;
                        }
                    }
                }
            }

            // カメラアングルチェック
            _mountAngle = 0;
            // The box is resized around its centre: a shift of (512 - 410) / 2 = 51 pixels down
            // for 0 and 180 degrees, or right for 90 and 270. Any other angle keeps the size but
            // is still stored.
            if (useModelInfo != null)
            {
                System.Drawing.Point pbxLocate = pbxCaputure.Location;
                var angle = useModelInfo.RotationAngle();
                if (angle == 0.0 || angle == 180.0)
                {
                    // 0, 180 degree
                    // SDBG移植FW041対応　不正値となっていたカメラサイズを修正対応
                    pbxCaputure.Size = new System.Drawing.Size(CampusSize1, CampusSize2);
                    pbxLocate.Y += (CampusSize1 - CampusSize2) / 2;
                }
                else if (angle == 90.0 || angle == 270.0)
                {
                    //　90, 270 degree
                    // SDBG移植FW041対応　不正値となっていたカメラサイズを修正対応
                    pbxCaputure.Size = new System.Drawing.Size(CampusSize2, CampusSize1);
                    pbxLocate.X += (CampusSize1 - CampusSize2) / 2;
                }
                pbxCaputure.Location = pbxLocate;
                _mountAngle = angle;
            }
            Loggg.Info(String.Format("[TeachingMarkForm] Capture Angle:{0}", _mountAngle));
        }

        /// <summary>
        /// Loads the first bmp in SimulationImageDir as a Mat, or returns null when the setting is
        /// empty, the folder is missing or it holds no bmp.
        /// </summary>
        private Mat SimulateImage()
        {
            string dir = Properties.Settings.Default.SimulationImageDir;
            if (!String.IsNullOrEmpty(dir) && Directory.Exists(dir))
            {
                var files = Directory.GetFiles(dir, "*.bmp", SearchOption.TopDirectoryOnly);
                if (files.Length > 0)
                {
                    // Which file counts as first depends on the order Directory.GetFiles returns.
                    return new Mat(Path.Combine(dir, files[0]));
                }
            }
            return null;
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblMarkerColor;
        private CustomControl.CustomComboBox cbxMarkerColor;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnArrowUp;
        private System.Windows.Forms.Button btnArrowRight;
        private System.Windows.Forms.Button btnArrowLeft;
        private System.Windows.Forms.Button btnArrowDown;
        private System.Windows.Forms.Label lblMark;
        private System.Windows.Forms.Label lblMarkCounter;
        private System.Windows.Forms.Label lblMarkCounterNow;
        private System.Windows.Forms.Label lblMarkCounterMax;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblMarkCopyCounterMax;
        private System.Windows.Forms.Label lblMarkCopyCounterNow;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lblCopyMark;
        private System.Windows.Forms.PictureBox pbxCaputure;
        private System.Windows.Forms.Panel panel1;

        /// <summary>
        /// Disposes the designer component container when called from Dispose(), then lets the base
        /// class release the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: texts and positions come from the form's resources, and the click, key,
        /// mouse and form-lifetime handlers are attached here. KeyPreview lets the form see keys
        /// before the focused control does.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TeachingMarkForm));
            this.lblMarkerColor = new System.Windows.Forms.Label();
            this.cbxMarkerColor = new CustomControl.CustomComboBox();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnArrowUp = new System.Windows.Forms.Button();
            this.btnArrowRight = new System.Windows.Forms.Button();
            this.btnArrowLeft = new System.Windows.Forms.Button();
            this.btnArrowDown = new System.Windows.Forms.Button();
            this.lblMark = new System.Windows.Forms.Label();
            this.lblMarkCounter = new System.Windows.Forms.Label();
            this.lblMarkCounterNow = new System.Windows.Forms.Label();
            this.lblMarkCounterMax = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblMarkCopyCounterMax = new System.Windows.Forms.Label();
            this.lblMarkCopyCounterNow = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.lblCopyMark = new System.Windows.Forms.Label();
            this.pbxCaputure = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.pbxCaputure)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblMarkerColor
            // 
            resources.ApplyResources(this.lblMarkerColor, "lblMarkerColor");
            this.lblMarkerColor.Name = "lblMarkerColor";
            // 
            // cbxMarkerColor
            // 
            this.cbxMarkerColor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxMarkerColor.FormattingEnabled = true;
            this.cbxMarkerColor.Items.AddRange(new object[] {
            resources.GetString("cbxMarkerColor.Items"),
            resources.GetString("cbxMarkerColor.Items1"),
            resources.GetString("cbxMarkerColor.Items2")});
            resources.ApplyResources(this.cbxMarkerColor, "cbxMarkerColor");
            this.cbxMarkerColor.Name = "cbxMarkerColor";
            this.cbxMarkerColor.SelectedIndexChanged += new System.EventHandler(this.cbxMarkerColor_SelectedIndexChanged);
            this.cbxMarkerColor.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cbxMarkerColor_KeyDown);
            // 
            // btnNext
            // 
            resources.ApplyResources(this.btnNext, "btnNext");
            this.btnNext.Name = "btnNext";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // btnArrowUp
            // 
            resources.ApplyResources(this.btnArrowUp, "btnArrowUp");
            this.btnArrowUp.Name = "btnArrowUp";
            this.btnArrowUp.UseVisualStyleBackColor = true;
            this.btnArrowUp.Click += new System.EventHandler(this.btnArrowUp_Click);
            // 
            // btnArrowRight
            // 
            resources.ApplyResources(this.btnArrowRight, "btnArrowRight");
            this.btnArrowRight.Name = "btnArrowRight";
            this.btnArrowRight.UseVisualStyleBackColor = true;
            this.btnArrowRight.Click += new System.EventHandler(this.btnArrowRight_Click);
            // 
            // btnArrowLeft
            // 
            resources.ApplyResources(this.btnArrowLeft, "btnArrowLeft");
            this.btnArrowLeft.Name = "btnArrowLeft";
            this.btnArrowLeft.UseVisualStyleBackColor = true;
            this.btnArrowLeft.Click += new System.EventHandler(this.btnArrowLeft_Click);
            // 
            // btnArrowDown
            // 
            resources.ApplyResources(this.btnArrowDown, "btnArrowDown");
            this.btnArrowDown.Name = "btnArrowDown";
            this.btnArrowDown.UseVisualStyleBackColor = true;
            this.btnArrowDown.Click += new System.EventHandler(this.btnArrowDown_Click);
            // 
            // lblMark
            // 
            resources.ApplyResources(this.lblMark, "lblMark");
            this.lblMark.Name = "lblMark";
            // 
            // lblMarkCounter
            // 
            resources.ApplyResources(this.lblMarkCounter, "lblMarkCounter");
            this.lblMarkCounter.Name = "lblMarkCounter";
            // 
            // lblMarkCounterNow
            // 
            resources.ApplyResources(this.lblMarkCounterNow, "lblMarkCounterNow");
            this.lblMarkCounterNow.Name = "lblMarkCounterNow";
            // 
            // lblMarkCounterMax
            // 
            resources.ApplyResources(this.lblMarkCounterMax, "lblMarkCounterMax");
            this.lblMarkCounterMax.Name = "lblMarkCounterMax";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblMarkCopyCounterMax
            // 
            resources.ApplyResources(this.lblMarkCopyCounterMax, "lblMarkCopyCounterMax");
            this.lblMarkCopyCounterMax.Name = "lblMarkCopyCounterMax";
            // 
            // lblMarkCopyCounterNow
            // 
            resources.ApplyResources(this.lblMarkCopyCounterNow, "lblMarkCopyCounterNow");
            this.lblMarkCopyCounterNow.Name = "lblMarkCopyCounterNow";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // lblCopyMark
            // 
            resources.ApplyResources(this.lblCopyMark, "lblCopyMark");
            this.lblCopyMark.Name = "lblCopyMark";
            // 
            // pbxCaputure
            // 
            resources.ApplyResources(this.pbxCaputure, "pbxCaputure");
            this.pbxCaputure.BackColor = System.Drawing.Color.White;
            this.pbxCaputure.Name = "pbxCaputure";
            this.pbxCaputure.TabStop = false;
            this.pbxCaputure.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pbxCaputure_MouseClick);
            this.pbxCaputure.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.pbxCaputure_MouseDoubleClick);
            this.pbxCaputure.MouseLeave += new System.EventHandler(this.pbxCaputure_MouseLeave);
            this.pbxCaputure.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pbxCaputure_MouseMove);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.pbxCaputure);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // TeachingMarkForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.lblMarkCopyCounterMax);
            this.Controls.Add(this.lblMarkCopyCounterNow);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.lblCopyMark);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblMarkCounterMax);
            this.Controls.Add(this.lblMarkCounterNow);
            this.Controls.Add(this.lblMarkCounter);
            this.Controls.Add(this.lblMark);
            this.Controls.Add(this.btnArrowDown);
            this.Controls.Add(this.btnArrowLeft);
            this.Controls.Add(this.btnArrowRight);
            this.Controls.Add(this.btnArrowUp);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.lblMarkerColor);
            this.Controls.Add(this.cbxMarkerColor);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.KeyPreview = true;
            this.Name = "TeachingMarkForm";
            this.Activated += new System.EventHandler(this.TeachingMarkForm_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TeachingMarkForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.TeachingMarkForm_FormClosed);
            this.Load += new System.EventHandler(this.TeachingMarkForm_Load);
            this.Shown += new System.EventHandler(this.TeachingMarkForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pbxCaputure)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
