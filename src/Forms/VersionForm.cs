/*
 * Shows version details in a read-only two-column grid, with a button that opens the license
 * window. The form is kept as one shared instance. GetVersionFormInstance creates it on first use
 * or after it was closed, and ReleaseFormInstance hands it to the base class for release.
 */
using OBSCURAS.Controllers;
using System;
using System.Windows.Forms;

namespace OBSCURAS.Forms
{
    /// <summary>
    /// バージョン情報表示フォーム
    /// </summary>
    public class VersionForm : BaseForm
    {
        // インスタンス
        private static VersionForm _VersionForm = null;

        private DataGridView dgvVersion;
        private Button btnLicense;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private VersionForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// バージョン情報表示画面のインスタンスを返す
        /// </summary>
        internal static VersionForm GetVersionFormInstance()
        {
            // A closed form is disposed, so IsDisposed makes the next request build a fresh form
            // instead of returning the unusable one.
            if (_VersionForm == null || _VersionForm.IsDisposed)
            {
                _VersionForm = new VersionForm();
            }
            return _VersionForm;
        }

        /// <summary>
        /// 画面インスタンスを解放する
        /// </summary>
        public static void ReleaseFormInstance()
        {
            BaseForm.ReleaseFormInstance(_VersionForm);
        }

        /// <summary>
        /// [Event] Form Loaded
        /// </summary>
        private void VersionForm_Load(object sender, EventArgs e)
        {
            new VersionController().AddVersionInfoValues(this.dgvVersion);
        }

        /// <summary>
        /// ライセンスボタン
        /// </summary>
        private void btnLicense_Click(object sender, EventArgs e)
        {
            var form = DisplayLicenseForm.GetDisplayLicenseFormInstance();
            form.Show();
            // Activate brings the license window to the front when it was already open behind
            // other windows.
            form.Activate();
        }

        /// <summary>
        /// デザイナー サポートに必要なメソッド
        /// </summary>
        private void InitializeComponent()
        {
            this.dgvVersion = new DataGridView();
            this.btnLicense = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgvVersion)).BeginInit();
            this.SuspendLayout();
            // 
            // dgvVersion
            // 
            this.dgvVersion.AllowUserToAddRows = false;
            this.dgvVersion.AllowUserToDeleteRows = false;
            this.dgvVersion.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvVersion.ColumnCount = 2;
            this.dgvVersion.ColumnHeadersVisible = false;
            this.dgvVersion.Location = new System.Drawing.Point(12, 12);
            this.dgvVersion.Name = "dgvVersion";
            this.dgvVersion.ReadOnly = true;
            this.dgvVersion.RowHeadersVisible = false;
            this.dgvVersion.Size = new System.Drawing.Size(360, 110);
            // 
            // btnLicense
            // 
            this.btnLicense.Location = new System.Drawing.Point(272, 130);
            this.btnLicense.Name = "btnLicense";
            this.btnLicense.Size = new System.Drawing.Size(100, 25);
            this.btnLicense.Text = "License";
            this.btnLicense.UseVisualStyleBackColor = true;
            this.btnLicense.Click += new EventHandler(this.btnLicense_Click);
            // 
            // VersionForm
            // 
            this.ClientSize = new System.Drawing.Size(384, 167);
            this.Controls.Add(this.dgvVersion);
            this.Controls.Add(this.btnLicense);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "VersionForm";
            this.Text = Properties.Resources.IconMenuVersion;
            this.Load += new EventHandler(this.VersionForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgvVersion)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
