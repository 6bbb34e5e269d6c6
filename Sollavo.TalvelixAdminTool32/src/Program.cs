/*
 * Sets up the unhandled-error handlers, turns on visual styles, then runs MainForm until that
 * window closes.
 */
using System;
using System.Windows.Forms;
using Sollavo.TorreVex.ErrorHandler;

namespace Sollavo.TalvelixAdminTool32
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            UnhandledErrorHandler.SetupUnhandledErrorHandlers();
            // Must run before any control is created.
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
