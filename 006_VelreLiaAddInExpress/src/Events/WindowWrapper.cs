/*
 * Wraps a raw window handle as an IWin32Window, for use as a WinForms dialog owner.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;

namespace VelreLia.AddIn.Express.Events
{
    public class WindowWrapper : IWin32Window
    {
        public WindowWrapper(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }
    }
}
