/*
 * Asks for a name under which to save the simple adjustment settings, and accepts it only when it
 * is not already among the names passed in. The caller shows the dialog modally and reads FileName
 * once the result is OK. Cancel leaves FileName empty.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace OBSCURAS.Forms
{
    /// <summary>
    /// 簡易調整の設定を新しい名前で保存するダイアログ
    /// </summary>
    public class SimpleAdjustmentConditionSaveNewFileDialog : BaseForm
    {
        /// <summary>
        /// The names the entered text is checked against. The caller's list is kept by reference
        /// and is only read here.
        /// </summary>
        private List<string> _FileNames;
        private Label lblMessage;
        private TextBox txtFileName;
        private Button btnOK;
        private Button btnCancel;

        /// <summary>
        /// 入力された設定ファイル名(拡張子なし)
        /// </summary>
        public string FileName { get; private set; } = string.Empty;

        public SimpleAdjustmentConditionSaveNewFileDialog(List<string> fileNames)
        {
            this._FileNames = fileNames;

            this.lblMessage = new Label() { Text = Properties.Resources.MessageSaveNewConditionFile, Location = new Point(12, 12), Size = new Size(300, 20) };
            this.txtFileName = new TextBox() { Location = new Point(12, 40), Size = new Size(300, 20) };
            // OK has no DialogResult of its own, so the form stays open until btnOK_Click sets
            // one. Pressing Enter also triggers it through AcceptButton.
            this.btnOK = new Button() { Text = "OK", Location = new Point(156, 72), Size = new Size(75, 25) };
            this.btnCancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(237, 72), Size = new Size(75, 25) };
            this.btnOK.Click += new EventHandler(this.btnOK_Click);

            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.txtFileName);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(324, 109);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = Properties.Resources.ConfirmMessageTitle;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The comparison uses the trimmed text with case-sensitive string equality, so "abc"
            // and "ABC" count as different names. Blank input becomes an empty string and is
            // accepted unless the list holds one.
            string fileName = this.txtFileName.Text.Trim();
            // A name already in the list (Default, New or a saved file) is refused.
            if (this._FileNames.Contains(fileName))
            {
                this.ShowErrorDialog(Properties.Resources.ErrorMessageFailedDuplicateConditionName, Properties.Resources.ErrorMessageTitle);
                return;
            }
            this.FileName = fileName;
            this.DialogResult = DialogResult.OK;
        }
    }
}
