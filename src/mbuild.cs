/*
 * Assembles a whole MIME email message as one string. Callers set the sender, recipients, extra
 * headers, a plain-text body, an optional HTML body and attachment paths, then call buildit.
 * buildit writes the headers and a multipart/alternative part holding the wrapped text and the
 * base64 HTML. When files were added, it nests that part in a multipart/mixed message followed by
 * one base64 part per file. Both boundaries embed the value of stat.time().
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace zalrador {
    class Mbuild {
	String from;
	String fullname;
	String body_html;
	String[] body;
	List<String> to = new List<String>();
	List<String> headers = new List<String>();
	List<String> files = new List<String>();

	public void set_from (String f, String xname) {
	    from = f;
	    fullname = xname;
	}

	public void set_body (String[] f)
	{
	    body = f;
	}

	public void set_body_html (String f)
	{
	    body_html = f;
	}

	public void set_body (String f)
	{
	    stat.imsg ("mime_set_body [{0}]", f);
	    // Only CRLF splits lines, so a lone LF stays inside a line; an empty string yields one
	    // empty line.
	    String[] lines = f.Split (new string[] {"\r\n"}, StringSplitOptions.None);
	    body = lines.ToArray();
	}

	public void add_file (String f)
	{
	    files.Add (f);
	}

	public void add_to(String f) {
	    to.Add(f);
	}

	public void add_header (String f) {
	    headers.Add (f);
	}

	/// <summary>
	/// Every recipient gets a trailing comma, so "a" and "b" give "a,b,", and an empty list gives
	/// an empty string.
	/// </summary>
	public String get_to() {
	    StringBuilder sb = new StringBuilder();
	    foreach (String t in to) {
		sb.AppendFormat ("{0},", t);
	    }
	    return sb.ToString();
	}

	public String get_from() {
	    return from;
	}

        public void add_base64 (StringBuilder b, string html)
	{
	    byte[] bytes = Encoding.UTF8.GetBytes (html);
	    int c;
	    // 57 input bytes encode to exactly 76 base64 characters; 130 bytes become lines from 57,
	    // 57 and 16 bytes, and only the last line is padded.
	    for (var i = 0; i < bytes.Length;) {
		c = bytes.Length - i;
		if (c > 57)
		    c = 57;
		b.AppendFormat ("{0}\r\n", Convert.ToBase64String (bytes, i, c));
		i += c;
	    }
	}

	public String buildit ()
	{
	    int count = 0;
	    StringBuilder sb = new StringBuilder ();
	    // b1 delimits the outer mixed part and b2 the alternative text and HTML parts; they differ
	    // only in the final digit.
	    String b1 = String.Format ("_MimeBoundary_1234_{0}_1", stat.time ());
	    String b2 = String.Format ("_MimeBoundary_1234_{0}_2", stat.time ());

	    sb.AppendFormat ("From: {0} <{1}>\r\n", fullname, from);
	    sb.AppendFormat ("X-Mailer: YesImOnline - Windows Messaging Client {0}\r\n", stat.Version());
	    sb.AppendFormat ("To: ");

	    foreach (String t in to) {
		if (count > 0)
		    sb.AppendFormat (",");
		sb.AppendFormat ("{0}", t);
		count++;
	    }
	    sb.AppendFormat ("\r\n");
	    // With attachments the top level is multipart/mixed and the alternative part nests inside
	    // it; without them, the message itself is multipart/alternative.
	    if (files.Count() > 0) {
		sb.AppendFormat ("MIME-Version: 1.0\r\n");
		sb.AppendFormat ("Content-Type: multipart/mixed;\t");
	    sb.AppendFormat ("boundary=\"{0}\"\r\n", b1);
	    }
	    else {
		sb.AppendFormat ("MIME-Version: 1.0\r\n");
		sb.AppendFormat ("Content-Type: multipart/alternative;\t");
		sb.AppendFormat ("boundary=\"{0}\"\r\n", b2);
	    }

	    foreach (String t in headers) {
		sb.AppendFormat ("{0}\r\n", t);
		stat.imsg ("Add headers {0}", t);
	    }

	    sb.AppendFormat ("\r\n");

	    if (files.Count() > 0) {
		sb.AppendFormat ("--{0}\r\n", b1);
		sb.AppendFormat ("Content-Type: multipart/alternative;\t");
		sb.AppendFormat ("boundary=\"{0}\"\r\n", b2);
		sb.AppendFormat ("\r\n");
		sb.AppendFormat ("--{0}\r\n", b2);
		sb.AppendFormat ("Content-Type: text/plain; charset=utf-8; format=flowed\r\n");
		sb.AppendFormat ("\r\n");
	    }
	    else {
		// Text before the first boundary is a preamble that MIME readers skip.
		sb.AppendFormat ("Mime format message\r\n");
		sb.AppendFormat ("\r\n");
		sb.AppendFormat ("--{0}\r\n", b2);
		sb.AppendFormat ("Content-Type: text/plain; charset=utf-8; format=flowed\r\n");
		sb.AppendFormat ("\r\n");
	    }


	    // A null body still leaves an empty text part; only the log records it.
	    if (body == null)
                stat.imsg ("Mime: problem as body is null");

	    if (body != null) {
		for (var l = 0; l < body.Length; l++) {
		    String s1 = body[l];

		    int q, w;
		    bool reply = false;
		    int s = s1.Length;
		    int depth = 0;

		    // Format any reply email with '>' + ' '

		    s1 = s1.TrimStart(" ".ToCharArray());
		    s1 = stat.strip_misc(s1, "\r\n");
		    s = s1.Length;
		    depth = 0;
		    if (s > 0) {
			// depth counts the leading '>' marks of a quoted line, and a space is inserted after
			// them if missing, so ">>hi" becomes ">> hi" with depth 2.
			if (s1[0] == '>') {
			    reply = true;
			    for (depth = 0; depth < s; depth++) {
				if (s1[depth] != '>') {
				    break;
				}
			    }
			    if (depth < s) {
				if (s1[depth] != ' ') {
				    s1 = s1.Substring(0, depth) + " " + s1.Substring(depth);
				}
			    }
			    s1 = s1.TrimEnd(" ".ToCharArray());
			}
		    }

		    s = s1.Length;
		    w = 0;
		    // While more than 60 characters remain, the line is cut after the first space at or
		    // after w+60. A 150-character line with spaces at 63 and 130 gives pieces 0–63, 64–130
		    // and 131–149. Without such a space, the rest is written whole.
		    while ((w  < s) && ((s - w) > 60)) {
			q = s1.IndexOf(' ', w + 60);
			if (q < 0) {
			    // no space found
			    break;
			}
			// Continuation pieces of a quoted line repeat its depth '>' marks and a space, since
			// the first piece already has them.
			if (reply && w > 0) {
			    for (int j = 0; j < depth; j++)
				sb.AppendFormat(">");
			    sb.AppendFormat(" ");
			}

			sb.AppendFormat("{0}\r\n", s1.Substring(w, q - w + 1));
			w = w + (q - w) + 1;
		    }

		    if (reply && w > 0) {
			for (int j = 0; j < depth; j++)
			    sb.AppendFormat(">");
			sb.AppendFormat(" ");
		    }
		    sb.AppendFormat("{0}\r\n", s1.Substring(w));

		}
	    }
	    if (body_html != null) {
		sb.AppendFormat ("\r\n--{0}\r\n", b2);
		sb.AppendFormat ("Content-Type: text/html; charset=utf-8\r\n");
		sb.AppendFormat ("Content-Transfer-Encoding: base64\r\n");
		sb.AppendFormat ("\r\n");
		add_base64 (sb, body_html);
	    }
	    // The alternative part closes here in both layouts; with attachments, the outer b1 part
	    // continues.
	    sb.AppendFormat ("\r\n--{0}--\r\n", b2);


	    if (files.Count() > 0) {
		sb.AppendFormat ("\r\n");
		foreach (String s in files) {
		    stat.imsg ("Attaching file {0}", s);
		    attach_file (sb, s, b1);
		}
		sb.AppendFormat ("--{0}--\r\n", b1);
	    }
	    /* all done */
	    return sb.ToString();
	}

	/// <summary>
	/// Reads the file in 57-byte chunks, base64-encoding each to one line, until ReadBytes returns
	/// an empty array at the end of the file.
	/// </summary>
	private void attach_file (StringBuilder b, string fname, string boundary)
	{
	    b.AppendFormat ("--{0}\r\n", boundary);
	    b.AppendFormat ("Content-Type: {0}\r\n", stat.guess_type (fname));
	    b.AppendFormat ("Content-Transfer-Encoding: base64\r\n");
	    b.AppendFormat ("Content-Disposition: attachment; filename=\"{0}\"\r\n",
		    stat.get_simple_name (fname));
	    b.AppendFormat ("\r\n");
	    using (BinaryReader reader = new BinaryReader (File.Open (fname,
			    FileMode.Open, FileAccess.Read, FileShare.Read)))
	    {
		int length = (int) reader.BaseStream.Length;
		for (;;) {
		    byte[] chunk = reader.ReadBytes (57);
		    if (chunk == null) {
			break;
		    }
		    int len1 = chunk.Count();
		    if (len1 <= 0) {
			break;
		    }
		    b.AppendFormat ("{0}\r\n", Convert.ToBase64String (chunk));
		}
	    }
	    b.AppendFormat ("\r\n");
	}
    }
}
