using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MimeKit;
using MimeKit.Text;

namespace zalrador
{
    /// <summary>
    /// One attachment written to disk: its file and its content type ("application/pdf").
    /// </summary>
    public class Attachment
    {
        public string path;
        public string type;

        public Attachment(string xpath, string xtype)
        {
            path = xpath;
            type = xtype;
        }
    }

    public class Attachlist
    {
        private List<Attachment> list = new List<Attachment>();

        public void Add(Attachment a)
        {
            list.Add(a);
        }
        public int Count()
        {
            return list.Count;
        }
        public Attachment get(int i)
        {
            return list[i];
        }
    }

    /// <summary>
    /// Decodes a raw message, or only its header block, through MimeKit: the header fields, the
    /// text and HTML bodies, and (when built with save_files) the attachments written to disk.
    /// </summary>
    public class Mime
    {
        public Pairs headers = new Pairs();
        public StringBuilder text = new StringBuilder();
        public StringBuilder html = new StringBuilder();
        public string subject = "";
        public string from = "";
        public string to = "";
        /// <summary>
        /// The Message-ID without its angle brackets; null when the message has none, so that
        /// Mbox.findmid("") (an activity about no message) matches nothing.
        /// </summary>
        public string mid;
        public bool has_attachments = false;
        public bool wasflowed = false;
        public Attachlist attachments = new Attachlist();

        bool save_files;
        string path;
        string to_list = "";
        List<string> written = new List<string>();

        public Mime(bool xsave_files)
        {
            save_files = xsave_files;
        }

        public void setpath(string dir)
        {
            path = dir;
        }

        public string get_header(string name)
        {
            string v;
            headers.TryGetValue(name, out v);
            return v;
        }

        /// <summary>
        /// Every To and Cc address, "Name <a@b>", separated by ", ".
        /// </summary>
        public string get_to_list()
        {
            return to_list;
        }

        public void decode(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return;
            // An mbox "From " separator line is not a header.
            if (raw.StartsWith("From "))
                raw = raw.IndexOf('\n') < 0 ? "" : raw.Substring(raw.IndexOf('\n') + 1);
            MimeMessage msg;
            HeaderList all;
            byte[] data = raw_bytes(raw);
            using (MemoryStream ms = new MemoryStream(data))
            using (MemoryStream ms2 = new MemoryStream(data))
            {
                try
                {
                    msg = MimeMessage.Load(ms);
                    // MimeKit moves the Content-* fields to the body: read the block again for all in order.
                    all = HeaderList.Load(ms2);
                }
                catch (FormatException e)
                {
                    // Not a message at all: keep the text as the body.
                    stat.imsg("mime: cannot parse message ({0}), shown as text", e.Message);
                    text.Append(raw);
                    return;
                }
            }
            foreach (MimeKit.Header h in all)
                headers.Add(h.Field, (h.Value ?? "").Trim());
            subject = msg.Subject ?? "";
            from = addresses(msg.From);
            to = addresses(msg.To);
            to_list = addresses(msg.To.Concat(msg.Cc));
            mid = msg.MessageId;
            if (string.IsNullOrEmpty(mid))
            {
                // MimeKit gives null for a Message-ID it cannot parse: keep the raw id.
                string v = get_header("Message-ID");
                mid = v == null || v.Trim(' ', '<', '>').Length == 0 ? null : v.Trim(' ', '<', '>');
            }
            if (msg.Body != null)
                walk(msg.Body);
            stat.imsg("mime: decoded mid={0} text={1} html={2} attachments={3}", mid, text.Length, html.Length, attachments.Count());
        }

        /// <summary>
        /// Imap.raw_text reads valid UTF-8 as UTF-8 and other bytes as ISO-8859-1, files and built
        /// messages are UTF-8. A text of byte values only that names no UTF-8 charset but another
        /// one was read the second way: give its bytes back.
        /// </summary>
        static byte[] raw_bytes(string raw)
        {
            if (raw.All(c => c <= 0xff) && raw.Any(c => c > 0x7f))
            {
                string low = raw.ToLowerInvariant();
                if (low.Contains("charset=") && !Regex.IsMatch(low, "charset=\"?utf-?8"))
                    return Encoding.GetEncoding(28591).GetBytes(raw);
            }
            return Encoding.UTF8.GetBytes(raw);
        }

        static string addresses(IEnumerable<InternetAddress> list)
        {
            List<string> all = new List<string>();
            foreach (InternetAddress a in list)
            {
                IEnumerable<MailboxAddress> boxes = a is GroupAddress ? ((GroupAddress)a).Members.Mailboxes : new[] { a as MailboxAddress };
                foreach (MailboxAddress m in boxes)
                {
                    if (m == null) continue;
                    string name = (m.Name ?? "").Trim();
                    all.Add(name.Length > 0 ? String.Format("{0} <{1}>", name, m.Address) : m.Address);
                }
            }
            return string.Join(", ", all);
        }

        void walk(MimeEntity e)
        {
            if (e is Multipart)
            {
                foreach (MimeEntity c in (Multipart)e)
                    walk(c);
                return;
            }
            TextPart tp = e as TextPart;
            if (tp != null && !tp.IsAttachment && (tp.IsPlain || tp.IsHtml))
            {
                string s = tp.Text ?? "";
                if (tp.IsHtml)
                {
                    html.Append(s);
                    return;
                }
                if (tp.IsFlowed)
                {
                    wasflowed = true;
                    string delsp = tp.ContentType.Parameters["delsp"];
                    FlowedToText f = new FlowedToText();
                    f.DeleteSpace = delsp != null && delsp.Trim().ToLower() == "yes";
                    s = f.Convert(s);
                }
                if (text.Length > 0 && s.Length > 0) text.Append("\r\n");
                text.Append(s.Replace("\r\n", "\n").Replace("\n", "\r\n"));
                return;
            }
            has_attachments = true;
            if (save_files) save(e);
        }

        void save(MimeEntity e)
        {
            bool ismsg = e is MessagePart;
            string name = e.ContentDisposition != null ? e.ContentDisposition.FileName : null;
            if (name == null) name = e.ContentType.Name;
            if (name == null && ismsg && ((MessagePart)e).Message != null)
                name = ((MessagePart)e).Message.Subject;
            name = safe_name(name);
            string ext;
            if (ismsg)
            {
                if (!name.EndsWith(".eml", StringComparison.OrdinalIgnoreCase)) name += ".eml";
            }
            else if (name.Length == 0 && MimeTypes.TryGetExtension(e.ContentType.MimeType, out ext))
                name = "attachment" + ext;
            if (name.Length == 0 || name == ".eml") name = ismsg ? "message.eml" : "attachment.dat";

            string dir = path ?? Path.Combine(Path.GetTempPath(), "attach");
            Directory.CreateDirectory(dir);
            string fname = Path.Combine(dir, name);
            // Two parts with one name in the same message: number the later ones.
            for (int n = 2; written.Contains(fname); n++)
                fname = Path.Combine(dir, String.Format("{0} ({1}){2}", Path.GetFileNameWithoutExtension(name), n, Path.GetExtension(name)));
            using (FileStream fs = File.Create(fname))
            {
                if (ismsg)
                    ((MessagePart)e).Message.WriteTo(fs);
                else if (((MimePart)e).Content != null)
                    ((MimePart)e).Content.DecodeTo(fs);
            }
            written.Add(fname);
            attachments.Add(new Attachment(fname, e.ContentType.MimeType.ToLower()));
            stat.imsg("mime: attachment {0} [{1}]", fname, e.ContentType.MimeType);
        }

        /// <summary>
        /// Only the last part of a path, without characters a file name cannot hold.
        /// </summary>
        static string safe_name(string name)
        {
            if (name == null) return "";
            name = name.Replace('\\', '/');
            name = name.Substring(name.LastIndexOf('/') + 1);
            char[] bad = Path.GetInvalidFileNameChars().Concat("<>:\"|?*".ToCharArray()).ToArray();
            StringBuilder sb = new StringBuilder();
            foreach (char c in name)
                sb.Append(c < ' ' || bad.Contains(c) ? '_' : c);
            name = sb.ToString().Trim(' ', '.');
            if (name.Length > 120) name = name.Substring(0, 100) + Path.GetExtension(name);
            return name;
        }

        /// <summary>
        /// Deletes the attachment files this Mime wrote.
        /// </summary>
        public void cleanup()
        {
            foreach (string f in written)
            {
                try
                {
                    File.Delete(f);
                }
                catch (Exception e)
                {
                    stat.imsg("mime: cannot delete {0}: {1}", f, e.Message);
                }
            }
            written.Clear();
        }
    }
}
