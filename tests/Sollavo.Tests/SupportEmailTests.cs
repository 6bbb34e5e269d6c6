/*
 * Drives the SupportEmail control through its own Send button inside a shown Form, pointed at a
 * local SMTP listener or at a port with no listener. compose seeds a log file in the mail folder
 * and sets the reason, recipient, log folder and status text. It then hosts and shows the control
 * and fills the server, sender and message boxes, found by their control names; send clicks the
 * button. Each test then checks the recorded SMTP transcript, the refusal dialog or the raised
 * error.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sollavo.TorreVex.Controls;
using Xunit;

namespace Sollavo.Tests
{
    public class SupportEmailTests
    {
        /// <summary>
        /// The control as MainForm sets it up, shown in a window, with its boxes filled.
        /// </summary>
        static SupportEmail compose(Form host, string mailServer, string from, string message)
        {
            // This file is what the mail is expected to attach: LogDirectoryName below names the
            // same folder relative to the documents folder.
            Directory.CreateDirectory(Path.Combine(SettingsTests.ToolkitFolder, "Mail"));
            File.WriteAllText(Path.Combine(SettingsTests.ToolkitFolder, "Mail", "ApplicationLog_202650.txt"), "the log");
            SupportEmail control = new SupportEmail { Reason = SupportEmail.EmailReason.Other, SupportEmailAddress = "support@vendor.example" };
            control.LogDirectoryName = Path.Combine("MITEZA Securities Finance Toolkit", "Mail");
            control.Status = "Toolkit Version: 1.0.0";
            host.Controls.Add(control);
            // PerformClick does nothing on a control that cannot be selected, so the host must be
            // visible before send is called.
            host.Show();
            control.Controls.Find("txtEmailMailServer", true)[0].Text = mailServer;
            control.Controls.Find("txtEmailFrom", true)[0].Text = from;
            control.Controls.Find("txtEmailMessage", true)[0].Text = message;
            return control;
        }

        static void send(SupportEmail control)
        {
            ((Button)control.Controls.Find("btnEmailSend", true)[0]).PerformClick();
        }

        [Fact]
        public void MessageIsSentWithStatusAndLogFile()
        {
            using (TestSmtpServer smtp = new TestSmtpServer())
            using (Form host = new Form())
            {
                string changedServer = null;
                bool sent = false;
                // The server box starts empty and is then set to the listener address, so
                // MailServerTextChanged reports that address.
                SupportEmail control = compose(host, "", "ann@fund.example", "The prices are late.");
                control.MailServerTextChanged += text => changedServer = text;
                control.MailSent += (sender, e) => sent = true;
                // Any raised error fails the test.
                control.RaiseError += (ex, standard) => Assert.True(false, ex.ToString());
                control.Controls.Find("txtEmailMailServer", true)[0].Text = smtp.Address;
                send(control);

                Assert.True(sent);
                string mail = smtp.Messages.Single();
                Assert.Contains("RCPT TO:<support@vendor.example>", mail);
                Assert.Contains("MAIL FROM:<ann@fund.example>", mail);
                Assert.Contains("The prices are late.", mail);
                Assert.Contains("Toolkit Version: 1.0.0", mail);
                // The attachment is matched by its header and by its encoded content, both inside
                // the DATA section the listener recorded.
                Assert.Contains("content-disposition: attachment; filename=ApplicationLog_202650.txt", mail);
                Assert.Contains("dGhlIGxvZw==", mail);
                Assert.Equal(smtp.Address, changedServer);
            }
        }

        [Fact]
        public void EmptyMessageOrSenderIsRefused()
        {
            using (TestSmtpServer smtp = new TestSmtpServer())
            using (Form host = new Form())
            {
                // A whitespace-only message counts as empty. AnswerWhenShown closes the first new
                // form other than the host and keeps its caption as the refusal.
                SupportEmail control = compose(host, smtp.Address, "ann@fund.example", " ");
                string refusal = null;
                Dialogs.AnswerWhenShown<Form>(box => { refusal = box.Text; box.Close(); }, box => box != host);
                send(control);
                Assert.Equal("Support Email", refusal);

                control.Controls.Find("txtEmailMessage", true)[0].Text = "Help";
                control.Controls.Find("txtEmailFrom", true)[0].Text = "";
                refusal = null;
                Dialogs.AnswerWhenShown<Form>(box => { refusal = box.Text; box.Close(); }, box => box != host);
                send(control);
                Assert.Equal("Support Email", refusal);
                // Neither refusal may reach the listener.
                Assert.Empty(smtp.Messages);
            }
        }

        [Fact]
        public void RefusedConnectionRaisesTheError()
        {
            using (Form host = new Form())
            {
                // With no listener on the port the connection is refused, and the SmtpException
                // must arrive through RaiseError while MailSent stays silent.
                SupportEmail control = compose(host, "127.0.0.1:" + TestHttpServer.DeadPort(), "ann@fund.example", "Help");
                Exception raised = null;
                control.RaiseError += (ex, standard) => raised = ex;
                control.MailSent += (sender, e) => Assert.True(false, "sent");
                send(control);
                Assert.IsType<System.Net.Mail.SmtpException>(raised);
            }
        }
    }
}
