using System;
using System.Threading;
using System.Windows.Forms;

namespace Sollavo.TorreVex.ErrorHandler
{
    public static class UnhandledErrorHandler
    {
        /// <summary>
        /// Call this once, before any window is created, because SetUnhandledExceptionMode throws
        /// after that. Each extra call adds the handlers again.
        /// </summary>
        public static void SetupUnhandledErrorHandlers()
        {
            // Add the event handler for handling UI thread exceptions to the event.
            Application.ThreadException += new ThreadExceptionEventHandler(ThreadExceptionFunction);
            // Set the unhandled exception mode to force all Windows Forms errors to go through
            // our handler.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            // Add the event handler for handling non-UI thread exceptions to the event. 
            AppDomain.CurrentDomain.UnhandledException +=
                new UnhandledExceptionEventHandler(UnhandledExceptionFunction);
        }

        private static void ThreadExceptionFunction(object sender, ThreadExceptionEventArgs e)
        {
            HandleException(e.Exception, "Unhandled Thread Exception");
        }

        private static void UnhandledExceptionFunction(object sender, UnhandledExceptionEventArgs args)
        {
            // ExceptionObject may be something other than an Exception, in which case the cast
            // gives null.
            HandleException(args.ExceptionObject as Exception, "Unhandled Thread Exception");
        }

        private static void HandleException(Exception e, string logText)
        {
            Exception exc = e;
            bool showError = true;
            // A null exception is replaced so the logger and the dialog always receive an object.
            if (exc == null)
            {
                exc = new Exception("Unknown Unhandled Exception occurred!");
            }
            try
            {
                // If reporting the error itself fails, the application is closed rather than
                // risking another unhandled error from within this handler.
                ErrorHandler.HandleException(exc, showError, logText);
            }
            catch
            {
                Application.Exit();
            }
        }
    }
}
