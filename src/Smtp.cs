using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace zalrador
{
    /// <summary>
    /// Sends a built message through the account's SMTP server (MailKit underneath).
    /// </summary>
    public class Smtp
    {
        /// <summary>
        /// The recipients of a To text: a comma list of "Name &lt;a@b&gt;" or bare addresses
        /// (a trailing comma is fine).
        /// </summary>
        public static List<MailboxAddress> recipients(string to)
        {
            InternetAddressList l;
            if (InternetAddressList.TryParse(to ?? "", out l)) return l.Mailboxes.ToList();
            List<MailboxAddress> ret = new List<MailboxAddress>();
            foreach (string p in (to ?? "").Split(','))
            {
                string a = p.Trim();
                int lt = a.LastIndexOf('<');
                if (lt >= 0) a = a.Substring(lt + 1).TrimEnd('>', ' ');
                if (a.Length > 0) ret.Add(new MailboxAddress("", a));
            }
            return ret;
        }

        /// <summary>
        /// Sends message (the whole raw text, sent as it is) from ac.email to every address in
        /// to. False with the server's words in result on failure.
        /// </summary>
        public static bool send(Account ac, string to, string message, out string result)
        {
            try
            {
                List<MailboxAddress> rcpt = recipients(to);
                if (rcpt.Count == 0)
                {
                    result = "No recipient in: " + to;
                    stat.imsg("smtp: {0}", result);
                    return false;
                }
                MimeMessage m = MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(message)));
                SecureSocketOptions opt = Imap.ssl_option(ac.smtp_ssl);
                int port = stat.atoi(ac.smtp_port);
                if (port <= 0) port = opt == SecureSocketOptions.SslOnConnect ? 465 : 25;
                using (SmtpClient c = new SmtpClient())
                {
                    c.Timeout = 60000;
                    c.Connect(ac.smtp_server, port, opt);
                    if (!string.IsNullOrEmpty(ac.smtp_user))
                    {
                        if (c.Capabilities.HasFlag(SmtpCapabilities.Authentication)) c.Authenticate(ac.smtp_user, ac.smtp_pass);
                        else stat.imsg("smtp: {0} offers no AUTH, sending without", ac.smtp_server);
                    }
                    c.Send(m, new MailboxAddress("", ac.email), rcpt);
                    c.Disconnect(true);
                }
                result = string.Format("+OK sent to {0} via {1}:{2}", string.Join(",", rcpt.Select(a => a.Address)), ac.smtp_server, port);
                stat.imsg("smtp: {0}", result);
                return true;
            }
            catch (Exception e)
            {
                result = Imap.one_line(e.Message);
                stat.imsg("smtp: send from {0} to {1} via {2}:{3} failed: {4}", ac.email, to, ac.smtp_server, ac.smtp_port, result);
                return false;
            }
        }
    }
}
