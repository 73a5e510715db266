using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using zalrador;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The servers of stubs/ (started by `bash stubs/servers.sh start`): mail users on the local mail
/// host, the presence replacement on port 8089, and a data folder of the tests' own.
/// </summary>
static class Hosts
{
    public static readonly string root;

    static Hosts()
    {
        root = Path.GetDirectoryName(typeof(Hosts).Assembly.Location);
        while (!File.Exists(Path.Combine(root, "stubs", "mailhost.sh"))) root = Path.GetDirectoryName(root);
        string data = Path.Combine(Path.GetTempPath(), "zalrador-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("ZALRADOR_DATA", data);
        zalrador.Properties.Settings.Default["presence_server"] = "http://127.0.0.1:8089";
    }

    /// <summary>
    /// A new mail user with its account settings for the local servers.
    /// </summary>
    public static Account user(string name)
    {
        string email = String.Format("{0}{1}@example.test", name, Guid.NewGuid().ToString("N").Substring(0, 8));
        var p = Process.Start(new ProcessStartInfo("bash", String.Format("{0}/stubs/mailhost.sh adduser {1} secret", root, email))
        { UseShellExecute = false });
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
        Account a = new Account(email, email, "secret", "localhost", "localhost", name, "1143", "starttls", "1025", "starttls");
        a.online_code = "";
        return a;
    }

    public static Imap login(Account a, string folder)
    {
        string result;
        Imap im = a.imap_login("test", out result);
        Assert.True(im != null, result);
        Assert.True(im.select(Mbox.findadd(a, folder).imfoldername));
        return im;
    }

    /// <summary>
    /// Puts a message straight into a folder on the server, returning its uid.
    /// </summary>
    public static int deliver(Account a, string folder, string from, string subject, string body)
    {
        Imap im = login(a, folder);
        string raw = String.Format("From: {0}\r\nTo: {1}\r\nSubject: {2}\r\nDate: {3}\r\nMessage-ID: <{4}@example.test>\r\n\r\n{5}\r\n",
                                   from, a.email, subject, MimeKit.Utils.DateUtils.FormatDate(DateTimeOffset.Now), Guid.NewGuid().ToString("N"), body);
        int uid = im.append(Mbox.findadd(a, folder).imfoldername, raw, false);
        a.imap_free(im);
        Assert.True(uid > 0);
        return uid;
    }

    /// <summary>
    /// The uids of the messages in a server folder whose subject holds the text.
    /// </summary>
    public static List<int> find(Account a, string folder, string subject)
    {
        string result;
        Imap im = a.imap_login("test", out result);
        List<int> uids = im.select(Mbox.findadd(a, folder).imfoldername) ?
            im.search(String.Format("subject \"{0}\"", subject)) : new List<int>();
        a.imap_free(im);
        return uids;
    }

    public static void wait(Func<bool> done, int seconds = 40)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!done())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Thread.Sleep(200);
        }
    }

    public static string built(Account from, string to, string subject, string text)
    {
        Mbuild m = new Mbuild();
        m.set_from(from.email, from.fullname);
        m.add_to(to);
        m.add_header("Subject: " + subject);
        m.set_body(text);
        m.set_body_html("<p>" + text + "</p>");
        return m.buildit();
    }
}

/// <summary>
/// The engine as the main window starts it, with one primary account.
/// </summary>
static class Engine
{
    public static readonly Account me;

    static Engine()
    {
        me = Hosts.user("me");
        Background.ac.all.Add(me);
        Background.ac.save();
        Background.start();
    }
}
