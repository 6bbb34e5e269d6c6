/*
 * A user control that lays out the fields of a support message, fills the sender and mail server
 * from stored preferences, lists log files found under the documents folder, and on Send mails the
 * message, the status text and those files over SMTP to SupportEmailAddress. Edits to the sender
 * and server are echoed through EmailAddressChanged and MailServerTextChanged. A successful send
 * raises MailSent, any failure while sending goes to RaiseError, and a log folder that can't be
 * read goes to LogError. The attachment list is rebuilt whenever either log folder name is set, so
 * a send attaches whatever was found at that moment.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Windows.Forms;
using Mono.Mime;
using Sollavo.TorreVex.DataModel;

namespace Sollavo.TorreVex.Controls
{
    /// <summary>
    /// Composes a support message and mails it, with the status text and the toolkit's log files,
    /// through SMTP on the mail server.
    /// </summary>
    public class SupportEmail : BaseDesignModeUserControl
    {
        public enum EmailReason
        {
            TechnicalProblem,
            DataQuery,
            AccountQuery,
            Other
        }

        public delegate void RaiseErrorEventHandler(Exception ex, bool forceStandardMsgBox);
        public delegate void LogErrorEventHandler(Exception ex);
        public delegate void TextChangedEventHandler(string text);

        public event RaiseErrorEventHandler RaiseError;
        public event LogErrorEventHandler LogError;
        public event TextChangedEventHandler MailServerTextChanged;
        public event EventHandler MailSent;
        public event TextChangedEventHandler EmailAddressChanged;

        private readonly TableLayoutPanel m_layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
        private readonly TextBox m_from = new TextBox { Name = "txtEmailFrom", Dock = DockStyle.Fill };
        private readonly TextBox m_mailServer = new TextBox { Name = "txtEmailMailServer", Dock = DockStyle.Fill };
        private readonly Label m_reasonLabel = new Label { Text = "Reason:", AutoSize = true };
        private readonly ComboBox m_reason = new ComboBox { Name = "cboEmailReason", DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
        private readonly TextBox m_message = new TextBox { Name = "txtEmailMessage", Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        private readonly TextBox m_status = new TextBox { Name = "txtEmailStatus", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        private readonly ListBox m_attachments = new ListBox { Name = "lstEmailAttachments", Dock = DockStyle.Fill };
        private readonly Button m_send = new Button { Name = "btnEmailSend", Text = "Send" };
        private readonly Button m_cancel = new Button { Name = "btnEmailCancel", Text = "Cancel", Visible = false };
        /// <summary>
        /// Relative names, joined to the documents folder in findLogFiles; null or empty means that
        /// folder is skipped.
        /// </summary>
        private string m_logDirectoryName;
        private string m_loaderLogDirectoryName;
        /// <summary>
        /// These start out matching the controls: the cancel button is created hidden and the
        /// reason label visible.
        /// </summary>
        private bool m_showCancelButton;
        private bool m_showReasonLabel = true;

        public SupportEmail()
        {
            // The label column sizes to its widest label and the field column takes all remaining
            // width, so fields stretch with the control.
            m_layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            m_layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            addRow("From:", m_from, SizeType.AutoSize);
            addRow("Mail server:", m_mailServer, SizeType.AutoSize);
            addRow(m_reasonLabel, m_reason, SizeType.AutoSize);
            addRow("Message:", m_message, SizeType.Percent);
            addRow("Status:", m_status, SizeType.Percent);
            addRow("Attachments:", m_attachments, SizeType.Percent);
            FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill, AutoSize = true };
            buttons.Controls.Add(m_cancel);
            buttons.Controls.Add(m_send);
            // An empty label keeps the buttons in the field column. In the right-to-left flow
            // Cancel, added first, sits at the far right with Send to its left.
            addRow(new Label(), buttons, SizeType.AutoSize);
            Controls.Add(m_layout);

            // The items are boxed EmailReason values, which lets Reason cast SelectedItem straight
            // back; with a drop-down list and Other preselected, an item is always selected.
            m_reason.Items.AddRange(Enum.GetValues(typeof(EmailReason)).Cast<object>().ToArray());
            m_reason.SelectedItem = EmailReason.Other;
            Preferences preferences = IsDesignMode ? null : Preferences.getInstance();
            if (preferences != null)
            {
                m_from.Text = preferences.EmailAddress;
                // An empty stored server falls back to the add-in configuration's server.
                m_mailServer.Text = string.IsNullOrEmpty(preferences.MailServer) ? preferences.AddinConfigMailServer : preferences.MailServer;
            }
            // These handlers are attached only after the preference values are loaded, so filling
            // the fields at start-up raises no change events.
            m_from.TextChanged += (sender, e) => EmailAddressChanged?.Invoke(m_from.Text);
            m_mailServer.TextChanged += (sender, e) => MailServerTextChanged?.Invoke(m_mailServer.Text);
            m_send.Click += (sender, e) => send();
            // Cancel only clears the message text; the other fields and the attachment list stay
            // as they are.
            m_cancel.Click += (sender, e) => m_message.Clear();
        }

        public Color AttachmentBoxBackColor
        {
            get { return m_attachments.BackColor; }
            set { m_attachments.BackColor = value; }
        }

        public Color StatusBoxBackColor
        {
            get { return m_status.BackColor; }
            set { m_status.BackColor = value; }
        }

        /// <summary>
        /// The text the message starts with.
        /// </summary>
        public string InitialText
        {
            get { return m_message.Text; }
            set { m_message.Text = value; }
        }

        /// <summary>
        /// A folder under the documents folder whose log files are attached.
        /// </summary>
        public string LogDirectoryName
        {
            get { return m_logDirectoryName; }
            // Setting either name rescans both folders and replaces the whole list.
            set { m_logDirectoryName = value; findLogFiles(); }
        }

        public string LoaderLogDirectoryName
        {
            get { return m_loaderLogDirectoryName; }
            set { m_loaderLogDirectoryName = value; findLogFiles(); }
        }

        public EmailReason Reason
        {
            get { return (EmailReason)m_reason.SelectedItem; }
            set { m_reason.SelectedItem = value; }
        }

        public bool ShowCancelButton
        {
            get { return m_showCancelButton; }
            set { m_cancel.Visible = m_showCancelButton = value; }
        }

        public bool ShowReasonLabel
        {
            get { return m_showReasonLabel; }
            set { m_reasonLabel.Visible = m_showReasonLabel = value; }
        }

        /// <summary>
        /// Shown read-only and sent in the message.
        /// </summary>
        public string Status
        {
            get { return m_status.Text; }
            set { m_status.Text = value; }
        }

        public string SupportEmailAddress { get; set; }

        private void addRow(string label, Control control, SizeType height)
        {
            addRow(new Label { Text = label, AutoSize = true }, control, height);
        }

        private void addRow(Label label, Control control, SizeType height)
        {
            // The new row's index is RowStyles.Count - 1, so rows must be added top to bottom. The
            // 33 matters only for Percent rows: Message, Status and Attachments each get 33 and so
            // share the leftover height equally, while AutoSize rows fit their content.
            m_layout.RowStyles.Add(new RowStyle(height, 33));
            m_layout.Controls.Add(label, 0, m_layout.RowStyles.Count - 1);
            m_layout.Controls.Add(control, 1, m_layout.RowStyles.Count - 1);
        }

        /// <summary>
        /// Lists the log files in the two log folders under the documents folder; a folder that
        /// can't be read is logged and passed over.
        /// </summary>
        private void findLogFiles()
        {
            // Giving both names the same folder lists, and later attaches, its files twice.
            m_attachments.Items.Clear();
            foreach (string folderName in new[] { m_logDirectoryName, m_loaderLogDirectoryName })
            {
                if (string.IsNullOrEmpty(folderName)) continue;
                // For example, "TorreVexLogs" becomes Documents\TorreVexLogs. An absolute name
                // replaces the documents root, because Path.Combine keeps only the rooted second
                // part.
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), folderName);
                try
                {
                    if (!Directory.Exists(folder)) continue;
                    // A match is "log" anywhere in the file name, in any case: "Loader.LOG" and
                    // "debug-log.txt" match, and so does "Login.xml".
                    foreach (string file in Directory.GetFiles(folder).Where(f => Path.GetFileName(f).IndexOf("log", StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        m_attachments.Items.Add(file);
                    }
                }
                catch (Exception ex)
                {
                    // A failure in one folder doesn't stop the other, and files added before the
                    // failure stay listed.
                    LogError?.Invoke(ex);
                }
            }
        }

        private void send()
        {
            // The first blank field, checked in the order sender, server, message, is named. With
            // the server and message both blank, the prompt asks only for the mail server.
            // Whitespace alone counts as blank.
            string missing = string.IsNullOrWhiteSpace(m_from.Text) ? "your e-mail address"
                : string.IsNullOrWhiteSpace(m_mailServer.Text) ? "the mail server"
                : string.IsNullOrWhiteSpace(m_message.Text) ? "a message" : null;
            if (missing != null)
            {
                MessageBox.Show(this, "Please enter " + missing + ".", "Support Email", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            try
            {
                Cursor = Cursors.WaitCursor;
                using (MailMessage mail = new MailMessage(m_from.Text.Trim(), SupportEmailAddress))
                {
                    // The enum's name goes into the subject, e.g. "Support request: DataQuery".
                    mail.Subject = "Support request: " + Reason;
                    // The body is the user's message, a blank line, then the status text.
                    mail.Body = m_message.Text + Environment.NewLine + Environment.NewLine + Status;
                    // A listed file deleted since the scan makes File.Open throw, which ends the
                    // whole send in the catch below with nothing mailed.
                    foreach (string file in m_attachments.Items)
                    {
                        // The logger may still hold the file open.
                        Attachment attachment = new Attachment(File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Path.GetFileName(file));
                        attachment.ContentDisposition.DispositionType = DispositionTypeNames.Attachment;
                        mail.Attachments.Add(attachment);
                    }
                    // "mail.host:587" connects to mail.host on port 587, and "mail.host" uses port
                    // 25. A non-numeric port throws FormatException, which goes to RaiseError like
                    // any other send failure.
                    string[] server = m_mailServer.Text.Trim().Split(':');
                    using (SmtpClient client = new SmtpClient(server[0], server.Length > 1 ? int.Parse(server[1]) : 25))
                    {
                        client.Send(mail);
                    }
                }
                // Reached only once Send has returned without throwing.
                MailSent?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                RaiseError?.Invoke(ex, false);
            }
            finally
            {
                // The wait cursor is set only after validation passes, so an early return needs no
                // reset; this restores it after both success and failure.
                Cursor = Cursors.Default;
            }
        }
    }
}
