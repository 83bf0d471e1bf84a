/*
 * Shows a non-modal, self-closing MessageForm toast, after 1500 ms by default; form holds only the
 * latest one.
 */
using System.Windows.Forms;

namespace ELLEDEX.UI.Commons
{
    public static class MMMessageBox
    {
        private static MessageForm form;
        public static void Show(string message)
        {
            Show(message, 1500);
        }
        public static void Show(string message, int time)
        {
            form = new MessageForm(message, time);
            form.Show();
        }
    }
}
