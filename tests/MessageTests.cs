/*
 * Round-trips messages through the composer Mbuild and the parser Mime, and reads a raw received
 * message into Header and Mentry index fields. It also checks how Accounts stores passwords on
 * disk. Mime(true) with setpath saves attachments as files in a temporary directory, and cleanup
 * deletes them. The second test's Mime(false) is checked only for decoded text, the attachment
 * flag and the subject left on the Header.
 */
using System;
using System.IO;
using System.Text;
using Xunit;
using zalrador;

/// <summary>
/// Messages as the composer builds them and as mail arrives, and the saved accounts.
/// </summary>
public class MessageTests
{
    /// <summary>
    /// An exception here fails every test in the class before any of them runs, so a null
    /// Hosts.root stops the whole class.
    /// </summary>
    static MessageTests()
    {
        Assert.NotNull(Hosts.root);
    }

    [Fact]
    public void built_message_reads_back_with_every_part()
    {
        string file = Path.Combine(Path.GetTempPath(), "report.pdf");
        // The attachment holds raw bytes rather than text, and it is compared byte for byte with
        // the saved copy after the round trip.
        File.WriteAllBytes(file, new byte[] { 37, 80, 68, 70, 0, 1, 2, 255 });
        Mbuild b = new Mbuild();
        b.set_from("ann@example.test", "Ann Smith");
        b.add_to("Bob <bob@example.test>");
        // The non-ASCII subject and the accented and dash characters in the HTML check that header
        // and body encodings survive building and decoding.
        b.add_header("Subject: Plans for Zürich");
        b.set_body("Hello Bob,\r\n> quoted line\r\nSee you.");
        b.set_body_html("<p>Hello <b>Bob</b> – café</p>");
        b.add_file(file);

        Mime m = new Mime(true);
        m.setpath(Path.Combine(Path.GetTempPath(), "attach-" + Guid.NewGuid().ToString("N")));
        m.decode(b.buildit());
        Assert.Equal("Plans for Zürich", m.subject);
        Assert.Contains("ann@example.test", m.from);
        Assert.Contains("bob@example.test", m.to);
        Assert.Contains("Hello Bob,", m.text.ToString());
        Assert.Contains("> quoted line", m.text.ToString());
        Assert.Contains("<b>Bob</b> – café", m.html.ToString());
        // The test expects a body set through set_body to come back marked as flowed text.
        Assert.True(m.wasflowed);
        Assert.True(m.has_attachments);
        Assert.Equal(1, m.attachments.Count());
        Assert.Equal("application/pdf", m.attachments.get(0).type);
        Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(m.attachments.get(0).path));
        // After cleanup, the recorded attachment path must no longer exist on disk, while
        // attachments.get(0).path still returns it.
        m.cleanup();
        Assert.False(File.Exists(m.attachments.get(0).path));

        // with no HTML part every multipart still closes
        Mbuild plain = new Mbuild();
        plain.set_from("ann@example.test", "Ann Smith");
        plain.add_to("bob@example.test");
        plain.set_body("Just text");
        plain.add_file(file);
        // Exactly two boundary parameters are expected in this message, and each must appear in
        // its closing form, with two dashes on both sides.
        string raw = plain.buildit();
        var boundaries = System.Text.RegularExpressions.Regex.Matches(raw, "boundary=\"([^\"]+)\"");
        Assert.Equal(2, boundaries.Count);
        foreach (System.Text.RegularExpressions.Match boundary in boundaries)
            Assert.Contains("--" + boundary.Groups[1].Value + "--", raw);
    }

    [Fact]
    public void received_message_makes_an_index_entry()
    {
        // The headers use encoded words in two charsets, the first body part is quoted-printable
        // ISO-8859-1, and the second part is a base64 attachment, so both the index fields and the
        // text need charset decoding.
        string raw = "From: =?UTF-8?B?SsO8cmdlbiBNw7xsbGVy?= <jm@example.test>\r\n" +
                     "To: me@example.test\r\n" +
                     "Subject: =?ISO-8859-1?Q?Gr=FC=DFe?= aus Berlin\r\n" +
                     "Date: Tue, 1 Dec 2026 09:30:00 +0100\r\n" +
                     "Message-ID: <abc.123@example.test>\r\n" +
                     "MIME-Version: 1.0\r\n" +
                     "Content-Type: multipart/mixed; boundary=\"xx\"\r\n\r\n" +
                     "--xx\r\nContent-Type: text/plain; charset=iso-8859-1\r\nContent-Transfer-Encoding: quoted-printable\r\n\r\n" +
                     "Sch=F6ne Gr=FC=DFe\r\n" +
                     "--xx\r\nContent-Type: text/plain; name=\"notes.txt\"\r\nContent-Disposition: attachment; filename=\"notes.txt\"\r\n" +
                     "Content-Transfer-Encoding: base64\r\n\r\n" + Convert.ToBase64String(Encoding.UTF8.GetBytes("line one")) + "\r\n--xx--\r\n";
        // The flags are set on the Header before the Mentry is built from it, and the assertions
        // then read them from the entry.
        Header h = new Header(42, raw, raw.Length);
        h.flags_seen = true;
        h.flags_answered = true;
        Mentry e = new Mentry(Mbox.findadd(new Account("me@example.test"), "Inbox"), h);
        Assert.Equal(42, e.uid);
        Assert.True(e.flags_seen && e.flags_answered && !e.flags_deleted);
        // The lowercase name matches the Subject header, so get_header ignores case here.
        Assert.Equal("Grüße aus Berlin", e.get_header("subject"));
        Assert.Contains("Jürgen Müller", e.get_header("From"));
        // mid holds the Message-ID without its angle brackets.
        Assert.Equal("abc.123@example.test", e.mid);

        Mime m = new Mime(false);
        m.decode(raw);
        Assert.Contains("Schöne Grüße", m.text.ToString());
        Assert.True(m.has_attachments);
        // The Header also ends up holding the decoded subject, not the raw encoded word.
        Assert.Equal("Grüße aus Berlin", h.subject);
    }

    [Fact]
    public void saved_password_comes_back_and_is_not_in_the_file()
    {
        // a file that does not read leaves no accounts, and is written over by the next save
        File.WriteAllText(stat.app("accounts.dat"), "not an accounts file");
        Accounts acs = new Accounts();
        // Loading unreadable content must leave all empty rather than throw.
        acs.load();
        Assert.Empty(acs.all);
        Account a = acs.findadd("pat@example.test");
        a.pass = "Sesame-Str33t";
        a.imap_server = "localhost";
        a.smtp_user = "pat-out";
        a.smtp_pass = "Other-Pa55";
        acs.save();

        // ISO-8859-1 maps every byte to one character, so the file reads without loss and
        // DoesNotContain searches the raw stored bytes.
        string saved = File.ReadAllText(stat.app("accounts.dat"), Encoding.GetEncoding("iso-8859-1"));
        Assert.DoesNotContain("Sesame-Str33t", saved);
        Assert.DoesNotContain("Other-Pa55", saved);
        Accounts back = new Accounts();
        back.load();
        // A fresh Accounts must return both passwords and the other fields unchanged, so they are
        // stored in a form that can be recovered even though neither password appears in the file
        // as plain text.
        Assert.Equal("Sesame-Str33t", back.find("pat@example.test").pass);
        Assert.Equal("localhost", back.find("pat@example.test").imap_server);
        Assert.Equal("pat-out", back.find("pat@example.test").smtp_user);
        Assert.Equal("Other-Pa55", back.find("pat@example.test").smtp_pass);
    }
}
