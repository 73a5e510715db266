/*
 * Holds one mail account's settings, its folder list and special-folder set, plus a pool of idle
 * IMAP connections shared across the process. Both folder lists are guarded by locking the list
 * objects themselves, and callers get copies rather than the live lists. imap_login first reuses a
 * pooled connection for the same host and user. If none is free it waits while too many are open,
 * and otherwise logs in a new one. Callers hand connections back through imap_free so they can be
 * reused, and close_unused trims the pool by age. Settings round-trip through GetObjectData and
 * the serialization constructor, with passwords passed through Hide on the way out and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Threading;

namespace zalrador
{
    [Serializable]
    public class Account : ISerializable
    {
        public string email;
        public string fullname;
        public string user;
        public string pass;
        /// <summary>
        /// Falls back to the IMAP user while no separate SMTP user is set; assigning an empty
        /// string brings the fallback back.
        /// </summary>
        public string smtp_user { get { if (x_smtp_user.Length == 0) return user; else return x_smtp_user; } set { x_smtp_user = value; } }
        /// <summary>
        /// Starts as an empty string rather than null so the Length checks in smtp_user work on a
        /// newly built account.
        /// </summary>
        public string x_smtp_user = "";

        /// <summary>
        /// Same fallback as smtp_user, here to the IMAP password.
        /// </summary>
        public string smtp_pass { get { if (x_smtp_pass.Length == 0) return pass; else return x_smtp_pass; } set { x_smtp_pass = value; } }
        public string x_smtp_pass = "";

        public string imap_server;
        public string smtp_server;

        public string online_code;

        public string notify;
        public string tell;

        public bool always_ontop;
        public bool disable_sound;
        public bool disable_reminder;

        public bool no_monitor;
        public bool save_password;

        /// <summary>
        /// Compared with stat.time() in get_folders to decide whether the folder list is stale.
        /// </summary>
        public int last_folders;

        public string imap_port;
        public string smtp_port;

        public string imap_ssl;
        public string smtp_ssl;

        /// <summary>
        /// These lists are lock targets as well as data: every method locks the list object itself,
        /// so the field must keep referring to the same list while other threads may use it.
        /// </summary>
        private List<string> folders = new List<string>();
        private List<string> special = new List<string>();

        /// <summary>
        /// Copies into the list that every lock(folders) is on.
        /// </summary>
        public void set_folders(List<string> x)
        {
            lock (folders)
            {
                folders.Clear();
                folders.AddRange(x);
            }
        }

        public List<string> special_get()
        {
            // Returns a snapshot so callers can iterate without holding the lock and without
            // seeing later changes.
            List<string> copy = new List<string>();
            lock (special)
            {
                foreach (var f in special)
                    copy.Add(f);
            }
            return copy;
        }

        public bool is_special(string folder)
        {
            lock (special)
            {
                foreach (var f in special)
                {
                    if (f == folder)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Ignores a folder already present, so each name appears at most once.
        /// </summary>
        public void special_add(string folder)
        {
            lock (special)
            {
                foreach (var f in special)
                    if (f == folder)
                        return;

                special.Add(folder);
            }
        }
        public void special_del(string folder)
        {
            lock (special)
            {
                foreach (var f in special)
                    if (f == folder)
                    {
                        special.Remove(f);
                        // The break is required because removing inside foreach makes the
                        // enumerator throw on its next step; removing only the first match is
                        // enough since special_add keeps names unique.
                        break;
                    }
            }
        }

        /// <summary>
        /// Sorts toadd newest first by uid and appends at most 1001 of them to all. limit is tested
        /// before it is incremented, so the loop breaks on the 1002nd message, when limit reads
        /// 1001.
        /// </summary>
        private void build_one(List<Mentry> all, List<Mentry> toadd)
        {
            int limit = 0;

            toadd.Sort(
                         new Comparison<Mentry>
                           (
                             delegate(Mentry p1, Mentry p2)
                             {
                                 // Descending order: uids 5, 9, 7 come out as 9, 7, 5.
                                 return p2.uid - p1.uid;
                             }
                           )
                        );

            foreach (var m in toadd)
            {
                if (limit++ > 1000)
                {
                    break;
                }
                all.Add(m);
            }
        }

        /// <summary>
        /// Fills the [Recent] box from Inbox, Sent and Done in that order. Each box's slice is
        /// sorted on its own, so the result is three newest-first runs one after another rather
        /// than one sorted sequence.
        /// </summary>
        public void build_recent()
        {
            Mbox box = Mbox.findadd(this, "Inbox");
            List<Mentry> all = new List<Mentry>();

            build_one(all, box.clone_msgs());

            box = Mbox.findadd(this, "Sent");
            build_one(all, box.clone_msgs());

            box = Mbox.findadd(this, "Done");
            build_one(all, box.clone_msgs());

            box = Mbox.findadd(this, "[Recent]");

            box.set_msgs(all);
        }

        /// <summary>
        /// Static, so one pool serves every Account; entries are told apart by host and user in
        /// imap_find, and every access locks the list.
        /// </summary>
        [NonSerialized]
        private static List<Imap> pool = new List<Imap>();

        /// <summary>
        /// Detaches the caller's log callback and tags the logname before pooling. A connection
        /// that is no longer open is dropped, never pooled.
        /// </summary>
        public void imap_free(Imap im)
        {
            im.set_log(null);
            im.logname = im.logname + "+freed";

            if (!im.netisopen())
                return;

            lock (pool)
            {
                pool.Add(im);
            }
        }

        /// <summary>
        /// Closes and forgets every pooled connection, for all accounts, since the pool is static.
        /// </summary>
        public void imap_freeall()
        {
            lock (pool)
            {
                for (int i = 0; i < pool.Count(); i++)
                {
                    var im = pool[i];
                    im.netclose();
                }

                pool.Clear();
            }
        }

        /// <summary>
        /// Builds one diagnostic line per pooled connection; the email shown is this account's even
        /// for entries that belong to other accounts.
        /// </summary>
        public List<string> imap_list()
        {
            List<string> print = new List<string>();
            lock (pool)
            {
                for (int i = 0; i < pool.Count(); i++)
                {
                    var im = pool[i];
                    print.Add(string.Format("freepool: {0} {1} age={2} isopen={3} f={4}\n",
                              email, im.logname, im.age(), im.netisopen(), im.cur_folder));
                }
            }

            return print;
        }


        /// <summary>
        /// Returns the first pooled connection for this host and user whose age() is under 300 and
        /// which is still open, removing it so no other caller gets it. count reports how many
        /// matches were passed up to and including the one returned, or all matches when none
        /// qualifies. Stale matches stay in the pool for close_unused.
        /// </summary>
        private Imap imap_find(string host, string user, out int count)
        {
            int result = 0;
            lock (pool)
            {
                for (int i = 0; i < pool.Count(); i++)
                {
                    Imap im = pool[i];
                    stat.imsg("imap_find: pool: {0} {1} {2} {3} {4}", im.logname, im.host, im.user, im.age(), im.netisopen());
                    if (im.host == host && im.user == user)
                    {
                        result++;
                        count = result;
                        if (im.age() < 300 && im.netisopen())
                        {
                            pool.Remove(im);
                            return im;
                        }
                    }
                }
            }
            count = result;
            return null;
        }

        /// <summary>
        /// Walks the pool from the end so Remove does not shift entries not yet visited. Index 0
        /// may idle until age() exceeds 120, every other entry only until it exceeds 10. For
        /// example, ages 50, 30, 5 keep the entries at 0 and 2 and close the one at 1.
        /// </summary>
        public static void close_unused()
        {
            lock (pool)
            {
                for (int i = pool.Count() - 1; i >= 0; i--)
                {
                    Imap im = pool[i];
                    bool expired = false;
                    if (i == 0)
                    {
                        if (im.age() > 120)
                            expired = true;
                    }
                    else
                    {
                        if (im.age() > 10)
                            expired = true;
                    }
                    if (expired)
                    {
                        im.netclose();
                        pool.Remove(im);
                    }
                }
            }

        }
        public Imap imap_login(string whence, out string result)
        {
            return imap_login(whence, out result, null);
        }

        /// <summary>
        /// Gives whence to the connection as its logname and attaches cblog whether the connection
        /// is reused or new.
        /// </summary>
        public Imap imap_login(string whence, out string result, Imap.cb_log cblog)
        {
            int timeout = 0;

            Imap im;

            // queuemax caps how many connections Imap.all_count may report for this host and user
            // before a new login has to wait; servers whose name contains gmail get 1 instead of
            // 2.
            int queuemax = 2;
            if (imap_server.Contains("gmail")) queuemax = 1;

            int count = 0;
            int all_count = 0;

            // The loop also ends when Background.do_exit is set, after which a new connection is
            // opened straight away.
            while (!Background.do_exit)
            {
                im = imap_find(imap_server, user, out count);
                all_count = Imap.all_count(imap_server, user);
                result = "+OK all good";
                if (im != null)
                {
                    im.logname = whence;
                    im.set_log(cblog);
                    return im;
                }
                // Waits one second per pass while more than queuemax are open. After 60 sleeps
                // timeout reaches 61 and the call gives up with null.
                if (all_count > queuemax)
                {
                    stat.imsg("imap:Waiting  {0} {1} whence {2} {3}", all_count, count, whence, timeout);
                    timeout++;
                    if (timeout > 60)
                    {
                        return null;
                    }
                    Thread.Sleep(1000);
                }
                else
                {
                    break;
                }
            }

            stat.imsg("imap:Waiting, Creating new channel, yay  {0} {1} whence {2} ", all_count, count, whence);
            im = new Imap();
            im.set_log(cblog);
            im.logname = whence;

            // On failure the caller gets null and result holds whatever im.login wrote to it.
            if (!im.login(imap_server, stat.atoi(imap_port), imap_ssl, user, pass, out result))
                return null;

            return im;
        }

        public delegate void del_add_msg(Header m);

        /// <summary>
        /// Defaults for a new account: fullname starts as the address, the ports are 143 and 25
        /// with starttls on both, and the server and credential strings are empty rather than null.
        /// </summary>
        public Account(string xemail)
        {
            email = xemail;
            fullname = pass = user = smtp_server = imap_server = "";
            fullname = email;
            imap_port = "143";
            smtp_port = "25";
            imap_ssl = "starttls";
            smtp_ssl = "starttls";
            tell = "everyone";
            online_code = "";
        }
        public Account(string xemail, string xuser, string xpass, string ximap_server, string xsmtp_server, string xfullname, string ximap_port, string ximap_ssl, string xsmtp_port, string xsmtp_ssl)
        {
            email = xemail;
            fullname = xfullname;
            user = xuser;
            pass = xpass;
            tell = "everyone";
            imap_server = ximap_server;
            smtp_server = xsmtp_server;
            imap_port = ximap_port;
            imap_ssl = ximap_ssl;
            smtp_port = xsmtp_port;
            smtp_ssl = xsmtp_ssl;
        }

        public string name_and_email()
        {
            return string.Format("{0} <{1}>", fullname, email);
        }


        /// <summary>
        /// All reads share one try, so the first missing or mistyped key ends the reads and every
        /// later field keeps its initializer or default. The order of these reads therefore decides
        /// which settings survive; the exception is only logged.
        /// </summary>
        public Account(SerializationInfo info, StreamingContext ctxt)
        {
            tell = "everyone"; //default this
            try
            {
                email = (string)info.GetValue("email", typeof(string));
                user = (string)info.GetValue("user", typeof(string));
                online_code = (string)info.GetValue("online_code", typeof(string));
                imap_server = (string)info.GetValue("imap_server", typeof(string));
                smtp_server = (string)info.GetValue("smtp_server", typeof(string));
                folders = (List<string>)info.GetValue("folders", typeof(List<string>));
                notify = (string)info.GetValue("notify", typeof(string));
                tell = (string)info.GetValue("tell", typeof(string));
                fullname = (string)info.GetValue("fullname", typeof(string));
                disable_sound = (bool)info.GetValue("disable_sound", typeof(bool));
                disable_reminder = (bool)info.GetValue("disable_reminder", typeof(bool));
                always_ontop = (bool)info.GetValue("always_ontop", typeof(bool));
                smtp_port = (string)info.GetValue("smtp_port", typeof(string));
                smtp_ssl = (string)info.GetValue("smtp_ssl", typeof(string));
                imap_port = (string)info.GetValue("imap_port", typeof(string));
                imap_ssl = (string)info.GetValue("imap_ssl", typeof(string));
                last_folders = (int)info.GetValue("last_folders", typeof(int));
                
                string blob  = (string)info.GetValue("pass", typeof(string));
                // Stored passwords are Hide.EncryptString output and must be decrypted with the
                // same key string that GetObjectData uses.
                pass = Hide.DecryptString(blob, "PASSWORD_KEY_PLACEHOLDER");
                special = (List<string>)info.GetValue("special", typeof(List<string>));
                no_monitor = (bool)info.GetValue("no_monitor", typeof(bool));
                save_password = (bool)info.GetValue("save_password", typeof(bool));
                x_smtp_user = (string)info.GetValue("x_smtp_user", typeof(string));
                x_smtp_pass = Hide.DecryptString((string)info.GetValue("x_smtp_pass", typeof(string)), "PASSWORD_KEY_PLACEHOLDER");
            }
            catch (Exception x)
            {
                stat.imsg("Loading account {0}", x.ToString());
            }

            // Restores the default when the stored tell was null or empty, since the read inside
            // the try would have overwritten the earlier default.
            if (tell == null) tell = "everyone";
            if (tell.Length == 0) tell = "everyone";
        }

        /// <summary>
        /// Replaces the folder list with the result of im.list("*"), each name trimmed, with INBOX
        /// and blank names left out. If login fails the old list is kept; the connection goes back
        /// to the pool afterwards.
        /// </summary>
        public void update_folders()
        {
            string result;

            Imap im = imap_login("update_folders", out result);
            if (im == null) return;

            List<string> names = im.list("*");

            lock (folders)
            {
                folders.Clear();
                foreach (var m in names)
                {
                    string folder = m.Trim(" \t\r\n".ToCharArray());
                    if (folder == "INBOX")
                    {
                        continue;
                    }
                    if (folder.Length > 0)
                        folders.Add(folder);
                }
            }
            imap_free(im);
        }

        /// <summary>
        /// Snapshot copy taken under the lock, like special_get.
        /// </summary>
        public List<string> copy_folders()
        {
            List<string> copy = new List<string>();
            lock (folders)
            {
                foreach (var i in folders)
                {
                    copy.Add(i);
                }
            }
            return copy;
        }

        /// <summary>
        /// Refreshes only when the list is empty or stat.time() has moved more than 604800 past
        /// last_folders.
        /// </summary>
        public void get_folders()
        {
            if (folders.Count() == 0)
            {
                update_folders();
            }
            else if (stat.time() - last_folders > 604800) 
            {
                update_folders();
            }
        }


        /// <summary>
        /// Key names must match those read in the serialization constructor, though the order here
        /// does not matter. The static pool is not written.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("email", email);
            info.AddValue("user", user);
            if (pass != null) info.AddValue("pass", Hide.EncryptString(pass, "PASSWORD_KEY_PLACEHOLDER"));
            info.AddValue("online_code", online_code);
            info.AddValue("imap_server", imap_server);
            info.AddValue("smtp_server", smtp_server);
            info.AddValue("folders", folders);
            info.AddValue("notify", notify);
            info.AddValue("tell", tell);
            info.AddValue("fullname", fullname);
            info.AddValue("disable_sound", disable_sound);
            info.AddValue("disable_reminder", disable_reminder);
            info.AddValue("smtp_port", smtp_port);
            info.AddValue("smtp_ssl", smtp_ssl);
            info.AddValue("imap_port", imap_port);
            info.AddValue("imap_ssl", imap_ssl);
            info.AddValue("last_folders", last_folders);
            info.AddValue("always_ontop", always_ontop);
            info.AddValue("special", special);
            info.AddValue("no_monitor", no_monitor);
            info.AddValue("save_password", save_password);
            info.AddValue("x_smtp_user", x_smtp_user);
            info.AddValue("x_smtp_pass", Hide.EncryptString(x_smtp_pass, "PASSWORD_KEY_PLACEHOLDER"));
        }

        /// <summary>
        /// Per-account files live under db/&lt;email&gt;/ resolved through stat.app, so the address
        /// is used as a directory name.
        /// </summary>
        public string get_path(string file)
        {
            return stat.app(string.Format("db/{0}/{1}", email, file));
        }
    }
}
