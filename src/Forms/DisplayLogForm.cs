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

        private TextBox txtLog;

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

            // キャレットを最新のログ（末尾）に置く
            this.txtLog.Text = log;
            this.txtLog.SelectionStart = log.Length;
        }

        /// <summary>
        /// デザイナー サポートに必要なメソッド
        /// </summary>
        private void InitializeComponent()
        {
            this.txtLog = new TextBox();
            this.SuspendLayout();
            // 
            // txtLog
            // 
            this.txtLog.Dock = DockStyle.Fill;
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = ScrollBars.Both;
            this.txtLog.WordWrap = false;
            // 
            // DisplayLogForm
            // 
            this.ClientSize = new System.Drawing.Size(800, 500);
            this.Controls.Add(this.txtLog);
            this.Name = "DisplayLogForm";
            this.Text = Properties.Resources.IconMenuDisplayLog;
            this.Load += new EventHandler(this.DisplayLogForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
