/*
 * Exercises Mbox and Imap against a local IMAP server and Smtp against a local SMTP server, using
 * accounts from Hosts.user and messages placed with Hosts.deliver. Mbox.findadd gives a folder's
 * index and get_some fills its headers. Bodies and searches are then fetched through the same
 * Mbox, so their effects can be checked on its entries.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using zalrador;

/// <summary>
/// The folders against the local IMAP server, and sending through the local SMTP server.
/// </summary>
public class ImapTests
{
    [Fact]
    public void folder_headers_bodies_and_search()
    {
        Account a = Hosts.user("reader");
        int first = Hosts.deliver(a, "Inbox", "Carl <carl@example.test>", "Quarterly numbers", "The numbers are in.");
        int second = Hosts.deliver(a, "Inbox", "Dora <dora@example.test>", "Lunch", "Pizza at noon? turnip");

        Mbox inbox = Mbox.findadd(a, "Inbox");
        inbox.get_some(0, new Progobj());
        // A count of exactly two assumes the reader account's Inbox holds only the two messages
        // delivered here.
        Assert.Equal(2, inbox.exists);
        Assert.Equal("Quarterly numbers", inbox.finduid(first).get_header("Subject"));
        Assert.Contains("dora@example.test", inbox.finduid(second).get_header("From"));

        int got = 0;
        // The callback keeps the last count it was given and returns true. A positive count shows
        // progress was reported, and afterwards the body must also come from the cache.
        Header body = inbox.get_body(second, (g, tot) => { got = g; return true; });
        Assert.Contains("Pizza at noon?", body.header);
        Assert.True(got > 0);
        Assert.True(inbox.finduid(second).iscached);
        Assert.Contains("Pizza at noon?", inbox.get_body_cached(second).header);

        string progress;
        // Only the second body contains the search word, so the two match flags tell a real body
        // search apart from one that marks everything or nothing.
        inbox.imap_search("turnip", true, out progress);
        Assert.True(inbox.finduid(second).search_match);
        Assert.False(inbox.finduid(first).search_match);

        // searched from [Recent], hits stay with the folder they are in
        Hosts.deliver(a, "Sent", a.email, "Agenda", "no vegetables");
        Hosts.deliver(a, "Sent", a.email, "Minutes", "none here either");
        Mbox sent = Mbox.findadd(a, "Sent");
        sent.get_some(0, new Progobj());
        // Sent has an entry with the same uid number as the Inbox message, so the search from
        // [Recent] must place its hit by folder, not by uid alone.
        Assert.NotNull(sent.finduid(second));
        // The combined [Recent] folder is built before it is searched.
        a.build_recent();
        Mbox.findadd(a, "[Recent]").imap_search("turnip", true, out progress);
        Assert.True(inbox.finduid(second).search_match);
        Assert.False(sent.finduid(second).search_match);
    }

    [Fact]
    public void sent_message_reaches_the_inbox()
    {
        Account from = Hosts.user("sender");
        Account to = Hosts.user("receiver");
        string subject = "Minutes " + Guid.NewGuid().ToString("N");
        string result;
        Assert.True(Smtp.send(from, to.email, Hosts.built(from, to.email, subject, "Attached are the minutes."), out result), result);

        Hosts.wait(() => Hosts.find(to, "Inbox", subject).Count == 1);
        Mbox inbox = Mbox.findadd(to, "Inbox");
        inbox.get_some(0, new Progobj());
        // Single fails if the subject appears more than once, so this also checks that exactly one
        // message was delivered.
        Mentry e = inbox.clone_msgs().Single(m => m.get_header("Subject") == subject);
        Assert.Contains(from.email, e.get_header("From"));
        Assert.Contains("Attached are the minutes.", inbox.get_body(e.uid, null).header);
    }

    [Fact]
    public void wrong_password_fails_with_the_server_words()
    {
        Account a = Hosts.user("locked");
        string result;
        Imap im = new Imap();
        // A wrong password over STARTTLS on one port must fail and return the server's reply in
        // result. The right password over implicit SSL on the other port must then succeed, which
        // covers both ways of securing the connection.
        Assert.False(im.login("localhost", 1143, "starttls", a.user, "wrong", out result));
        Assert.Contains("Authentication failed", result);
        Assert.True(im.login("localhost", 1993, "ssl", a.user, "secret", out result), result);
        im.netclose();
    }
}
