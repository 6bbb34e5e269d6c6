/*
 * A fixed-size dialog that shows an exception's message in a top label and its full ToString()
 * text, with stack trace, in a scrollable read-only box, with an OK button that Enter also
 * triggers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sollavo.TorreVex.ErrorHandler
{
    /// <summary>
    /// Shows an error's message and, below it, its details; OK closes it.
    /// </summary>
    public class ErrorHandlerForm : Form
    {
        public ErrorHandlerForm(Exception exception)
        {
            Text = "Error";
            ClientSize = new Size(480, 300);
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;

            Label message = new Label { Name = "lblMessage", Text = exception.Message, Dock = DockStyle.Top, Height = 48, Padding = new Padding(8) };
            TextBox details = new TextBox { Name = "txtDetails", Text = exception.ToString(), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };
            Button ok = new Button { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            // The Fill box is added first so that the label and button, added after it, claim
            // their top and bottom edges first, and the box fills what is left.
            Controls.Add(details);
            Controls.Add(message);
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
