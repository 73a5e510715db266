using System;
using System.Windows.Forms;

namespace zalrador
{
    /// <summary>
    /// Adds a new account or edits the connection fields of the one given to init.
    /// </summary>
    public partial class addaccount : Form
    {
        public Account ac;

        public addaccount()
        {
            InitializeComponent();
            show_fields(new Account(""));   // a new account starts with Account's default ports and security
        }

        /// <summary>
        /// Fills the fields from a and edits that object on OK; a null a leaves a new account.
        /// </summary>
        public void init(Account a)
        {
            ac = a;
            if (a != null)
                show_fields(a);
        }

        void show_fields(Account a)
        {
            email.Text = a.email ?? "";
            fullname.Text = a.fullname ?? "";
            user.Text = a.user ?? "";
            pass.Text = a.pass ?? "";
            imap_server.Text = a.imap_server ?? "";
            imap_port.Text = a.imap_port ?? "";
            set_security(imap_ssl, a.imap_ssl);
            smtp_server.Text = a.smtp_server ?? "";
            smtp_port.Text = a.smtp_port ?? "";
            set_security(smtp_ssl, a.smtp_ssl);
            smtp_user.Text = a.x_smtp_user ?? "";
            smtp_pass.Text = a.x_smtp_pass ?? "";
        }

        static void set_security(ComboBox c, string v)
        {
            int i = c.Items.IndexOf(v ?? "");
            c.SelectedIndex = (i < 0) ? 0 : i;
        }

        private void ok_Click(object sender, EventArgs e)
        {
            string mail = email.Text.Trim();
            if (mail.Length == 0)
            {
                MessageBox.Show("Please enter the email address of the account.", "Account");
                return;
            }
            // A changed address must not take over another account's entry.
            Account other = Background.ac.find(mail);
            if (ac != null && ac.email != mail && other != null && other != ac)
            {
                MessageBox.Show("There is already an account for " + mail + ".", "Account");
                return;
            }
            if (ac == null)
                ac = new Account(mail);
            ac.email = mail;
            ac.fullname = fullname.Text.Trim();
            ac.user = user.Text.Trim();
            ac.pass = pass.Text;
            ac.imap_server = imap_server.Text.Trim();
            ac.imap_port = imap_port.Text.Trim();
            ac.imap_ssl = imap_ssl.SelectedItem.ToString();
            ac.smtp_server = smtp_server.Text.Trim();
            ac.smtp_port = smtp_port.Text.Trim();
            ac.smtp_ssl = smtp_ssl.SelectedItem.ToString();
            ac.x_smtp_user = smtp_user.Text.Trim();
            ac.x_smtp_pass = smtp_pass.Text;
            Background.ac.findset(ac);
            // findset does not copy the SMTP login onto an account that already had this address.
            Account stored = Background.ac.find(mail);
            if (stored != null && stored != ac)
            {
                stored.x_smtp_user = ac.x_smtp_user;
                stored.x_smtp_pass = ac.x_smtp_pass;
                ac = stored;
            }
            stat.imsg("addaccount: account {0} imap {1}:{2} smtp {3}:{4}", ac.email, ac.imap_server,
                ac.imap_port, ac.smtp_server, ac.smtp_port);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void cancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
