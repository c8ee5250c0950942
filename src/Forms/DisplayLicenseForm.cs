/*
 * Shows the license text read-only in a single docked text box. The text is chosen once, in the
 * constructor: Japanese when the current UI language's two-letter code is "ja", English otherwise.
 * There is one cached instance, built again once the previous one has been disposed.
 */
using System.Globalization;
using System.Windows.Forms;

namespace OBSCURAS.Forms
{
    /// <summary>
    /// ライセンス表示フォーム
    /// </summary>
    public class DisplayLicenseForm : BaseForm
    {
        // インスタンス
        private static DisplayLicenseForm _DisplayLicenseForm = null;

        private TextBox txtLicense;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private DisplayLicenseForm()
        {
            this.InitializeComponent();
            // 日本語環境では日本語のライセンス文を表示
            this.txtLicense.Text = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja"
                ? Properties.Resources.LICENSE_ja : Properties.Resources.LICENSE_en;
        }

        /// <summary>
        /// ライセンス表示画面のインスタンスを返す
        /// </summary>
        internal static DisplayLicenseForm GetDisplayLicenseFormInstance()
        {
            // A closed form is disposed, so the next request builds a new one. That new form picks
            // the language again from the UI culture current at that moment.
            if (_DisplayLicenseForm == null || _DisplayLicenseForm.IsDisposed)
            {
                _DisplayLicenseForm = new DisplayLicenseForm();
            }
            return _DisplayLicenseForm;
        }

        /// <summary>
        /// 画面インスタンスを解放する
        /// </summary>
        public static void ReleaseFormInstance()
        {
            BaseForm.ReleaseFormInstance(_DisplayLicenseForm);
        }

        /// <summary>
        /// デザイナー サポートに必要なメソッド
        /// </summary>
        private void InitializeComponent()
        {
            this.txtLicense = new TextBox();
            this.SuspendLayout();
            // 
            // txtLicense
            // 
            this.txtLicense.Dock = DockStyle.Fill;
            this.txtLicense.Multiline = true;
            this.txtLicense.Name = "txtLicense";
            this.txtLicense.ReadOnly = true;
            this.txtLicense.ScrollBars = ScrollBars.Vertical;
            // 
            // DisplayLicenseForm
            // 
            this.ClientSize = new System.Drawing.Size(600, 400);
            this.Controls.Add(this.txtLicense);
            this.Name = "DisplayLicenseForm";
            this.Text = "License";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
