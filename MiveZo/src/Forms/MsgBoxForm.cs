using System.Windows.Forms;

namespace MiveZo
{
    internal class MsgBoxForm
    {
        /// <summary>
        /// Asks a question that the user answers with OK or Cancel.
        /// </summary>
        public static DialogResult Show(string title, string text)
        {
            return MessageBox.Show(text, title, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
        }
    }
}
