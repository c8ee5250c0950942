/*
 * Shows a captured image with a detected edge result so the operator can accept it, reject it, or
 * pick the position by hand, and passes the decision on through
 * MdlFunctionLogic.SetDetectEdgeResult. A caller takes the single instance from the factory and
 * hands in the result with ReceiveDetctionData. Load then reads the model's mount angle and sizes
 * the picture box. Shown draws the marks and starts a worker loop that checks the device link and,
 * in manual mode, redraws a cursor crosshair. The mouse handlers write the cursor position that
 * the redraw and CommitCursolPosition read, isWait gates commits, and closing cancels the loop and
 * clears the instance.
 */
using OpenCvSharp;
using OpenCvSharp.Extensions;
using PhotographicResult;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using OBSCURAS.Calibration;
using OBSCURAS.Common;
using OBSCURAS.Controllers;
using OBSCURAS.ExternalComm.Commons;
using OBSCURAS.ExternalComm.Data.Logic;
using OBSCURAS.Json;
using OBSCURAS.Log;
using OBSCURAS.Mark;
using OBSCURAS.Properties;


namespace OBSCURAS.Forms
{
    /// <summary>
    /// 認識結果表示画面
    /// </summary>
    public class DetectEdgeResultForm : BaseForm
    {
        private const uint SC_CLOSE = 0xF060;  // システムメニューの「閉じる」
        /// <summary>
        /// MF_BYCOMMAND makes RemoveMenu read its position argument as a command id (SC_CLOSE)
        /// rather than as an index in the menu.
        /// </summary>
        private const uint MF_BYCOMMAND = 0x00000000;
        /// <summary>
        /// WM_SYSKEYDOWN is the message Windows sends for a key pressed while Alt is held, which is
        /// how WndProc spots Alt+F4.
        /// </summary>
        private const int WM_SYSKEYDOWN = 0x0104;
        private const int VK_F4 = 0x73;  // F4キー（Alt+F4検出用）

        /// <summary>
        /// With bRevert 0, GetSystemMenu returns the window's own copy of the system menu, which
        /// RemoveMenu can edit.
        /// </summary>
        [DllImport("USER32.DLL")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, uint bRevert);
        [DllImport("USER32.DLL")]
        private static extern uint RemoveMenu(IntPtr hMenu, uint nPosition, uint wFlags);


        /// <summary>
        /// Holds the one instance handed out by the factory; FormClosed sets it back to null.
        /// </summary>
        private static DetectEdgeResultForm _DetectEdgeResultForm { get; set; }

        /// <summary>認識結果キャプチャ画像</summary>
        private Image _cameraImage;
        /// <summary>認識結果描画用</summary>
        private Bitmap _canvas;

        /// <summary>ページ移譲情報</summary>
        private DetectEdgeResultSource _detectEdgeResultSource;

        /// <summary>キャプチャー画像エリア連続描画タスク</summary>
        private Task _ContinuousGrabTask { get; set; }
        /// <summary>連続描画タスクキャンセルトークン</summary>
        private CancellationTokenSource _CancelTokenSource { get; set; } = new CancellationTokenSource();

        /// <summary>カットデバイスコントローラー</summary>
        private CutDeviceController _CutDeviceController { get; set; } = new CutDeviceController();

        /// <summary>
        /// 認識結果が正常(NOPROBLEM)でないか？
        /// </summary>
        private bool _isResultNG;

        /// <summary>
        /// 最終判定の中心となる座標(座標(mm))
        /// </summary>
        private OpenCvSharp.Point _center;

        /// <summary>
        /// 認識結果画像へのマーキング色
        /// </summary>
        private Color ImageMarkColor = Color.Red;


        /// <summary>
        /// 表示画像リサイズ調整値（ pbxCaputure.Size =  new Size(CampusSize1, CampusSize2) ）
        /// </summary>
        private int CampusSize1 = 512;
        /// <summary>
        /// 表示画像リサイズ調整値（　pbxCaputure.Size =  new Size(CampusSize1, CampusSize2) ）
        /// </summary>
        private int CampusSize2 = 410;

        /// <summary>
        /// Cursor position in image pixels (picture box pixels times magnification); (0,0) means no
        /// cursor, and ShowManualImage then puts the mark at the image centre.
        /// </summary>
        private OpenCvSharp.Point2d _mousePosition = new OpenCvSharp.Point2d(0, 0);
        /// <summary>
        /// Raw picture box pixels; CommitCursolPosition scales these itself rather than using
        /// _mousePosition.
        /// </summary>
        private OpenCvSharp.Point2d _mouseOriginPosition = new OpenCvSharp.Point2d(0, 0);
        /// <summary>
        /// Picture box pixels to image pixels: box point 100 maps to image pixel 250, in both
        /// directions.
        /// </summary>
        private static double magnification = 2.5;//キャンパス表示画像の縦横の倍率
        /// <summary>
        /// The white frame and the red frame are both 150 image pixels, so they share a position;
        /// the 9-wide white lines drawn first under the 3-wide red ones leave a white border around
        /// the red marks.
        /// </summary>
        private static int rectangleSize = 150;
        private static int rectangleWhiteSize = 150;
        private static int penWidth = 3;
        private static int penWhiteWidth = 9;
        private static int penRectangleWhiteWidth = 9;

        /// <summary>
        /// 確認完了ボタンを押すまでは、回収タイマーを回し続けるためのフラグ
        /// </summary>
        private bool isWait = true;
        /// <summary>
        /// Static, so it is shared by all instances and read by the static GetRotatedCenter; Load
        /// resets it each time.
        /// </summary>
        private static double _mountAngle = 0;
        /// <summary>
        /// Starts true so the constructor's RemoveEvent call really takes off the mouse handlers
        /// that InitializeComponent attached.
        /// </summary>
        private bool isManual = true;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox pbxCaputure;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnManual;
        private System.Windows.Forms.Button btnOK;




        ///--------------------------
        ///メソッド


        public DetectEdgeResultForm()
        {
            // Must run first: RemoveEvent below works on pbxCaputure, which InitializeComponent
            // creates.
            InitializeComponent();
            // Removes "Close" from the system menu, so the title-bar X cannot close the screen.
            // With the Alt+F4 block in WndProc, the operator can only leave through OK, Manual or
            // Cancel, or through a lost connection.
            // USER32 only exists on Windows.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                RemoveMenu(GetSystemMenu(this.Handle, 0), SC_CLOSE, MF_BYCOMMAND);
            }
            // Strips the designer's mouse handlers, so clicks on the image do nothing until the
            // Manual button calls RegisterEvent.
            RemoveEvent();
        }

        #region Factoryメソッド (new使用禁止)
        /// <summary>
        /// Returns the held instance, creating it on the first call or after FormClosed has cleared
        /// it.
        /// </summary>
        internal static DetectEdgeResultForm GetDetectEdgeResultFormInstance()
        {
            if (_DetectEdgeResultForm == null)
            {
                _DetectEdgeResultForm = new DetectEdgeResultForm();
            }
            return _DetectEdgeResultForm;
        }

        /// <summary>
        /// False both when no instance exists and when the held one is already disposed.
        /// </summary>
        public static bool IsOpend()
        {
            if (_DetectEdgeResultForm == null || _DetectEdgeResultForm.IsDisposed)
            {
                return false;
            }

            return true;
        }


        public static void ReleaseFormInstance()
        {
            // 静的メソッド 
            ReleaseFormInstance(_DetectEdgeResultForm);
        }
        #endregion


        /// <summary>
        /// 再マーキングイベントの登録
        /// </summary>
        private void RegisterEvent()
        {
            // Setting the flag makes the worker loop start redrawing the cursor mark and lets
            // RemoveEvent undo these subscriptions later.
            isManual = true;
            pbxCaputure.MouseMove += new MouseEventHandler(this.pbxCaputure_MouseMove);
            pbxCaputure.MouseLeave += new EventHandler(this.pbxCaputure_MouseLeave);
            pbxCaputure.MouseClick += new MouseEventHandler(this.pbxCaputure_MouseClick);
            pbxCaputure.MouseDoubleClick += new MouseEventHandler(this.pbxCaputure_MouseDoubleClick);
        }

        /// <summary>
        /// 再マーキングイベントの解除
        /// </summary>
        private void RemoveEvent()
        {
            // The flag guard makes repeated calls (connection loss, FormClosing) take the handlers
            // off only once.
            if (isManual)
            {
                isManual = false;
                pbxCaputure.MouseMove -= new MouseEventHandler(this.pbxCaputure_MouseMove);
                pbxCaputure.MouseLeave -= new EventHandler(this.pbxCaputure_MouseLeave);
                pbxCaputure.MouseClick -= new MouseEventHandler(this.pbxCaputure_MouseClick);
                pbxCaputure.MouseDoubleClick -= new MouseEventHandler(this.pbxCaputure_MouseDoubleClick);
            }
        }

        private void DetectEdgeResultForm_Load(object sender, EventArgs e)
        {
            try
            {
                // Load runs before Shown, so the mount angle and picture box size are set before
                // any drawing; a failure is logged and reported in a dialog, and the form still
                // opens.
                ModelRoot modelRoot = ModelJson.GetInstance().ModelRootItem;
                ReadModelInformation(modelRoot);
            }
            catch (Exception ex)
            {
                Loggg.ExceptionError("[DetectEdgeResultForm] Load Error", ex);
                ShowErrorDialog(Resources.MessageTeachingMarkFailedOpen, Resources.ErrorMessageTitle);
            }
        }

        /// <summary>
        /// パターンエッジ検出結果ピクチャーエリアを連続描画を行うタスクを生成する。（タスク生成のみ）
        /// </summary>
        /// <remarks>
        /// 連続的にタスク生成する。タスクが失敗 ＯＲ　連続描画キャンセルが指示された場合に止まる。
        /// </remarks>
        private void DetectEdgeResultForm_Shown(object sender, EventArgs e)
        {
            //初期化
            if (this._CancelTokenSource == null)
            {
                // The continuation of an earlier loop disposes and nulls the source, so a fresh
                // one is made here.
                this._CancelTokenSource = new CancellationTokenSource();
            }
            var cancelToken = this._CancelTokenSource.Token;

            // _canvas is the image that gets marks drawn on it and is shown.
            _canvas = _detectEdgeResultSource.source.ToBitmap();
            // _cameraImage is a separate clean copy; manual redraws copy it each pass, so marks
            // never pile up.
            _cameraImage = new Bitmap(_canvas);

            // Taken once here so the worker loop can set its result code on connection loss.
            DetectResultDto resultObj = _detectEdgeResultSource.resultDto;



            // A good XEdge or YEdge result gets the crosshair-and-frame mark at the detected
            // point; every other case takes the else branch.
            if (_isResultNG == false && (_detectEdgeResultSource.patternID == CommonValue.PatternID.XEdge
                || _detectEdgeResultSource.patternID == CommonValue.PatternID.YEdge))
            {
                // The rotation happens first, so ShowManualImage (given a bitmap, not a live
                // redraw) turns the detected offset by the mount angle itself and draws onto this
                // rotated copy, which then becomes the shown image.
                _canvas = FormImageConverter.RotateFlipBitMap(new Bitmap(_cameraImage), (int)_mountAngle);
                ShowManualImage(_canvas);
            }
            else
            {
                // An NG result is shown without marks; only rotation is applied.
                if (_isResultNG == false)
                {
                    // Copies the clean image over the canvas before the lines go on.
                    using (var g = Graphics.FromImage(_canvas))
                    {
                        g.DrawImage(_cameraImage, 0, 0);
                    }

                    // _center is an offset from the image centre with Y pointing up, while bitmap
                    // Y points down: a 1280x1024 image with _center (100, 50) gives cx 740, cy
                    // 462.
                    int cx = (_canvas.Width / 2) + _center.X;
                    int cy = (_canvas.Height / 2) - _center.Y;
                    DrawAngleLineAcrossImage(_canvas, cx, cy, _detectEdgeResultSource.angle, _detectEdgeResultSource.patternID);
                    // X 軸指示線添加
                    if (_detectEdgeResultSource.patternID != CommonValue.PatternID.XEdge && _detectEdgeResultSource.patternID != CommonValue.PatternID.YEdge)
                    {
                        // Within this branch a good result is never XEdge or YEdge, so the
                        // condition holds and a second line at 90 degrees to the detected one is
                        // added, giving a cross through the detected point.
                        DrawAngleLineAcrossImage(_canvas, cx, cy, (_detectEdgeResultSource.angle + 90), _detectEdgeResultSource.patternID); 
                    }
                }


                // Marks are drawn before rotating so they turn with the image to match the mount
                // orientation.
                _canvas = FormImageConverter.RotateFlipBitMap(_canvas, (int)_mountAngle);

                ShowImage();
            }

            // Pause in milliseconds between manual redraws; zero or less means no pause.
            int delay = Settings.Default.DetectEdgeResultDrawIntervalTime;

            //キャプチャー描画タスク生成
            this._ContinuousGrabTask = Task.Run(() =>
            {
                // Each pass checks the link first, so a loss is seen within one pass: about 2
                // seconds outside manual mode, or the configured delay in manual mode.
                while (!cancelToken.IsCancellationRequested)
                {
                    if (ValidateCfxStatus() == false)
                    {
                        // Invoke runs the block on the UI thread and blocks this worker until it
                        // finishes; the block records ConnectionError, hands the result on, tells
                        // the operator and closes the form.
                        this.Invoke((MethodInvoker)delegate
                        {
                            RemoveEvent();
                            resultObj.ResultCode = ResultCode.ConnectionError;
                            MdlFunctionLogic.SetDetectEdgeResult(_detectEdgeResultSource);
                            ShowErrorDialog(Resources.MessageDetectEdgeResultStopCommandRecieved, Resources.ErrorMessageTitle);
                            Loggg.Error("[DetectEdgeResultForm]" + Resources.MessageDetectEdgeResultStopCommandRecieved);
                            Close();
                        });
                        // Ends the loop at once rather than waiting for the cancellation that
                        // FormClosing requests.
                        return;
                    }
                    // isManual is read here on the worker thread; the redraw goes through Invoke
                    // because the picture box belongs to the UI thread.
                    if (isManual == true)
                    {
                        this.Invoke((MethodInvoker)delegate
                        {
                            ShowManualImage();
                        });
                    }
                    if (isManual == false)
                    {
                        // Outside manual mode the loop only polls the connection.
                        Task.Delay(2000).Wait();        //2秒待機
                    }
                    else if (delay > 0)
                    {
                        Task.Delay(delay).Wait();
                    }
                }

            }, cancelToken).ContinueWith((t) =>
            {
                // The continuation runs whether the loop ended by cancellation or by connection
                // loss; any error from Dispose is swallowed, and nulling the field lets a later
                // Shown build a new source.
                try
                {
                    this._CancelTokenSource.Dispose();
                }
                catch (Exception)
                {
                }
                this._CancelTokenSource = null;
            });
        }


        private void DetectEdgeResultForm_Activated(object sender, EventArgs e)
        {
            // Clears focus so no button holds it when the form becomes active.
            this.ActiveControl = null;
        }

        /// <summary>
        /// FormClosingイベントの後処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DetectEdgeResultForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                Loggg.Info("【DetectEdgeResultForm】Form closing");
                // The null check covers the continuation having already disposed and cleared the
                // source.
                if (this._CancelTokenSource != null && this._CancelTokenSource.IsCancellationRequested == false)
                {
                    this._CancelTokenSource.Cancel();
                }
                // Stops the mouse handlers from redrawing into a closing form.
                RemoveEvent();
                Loggg.Info("【DetectEdgeResultForm】Form closed");
            }
            catch (Exception ex)
            {
                Loggg.ExceptionError("【DetectEdgeResultForm】Failed close form", ex);
            }
        }

        /// <summary>
        /// FormClosedイベントの後処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DetectEdgeResultForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Clearing the static reference makes IsOpend report false and lets the factory build
            // a new form next time.
            _DetectEdgeResultForm = null;
        }

        /// <summary>
        /// ALT＋F4キーを押しても画面が閉じないようにする。
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            // Returning without calling base keeps the default handling, which would close the
            // window, from ever seeing Alt+F4.
            if (m.Msg == WM_SYSKEYDOWN && m.WParam.ToInt32() == VK_F4)
            {
                // Alt + F4 を無視
                m.Result = IntPtr.Zero;
                return;
            }
            base.WndProc(ref m);
        }


        /// <summary>
        /// マウスムーブイベントで位置の座標取得
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pbxCaputure_MouseMove(object sender, MouseEventArgs e)
        {
            // Example: box point (200, 160) gives _mousePosition (500, 400) in image pixels.
            _mousePosition = CalcMausePostionForCanvus(e.X, e.Y);
            _mouseOriginPosition = new OpenCvSharp.Point2d(e.X, e.Y);
        }

        /// <summary>
        /// マウスが範囲から外れたら
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pbxCaputure_MouseLeave(object sender, EventArgs e)
        {
            // Resetting to (0,0) sends the manual mark back to the image centre on the next
            // redraw.
            _mousePosition = new OpenCvSharp.Point2d(0, 0);
            _mouseOriginPosition = new OpenCvSharp.Point2d(0, 0);
        }

        /// <summary>
        /// マウスの左クリックで再マーキング決定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pbxCaputure_MouseClick(object sender, MouseEventArgs e)
        {
            //イベントの削除
            pbxCaputure.MouseMove -= new MouseEventHandler(this.pbxCaputure_MouseMove);
            pbxCaputure.MouseLeave -= new EventHandler(this.pbxCaputure_MouseLeave);

            // The move and leave handlers are taken off first so the cursor position stays where
            // it was clicked while the confirmation dialog is open; on any answer but Yes they are
            // put back and nothing is committed.
            if (AppSettingJson.GetAppSettingRoot().AppSetting.ConfirmManualDetectEdgeMessageEnabled)
            {
                // 確認ダイアログの作成 
                DialogResult dr = ShowConfirmDialog(Resources.MessageConfirmManualFixed, Resources.ExitMessageTitle);
                if (dr != DialogResult.Yes)
                {
                    pbxCaputure.MouseMove += new MouseEventHandler(this.pbxCaputure_MouseMove);
                    pbxCaputure.MouseLeave += new EventHandler(this.pbxCaputure_MouseLeave);
                    return;
                }

            }
            CommitCursolPosition();
        }

        private void pbxCaputure_MouseDoubleClick(object sender, MouseEventArgs e)
        {
        }


        private void btnOK_Click(object sender, EventArgs e)
        {
            // OK accepts the automatic result as it is, keeping its X, Y and Angle; JudgedByUser 1
            // records that the operator decided.
            _detectEdgeResultSource.resultDto.ResultCode = ResultCode.NoProblem;
            _detectEdgeResultSource.resultDto.JudgedByUser = 1;

            // The result is handed on before Close, so FormClosing never runs ahead of it.
            MdlFunctionLogic.SetDetectEdgeResult(_detectEdgeResultSource);
            Close();
        }

        private void btnManual_Click(object sender, EventArgs e)
        {
            // Rotates the clean image to the display orientation, because manual redraws copy
            // _cameraImage and draw on it.
            _cameraImage = FormImageConverter.RotateFlipBitMap(new Bitmap(_cameraImage), (int)_mountAngle);
            // Turns on mouse tracking and sets isManual, so the worker loop starts redrawing the
            // cursor mark.
            RegisterEvent();
            // With OK and Manual hidden, Cancel is the only button left; a click on the image now
            // commits the picked position.
            btnOK.Visible = false;
            btnManual.Visible = false;
        }


        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Cancel rejects the result with UserNG, again marked as an operator decision.
            _detectEdgeResultSource.resultDto.ResultCode = ResultCode.UserNG;
            _detectEdgeResultSource.resultDto.JudgedByUser = 1;
            MdlFunctionLogic.SetDetectEdgeResult(_detectEdgeResultSource);
            Close();
        }


        /// <summary>
        /// 受け取った画像をピクチャーボックスに描画を行う
        /// </summary>
        private void ShowImage()
        {
            try
            {
                // Does nothing while _canvas is null; exceptions are logged and not rethrown.
                if (_canvas != null)
                {
                    Loggg.Debug("image view start.");
                    pbxCaputure.Image = _canvas;
                    // NGの場合はOKボタンを無効にする
                    if (_isResultNG)
                    {
                        // With an NG result the operator can only cancel or pick the point by
                        // hand.
                        btnOK.Enabled = false;
                    }
                    Loggg.Debug("image view end.");
                }
            }
            catch (Exception errEx)
            {
                Loggg.ExceptionError("Show error." + errEx.Message, errEx);
            }
        }


        /// <summary>
        /// AngleDegreesの直線を中央に描く
        /// </summary>
        private void DrawAngleLineAcrossImage(Bitmap bmp, int centerX, int centerY, double angleDeg, CommonValue.PatternID pattern)
        {
            double angleRad = angleDeg * Math.PI / 180.0;

            // Sine is negated because bitmap Y grows downward: at 30 degrees dx is 0.866 and dy is
            // -0.5, so the line rises to the right on screen.
            float dx = (float)Math.Cos(angleRad);
            float dy = -(float)Math.Sin(angleRad);

            // Twice the longer side, laid out both ways from the centre, reaches the borders from
            // any point inside the image; GDI+ clips what falls outside.
            float length = Math.Max(bmp.Width, bmp.Height) * 2;
            PointF start;
            PointF end;

            // XEdge and YEdge ignore the angle and draw a horizontal line at centerY starting from
            // x 0, or a vertical one at centerX starting from y 0.
            switch (pattern)
            {
                case CommonValue.PatternID.XEdge:
                    start = new PointF(0, centerY);
                    end = new PointF(length, centerY);
                    break;

                case CommonValue.PatternID.YEdge:
                    start = new PointF(centerX, 0);
                    end = new PointF(centerX, length);
                    break;

                default:
                    start = new PointF(centerX - dx * length, centerY - dy * length);
                    end = new PointF(centerX + dx * length, centerY + dy * length);
                    break;

            }

            using (Graphics g = Graphics.FromImage(bmp))
            using (Pen pen = new Pen(Color.Red, 3))
            {
                g.DrawLine(pen, start, end);
            }
        }


        /// <summary>
        /// 画像にマウスカーソル位置の枠を書いて描画する
        /// </summary>
        private void ShowManualImage(Bitmap bitmap = null)
        {
            Loggg.Debug("DrawMouseCursolOnImage start");

            // With no bitmap this is a live redraw that follows the cursor on a fresh copy of
            // _cameraImage; with a bitmap it is a one-time drawing at the detected point, made on
            // that bitmap itself.
            bool isFirst = bitmap == null;
            Bitmap cloneCanvas = isFirst ? new Bitmap(_cameraImage) : bitmap;
            //描画に必要なパラメータ
            int line = Math.Max(_canvas.Width, _canvas.Height);
            // The centre and the line length come from _canvas, which is why _canvas is never
            // disposed when the shown image is swapped.
            int cx = _canvas.Width / 2;
            int cy = _canvas.Height / 2;

            using (Graphics g = Graphics.FromImage(cloneCanvas))
            using (Pen pen = new Pen(ImageMarkColor, penWidth))
            using (Pen penWhite = new Pen(Color.White, penWhiteWidth))
            using (Pen penRectangleWhite = new Pen(Color.White, penRectangleWhiteWidth))
            {
                // Only the live redraw starts the mark at the image centre when no cursor position
                // has been seen.
                if (isFirst && _mousePosition.X == 0 && _mousePosition.Y == 0)
                {
                    //初回アクセス
                    _mousePosition = new OpenCvSharp.Point2d(cx, cy);
                }

                CommonValue.PatternID pattern = _detectEdgeResultSource.patternID;
                // At 90 or 270 degrees the image is turned a quarter, so an X edge appears on the
                // screen's Y axis and the two flags swap.
                var isRotated = (_mountAngle == 90 || _mountAngle == 270);
                var isXEdge = pattern == CommonValue.PatternID.XEdge;
                var isYEdge = pattern == CommonValue.PatternID.YEdge;


                var Rotatedx = _center.X;
                var Rotatedy = _center.Y;
                if (isRotated)
                {
                    var temp = isYEdge;
                    isYEdge = isXEdge;
                    isXEdge = temp;
                }
                //マニュアル処理である場合は、描画のために回転処理を行う。
                if (!isFirst)
                {
                    // The detected offset is turned with the image so the mark lands on the same
                    // feature, for example (10, 20) becomes (-20, 10) at 90 degrees.
                    var rotatedCenter = GetRotatedCenter(Rotatedx, Rotatedy);
                    Rotatedx = (int)rotatedCenter.X;
                    Rotatedy = (int)rotatedCenter.Y;
                }

                // Live mode uses the cursor point; fixed mode uses the centre plus the offset,
                // with Y subtracted because the offset points up.
                int x = isFirst ? (int)_mousePosition.X : cx + Rotatedx;                        // X座標
                int y = isFirst ? (int)_mousePosition.Y : cy - Rotatedy;                        // Y座標
                int rectangleX = x - rectangleWhiteSize / 2;
                int rectangleY = y - rectangleWhiteSize / 2;

                // またXとYの2本線を書く。
                int[] linePos = new int[4];
                // Top-left corner of a frame centred on the image, used on the pinned axis.
                int ix = cx - rectangleWhiteSize / 2, iy = cy - rectangleWhiteSize / 2;
                //四角は指定軸上では、画像中央に真っ直ぐに
                g.DrawRectangle(penRectangleWhite, isXEdge ? ix : rectangleX, isYEdge ? iy : rectangleY, rectangleWhiteSize, rectangleWhiteSize);
                // On an X edge the vertical line and the frame stay at the image centre, so only
                // the horizontal line follows the point; a Y edge pins the horizontal line
                // instead.
                linePos[0] = isXEdge ? cx : x;   //X
                linePos[1] = 0;                  //Y
                linePos[2] = linePos[0];         //X
                linePos[3] = line;               //Y
                g.DrawLine(penWhite, linePos[0], linePos[1], linePos[2], linePos[3]);

                linePos[0] = 0;                   //X
                linePos[1] = isYEdge ? cy : y;    //Y
                linePos[2] = line;                //X
                linePos[3] = linePos[1];          //Y
                g.DrawLine(penWhite, linePos[0], linePos[1], linePos[2], linePos[3]);



                // The red pass repeats the white geometry on top of it, leaving the white as an
                // outline.
                rectangleX = x - rectangleSize / 2;
                rectangleY = y - rectangleSize / 2;
                g.DrawRectangle(pen, isXEdge ? ix : rectangleX, isYEdge ? iy : rectangleY, rectangleSize, rectangleSize);

                linePos[0] = isXEdge ? cx : x;   //X
                linePos[1] = 0;                  //Y
                linePos[2] = linePos[0];         //X
                linePos[3] = line;               //Y
                // Dotted marks the line pinned to the image centre; solid marks a line that
                // follows the point.
                pen.DashStyle = isXEdge ? System.Drawing.Drawing2D.DashStyle.Dot : System.Drawing.Drawing2D.DashStyle.Solid;
                g.DrawLine(pen, linePos[0], linePos[1], linePos[2], linePos[3]);

                linePos[0] = 0;                   //X
                linePos[1] = isYEdge ? cy : y;    //Y
                linePos[2] = line;                //X
                linePos[3] = linePos[1];          //Y
                pen.DashStyle = isYEdge ? System.Drawing.Drawing2D.DashStyle.Dot : System.Drawing.Drawing2D.DashStyle.Solid;
                g.DrawLine(pen, linePos[0], linePos[1], linePos[2], linePos[3]);
            }
            // The previous live view was a copy made here and is freed; _canvas stays, as its size
            // is read on each redraw.
            Image previousImage = pbxCaputure.Image;
            pbxCaputure.Image = cloneCanvas;
            // The fixed drawing from Shown puts _canvas itself on display, so it is kept the first
            // time it becomes the previous image.
            if (previousImage != _canvas)
            {
                previousImage?.Dispose();
            }
            Loggg.Debug("DrawMouseCursolOnImage end");
        }

        /// <summary>
        /// Turns an offset (Y up) by the mount angle; Y is negated before and after the switch so
        /// the turn is done with Y pointing down. Example (10, 20): 90 gives (-20, 10), 180 gives
        /// (-10, -20), 270 gives (20, -10).
        /// </summary>
        public static OpenCvSharp.Point2d GetRotatedCenter(int originalX, int originalY)
        {
            int newX = 0;
            int newY = 0;

            // 軸に対する向きを反転（下方向をプラスに）
            originalY = -originalY;
            //(回転角度-360格納済)
            switch (_mountAngle)
            {
                // Angles other than 90, 180 and 270 fall through to default and come back
                // unchanged.
                case 90:
                    newX = originalY;
                    newY = -originalX;
                    break;
                case 180:
                    newX = -originalX;
                    newY = -originalY;
                    break;
                case 270:
                    newX = -originalY;
                    newY = originalX;
                    break;
                case 0:
                default:
                    newX = originalX;
                    newY = originalY;
                    break;
            }
            // Y座標を再度反転（反転してもとに戻す）
            newY = -newY;

            // 新しい位置を返す
            return new OpenCvSharp.Point2d(newX, newY);
        }

        /// <summary>
        /// 表示LIVE映像と画像の倍率変更比率を考慮した座標を返す
        /// </summary>
        /// <param name="x">変換したい画面上のX座標</param>
        /// <param name="y">変換したい画面上のY座標</param>
        /// <returns>変換した座標</returns>
        private OpenCvSharp.Point2d CalcMausePostionForCanvus(int x, int y)
        {
            // Each product is cut to a whole pixel before it is stored: (101, 33) becomes (252,
            // 82).
            return new OpenCvSharp.Point2d((int)(x * magnification), (int)(y * magnification));
        }

        /// <summary>
        /// 認識結果画面と認識結果を連携する
        /// </summary>
        public void ReceiveDetctionData(DetectEdgeResultSource data)
        {
            // Must run before Shown, which reads this source to draw and to hand results on.
            _detectEdgeResultSource = data;
            // _center becomes the converted result position, used later as an offset from the
            // image centre with Y pointing up.
            _center = Coordinate.ConvertMicroMeterToCoordinate(new OpenCvSharp.Point(_detectEdgeResultSource.resultDto.X, _detectEdgeResultSource.resultDto.Y));

            // 認証結果が正常(NOPROBLEM,RECALCULATING)でない場合。
            if (_detectEdgeResultSource.resultDto.ResultCode != ResultCode.NoProblem
                && _detectEdgeResultSource.resultDto.ResultCode != ResultCode.BeingCalculated)
            {
                // Only NoProblem and BeingCalculated count as good; any other code disables OK and
                // drops the drawn marks. Nothing here sets the flag back to false.
                _isResultNG = true;
            }

            Loggg.Debug("ReceiveDetectionData.");

            // Enables the buttons and clears isWait, so commits are accepted only after data has
            // arrived.
            SetEnableCtrl(true);
        }

        /// <summary>
        /// Only shows the dialog; no result is set and the form stays open.
        /// </summary>
        public void ReceiveStopCommannd()
        {
            Loggg.Debug("ReceiveStopCommannd.");
            ShowErrorDialog(Resources.MessageDetectEdgeResultStopCommandRecieved, Resources.ErrorMessageTitle);
        }

        /// <summary>
        /// キャンパス（表示）画面から座標情報を決定する。
        /// </summary>
        private void CommitCursolPosition()
        {
            // isWait is true until ReceiveDetctionData and again after the first commit, so a
            // second click cannot send the result twice.
            if (isWait)
            {
                return;
            }
            SetEnableCtrl(false);
            // Picture box centre in image pixels: a 512x410 box gives (640, 512.5).
            var CX = (pbxCaputure.Size.Width / 2.0) * magnification; //マシン単位に変換した中心
            var CY = (pbxCaputure.Size.Height / 2.0) * magnification; //マシン単位に変換した中心

            var x = 0.0;
            var y = 0.0;


            // Only written to the log line below.
            double calibrationSize = PixelData.GetInstance().OnePixelSize_um;
            // Offset from the centre with Y up: a click at box point (300, 100) gives (110,
            // 262.5).
            var backX = (_mouseOriginPosition.X * magnification) - CX;
            var backY = CY - (_mouseOriginPosition.Y * magnification);

            //画像保存を要求である場合は
            if (AppSettingJson.GetAppSettingRoot().AppSetting.IsSaved)
            {
                Loggg.Debug($"mouse({_mouseOriginPosition.X},{_mouseOriginPosition.Y})" +
                    $",campus center({CX},{CY})" +
                    $",({backX},{backY}),Angle:{_mountAngle}");
                string fileDirectory = System.IO.Path.Combine(OBSCURAS.ExternalComm.Commons.CommonValue.ALLUSER_PROFILE_FOLDER, OBSCURAS.ExternalComm.Commons.CommonValue.IMAGE_SAVE_FOLDER);
                // The saved image is the one on display, marks included, and only if the folder
                // already exists.
                if (System.IO.Directory.Exists(fileDirectory))
                {
                    var dt = DateTime.Now;
                    // A millisecond timestamp keeps successive file names apart.
                    String filenameBase = dt.ToString("yyyyMMddHHmmssfff");
                    String imgInFilePassDT = Path.Combine(fileDirectory, "detection_edge_" + filenameBase + ".bmp");
                    pbxCaputure.Image.Save(imgInFilePassDT);
                }
            }

            //2. 回転処理を考慮した座標を処理対象に
            #region rotate
            // The view is turned with the image, so at 180 and 270 the offset is turned back
            // half round first (270 then also swaps the axes below).
            if (_mountAngle >= 180)
            {
                // At 180 and 270 the offset is negated: (110, 262.5) becomes (-110, -262.5).
                backX = backX * (-1);
                backY = backY * (-1);
            }
            OpenCvSharp.Point pt;
            // At 90, (110, 262.5) goes to the converter as (262.5, -110); at 270, the negated
            // (-110, -262.5) goes as (-262.5, 110); other angles pass unchanged.
            switch (_mountAngle)
            {
                case 180:
                case 0:
                    pt = Coordinate.ConvertCoordinateToMicroMeter(backX, backY);
                    break;
                case 90:
                case 270:
                    pt = Coordinate.ConvertCoordinateToMicroMeter(backY, backX * (-1));
                    break;
                default:
                    pt = Coordinate.ConvertCoordinateToMicroMeter(backX, backY);
                    break;
            }
            x = pt.X;
            y = pt.Y;
            #endregion rotate

            Loggg.Info($"[DetectEdgeResultForm] Send.(x_um:{x}, y_um:{y}, CalibrationSize:{calibrationSize})");

            // The hand-picked point replaces the result as NoProblem with Angle 0, and X and Y are
            // truncated to integers.
            _detectEdgeResultSource.resultDto.ResultCode = ResultCode.NoProblem;
            _detectEdgeResultSource.resultDto.JudgedByUser = 1;
            _detectEdgeResultSource.resultDto.X = (int)x;
            _detectEdgeResultSource.resultDto.Y = (int)y;
            _detectEdgeResultSource.resultDto.Angle = 0;

            //マッチングデータ回収タスクにコマンドレスポンスオブジェクトを連携する
            MdlFunctionLogic.SetDetectEdgeResult(_detectEdgeResultSource);

            Loggg.Info($"[DetectEdgeResultForm] Closing.");

            this.Close();
        }

        /// <summary>
        /// カット装置と通信可能か
        /// </summary>
        /// <returns></returns>
        private bool ValidateCfxStatus()
        {
            // Either failed check ends the worker loop, which then records ConnectionError and
            // closes the form.
            if (SystemConditionContainer.IsConnectCFX() == false)
            {
                Loggg.Error("[DetectEdgeResultForm] device uncoonected.");
                return false;
            }
            if (SystemConditionContainer.ValidateTimeOfMdlRecived(false) == false)
            {
                Loggg.Error("[DetectEdgeResultFormy] Command is not recived.");
                return false;
            }
            //処理を継続できる場合はTrue
            return true;
        }


        private void SetEnableCtrl(bool enabled)
        {
            btnOK.Enabled = enabled;
            btnCancel.Enabled = enabled;
            btnManual.Enabled = enabled;
            // Enabling the buttons also opens the form to commits; disabling closes both together.
            isWait = !enabled;
        }


        #region モデル情報取得
        // モデル情報取得と解析

        /// <summary>
        /// 画像の取得モデルの情報を読み取る
        /// </summary>
        /// <param name="modelRoot"></param>
        private void ReadModelInformation(ModelRoot modelRoot)
        {
            Model model = null;
            CutDeviceRoot root = CutDeviceJson.GetInstance()?.CutDeviceRootItem;
            // Only the first cut device is checked, and the first model with its name wins; with
            // no match the angle stays 0 and the box keeps its designer size.
            if (root != null && root.CutDevice != null && root.CutDevice.Count > 0)
            {
                CutDevice cutDevice = root.CutDevice[0];
                if (cutDevice != null)
                {
                    var modelName = cutDevice.Model;
                    foreach (var m in modelRoot.Model)
                    {
                        if (modelName == m.ModelName)
                        {
                            model = m;
                            break;
                        }
                    }
                }
            }

            // Reset on each Load so a previous form's static angle cannot carry over.
            _mountAngle =  0.0;
            if (model != null)
            {
                var loc = pbxCaputure.Location;
                var modelAngle = model.RotationAngle();
                // For 0 and 180 the box is 512x410 and moves down 51, half the size difference; 90
                // and 270 swap it to 410x512 and move it right 51. Any other angle leaves the box
                // as it is but is still stored.
                if (modelAngle == 0.0 || modelAngle == 180.0)
                {
                    pbxCaputure.Size = new System.Drawing.Size(CampusSize1, CampusSize2);
                    loc.Y += (CampusSize1 - CampusSize2) / 2;

                }
                else if (modelAngle == 90.0 || modelAngle == 270.0)
                {
                    pbxCaputure.Size = new System.Drawing.Size(CampusSize2, CampusSize1);
                    loc.X += (CampusSize1 - CampusSize2) / 2;
                }
                pbxCaputure.Location = loc;
                _mountAngle = modelAngle;
            }
            Loggg.Info($"[DetectEdgeResultForm] Capture Angle:{_mountAngle}");
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup; it attaches the four mouse handlers that the constructor removes again,
        /// and the lifecycle handlers, which run Load, then Shown, and on close FormClosing, then
        /// FormClosed.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DetectEdgeResultForm));
            this.pbxCaputure = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnManual = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pbxCaputure)).BeginInit();
            this.panel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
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
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.btnOK);
            this.flowLayoutPanel1.Controls.Add(this.btnManual);
            this.flowLayoutPanel1.Controls.Add(this.btnCancel);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnManual
            // 
            resources.ApplyResources(this.btnManual, "btnManual");
            this.btnManual.Name = "btnManual";
            this.btnManual.UseVisualStyleBackColor = true;
            this.btnManual.Click += new System.EventHandler(this.btnManual_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // DetectEdgeResultForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.KeyPreview = true;
            this.Name = "DetectEdgeResultForm";
            this.Activated += new System.EventHandler(this.DetectEdgeResultForm_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DetectEdgeResultForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.DetectEdgeResultForm_FormClosed);
            this.Load += new System.EventHandler(this.DetectEdgeResultForm_Load);
            this.Shown += new System.EventHandler(this.DetectEdgeResultForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pbxCaputure)).EndInit();
            this.panel1.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

    }
}
