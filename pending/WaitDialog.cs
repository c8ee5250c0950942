// Placeholder for the wait dialog of issue 7; dropped at merge. It runs the action at once, for the tests.
using System.Windows.Forms;

namespace OBSCURAS.Common.DialogFormAction
{
    public class WaitDialog : Form
    {
        private IBackgroundAction _action;

        public WaitDialog(IBackgroundAction action, string message)
        {
            _action = action;
        }

        public new DialogResult ShowDialog(IWin32Window owner)
        {
            _action.ExeAction();
            return DialogResult.OK;
        }
    }
}
