/*
 * Dialog for one folder of one account. The constructor reads the folder's special state from the
 * account into the checkbox. OK writes the checkbox back through special_add or special_del and
 * logs the change. Cancel closes without touching the account.
 */
using System;
using System.Windows.Forms;

namespace zalrador
{
    /// <summary>
    /// Per-folder options of one account; for now whether the folder is shown at the top of the
    /// folder menu.
    /// </summary>
    public partial class Editfolder : Form
    {
        string folder;
        Account ac;

        public Editfolder(string xfolder, Account xac)
        {
            InitializeComponent();
            folder = xfolder;
            ac = xac;
            foldername.Text = folder;
            // With no account there is nothing to read or write, so the checkbox is disabled and
            // OK only closes.
            if (ac != null)
            {
                account.Text = ac.email;
                special.Checked = ac.is_special(folder);
            }
            else
                special.Enabled = false;
        }

        private void ok_Click(object sender, EventArgs e)
        {
            if (ac != null)
            {
                if (special.Checked)
                    ac.special_add(folder);
                else
                    ac.special_del(folder);
                stat.imsg("Editfolder: {0} {1} special {2}", ac.email, folder, special.Checked);
            }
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
