using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Sollavo.Tests
{
    /// <summary>
    /// Answers a modal dialog that the code under test shows: once a form of type T is open,
    /// answer runs on its thread, as a person's clicks would.
    /// </summary>
    public static class Dialogs
    {
        public static void AnswerWhenShown<T>(Action<T> answer, Func<T, bool> which = null) where T : Form
        {
            new Thread(() =>
            {
                T dialog = null;
                while (dialog == null)
                {
                    Thread.Sleep(100);
                    dialog = Application.OpenForms.OfType<T>().FirstOrDefault(form => form.IsHandleCreated && (which == null || which(form)));
                }
                dialog.BeginInvoke((MethodInvoker)(() => answer(dialog)));
            }) { IsBackground = true }.Start();
        }
    }
}
