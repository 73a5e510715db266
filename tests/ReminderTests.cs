/*
 * Checks Background's timed queues. que_remind moves a message to [Reminders] and later brings it
 * back, que_send holds a message until it is due, and the composer sendmail expands a contact list
 * into one merged message per member. Due times are stat.time() plus a few units, and server state
 * is read with Hosts.find. The reader, composer and Suggest windows are driven through their named
 * controls without being shown.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using zalrador;

/// <summary>
/// Reminders, sending later, mail merge to a list and the address suggestions.
/// </summary>
public class ReminderTests
{
    [Fact]
    public void reminder_goes_away_and_comes_back_marked()
    {
        Account me = Engine.me;
        string subject = "Dentist " + Guid.NewGuid().ToString("N");
        int uid = Hosts.deliver(me, "Inbox", "clinic@example.test", subject, "Tuesday 9:00");
        Mbox inbox = Mbox.findadd(me, "Inbox");
        inbox.get_some(0, new Progobj());

        // The due time is six units ahead: late enough for the message to be seen in [Reminders]
        // first, and soon enough to come back during the wait below.
        Background.que_remind("Inbox", uid, stat.time() + 6, 0, subject);
        Hosts.wait(() => Hosts.find(me, "[Reminders]", subject).Count == 1);
        Assert.Empty(Hosts.find(me, "Inbox", subject));
        Mbox reminders = Mbox.findadd(me, "[Reminders]");
        reminders.get_some(0, new Progobj());
        Mentry r = reminders.clone_msgs().Single(m => m.get_header("Subject") == subject);
        // update_reminder fills next_date on the entry, and it must still lie in the future while
        // the reminder is pending.
        Background.update_reminder(r);
        Assert.True(r.next_date > stat.time());

        // The wait requires is_reminder and not flags_deleted, so only the returned copy satisfies
        // it.
        Hosts.wait(() => inbox.clone_msgs().Any(m => m.get_header("Subject") == subject && m.is_reminder && !m.flags_deleted));
        Mentry back = inbox.clone_msgs().Single(m => m.is_reminder && m.get_header("Subject") == subject);
        // The returned copy must be unread, and it must be gone from [Reminders].
        Assert.False(back.flags_seen);
        Assert.Empty(Hosts.find(me, "[Reminders]", subject));

        // set in the reader while the body is still coming
        string call = "Call back " + Guid.NewGuid().ToString("N");
        int uid2 = Hosts.deliver(me, "Done", "clinic@example.test", call, "Wednesday");
        Mbox done = Mbox.findadd(me, "Done");
        done.get_some(0, new Progobj());
        readmsg reader = new readmsg(done);
        // Picking 1 Hour right after open_message, without waiting for the body to load, must
        // still queue the reminder and take the message out of Done.
        reader.open_message(done.finduid(uid2));
        ((ListBox)reader.Controls.Find("times", true)[0]).SelectedItem = "1 Hour";
        Hosts.wait(() => Hosts.find(me, "[Reminders]", call).Count == 1);
        Assert.Empty(Hosts.find(me, "Done", call));
        reader.Dispose();
    }

    [Fact]
    public void later_message_is_sent_when_due_and_not_before()
    {
        Account to = Hosts.user("later");
        string subject = "Birthday " + Guid.NewGuid().ToString("N");
        // Due eight units ahead, the message must not be in the recipient's Inbox after the three
        // second sleep, and must arrive later.
        Background.que_send(Hosts.built(Engine.me, to.email, subject, "Happy birthday!"), to.email, stat.time() + 8, 0, "Subject: " + subject);

        System.Threading.Thread.Sleep(3000);
        Assert.Empty(Hosts.find(to, "Inbox", subject));
        Hosts.wait(() => Hosts.find(to, "Inbox", subject).Count == 1);
    }

    [Fact]
    public void list_in_the_composer_sends_one_merged_message_each()
    {
        Assert.NotNull(Engine.me);
        Account ann = Hosts.user("ann"), ben = Hosts.user("ben");
        foreach (Account a in new[] { ann, ben })
        {
            Background.add_contact(String.Format("{0} Smith <{1}>", a.fullname, a.email), true);
            Background.find_friend(a.email).list_add("team");
        }
        sendmail s = new sendmail();
        Account cal = Hosts.user("cal");
        // The recipients mix a plain address with the team list. Each list member gets the subject
        // with their own first name, so ann's Inbox must hold Hi Ann and never Hi Ben.
        s.init(cal.email + ", [List: team]", null, null, null, "", sendmail.Mode.Normal);
        string tag = Guid.NewGuid().ToString("N");
        s.Controls.Find("subject", true)[0].Text = "Hi {{FIRSTNAME}} " + tag;
        ((Button)s.Controls.Find("send", true)[0]).PerformClick();

        Hosts.wait(() => Hosts.find(ann, "Inbox", "Hi Ann " + tag).Count == 1 && Hosts.find(ben, "Inbox", "Hi Ben " + tag).Count == 1);
        Assert.Empty(Hosts.find(ann, "Inbox", "Hi Ben " + tag));
        // The plain address also receives a copy, found by the tag alone.
        Hosts.wait(() => Hosts.find(cal, "Inbox", tag).Count == 1);
    }

    [Fact]
    public void suggestions_come_from_sent_and_leave_out_contacts()
    {
        Account me = Engine.me;
        string stranger = "zoe" + Guid.NewGuid().ToString("N").Substring(0, 6) + "@example.test";
        string known = "kim" + Guid.NewGuid().ToString("N").Substring(0, 6) + "@example.test";
        Imap im = Hosts.login(me, "Sent");
        foreach (string to in new[] { stranger, known })
            im.append(Mbox.findadd(me, "Sent").imfoldername, String.Format("From: {0}\r\nTo: {1}\r\nSubject: hello\r\n\r\nhi\r\n", me.email, to), true);
        me.imap_free(im);
        // Only known becomes a contact, so Suggest must list the stranger from the Sent folder and
        // leave known out. The Sent index is refreshed next so both addresses are in it.
        Background.add_contact(known, false);
        Mbox.findadd(me, "Sent").get_some(0, new Progobj());

        // The list is read right after construction, with the form never shown.
        Suggest form = new Suggest();
        var items = ((ListBox)form.Controls.Find("suggestions_list", true)[0]).Items.Cast<string>().ToList();
        Assert.Contains(items, x => x.Contains(stranger));
        Assert.DoesNotContain(items, x => x.Contains(known));
        form.Dispose();
    }
}
