// Placeholder (compile-only) for OBSCURAS.Forms.BaseForm of issue 7; dropped at merge.
using System.Windows.Forms;

namespace OBSCURAS.Forms
{
    public class BaseForm : Form
    {
        public DialogResult ShowConfirmDialog(string message, string title)
        {
            return MessageBox.Show(message, title, MessageBoxButtons.YesNo);
        }

        public void ShowErrorDialog(string message, string title)
        {
            MessageBox.Show(message, title);
        }

        public static void ReleaseFormInstance(Form form)
        {
            if (form != null && !form.IsDisposed)
            {
                form.Close();
            }
        }
    }
}
