/*
 * A fixed dialog that asks for proxy credentials. User name and domain are prefilled from the
 * IProxyHelper and the password starts empty. OK and Enter give DialogResult.OK, while Cancel and
 * Escape give DialogResult.Cancel. The three properties return whatever is in the boxes, so they
 * mean something only after OK.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Sollavo.TorreVex
{
    /// <summary>
    /// Asks for the user name, password and domain that the proxy wants, starting from the
    /// helper's user and domain. OK returns them; Cancel returns DialogResult.Cancel.
    /// </summary>
    public class ProxyCredentials : Form
    {
        private readonly TextBox m_userName;
        private readonly TextBox m_password;
        private readonly TextBox m_domain;

        public ProxyCredentials(Form owner, IProxyHelper helper)
        {
            Text = "Proxy Authentication Required";
            ClientSize = new Size(300, 140);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            StartPosition = owner == null ? FormStartPosition.CenterScreen : FormStartPosition.Manual;
            // Centres the dialog on its owner. For example, an owner at Left 100 and Width 800 and
            // a dialog 300 wide give Left 100 + 250 = 350.
            if (owner != null) Location = new Point(owner.Left + (owner.Width - Width) / 2, owner.Top + (owner.Height - Height) / 2);

            m_userName = addField("txtUserName", "User name:", 10, helper.ProxyUser);
            // A null value leaves the box empty; the password is never prefilled from the helper.
            m_password = addField("txtPassword", "Password:", 40, null);
            m_password.UseSystemPasswordChar = true;
            m_domain = addField("txtDomain", "Domain:", 70, helper.ProxyDomain);

            Button ok = new Button { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(130, 105) };
            Button cancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(212, 105) };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string UserName
        {
            get { return m_userName.Text; }
        }

        public string Password
        {
            get { return m_password.Text; }
        }

        public string Domain
        {
            get { return m_domain.Text; }
        }

        /// <summary>
        /// Fields sit 30 pixels apart at tops 10, 40 and 70. Each label sits 3 pixels lower than
        /// its box so the texts line up.
        /// </summary>
        private TextBox addField(string name, string label, int top, string value)
        {
            Controls.Add(new Label { Text = label, Location = new Point(10, top + 3), AutoSize = true });
            TextBox box = new TextBox { Name = name, Text = value, Location = new Point(90, top), Width = 200 };
            Controls.Add(box);
            return box;
        }
    }
}
