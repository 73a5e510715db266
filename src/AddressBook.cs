/*
 * Builds a fresh address list on every call by scanning the cached messages of the primary
 * account's folders, merging addresses without regard to case and counting how often each appears
 * in To of a Sent message. All three public queries go through collect, so nothing is kept between
 * calls and each call rereads every folder's messages. Inbox, Sent and Done are registered with
 * Mbox first, so they are always among the boxes scanned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MimeKit;

namespace zalrador
{
    /// <summary>
    /// One collected address; sent counts To headers of Sent messages naming it, so a message that
    /// lists it twice counts twice.
    /// </summary>
    public class Address
    {
        public string name;
        public string email;
        public int sent;

        public override string ToString()
        {
            return String.Format("{0} <{1}>", name, email);
        }
    }

    /// <summary>
    /// The addresses seen in the From and To of the primary account's folders, counting how often
    /// each was written to from Sent.
    /// </summary>
    public class AddressBook
    {
        List<Address> collect()
        {
            Dictionary<string, Address> all = new Dictionary<string, Address>(StringComparer.OrdinalIgnoreCase);
            Account ac = Background.primary;
            if (ac == null) return new List<Address>();
            foreach (string folder in new string[] { "Inbox", "Sent", "Done" })
                Mbox.findadd(ac, folder);
            List<Mbox> boxes;
            // The box list is copied under its lock, and the scan then walks the copy without
            // holding Mbox.boxes.
            lock (Mbox.boxes) boxes = Mbox.boxes.ToList();
            foreach (Mbox mb in boxes)
            {
                if (mb.ac != ac || mb.foldername == "[Recent]") continue;
                foreach (Mentry m in mb.clone_msgs())
                {
                    if (m.flags_deleted || m.headers == null) continue;
                    foreach (string field in new string[] { "From", "To" })
                    {
                        InternetAddressList list;
                        // A missing header parses as an empty string; a header that fails to parse
                        // is skipped for that field only.
                        if (!InternetAddressList.TryParse(m.get_header(field) ?? "", out list)) continue;
                        foreach (MailboxAddress a in list.Mailboxes)
                        {
                            Address ad;
                            if (!all.TryGetValue(a.Address, out ad))
                            {
                                ad = new Address();
                                ad.email = a.Address;
                                ad.name = a.Name ?? "";
                                all[a.Address] = ad;
                            }
                            // The first non-empty display name wins; later names never replace it.
                            if (ad.name.Length == 0) ad.name = a.Name ?? "";
                            if (mb.foldername == "Sent" && field == "To") ad.sent++;
                        }
                    }
                }
            }
            foreach (Address a in all.Values)
                if (a.name.Length == 0) a.name = a.email.Split('@')[0];
            return all.Values.ToList();
        }

        /// <summary>
        /// The addresses written to from Sent that are not contacts yet, most used first.
        /// </summary>
        public List<string> get_suggestions(string myemail, int n)
        {
            // Existing contacts and the user's own address are left out. Ties in sent keep the
            // order collect returned, since OrderByDescending is stable.
            return collect().Where(a => a.sent > 0 && Background.find_friend(a.email) == null
                                        && !a.email.Equals(myemail, StringComparison.OrdinalIgnoreCase))
                            .OrderByDescending(a => a.sent).Select(a => a.ToString()).ToList();
        }

        public List<Address> get_all()
        {
            return collect();
        }

        public List<Address> get_matching(string text)
        {
            // Matches a prefix of the name or of the address, ignoring case; an empty text matches
            // every address.
            return collect().Where(a => a.name.StartsWith(text, StringComparison.OrdinalIgnoreCase)
                                        || a.email.StartsWith(text, StringComparison.OrdinalIgnoreCase)).ToList();
        }
    }
}
