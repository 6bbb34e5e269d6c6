/*
 * Decides once per process, in the static constructor, whether the current process name contains
 * "devenv". It exposes that fixed result to derived controls through IsDesignMode.
 */
using System;
using System.Diagnostics;
using System.Drawing;

namespace Sollavo.TorreVex.Controls
{
    public class BaseDesignModeUserControl : System.Windows.Forms.UserControl
    {
        private static readonly bool isDesignMode;

        static BaseDesignModeUserControl() {
            isDesignMode = !(Process.GetCurrentProcess().ProcessName.IndexOf("devenv") == -1);
        }

        protected bool IsDesignMode
        {
            [DebuggerStepThrough]
            get { return isDesignMode; }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // BaseDesignModeUserControl
            this.ForeColor = System.Drawing.Color.FromArgb(50, 54, 59);
            this.Name = "BaseDesignModeUserControl";
            this.ResumeLayout(false);
        }
    }
}
