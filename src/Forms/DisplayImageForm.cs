/*
 * A debug-only window that loads an image file, shows it, and shows a focus figure, a brightness
 * figure and a calibration result computed from it. It can also write the loaded image back out to
 * a new file. There is one cached instance, built again once the previous one has been disposed.
 * The loaded Mat in _Image is shared by all steps: ShowImage replaces it on each open, the Save
 * button writes it, and it is released when the form closes. Save does nothing until an image has
 * been opened.
 */
using OBSCURAS.Calibration;
using OBSCURAS.ImageProcessing;
using OBSCURAS.Log;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using System;
using System.Windows.Forms;

namespace OBSCURAS.Forms
{
    /// <summary>
    /// 画像確認フォーム（Debug 時のみ）
    /// </summary>
    public class DisplayImageForm : BaseForm
    {
        // インスタンス
        private static DisplayImageForm _DisplayImageForm = null;

        /// <summary>
        /// Null until the first open. Later opens dispose it and replace it, and closing the form
        /// disposes it.
        /// </summary>
        private Mat _Image;

        private Label lblImageFileName;
        private TextBox txtImageFileName;
        private Button btnOpen;
        private Button btnSave;
        private PictureBox picImage;
        private Label lblFocusValue;
        private Label lblBrightnessValue;
        private Label lblCalibrationSize;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private DisplayImageForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 画像確認画面のインスタンスを返す
        /// </summary>
        internal static DisplayImageForm GetSDisplayImageFormInstance
        {
            get
            {
                // A closed form reports IsDisposed, so the next request builds a fresh form
                // instead of returning the dead one. That fresh form starts with no image.
                if (_DisplayImageForm == null || _DisplayImageForm.IsDisposed)
                {
                    _DisplayImageForm = new DisplayImageForm();
                }
                return _DisplayImageForm;
            }
        }

        /// <summary>
        /// 画面インスタンスを解放する
        /// </summary>
        public static void ReleaseFormInstance()
        {
            BaseForm.ReleaseFormInstance(_DisplayImageForm);
        }

        /// <summary>
        /// 開くボタン
        /// </summary>
        private void btnOpen_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Filter = Properties.Resources.ImageTypeBitmap;
                // Cancelling the dialog leaves the current image and all labels unchanged.
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                this.ShowImage(dialog.FileName);
            }
        }

        /// <summary>
        /// 画像とその焦点値・明るさ・校正結果を表示
        /// </summary>
        private void ShowImage(string fileName)
        {
            // Both the previous Mat and the Bitmap shown from it are disposed before being
            // replaced, so each open releases what the previous open created.
            this._Image?.Dispose();
            this._Image = Cv2.ImRead(fileName);
            this.txtImageFileName.Text = fileName;
            this.picImage.Image?.Dispose();
            this.picImage.Image = this._Image.ToBitmap();

            // The F1 format rounds the focus figure to one decimal; for example, 123.456 is shown
            // as "123.5".
            this.lblFocusValue.Text = string.Format("{0}: {1:F1}", Properties.Resources.LabelFocusValue, Laplacian.DetectBlurScenario(this._Image));
            this.lblBrightnessValue.Text = string.Format("{0}: {1}", Properties.Resources.LabelBrightnessValue, BasicProcessing.MeanColor(this._Image));
            // The calibration mark's result and its offset from the centre in µm.
            var calibration = new CalibrationXY().CalibrateXY(this._Image);
            this.lblCalibrationSize.Text = string.Format("{0}: {1} ({2}, {3})", Properties.Resources.LabelCalibrationSize,
                calibration.ResultCode, calibration.Before4Byte, calibration.After4Byte);
        }

        /// <summary>
        /// 保存ボタン
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            // Nothing is saved until ShowImage has loaded an image.
            if (this._Image == null)
            {
                return;
            }
            using (var dialog = new SaveFileDialog())
            {
                dialog.Filter = Properties.Resources.ImageTypeBitmap;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    // There are two failure paths: ImWrite returning false, and ImWrite throwing.
                    // Both show the same message, but only the exception is logged.
                    if (!Cv2.ImWrite(dialog.FileName, this._Image))
                    {
                        this.ShowErrorDialog(Properties.Resources.ErrorMessageFailedOutputImage, Properties.Resources.ErrorMessageTitle);
                    }
                }
                catch (Exception ex)
                {
                    Loggg.ExceptionError("Failed output image.", ex);
                    this.ShowErrorDialog(Properties.Resources.ErrorMessageFailedOutputImage, Properties.Resources.ErrorMessageTitle);
                }
            }
        }

        /// <summary>
        /// [Event] Form closed
        /// </summary>
        private void DisplayImageForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Only the Mat is released here. The next request for the form gets a new instance,
            // because this one is now disposed.
            this._Image?.Dispose();
        }

        /// <summary>
        /// デザイナー サポートに必要なメソッド
        /// </summary>
        private void InitializeComponent()
        {
            this.lblImageFileName = new Label();
            this.txtImageFileName = new TextBox();
            this.btnOpen = new Button();
            this.btnSave = new Button();
            this.picImage = new PictureBox();
            this.lblFocusValue = new Label();
            this.lblBrightnessValue = new Label();
            this.lblCalibrationSize = new Label();
            ((System.ComponentModel.ISupportInitialize)(this.picImage)).BeginInit();
            this.SuspendLayout();
            // 
            // lblImageFileName / txtImageFileName
            // 
            this.lblImageFileName.AutoSize = true;
            this.lblImageFileName.Location = new System.Drawing.Point(12, 15);
            this.lblImageFileName.Text = Properties.Resources.LabelImageFileName;
            this.txtImageFileName.Location = new System.Drawing.Point(90, 12);
            this.txtImageFileName.Name = "txtImageFileName";
            this.txtImageFileName.ReadOnly = true;
            this.txtImageFileName.Size = new System.Drawing.Size(400, 20);
            // 
            // btnOpen
            // 
            this.btnOpen.Location = new System.Drawing.Point(500, 10);
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.Size = new System.Drawing.Size(80, 25);
            this.btnOpen.Text = "Open";
            this.btnOpen.UseVisualStyleBackColor = true;
            this.btnOpen.Click += new EventHandler(this.btnOpen_Click);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(590, 10);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(80, 25);
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            // 
            // picImage
            // 
            this.picImage.BorderStyle = BorderStyle.FixedSingle;
            this.picImage.Location = new System.Drawing.Point(12, 45);
            this.picImage.Name = "picImage";
            this.picImage.Size = new System.Drawing.Size(658, 480);
            this.picImage.SizeMode = PictureBoxSizeMode.Zoom;
            // 
            // lblFocusValue / lblBrightnessValue / lblCalibrationSize
            // 
            this.lblFocusValue.AutoSize = true;
            this.lblFocusValue.Location = new System.Drawing.Point(12, 535);
            this.lblFocusValue.Name = "lblFocusValue";
            this.lblFocusValue.Text = Properties.Resources.LabelFocusValue;
            this.lblBrightnessValue.AutoSize = true;
            this.lblBrightnessValue.Location = new System.Drawing.Point(200, 535);
            this.lblBrightnessValue.Name = "lblBrightnessValue";
            this.lblBrightnessValue.Text = Properties.Resources.LabelBrightnessValue;
            this.lblCalibrationSize.AutoSize = true;
            this.lblCalibrationSize.Location = new System.Drawing.Point(390, 535);
            this.lblCalibrationSize.Name = "lblCalibrationSize";
            this.lblCalibrationSize.Text = Properties.Resources.LabelCalibrationSize;
            // 
            // DisplayImageForm
            // 
            this.ClientSize = new System.Drawing.Size(684, 562);
            this.Controls.AddRange(new Control[] { this.lblImageFileName, this.txtImageFileName, this.btnOpen, this.btnSave, this.picImage,
                this.lblFocusValue, this.lblBrightnessValue, this.lblCalibrationSize });
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "DisplayImageForm";
            this.Text = Properties.Resources.IconMenuDisplayImage;
            this.FormClosed += new FormClosedEventHandler(this.DisplayImageForm_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.picImage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
