/*
 * Logs an exception and, on request, shows it in a modal error form. The two-argument overload
 * passes the log text "Error" to the three-argument one, which logs that text and then the
 * exception, swallows any logging failure, and only then may show the dialog.
 */
using System;
using System.Windows.Forms;

namespace Sollavo.TorreVex.ErrorHandler
{
    /// <summary>
    /// ErrorHandler
    /// </summary>
    public class ErrorHandler
    {
        #region Constructor

        /// <summary>
        /// ErrorHandler
        /// </summary>
        public ErrorHandler()
        {
        }

        #endregion

        #region Public functions

        /// <summary>
        /// HandleException
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="showError"></param>
        public static void HandleException(Exception exception, bool showError)
        {
            HandleException(exception, showError, "Error");
        }

        /// <summary>
        /// HandleException
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="showError"></param>
        /// <param name="logText"></param>
        public static void HandleException(Exception exception, bool showError, string logText)
        {
            // Logging failures are swallowed so a broken logger cannot block the dialog or throw
            // from inside the handler.
            try
            {
                LoggingHelper.LogMessage(NSpring.Logging.Level.Exception, logText);
                LoggingHelper.LogError(exception);
            }
            catch (Exception)
            {
                // ignore exceptions while logging
            }

            // When showError is false, the exception is only logged.
            if (showError)
            {
                ShowExceptionDialog(exception);
            }
        }

        #endregion

        #region Private functions

        /// <summary>
        /// ShowExceptionDialog
        /// </summary>
        /// <param name="e"></param>
        private static void ShowExceptionDialog(Exception e)
        {
            ErrorHandlerForm frm = new ErrorHandlerForm(e);
            try
            {
                frm.ShowDialog();
            }
            finally
            {
                // Disposed in finally, so the form is released even if ShowDialog throws.
                frm.Dispose();
            }
        }

        #endregion
    }
}
