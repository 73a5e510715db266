/*
 * Wraps one MailKit IMAP client behind plain string and int methods: login connects and
 * authenticates, select opens a folder and hooks its events, and the fetch, search, copy, move,
 * store, delete and append commands then work by uid on that selected folder. Each command passes
 * through ready(), which ends any running IDLE and checks the connection, and each exception
 * passes through fail(), which logs it and, when the connection is gone, drops it from the static
 * live list and records the error for imap_ok. Folder events from MailKit only update exists and
 * nnew or queue entries. A caller looping on run() keeps IDLE going (or polls with NOOP), waits on
 * signal, and hands the queued events to the set_cb callback on its own thread. The live list and
 * last_error are shared by all instances and guarded by locking live.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MailKit.Security;
using MimeKit;

namespace zalrador
{
    /// <summary>
    /// One IMAP connection (MailKit underneath). Every network error is caught and logged; the
    /// methods report it through their return value and a broken connection makes netisopen()
    /// false. While IDLE runs on a background task no other command may be sent: every command
    /// leaves IDLE first.
    /// </summary>
    public class Imap
    {
        /// <summary>
        /// Receives every log line of this connection and, through Plog, every protocol line.
        /// </summary>
        public delegate void cb_log(string line);
        /// <summary>
        /// cmd is "expunge" or "flags"; seq is the 1-based sequence number of the message, and for
        /// "expunge" all four flags are false.
        /// </summary>
        public delegate void cb_idle(string cmd, int seq, bool seen, bool deleted, bool answered, bool forwarded);
        /// <summary>
        /// Receives progress text such as "Fetching headers 50/200" during header fetches.
        /// </summary>
        public delegate void cb_fetch(string text);

        /// <summary>
        /// host and user are set by login before it connects, so even a failed attempt is logged
        /// and counted under them.
        /// </summary>
        public string host = "";
        public string user = "";
        /// <summary>
        /// Only used as a prefix of this connection's log lines.
        /// </summary>
        public string logname = "";
        /// <summary>
        /// The name exactly as passed to select, "" when no folder is open; select and getmsg
        /// compare it by plain string equality.
        /// </summary>
        public string cur_folder = "";
        /// <summary>
        /// Message count of the selected folder, set by select and kept current by the count and
        /// expunge events.
        /// </summary>
        public int exists;
        /// <summary>
        /// One past the newest uid known: set by select, raised by do_fetch, 0 when unknown.
        /// </summary>
        public int uidnext;
        /// <summary>
        /// Messages added since select opened the folder; on_count raises it, a fresh select resets
        /// it to 0, a repeated select of the same folder does not.
        /// </summary>
        public int nnew;
        /// <summary>
        /// Used only by getmsg, through Progress, to report and possibly cancel a download.
        /// </summary>
        public Link.del_progress_cb progress_cb;

        /// <summary>
        /// Null before login and after a failed login, which makes netisopen() false.
        /// </summary>
        private ImapClient client;
        private ImapFolder folder;
        private cb_log log_cb;
        private cb_idle idle_cb;
        private cb_fetch fetch_cb;
        /// <summary>
        /// Seconds of stat.time; age() measures from here, and ready() and run() renew it.
        /// </summary>
        private int last_used = stat.time();
        /// <summary>
        /// When the last NOOP poll ran, for servers without IDLE.
        /// </summary>
        private int last_poll = stat.time();
        /// <summary>
        /// When the current IDLE began; run() restarts IDLE once it is 540 seconds old.
        /// </summary>
        private int idle_started;
        /// <summary>
        /// Progress counters for on_fetched; a total of 0 means the count is unknown and the
        /// progress text shows no total.
        /// </summary>
        private int nfetched, nfetch_tot;
        /// <summary>
        /// Cancelling this token makes MailKit's Idle send DONE and return; a new source is made
        /// for each IDLE.
        /// </summary>
        private CancellationTokenSource idle_done;
        private Task idle_task;
        /// <summary>
        /// Set by on_count and push, waited on by run() for at most a second; being auto-reset, one
        /// Set wakes one wait.
        /// </summary>
        private AutoResetEvent signal = new AutoResetEvent(false);
        /// <summary>
        /// Entries are object[6] in the order of cb_idle's parameters; every access locks events.
        /// </summary>
        private Queue<object[]> events = new Queue<object[]>();

        /// <summary>
        /// Header blocks are written with CRLF line ends.
        /// </summary>
        private static FormatOptions crlf = new FormatOptions { NewLineFormat = NewLineFormat.Dos };
        /// <summary>
        /// Connected instances of every host and user; lock(live) also guards last_error.
        /// </summary>
        private static List<Imap> live = new List<Imap>();
        private static string last_error = null;

        /// <summary>
        /// Under Mono a blocking read on a TLS stream holds a thread-pool thread for as long as it
        /// waits (an IDLE waits for minutes); with the pool's small default the web requests of the
        /// presence loop and the windows then never get a thread and hang.
        /// </summary>
        static Imap()
        {
            // Only raises the minimums to 32: a higher existing value is kept by Math.Max, and the
            // static constructor runs once before the first Imap is used.
            int workers, ports;
            ThreadPool.GetMinThreads(out workers, out ports);
            ThreadPool.SetMinThreads(Math.Max(workers, 32), Math.Max(ports, 32));
        }

        public void set_log(cb_log cb) { log_cb = cb; }
        public void set_fetch_cb(cb_fetch cb) { fetch_cb = cb; }

        /// <summary>
        /// Changing the callback and clearing the queue under the same lock keeps events queued for
        /// an earlier callback from reaching the new one.
        /// </summary>
        public void set_cb(cb_idle cb)
        {
            lock (events)
            {
                idle_cb = cb;
                events.Clear();
            }
        }

        /// <summary>
        /// Seconds since the last command or run() turn.
        /// </summary>
        public int age() { return stat.time() - last_used; }

        /// <summary>
        /// IsConnected only reports the socket; login adds an instance to live only after
        /// authentication.
        /// </summary>
        public bool netisopen() { return client != null && client.IsConnected; }

        /// <summary>
        /// Live (connected) connections for this host and user, pooled or in use.
        /// </summary>
        public static int all_count(string xhost, string xuser)
        {
            lock (live)
            {
                // Broken connections are pruned first, so the count covers only open ones; for
                // example three entries for a host and user with one dropped gives 2.
                live.RemoveAll(i => !i.netisopen());
                return live.Count(i => i.host == xhost && i.user == xuser);
            }
        }

        /// <summary>
        /// False, with the error, while the last connection attempt (or the last connection) failed.
        /// </summary>
        public static bool imap_ok(out string s)
        {
            lock (live)
            {
                // "+OK" stands for no error.
                s = last_error ?? "+OK";
                return last_error == null;
            }
        }

        public static SecureSocketOptions ssl_option(string ssl)
        {
            // Trimmed and lower-cased, so " SSL " gives SslOnConnect; anything but "ssl" or
            // "none", null and "" included, gives StartTls.
            string s = (ssl ?? "").Trim().ToLower();
            if (s == "ssl") return SecureSocketOptions.SslOnConnect;
            if (s == "none") return SecureSocketOptions.None;
            return SecureSocketOptions.StartTls;
        }

        /// <summary>
        /// Strict UTF-8 when the bytes are valid UTF-8 (so 8bit UTF-8 text survives), else
        /// ISO-8859-1, which keeps every byte as one char.
        /// </summary>
        public static string raw_text(byte[] b)
        {
            try
            {
                // throwOnInvalidBytes makes invalid UTF-8 throw a DecoderFallbackException, which
                // is an ArgumentException.
                return new UTF8Encoding(false, true).GetString(b);
            }
            catch (ArgumentException)
            {
                // Code page 28591 maps each byte to the char of the same value, so nothing is
                // lost.
                return Encoding.GetEncoding(28591).GetString(b);
            }
        }

        public static string one_line(string s)
        {
            // Each run of line breaks with the whitespace around it becomes one space, e.g. "bad
            // \r\n  login" gives "bad login"; null gives "".
            return Regex.Replace(s ?? "", @"\s*[\r\n]+\s*", " ").Trim();
        }

        private void log(string fmt, params object[] args)
        {
            // Each line goes both to the program log and to the protocol callback.
            string s = "imap " + logname + ": " + string.Format(fmt, args);
            stat.imsg("{0}", s);
            proto(s);
        }

        private void proto(string s)
        {
            // Read into a local so a set_log(null) on another thread between the check and the
            // call cannot cause a null call.
            cb_log cb = log_cb;
            if (cb == null) return;
            // A failing callback is only noted, so logging can never break the command that logs.
            try { cb(s); }
            catch (Exception e) { stat.imsg("imap: log callback failed {0}", e.Message); }
        }

        /// <summary>
        /// Logs a failed command and returns its text; a dropped connection is also recorded for
        /// imap_ok.
        /// </summary>
        private string fail(string what, Exception e)
        {
            // IDLE faults arrive wrapped by the Task; unwrapping logs the real cause.
            if (e is AggregateException && e.InnerException != null) e = e.InnerException;
            string s = string.Format("{0} failed ({1}): {2}", what, host, one_line(e.Message));
            log("{0} [{1}]", s, e.GetType().Name);
            // Only a lost connection resets state; a command refused on a live connection keeps
            // the folder selected.
            if (!netisopen())
            {
                lock (live)
                {
                    live.Remove(this);
                    last_error = s;
                }
                // With folder cleared, every command that needs a folder fails in ready() until
                // select runs again.
                folder = null;
                cur_folder = "";
            }
            return s;
        }

        /// <summary>
        /// Ends IDLE and checks the connection (and the selected folder) before a command.
        /// </summary>
        private bool ready(string what, bool need_folder)
        {
            // Must come first: no command may be sent while IDLE runs.
            idle_exit();
            last_used = stat.time();
            if (!netisopen())
            {
                log("{0}: not connected", what);
                return false;
            }
            if (need_folder && folder == null)
            {
                log("{0}: no folder selected", what);
                return false;
            }
            return true;
        }

        public bool login(string xhost, int port, string ssl, string xuser, string pass, out string result)
        {
            host = xhost;
            user = xuser;
            last_used = stat.time();
            // Any earlier connection is closed first, so login can also be called to reconnect.
            netclose();
            SecureSocketOptions opt = ssl_option(ssl);
            // Default ports: 993 for implicit TLS, 143 for STARTTLS and for no encryption.
            if (port <= 0) port = opt == SecureSocketOptions.SslOnConnect ? 993 : 143;
            try
            {
                // Plog receives the raw protocol traffic for the log callback.
                client = new ImapClient(new Plog(this));
                // MailKit's timeout is in milliseconds: 60 seconds per operation.
                client.Timeout = 60000;
                client.Connect(host, port, opt);
                client.Authenticate(user, pass);
                // Added to live only once authenticated, and a success clears the error reported
                // by imap_ok.
                lock (live)
                {
                    live.Add(this);
                    last_error = null;
                }
                result = string.Format("+OK logged in to {0}:{1} as {2}", host, port, user);
                log("{0}", result);
                return true;
            }
            catch (Exception e)
            {
                result = one_line(e.Message);
                log("login {0}:{1} {2} failed: {3}", host, port, user, result);
                // Disposal errors are ignored; clearing client makes netisopen() false for later
                // commands.
                try { client.Dispose(); } catch (Exception) { }
                client = null;
                lock (live)
                {
                    last_error = string.Format("Login to {0} failed: {1}", host, result);
                }
                return false;
            }
        }

        public void netclose()
        {
            idle_exit();
            ImapClient c = client;
            // Removed from live before the disconnect, so all_count stops counting it at once.
            lock (live) live.Remove(this);
            folder = null;
            cur_folder = "";
            // A connection that never opened has nothing more to close.
            if (c == null) return;
            try
            {
                // Disconnect(true) sends LOGOUT before closing.
                if (c.IsConnected) c.Disconnect(true);
            }
            catch (Exception e)
            {
                log("logout: {0}", e.Message);
            }
            // Disposed even when the disconnect failed.
            c.Dispose();
        }

        /// <summary>
        /// The folder by its server name ("Inbox" in any case is the inbox). A "/" in the name
        /// stands for the server's separator. With create, a missing folder (and its parents) is
        /// created and subscribed; otherwise null.
        /// </summary>
        private ImapFolder find_folder(string name, bool create)
        {
            if (name.Equals("inbox", StringComparison.OrdinalIgnoreCase)) return (ImapFolder)client.Inbox;
            // The first personal namespace is the root for lookups and for creating folders.
            IMailFolder root = client.GetFolder(client.PersonalNamespaces[0]);
            char sep = root.DirectorySeparator;
            // Tries the name as given, then with '/' turned into the server separator; with
            // separator '.' "Work/Old" is tried as "Work/Old" and then "Work.Old".
            foreach (string n in new string[] { name, name.Replace('/', sep) })
            {
                try { return (ImapFolder)client.GetFolder(n); }
                catch (FolderNotFoundException) { }
                // With separator '/' or none the second try would repeat the first.
                if (sep == '/' || sep == '\0') break;
            }
            if (!create) return null;
            IMailFolder f = root;
            // Splits on both '/' and the separator and walks the path from the root, each part
            // looked up under the previous one.
            foreach (string part in name.Split(new char[] { '/', sep }, StringSplitOptions.RemoveEmptyEntries))
            {
                IMailFolder sub = null;
                try { sub = f.GetSubfolder(part); }
                catch (FolderNotFoundException) { }
                // A subfolder flagged NonExistent is treated as missing and created.
                if (sub == null || sub.Attributes.HasFlag(FolderAttributes.NonExistent))
                {
                    // true asks for a folder that can hold messages; the new folder is also
                    // subscribed.
                    sub = f.Create(part, true);
                    sub.Subscribe();
                    log("created folder {0}", sub.FullName);
                }
                f = sub;
            }
            return (ImapFolder)f;
        }

        /// <summary>
        /// Opens the folder read-write and sets exists and uidnext. Selecting the folder that is
        /// already open only polls it (NOOP), so uidnext and nnew keep counting what is new.
        /// </summary>
        public bool select(string name)
        {
            if (!ready("select " + name, false)) return false;
            try
            {
                // Re-selecting the open folder sends only NOOP; any new messages the server
                // reports come through on_count into nnew, and uidnext is left as it was.
                if (folder != null && folder.IsOpen && name == cur_folder)
                {
                    client.NoOp();
                    exists = folder.Count;
                    return true;
                }
                ImapFolder f = find_folder(name, false);
                if (f == null)
                {
                    log("select: no folder {0}", name);
                    return false;
                }
                // Unhooks the old folder's events before opening the new one, so handlers never
                // fire for two folders.
                detach();
                f.Open(FolderAccess.ReadWrite);
                folder = f;
                cur_folder = name;
                exists = f.Count;
                nnew = 0;
                uidnext = 0;
                // UIDNEXT from the server when given, else the last message's uid plus one (last
                // uid 57 gives 58); an empty folder without UIDNEXT leaves 0.
                if (f.UidNext.HasValue) uidnext = (int)f.UidNext.Value.Id;
                else if (exists > 0) uidnext = (int)f.Fetch(exists - 1, exists - 1, new FetchRequest(MessageSummaryItems.UniqueId))[0].UniqueId.Id + 1;
                f.CountChanged += on_count;
                f.MessageExpunged += on_expunge;
                f.MessageFlagsChanged += on_flags;
                f.MessageSummaryFetched += on_fetched;
                // Events queued from the previous folder carry its sequence numbers, so they are
                // dropped.
                lock (events) events.Clear();
                log("selected {0} exists={1} uidnext={2}", name, exists, uidnext);
                return true;
            }
            catch (Exception e)
            {
                fail("select " + name, e);
                return false;
            }
        }

        private void detach()
        {
            if (folder == null) return;
            folder.CountChanged -= on_count;
            folder.MessageExpunged -= on_expunge;
            folder.MessageFlagsChanged -= on_flags;
            folder.MessageSummaryFetched -= on_fetched;
            folder = null;
            cur_folder = "";
        }

        /// <summary>
        /// Full names of the selectable folders, INBOX included; pattern is an IMAP LIST pattern
        /// (* any, % any but the separator). Empty on failure.
        /// </summary>
        public List<string> list(string pattern)
        {
            List<string> ret = new List<string>();
            if (!ready("list", false)) return ret;
            try
            {
                FolderNamespace ns = client.PersonalNamespaces[0];
                string sep = Regex.Escape(ns.DirectorySeparator.ToString());
                // The LIST pattern becomes an anchored, case-insensitive regex: "*" to ".*", "%"
                // to any run without the separator. With separator '/', "Work/%" matches
                // "Work/Old" but not "Work/Old/Deep"; a null pattern matches every name.
                Regex re = new Regex("^" + Regex.Escape(pattern ?? "*").Replace("\\*", ".*").Replace("%", "[^" + sep + "]*") + "$",
                                     RegexOptions.IgnoreCase);
                // false lists every folder of the namespace, not only the subscribed ones.
                foreach (IMailFolder f in client.GetFolders(ns, false))
                {
                    if (f.Attributes.HasFlag(FolderAttributes.NoSelect) || f.Attributes.HasFlag(FolderAttributes.NonExistent))
                        continue;
                    if (re.IsMatch(f.FullName)) ret.Add(f.FullName);
                }
                // INBOX is put first when the server did not list it under that name and the
                // pattern matches it.
                if (!ret.Contains("INBOX") && re.IsMatch("INBOX")) ret.Insert(0, "INBOX");
            }
            catch (Exception e)
            {
                fail("list", e);
            }
            return ret;
        }

        private IFetchRequest header_request(string fields)
        {
            // Uid, flags and size are always fetched; make_header needs them.
            MessageSummaryItems items = MessageSummaryItems.UniqueId | MessageSummaryItems.Flags | MessageSummaryItems.Size;
            // A field list such as "(From Subject)" becomes the names From and Subject; an empty
            // or null list fetches the whole header block.
            string[] names = (fields ?? "").Split(new char[] { ' ', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
            if (names.Length == 0) return new FetchRequest(items | MessageSummaryItems.Headers);
            return new FetchRequest(items, names);
        }

        private static Header make_header(IMessageSummary s, string text, int len)
        {
            // The size falls back to len when the server gives none; do_fetch passes 0.
            Header h = new Header((int)s.UniqueId.Id, text, s.Size.HasValue ? (int)s.Size.Value : len);
            MessageFlags fl = s.Flags ?? MessageFlags.None;
            h.flags_seen = fl.HasFlag(MessageFlags.Seen);
            h.flags_answered = fl.HasFlag(MessageFlags.Answered);
            h.flags_deleted = fl.HasFlag(MessageFlags.Deleted);
            h.flags_forwarded = is_forwarded(s.Keywords);
            // MailKit's Index is 0-based; imap_base is the 1-based sequence number.
            h.imap_base = s.Index + 1;
            return h;
        }

        private static bool is_forwarded(IEnumerable<string> keywords)
        {
            if (keywords == null) return false;
            foreach (string k in keywords)
                if (k.Equals("$Forwarded", StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <summary>
        /// Runs one header fetch; the header block of each message becomes Header.header.
        /// Returns the headers in ascending uid order, or null on failure.
        /// </summary>
        private List<Header> do_fetch(string what, int tot, Func<IFetchRequest, IList<IMessageSummary>> run, string fields)
        {
            if (!ready(what, true)) return null;
            try
            {
                // Reset before the fetch so on_fetched counts from zero for this request.
                nfetched = 0;
                nfetch_tot = tot;
                report(string.Format("Fetching headers 0/{0}", tot));
                List<Header> ret = new List<Header>();
                foreach (IMessageSummary s in run(header_request(fields)))
                {
                    MemoryStream ms = new MemoryStream();
                    // A message without headers gets a lone CRLF, an empty header block.
                    if (s.Headers != null) s.Headers.WriteTo(crlf, ms);
                    else ms.Write(new byte[] { 13, 10 }, 0, 2);
                    ret.Add(make_header(s, raw_text(ms.ToArray()), 0));
                }
                // Sorting makes the last entry the newest uid, which the uidnext update after it
                // relies on.
                ret.Sort((a, b) => a.uid.CompareTo(b.uid));
                // uidnext stays past the newest uid already fetched.
                if (ret.Count > 0 && ret[ret.Count - 1].uid >= uidnext) uidnext = ret[ret.Count - 1].uid + 1;
                report(string.Format("Fetched {0} headers", ret.Count));
                log("{0}: {1} headers", what, ret.Count);
                return ret;
            }
            catch (Exception e)
            {
                fail(what, e);
                return null;
            }
        }

        private void report(string s)
        {
            cb_fetch cb = fetch_cb;
            if (cb != null) cb(s);
        }

        private void on_fetched(object o, MessageSummaryFetchedEventArgs e)
        {
            // Reports every 50th summary: of 120 fetched, at 50 and 100. Without a fetch callback
            // the counter is not even incremented.
            if (fetch_cb == null || ++nfetched % 50 != 0) return;
            report(nfetch_tot > 0 ? string.Format("Fetching headers {0}/{1}", nfetched, nfetch_tot) : string.Format("Fetching headers {0}", nfetched));
        }

        /// <summary>
        /// Headers of uids uidfrom:* (the server returns the last message when none is that new).
        /// </summary>
        public List<Header> fetch_headers(int uidfrom, string fields)
        {
            // uidfrom below 1 is clamped to 1; the range up to UniqueId.MaxValue is the IMAP range
            // uidfrom:*.
            UniqueIdRange r = new UniqueIdRange(new UniqueId((uint)Math.Max(1, uidfrom)), UniqueId.MaxValue);
            // Total 0: the count of a uid range is not known ahead.
            return do_fetch("fetch_headers " + uidfrom + ":*", 0, q => folder.Fetch(r, q), fields);
        }

        public List<Header> fetch_headers(List<int> uids, string fields)
        {
            List<UniqueId> l = uids.Select(u => new UniqueId((uint)u)).ToList();
            // An empty list returns at once, without leaving IDLE or asking the server.
            if (l.Count == 0) return new List<Header>();
            return do_fetch("fetch_headers list", l.Count, q => folder.Fetch(l, q), fields);
        }

        /// <summary>
        /// Headers of the messages from 0-based position seqoffset to the end, by sequence number;
        /// imap_base is each message's 1-based sequence number.
        /// </summary>
        public List<Header> fetch_headers(int seqoffset, string fields, bool byseq)
        {
            if (seqoffset < 0) seqoffset = 0;
            // From 0-based seqoffset to the last message (-1); with exists 100 and seqoffset 90
            // that is messages 91 to 100, a total of 10. An offset at or past the count gives an
            // empty list without a fetch.
            return do_fetch("fetch_headers seq " + (seqoffset + 1) + ":*", exists - seqoffset,
                            q => seqoffset >= folder.Count ? new List<IMessageSummary>() : folder.Fetch(seqoffset, -1, q), fields);
        }

        /// <summary>
        /// Whole raw messages (BODY.PEEK[], not marking them seen) with flags and size for a uid
        /// set such as "5,7,9". what is the fetch item the caller wants: always "body.peek[]".
        /// </summary>
        public List<Header> fetch_list(string uidset, string what)
        {
            UniqueIdSet set;
            // Parsed before ready(), so a bad set does not end IDLE.
            if (!UniqueIdSet.TryParse(uidset, out set))
            {
                log("fetch_list: bad uid set {0}", uidset);
                return null;
            }
            if (!ready("fetch_list", true)) return null;
            try
            {
                // Uids the server no longer has get no summary, so only existing messages are
                // streamed and every stream finds its entry in info.
                Dictionary<uint, IMessageSummary> info = new Dictionary<uint, IMessageSummary>();
                MessageSummaryItems items = MessageSummaryItems.UniqueId | MessageSummaryItems.Flags | MessageSummaryItems.Size;
                foreach (IMessageSummary s in folder.Fetch(set, new FetchRequest(items)))
                    info[s.UniqueId.Id] = s;
                List<Header> ret = new List<Header>();
                // The callback runs once per message; each stream is read whole into memory before
                // the next.
                folder.GetStreams(info.Keys.Select(u => new UniqueId(u)).ToList(), (f, index, uid, stream) =>
                {
                    MemoryStream ms = new MemoryStream();
                    stream.CopyTo(ms);
                    ret.Add(make_header(info[uid.Id], raw_text(ms.ToArray()), (int)ms.Length));
                });
                ret.Sort((a, b) => a.uid.CompareTo(b.uid));
                log("fetch_list {0}: {1} messages", what, ret.Count);
                return ret;
            }
            catch (Exception e)
            {
                fail("fetch_list", e);
                return null;
            }
        }

        /// <summary>
        /// Reports the download to progress_cb; a false answer cancels it.
        /// </summary>
        private class Progress : ITransferProgress
        {
            public Link.del_progress_cb cb;
            public int tot;
            public CancellationTokenSource cancel = new CancellationTokenSource();

            public void Report(long got, long total)
            {
                // The server's total wins when known, else tot from the message size; a false
                // answer from the callback cancels the token passed to GetStream.
                if (cb != null && !cb((int)got, total > 0 ? (int)total : tot)) cancel.Cancel();
            }

            public void Report(long got)
            {
                Report(got, 0);
            }
        }

        /// <summary>
        /// The whole raw message of uid in folder (selected first when it is not the current one).
        /// isgone when the server no longer has it; a download stopped by progress_cb gives a
        /// Header reading "DOWNLOAD ABORTED". x is unused. Null on failure.
        /// </summary>
        public Header getmsg(string xfolder, int uid, int x, out bool isgone)
        {
            isgone = false;
            // Selects only when another folder, or none, is open.
            if (folder == null || xfolder != cur_folder)
                if (!select(xfolder)) return null;
            if (!ready("getmsg", true)) return null;
            UniqueId id = new UniqueId((uint)uid);
            Progress p = new Progress();
            try
            {
                // A first fetch of uid, flags and size tells whether the message still exists and
                // gives the total for progress.
                IList<IMessageSummary> info = folder.Fetch(new UniqueId[] { id },
                    new FetchRequest(MessageSummaryItems.UniqueId | MessageSummaryItems.Flags | MessageSummaryItems.Size));
                if (info.Count == 0)
                {
                    isgone = true;
                    log("getmsg: uid {0} is gone from {1}", uid, cur_folder);
                    return null;
                }
                p.cb = progress_cb;
                p.tot = (int)(info[0].Size ?? 0);
                MemoryStream ms = new MemoryStream();
                using (Stream s = folder.GetStream(id, p.cancel.Token, p))
                {
                    s.CopyTo(ms);
                }
                return make_header(info[0], raw_text(ms.ToArray()), (int)ms.Length);
            }
            catch (OperationCanceledException) when (p.cancel.IsCancellationRequested)
            {
                // Reached only when Progress cancelled the download; other cancellations fall to
                // the general catch.
                log("getmsg: download of uid {0} aborted", uid);
                // A transfer cut short can leave the connection closed; netclose then resets live
                // and the folder.
                if (!netisopen()) netclose();
                return new Header(uid, "DOWNLOAD ABORTED", 0);
            }
            catch (MessageNotFoundException)
            {
                // The message vanished between the summary fetch and the download.
                isgone = true;
                log("getmsg: uid {0} is gone from {1}", uid, cur_folder);
                return null;
            }
            catch (Exception e)
            {
                fail("getmsg " + uid, e);
                return null;
            }
        }

        /// <summary>
        /// The uids matching a raw IMAP search text (OR/NOT, TO/FROM/SUBJECT/BODY/TEXT/CC/BCC
        /// "string", ALL, (SEEN|UNSEEN|ANSWERED|DELETED|FLAGGED), parentheses; keys in a row are
        /// ANDed). Empty on failure.
        /// </summary>
        public List<int> search(string criteria)
        {
            List<int> ret = new List<int>();
            if (!ready("search", true)) return ret;
            try
            {
                List<string> tok = search_tokens(criteria);
                int i = 0;
                // Parsed at top level (paren false), so a stray ")" is an error.
                SearchQuery q = search_list(tok, ref i, false);
                // MailKit's Search answers with uids, not sequence numbers.
                foreach (UniqueId u in folder.Search(q)) ret.Add((int)u.Id);
                log("search {0}: {1} matches", criteria, ret.Count);
            }
            catch (Exception e)
            {
                fail("search " + criteria, e);
            }
            return ret;
        }

        // Quoted strings come back with a leading '"' and without escapes, so they never read
        // as keywords.
        private static List<string> search_tokens(string s)
        {
            // 'FROM "a \"b\"" (SEEN)' gives the tokens FROM, '"a "b"', (, SEEN and ).
            List<string> ret = new List<string>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '(' || c == ')') { ret.Add(c.ToString()); i++; continue; }
                StringBuilder sb = new StringBuilder();
                if (c == '"')
                {
                    sb.Append('"');
                    for (i++; i < s.Length && s[i] != '"'; i++)
                    {
                        // A backslash keeps the next char literally; one at the very end stays
                        // itself.
                        if (s[i] == '\\' && i + 1 < s.Length) i++;
                        sb.Append(s[i]);
                    }
                    // Reached when the text ended before the closing quote.
                    if (i >= s.Length) throw new FormatException("unterminated string in search");
                    i++;
                }
                else
                {
                    while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '(' && s[i] != ')') sb.Append(s[i++]);
                }
                ret.Add(sb.ToString());
            }
            return ret;
        }

        private static SearchQuery search_list(List<string> tok, ref int i, bool paren)
        {
            SearchQuery q = null;
            // Keys are ANDed left to right: "FROM ann UNSEEN" gives And(FromContains ann,
            // NotSeen).
            while (i < tok.Count && tok[i] != ")")
            {
                SearchQuery k = search_key(tok, ref i);
                q = q == null ? k : SearchQuery.And(q, k);
            }
            if (paren)
            {
                if (i >= tok.Count) throw new FormatException("missing ) in search");
                i++;
            }
            else if (i < tok.Count) throw new FormatException("unexpected ) in search");
            // No keys at all, as in "" or "()", matches everything.
            return q ?? SearchQuery.All;
        }

        private static SearchQuery search_key(List<string> tok, ref int i)
        {
            if (i >= tok.Count) throw new FormatException("search key missing");
            string t = tok[i++];
            // "(" starts a nested list, which may stand wherever one key may.
            if (t == "(") return search_list(tok, ref i, true);
            switch (t.ToLower())
            {
                case "or":
                    // The first operand is parsed before the second so the token index advances in
                    // order.
                    SearchQuery a = search_key(tok, ref i);
                    return SearchQuery.Or(a, search_key(tok, ref i));
                case "not": return SearchQuery.Not(search_key(tok, ref i));
                case "all": return SearchQuery.All;
                case "seen": return SearchQuery.Seen;
                case "unseen": return SearchQuery.NotSeen;
                case "answered": return SearchQuery.Answered;
                case "deleted": return SearchQuery.Deleted;
                case "flagged": return SearchQuery.Flagged;
            }
            // The remaining keys all need a value token.
            if (i >= tok.Count) throw new FormatException("search: no value after " + t);
            string v = tok[i++];
            // The leading quote added by search_tokens is removed; unquoted values are used as
            // they are.
            if (v.StartsWith("\"")) v = v.Substring(1);
            switch (t.ToLower())
            {
                case "to": return SearchQuery.ToContains(v);
                case "from": return SearchQuery.FromContains(v);
                case "cc": return SearchQuery.CcContains(v);
                case "bcc": return SearchQuery.BccContains(v);
                case "subject": return SearchQuery.SubjectContains(v);
                case "body": return SearchQuery.BodyContains(v);
                case "text": return SearchQuery.MessageContains(v);
            }
            throw new FormatException("search key not understood: " + t);
        }

        // Folder events arrive on MailKit's thread (inside IDLE or any command): they are only
        // queued here and handed to the callback by run().
        private void on_count(object o, EventArgs e)
        {
            ImapFolder f = o as ImapFolder;
            if (f == null) return;
            // Only growth counts as new: a count going from 10 to 13 adds 3 to nnew. A shrink only
            // lowers exists, and no event is queued here; run() is just woken.
            int n = f.Count;
            if (n > exists) nnew += n - exists;
            exists = n;
            signal.Set();
        }

        private void on_expunge(object o, MessageEventArgs e)
        {
            // The expunge event carries the removed message's 1-based sequence number.
            exists = ((ImapFolder)o).Count;
            push(new object[] { "expunge", e.Index + 1, false, false, false, false });
        }

        private void on_flags(object o, MessageFlagsChangedEventArgs e)
        {
            push(new object[] { "flags", e.Index + 1, e.Flags.HasFlag(MessageFlags.Seen), e.Flags.HasFlag(MessageFlags.Deleted),
                                e.Flags.HasFlag(MessageFlags.Answered), is_forwarded(e.Keywords) });
        }

        private void push(object[] ev)
        {
            lock (events)
            {
                // Without a callback nothing is queued, so events before set_cb are dropped.
                if (idle_cb == null) return;
                events.Enqueue(ev);
            }
            // Set outside the lock; run() reads the queue under the lock anyway.
            signal.Set();
        }

        private bool can_idle()
        {
            return client.Capabilities.HasFlag(ImapCapabilities.Idle);
        }

        /// <summary>
        /// Starts IDLE on the selected folder in the background unless it is already running (a
        /// server without IDLE is polled by run() instead).
        /// </summary>
        public bool idle_setup(out string msg)
        {
            if (!netisopen() || folder == null)
            {
                msg = "idle: not connected or no folder selected";
                return false;
            }
            // An IDLE already running is left alone.
            if (idle_task != null && !idle_task.IsCompleted)
            {
                msg = "+OK idling";
                return true;
            }
            // A finished task is dropped before the capability check.
            idle_task = null;
            if (!can_idle())
            {
                msg = "+OK no IDLE on this server, polling";
                return true;
            }
            idle_done = new CancellationTokenSource();
            CancellationToken tok = idle_done.Token;
            // The task keeps the client it was started with, even if the field is later replaced.
            ImapClient c = client;
            idle_started = stat.time();
            // LongRunning asks for a thread of its own, since Idle blocks until cancelled.
            idle_task = Task.Factory.StartNew(() => c.Idle(tok), TaskCreationOptions.LongRunning);
            msg = "+OK idling";
            return true;
        }

        /// <summary>
        /// Leaves IDLE and waits for the server's answer so commands can be sent.
        /// </summary>
        public void idle_exit()
        {
            Task t = idle_task;
            if (t == null) return;
            // Cleared first so a second call returns at once.
            idle_task = null;
            try
            {
                idle_done.Cancel();
                // Waits up to 30 seconds for IDLE to end; otherwise the connection is dropped
                // without LOGOUT, and netisopen() turns false.
                if (!t.Wait(30000))
                {
                    log("idle: no answer to DONE, closing");
                    client.Disconnect(false);
                }
            }
            catch (Exception e)
            {
                // A faulted IDLE task rethrows through Wait as AggregateException, which fail
                // unwraps.
                fail("idle", e);
            }
        }

        /// <summary>
        /// One turn of the watch loop: keeps IDLE running (restarted every 9 minutes; NOOP every 5
        /// seconds without IDLE), waits up to a second for news, hands queued events to the
        /// callback on this thread. False when the connection broke.
        /// </summary>
        public bool run()
        {
            last_used = stat.time();
            if (!netisopen() || folder == null) return false;
            string msg;
            // A finished IDLE task is collected here; its fault, if any, is logged.
            if (idle_task != null && idle_task.IsCompleted)
            {
                Task t = idle_task;
                idle_task = null;
                if (t.IsFaulted) fail("idle", t.Exception);
                if (!netisopen()) return false;
            }
            if (can_idle())
            {
                // 540 seconds is the 9-minute restart: idle_exit ends IDLE, and idle_setup starts
                // it again.
                if (idle_task != null && stat.time() - idle_started > 540) idle_exit();
                if (!idle_setup(out msg)) return false;
                // Wakes early when on_count or push sets the signal.
                signal.WaitOne(1000);
            }
            else
            {
                signal.WaitOne(1000);
                // At most one NOOP every 5 seconds lets the server report changes, which arrive as
                // folder events.
                if (stat.time() - last_poll >= 5)
                {
                    last_poll = stat.time();
                    try { client.NoOp(); }
                    catch (Exception e) { fail("noop", e); }
                }
            }
            while (true)
            {
                object[] ev;
                cb_idle cb;
                lock (events)
                {
                    // Each entry is taken under the lock, and the callback is called outside it,
                    // so MailKit's thread can keep queueing meanwhile.
                    if (events.Count == 0) break;
                    ev = events.Dequeue();
                    cb = idle_cb;
                }
                if (cb != null) cb((string)ev[0], (int)ev[1], (bool)ev[2], (bool)ev[3], (bool)ev[4], (bool)ev[5]);
            }
            // IDLE may have failed during this turn.
            if (idle_task != null && idle_task.IsFaulted)
            {
                Task t = idle_task;
                idle_task = null;
                fail("idle", t.Exception);
            }
            return netisopen();
        }

        /// <summary>
        /// Copies uid to dest; the new uid there, 0 when the server does not say, -1 on failure.
        /// </summary>
        public int copy(int uid, string dest)
        {
            if (!ready("copy", true)) return -1;
            try
            {
                // find_folder creates dest when missing.
                UniqueId? n = folder.CopyTo(new UniqueId((uint)uid), find_folder(dest, true));
                log("copied {0} from {1} to {2} as {3}", uid, cur_folder, dest, n.HasValue ? n.Value.Id : 0);
                // 0 when the server sent no new uid (no COPYUID).
                return n.HasValue ? (int)n.Value.Id : 0;
            }
            catch (Exception e)
            {
                fail("copy " + uid + " to " + dest, e);
                return -1;
            }
        }

        /// <summary>
        /// Moves uid to dest (MOVE, else COPY and delete); the new uid there, 0 when the server
        /// does not say, -1 on failure.
        /// </summary>
        public int move(int uid, string dest)
        {
            if (!ready("move", true)) return -1;
            try
            {
                UniqueId id = new UniqueId((uint)uid);
                ImapFolder d = find_folder(dest, true);
                UniqueId? n;
                // MOVE when the server has it; otherwise copy and then expunge the source.
                if (client.Capabilities.HasFlag(ImapCapabilities.Move)) n = folder.MoveTo(id, d);
                else
                {
                    n = folder.CopyTo(id, d);
                    expunge(id);
                }
                log("moved {0} from {1} to {2} as {3}", uid, cur_folder, dest, n.HasValue ? n.Value.Id : 0);
                return n.HasValue ? (int)n.Value.Id : 0;
            }
            catch (Exception e)
            {
                fail("move " + uid + " to " + dest, e);
                return -1;
            }
        }

        // Marks uid deleted and expunges it alone when UIDPLUS allows, else the whole folder.
        private void expunge(UniqueId id)
        {
            // Silent asks the server not to echo the changed flags.
            folder.Store(id, new StoreFlagsRequest(StoreAction.Add, MessageFlags.Deleted) { Silent = true });
            // With UIDPLUS only this uid is expunged; a plain EXPUNGE removes every message
            // already flagged \Deleted in the folder.
            if (client.Capabilities.HasFlag(ImapCapabilities.UidPlus)) folder.Expunge(new UniqueId[] { id });
            else folder.Expunge();
        }

        /// <summary>
        /// Adds or removes one flag ("\\Seen", "\\Answered", "\\Flagged", "\\Deleted", "\\Draft",
        /// anything else as a keyword).
        /// </summary>
        public bool store_flag(int uid, string flag, bool set)
        {
            if (!ready("store_flag", true)) return false;
            try
            {
                MessageFlags f = MessageFlags.None;
                // Case-insensitive after trimming: "\\FLAGGED" gives Flagged, while "$Forwarded"
                // matches no case and is stored as a keyword.
                switch (flag.Trim().ToLower())
                {
                    case "\\seen": f = MessageFlags.Seen; break;
                    case "\\answered": f = MessageFlags.Answered; break;
                    case "\\flagged": f = MessageFlags.Flagged; break;
                    case "\\deleted": f = MessageFlags.Deleted; break;
                    case "\\draft": f = MessageFlags.Draft; break;
                }
                StoreAction a = set ? StoreAction.Add : StoreAction.Remove;
                // Keywords are stored with the trimmed text as given.
                StoreFlagsRequest r = f != MessageFlags.None ? new StoreFlagsRequest(a, f) : new StoreFlagsRequest(a, new string[] { flag.Trim() });
                r.Silent = true;
                folder.Store(new UniqueId((uint)uid), r);
                log("{0} {1} on {2} in {3}", set ? "set" : "cleared", flag, uid, cur_folder);
                return true;
            }
            catch (Exception e)
            {
                fail("store " + flag + " on " + uid, e);
                return false;
            }
        }

        public bool delete(int uid)
        {
            if (!ready("delete", true)) return false;
            try
            {
                // Deleting is flagging \Deleted plus the expunge that expunge() chooses.
                expunge(new UniqueId((uint)uid));
                log("deleted {0} from {1}", uid, cur_folder);
                return true;
            }
            catch (Exception e)
            {
                fail("delete " + uid, e);
                return false;
            }
        }

        /// <summary>
        /// Appends the raw message text to xfolder (created when missing); the new uid, or 0.
        /// </summary>
        public int append(string xfolder, string raw, bool seen)
        {
            // No folder needs to be selected: the target is found or created by name.
            if (!ready("append", false)) return 0;
            try
            {
                // The text is encoded as UTF-8 and parsed by MimeKit before appending.
                MimeMessage m = MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(raw)));
                UniqueId? n = find_folder(xfolder, true).Append(new AppendRequest(m, seen ? MessageFlags.Seen : MessageFlags.None));
                log("appended to {0} as {1}", xfolder, n.HasValue ? n.Value.Id : 0);
                return n.HasValue ? (int)n.Value.Id : 0;
            }
            catch (Exception e)
            {
                fail("append to " + xfolder, e);
                return 0;
            }
        }

        /// <summary>
        /// Protocol lines to the log callback (when one is set), credentials masked, long lines cut.
        /// </summary>
        private class Plog : IProtocolLogger
        {
            private Imap im;
            public IAuthenticationSecretDetector AuthenticationSecretDetector { get; set; }

            public Plog(Imap x) { im = x; }

            public void LogConnect(Uri uri) { im.proto("connect " + uri); }

            public void LogClient(byte[] b, int off, int n) { line("C: ", b, off, n, true); }

            public void LogServer(byte[] b, int off, int n) { line("S: ", b, off, n, false); }

            private void line(string who, byte[] b, int off, int n, bool mask)
            {
                // Nothing is copied or decoded while no log callback is set.
                if (im.log_cb == null) return;
                // Masking works on a copy, leaving MailKit's buffer untouched.
                byte[] c = new byte[n];
                Array.Copy(b, off, c, 0, n);
                // Only client lines are masked; secret positions count from the start of b, so off
                // is subtracted. With no detector nothing is masked.
                if (mask && AuthenticationSecretDetector != null)
                    foreach (AuthenticationSecret s in AuthenticationSecretDetector.DetectSecrets(b, off, n))
                        for (int i = s.StartIndex - off; i < s.StartIndex - off + s.Length && i < n; i++)
                            if (i >= 0) c[i] = (byte)'*';
                // At most 300 bytes are decoded and trailing line ends trimmed; a 450-byte line
                // shows its first 300 bytes followed by " ...".
                string t = Encoding.UTF8.GetString(c, 0, Math.Min(n, 300)).TrimEnd();
                im.proto(who + t + (n > 300 ? " ..." : ""));
            }

            /// <summary>
            /// Holds nothing to release.
            /// </summary>
            public void Dispose() { }
        }
    }
}
