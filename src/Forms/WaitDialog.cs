/*
 * Shows a small busy window with an animated image and a message while an IBackgroundAction runs
 * off the UI thread, then closes itself. The action starts only when the form is first shown.
 * ShowDialog therefore returns after the action has ended.
 */
using OBSCURAS.Common;
using OBSCURAS.Log;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace OBSCURAS.Forms
{
    /// <summary>
    /// 処理中の待機画面
    /// ShowDialog の間、IBackgroundAction を UI スレッド以外で実行し、終わると閉じる
    /// </summary>
    public class WaitDialog : BaseForm
    {
        private IBackgroundAction _Action;
        private PictureBox pbxLoader;
        private Label lblMessage;

        /// <param name="action">実行する処理</param>
        /// <param name="message">表示する文言(MessageBoxLoading / MessageBoxSearching)</param>
        public WaitDialog(IBackgroundAction action, string message)
        {
            this._Action = action;

            this.pbxLoader = new PictureBox() { Image = Properties.Resources.ajax_loader, SizeMode = PictureBoxSizeMode.CenterImage, Location = new Point(12, 12), Size = new Size(40, 40) };
            this.lblMessage = new Label() { Text = message, TextAlign = ContentAlignment.MiddleLeft, Location = new Point(60, 12), Size = new Size(200, 40) };
            this.Controls.Add(this.pbxLoader);
            this.Controls.Add(this.lblMessage);
            this.ClientSize = new Size(272, 64);
            // Without a control box the user cannot close the window, so only the Shown handler
            // ends it.
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = message;
            this.Shown += new EventHandler(this.WaitDialog_Shown);
        }

        private async void WaitDialog_Shown(object sender, EventArgs e)
        {
            try
            {
                // The await resumes on the UI thread, so setting DialogResult and calling Close
                // below run on the thread that owns the form.
                await Task.Run(() => this._Action.ExeAction());
            }
            catch (Exception ex)
            {
                Loggg.ExceptionError("[WaitDialog] Background action failed.", ex);
            }
            // OK is set whether the action succeeded or threw, so a failure shows up only in the
            // log.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
