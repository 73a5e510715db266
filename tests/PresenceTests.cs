/*
 * Drives the presence client Online and the Friends loop against a local presence service, which
 * writes each activation token to a file under a temporary directory. activate registers an
 * account, checks that a wrong token yields an empty ptoken and the real one does not, then logs
 * in with that ptoken as the password. Both sides of a friendship are activated this way before
 * online state, a read receipt and pictures pass between them. The version test starts its own
 * copy of the service on a free port.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using zalrador;

/// <summary>
/// Presence through Friends and Online against the replacement service of stubs/.
/// </summary>
public class PresenceTests
{
    /// <summary>
    /// Registers with the service and activates with the token it printed, keeping the password.
    /// </summary>
    static Online activate(Account a)
    {
        Online o = new Online();
        Friends.setup_online(o, a);
        string result, ptoken;
        Assert.True(o.do_register(out result));
        // The token file is named by the account's email, and Trim removes the surrounding line
        // end.
        string token = File.ReadAllText("/tmp/zalrador-presence/tokens/" + a.email).Trim();
        // A prefixed token must be refused, giving an empty ptoken, before the real one is used.
        o.do_activate("wrong" + token, out result, out ptoken);
        Assert.Equal("", ptoken);
        o.do_activate(token, out result, out ptoken);
        Assert.NotEqual("", ptoken);
        a.online_code = ptoken;
        o.set_userpass(a.email, a.online_code);
        return o;
    }

    /// <summary>
    /// Writes a 16 by 16 PNG filled with one colour to a new temporary file and returns its path.
    /// </summary>
    static string picture(Color c)
    {
        string fname = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
        using (Bitmap b = new Bitmap(16, 16))
        {
            using (Graphics g = Graphics.FromImage(b)) g.Clear(c);
            b.Save(fname, System.Drawing.Imaging.ImageFormat.Png);
        }
        return fname;
    }

    [Fact]
    public void wrong_password_needs_activation_and_the_token_logs_in()
    {
        Account a = new Account(String.Format("new+{0}@example.test", Guid.NewGuid().ToString("N").Substring(0, 8)));
        Online o = new Online();
        Friends.setup_online(o, a);
        // For a new, unactivated account, this send must leave Online reporting that activation is
        // needed.
        o.send_friends(new System.Collections.Generic.List<Friend>(), "everyone");
        Assert.True(Online.is_need_activate());

        o = activate(a);
        Assert.True(o.send_state("online"));
    }

    [Fact]
    public void favourite_online_reading_and_picture_reach_the_other_side()
    {
        Account me = Engine.me;
        Account bee = Hosts.user("bee");
        Background.add_contact(String.Format("Bee <{0}>", bee.email), true);
        Online mine = activate(me);
        Assert.True(mine.send_picture(picture(Color.Red)));
        // The account with its new online_code is saved before Background logs in again.
        Background.ac.save();
        Background.relogin();
        activate(bee);
        Friends theirs = new Friends();
        theirs.set_account(bee);
        bool stop = false;
        // The other side runs its Friends loop on a background thread every 50 ms and reports
        // online each time, until the finally block sets stop. IsBackground keeps the thread from
        // holding the test process open.
        Thread t = new Thread(() => { while (!stop) { theirs.run(); theirs.set_state("online"); Thread.Sleep(50); } });
        t.IsBackground = true;
        t.Start();
        try
        {
            Hosts.wait(() => Background.find_friend(bee.email).isonline, 60);

            string subject = "Agenda " + Guid.NewGuid().ToString("N");
            Background.que_email(me.email, bee.email, Hosts.built(me, bee.email, subject, "Please read"));
            Mbox sent = Mbox.findadd(me, "Sent");
            Hosts.wait(() => sent.clone_msgs().Any(m => m.get_header("Subject") == subject), 60);
            Hosts.wait(() => Hosts.find(bee, "Inbox", subject).Count == 1);
            Mbox inbox = Mbox.findadd(bee, "Inbox");
            inbox.get_some(0, new Progobj());
            string mid = inbox.clone_msgs().Single(m => m.get_header("Subject") == subject).mid;
            // an activity that comes while the receiver logs in again is not delivered: say it again
            int tries = 0;
            Hosts.wait(() =>
            {
                // tries counts calls to the condition, so the activity is sent on calls 0, 25, 50
                // and so on, until the sender's Sent copy shows flags_opened.
                if (tries++ % 25 == 0) theirs.set_activity("Reading", me.email, mid);
                return sent.clone_msgs().Single(m => m.get_header("Subject") == subject).flags_opened;
            }, 60);

            Assert.True(theirs.do_send_image(picture(Color.Blue)));
            Hosts.wait(() => Background.find_friend(bee.email).imagebig != null, 60);
            // The centre pixel of the 16 square received on this side must be strongly blue and
            // low in red, rather than exactly Color.Blue.
            Color face = ((Bitmap)Background.find_friend(bee.email).imagebig).GetPixel(8, 8);
            Assert.True(face.B > 200 && face.R < 60, face.ToString());
        }
        finally
        {
            stop = true;
        }
    }

    [Fact]
    public void version_check_reads_what_the_service_serves()
    {
        // Binding port 0 makes the system pick a free port, which is released at once so the stub
        // can listen on it.
        var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        free.Start();
        int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        // The version includes the port, so port 40123 gives 7.40123.3, and only the stub started
        // here can produce the expected answer.
        string version = String.Format("7.{0}.3", port);
        Process p = Process.Start(new ProcessStartInfo("/usr/bin/python3",
            String.Format("{0}/stubs/presence.py --port {1} --version {2}", Hosts.root, port, version)) { UseShellExecute = false });
        var settings = zalrador.Properties.Settings.Default;
        string before = settings.version_url;
        try
        {
            // The finally block restores version_url and kills the stub even when the check fails.
            settings["version_url"] = String.Format("http://127.0.0.1:{0}/yesversion.dat", port);
            string got = "";
            // get_version is retried until it returns non-empty text, since the stub may not be
            // listening yet when the first request goes out.
            Hosts.wait(() => (got = Online.get_version()) != "", 10);
            Assert.Equal(version, got.Trim());
        }
        finally
        {
            settings["version_url"] = before;
            p.Kill();
        }
    }
}
