/*
 * Shows log lines in a list box. Any thread may call addstring, which only queues text under a
 * lock on toadd, while the form's timer drains that queue on the UI thread and selects the newest
 * line.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace zalrador
{
    public partial class logform : Form
    {
        List<String> toadd = new List<String>();

        public logform()
        {
            InitializeComponent();
            stat.set_log (this.addstring);
        }

        private void logtext_TextChanged(object sender, EventArgs e)
        {

        }

        public void addstring(String x)
        {
            lock (toadd) {
                toadd.Add (x);
            }
        }

        private void doadd()
        {
            lock (toadd) {
                foreach (String x in toadd) {
                    loglist.Items.Add (x);
                }
                // This runs on every tick, even when nothing was queued; with an empty list it
                // sets -1, which clears the selection.
                loglist.SelectedIndex = loglist.Items.Count - 1;

                toadd.Clear();
            }
        }

        private void loglist_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            doadd();
        }

        private void logform_Load(object sender, EventArgs e)
        {
        }

        private void logform_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Unless the program is exiting, closing is cancelled and the form is only hidden, so
            // the same instance keeps its lines.
            if (Background.do_exit)
                return;
            e.Cancel = true;
            this.Visible = false;
        }
    }
}
