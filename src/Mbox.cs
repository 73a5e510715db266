using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.Serialization;

namespace zalrador
{
[Serializable()]
    
    public class Mbox : ISerializable
    {
	    
        private Imap myimap;
        private int last_login;
        private int imap_base; // the imap msg number of my base.
        private int msg_base; // tree index into myimap
        public bool update_locked;
        public Account ac;
        public String foldername;
        /// <summary>
        /// The server-side name. [Reminders] maps to a fixed path, and on Gmail Sent and Spam map
        /// to Gmail's own folder names.
        /// </summary>
        public String imfoldername
        {
            get
            {
                if (foldername == "[Reminders]")
                {
                    return "[Surge]/Reminders";
                }
                else return folder_name_fix(foldername);
            }
        }
        public int fakeuid;
        public int lastuid;
        public int exists;
        public int modified = stat.time();
        private int unread_saved = 0;
        private int unread_modified = -1;
        enum State : int { start, unread, idle, busy }
        State st = State.start;

        private int TRIM_SIZE = 30000;
        private int GET_SMALL = 100;
        private int GET_SOME = 500;
        bool getmore = false;
        private List<Mentry> msgs = new List<Mentry>();
        static public List<Mbox> boxes = new List<Mbox>();
        private bool need_save = false;

        public Mbox()
        {
        }

        public string folder_name_fix(string name)
        {
            if (ac.imap_server.Contains(".gmail.com"))
            {
                if (name == "Sent") return "[Gmail]/Sent Mail";
                if (name == "Spam") return "[Gmail]/Spam";
            }
            return name;
        }

        // copy - so I don't lock cross threads.
        public List<Mentry> clone_msgs()
        {
            List<Mentry> ret = new List<Mentry>();
            lock (msgs)
            {
                foreach (Mentry m in msgs)
                {
                    ret.Add(m);
                }
            }
            return ret;
        }

        /// <summary>
        /// The new list replaces the index and is written to disk before the counter is bumped.
        /// It is copied into the list that every lock(msgs) is on.
        /// </summary>
        public void set_msgs(List<Mentry> all)
        {
            lock (msgs)
            {
                msgs.Clear();
                msgs.AddRange(all);
                save("set_msgs");
                modified++;
            }
        }

        /// <summary>
        /// This returns the one Mbox for this account and folder, creating and loading it from disk
        /// on first use. It never returns null.
        /// </summary>
        public static Mbox findadd(Account xac, string xfold)
        {
            lock (boxes)
            {
                foreach (Mbox mb in boxes)
                {
                    if (mb.ac == xac)
                        if (xfold == mb.foldername)
                            return mb;
                }
                // The new box is added to boxes only after its load has finished.
                Mbox ret = new Mbox(xac, xfold); // does a load.
                boxes.Add(ret);
                return ret;
            }
        }

        // ok - we dont save the mbox. We just save the index. We will probably put the message bodies
        // into separate files later. 
        public Mbox(Account xac, string foldname)
        {
            ac = xac;
            foldername = foldname;
            stat.imsg("Mailbox created for account {0}", ac.email);
            load();
            stat.imsg("Mailbox created for account and loaded from disk {0}", ac.email);
        }


        // Ok - so one would have thought this was easy - but there is no easy way (that I have been able to find).
        // the REAL implementation is entirely internal to the C# library. If one dived deep enough in theory we would 
        // be able to intercept such things, but its all one can do to get the JUST the text - let-alone even pull an unquote
        // out from inside there too.  wToo much unicode makes this hard as well.  
        // 
        // BUt I have done the best I can.
        // - thought of an other approach - dont quote at all from my mails. hotmail does this (I think).
        private String unquoted_text(string msg, string subj)
        {
            StringBuilder sb = new StringBuilder();
            string[] parts;
            parts = msg.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            stat.imsg("unqouted_startomg.  lines {0}", parts.Count());
            for (int i = 0; i < parts.Count(); i++)
            {
                string p = parts[i];
                if (p.Length == 0) continue;

                // first non-blank is single ">" what we have.
                int j;
                bool quoted = false;
                // A line counts as quoted when its first non-space character is '>'. Blank lines
                // are skipped too.
                for (j = 0; j < p.Length; j++)
                {
                    if (p[j] == '>') { quoted = true; break; }
                    else if (p[j] != ' ') break;
                }
                if (quoted) continue;
                sb.Append(p + " ");
                // Scanning stops after about a hundred lines or once the text passes 120
                // characters. The result is trimmed to at most 120 characters, so it is a short
                // preview.
                if (i > 100) break; // a hundred lines is enough.
                if (sb.Length > 120) break;
            }
            stat.imsg("unqouted_finishing");
            // An empty string is returned when every line was blank or quoted.
            if (sb.Length == 0)
            {
                return "";
            }
            return sb.ToString(0,stat.min(120,sb.Length));
        }

        private void set_body_text(Header hdr)
        {
            stat.imsg("set_body_text and attachments for message");
            lock (msgs)
            {
                foreach (Mentry m in msgs)
                {
                    if (m.uid == hdr.uid)
                    {
                        Mime mm = new Mime(false);
                        mm.decode(hdr.header);
                        m.bodytext = unquoted_text(mm.text.ToString(), mm.subject);
                        if (m.bodytext != null)
                            stat.imsg("Bodytext found {0}", m.bodytext);
                        m.has_attachments = mm.has_attachments;
                        break;
                    }
                }
            }
        }
		
        private void cache_todisk(Header h)
        {
            // A download that was cut short is never written to disk or marked as cached.
            if (h.header == "DOWNLOAD ABORTED") return;


            stat.imsg("cache_todisk {0}", h.uid);
            // The preview text and attachment flag are set before the file is written, from the
            // same raw message.
            set_body_text(h);
            set_cached(h.uid);
            Directory.CreateDirectory(get_path(""));
            string fname=get_path(String.Format("u_{0}.eml",h.uid));
            stat.imsg("mbox: cache: writing message body to {0}", fname);
            File.WriteAllText(fname, h.header);
        }
        private void cache_delete(Mentry m)
        {
            // The directory is created first, so the delete call never fails on a missing folder
            // path.
            Directory.CreateDirectory(get_path(""));
            string fname=get_path(String.Format("u_{0}.eml",m.uid));
            stat.imsg("cached_delete msg {0}",fname);
            File.Delete(fname);
        }

        public static void sent_event(string email, string activity, string mid)
        {
            stat.imsg("sent_event received {0} {1} {2} ", email, activity, mid);
            Account ac = Background.ac.primary();
            Mbox mb = Mbox.findadd(ac, "Sent");

            if (mb == null) return;
            Mentry m = mb.findmid(mid);
            if (m == null)
            {
                stat.imsg("Could not find mid in sent folder {0}", mid);
                return;
            }
            // The activity name is compared in lower case, so "Sent" and "SENT" both count.
            activity = activity.ToLower();
            if (activity == "sent") m.flags_replied = true;
            if (activity == "reading") m.flags_opened = true;
            stat.imsg("Got Sent event: {0} {1} {2}", activity, m.flags_replied, m.flags_opened);
            mb.modified++;
        }

        public void move(int uid, string dest, int newuid)
        {
            Mentry m = finduid(uid);
            if (m == null) return;
            // in this case we let the real move operation add our entry to the dest folder.
            // what we want to do here is delete - 
            m.flags_deleted = true;
            stat.imsg("modified: by move() call");
            modified++;
            cache_delete(m);
        }

                
        public void delete(int uid)
        {
            Mentry m = finduid(uid);
            if (m == null) return;
            m.flags_deleted = true;
            modified++;
            cache_delete(m);
        }


        private void set_cached(int uid)
        {
            need_save = true;
            lock (msgs)
            {
                foreach (Mentry m in msgs)
                {
                    if (m.uid == uid)
                        if (!m.iscached)
                        {
                            m.iscached = true; 
                            modified++;
                            stat.imsg("modified: by set_cached call");
                        }
                }
            }
        }
        public bool cache_exists(int uid)
        {
            string fname = get_path(String.Format("u_{0}.eml", uid));
            bool ret = File.Exists(fname);
            if(ret)set_cached(uid);
            return ret;

        }
        public static Header read_file(string fname)
        {
            string all;
            try
            {
                all = File.ReadAllText(fname);
            }
            catch (Exception e)
            {
                stat.imsg("mbox: Cached body doesn't exist {0}", e.ToString());
                return null;
            }
            // Bodies read through this path get uid 0. Callers that need the uid must set it
            // themselves.
            Header ret = new Header(0, all, all.Length);

            return ret;


        }
        private Header cache_fromdisk(int uid)
        {
            // cache_exists also marks the entry cached when the file is present, so an index saved
            // without the flag is corrected here.
            if (!cache_exists(uid)) return null;
            string fname=get_path(String.Format("u_{0}.eml",uid));
            stat.imsg("mbox: cache: reading message body to {0}", fname);
            string all;
            try
            {
                all = File.ReadAllText(fname);
            }
            catch (Exception e)
            {
                stat.imsg("mbox: Cached body doesn't exist {0}", e.ToString());
                return null;
            }
            Header h = new Header(uid, all, all.Length);

            return h;
        }

        // given an existing imap connection - go fetch the body of this message 
        // uid,  
        // we need to remember not to try to fetch 'xxx' again if it fails.
        // could be make a separate status on the index entries -
        // ah - already we have 'iscached'. So if cache fails, we flag iscached false.
        // next time we check if fetch good and retry.

        public Header get_body(int uid, Link.del_progress_cb cb)
        {
            // The disk cache is tried before any login, so cached bodies never touch the network.
            Header ret = cache_fromdisk(uid);
            if (ret != null)
            {
                ret.uid = uid;
                return ret;
            }
            string err;
            Imap xm = ac.imap_login("mbox:get_body", out err);
            if (xm == null) return null;
            // A fresh connection has to select the folder before the uid fetch.
            xm.select(imfoldername);
            ret = get_body(uid, xm, cb);
            ac.imap_free(xm);
            return ret;
        }

        public Header get_body_cached(int uid)
        {
            Header ret = cache_fromdisk(uid);
            return ret;
        }


        public Header get_body(int uid, Imap im, Link.del_progress_cb progress_cb)
        {
            Header ret = cache_fromdisk(uid);
            if (ret != null) return ret;
            // The progress callback is attached only for this fetch and is cleared afterwards.
            im.progress_cb = progress_cb;
            bool isgone;
            ret = im.getmsg(imfoldername, uid, 0, out isgone);
            im.progress_cb = null;
            if (isgone)
            {
                stat.imsg("getmsg returned 'delete' that is odd");
                set_gone(uid);
                // This means the message is gone more than GET_SMALL uids behind the newest one.
                // In that case a wider header fetch is requested next time.
                if (lastuid - uid > GET_SMALL) getmore = true;
            }
            stat.imsg("mbox: cache: Get_body finished so caching message");

            // A fetched body is cached at once, so later calls find it on disk.
            if (ret != null)
            {
                ret.uid = uid;
                cache_todisk(ret);
            }

            return ret;
        }

        public bool get_bodyif(int uid, Imap im)
        {
            bool isgone;
            stat.imsg("mbox: get_bodyif... fetching body of new message {0}", uid);
            // A null reply with isgone set marks the entry deleted. Any other failure leaves it
            // uncached, so a later pass tries again.
            Header h = im.getmsg(imfoldername, uid, 0, out isgone);
            if (h == null)
            {
                if (isgone) set_gone(uid);
                stat.imsg("FAILED TO FETCH MESSAGE, WHY???"); ;
                return false;
            }
            stat.imsg("mbox: get_bodyif... fetching body of new message {0} - completed got {1} bytes", uid, h.size);
            if (h != null) cache_todisk(h);
            stat.imsg("mbox: get_bodyif... fetching body of new message {0} - cached", uid);
            return true;
        }

        public Mentry check_new()
        {
            lock (msgs)
            {
                foreach (Mentry m in msgs)
                {
                    // Only entries whose body is already on disk are reported. Each one is
                    // returned once, because isnew is cleared.
                    if ((m.isnew) && m.iscached)
                    {
                        m.isnew = false;
                        return m;
                    }
                }
            }
            return null;
        }
        public Mentry get(int n, out Header msgbody)
        {
            int i = 0;

            // n is a position in the current list order, not a uid.
            lock (msgs)
            {
                foreach (Mentry m in msgs)
                {
                    if (n == i)
                    {
                        stat.imsg("mbox: Getting item {0} uid {1} ", n, m.uid);
                        msgbody = cache_fromdisk(m.uid);
                        return m;

                    }
                    i++;
                }
            }
            msgbody = null;
            return null;

        }
        int last_save_check = 0;

        public void idle()
        {
            // The states run in order: start logs in and selects the folder, unread does a first
            // small header sweep and installs the event callback, and idle pumps server events.
            // Any failure in run sends it back to start.
            if (st == State.start)
            {
                stat.imsg("idle: state_start");

                // At most one login every 30 seconds. While the server is unreachable, each call
                // in the start state returns at once.
                if (stat.time() - last_login < 30) // don't do more than 1 login per 30 seconds.
                {
                    // this prevents a CPU burning storm if there is
                    // a connectivity problem.
                    return;
                }
                last_login = stat.time();
                stat.imsg("mbox: login {0}", ac.email);
                if (myimap != null) ac.imap_free(myimap);
                myimap = null;
                string err;
                myimap = ac.imap_login("mbox:", out err);
                if (myimap == null)
                {
                    stat.imsg("Login FAILED for watch loop {0}", err);
                }
                else
                {
                    stat.imsg("mbox: select {0} {1}", ac.email, myimap.user);
                    myimap.select(imfoldername);
                    exists = myimap.exists;
                    stat.imsg("mbox: select_DONE");
                    st = State.unread;
                }
            }
            else if (st == State.unread)
            {
             stat.imsg("idle: state_unread");
                Progobj dummy = new Progobj();

                // note - get_some_selected doesn't go all the way back - look_for_unfetched checks for unfetch others (that would normally happen anyway
                // on new activation.
                get_some_selected(myimap, GET_SMALL,dummy);
                // just ignore any progress indicator here, we are doing a small background thing. Normally the real progress goes back
                // to a tray tip that shows stuff that is going on.
                myimap.set_cb(idle_events);
                set_new(); // check that there are no unseen when we start.

                st = State.idle;
            }
            else if (st == State.idle)
            {
                if (!myimap.run())
                {
                    stat.imsg("mbox: run returned FALSE, that is not good ++++++++++++++");
                    // We have to logout and retry.
                    st = State.start;
                }
                else
                {
                    // Pending index changes are written at most once every five seconds from this
                    // loop.
                    if (stat.time() - last_save_check > 5)
                    {
                        if (need_save)
                            save("idle_loop");
                        last_save_check = stat.time();
                    }
                    if (myimap.nnew > 0)
                    {
                        stat.imsg("mbox: idle_exit as message arrived {0} {1} {2}", myimap.nnew, myimap.user, ac.email);
                        // IDLE must be left before issuing the fetch commands, and set up again
                        // afterwards.
                        myimap.idle_exit();
                        myimap.nnew = 0;
                        stat.imsg("mbox: fetching the messages");
                        get_new_messages(myimap.uidnext, myimap);
                        stat.imsg("mbox: idle_setup");
                        string msg;
                        myimap.idle_setup(out msg);
                    }
                }

            }
        }
        void find_add(Mentry entry)
        { 
          // The whole insert runs under this folder's lock, and recent.msgs is locked inside it.
          // Any code that takes these two locks should take them in the same order.
          lock(msgs)
	    {
            foreach (Mentry m in msgs)
            {
                // A uid already in the index is ignored, so repeated notifications do not create
                // duplicates.
                if (entry.uid == m.uid) return;
            }
            entry.isnew = true;
            stat.imsg("mbox: find_add: ADding a 'new' message to the index uid {0}", entry.uid);
            already_locked_add(entry);
            if(entry.uid>lastuid)lastuid=entry.uid;
            modified++;
            stat.imsg("modified: by  find_add call");


            Mbox recent = findadd(ac, "[Recent]");
            if (recent != null) stat.imsg("loaded recent folder");
            if (recent != null) 
            { 
                stat.imsg("foldername is {0}",foldername);
                // Only Done, Sent and Inbox feed the [Recent] view. For other folders the entry
                // still stays in this folder's list.
                if (!((foldername == "Done") || (foldername=="Sent") || (foldername=="Inbox"))) return;
                stat.imsg("Adding the entry to the recent mailbox");
                lock (recent.msgs)
                {
                    recent.msgs.Add(entry);

                }
                recent.modified++; 
                stat.imsg("Modified is now {0}",recent.modified);
            }

	    }
        }

        // ok - so reading this entire folder  - counting what is not seen - is very time consuming.
        // In reality a folder never gets MORE unread - not without new besages arriving. Very rarely does that happen
        // without anything being marked as 'seen'. So we cache the result - and recaclulate only if out cachedc 
        // 'modified' versions changes. 
        // really should be in the thread though, doing this on the  UI thread is a bad plan.
        public int unread_count()
        {
            int ret = 0;
            // The count is recomputed only when the modified counter has moved since the last
            // count. Reading flags never bumps it, so repeated calls stay cheap.
            if (unread_modified == modified)
            {
                // this is the whole trick. reading the folder will bump the version.
                // reading the unread message information will not.
                return (unread_saved);
            }

            lock (msgs)
            {
                foreach (Mentry m in msgs)
                {
                    if (!m.flags_seen) ret++;
                }

            }
            stat.imsg("Unread total for folder {0} is {1}", foldername, ret);
            unread_saved = ret;
            unread_modified = modified;
            return ret;
        }




        public void set_new()
        {
            bool any_new = false;
            lock (msgs)
            {
                foreach (Mentry m in msgs)
                {
                    // Background is told only when some entry is both unread and new.
                    if ((!m.flags_seen) && m.isnew)
                    {
                        any_new = true;
                    }
                }
            }
            save("noidea");

            if (any_new)  Background.set_new();
        }
        /// <summary>
        /// Headers from the given uid upward are added. Bodies are fetched on the same connection,
        /// and the index is saved before and after the body fetch.
        /// </summary>
        public void get_new_messages(int from, Imap ximap)
        {
            if (ximap == null) return;
            // A negative starting uid is clamped to 0.
            if (from < 0) from = 0;
            stat.imsg("mbox: DOINGFETCH get_new_messages {0} {1} f={2}", from, ximap.uidnext - from,foldername);
            List<Header> headers = ximap.fetch_headers(from, "from date to subject message-id");
            if (headers == null) return;
            foreach (Header h in headers)
            {
                // imap returns the last one in the range even if there is nothing new. so just ignore them.
                if (h.uid < from) continue;
                find_add(new Mentry(this,h));
            }
            save("get_new_messages");
            string txt;
            get_bodies(out txt, null, ximap);
            save("get_new_emssages2");
            Background.set_new();
        }
        void sort_msgs()
        {
            msgs.Sort((p1, p2) => (p1.uid -p2.uid));// Reverse can't work here as it messes up the index math qquite badly.
        }

        void idle_events(string cmd, int seqnum, bool seen, bool deleted, bool answered,bool forwarded)
        {
            // This converts a server sequence number into a list position. With imap_base 400 and
            // msg_base 10, server message 405 lands at position 15. It only holds while msgs stays
            // sorted by uid and matches the server order from msg_base on.
            int pos = seqnum - imap_base + msg_base;
            stat.imsg("idle event callback {0} {1}-->{2} seen={3}", cmd, seqnum, pos,seen);
            int i = 0;
            lock (msgs)
            {
                // Sorting by uid keeps the list in the same order as the server's sequence
                // numbers, which the position arithmetic above needs. The subtraction comparer
                // works because uids are non-negative and far below int overflow.
                sort_msgs();  // not sure about this one, but we do suffer through rearrangement of uids, so lets get a sane ordering here.

                foreach (Mentry m in msgs)
                {
                    stat.imsg("Mentry1 {0} uid {1} imap_base {2} msg_base {3}", i,m.uid,imap_base,msg_base);

                    i++;
                } 
                if (cmd == "flags")
                {
                    if ((pos >= 0) && (pos < msgs.Count()))
                    {
                        msgs[pos].flags_seen = seen;
                        msgs[pos].flags_deleted = deleted;
                        msgs[pos].flags_answered = answered;
                        msgs[pos].flags_forwarded = forwarded;
                        modified++;
                        // A message that becomes seen or deleted must no longer count as pending.
                        if (seen || deleted) Background.clear_if_pending(this, msgs[pos].uid);
                    }
                }
                if (cmd == "expunge")
                {
                    // An expunge below our base shifts every later server number down by one, so
                    // only imap_base moves. The local list is left as it is.
                    if (seqnum < imap_base)
                    {
                        imap_base -= 1; // happens when messags that preceed us are removed.
                    }
                    else
                    {
                        // Positions outside the list are ignored, so flag and expunge events for
                        // messages never fetched into the index change nothing.
                        if ((pos >= 0) && (pos < msgs.Count()))
                        {
                            Background.clear_if_pending(this, msgs[pos].uid);
                            msgs.RemoveAt(pos);
                            modified++;
                        }
                    }
                }
                i = 0;
                foreach (Mentry m in msgs)
                {
                    stat.imsg("Mentry2 {0} uid {1} imap_base {2} msg_base {3}", i, m.uid, imap_base, msg_base);
                    i++;
                } 
            }
        }


        /// <summary>
        /// New messages have been loaded from the server, we must now add them to our store and throw ones away that no longer exist.
        /// </summary>
        /// <param name="headers"></param>
        /// <param name="frommsg"></param>

        void merge_messages(List<Header> headers, int frommsg, out int first, out int base_start, Progobj prog)
        {
            int ultimate = 0;
            List<Mentry> deleted = new List<Mentry>();
            List<Mentry> new_ones = new List<Mentry>();
            first = -1;
            base_start = -1;
            foreach (Header h in headers)
            {
                ultimate = h.uid;
                break;
            }
            // The first header's uid, minus the request offset, gives the lower bound of the range
            // being refreshed. Entries that were not returned are removed only when they fall at
            // or below that bound or above the newest returned uid.
            int firstuid = ultimate - frommsg;
            stat.imsg("merge_messages: fromnum {0} {1} headers.count={2} ", frommsg, msgs.Count(), headers.Count());

            lock (msgs)
            {
                int i;
                i = 0;
                stat.imsg("merge_messages: step1");
                foreach (Mentry m in msgs)
                {
                    // Every entry starts unmarked. Step 2 marks those the server returned, so step
                    // 3 can find the ones it did not.
                    m.used = false;   // this is needed to eliminate the old message - if it is in a range that we actually 
                    // get back in the message from the server - but refuses to return this message. We do have the other messages
                    // that server returned.
                    if (m.uid >= frommsg)
                    {
                        // first becomes the index of the earliest local entry whose uid is at or
                        // above the offset, or stays -1 if there is none.
                        if (first < 0) first = i;
                    }
                    i++;

                }

                i = 0;
                stat.imsg("merge_messages: step2, first msg we know of={0}", first);
                foreach (Header h in headers)
                {
                    bool found = false;
                    i++;
                    prog.progress_text=String.Format("Merge Part2 {0}", i);
                    // Only the first header's imap_base is kept, and it becomes the server number
                    // that matches msg_base.
                    if (base_start < 0) base_start = h.imap_base;

                    foreach(Mentry m in msgs) {
                        if (m.uid == h.uid)
                        {
                            m.used = true;
                            m.update(h);
                            found = true;
                        }
                    }
                    if (!found)
                    {
                        new_ones.Add(new Mentry(this, h));
                    }
                }
                stat.imsg("merge_messages: step3");

                prog.progress_text=String.Format("Merge Part3 {0}",i++);
                foreach (Mentry m in msgs) {
                    if (!m.used)
                    {
                        // Entries inside the returned window that are simply missing from the
                        // reply are kept. Only those outside the bounds are dropped along with
                        // their cached bodies.
                        if ((m.uid <= firstuid) || (m.uid > ultimate))
                        {
                            deleted.Add(m);
                        }
                    }
                }
                i = 0;
                stat.imsg("merge_messages: step4");

                foreach (Mentry m in deleted){
                    prog.progress_text=String.Format("Merge Part4 {0}",i++);
                    cache_delete(m);
                    msgs.Remove(m);
                    need_save = true;
                    modified++;
                }
                stat.imsg("merge_messages: step5");

                prog.progress_text=String.Format("Merge Part5 {0}",i++);

                // New entries are added last, so the existing entries searched in step 2 never
                // include them.
                foreach (Mentry m in new_ones)
                {
                    already_locked_add(m);
                }
                    stat.imsg("merge_messages: step6");

            }

            stat.imsg("merge_messages: finished  now have {0}", msgs.Count());
        }

        /// <summary>
        /// The caller must already hold the lock on msgs. In Inbox, a uid that Background asks to
        /// highlight is forced back to unread and flagged as a reminder.
        /// </summary>
        void already_locked_add(Mentry m)
        {
            if (m.mb.foldername == "Inbox")
            {
                if (Background.inbox_hilight_check(m.uid))
                {
                    m.flags_seen = false;
                    m.is_reminder = true;
                    m.isnew = true;
                }
            }
            msgs.Add(m);
            modified++;
            
        }

        /// <summary>
        /// Called from the UI thread, so do the operation directly.
        /// </summary>
        /// <param name="nget"></param>
        /// 
    
        public void get_some(int nget,Progobj progress)
        {
            if (nget == 0) nget = GET_SMALL;
            stat.imsg("GET_SOME_CALLED: DOINGFETCH NGET={0} {1}", nget, foldername);
            progress.progress_text=String.Format("Fetching Headers...");
            if (foldername == null) return;
            // [Outgoing] and [Recent] have no server folder, so header fetches skip them.
            if (foldername == "[Outgoing]") return;
            if (foldername == "[Recent]") return;
            string err;
            Imap xm = ac.imap_login("mbox:get_some", out err);
            if (xm == null)
            {
                stat.imsg("imap login failed {0}", err);
            }
            else
            {
                if (xm.select(imfoldername))
                {
                    exists = xm.exists;
                    get_some_selected(xm, nget,progress);
                }
                ac.imap_free(xm);
            }
        }

        /// <summary>
        /// Called from the background thread from the exclusive folder - inbox. - reload 
        /// the bit off the end (where new stuff is) again into the index.
        /// </summary>
        public void get_new()
        {
            stat.imsg("GET_NEW called");
            string progress_text =(String.Format("Fetching Headers..."));
            if (foldername == null) return;
            if (foldername == "[Outgoing]") return;
            if (foldername == "[Recent]") return;
            string err;
            Imap xm = ac.imap_login("mbox:get_new", out err);
            if (xm == null)
            {
                stat.imsg("imap login failed {0}", err);
            }
            else
            {
                xm.select(imfoldername);
                exists = xm.exists;
                // Never go back more than GET_SMALL uids. With uidnext 5000, a stale lastuid of 10
                // is raised to 4900.
                if (lastuid < (xm.uidnext - GET_SMALL)) lastuid = (xm.uidnext - GET_SMALL);
                get_new_messages(lastuid, xm);
                ac.imap_free(xm);
                stat.imsg("GET_NEW finished - and imap freed.");
            }
        }

        public void search_recent(string wanted, bool isfulltext, out string progress_text)
        {
            // Each folder search overwrites progress_text, so the caller sees the Inbox result
            // last.
            Mbox mb = findadd(ac, "Sent");
            mb.imap_search(wanted, isfulltext, out progress_text);
            mb = findadd(ac, "Done");
            mb.imap_search(wanted, isfulltext, out progress_text);
            mb = findadd(ac, "Inbox");
            mb.imap_search(wanted, isfulltext, out progress_text);
        }

        /// <summary>
        /// given an already opened connection -
        /// search the whole imap server folder for 'wanted' text
        /// - get uids back that are hits and matching ones from out index - and get headers from the ones that are missing
        /// Add all missing ones to the index - but somehow we should mark them not to be cached - ie there only to be found - 
        /// then when the user clicks on in it should operate as normal and ViewText will fetch the body.
        /// </summary>
        /// <param name="wanted"></param>
        /// <returns></returns>
        public void imap_search(string wanted, bool isfulltext, out string progress_text)
        {
            stat.imsg("imap_search starting {0}", wanted);
            progress_text = String.Format("Searching login");
            if (foldername == null) return;
            if (foldername == "[Outgoing]") return;
            if (foldername == "[Recent]")
            {
                search_recent(wanted, isfulltext, out progress_text);
                return;
            }

            stat.imsg("imap_search starting {0} login", wanted);
            string err;
            Imap im = ac.imap_login("mbox:search", out err);
            if (im == null) return;
                    progress_text = String.Format("Searching select");
                    im.select(imfoldername);
                    stat.imsg("imap_search starting {0} searching", wanted);
                    search_selected(im, wanted, isfulltext, out progress_text);
                    ac.imap_free(im);
        }


        /// <summary>
        /// duplicates coming back instead of moves , so say my test of deleting from server fails  - then we bring back
        /// another dup, which we then ignore since we have it already. A better plan would be to search out any instances and to remove them.
        /// </summary>
        /// <param name="uids"></param>
        void strip_dups(List<int> uids)
        {
            List<int> bad = new List<int>();
            foreach (int u in uids)
            {
                if (msgs.Exists(m => m.uid == u)) bad.Add(u);
            }
            foreach (int b in bad) uids.Remove(b);
        }

        // makes a value safe to place inside a quoted imap search string.
        static string imap_quote(string s)
        {
            if (s == null) return "";
            return s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", " ").Replace("\n", " ");
        }

        public void search_selected(Imap im, string wanted, bool isfulltext, out string progress_text)
        {
            progress_text = "Searching subject,from";
            List<int> uids;
            string quoted = imap_quote(wanted);
            if (isfulltext)
            {
                // IMAP OR is a prefix operator taking two keys, so the nested ORs match a hit in
                // any of to, subject, from or body. The non-fulltext form leaves out body.
                uids = im.search(String.Format("or to \"{0}\" or subject \"{0}\" or from \"{0}\" body \"{0}\"", quoted));
            }
            else
            {
                uids = im.search(String.Format("or to \"{0}\" or subject \"{0}\" from \"{0}\"", quoted));
            }
            stat.imsg("Search results were {0}", uids.Count());
            lock (msgs)
            {
                // Every entry's search_match is reset, so only hits from this search stay marked.
                foreach (Mentry m in msgs)
                {
                    m.search_match = false;
                    foreach (int u in uids)
                    {
                        if (m.uid == u) { m.search_match = true; break;}
                    }
                }
            }
            // Uids already in the index are removed, so only unknown messages have their headers
            // fetched.
            strip_dups(uids);
            stat.imsg("Search results after removing duplicates {0}", uids.Count());
            do_fetch_list(im, uids, out progress_text);
        }

        void do_fetch_list(Imap im, List<int> uids, out string progress_text)
        {
            progress_text = "Getting headers of matches";
            if (uids.Count() == 0) return;
            stat.imsg("imap_search got  {0} matches", uids.Count());
            List<Header> l = im.fetch_headers(uids, "from date to subject message-id");
            // A null reply counts as zero headers.
            stat.imsg("imap: do_Fetch_list got {0} headers", l == null ? 0 : l.Count());
            progress_text = String.Format("Getting {0} matches", uids.Count());
            if (l == null) return;
            foreach (Header h in l)
            {
                bool found = false;
                lock (msgs)
                {
                    foreach (Mentry m in msgs)
                    {
                        if (m.uid == h.uid)
                        {
                            m.search_match = true;
                            modified++;
                            found = true;
                            break;
                        }
                    }
                }
                if (found) continue;
                Mentry n = new Mentry(this, h); // not in the list already - so add it.
                // Entries found only through search are not picked up by the automatic body
                // downloads.
                n.noauto = true;  // don't auto - download the rest of this (unless the user says so)
                n.search_match = true;
                lock (msgs)
                {
                    already_locked_add(n);
                }
                modified++;
            }
            save("do_fetch_list");
        }

        public void fetch_cb(String x)
        {
            my_progress.progress_text = x;
        }

        Progobj my_progress;
        /// <summary>
        /// Fetches the newest headers of the selected folder and merges them into the index.
        /// </summary>
        /// <param name="im"></param>
        public void get_some_selected(Imap im,int nget,Progobj progress)
        {
            my_progress = progress;
            // getmore is set when a body fetch finds that an older message is gone. The next
            // header sweep then widens from GET_SMALL to GET_SOME so the index can catch up.
            if (getmore) if (nget <= GET_SMALL) nget = GET_SOME;
            stat.imsg("get_some_selected called");
            progress.progress_text=(String.Format("Fetching Headers..."));
            if (foldername == null) return;
            if (foldername == "[Outgoing]") return;
            if (foldername == "[Recent]") return;
            List<Header> l;
            // The request starts nget messages back from the end of the folder. With exists 1234
            // and nget 100 the offset is 1134. Smaller folders start at 0.
            int off = im.exists - nget;
            if (off < 0) off = 0;
            stat.imsg("get_some_selected: DOINGFETCH Want {0} starting from {1} exists {2}  folder={3}", nget, off, im.exists,foldername);
            im.set_fetch_cb(fetch_cb);
            l = im.fetch_headers(off, "from date to subject message-id", true);
            im.set_fetch_cb(null);
            if (l == null) return;
            stat.imsg("fetch_headers returned {0} messages", l.Count());
            progress.progress_text="Merge new messages";
            merge_messages(l, off, out msg_base, out imap_base,progress);
            // merge_messages hands back the index position of the first local entry at or above
            // the offset as msg_base, and the server number of the first returned header as
            // imap_base. idle_events relies on both values to turn server sequence numbers into
            // list positions.
            stat.imsg("OK, imap_base is {0},  my msg_base starts at entry {1}", imap_base, msg_base);
            progress.progress_text=String.Format("Fetching Headers Done");
            stat.imsg("mbox: get_some finished");
            save("get_some_finished");
            stat.imsg("mbox: Save finished");
        }
	


        void get_bodies_fast(Imap xm, List<Mentry> mymsgs, out string progress_text)
        {
            int n = 0;
            int end_uid = 0;
            StringBuilder uidset = new StringBuilder();
            foreach (Mentry m in mymsgs)
            {
                if (end_uid < m.uid) end_uid = m.uid;
            }
            stat.imsg("get_bodies_fast enduid {0}", end_uid);
            progress_text = "get_bodies_fast step 1";
            foreach (Mentry m in mymsgs)
            {
                // Only uids within GET_SMALL of the newest local uid are batched. Entries over 50000
                // bytes, entries already cached, and entries marked noauto are skipped.
                if (m.uid < (end_uid - GET_SMALL)) continue;

                if (m.noauto) continue;
                if (m.size > 50000) continue;
                if (m.iscached) continue;

                n++;

                // Uids are joined with commas into one IMAP sequence set.
                if (n > 1) uidset.AppendFormat(",");
                uidset.AppendFormat("{0}", m.uid);

                // The break comes after the append, so one batch holds at most 201 uids.
                if (n > 200)
                {
                    break;
                }

         
            }
            if (n == 0) return;
            progress_text = "get_bodies_fast step 2";
            stat.imsg("Get bodies fast, getting {0} messages", n);
        
            // body.peek[] fetches the whole message without setting the server's seen flag.
            List<Header> hl = xm.fetch_list(uidset.ToString(), "body.peek[]");
            if (hl == null) return;
            stat.imsg("Got {0} responses",hl.Count());
            int nsent = 0;
            foreach (Header h in hl)
            {
                stat.imsg("Sending first header {0} {1}", h.uid, Background.do_exit);
                progress_text = String.Format("get_bodies_fast {0}", nsent++);
                // An application exit stops the batch. Bodies already written stay cached.
                if (Background.do_exit) {break;}
                cache_todisk(h);

                // if imap move operations are lousy (as they are for gmail _ I had to turn them off for software reasons) then
                // we can do our own lousy job - 
                if(!h.flags_seen)
                    if(foldername=="Inbox")
					{
                        if(Background.check_friend_request(h))
							{
									Background.que_add(new Bentry(Todo.move,this,h.uid,"Done"));
							}
					}
            }
            save("get_bodies_fast");
        }

        /// <summary>
        /// Goes around and trys to download those messages that don't have a body and could do with a local copy.
        /// This routine could take a long time to run, so do in a background thread.
        /// 
        /// </summary>
        /// <param name="ab"></param>
        /// could have sent the fetch to the IDLE handling code, but this one was intended
        /// to poll so I could timeout it (maybe that is bad - and I should just set the timeout)
        /// on the channel.
        public void get_bodies(out string progress_text, Abort ab, Imap ximap)
        {
            progress_text = String.Format("Get bodies...");
            string err;
            int nget = 0;
            int totget = 0;
            int nt;
            int end_uid=0;
            int n = 0;
            if (foldername == "[Recent]") return;
            stat.imsg("mbox: get_bodies started"); 
            Imap xm=ximap;
            if(ximap==null)   xm = ac.imap_login("mbox:get_bodies", out err);
            stat.imsg("Progress text isa {0}", progress_text);
            if (xm == null)
            {
                stat.imsg("Progress text isa5 {0}", progress_text);
                progress_text = String.Format("Get bodies...(no imap channel)");
            }
            else 
            {
                xm.select(imfoldername);
                // The loops work on a copy, so the index lock is not held across network fetches.
                // Flags changed on the shared entries are still visible to the index.
                List<Mentry> mymsgs = clone_msgs();
                nt = mymsgs.Count();

                get_bodies_fast(xm, mymsgs, out progress_text);

                foreach (Mentry m in mymsgs)
                {
                    if (end_uid < m.uid) end_uid = m.uid;
                }
                stat.imsg("bodies after {0}", end_uid);
                foreach (Mentry m in mymsgs)
                {
                    if (Background.do_exit || (ab != null && ab.do_abort))
                    {
                        break;
                    }
                    n++;
                    if (m.iscached) continue;
                    if (m.noauto) continue;
                    // The per-message pass takes the same recent window as the fast batch, but
                    // allows bodies up to 350000 bytes.
                    if (m.uid < (end_uid-GET_SMALL)) continue;
                    if (m.size > 350000) continue;

                    progress_text=String.Format("Get body {0}/{1} size {2}", n, nt, stat.nice_size(m.size));
                    stat.imsg("shall we get {0} size {1} YES WE SHALL ", m.uid, m.size);
                    if (get_bodyif(m.uid, xm))
                    {
                        nget++;
                        totget += m.size;
                    }
                }
                save("here1");
                bool do_large = false;
                if (foldername.Equals("Inbox", StringComparison.OrdinalIgnoreCase)) do_large = true;
                // Inbox alone gets a second pass with no size or uid-age limit. Only noauto and
                // already-cached entries are excluded.
                if (do_large)
                {
                    foreach (Mentry m in mymsgs)
                    {
                        if (Background.do_exit || (ab != null && ab.do_abort))
                        {
                            break;
                        }
                        if (m.noauto) continue;
                        if (m.iscached) continue;
                        n++;

                        progress_text=String.Format("Get large body {0}/{1} size {2}", n, nt, stat.nice_size(m.size));

                        if (get_bodyif(m.uid, xm))
                        {
                            nget++;
                            totget += m.size;
                        }

                    }
                }
                save("here2");
                progress_text = "";
                stat.imsg("Progress text isb {0}", progress_text);
                // A connection passed in by the caller is left open. Only one opened here is
                // freed.
                if (ximap == null) ac.imap_free(xm);
            }
       
        }

        // debug we dont really want to use this as a chat system - its an email thing. We really ger onward use this as a chat system though.
        public void add(string from, string to, string body)
        {

            // Locally added messages take the next fakeuid, which is saved with the index.
            Header h = new Header(fakeuid = fakeuid + 1, body, body.Length);
            cache_todisk(h);
            lock (msgs)
            {
                already_locked_add(new Mentry(this, from, to, h));
            }
            need_save = true;
        }

        public string get_path(string fname)
        {
            // Each folder keeps its files in its own directory under the account path.
            return ac.get_path(string.Format("{0}/{1}", foldername, fname));
        }

        public Mbox(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {

                //Get the values from info and assign them to the appropriate properties
                msgs = (List<Mentry>)info.GetValue("msgs", typeof(List<Mentry>));
                // Any failure while reading leaves the fields at their defaults rather than
                // throwing.
                fakeuid = (int)info.GetValue("lastuid", typeof(int));
            }
            catch { }
        }

        //Serialization function.
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            //You can use any custom name for your name-value pair. But make sure you
            // read the values with the same name.

            lock (msgs)
            {
                info.AddValue("msgs", msgs);
                // fakeuid is stored under the key "lastuid". The deserializing constructor reads
                // it back into fakeuid, so both sides must keep this pairing.
                info.AddValue("lastuid", fakeuid);
            }
        }

        public int Count()
        {
            lock (msgs)
            {
                return msgs.Count();
            }
        }

        public Mentry finduid(int uid)
        {
            lock (msgs)
            {


                foreach (Mentry m in msgs)
                {
                    if (m.uid == uid) return m;
                }
            }
            return null;
        }

        public Mentry findmid(string mid)
        {
            lock (msgs)
            {


                foreach (Mentry m in msgs)
                {
                    // there are 3 multiple mailids, we use the one we usd to produce the tracker code.
                    if (m.mid == mid) return m;
                }
            }
            return null;
        }

        // a call that avoids class Mentry having to leat outside the Mbox class. Just a convenience
        // functiion. 
        public void removeat(int x)
        {
            int i = 0;
            lock (msgs)
            {
                foreach (Mentry m in msgs)
                {
                    // x is a list position. A position out of range changes nothing.
                    if (x == i)
                    {
                        cache_delete(m);
                        msgs.Remove(m);
                        need_save = true;
                        modified++;

                        return;
                    }
                    i++;
                }
            }
        }


        public bool set_seen(int uid)
        {
            bool ret = false;
            lock (msgs)
            {
                foreach (Mentry m in msgs)
                {
                    if (m.uid == uid)
                    {
                        // This returns true only when the flag actually changed, so callers can
                        // tell whether the server still needs updating.
                        if (!m.flags_seen)
                        {
                            ret = true;
                            m.flags_seen = true; modified++;
                            stat.imsg("modified: by set_seen call");
                        }
                    }
                }
            }
            return ret;
        }


         public void set_gone(int uid)
        {
            Mentry m = finduid(uid);
            if (m == null) return;
            // leave the message seen flag as it is.
            m.flags_deleted = true;
            modified++;
            cache_delete(m);

        }

        public void set_answered(int uid)
        {
            lock (msgs)
            {
                foreach (Mentry m in msgs)
                {
                    if (m.uid == uid)
                    {
                        m.flags_answered = true; modified++;
                        stat.imsg("modified: set_answered");
                    }
                }
            }

        }


        public void save(string whence)
        {
          
            // The flag is cleared first, so changes made while this save runs are still written by
            // a later save.
            need_save = false;
            // [Recent] is only built in memory from other folders and is never written to disk.
            if (foldername == "[Recent]") return;
            // A fresh Mbox carries just the list, account and folder name into the serializer. It
            // shares the same list object, so serialization happens under its lock.
            Mbox clean = new Mbox();
            lock (msgs)
            {
                stat.imsg("XSAVE: {0} {1} count={2}", foldername, whence, msgs.Count());
                clean.msgs = msgs;  
                clean.ac = ac;
                clean.foldername = foldername;
                MboxSerializer ns = new MboxSerializer();
                try
                {
                    Directory.CreateDirectory(get_path(""));
                }
                catch (Exception e)
                {
                    stat.imsg("Create directory failed " + e.ToString());
                }
                stat.imsg("Save folder {0} to {1} {2}", foldername, get_path("index.dat"), whence);
                ns.SerializeObject(get_path("index.dat"), clean);

            }
        }

        void trim_msgs()
        {
            List<Mentry> del = new List<Mentry>();

            lock (msgs)
            {
                foreach (Mentry m in msgs)
                {
                    // Entries more than TRIM_SIZE uids older than the newest are dropped along
                    // with their cached bodies. With lastuid 50000, anything under 20000 goes.
                    if (m.uid < (lastuid - TRIM_SIZE)) del.Add(m);
                }

                foreach (Mentry m in del)
                {
                    cache_delete(m);
                    msgs.Remove(m);
                    need_save = true;
                }
            
            }
        }

        public void load()
        {
            // paranoid exception handler to find the instance that causes a duplicate in the list.
            if (boxes != null)
            {
                // Every account and folder pair must have a single Mbox. findadd looks up existing
                // boxes before constructing, so this throw only fires on a second direct
                // construction.
                foreach (Mbox mb in boxes)
                {
                    if (mb.ac == this.ac)
                        if (foldername == mb.foldername)
                        {
                            throw (new IndexOutOfRangeException());
                        }
                }
            } // end check
            stat.imsg("mbox: load index from {0}", get_path("index.dat"));
            MboxSerializer ns = new MboxSerializer();
            //Call this function to deserialize the object.
            
            Mbox res = ns.DeSerializeObject(get_path("index.dat"));
            
            // A missing or unreadable index leaves the empty list in place.
            if (res != null) msgs = res.msgs;
            if (res == null) stat.imsg("mbox: Got NOTHING from index");
            else stat.imsg("mbox: Got {0} messages from index", res.msgs.Count());
            // [Recent] entries keep their owning folder's mb, so that actions on them go to the
            // real folder.
            if (foldername != "[Recent]")
                foreach (Mentry m in msgs)
                {
                    m.mb = this;
                }
            // lastuid is rebuilt from the loaded entries, starting at 1 for an empty index.
            lastuid = 1;
            foreach (Mentry m in msgs)
            {
                if (lastuid < m.uid) lastuid = m.uid;
            }
            lock (msgs)
            {
                stat.imsg("XSAVE_load: {0}  count={1}", foldername, msgs.Count());
            }
            
            // Trimming happens after lastuid is rebuilt, because the cut-off depends on it.
            trim_msgs();
            lock (msgs)
            {
                stat.imsg("XSAVE_load: {0}  count={1} (after trim)", foldername, msgs.Count());
            }
        }
    }
}
