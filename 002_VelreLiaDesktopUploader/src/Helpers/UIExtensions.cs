/*
 * Runs an action on a Windows Forms control's owning thread, blocking on Invoke when called from
 * another thread and calling it directly otherwise.
 */
using System;
using System.Windows.Forms;

namespace VelreLia.Desktop.Uploader.Helpers
{
    public static class UIExtensions
    {
        public static void UpdateControl(this Control control, Action<Control> action)
        {
            if (control.InvokeRequired)
            {
                control.Invoke((MethodInvoker)(() =>
                {
                    action.Invoke(control);
                }));
            }
            else
            {
                action.Invoke(control);
            }
        }
    }
}
