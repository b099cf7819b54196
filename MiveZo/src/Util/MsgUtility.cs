/*
 * Shows an exception's message in an error box, with only an OK button, under the app title.
 */
using System;
using System.Windows.Forms;

namespace MiveZo.Util
{
    internal class MsgUtility
    {
        public static void ShowError(Exception ex)
        {
            MessageBox.Show(ex.Message, SystemMsg.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
