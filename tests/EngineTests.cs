/*
 * Drives Background's work queue, its email queue and its pending-message list for the engine's
 * own account, Engine.me. It then checks the results both in the in-memory Mbox index and on the
 * server through Hosts.find. Each test tags its mail with a fresh Guid, so its searches only match
 * its own messages in the shared account. Because the work runs off the test thread, the tests
 * wait with Hosts.wait for a visible result rather than acting right after queuing.
 */
using System;
using System.Linq;
using Xunit;
using zalrador;

/// <summary>
/// Background's queue, sending and pending messages, with the engine running as the main window
/// starts it.
/// </summary>
public class EngineTests
{
    [Fact]
    public void queued_move_and_delete_reach_server_and_index()
    {
        Account me = Engine.me;
        string subject = "Move me " + Guid.NewGuid().ToString("N");
        int uid = Hosts.deliver(me, "Inbox", "x@example.test", subject, "to Done");
        int gone = Hosts.deliver(me, "Trash", "y@example.test", "Old news", "delete me");
        Mbox inbox = Mbox.findadd(me, "Inbox");
        Mbox trash = Mbox.findadd(me, "Trash");
        inbox.get_some(0, new Progobj());
        trash.get_some(0, new Progobj());

        // as readmsg.move_selected queues them
        Background.que_add(new Bentry(Todo.update_stop, inbox, 0, "Done"));
        Background.que_add(new Bentry(Todo.move, inbox, uid, "Done"));
        Background.que_add(new Bentry(Todo.update_start, inbox, 0, "Done"));
        Background.que_add(new Bentry(Todo.delete, trash, gone, "Trash"));
        // The index and server assertions below take an empty queue to mean all four entries have
        // been carried out.
        Hosts.wait(() => Background.que_count() == 0);

        Assert.False(inbox.update_locked);
        // The moved message is expected to stay in the Inbox index flagged deleted, while on the
        // server it must be gone from Inbox and present once in Done.
        Assert.True(inbox.finduid(uid).flags_deleted);
        Assert.True(trash.finduid(gone).flags_deleted);
        Assert.Empty(Hosts.find(me, "Inbox", subject));
        Assert.Single(Hosts.find(me, "Done", subject));
        Assert.Empty(Hosts.find(me, "Trash", "Old news"));
    }

    [Fact]
    public void queued_email_is_delivered_with_a_copy_in_sent()
    {
        // A second account receives the mail, so delivery is checked in its Inbox and the copy in
        // the sender's Sent folder.
        Account to = Hosts.user("friend");
        string subject = "Weekend " + Guid.NewGuid().ToString("N");
        Background.que_email(Engine.me.email, to.email, Hosts.built(Engine.me, to.email, subject, "Hiking on Saturday?"));

        Hosts.wait(() => Hosts.find(to, "Inbox", subject).Count == 1);
        Hosts.wait(() => Hosts.find(Engine.me, "Sent", subject).Count == 1);
    }

    [Fact]
    public void new_mail_from_a_favourite_is_pending_until_cleared()
    {
        Account vip = Hosts.user("vip");
        Background.add_contact(String.Format("Vera Vip <{0}>", vip.email), true);
        Assert.True(Background.find_friend(vip.email).isfavourite());
        // the engine's Inbox watch has made its first sweep
        int seen = Hosts.deliver(Engine.me, "Inbox", "x@example.test", "Before", "first");
        // Seeing this earlier message in the index is how the test knows the first sweep has
        // happened, so the message sent next arrives as new mail.
        Hosts.wait(() => Mbox.findadd(Engine.me, "Inbox").finduid(seen) != null);
        string subject = "Urgent " + Guid.NewGuid().ToString("N");
        string result;
        Assert.True(Smtp.send(vip, Engine.me.email, Hosts.built(vip, Engine.me.email, subject, "Call me"), out result), result);

        Hosts.wait(() => Background.has_message());
        AMessage p = Background.pending_last();
        Assert.Equal(subject, p.mb.finduid(p.uid).get_header("Subject"));
        // Clearing this entry must leave the count at zero, so it has to be the only pending
        // message at this point.
        Background.clear_if_pending(p.mb, p.uid);
        Assert.Equal(0, Background.pending_count());
    }

    [Fact]
    public void folder_made_on_the_server_later_reaches_the_folder_list()
    {
        Account me = Engine.me;
        // Waiting for Done first means the folder list was already loaded, so the new folder
        // appearing later shows a refresh rather than the first load.
        Hosts.wait(() => me.copy_folders().Contains("Done"));
        string folder = "Projects" + Guid.NewGuid().ToString("N").Substring(0, 8);
        string result;
        Imap im = me.imap_login("test", out result);
        // Appending a message through a separate Imap login creates the folder on the server
        // without the engine's involvement; a positive return is taken as success.
        Assert.True(im.append(folder, "Subject: new folder\r\n\r\nfirst\r\n", false) > 0);
        me.imap_free(im);

        // The larger second argument gives the folder list more time than the other waits in this
        // class.
        Hosts.wait(() => me.copy_folders().Contains(folder), 70);
    }
}
