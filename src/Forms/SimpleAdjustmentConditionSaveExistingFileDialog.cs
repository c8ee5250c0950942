/*
 * A three-way choice shown for an existing condition file name: overwrite it, save under a new
 * name, or do not save. Each button carries a DialogResult, so when the dialog is shown with
 * ShowDialog, a click sets that result and closes the dialog: OK means overwrite, Abort means save
 * as new, and Cancel means do not save. The dialog is built in the constructor, with no designer
 * method.
 */
using System.Drawing;
using System.Windows.Forms;

namespace OBSCURAS.Forms
{
    /// <summary>
    /// 既存の設定への上書き保存か、別名保存かを選ぶダイアログ
    /// OK : 上書き保存、Abort : 別名で保存、Cancel : 保存しない
    /// </summary>
    public class SimpleAdjustmentConditionSaveExistingFileDialog : BaseForm
    {
        private Label lblMessage;
        private Button btnOverwrite;
        private Button btnSaveAs;
        private Button btnCancel;

        public SimpleAdjustmentConditionSaveExistingFileDialog(string existingFileName)
        {
            // The file name goes on the first line, with the overwrite message below it.
            this.lblMessage = new Label() { Text = existingFileName + "\n" + Properties.Resources.MessageOverwrittenConditionFile, Location = new Point(12, 12), Size = new Size(330, 40) };
            this.btnOverwrite = new Button() { Text = "Overwrite", DialogResult = DialogResult.OK, Location = new Point(12, 62), Size = new Size(100, 25) };
            this.btnSaveAs = new Button() { Text = "Save as new", DialogResult = DialogResult.Abort, Location = new Point(127, 62), Size = new Size(100, 25) };
            this.btnCancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(242, 62), Size = new Size(100, 25) };

            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.btnOverwrite);
            this.Controls.Add(this.btnSaveAs);
            this.Controls.Add(this.btnCancel);
            // Escape triggers Cancel. Closing a modal dialog from its title bar also yields
            // Cancel, so both count as "do not save".
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(354, 99);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = Properties.Resources.ConfirmMessageTitle;
        }
    }
}
