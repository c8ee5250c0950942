/*
 * Runs a live camera preview in which the user sets contrast, brightness and a detection range,
 * picks a mark detection mode, and sees each frame with the found mark outlined. Only one form
 * instance exists at a time, handed out by static accessors. On load it reads the API condition
 * and the first cut device's model, sets control ranges from user settings, and selects a saved
 * condition preset, whose JSON values reach the trackbars through invisible numeric boxes that
 * mirror them. The grab button starts a background loop that calls ShowImage for each frame: it
 * reads control values on the UI thread, adjusts the image, runs the detector for the chosen
 * pattern, draws contours, turns the bitmap by the model angle and swaps it into the picture box.
 * Presets are saved to or deleted from a condition directory, and closing cancels the loop and
 * writes the API condition to a per-camera file.
 */
#region using

using OBSCURAS.Camera;
using OBSCURAS.Common;
using OBSCURAS.Controllers;
using OBSCURAS.ExternalComm.Commons;
using OBSCURAS.ImageProcessing;
using OBSCURAS.Json;
using OBSCURAS.Log;
using OBSCURAS.Mark;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using PhotographicResult;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using static OBSCURAS.Common.CameraCommon;
using static OBSCURAS.Json.ApiConditionJson;
using MarkDetectData = OBSCURAS.ExternalComm.Commons.CommonValue;
#endregion using
namespace OBSCURAS.Forms
{
    public partial class SimpleAdjustmentForm : BaseForm
    {
        #region フィールド
        /// <summary>
        /// Detector instances are created lazily in ExecuteMark and reused across frames. ShowImage
        /// sets all of them back to null when the pattern ID changes, so the next frame builds a
        /// fresh detector for the new pattern.
        /// </summary>
        private DetectSquareMark detectSquareMark;
        private DetectCircleMark detectCircleMark;
        private DetectEdge detectEdge;
        private DetectMarkChip detectMarkChip;
        private DetectKeyMark detectKeyMark;
        private DetectCircleAngleMark detectCircleAngleMark;

        /// <summary>
        /// Template angle taken from the first successful detection after a pattern change, already
        /// divided by ten, and handed to each detector as BeforeAngle.
        /// </summary>
        private double beforeTemplateAngle;
        /// <summary>
        /// True when the next successful detection should record a new template angle. ShowImage
        /// sets it on a pattern change and clears it after recording; several ExecuteMark branches
        /// clear it before detecting.
        /// </summary>
        private bool angleCalcFlag;
        /// <summary>
        /// Pattern ID used for the previous frame; comparing against it is how ShowImage notices a
        /// change of detection mode.
        /// </summary>
        private MarkDetectData.PatternID beforePatternID;
        /// <summary>
        /// Read by the grab loop on the worker thread and written by SetGrabStatus; while false the
        /// loop skips ShowImage without ending.
        /// </summary>
        private bool _IsGrabbing;
        /// <summary>
        /// Centre value that the detection range label is measured from. SetInitParamRangeValue
        /// overwrites the 128 here with the midpoint of the trackbar range it finds at that moment.
        /// </summary>
        private int detectedRangeAverage = 128;
        /// <summary>
        /// Values 0 to 2 match the three processing-mode items, whose selected index is what gets
        /// saved as ProcessingMode.
        /// </summary>
        private enum ProcessingMode : int
        {
            [Description("自動")]
            Auto = 0,
            [Description("RGB")]
            RGB = 1,
            [Description("HSV")]
            HSV = 2
        }

        #endregion

        #region プロパティ
        /// <summary>
        /// Holds the single form instance; a disposed instance counts as absent and is replaced on
        /// the next request.
        /// </summary>
        private static SimpleAdjustmentForm _SimpleAdjustmentForm { get; set; }

        /// <summary>
        /// Cancels the running grab loop. The continuation sets it to null once it owns a finished
        /// task, and btnGrab_Click makes a new one when needed.
        /// </summary>
        private CancellationTokenSource _CancelTokenSource { get; set; } = new CancellationTokenSource();
        /// <summary>
        /// Holds the continuation task rather than the loop itself, so its completion means the
        /// camera grab has already been stopped.
        /// </summary>
        private Task _ContinuousGrabTask { get; set; }
        private Const _Const = new Const();
        private CutDeviceController _CutDeviceController { get; set; } = new CutDeviceController();
        /// <summary>
        /// The first cut device's model. With no device, or a model not in the list, the default
        /// (mount angle 0) stays, so the image is not turned.
        /// </summary>
        private Model _Model { get; set; } = new Model();
        private ApiConditionRoot _ApiConditionRoot { get; set; }
        /// <summary>
        /// Maps each detection mode combo index to a pattern ID; filled once in SetDetectModeItem
        /// and read by GetPatternIDValue.
        /// </summary>
        private List<MarkDetectData.PatternID> usePatternList = new List<MarkDetectData.PatternID>();

        #endregion

        #region メソッド
        // コンストラクタ
        private SimpleAdjustmentForm()
        {
            // Private so that instances come only from GetSimpleAdjustmentFormInstance, keeping
            // the single-instance rule.
            this.InitializeComponent();
        }

        /// <summary>
        /// 簡易調整画面のインスタンスを返す
        /// </summary>
        /// <returns>簡易調整画面のインスタンス</returns>
        internal static SimpleAdjustmentForm GetSimpleAdjustmentFormInstance()
        {
            // Creates a new form when none exists or the old one has been closed and disposed,
            // otherwise returns the same object.
            if (SimpleAdjustmentForm._SimpleAdjustmentForm == null || SimpleAdjustmentForm._SimpleAdjustmentForm.IsDisposed)
            {
                SimpleAdjustmentForm._SimpleAdjustmentForm = new SimpleAdjustmentForm();
            }
            return SimpleAdjustmentForm._SimpleAdjustmentForm;
        }


        public static bool IsOpend()
        {
            // Same test as the instance getter: a null or disposed instance means the form is not
            // open.
            if (_SimpleAdjustmentForm == null || _SimpleAdjustmentForm.IsDisposed)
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
            // Passes the current instance, which may be null, to the base class release routine.
            BaseForm.ReleaseFormInstance(SimpleAdjustmentForm._SimpleAdjustmentForm);
        }

        /// <summary>
        /// フォームの初期化処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SimpleAdjustmentForm_Load(object sender, EventArgs e)
        {
            try
            {
                // The preview needs an open camera, and the form also needs a calibration size in
                // the API condition; either missing shows a message and closes the form.
                if (!Camera.CameraCommand.IsOpend)
                {
                    MessageBox.Show(Properties.Resources.ErrorMessageFailedUseFormOfUnUsedCamera);
                    this.Close();
                }
                else
                {
                    // Loads the API condition, which holds the selected preset name and detection
                    // mode and is written back per camera on closing.
                    this._ApiConditionRoot = ApiConditionJson.GetApiConditionRoot();
                    if (this._ApiConditionRoot?.ApiCondition?.CalibrationSize == null)
                    {
                        MessageBox.Show(Properties.Resources.ErrorMessageFailedUseFormOfNotExistCalibrationSize);
                        this.Close();
                    }
                }

                // Model list that the first cut device's model name is matched against below.
                ModelRoot modelJson = ModelJson.GetInstance().ModelRootItem;

                // 閾値のUI範囲の設定（ユーザー設定からどこまで触れるようにするか制限をかける）
                SetInitParamRangeValue();
                // 処理モード
                SetProcessingMode();
                // 検出モード
                SetDetectModeItem();
                // マーカー色
                this.cbxMarkerColor.SelectedIndex = 0;
                // Only the first cut device is used. Its model name is compared exactly, case
                // included, with each ModelName, and the first match becomes _Model, which sets
                // the rotation used in ShowImage and GetPatternIDValue.
                CutDeviceRoot cutJson = CutDeviceJson.GetInstance()?.CutDeviceRootItem;
                if (cutJson != null && cutJson.CutDevice != null && cutJson.CutDevice.Count > 0)
                {
                    var cutDevice = cutJson.CutDevice[0];
                    if (cutDevice != null)
                    {
                        string modelName = cutDevice.Model;
                        // With no matching name the default model from the property initializer
                        // stays in place.
                        foreach (var m in modelJson.Model)
                        {
                            if (modelName == m.ModelName)
                            {
                                _Model = m;
                                break;
                            }
                        }
                    }
                }

                // 初期化 ========
                ResetParameter();
                // Order matters here: ranges are set first so that ResetParameter and the preset
                // values fit them, the pattern list is filled before any detection mode is read,
                // and ReflectJsonFileContentsToControls runs last because selecting a preset
                // pushes its values into the controls. The numeric boxes hidden next still carry
                // values to the trackbars through their ValueChanged handlers.
                ReflectJsonFileContentsToControls();
                // グレーディフレクトを非表示
                nudDetectionRange.Visible = false;
                nudBrightness.Visible = false;
                nudContrast.Visible = false;
            }
            catch (Exception ex)
            {
                // Any failure in the steps above is logged and reported, and the form stays open
                // with whatever state was set up so far.
                Loggg.ExceptionError("[SimpleAdjustmentForm] Load Error", ex);
                MessageBox.Show(Properties.Resources.ErrorMessageFailedOpenSimpleAdjustmentForm, Properties.Resources.ErrorMessageTitle);
            }
        }

        /// <summary>
        /// 画面の初期化時に、閾値設定値から画面のUI範囲の設定をする
        /// </summary>
        private void SetInitParamRangeValue()
        {
            // 画像検出範囲の初期値
            int detectionRangeDefaultValue = 128;
            // 2値化画像に反映させる平均値
            detectedRangeAverage = (this.trackBarDetectionRange.Minimum + this.trackBarDetectionRange.Maximum) / 2;

            // The midpoint is computed from the range the trackbar has before the settings are
            // applied; with the 0 to 255 range set up at creation it is (0 + 255) / 2 = 127.
            this.trackBarDetectionRange.Value = detectionRangeDefaultValue;
            // The user settings narrow how far the slider can move, for example to 50 through 200;
            // the value is then set back to the midpoint found above.
            this.trackBarDetectionRange.Minimum = Properties.Settings.Default.UiDetectionRangeMin;
            this.trackBarDetectionRange.Maximum = Properties.Settings.Default.UiDetectionRangeMax;
            // With 127 as both value and average, the detection range label starts at (0) once the
            // value change is handled.
            this.trackBarDetectionRange.Value = detectedRangeAverage;

            // コントラスト
            // 設定ファイルの数字はプロパティリソース（数字*100)
            this.trackBarContrast.Minimum = Properties.Settings.Default.UiContrastMin * 100;
            // Settings hold whole gain factors, so a minimum of 0 and a maximum of 4 give a
            // trackbar range of 0 to 400, where 100 means a gain of 1.0.
            this.trackBarContrast.Maximum = Properties.Settings.Default.UiContrastMax * 100;
            this.trackBarContrast.Value = 100;
            // Like the contrast handlers, the label shows the gain minus 1.
            float nowContrast = this.trackBarContrast.Value / 100f - 1;
            this.lblContrastValue.Text = $"({nowContrast.ToString("F2")})";

            // 明るさ
            this.trackBarBrightness.Minimum = Properties.Settings.Default.UiBrightnessMin;
            // Brightness is an offset added to each pixel in ShowImage, so 0 leaves the frame
            // unchanged.
            this.trackBarBrightness.Maximum = Properties.Settings.Default.UiBrightnessMax;
            this.trackBarBrightness.Value = 0;
            this.lblBrightnessValue.Text = $"({trackBarBrightness.Value})";
        }

        /// <summary>
        /// 簡易調整画面（SimpleAdjustmentForm）を閉じる直前に、設定ファイルの出力と連続撮影の停止を行います。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SimpleAdjustmentForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                Loggg.Info("【SimpleAdjustmentForm】Form closing");
                // Index 1 is the "New" entry. On closing, the selection goes back to the stored
                // file name, or to Default when none is stored, so that "New" is never written out
                // as the selected preset.
                if (cbxCondition.SelectedIndex == 1)
                {
                    cbxCondition.SelectedItem = this._ApiConditionRoot.ApiCondition.SelectedConditionFileName ?? Properties.Resources.ConditionDefault;
                }
                // The API condition is saved with the preset name currently shown, so the next
                // load of this form selects the same preset.
                if (this._ApiConditionRoot != null)
                {
                    this._ApiConditionRoot.ApiCondition.SelectedConditionFileName = this.cbxCondition.SelectedItem.ToString();
                    // One file per camera: colons in the camera ID become underscores, so an ID
                    // such as AB:CD is written as AB_CD.json.
                    Utility.WriteJson(this._ApiConditionRoot, Path.Combine(_Const.DEFAULT_DIRECTORY_OUTPUT_API_CONDITION, $"{Camera.CameraCommand.Getinstance().ConnectCameraId.Replace(":", "_")}.json"));
                }

                // Only requests cancellation; the continuation of the grab task stops the camera
                // grab on its own thread.
                this.StopContinuousGrabTask();

                Loggg.Info("【SimpleAdjustmentForm】Form closed");
            }
            catch (Exception ex)
            {
                Loggg.ExceptionError("【SimpleAdjustmentForm】Failed close form", ex);
            }
        }

        /// <summary>
        /// グラブボタン
        /// 連続撮影処理の開始と停止を行います。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnGrab_Click(object sender, EventArgs e)
        {
            Loggg.Info("Start Grab in SimpleAdjustmentForm");
            try
            {
                // Start branch: a worker loop is launched, and the grab flag is set afterwards at
                // the end of this method.
                if (!this._IsGrabbing)
                {
                    // The token source is set to null once the grab task has finished. While an
                    // earlier task is still ending, the source is still its own, so each new start
                    // needs a fresh one.
                    var previousTask = this._ContinuousGrabTask;
                    if (this._CancelTokenSource == null || previousTask?.IsCompleted == false)
                    {
                        this._CancelTokenSource = new CancellationTokenSource();
                    }

                    // Local copies tie this task and its continuation to their own token source,
                    // so a later start that replaces the field does not affect them.
                    var cancelTokenSource = this._CancelTokenSource;
                    var cancelToken = cancelTokenSource.Token;
                    // Passing the token lets the task be skipped if it is cancelled before it
                    // starts; the continuation still runs in that case because it has no options
                    // restricting when it runs.
                    this._ContinuousGrabTask = Task.Run(() =>
                    {
                        // A stopped task that is still ending stops the grab in its continuation,
                        // so the grab starts only after it.
                        previousTask?.Wait();
                        // The grab is started from the worker thread, after any earlier grab has
                        // been stopped by its continuation.
                        Camera.CameraCommand.Getinstance().StartGrabTask(GrabStatus.AppUsing, 0);
                        while (true)
                        {
                            // 撮影エラーの通知を受け取ったら、エラーメッセージを表示して、撮影ストップ
                            if (FlagContainer.IsGrabError)
                            {
                                // Invoke blocks the worker until the UI thread has shown the
                                // message and cleared the image and grab flag; the loop then ends
                                // and the continuation stops the grab.
                                this.Invoke((MethodInvoker)(() =>
                                {
                                    MessageBox.Show(Properties.Resources.ErrorMessageFailedGrab, Properties.Resources.ErrorMessageTitle);
                                    this.pbxCaputure.Image = null;
                                    this._IsGrabbing = false;
                                    this.SetGrabStatus(this._IsGrabbing);
                                }));
                                break;
                            }

                            // Cancellation, from the stop path or from closing the form, ends the
                            // loop on its next pass.
                            if (cancelToken.IsCancellationRequested)
                            {
                                break;
                            }
                            // The loop can begin before the grab flag is set at the end of
                            // btnGrab_Click, so it waits here rather than ending.
                            if (!this._IsGrabbing)
                            {
                                continue;
                            }
                            // Each pass takes and shows one frame; ShowImage catches its own
                            // errors, so a failed frame does not end the loop.
                            this.ShowImage();
                        }
                    }, cancelToken)
                    .ContinueWith((t) =>
                    {
                        // Runs when the loop has ended for any reason, including an error flag,
                        // cancellation or an exception thrown in the loop.
                        try
                        {
                            Camera.CameraCommand.Getinstance().StopGrabTask(GrabStatus.AppUsing, 100);
                            // The source is disposed here; the field is cleared below only if no
                            // newer start has replaced it.
                            cancelTokenSource.Dispose();
                        }
                        catch (Exception ex)
                        {
                            Loggg.ExceptionError("Failed grab stop in SimpleAdjustmentForm", ex);
                        }
                        // A newer start may already hold its own token source.
                        if (this._CancelTokenSource == cancelTokenSource)
                        {
                            this._CancelTokenSource = null;
                        }
                    });
                }
                else
                {
                    // Stop branch: cancellation makes the loop end, and the status is flipped to
                    // not grabbing right after.
                    this.StopContinuousGrabTask();
                    Loggg.Debug("Camera continue shot stop.");
                }

                // Flips the flag and the button text; on the start path this is what lets the loop
                // begin calling ShowImage.
                this.SetGrabStatus(!this._IsGrabbing);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.ErrorMessageFailedGrab, Properties.Resources.ErrorMessageTitle);
                Loggg.ExceptionError("Failed grab start in SimpleAdjustmentForm", ex);
                // Any exception during start or stop leaves the form in the not-grabbing state.
                this.SetGrabStatus(false);
            }
        }

        /// <summary>
        /// リセットボタン
        /// 設定ファイルの内容をUIに反映させ、UIを初期状態に戻します。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReset_Click(object sender, EventArgs e)
        {
            // Puts the controls back to their starting values without changing the selected
            // preset.
            this.ResetParameter();
        }

        /// <summary>
        /// 設定削除ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConditionDelete_Click(object sender, EventArgs e)
        {
            try
            {
                // The chosen name is the preset name without extension, which is also how it
                // appears in the list.
                string fileName = cbxCondition.SelectedItem.ToString();
                var dialogResult = DialogResult.Cancel;
                // Index 1 is the New entry, which has no file, so it gets no prompt and the result
                // stays Cancel, meaning nothing is deleted. The Default entry cannot reach here
                // because its selection disables this button.
                if (cbxCondition.SelectedIndex != 1)
                {
                    dialogResult = MessageBox.Show(string.Format(Properties.Resources.MessageDeleteConditionFile, fileName), Properties.Resources.ConfirmMessageTitle, MessageBoxButtons.OKCancel);
                }
                if (dialogResult == DialogResult.OK)
                {
                    // File.Delete does not throw when the file is already gone, so the list entry
                    // is removed either way.
                    File.Delete(Path.Combine(this._Const.DEFAULT_DIRECTORY_OUTPUT_SIMPLE_ADJUSTMENT_CONDITION, $"{fileName}.json"));
                    this.cbxCondition.Items.Remove(fileName);
                    // Selecting New fires the selection handler, which resets the controls and
                    // leaves them editable.
                    this.cbxCondition.SelectedIndex = 1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.ErrorMessageFailedDeleteConditionFile, Properties.Resources.ErrorMessageTitle);
                Loggg.ExceptionError("Delete condition file error", ex);
            }
        }

        /// <summary>
        /// 設定保存ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConditionSave_Click(object sender, EventArgs e)
        {
            try
            {
                string fileName = string.Empty;
                // New asks for a fresh name; an existing preset asks whether to overwrite, save
                // under another name, or cancel.
                if (cbxCondition.SelectedIndex == 1)
                {
                    fileName = this.ShowSavingNewConditionFileDialog();
                }
                else
                {
                    fileName = this.ShowSavingExistingFileDialog(cbxCondition.SelectedItem.ToString() + ".json");
                }
                // Both dialogs return an empty string when the user does not save.
                if (fileName != string.Empty)
                {
                    this.SaveConditionFile(fileName);
                    this.SetConditionComboBox();
                    // The list is refreshed first so that the new name exists; selecting it fires
                    // the handler, which reloads the just-saved values into the controls.
                    this.cbxCondition.SelectedItem = Path.GetFileNameWithoutExtension(fileName);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.ErrorMessageFailedSaveConditionFile, Properties.Resources.ErrorMessageTitle);
                Loggg.ExceptionError("Failed saving condition file", ex);
            }
        }

        /// <summary>
        /// 選択した設定ファイルの名前をUIに表示し、
        /// 設定ファイルに記載されているパラメータ値に基づいて
        /// カメラ調整UIのコントロールを設定する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxCondition_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Index -1 occurs while the list has no selection and is ignored.
                if (this.cbxCondition.SelectedIndex == -1) { return; }
                // Item order is fixed by SetConditionComboBox: 0 is Default, 1 is New, and saved
                // presets follow.
                if (this.cbxCondition.SelectedIndex == 0)
                {
                    // Default
                    this.ResetParameter(true);
                    this.SetEnableForSelectedDefault(true);
                    SimpleAdjustmentConditionJson.GetSimpleAdjustmentConditionRoot("");
                }
                else if (this.cbxCondition.SelectedIndex == 1)
                {
                    // 【New】
                    this.ResetParameter(true);
                    // New starts from reset values with all controls editable; ResetParameter has
                    // checked auto range, so the range controls stay disabled until it is
                    // unchecked.
                    this.SetEnableForSelectedDefault(false);
                }
                else
                {
                    // Saved preset: its JSON file is read from the condition directory and each
                    // value is pushed into the matching control.
                    this.SetEnableForSelectedDefault(false);
                    this._SelectedCondition = this.cbxCondition.SelectedItem.ToString();
                    SimpleAdjustmentConditionJson.SimpleAdjustmentCondition conditionItem = SimpleAdjustmentConditionJson.GetSimpleAdjustmentConditionRoot(Path.Combine(this._Const.DEFAULT_DIRECTORY_OUTPUT_SIMPLE_ADJUSTMENT_CONDITION, this._SelectedCondition + ".json")).SimpleAdjustmentCondition;
                    // Setting the index fires the processing mode handler, which copies it into
                    // the shared condition object.
                    this.cbxProcessingMode.SelectedIndex = conditionItem.ProcessingMode;
                    bool autoAdjustDetectionRange = conditionItem.AutoAdjustmentDetectionArea;
                    // Setting Checked fires the checkbox handler when the state changes; the
                    // explicit call below applies the enable state even when it does not.
                    this.cbxAutoAdjustDetectionRange.Checked = autoAdjustDetectionRange;
                    this.SetEnableDetectionRangeSettings(autoAdjustDetectionRange);
                    // With auto range on, the stored range is skipped because the detector sets
                    // the trackbar on each frame.
                    if (!autoAdjustDetectionRange)
                    {
                        this.nudDetectionRange.Value = conditionItem.DetectionRange;
                    }
                    // These go through the numeric boxes, whose handlers move the trackbars. A
                    // stored contrast of 1.25 becomes 1.25 in the box and 125 on the trackbar. A
                    // value outside a control's range throws, which is caught below and shown as a
                    // general error.
                    this.nudBrightness.Value = conditionItem.Brightness;
                    this.nudContrast.Value = Convert.ToDecimal(conditionItem.Contrast);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.MessageException, Properties.Resources.ErrorMessageTitle);
                Loggg.ExceptionError("condition selected error", ex);
            }
        }

        /// <summary>
        /// 画像検出範囲自動調整のチェック状態を変更した時のイベントハンドラです。
        /// チェックの入り切りで画像検出範囲の手動調整の可否の切替を行う。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxAutoAdjustDetectionRange_CheckedChanged(object sender, EventArgs e)
        {
            // Stores the choice in the shared condition object and enables the manual range
            // controls only when auto range is off.
            bool check = this.cbxAutoAdjustDetectionRange.Checked;
            SimpleAdjustmentConditionJson._SimpleAdjustmentCondition.AutoAdjustmentDetectionArea = check;
            this.SetEnableDetectionRangeSettings(check);
        }

        /// <summary>
        /// 数値バリューで、画像検出範囲の値が変更された時のイベントハンドラです。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void nudDetectionRange_ValueChanged(object sender, EventArgs e)
        {
            // Moving the trackbar fires its ValueChanged handler, which records the value and
            // updates the label.
            if (this.nudDetectionRange.Value != this.trackBarDetectionRange.Value)
            {
                // 画像検出範囲のトラックバーの値をnudDetectionRangeの値に更新する
                this.trackBarDetectionRange.Value = (int)this.nudDetectionRange.Value;
            }
        }

        /// <summary>
        /// 画像検出範囲のトラックバーをスクロールしていない状態で、値が変わった時のイベントハンドラです。
        /// グレーディフレクトデータのJsonの設定値を更新し、画像検出範囲のトラックバーの現在値をラベルに表示する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void trackBarDetectionRange_ValueChanged(object sender, EventArgs e)
        {
            // Runs on every change, including changes made by code, such as the per-frame auto
            // threshold. The label shows the offset from the average: with an average of 127 and a
            // value of 200 it reads (73).
            SimpleAdjustmentConditionJson._SimpleAdjustmentCondition.DetectionRange = trackBarDetectionRange.Value;
            this.lblDetectionRangeValue.Text = $"({trackBarDetectionRange.Value - this.detectedRangeAverage})";
        }

        /// <summary>
        /// 画像検出範囲のトラックバーをスクロールしている状態で、値が変わった時のイベントハンドラです。
        /// UIを設定ファイルに保存し、画像検出範囲のトラックバーの現在値をラベルに表示する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void trackBarDetectionRange_Scroll(object sender, EventArgs e)
        {
            // Scroll fires only for user movement. Updating the numeric box first makes its own
            // handler see equal values, so the two controls do not keep setting each other.
            if (this.nudDetectionRange.Value != this.trackBarDetectionRange.Value)
            {
                // 画像検出範囲のnudの値をトラックバーの値に更新する
                this.nudDetectionRange.Value = this.trackBarDetectionRange.Value;
                SimpleAdjustmentConditionJson._SimpleAdjustmentCondition.DetectionRange = trackBarDetectionRange.Value;
                this.lblDetectionRangeValue.Text = $"({trackBarDetectionRange.Value - this.detectedRangeAverage})";
            }
        }

        /// <summary>
        /// 数値バリューで明るさの値が変更された時のイベントハンドラです。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void nudBrightness_ValueChanged(object sender, EventArgs e)
        {
            // The brightness trackbar has no ValueChanged handler, so this path updates the label
            // itself; the shared condition object gets brightness only from the Scroll handler.
            if (this.nudBrightness.Value != this.trackBarBrightness.Value)
            {
                // 明るさの値のトラックバーを表示されている値にする
                this.trackBarBrightness.Value = (int)this.nudBrightness.Value;
                // ラベルを更新
                this.lblBrightnessValue.Text = $"({nudBrightness.Value})";
            }
        }

        /// <summary>
        /// 明るさのトラックバーをスクロールしている状態で、値が変わった時のイベントハンドラです。
        /// UIを設定ファイルに保存し、明るさのトラックバーの現在値をラベルに表示する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void trackBarBrightness_Scroll(object sender, EventArgs e)
        {
            // Keeps the numeric box equal to the slider and records the brightness offset, for
            // example -40, as the value ShowImage adds to each pixel.
            if (this.nudBrightness.Value != this.trackBarBrightness.Value)
            {
                // 明るさの値を表示されている値にする
                this.nudBrightness.Value = this.trackBarBrightness.Value;
                SimpleAdjustmentConditionJson._SimpleAdjustmentCondition.Brightness = (int)this.nudBrightness.Value;
                // ラベルを更新
                this.lblBrightnessValue.Text = $"({nudBrightness.Value})";
            }
        }

        /// <summary>
        /// 数値バリューでコントラストの値が変更された時のイベントハンドラです。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void nudContrast_ValueChanged(object sender, EventArgs e)
        {
            // The trackbar stores contrast times 100, so a box value of 1.25 becomes 125.
            if (this.nudContrast.Value != this.trackBarContrast.Value)
            {
                // トラックバーの値をnudcontrastの値に更新する
                this.trackBarContrast.Value = (int)((float)this.nudContrast.Value * 100);
            }
        }

        /// <summary>
        /// コントラストのトラックバーをスクロールしている状態で値が変わった時のイベントハンドラです。
        /// UIを設定ファイルに保存し、コントラストの現在値を数値バリューに反映させて
        /// trackBarContrastの現在の値-1をラベルに表示します。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void trackBarContrast_Scroll(object sender, EventArgs e)
        {
            if (this.nudContrast.Value != this.trackBarContrast.Value)
            {
                // コントラストの値をトラックバーの値に更新する
                float value = (float)(this.trackBarContrast.Value / 100.0);
                // Trackbar 150 gives 1.5 in the box and the shared object, and the label shows the
                // difference from 1, (0.50).
                this.nudContrast.Value = Convert.ToDecimal(value);
                SimpleAdjustmentConditionJson._SimpleAdjustmentCondition.Contrast = value;
                float contrast = value - 1;
                this.lblContrastValue.Text = $"({contrast.ToString("F2")})";
            }
        }

        /// <summary>
        /// コントラストのトラックバーをスクロールしていない状態で、値が変わった時のイベントハンドラです。
        /// コントラストのトラックバーの現在値をラベルに表示します。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void trackBarContrast_ValueChanged(object sender, EventArgs e)
        {
            // Same conversion as the Scroll handler, run for every change, so values set by code
            // also reach the shared object and the label.
            float value = (float)(this.trackBarContrast.Value / 100.0);
            SimpleAdjustmentConditionJson._SimpleAdjustmentCondition.Contrast = value;
            float contrast = value - 1;
            this.lblContrastValue.Text = $"({contrast.ToString("F2")})";
        }

        /// <summary>
        /// 紙テスト検出モードの選択変更のイベントハンドラです。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxDetectionMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Stores the selected index in the API condition, which FormClosing writes to the
            // per-camera file; before that condition is loaded the index is not stored.
            if (this._ApiConditionRoot?.ApiCondition != null)
            {
                this._ApiConditionRoot.ApiCondition.DetectionMode = this.cbxDetectionMode.SelectedIndex;
            }
        }
        #endregion

        #region UI上の操作処理

        /// <summary>
        /// 各コントロールにパラメータファイルのパラメータ値を反映させます
        /// </summary>
        private void ReflectJsonFileContentsToControls()
        {
            //条件ファイルコンボボックスにファイル名をセット
            ApiConditionJson.ApiCondition apiCondition = this._ApiConditionRoot?.ApiCondition;
            // Without an API condition nothing is selected here and an error is logged.
            if (apiCondition != null)
            {
                this.SetConditionComboBox();
                // Default is selected first, which fires the handler and applies default values
                // before any saved preset replaces them.
                this.cbxCondition.SelectedIndex = 0;
                var fileName = apiCondition.SelectedConditionFileName;
                // The saved name is selected only if it matches an item in the list.
                if (fileName != string.Empty)
                {
                    foreach (var item in this.cbxCondition.Items)
                    {
                        if (item.Equals(fileName))
                        {
                            this.cbxCondition.SelectedItem = fileName;
                            break;
                        }
                    }
                }

                if (fileName != null)
                {
                    this.cbxCondition.SelectedItem = fileName;
                }

                //検出モードComboBoxにItemSourceを設定
                this.cbxDetectionMode.SelectedIndex = apiCondition.DetectionMode;
            }
            else
            {
                Loggg.Error("Error Reflect Json To Controls");
            }
        }

        /// <summary>
        /// デフォルトがセレクトされた時の画面設定処理です。
        /// </summary>
        /// <param name="isSelectedDefault"></param>
        private void SetEnableForSelectedDefault(bool isSelectedDefault)
        {
            // Default is a fixed preset: selecting it disables saving, deleting, resetting and
            // every parameter control, while the detection mode and marker color stay usable.
            this.btnReset.Enabled = !isSelectedDefault;
            this.btnConditionSave.Enabled = !isSelectedDefault;
            this.btnConditionDelete.Enabled = !isSelectedDefault;
            this.trackBarDetectionRange.Enabled = !isSelectedDefault;
            this.trackBarContrast.Enabled = !isSelectedDefault;
            this.trackBarBrightness.Enabled = !isSelectedDefault;
            this.nudContrast.Enabled = !isSelectedDefault;
            this.nudBrightness.Enabled = !isSelectedDefault;
            this.nudDetectionRange.Enabled = !isSelectedDefault;
            this.cbxAutoAdjustDetectionRange.Enabled = !isSelectedDefault;
            this.cbxProcessingMode.Enabled = !isSelectedDefault;
            // When controls are enabled again, the range controls still follow the auto-range
            // checkbox.
            if (!isSelectedDefault)
            {
                this.SetEnableDetectionRangeSettings(this.cbxAutoAdjustDetectionRange.Checked);
            }
        }

        /// <summary>
        /// 画像検出範囲の設定を自動か手動を選択できるようにするかどうかを行います。
        /// 「画像検出範囲の決定を自動で行う」がチェックされていない場合は、
        /// 画像検出範囲を手動で調整できるように調整バーや値の入力項目をユーザーに見せます。
        /// 「画像検出範囲手動調整」がチェックされている場合は、
        /// ユーザーに画像検出範囲を自動で調整してもらうように手動調整のコントロールをユーザーに見せないようにします。
        /// </summary>
        /// <param name="isAutoDetectionRange"></param>
        private void SetEnableDetectionRangeSettings(bool isAutoDetectionRange)
        {
            // In auto mode ShowImage writes the detector's threshold to the trackbar on each
            // frame, so manual input is blocked.
            if (isAutoDetectionRange)
            {
                // 画像の検出範囲を手動で調整するときに必要なコントロールを触れないようにさせる
                this.nudDetectionRange.Enabled = false;
                this.trackBarDetectionRange.Enabled = false;
            }
            else
            {
                // 画像検出範囲を手動で調整するときに必要なコントロールを触れるようにする
                this.nudDetectionRange.Enabled = true;
                this.trackBarDetectionRange.Enabled = true;
            }
        }

        #endregion

        #region 連続撮影処理周り
        /// <summary>
        /// グラブボタンの制御
        /// </summary>
        /// <param name="isGrabbing"></param>
        private void SetGrabStatus(bool isGrabbing)
        {
            // Called on the UI thread, directly or through Invoke from the grab loop.
            this._IsGrabbing = isGrabbing;
            this.btnGrab.Text = isGrabbing ? Properties.Resources.BtnGrabStop : Properties.Resources.BtnGrabStart;
        }

        /// <summary>
        /// 連続撮影処理を停止します。
        /// </summary>
        private void StopContinuousGrabTask()
        {
            // Nothing happens when no task has been started or the token source was already
            // cleared by a finished task.
            if (this._ContinuousGrabTask != null && this._CancelTokenSource != null)
            {
                this._CancelTokenSource.Cancel();
            }
        }

        /// <summary>
        /// 設定保存処理
        /// </summary>
        /// <param name="fileName"></param>
        private void SaveConditionFile(string fileName)
        {
            // fileName already carries the .json extension from the save dialogs.
            string path = Path.Combine(this._Const.DEFAULT_DIRECTORY_OUTPUT_SIMPLE_ADJUSTMENT_CONDITION, fileName);
            // The nested initializer has no new, so it sets properties on the condition object
            // that the root already holds rather than creating one.
            var model = new SimpleAdjustmentConditionJson.SimpleAdjustmentConditionRoot()
            {
                SimpleAdjustmentCondition =
                {
                    AutoAdjustmentDetectionArea = this.cbxAutoAdjustDetectionRange.Checked,
                    ProcessingMode = this.cbxProcessingMode.SelectedIndex,
                    DetectionRange = this.trackBarDetectionRange.Value,
                    Brightness = this.trackBarBrightness.Value,
                    Contrast = this.trackBarContrast.Value / 100f
                }
            };
            // Contrast is saved as the gain, for example trackbar 125 becomes 1.25. The detection
            // range is taken from the trackbar even in auto mode, where it holds the last
            // threshold the detector supplied.
            Utility.WriteJson<SimpleAdjustmentConditionJson.SimpleAdjustmentConditionRoot>(model, path);
        }

        /// <summary>
        /// 画像の取得と、グレーディフレクトデータの処理を行い、UIに表示させる。
        /// </summary>
        private void ShowImage()
        {
            CameraCommand camera = null;
            try
            {
                MarkDetectData.PatternID patternID;
                double alpha, beta;
                // Runs on the grab worker thread; all control access below goes through Invoke.
                camera = CameraCommand.Getinstance();
                // A camera that is no longer open is reopened and its grab restarted before a
                // frame is taken.
                if (!CameraCommand.IsOpend)
                {
                    camera.ReOpenCamera();
                    //連続撮影を開始する
                    camera.StartGrabTask(GrabStatus.AppUsing, 0);

                }

                // On a camera error, or while the grab is not running, this frame is skipped and
                // the loop calls again on its next pass.
                if (CameraCommand.IsError)
                {
                    return;
                }

                if (!CameraCommand.IsRunning)
                {
                    return;
                }

                // A null frame skips all processing, so the picture box keeps its last image.
                var source = camera.TakeImageReturnNull(true);

                if (source != null)
                {
                    // Placeholder values that the Invoke below replaces with the current control
                    // values.
                    patternID = MarkDetectData.PatternID.CalibrationPattern;
                    alpha = 0;
                    beta = 0;
                    // Controls belong to the UI thread, so the detection mode, contrast gain and
                    // brightness offset are read there; Invoke waits until they have been read.
                    this.Invoke((MethodInvoker)(() =>
                    {
                        // パーツ
                        patternID = GetPatternIDValue(cbxDetectionMode.SelectedIndex);
                        // コントラスト
                        alpha = trackBarContrast.Value / 100f;
                        // 明るさ
                        beta = trackBarBrightness.Value;
                    }));

                    // A new pattern needs new detectors and a new template angle, so all cached
                    // detectors are dropped and angle recording is armed.
                    if (this.beforePatternID != patternID)
                    {
                        this.detectSquareMark = null;
                        this.detectCircleMark = null;
                        this.detectEdge = null;
                        this.detectMarkChip = null;
                        this.detectKeyMark = null;
                        this.detectCircleAngleMark = null;
                        this.angleCalcFlag = true;
                        this.beforeTemplateAngle = 0d;
                    }

                    this.beforePatternID = patternID;

                    // ConvertScaleAbs computes the absolute value of alpha times each pixel plus
                    // beta, clamped to 0 through 255. With alpha 1.5 and beta -40, a pixel of 100
                    // becomes 110, 20 becomes 10, and 200 becomes 255.
                    Mat destImg = new Mat();
                    //変換画像
                    Cv2.ConvertScaleAbs(source, destImg, alpha, beta);
                    // マーク点検出
                    DetectResultDto retDto = this.ExecuteMark(source, patternID, destImg);
                    // If patternID matches no case in ExecuteMark, retDto is null and reading
                    // Contours throws, which the catch below logs.
                    OpenCvSharp.Point[][] contours = retDto.Contours;

                    // Contours are drawn in the current marker color with thickness 2, and -1
                    // draws every contour returned.
                    if (retDto.ResultCode == DetectResultCode.DetectSuccess)
                    {
                        destImg.DrawContours(contours, -1, this.ImageMarkScalar, 2);

                        if (this.angleCalcFlag)
                        {
                            // The detector's angle is divided by ten before it is kept, so 125
                            // becomes 12.5; this happens only once after each pattern change.
                            this.beforeTemplateAngle = retDto.Angle / 10d;
                            this.angleCalcFlag = false;
                        }
                    }
                    Loggg.Debug("rotation start.");
                    // The preview is turned by the cut device model's angle; the default model
                    // gives 0, so no turning happens.
                    double angle = this._Model.RotationAngle();
                    var frameBitMap = BitmapConverter.ToBitmap(destImg);
                    var bitMap = FormImageConverter.RotateFlipBitMap(frameBitMap, (int)angle);
                    // Angle 0 returns the same bitmap; otherwise the unturned copy and both Mats
                    // are no longer used.
                    if (bitMap != frameBitMap)
                    {
                        frameBitMap.Dispose();
                    }
                    // Both Mats are released before the bitmap goes to the UI thread, which needs
                    // only the bitmap.
                    source.Dispose();
                    destImg.Dispose();
                    Loggg.Debug("rotation end.");
                    // The old image is disposed only after the picture box points at the new one,
                    // so the control never shows a disposed bitmap.
                    this.Invoke((MethodInvoker)(() =>
                    {
                        var previousImage = pbxCaputure.Image;
                        pbxCaputure.Image = bitMap;
                        previousImage?.Dispose();
                        // 自動調整のチェックがある場合
                        if (this.cbxAutoAdjustDetectionRange.Checked)
                        {
                            // In auto mode the detector's inverse binary threshold drives the
                            // slider, and its ValueChanged handler records it and updates the
                            // label.
                            this.trackBarDetectionRange.Value = Convert.ToInt32(retDto.BinaryInvThreshold);
                        }
                        Loggg.Debug("image view end.");
                    }));
                }

            }
            catch (Exception ex)
            {
                // Frame errors are only logged, so the grab loop keeps running.
                Loggg.ExceptionError("Camera error." + ex.Message, ex);
            }
        }

        /// <summary>
        /// 検出モードから配列番号を求める
        /// </summary>
        /// <param name="uiIndex"></param>
        /// <returns></returns>
        private MarkDetectData.PatternID GetPatternIDValue(int uiIndex)
        {
            // Still is returned for index -1, meaning nothing is selected in the detection mode
            // combo.
            MarkDetectData.PatternID id = MarkDetectData.PatternID.Still;
            // 検出モードComboBox以外の場合は判定しない
            if (0 <= uiIndex)
            {
                // The combo index is used directly as a list position, so the 18 entries of
                // usePatternList must stay in the same order as the 18 combo items.
                id = this.usePatternList[uiIndex];
            }

            // 回転角度を設定
            double angle = this._Model.RotationAngle();

            // Only positive angles are used; zero or a negative angle leaves the ID as chosen.
            if (0 < angle)
            {
                // Each whole quarter turn moves a corner ID one step: 270 gives 3 steps, taking
                // OutLowLeft to OutUpLeft, OutUpRight and then OutLowRight; 45 gives 0 steps and
                // no change. IDs that are not corners pass through unchanged.
                int rotate = (int)(angle / 90);
                for (int i = 0; i < rotate; i++)
                {
                    // 回転している場合は、検出モード画像が回転しているものとして検知位置を変更する
                    switch (id)
                    {
                        // LowLeft → UpLeft
                        // LowRight → LowLeft
                        // UpLeft → UpRight
                        // UpRight → LowRight
                        case MarkDetectData.PatternID.OutLowLeft:
                            id = MarkDetectData.PatternID.OutUpLeft;
                            break;

                        case MarkDetectData.PatternID.OutLowRight:
                            id = MarkDetectData.PatternID.OutLowLeft;
                            break;

                        case MarkDetectData.PatternID.OutUpLeft:
                            id = MarkDetectData.PatternID.OutUpRight;
                            break;

                        case MarkDetectData.PatternID.OutUpRight:
                            id = MarkDetectData.PatternID.OutLowRight;
                            break;

                        case MarkDetectData.PatternID.InLowLeft:
                            id = MarkDetectData.PatternID.InUpLeft;
                            break;

                        case MarkDetectData.PatternID.InLowRight:
                            id = MarkDetectData.PatternID.InLowLeft;
                            break;

                        case MarkDetectData.PatternID.InUpLeft:
                            id = MarkDetectData.PatternID.InUpRight;
                            break;

                        case MarkDetectData.PatternID.InUpRight:
                            id = MarkDetectData.PatternID.InLowRight;
                            break;

                        case MarkDetectData.PatternID.EdgeLowLeft:
                            id = MarkDetectData.PatternID.EdgeUpLeft;
                            break;

                        case MarkDetectData.PatternID.EdgeLowRight:
                            id = MarkDetectData.PatternID.EdgeLowLeft;
                            break;

                        case MarkDetectData.PatternID.EdgeUpLeft:
                            id = MarkDetectData.PatternID.EdgeUpRight;
                            break;

                        case MarkDetectData.PatternID.EdgeUpRight:
                            id = MarkDetectData.PatternID.EdgeLowRight;
                            break;

                        default:
                            // 変更なし
                            break;
                    }
                }
            }

            return id;
        }

        /// <summary>
        /// 実際にマーク検出を行います。
        /// </summary>
        /// <param name="source"></param>
        /// <param name="patternID"></param>
        /// <param name="convertingImage"></param>
        /// <returns></returns>
        private DetectResultDto ExecuteMark(Mat source, MarkDetectData.PatternID patternID, Mat convertingImage)
        {
            // The color check on the adjusted image decides whether each detector uses its color
            // or its grayscale routine.
            bool isColor = BasicProcessing.IsColorImage(convertingImage);


            Loggg.Info("**********************");
            Loggg.Info($"ExecuteMartk(patternID={patternID}, color={isColor})");

            // 画像認識からの戻り値用
            DetectResultDto retDto = null;

            // Each case reuses or creates its detector and passes it the kept template angle and
            // the angle-recording flag.
            switch (patternID)
            {
                case MarkDetectData.PatternID.OutLowLeft:
                case MarkDetectData.PatternID.OutLowRight:
                case MarkDetectData.PatternID.OutUpLeft:
                case MarkDetectData.PatternID.OutUpRight:
                case MarkDetectData.PatternID.InLowLeft:
                case MarkDetectData.PatternID.InLowRight:
                case MarkDetectData.PatternID.InUpLeft:
                case MarkDetectData.PatternID.InUpRight:
                    Loggg.Info("DetectKeyMark start");

                    // A key mark detector is created with the pattern ID as a number and loads its
                    // template once; the Out and In corner patterns share this field, and a
                    // pattern change clears it.
                    if (detectKeyMark == null)
                    {
                        detectKeyMark = new DetectKeyMark((ushort)patternID);
                        detectKeyMark.SelectTemplate();
                    }

                    // Key marks keep the flag as it is, so their first success after a pattern
                    // change records the template angle.
                    detectKeyMark.BeforeAngle = this.beforeTemplateAngle;
                    detectKeyMark.AngleFlag = this.angleCalcFlag;

                    if (isColor)
                    {
                        retDto = detectKeyMark.BaseColorTemplateMatching(
                            convertingImage,
                            detectKeyMark.Template,
                            TemplateMatchModes.CCoeffNormed,
                            Properties.Settings.Default.KeyTemplateMatchingThreshold,
                            Properties.Settings.Default.KeyAreaMin,
                            Properties.Settings.Default.KeyAreaMax,
                            false);
                    }
                    else
                    {
                        retDto = detectKeyMark.BaseMarkTemplateMatching(
                            convertingImage,
                            detectKeyMark.Template,
                            TemplateMatchModes.CCoeffNormed,
                            Properties.Settings.Default.KeyTemplateMatchingThreshold,
                            Properties.Settings.Default.KeyAreaMin,
                            Properties.Settings.Default.KeyAreaMax,
                            false);
                    }
                    Loggg.Info("DetectKeyMark end");
                    break;

                case MarkDetectData.PatternID.CircleTrimMarkBase:
                    Loggg.Info("DetectCircleMark Base start");

                    // The circle base detector uses a fixed matching threshold of 0.5 rather than
                    // a setting.
                    if (detectCircleAngleMark == null)
                    {
                        detectCircleAngleMark = new DetectCircleAngleMark();
                    }

                    detectCircleAngleMark.BeforeAngle = this.beforeTemplateAngle;
                    detectCircleAngleMark.AngleFlag = this.angleCalcFlag;

                    if (isColor)
                    {
                        retDto = detectCircleAngleMark.TemplateMatching(
                            convertingImage,
                            TemplateMatchModes.CCoeffNormed,
                            0.5);
                    }
                    else
                    {
                        retDto = detectCircleAngleMark.TemplateMatching(
                            convertingImage,
                            TemplateMatchModes.CCoeffNormed,
                            0.5);
                    }
                    Loggg.Info("DetectCircleMark Base end");

                    break;

                case MarkDetectData.PatternID.CircleTrimMark:
                    Loggg.Info("DetectCircleMark start");

                    // パターンマッチング用のテンプレートの初期化
                    if (detectCircleMark == null)
                    {
                        detectCircleMark = new DetectCircleMark();
                    }

                    // Clearing the flag here means this pattern never records a new angle and
                    // always uses the one kept from an earlier pattern.
                    this.angleCalcFlag = false;
                    detectCircleMark.BeforeAngle = this.beforeTemplateAngle;
                    detectCircleMark.AngleFlag = this.angleCalcFlag;

                    if (isColor)
                    {
                        retDto = detectCircleMark.ColorTemplateMatching(
                            convertingImage,
                            detectCircleMark.Template,
                            TemplateMatchModes.CCoeffNormed,
                            Properties.Settings.Default.CircleTemplateMatchingThreshold,
                            Properties.Settings.Default.CircleAreaMin,
                            Properties.Settings.Default.CircleAreaMax,
                            true,
                            false);
                    }
                    else
                    {
                        retDto = detectCircleMark.MarkTemplateMatching(
                            convertingImage,
                            detectCircleMark.Template,
                            TemplateMatchModes.CCoeffNormed,
                            Properties.Settings.Default.CircleTemplateMatchingThreshold,
                            Properties.Settings.Default.CircleAreaMin,
                            Properties.Settings.Default.CircleAreaMax,
                            true,
                            false);
                    }
                    Loggg.Info("DetectCircleMark end");
                    break;


                case MarkDetectData.PatternID.SquareTrimMarkBase:
                    Loggg.Info("DetectSquareMark  Base start");

                    // パターンマッチング用のテンプレートの初期化
                    if (detectSquareMark == null)
                    {
                        // The square base and square trim patterns share detectSquareMark and use
                        // the same square thresholds and area limits.
                        detectSquareMark = new DetectSquareMark();
                    }

                    detectSquareMark.BeforeAngle = this.beforeTemplateAngle;
                    detectSquareMark.AngleFlag = this.angleCalcFlag;

                    if (isColor)
                    {
                        retDto = detectSquareMark.BaseColorTemplateMatching(
                            convertingImage,
                            detectSquareMark.Template,
                            TemplateMatchModes.CCoeffNormed,
                            Properties.Settings.Default.SquareTemplateMatchingThreshold,
                            Properties.Settings.Default.SquareAreaMin,
                            Properties.Settings.Default.SquareAreaMax,
                            false);
                    }
                    else
                    {
                        retDto = detectSquareMark.BaseMarkTemplateMatching(
                            convertingImage,
                            detectSquareMark.Template,
                            TemplateMatchModes.CCoeffNormed,
                            Properties.Settings.Default.SquareTemplateMatchingThreshold,
                            Properties.Settings.Default.SquareAreaMin,
                            Properties.Settings.Default.SquareAreaMax,
                            false);
                    }
                    Loggg.Info("DetectSquareMark  Base end");
                    break;

                case MarkDetectData.PatternID.SquareTrimMark:
                    Loggg.Info("DetectSquareMark start");

                    if (detectSquareMark == null)
                    {
                        detectSquareMark = new DetectSquareMark();
                    }

                    // As with the circle trim mark, the template angle is not recorded for this
                    // pattern.
                    this.angleCalcFlag = false;
                    detectSquareMark.BeforeAngle = this.beforeTemplateAngle;
                    detectSquareMark.AngleFlag = this.angleCalcFlag;

                    if (isColor)
                    {
                        retDto = detectSquareMark.BaseColorTemplateMatching(
                            convertingImage,
                            detectSquareMark.Template,
                            TemplateMatchModes.CCoeffNormed,
                            Properties.Settings.Default.SquareTemplateMatchingThreshold,
                            Properties.Settings.Default.SquareAreaMin,
                            Properties.Settings.Default.SquareAreaMax,
                            false);
                    }
                    else
                    {
                        retDto = detectSquareMark.BaseMarkTemplateMatching(
                            convertingImage,
                            detectSquareMark.Template,
                            TemplateMatchModes.CCoeffNormed,
                            Properties.Settings.Default.SquareTemplateMatchingThreshold,
                            Properties.Settings.Default.SquareAreaMin,
                            Properties.Settings.Default.SquareAreaMax,
                            false);
                    }
                    Loggg.Info("DetectSquareMark end");
                    break;

                case MarkDetectData.PatternID.MarkChipBase:
                    Loggg.Info("DetectMarkChip Base start");

                    // Mark chip detection runs on the unadjusted source frame, so contrast and
                    // brightness have no effect on it, although the color check was made on the
                    // adjusted image.
                    if (detectMarkChip == null)
                    {
                        detectMarkChip = new DetectMarkChip();
                    }

                    detectMarkChip.BeforeAngle = this.beforeTemplateAngle;
                    detectMarkChip.AngleFlag = this.angleCalcFlag;

                    if (isColor)
                    {
                        retDto = detectMarkChip.BaseColorTemplateMatching(
                            source,
                            detectMarkChip.Template,
                            TemplateMatchModes.CCoeffNormed,
                            Properties.Settings.Default.SquareTemplateMatchingThreshold,
                            Properties.Settings.Default.SquareAreaMin,
                            Properties.Settings.Default.SquareAreaMax,
                            false);
                    }
                    else
                    {
                        retDto = detectMarkChip.BaseMarkTemplateMatching(
                            source,
                            detectMarkChip.Template,
                            TemplateMatchModes.CCoeffNormed,
                            Properties.Settings.Default.SquareTemplateMatchingThreshold,
                            Properties.Settings.Default.SquareAreaMin,
                            Properties.Settings.Default.SquareAreaMax,
                            false);
                    }
                    Loggg.Info("DetectMarkChip Base end");
                    break;

                case MarkDetectData.PatternID.MarkChip:
                    Loggg.Info("DetectMarkChip start");

                    if (detectMarkChip == null)
                    {
                        detectMarkChip = new DetectMarkChip();
                    }

                    // The plain mark chip pattern also clears angle recording before it runs.
                    this.angleCalcFlag = false;
                    detectMarkChip.BeforeAngle = this.beforeTemplateAngle;
                    detectMarkChip.AngleFlag = this.angleCalcFlag;

                    if (isColor)
                    {
                        retDto = detectMarkChip.ColorTemplateMatching(
                            source,
                            detectMarkChip.Template,
                            TemplateMatchModes.CCoeffNormed,
                            Properties.Settings.Default.SquareTemplateMatchingThreshold,
                            Properties.Settings.Default.SquareAreaMin,
                            Properties.Settings.Default.SquareAreaMax,
                            false,
                            false);
                    }
                    else
                    {
                        retDto = detectMarkChip.MarkTemplateMatching(
                            source,
                            detectMarkChip.Template,
                            TemplateMatchModes.CCoeffNormed,
                            Properties.Settings.Default.SquareTemplateMatchingThreshold,
                            Properties.Settings.Default.SquareAreaMin,
                            Properties.Settings.Default.SquareAreaMax,
                            false,
                            false);
                    }
                    Loggg.Info("DetectMarkChip end");
                    break;

                case MarkDetectData.PatternID.EdgeLowLeft:
                case MarkDetectData.PatternID.EdgeLowRight:
                case MarkDetectData.PatternID.EdgeUpLeft:
                case MarkDetectData.PatternID.EdgeUpRight:
                    Loggg.Info("DetectCornerEdge start");

                    // The four corner-edge patterns pass their own ID so the detector knows which
                    // corner to search; color images take the HSV routine and grayscale images the
                    // RGB one.
                    if (detectEdge == null)
                    {
                        detectEdge = new DetectEdge();
                    }

                    detectEdge.BeforeAngle = this.beforeTemplateAngle;
                    detectEdge.AngleFlag = this.angleCalcFlag;

                    if (isColor)
                    {
                        retDto = detectEdge.DetectCornerEdgeHSV(convertingImage, patternID);
                    }
                    else
                    {
                        retDto = detectEdge.DetectCornerEdgeRGB(convertingImage, patternID);
                    }
                    Loggg.Info("DetectCornerEdge end");
                    break;

                case MarkDetectData.PatternID.XEdge:
                    Loggg.Info("DetectLineEdge[X] start");

                    if (detectEdge == null)
                    {
                        detectEdge = new DetectEdge();
                    }

                    // Line edges along X and Y clear angle recording, like the other non-base
                    // patterns.
                    this.angleCalcFlag = false;
                    detectEdge.BeforeAngle = this.beforeTemplateAngle;
                    detectEdge.AngleFlag = this.angleCalcFlag;

                    if (isColor)
                    {
                        retDto = detectEdge.DetectLineEdgeHSV(convertingImage, DetectEdge.EdgeAxis.X);
                    }
                    else
                    {
                        retDto = detectEdge.DetectLineEdgeRGB(convertingImage, DetectEdge.EdgeAxis.X);
                    }
                    Loggg.Info("DetectLineEdge[X] end");
                    break;

                case MarkDetectData.PatternID.YEdge:
                    Loggg.Info("DetectLineEdge[Y] start");

                    if (detectEdge == null)
                    {
                        detectEdge = new DetectEdge();
                    }

                    this.angleCalcFlag = false;
                    detectEdge.BeforeAngle = this.beforeTemplateAngle;
                    detectEdge.AngleFlag = this.angleCalcFlag;

                    if (isColor)
                    {
                        retDto = detectEdge.DetectLineEdgeHSV(convertingImage, DetectEdge.EdgeAxis.Y);
                    }
                    else
                    {
                        retDto = detectEdge.DetectLineEdgeRGB(convertingImage, DetectEdge.EdgeAxis.Y);
                    }
                    Loggg.Info("DetectLineEdge[Y] end");
                    break;
            }
            Loggg.Info("**********************");

            // retDto stays null when patternID matches none of the cases.
            return retDto;
        }

        /// <summary>
        /// 全てのパラメータを初期値に戻し、UIにパラメータ値を反映させる
        /// </summary>
        private void ResetParameter(bool isRestrict = false)
        {
            // Auto range is turned on and the manual range controls are disabled before the values
            // are reset.
            this.cbxAutoAdjustDetectionRange.Checked = true;
            this.SetEnableDetectionRangeSettings(true);

            this.cbxProcessingMode.SelectedIndex = 0;

            // The trackbar goes back to the average, which sets the label to (0).
            this.trackBarDetectionRange.Value = this.detectedRangeAverage;
            // Brightness and contrast are reset through the numeric boxes, whose handlers move the
            // trackbars; contrast 1 is a gain of 1.0, or 100 on the trackbar.
            nudBrightness.Value = 0;
            nudContrast.Value = Convert.ToInt32(1.00);
        }

        /// <summary>
        /// 新しい設定ファイル名を付けて、設定を保存させるための入力ダイアログを表示する
        /// </summary>
        /// <returns> 保存しない場合は空文字、保存する場合は設定ファイル名と拡張子を返す</returns>
        private string ShowSavingNewConditionFileDialog()
        {
            string path = string.Empty;
            var fileNameModels = new List<string>();
            // Every name in the list, including the Default and New entries, is handed to the
            // dialog.
            foreach (var fileName in this.cbxCondition.Items)
            {
                fileNameModels.Add(fileName.ToString());
            }

            SimpleAdjustmentConditionSaveNewFileDialog saveFileDialog = new SimpleAdjustmentConditionSaveNewFileDialog(fileNameModels);
            // The result is read after the modal dialog closes, and the dialog is then disposed.
            saveFileDialog.ShowDialog();
            if (saveFileDialog.DialogResult == DialogResult.OK)
            {
                // The returned name gets the .json extension that SaveConditionFile expects.
                path = $"{saveFileDialog.FileName}.json";
            }
            saveFileDialog.Dispose();

            return path;
        }

        /// <summary>
        /// 既存の設定への上書き保存か、別名保存か、保存せず、を選択するためのダイアログを表示する
        /// </summary>
        /// <param name="existingFileName"></param>
        /// <returns> 保存しない場合は空文字、保存する場合は設定ファイル名と拡張子を返す</returns>
        private string ShowSavingExistingFileDialog(string existingFileName)
        {
            // OK overwrites the current preset, Abort switches to the new-name dialog, and any
            // other result returns an empty string.
            string path = string.Empty;
            SimpleAdjustmentConditionSaveExistingFileDialog existingFileDialog = new SimpleAdjustmentConditionSaveExistingFileDialog(existingFileName);
            existingFileDialog.ShowDialog();
            if (existingFileDialog.DialogResult == DialogResult.OK)
            {
                path = $"{this.cbxCondition.SelectedItem.ToString()}.json";
            }
            else if (existingFileDialog.DialogResult == DialogResult.Abort)
            {// 別名で保存の処理を帰して、新しい設定ファイル名を付けて、設定を保存できるようにする
                path = this.ShowSavingNewConditionFileDialog();
            }
            existingFileDialog.Dispose();
            return path;
        }

        #endregion

        /// <summary>
        /// 検出モード
        /// </summary>
        private void SetDetectModeItem()
        {
            // Order must match the detection mode combo items, because GetPatternIDValue indexes
            // this list with the combo's selected index.
            this.usePatternList.Add(MarkDetectData.PatternID.SquareTrimMarkBase);
            this.usePatternList.Add(MarkDetectData.PatternID.OutLowLeft);
            this.usePatternList.Add(MarkDetectData.PatternID.OutLowRight);
            this.usePatternList.Add(MarkDetectData.PatternID.OutUpLeft);
            this.usePatternList.Add(MarkDetectData.PatternID.OutUpRight);
            this.usePatternList.Add(MarkDetectData.PatternID.InLowLeft);
            this.usePatternList.Add(MarkDetectData.PatternID.InLowRight);
            this.usePatternList.Add(MarkDetectData.PatternID.InUpLeft);
            this.usePatternList.Add(MarkDetectData.PatternID.InUpRight);
            this.usePatternList.Add(MarkDetectData.PatternID.CircleTrimMarkBase);
            this.usePatternList.Add(MarkDetectData.PatternID.CircleTrimMark);
            this.usePatternList.Add(MarkDetectData.PatternID.MarkChipBase);
            this.usePatternList.Add(MarkDetectData.PatternID.EdgeLowLeft);
            this.usePatternList.Add(MarkDetectData.PatternID.EdgeLowRight);
            this.usePatternList.Add(MarkDetectData.PatternID.EdgeUpLeft);
            this.usePatternList.Add(MarkDetectData.PatternID.EdgeUpRight);
            this.usePatternList.Add(MarkDetectData.PatternID.XEdge);
            this.usePatternList.Add(MarkDetectData.PatternID.YEdge);

            // 初期化
            if (this._ApiConditionRoot?.ApiCondition?.DetectionMode == null)
            {
                // Index 0 is chosen here only when there is no API condition or it has no
                // detection mode; otherwise ReflectJsonFileContentsToControls selects the saved
                // index later.
                this.cbxDetectionMode.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 処理モード
        /// </summary>
        private void SetProcessingMode()
        {
            // Index 0 is the first processing mode item; setting it fires the handler that copies
            // it into the shared condition object.
            this.cbxProcessingMode.SelectedIndex = 0;
        }

        /// <summary>
        /// 設定ファイルリスト
        /// </summary>
        private void SetConditionComboBox()
        {
            // A missing condition directory makes GetFiles throw, which the caller's catch
            // handles.
            string[] filePaths = Directory.GetFiles(this._Const.DEFAULT_DIRECTORY_OUTPUT_SIMPLE_ADJUSTMENT_CONDITION);
            // The Contains checks let this run again after saving without adding an entry twice,
            // and they keep Default at index 0 and New at index 1.
            if (!this.cbxCondition.Items.Contains(Properties.Resources.ConditionDefault))
            {
                this.cbxCondition.Items.Add(Properties.Resources.ConditionDefault);
            }

            if (!this.cbxCondition.Items.Contains(Properties.Resources.ConditionNewItem))
            {
                this.cbxCondition.Items.Add(Properties.Resources.ConditionNewItem);
                // Selecting New happens only when the entry is first added, and it fires the
                // selection handler.
                this.cbxCondition.SelectedIndex = 1;
            }

            foreach (var filePath in filePaths)
            {
                //拡張子のみ取り出し、jsonか判定
                var extension = Path.GetExtension(filePath);
                // Only .json files become presets, with the extension compared case-insensitively;
                // a file whose name matches an existing entry is not added again.
                if (string.IsNullOrEmpty(extension) || extension.ToLower() != ".json")
                {
                    continue;
                }
                //拡張子なしのファイル名を取り出し、コンボボックスへ追加
                var fileName = Path.GetFileNameWithoutExtension(filePath);
                //同名のアイテムがなければコンボボックスに追加する
                if (!this.cbxCondition.Items.Contains(fileName))
                {
                    this.cbxCondition.Items.Add(fileName);
                }
            }
        }

        /// <summary>
        /// Name of the last saved preset loaded by the selection handler, without extension.
        /// </summary>
        private string _SelectedCondition = string.Empty;

        /// <summary>
        /// 処理モード
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxProcessingMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index -1 appears while the list has no selection and is not stored.
            if (this.cbxProcessingMode.SelectedIndex == -1) { return; }
            SimpleAdjustmentConditionJson._SimpleAdjustmentCondition.ProcessingMode = this.cbxProcessingMode.SelectedIndex;
        }

        #region インスタンス変数
        // マーク色定数
        private Scalar ImageMarkScalar = Scalar.Red;
        #endregion インスタンス変数

        #region マーク色処理

        /// <summary>
        /// マーカー色変更イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxMarkerColor_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The chosen color is read by ShowImage when it draws contours; an index outside 0 to
            // 2 falls back to red.
            switch (this.cbxMarkerColor.SelectedIndex)
            {
                case 0: this.ImageMarkScalar = Scalar.Red; break;
                case 1: this.ImageMarkScalar = Scalar.Cyan; break;
                case 2: this.ImageMarkScalar = Scalar.Yellow; break;
                default: this.ImageMarkScalar = Scalar.Red; break;
            }
        }

        #endregion

        #region Debug用画像出力機能

        // Debug用画像出力機能
        private Mat SimulateImage()
        {
            // Returns null unless the simulation folder setting is set, the folder exists and it
            // holds at least one .bmp file.
            string dir = Properties.Settings.Default.SimulationImageDir;
            if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
            {
                string[] bmpFiles = Directory.GetFiles(dir, "*.bmp", SearchOption.TopDirectoryOnly);
                if (bmpFiles.Length > 0)
                {
                    // The first path in the order GetFiles returns is loaded as a 3-channel color
                    // image.
                    return new Mat(Path.Combine(dir, bmpFiles[0]), ImreadModes.Color);
                }
            }
            return null;
        }

        #endregion
    }
}
