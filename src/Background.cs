/*
 * Runs one background thread that loops every 100 ms. On each pass it drains the folder job queue,
 * fires due reminders and scheduled sends, retries waiting mail and forwards presence activities.
 * It also keeps every monitored Inbox idling, refreshes Done and Sent when flagged, and every 30
 * time units refreshes folder lists and closes unused connections. Window threads hand work over
 * through lock-guarded lists and volatile flags that the loop reads and clears. The queue lock
 * also guards the reminder list and its file, so reminder changes and queued moves never
 * interleave. An exception in one pass is logged, and the loop carries on with the next pass.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace zalrador
{
    /// <summary>
    /// The program's engine: one worker thread that watches the Inboxes, runs the presence loop of
    /// the primary account and carries out what the windows queue (folder jobs, mail to send,
    /// reminders, activities). The windows call the static members from their own threads.
    /// </summary>
    static class Background
    {
        public static Accounts ac = new Accounts();
        /// <summary>
        /// Stops the worker; it is checked between passes and between queued jobs.
        /// </summary>
        public static volatile bool do_exit = false;
        /// <summary>
        /// Raised by the worker and by set_changed when the windows should redraw; while it stays
        /// raised, the loop also reloads the faces on each pass.
        /// </summary>
        public static volatile bool update_gui = false;
        /// <summary>
        /// Asks for one get_new of the primary's Done folder. It is cleared before the fetch, so a
        /// request raised during the fetch triggers another one.
        /// </summary>
        public static volatile bool update_done = false;
        /// <summary>
        /// Same as update_done for Sent; send_now raises it after appending a copy.
        /// </summary>
        public static volatile bool update_sent = false;
        public static int startup_time = stat.time();
        /// <summary>
        /// Shared address book behind collection_to's autocomplete entries.
        /// </summary>
        public static AddressBook complete = new AddressBook();

        public static Account primary
        {
            get { return ac.primary(); }
        }

        /// <summary>
        /// A message waiting to go out; next_try starts at 0, so it is due at once, and after each
        /// failure it is set 60 ahead of stat.time().
        /// </summary>
        class Email
        {
            public string from;
            public string to;
            public string build;
            public int next_try;
        }

        static Thread worker;
        static Friends friends;
        /// <summary>
        /// Folder jobs in order; only the head is run, and it stays at the head until run_job
        /// accepts it.
        /// </summary>
        static List<Bentry> que = new List<Bentry>();
        static List<Email> emails = new List<Email>();
        // activities also guards events and invitations
        static List<Activity> activities = new List<Activity>();
        static List<Activity> events = new List<Activity>();
        static List<string> invitations = new List<string>();
        /// <summary>
        /// Loaded lazily by get_reminders and only touched under lock(que).
        /// </summary>
        static List<Reminder> reminders = null;
        /// <summary>
        /// Inbox uids that remind brought back, each consumed once by inbox_hilight_check.
        /// </summary>
        static List<int> hilight = new List<int>();
        static List<AMessage> pending = new List<AMessage>();
        /// <summary>
        /// Answered favourite requests as lowercased addresses, loaded lazily under requests_lock.
        /// </summary>
        static List<string> requests = null;
        static object requests_lock = new object();
        /// <summary>
        /// Starts at 0, so the first pass always refreshes folders and closes unused connections.
        /// </summary>
        static int last_close = 0;

        /// <summary>
        /// Starts the worker once the accounts are loaded; the primary account's contacts, the
        /// reminders and the answered requests are read back from the data folder.
        /// </summary>
        public static void start()
        {
            // Later calls do nothing; the worker is created once.
            if (worker != null) return;
            // With no primary account yet, friends stays null and the worker retries load_friends
            // on each pass.
            load_friends();
            worker = new Thread(run);
            worker.IsBackground = true;
            worker.Start();
        }

        static void load_friends()
        {
            Account a = primary;
            if (a == null) return;
            Friends f = new Friends();
            f.set_account(a);
            f.load();
            // Assigned only after set_account and load, so code that checks friends for null sees
            // a loaded list.
            friends = f;
            load_faces();
        }

        static void run()
        {
            while (!do_exit)
            {
                try
                {
                    if (friends == null) load_friends();
                    run_que();
                    run_reminders();
                    run_emails();
                    run_activities();
                    if (friends != null)
                    {
                        friends.run();
                        // after the first run has logged in: a state asked for earlier is not sent
                        friends.set_state("online");
                        if (update_gui) load_faces();
                    }
                    // The account list is copied, and accounts marked no_monitor are passed over.
                    foreach (Account a in ac.all.ToList())
                    {
                        if (a.no_monitor) continue;
                        Mbox.findadd(a, "Inbox").idle();
                    }
                    if (update_done && primary != null)
                    {
                        // Cleared before the fetch so that a request made while fetching is not
                        // lost.
                        update_done = false;
                        Mbox.findadd(primary, "Done").get_new();
                    }
                    if (update_sent && primary != null)
                    {
                        update_sent = false;
                        Mbox.findadd(primary, "Sent").get_new();
                    }
                    // With last_close at 0, the first pass always does this step.
                    if (stat.time() - last_close > 30)
                    {
                        foreach (Account a in ac.all.ToList())
                            a.get_folders();
                        Account.close_unused();
                        last_close = stat.time();
                    }
                }
                catch (Exception e)
                {
                    stat.emsg("background: {0}", e.ToString());
                }
                // The pause also follows an exception, so a step that keeps failing is retried at
                // this pace.
                Thread.Sleep(100);
            }
        }

        ///////////////////////////////////////////////////
        // the folder jobs

        public static void que_add(Bentry b)
        {
            lock (que)
            {
                que.Add(b);
            }
        }

        public static int que_count()
        {
            lock (que)
            {
                return que.Count();
            }
        }

        /// <summary>
        /// Runs the queued jobs in order. A job whose account cannot log in stays at the head of the
        /// queue and is tried again on a later pass.
        /// </summary>
        static void run_que()
        {
            // do_exit is checked for each job, so a long queue does not hold up exit.
            while (!do_exit)
            {
                Bentry b;
                lock (que)
                {
                    if (que.Count() == 0) return;
                    // The head is read but not removed: que_add may append while the job runs, and
                    // a job that must be retried has to stay first.
                    b = que[0];
                }
                // A false result ends this pass and leaves this job and all those behind it for a
                // later pass, so their order is kept.
                if (!run_job(b)) return;
                lock (que)
                {
                    que.Remove(b);
                }
            }
        }

        static bool run_job(Bentry b)
        {
            stat.imsg("que: {0} {1} uid {2} {3}", b.todo, b.mb.foldername, b.uid, b.arg);
            // update_stop and update_start only switch the box's update_locked and need no
            // connection; queued between other jobs, they take effect in order.
            if (b.todo == Todo.update_stop)
            {
                b.mb.update_locked = true;
                return true;
            }
            if (b.todo == Todo.update_start)
            {
                b.mb.update_locked = false;
                return true;
            }
            string err;
            Imap im = b.mb.ac.imap_login("que", out err);
            if (im == null)
            {
                stat.imsg("que: login failed {0}", err);
                // false leaves the job at the head of the queue.
                return false;
            }
            bool done = im.select(b.mb.imfoldername);
            if (done)
            {
                // For move and copy, arg names the destination folder, found or added through
                // Mbox.findadd; for set_flag, arg is the flag, and no folder is looked up.
                string dest = b.todo == Todo.set_flag ? null : Mbox.findadd(b.mb.ac, b.arg).imfoldername;
                if (b.todo == Todo.move)
                {
                    // A move counts as done when the server returns a uid of 0 or more. The local
                    // box then moves its entry, and moved lets a reminder learn the new uid.
                    int newuid = im.move(b.uid, dest);
                    done = newuid >= 0;
                    if (done) b.mb.move(b.uid, b.arg, newuid);
                    if (done) moved(b, newuid);
                }
                else if (b.todo == Todo.copy)
                    done = im.copy(b.uid, dest) >= 0;
                else if (b.todo == Todo.delete)
                {
                    done = im.delete(b.uid);
                    if (done) b.mb.delete(b.uid);
                }
                else if (b.todo == Todo.set_flag)
                    done = im.store_flag(b.uid, b.arg, true);
            }
            // Read before imap_free hands the connection back. If select fails, done stays false,
            // and the result then depends only on the connection.
            bool open = im.netisopen();
            b.mb.ac.imap_free(im);
            if (!done) stat.emsg("que: {0} of uid {1} in {2} failed", b.todo, b.uid, b.mb.foldername);
            // a broken connection leaves the job queued; a refused one is dropped.
            return done || open;
        }

        ///////////////////////////////////////////////////
        // sending

        public static void que_email(string from, string to, string build)
        {
            Email e = new Email();
            e.from = from;
            e.to = to;
            e.build = build;
            lock (emails)
            {
                emails.Add(e);
            }
        }

        static void run_emails()
        {
            List<Email> due;
            lock (emails)
            {
                // The due messages are copied under the lock, so sending happens without holding
                // it and que_email can add more meanwhile.
                due = emails.Where(x => x.next_try <= stat.time()).ToList();
            }
            foreach (Email e in due)
            {
                // Success removes the message; each failure pushes it 60 past now, as often as it
                // fails.
                if (send_now(e.from, e.to, e.build))
                {
                    lock (emails)
                    {
                        emails.Remove(e);
                    }
                }
                else e.next_try = stat.time() + 60;
            }
        }

        /// <summary>
        /// Mbuild writes no Date and no Message-ID: they are added before sending, so that the copy
        /// in Sent and the one delivered share the Message-ID that presence events name.
        /// </summary>
        static string stamp(string from, string build)
        {
            // Only the header block, up to the first blank line, is searched; with no blank line,
            // the whole text counts as header. The leading \r\n lets the first header match too.
            int end = build.IndexOf("\r\n\r\n");
            string head = "\r\n" + (end < 0 ? build : build.Substring(0, end));
            if (head.IndexOf("\r\nMessage-ID:", StringComparison.OrdinalIgnoreCase) < 0)
                build = String.Format("Message-ID: <{0}@{1}>\r\n", Guid.NewGuid().ToString("N"),
                                      stat.email_only(from).Split('@').Last()) + build;
            // Date is put in front after Message-ID, so a message lacking both starts with Date,
            // then Message-ID.
            if (head.IndexOf("\r\nDate:", StringComparison.OrdinalIgnoreCase) < 0)
                build = String.Format("Date: {0}\r\n", MimeKit.Utils.DateUtils.FormatDate(DateTimeOffset.Now)) + build;
            return build;
        }

        /// <summary>
        /// Sends through the sender's account and keeps a copy in its Sent folder.
        /// </summary>
        static bool send_now(string from, string to, string build)
        {
            // Stamped once, so the text sent and the copy appended to Sent are the same.
            build = stamp(from, build);
            Account a = ac.find(from);
            // A sender with no matching account goes out through the primary account.
            if (a == null) a = primary;
            string result;
            // false makes the callers retry later.
            if (!Smtp.send(a, to, build, out result))
            {
                stat.emsg("send to {0} failed, will retry: {1}", to, result);
                return false;
            }
            stat.sendlog("sent to {0}: {1}", to, result);
            string err;
            Imap im = a.imap_login("sent", out err);
            // A missing Sent copy does not fail the send; the result is still true, so the message
            // is not sent again.
            if (im == null) stat.emsg("no copy in Sent: {0}", err);
            else
            {
                im.append(Mbox.findadd(a, "Sent").imfoldername, build, true);
                a.imap_free(im);
                update_sent = true;
            }
            return true;
        }

        ///////////////////////////////////////////////////
        // reminders and send later

        static string reminders_file()
        {
            return stat.app("reminders.txt");
        }

        /// <summary>
        /// One reminder a line: folder|uid|when|repeat|ruid|to|subject (Reminder washes '|' and line
        /// ends out of the subject).
        /// </summary>
        static List<Reminder> get_reminders()
        {
            // Read from the file only once; entries marked del stay in this list and are only left
            // out when saving.
            if (reminders != null) return reminders;
            reminders = new List<Reminder>();
            if (!File.Exists(reminders_file())) return reminders;
            foreach (string line in File.ReadAllLines(reminders_file()))
            {
                string[] w = line.Split('|');
                // Lines with fewer than seven fields are skipped. The constructor takes folder,
                // uid, when, to, repeat and subject, so the file's fields 5 and 3 swap places
                // here, and ruid is set afterwards.
                if (w.Length < 7) continue;
                Reminder r = new Reminder(w[0], stat.atoi(w[1]), stat.atoi(w[2]), w[5], stat.atoi(w[3]), w[6]);
                r.ruid = stat.atoi(w[4]);
                reminders.Add(r);
            }
            return reminders;
        }

        static void save_reminders()
        {
            List<string> lines = new List<string>();
            foreach (Reminder r in get_reminders())
            {
                if (r.del) continue;
                // to is washed of CR, LF and '|' here, so each reminder stays one line of seven
                // fields.
                lines.Add(string.Join("|", r.folder, r.uid, r.when, r.when_repeat, r.ruid, stat.wash(r.to, "\r\n|"), r.body));
            }
            // The whole file is rewritten on every change.
            File.WriteAllLines(reminders_file(), lines);
        }

        /// <summary>
        /// Moves the message to [Reminders]; the reminder learns its uid there once the move is
        /// done (see moved).
        /// </summary>
        public static void que_remind(string folder, int uid, int when, int repeat, string subject)
        {
            lock (que)
            {
                // The new reminder has ruid 0, so run_reminders ignores it until moved fills in
                // the uid in [Reminders].
                get_reminders().Add(new Reminder(folder, uid, when, repeat, "", subject));
                save_reminders();
            }
            // Queued after the reminder is saved, so moved finds it when the worker completes the
            // move.
            que_add(new Bentry(Todo.move, Mbox.findadd(primary, folder), uid, "[Reminders]"));
        }

        static void moved(Bentry b, int newuid)
        {
            // Only moves into [Reminders] concern reminders.
            if (b.arg != "[Reminders]") return;
            lock (que)
            {
                foreach (Reminder r in get_reminders())
                    if (r.folder == b.mb.foldername && r.uid == b.uid && r.ruid == 0)
                        r.ruid = newuid;
                save_reminders();
            }
            update_gui = true;
        }

        public static void update_reminder(Mentry m)
        {
            lock (que)
            {
                foreach (Reminder r in get_reminders())
                {
                    // [Outgoing] reminders are skipped, since their uid belongs to that local box;
                    // when several live reminders match, the last one sets the dates.
                    if (r.folder != "[Outgoing]" && r.ruid == m.uid && !r.del)
                    {
                        m.next_date = r.when;
                        m.when_repeat = r.when_repeat;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the built message in [Outgoing] until it is due.
        /// </summary>
        public static void que_send(string build, string to, int when, int repeat, string subject)
        {
            Mbox outgoing = Mbox.findadd(primary, "[Outgoing]");
            lock (que)
            {
                // Adding, saving and recording the reminder share one lock with run_reminders,
                // which never sees the reminder without its message.
                outgoing.add(primary.email, to, build);
                outgoing.save("que_send");
                get_reminders().Add(new Reminder("[Outgoing]", outgoing.fakeuid, when, repeat, to, subject));
                save_reminders();
            }
        }

        /// <summary>
        /// A due message in [Outgoing] is sent; a due reminder brings its message back to Inbox
        /// (a repeating one a copy, keeping the original in [Reminders] for the next time).
        /// </summary>
        static void run_reminders()
        {
            List<Reminder> due;
            lock (que)
            {
                // Due means not deleted and time reached, and either a scheduled send or a
                // reminder whose message already sits in [Reminders] (ruid > 0).
                due = get_reminders().Where(r => !r.del && r.when <= stat.time() && (r.folder == "[Outgoing]" || r.ruid > 0)).ToList();
            }
            foreach (Reminder r in due)
            {
                // The send or move runs outside the lock; only the bookkeeping afterwards takes
                // it.
                bool done = r.folder == "[Outgoing]" ? send_later(r) : remind(r);
                lock (que)
                {
                    if (!done)
                        r.when = stat.time() + 60;  // tried again later
                    else if (r.when_repeat > 0)
                        while (r.when <= stat.time()) r.when += r.when_repeat;
                    else
                        r.set_del();
                    save_reminders();
                }
                update_gui = true;
            }
        }

        static bool send_later(Reminder r)
        {
            Mbox outgoing = Mbox.findadd(primary, "[Outgoing]");
            // The message text comes from the local cache of [Outgoing].
            Header h = outgoing.get_body_cached(r.uid);
            if (h == null)
            {
                stat.emsg("send later: message {0} is gone from [Outgoing]", r.uid);
                // Marked deleted and returning false, run_reminders pushes when forward, but the
                // entry is already del, so it is left out of the file and never due again.
                r.set_del();
                return false;
            }
            if (!send_now(primary.email, r.to, h.header)) return false;
            // A one-off send removes its message; a repeating one keeps it for the next time.
            if (r.when_repeat == 0) outgoing.delete(r.uid);
            return true;
        }

        static bool remind(Reminder r)
        {
            Mbox reminders_box = Mbox.findadd(primary, "[Reminders]");
            Mbox inbox = Mbox.findadd(primary, "Inbox");
            string err;
            Imap im = primary.imap_login("remind", out err);
            if (im == null) return false;
            int newuid = -1;
            // newuid stays -1 if [Reminders] cannot be selected.
            if (im.select(reminders_box.imfoldername))
            {
                if (r.when_repeat > 0) newuid = im.copy(r.ruid, inbox.imfoldername);
                else newuid = im.move(r.ruid, inbox.imfoldername);
            }
            if (newuid > 0)
            {
                lock (hilight)
                {
                    hilight.Add(newuid);
                }
                // Only a move changes the local [Reminders] box; a copy leaves the original there
                // for the next repeat.
                if (r.when_repeat == 0) reminders_box.move(r.ruid, "Inbox", newuid);
                // The returned message loses \Seen, so it shows as unread in Inbox.
                if (im.select(inbox.imfoldername)) im.store_flag(newuid, "\\Seen", false);
            }
            bool open = im.netisopen();
            primary.imap_free(im);
            if (newuid < 0) stat.emsg("reminder for uid {0} failed", r.ruid);
            // as in the queue: a broken connection tries again, a refused move is given up
            return newuid >= 0 || open;
        }

        /// <summary>
        /// True once for a uid that a reminder brought back to Inbox.
        /// </summary>
        public static bool inbox_hilight_check(int uid)
        {
            lock (hilight)
            {
                // Remove returns true only if the uid was present, so a uid reports true once.
                return hilight.Remove(uid);
            }
        }

        ///////////////////////////////////////////////////
        // presence

        public static void set_activity(string activity, string to, string mid)
        {
            lock (activities)
            {
                activities.Add(new Activity(activity, to, mid));
            }
        }

        public static void add_event(string email, string activity, string mid)
        {
            lock (activities)
            {
                events.Add(new Activity(activity, email, mid));
            }
        }

        static void run_activities()
        {
            List<Activity> acts, evs;
            List<string> invites;
            lock (activities)
            {
                // All three lists are copied and cleared in one lock, so each item is handled
                // once, outside the lock.
                acts = activities.ToList();
                evs = events.ToList();
                invites = invitations.ToList();
                activities.Clear();
                events.Clear();
                invitations.Clear();
            }
            foreach (Activity a in acts)
                if (friends != null) friends.set_activity(a.activity, a.to, a.mid);
            foreach (Activity e in evs)
                Mbox.sent_event(e.to, e.activity, e.mid);
            foreach (string email in invites)
                if (friends != null) friends.ask_friend(email);
        }

        public static void set_changed()
        {
            update_gui = true;
        }

        public static void set_need_activate()
        {
            Online.set_need_activate();
        }

        /// <summary>
        /// After activation: the presence loop logs in again with the account's new code.
        /// </summary>
        public static void relogin()
        {
            if (friends == null) return;
            friends.set_account(primary);
            friends.reset();
        }

        public static bool send_image(string fname)
        {
            return friends != null && friends.do_send_image(fname);
        }

        /// <summary>
        /// Pictures that the presence loop fetched replace the friends' faces.
        /// </summary>
        static void load_faces()
        {
            // Runs on the calling thread of start and on the worker, over a cloned list of
            // contacts.
            foreach (Friend f in get_contacts_all())
            {
                string fresh = Online.get_picture_name_new(f.email);
                string fname = Online.get_picture_name(f.email);
                try
                {
                    // A newly fetched picture overwrites the stored one and clears image, so the
                    // steps below load it again.
                    if (File.Exists(fresh))
                    {
                        File.Copy(fresh, fname, true);
                        File.Delete(fresh);
                        f.image = null;
                    }
                    // Faces already loaded are kept; only contacts without an image but with a
                    // stored file are read.
                    if (f.image != null || !File.Exists(fname)) continue;
                    // Image.FromFile holds the file open until disposed; copying it into a new
                    // Bitmap and disposing the original lets the file be overwritten later.
                    using (Image img = Image.FromFile(fname))
                    {
                        f.imagebig = new Bitmap(img);
                    }
                    // imagebig keeps the full picture, and image holds a 32 by 32 copy.
                    f.image = stat.image_resize_pixels(f.imagebig, 32, 32);
                    update_gui = true;
                }
                catch (Exception e)
                {
                    stat.emsg("face of {0}: {1}", f.email, e.Message);
                }
            }
        }

        ///////////////////////////////////////////////////
        // contacts and lists

        public static Friend find_friend(string email)
        {
            // Accepts "Name <address>" text; only the address part is compared, ignoring case.
            email = stat.email_only(email);
            foreach (Friend f in get_contacts_all())
            {
                if (f.email.Equals(email, StringComparison.OrdinalIgnoreCase)) return f;
            }
            return null;
        }

        public static List<Friend> get_contacts_all()
        {
            // Without a loaded friends list, every contact query sees an empty list.
            if (friends == null) return new List<Friend>();
            return friends.clonelist();
        }

        public static List<Friend> get_friends_list()
        {
            return get_contacts_all();
        }

        /// <summary>
        /// Saves the contacts and tells the presence service who they are now.
        /// </summary>
        public static void contacts_changed()
        {
            friends.save();
            friends.set_do_who();
            update_gui = true;
        }

        public static void add_contact(string text, bool favourite)
        {
            if (friends == null) return;
            string email = stat.email_only(text);
            if (email.Length == 0) return;
            string name = text.Contains("<") ? stat.trim_quotes(text.Substring(0, text.IndexOf('<')).Trim()) : "";
            Friend f = find_friend(email);
            if (f != null)
            {
                // An existing contact can only gain favourite status and a non-empty name here; it
                // is never unfavourited.
                if (favourite) friends.favourite(email);
                if (name.Length > 0) f.fullname = name;
            }
            else
                friends.add(new Friend(friends.nextuid++, 0, email, "", 0, name, favourite ? 1 : 0, ""));
            contacts_changed();
        }

        public static void favourite(string text)
        {
            if (friends == null) return;
            friends.favourite(text);
            contacts_changed();
        }

        public static void unfavourite(string text)
        {
            if (friends == null) return;
            friends.unfavourite(text);
            contacts_changed();
        }

        public static void unfriend(string text)
        {
            if (friends == null) return;
            friends.unfriend(text);
            friends.expunge();
            contacts_changed();
        }

        public static List<Friend> list_members(string name)
        {
            return get_contacts_all().Where(f => f.is_list(name)).ToList();
        }

        /// <summary>
        /// The names of the mail-merge lists that the contacts are on.
        /// </summary>
        public static List<string> get_lists()
        {
            // Empty list names are dropped and duplicates removed.
            return get_contacts_all().SelectMany(f => f.get_lists()).Where(x => x.Length > 0).Distinct().ToList();
        }

        public static void collection_to(AutoCompleteStringCollection c)
        {
            // Contacts come first, then every collected address, which rescans the folders, then
            // each list as [List: name]; the same address can be added more than once.
            foreach (Friend f in get_contacts_all())
                c.Add(f.nameandemail());
            foreach (Address a in complete.get_all())
                c.Add(a.ToString());
            foreach (string l in get_lists())
                c.Add(String.Format("[List: {0}]", l));
        }

        ///////////////////////////////////////////////////
        // favourite requests

        static string requests_file()
        {
            return stat.app("requests.txt");
        }

        public static bool request_is_done(string email)
        {
            lock (requests_lock)
            {
                // One address per line, loaded on first use.
                if (requests == null)
                    requests = File.Exists(requests_file()) ? File.ReadAllLines(requests_file()).ToList() : new List<string>();
                return requests.Contains(stat.email_only(email).ToLower());
            }
        }

        public static void request_done(string email)
        {
            // request_is_done has loaded requests, so it is not null in the block below.
            if (request_is_done(email)) return;
            lock (requests_lock)
            {
                requests.Add(stat.email_only(email).ToLower());
                File.WriteAllLines(requests_file(), requests);
            }
        }

        const string invite_header = "X-Favourite-Request";

        /// <summary>
        /// Asks the presence service, and mails the person an invitation marked so that
        /// check_friend_request knows it.
        /// </summary>
        public static void send_invitation(string email)
        {
            email = stat.email_only(email);
            lock (activities)
            {
                // The presence service is asked on the worker's next pass.
                invitations.Add(email);
            }
            Mbuild m = new Mbuild();
            m.set_from(primary.email, primary.fullname);
            m.add_to(email);
            m.add_header(String.Format("Subject: {0} would like to add you as a favourite", primary.fullname));
            // The header carries the sender's own address; check_friend_request recognises
            // invitations by this header name.
            m.add_header(String.Format("{0}: {1}", invite_header, primary.email));
            m.set_body(String.Format("{0} <{1}> would like to add you as a favourite.", primary.fullname, primary.email));
            // Queued like any mail; the worker adds Date and Message-ID when sending.
            que_email(primary.email, email, m.buildit());
        }

        /// <summary>
        /// True for an invitation; its sender is offered as a favourite once.
        /// </summary>
        public static bool check_friend_request(Header h)
        {
            Mime m = new Mime(false);
            m.decode(h.header);
            string from = m.get_header(invite_header);
            // Without the header, the message is not an invitation.
            if (from == null) return false;
            from = stat.email_only(from);
            if (!request_is_done(from))
            {
                // Recorded before asking, so each sender is offered once, whether the answer is
                // yes or no.
                request_done(from);
                if (MessageBox.Show(String.Format("{0} would like to add you as a favourite. Add them?", from),
                                    "Favourite request", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    add_contact(m.from, true);
            }
            return true;
        }

        ///////////////////////////////////////////////////
        // new mail from favourites

        /// <summary>
        /// New unseen Inbox messages from favourites become pending, for the reader's Next VIP.
        /// </summary>
        public static void set_new()
        {
            foreach (Account a in ac.all.ToList())
            {
                Mbox inbox = Mbox.findadd(a, "Inbox");
                Mentry m;
                // check_new is drained until it returns null.
                while ((m = inbox.check_new()) != null)
                {
                    Friend f = find_friend(m.get_header("From"));
                    // Seen messages and mail from non-favourites are taken from check_new but
                    // never become pending.
                    if (m.flags_seen || f == null || !f.isfavourite()) continue;
                    lock (pending)
                    {
                        pending.Add(new AMessage(inbox, m.uid));
                    }
                }
            }
            // Raised even when nothing became pending.
            update_gui = true;
        }

        public static bool has_message()
        {
            return pending_count() > 0;
        }

        public static int pending_count()
        {
            lock (pending)
            {
                return pending.Count();
            }
        }

        public static AMessage pending_last()
        {
            lock (pending)
            {
                // The newest pending message, or null when there is none.
                return pending.LastOrDefault();
            }
        }

        public static void clear_if_pending(Mbox mb, int uid)
        {
            lock (pending)
            {
                // Matched by box and uid, so every entry for that message goes.
                pending.RemoveAll(p => p.mb == mb && p.uid == uid);
            }
        }

        ///////////////////////////////////////////////////
        // windows

        public static bool ThisPointIsOnOneOfTheConnectedScreens(Point p)
        {
            // True when the point lies inside the bounds of any connected screen.
            return Screen.AllScreens.Any(s => s.Bounds.Contains(p));
        }

        /// <summary>
        /// A reader on a saved message (an attachment written as .eml).
        /// </summary>
        public static void open_email(Mbox mb, string path)
        {
            readmsg r = new readmsg(mb);
            r.readmsg_init_noshow(mb, null, mainform.main);
            r.readmsg_init_file(path);
        }
    }
}
