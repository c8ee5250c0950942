/*
 * Reads the whole application log file when the window loads and lists it line by line, selecting
 * the last line. A missing file and an empty file both show the same caution message and leave the
 * list empty. There is one cached instance, built again after disposal.
 */
using OBSCURAS.Log;
using System;
using System.IO;
using System.Windows.Forms;

namespace OBSCURAS.Forms
{
    /// <summary>
    /// ログ表示フォーム
    /// </summary>
    public class DisplayLogForm : BaseForm
    {
        // インスタンス
        private static DisplayLogForm _DisplayLogForm = null;

        private ListBox lstLog;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private DisplayLogForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// ログ表示画面のインスタンスを返す
        /// </summary>
        internal static DisplayLogForm GetDisplayLogFormInstance()
        {
            if (_DisplayLogForm == null || _DisplayLogForm.IsDisposed)
            {
                _DisplayLogForm = new DisplayLogForm();
            }
            return _DisplayLogForm;
        }

        /// <summary>
        /// 画面インスタンスを解放する
        /// </summary>
        public static void ReleaseFormInstance()
        {
            BaseForm.ReleaseFormInstance(_DisplayLogForm);
        }

        /// <summary>
        /// [Event] Form Loaded
        /// </summary>
        private void DisplayLogForm_Load(object sender, EventArgs e)
        {
            // Starting from the empty string lets a missing file fall through to the same caution
            // as an empty file.
            string log = string.Empty;
            if (File.Exists(Loggg.LogFilePath))
            {
                // The logger keeps the file open for writing, so it is read with shared access.
                using (var stream = new FileStream(Loggg.LogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(stream))
                {
                    log = reader.ReadToEnd();
                }
            }

            if (string.IsNullOrEmpty(log))
            {
                MessageBox.Show(Properties.Resources.CautionMessageNullLog, Properties.Resources.CautionMessageTitle);
                return;
            }

            // 一行ずつ表示し、最新のログ（末尾）を選択する
            this.lstLog.Items.AddRange(log.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries));
            // The split handles both CRLF and LF line endings, and RemoveEmptyEntries drops blank
            // lines. For example, "a\r\n\r\nb\n" gives two items and selects "b". A log made only
            // of line breaks gives no items, and an index of -1 clears the selection.
            this.lstLog.SelectedIndex = this.lstLog.Items.Count - 1;
        }

        /// <summary>
        /// デザイナー サポートに必要なメソッド
        /// </summary>
        private void InitializeComponent()
        {
            this.lstLog = new ListBox();
            this.SuspendLayout();
            // 
            // lstLog
            // 
            this.lstLog.Dock = DockStyle.Fill;
            this.lstLog.HorizontalScrollbar = true;
            this.lstLog.IntegralHeight = false;
            this.lstLog.Name = "lstLog";
            // 
            // DisplayLogForm
            // 
            this.ClientSize = new System.Drawing.Size(800, 500);
            this.Controls.Add(this.lstLog);
            this.Name = "DisplayLogForm";
            this.Text = Properties.Resources.IconMenuDisplayLog;
            this.Load += new EventHandler(this.DisplayLogForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
