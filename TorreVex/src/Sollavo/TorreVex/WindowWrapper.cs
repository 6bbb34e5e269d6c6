/*
 * Wraps a raw window handle as an IWin32Window so it can be passed where Windows Forms expects
 * one. FromCurrentProcess builds the wrapper from the current process's main window and returns
 * null if that lookup throws.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Sollavo.TorreVex
{
    public class WindowWrapper : IWin32Window
    {
        private IntPtr _hwnd;

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
        public static WindowWrapper FromCurrentProcess
        {
            get
            {
                try
                {
                    using (Process process = Process.GetCurrentProcess())
                    {
                        // The Process is disposed after this line, but the handle value is copied
                        // into the wrapper. It can be IntPtr.Zero when the process has no main
                        // window.
                        return new WindowWrapper(process.MainWindowHandle);
                    }
                }
                catch (Exception)
                {
                    // Ignore it. Not a critical error.
                    return null;
                }
            }
        }
    }
}
