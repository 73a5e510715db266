/*
 * Shows the primary account's favourite friends and sends menu commands to the other windows. The
 * constructor loads the Ini settings and accounts, starts Background, and checks for a newer
 * version on a worker thread. A one-second timer links Background to the window. It rebuilds the
 * list when Background.update_gui is set and otherwise just repaints. It also posts the version
 * notice and starts activation when the presence service asks for it. Every exit path goes through
 * do_exit, which saves the window position and the accounts once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace zalrador
{
    /// <summary>
    /// The main window: the primary account's favourites, and the menu that opens the reader, the
    /// composer, the contacts and the setup. It loads the accounts and starts Background.
    /// </summary>
    public partial class mainform : Form
    {
        /// <summary>
        /// Set in the constructor before anything else, so code that runs during startup can
        /// already reach this window.
        /// </summary>
        public static mainform main;
        readmsg reader;
        logform log;
        /// <summary>
        /// Keeps timer_Tick from starting activate again while its dialog loop is open, since modal
        /// dialogs still let the timer fire.
        /// </summary>
        bool activating = false;
        /// <summary>
        /// Written by the version thread and read by timer_Tick; null means no newer version is
        /// known.
        /// </summary>
        string new_version = null;

        public mainform()
        {
            main = this;
            InitializeComponent();
            Ini.load();
            // A stored width above 100 is taken as proof that a position was saved; otherwise the
            // designer's size and location stay.
            if (Ini.main_size.Width > 100)
            {
                Size = Ini.main_size;
                Location = Ini.main_location;
            }
            // Moves the window back to (10,10) when the saved spot lies on no connected screen.
            if (!Background.ThisPointIsOnOneOfTheConnectedScreens(Location))
                Location = new Point(10, 10);
            Background.ac.load();
            Background.start();
            // Runs on a background thread so startup does not wait on the network, and
            // IsBackground lets the process exit while it is still running. Version compares part
            // by part, so "1.2.10" beats "1.2.9". An answer that fails to parse leaves new_version
            // null.
            new Thread(() =>
            {
                string v = Online.get_version().Trim();
                Version mine = new Version(stat.Version()), theirs;
                if (Version.TryParse(v, out theirs) && theirs > mine) new_version = v;
            }) { IsBackground = true }.Start();
        }

        private void mainform_Shown(object sender, EventArgs e)
        {
            // With no accounts, the settings dialog is forced before anything else, and its result
            // is saved.
            if (Background.ac.Count() == 0)
            {
                new settings().ShowDialog(this);
                Background.ac.save();
            }
            if (!Ini.done_invite && Background.primary != null)
            {
                // The flag is saved before Suggest opens, so the invitation appears only once.
                Ini.done_invite = true;
                Ini.save();
                new Suggest().Show();
            }
            refresh();
        }

        void refresh()
        {
            // Cleared before the rebuild, so a change signalled during it sets the flag again and
            // the next tick refreshes once more.
            Background.update_gui = false;
            Account a = Background.primary;
            Text = a == null ? "Favourites" : String.Format("Favourites - {0}", a.email);
            // BeginUpdate/EndUpdate stop a redraw for every added friend.
            favourites.BeginUpdate();
            favourites.Items.Clear();
            foreach (Friend f in Background.get_friends_list())
                if (f.isfavourite()) favourites.Items.Add(f);
            favourites.EndUpdate();
        }

        private void favourites_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            // Index is -1 when the list is empty; the background is still drawn so the area
            // clears.
            if (e.Index < 0) return;
            Friend f = (Friend)favourites.Items[e.Index];
            // Each 36-pixel row holds a 32x32 picture with a 2-pixel margin. The bold name sits at
            // x+38,y+2 and the second line at x+38,y+18.
            Rectangle r = e.Bounds;
            if (f.image != null) e.Graphics.DrawImage(f.image, r.X + 2, r.Y + 2, 32, 32);
            using (Brush b = new SolidBrush(e.ForeColor))
            {
                e.Graphics.DrawString(f.anyname(), stat.bold(e.Font), b, r.X + 38, r.Y + 2);
                e.Graphics.DrawString(f.display(true), e.Font, b, r.X + 38, r.Y + 18);
            }
        }

        Friend selected()
        {
            return favourites.SelectedItem as Friend;
        }

        private void favourites_MouseDown(object sender, MouseEventArgs e)
        {
            // Selects the row under the pointer on any button, so the context menu acts on the row
            // that was clicked. Below the last row the index is negative and the selection is
            // kept.
            int i = favourites.IndexFromPoint(e.Location);
            if (i >= 0) favourites.SelectedIndex = i;
        }

        private void favourites_DoubleClick(object sender, EventArgs e)
        {
            Friend f = selected();
            if (f != null) popup_send_message(f.nameandemail(), null, null, null, "", sendmail.Mode.Normal);
        }

        private void list_add_Click(object sender, EventArgs e)
        {
            Friend f = selected();
            if (f == null) return;
            string name = ask("Add to list", String.Format("Add {0} to the list named:", f.anyname()), "");
            // A cancelled or blank answer changes nothing, and the stored name is trimmed.
            if (name == null || name.Trim().Length == 0) return;
            f.list_add(name.Trim());
            Background.contacts_changed();
        }

        private void list_remove_Click(object sender, EventArgs e)
        {
            Friend f = selected();
            if (f == null) return;
            string name = ask("Remove from list", String.Format("Remove {0} from the list named:", f.anyname()),
                              f.get_lists().FirstOrDefault());
            if (name == null) return;
            f.list_remove(name.Trim());
            Background.contacts_changed();
        }

        /// <summary>
        /// A one-line question; null when cancelled.
        /// </summary>
        public static string ask(string title, string question, string text)
        {
            Form f = new Form();
            f.Text = title;
            f.ClientSize = new Size(360, 90);
            f.FormBorderStyle = FormBorderStyle.FixedDialog;
            Label l = new Label() { Text = question, Location = new Point(8, 8), Size = new Size(344, 20) };
            TextBox t = new TextBox() { Text = text, Location = new Point(8, 30), Size = new Size(344, 20) };
            Button ok = new Button() { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(196, 58) };
            Button cancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(277, 58) };
            f.Controls.AddRange(new Control[] { l, t, ok, cancel });
            f.AcceptButton = ok;
            f.CancelButton = cancel;
            // OK, or Enter through AcceptButton, returns the typed text. Cancel, Escape or closing
            // the window returns null.
            return f.ShowDialog() == DialogResult.OK ? t.Text : null;
        }

        /// <summary>
        /// When the presence service refuses the account: register it, ask for the token that the
        /// service sent, activate and keep the password it gives.
        /// </summary>
        void activate()
        {
            Account a = Background.primary;
            if (a == null) return;
            activating = true;
            Online o = new Online();
            Friends.setup_online(o, a);
            string result, ptoken;
            o.do_register(out result);
            string question = String.Format("A token was sent to {0}. Token:", a.email);
            // Asks again while the service still wants activation, and Cancel leaves the loop. An
            // empty ptoken means the token was refused, so the server's reply goes into the next
            // question. On success the password is saved as online_code and Background logs in
            // again, and the loop condition is checked anew.
            while (Online.is_need_activate())
            {
                string token = ask("Activate", question, "");
                if (token == null) break;
                o.do_activate(stat.url_encode(token.Trim()), out result, out ptoken);
                if (ptoken.Length == 0)
                {
                    question = String.Format("That token was refused ({0}). Token:", stat.trim_eol(result));
                    continue;
                }
                a.online_code = ptoken;
                Background.ac.save();
                Background.relogin();
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Background only raises update_gui; the list is rebuilt here, on the UI thread.
            if (Background.update_gui) refresh();
            else favourites.Invalidate();
            if (new_version != null) status.Text = String.Format("Version {0} is available", new_version);
            if (Online.is_need_activate() && !activating && Background.primary != null) activate();
        }

        private void inbox_Click(object sender, EventArgs e)
        {
            if (Background.primary != null) open_folder(Mbox.findadd(Background.primary, "Inbox"), null, false);
        }

        private void compose_Click(object sender, EventArgs e)
        {
            if (Background.primary != null) popup_send_message("", null, null, null, "", sendmail.Mode.Normal);
        }

        private void contacts_Click(object sender, EventArgs e)
        {
            new Suggest().Show();
        }

        private void setup_settings_Click(object sender, EventArgs e)
        {
            new settings().ShowDialog(this);
            refresh();
        }

        private void setup_log_Click(object sender, EventArgs e)
        {
            // Created once and shown again on later clicks.
            if (log == null) log = new logform();
            log.Show();
        }

        private void setup_image_Click(object sender, EventArgs e)
        {
            OpenFileDialog d = new OpenFileDialog();
            d.Filter = "Pictures|*.jpg;*.jpeg;*.png;*.bmp;*.gif";
            if (d.ShowDialog() != DialogResult.OK) return;
            Getface g = new Getface(Image.FromFile(d.FileName));
            // Stops if the crop dialog is cancelled or gives no face. Otherwise the face is saved
            // as a JPEG in a temp file, and that file is uploaded.
            if (g.ShowDialog() != DialogResult.OK || g.faceonly == null) return;
            string fname = stat.path_temp("face_upload.jpg");
            g.faceonly.Save(fname, System.Drawing.Imaging.ImageFormat.Jpeg);
            if (!Background.send_image(fname)) MessageBox.Show("The picture could not be uploaded, see Setup/Log.");
        }

        private void exit_Click(object sender, EventArgs e)
        {
            do_exit();
        }

        public void popup_send_message(string to, Mbox mb, Mentry me, Header original, string text, sendmail.Mode mode)
        {
            sendmail s = new sendmail();
            s.init(to, mb, me, original, text, mode);
        }

        public void open_folder(Mbox mb, Mentry me, bool popup)
        {
            // One reader window is reused and rebuilt only after it has been closed and disposed.
            if (reader == null || reader.IsDisposed) reader = new readmsg(mb);
            reader.popup = popup;
            reader.readmsg_init(mb, me, this);
            reader.Activate();
        }

        public void open_folder(Mentry me)
        {
            open_folder(me.mb, me, false);
        }

        public void do_exit()
        {
            // Set first, because Application.Exit raises FormClosing, and the flag keeps that
            // handler from running do_exit a second time.
            Background.do_exit = true;
            save_place();
            Background.ac.save();
            Application.Exit();
        }

        void save_place()
        {
            // Maximized or minimized bounds are never stored, so the last normal placement stays
            // saved.
            if (WindowState != FormWindowState.Normal) return;
            Ini.main_location = Location;
            Ini.main_size = Size;
            Ini.save();
        }

        private void mainform_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing the window by its frame takes the same path as the Exit menu.
            if (!Background.do_exit) do_exit();
        }
    }
}
