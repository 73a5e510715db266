/*
 * Runs the Accounts dialog, which lists the email of every non-null account in Background.ac and
 * lets the user add, modify or delete one. do_init fills the drop-down from that shared list. When
 * the list is empty, do_init opens the add-account dialog at once, raises Background's activate
 * flag and sets close_soon, so the always-enabled timer closes the form on a later tick. Adding
 * and modifying go through the addaccount dialog. Deleting calls Background.ac.finddel and then
 * do_init again, and Done writes the list with Background.ac.save.
 */
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace zalrador
{
    public partial class settings : Form
    {

        /// <summary>
        /// do_init runs inside the constructor, so it only marks the form here, and timer_Tick
        /// performs the close once the form is running.
        /// </summary>
        bool close_soon = false;
        public settings()
        {
            InitializeComponent();
            do_init();
            
        }
        Accounts acnts;
        void do_init()
        {
            stat.imsg("stepa0");
            acnts = Background.ac;
            stat.imsg("stepa1");
            if (acnts == null)
                stat.imsg("Accounts is null, that's impossible");
            stat.imsg("stepa2");
            if (acnts.all == null)
                stat.imsg("Accounts.all is null, that's impossible");
            // With no accounts the drop-down is never filled, because close_soon is always true by
            // the check below. This return also skips SelectedIndex = 0, which needs at least one
            // item.
            if (acnts.all.Count() == 0)
            {
                stat.imsg("no accounts will need activate");
                account_add_Click(null, null);
                close_soon = true;
                stat.imsg("stepa0xxx");
                Background.set_need_activate();
                stat.imsg("no accounts will need activate2");
                if (close_soon)
                    return;
            }
            stat.imsg("email.items.clear");
            email.Items.Clear();
            stat.imsg("get primary");
            stat.imsg("step2");
            // Null entries are skipped, so the drop-down can hold fewer items than acnts.all, and
            // index 0 picks the first listed email.
            foreach (Account a in acnts.all)
            {
                if (a != null)
                    email.Items.Add(a.email);
            }
            stat.imsg("step3");
            email.SelectedIndex = 0;
        }



        void do_save()
        {

        }
        private void Apply_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.OK;
            this.Close();
        }

        private void server_TextChanged(object sender, System.EventArgs e)
        {

        }

        private void groupBox1_Enter(object sender, System.EventArgs e)
        {

        }




        private void crash_Click(object sender, System.EventArgs e)
        {
            StringBuilder sb = null;
            sb.Append("Testing crash");
        }

        private void user_TextChanged(object sender, System.EventArgs e)
        {

        }

        private void email_Leave(object sender, System.EventArgs e)
        {
      

        }

        private void email_TextChanged(object sender, System.EventArgs e)
        {

        }

        private void settings_Load(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Also called from do_init with null arguments. On OK, the new account's email, read
        /// through a.ac, is appended and selected.
        /// </summary>
        private void account_add_Click(object sender, System.EventArgs e)
        {
            addaccount a = new addaccount();

            if (a.ShowDialog() == DialogResult.OK )
            {
                string s = a.ac.email;
                email.Items.Add(s);
                email.SelectedItem = s;     // go to the end  of list, as we add it there         
            }
            a.Dispose();
        }

        private void email_Leave_1(object sender, System.EventArgs e)
        {

        }

        private void activate_code_TextChanged(object sender, System.EventArgs e)
        {

        }

        private void email_SelectedIndexChanged(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Opens addaccount on the account whose email is selected. When none matches and no
        /// accounts exist, it starts from stat.current_identity instead, and in any other case the
        /// dialog opens without init.
        /// </summary>
        private void acount_modify_Click(object sender, System.EventArgs e)
        {
            addaccount a = new addaccount();
            stat.imsg("account modify: Selected item {0}", email.SelectedItem.ToString());
            Account myAc =  Background.ac.find(email.SelectedItem.ToString());
            if (myAc != null)
                a.init(myAc);
            else if ( Background.ac.all.Count() == 0)
            {
                a.init( stat.current_identity);
            }
            a.ShowDialog();
            a.Dispose();
        }

        /// <summary>
        /// Refuses only when exactly one account remains. Otherwise finddel removes the selected
        /// email, and do_init rebuilds the drop-down and selects its first entry.
        /// </summary>
        private void account_delete_Click(object sender, System.EventArgs e)
        {
            if ( Background.ac.all.Count() == 1)
            {
                MessageBox.Show("Sorry you cannot delete the only account");
                return;
            }
            Background.ac.finddel(email.SelectedItem.ToString());
            do_init();
        }

        private void richTextBox1_TextChanged(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Fires while the form is open and closes it once do_init has set close_soon.
        /// </summary>
        private void timer_Tick(object sender, System.EventArgs e)
        {
            if (close_soon)
                this.Close();
        }

        /// <summary>
        /// Done also carries DialogResult OK, so the form closes after this save. Cancel skips the
        /// save, but deletions already made through finddel stay in Background.ac.
        /// </summary>
        private void Done_Click(object sender, System.EventArgs e)
        {
            Background.ac.save();
        }

        private void isactivated_Click(object sender, System.EventArgs e)
        {

        }
    }
}
