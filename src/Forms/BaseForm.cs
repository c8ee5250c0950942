using System.Windows.Forms;

namespace OBSCURAS.Forms
{
    /// <summary>
    /// 全画面の基底フォーム
    /// </summary>
    public class BaseForm : Form
    {
        public BaseForm()
        {
            this.Icon = Properties.Resources.OBSCURAS_icon;
        }

        /// <summary>
        /// 確認ダイアログ(はい/いいえ)を表示する
        /// </summary>
        public DialogResult ShowConfirmDialog(string message, string title)
        {
            return MessageBox.Show(message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }

        /// <summary>
        /// エラーダイアログを表示する
        /// </summary>
        public void ShowErrorDialog(string message, string title)
        {
            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// 開いている画面を閉じる
        /// </summary>
        public static void ReleaseFormInstance(Form form)
        {
            // Close raises FormClosed, where the screens clear their own instance.
            if (form != null && !form.IsDisposed)
            {
                form.Close();
            }
        }
    }
}
