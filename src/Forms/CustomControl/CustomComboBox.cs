/*
 * ComboBox subclass with an empty constructor that adds no behaviour of its own.
 */
using System.Windows.Forms;

namespace OBSCURAS.Forms.CustomControl
{
    /// <summary>
    /// 画面共通のコンボボックス
    /// </summary>
    public class CustomComboBox : ComboBox
    {
        public CustomComboBox()
        {
        }
    }
}
