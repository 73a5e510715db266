/*
 * Holds the list of accounts and persists it as one binary-serialized accounts.dat file through
 * Serializer. The first account counts as the primary one. Lookups, removal and updates all match
 * on the email address. load tolerates a missing or unreadable file by leaving an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;

namespace zalrador
{
    [Serializable]
    public class Accounts : ISerializable
    {
        /// <summary>
        /// all can be null if a deserialized file stored it as null, hence the checks here and in
        /// primary.
        /// </summary>
        public int Count()
        {
            if (all == null) return 0;
            return all.Count();
        }

        /// <summary>
        /// Primary simply means first in the list, so list order matters.
        /// </summary>
        public Account primary()
        {
            if (all == null) return null;
            if (all.Count() == 0) return null;

            return all[0];
        }

        public List<Account> all = new List<Account>();

        public Accounts()
        {

        }
        public Accounts(SerializationInfo info, StreamingContext ctxt)
        {
            all = (List<Account>)info.GetValue("all", typeof(List<Account>));
        }
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("all", all);
        }
        public void save()
        {
            Accounts clean = new Accounts();
            // The wrapper shares this instance's list rather than copying it.
            clean.all = all;

            Serializer ser = new Serializer();
            ser.SerializeObject(stat.app("accounts.dat"), clean);
        }

        public void load()
        {
            Serializer ser = new Serializer();

            Accounts loaded = new Accounts();
            // Starting from an empty list means a failed read leaves no accounts behind. The empty
            // catch also covers a file holding something other than Accounts, whose cast would
            // throw.
            all = new List<Account>();

            stat.imsg("Accounts load STARTING, READIN accounts.dat.");
            
            try
            {
                loaded = (Accounts)ser.DeSerializeObject(stat.app("accounts.dat"));
            }
            catch { }

            if (loaded != null)
                if (loaded.all != null)
                    all = loaded.all;

            if (all == null) return;

            // This loop only logs each loaded account and its special folders.
            foreach (var m in all)
            {
                stat.imsg("Loadded in account {0}", m.email);
                foreach (var folder in m.special_get())
                {
                    stat.imsg("Special folders for this account {0}", folder);
                }
                List<string> list = m.copy_folders();
                foreach (var folder in list)
                {
                    if (folder == "INBOX")
                    {
                        break;
                    }
                }
            }


            stat.imsg("Accounts load finished.");
        }

        public Account find(string email)
        {
            foreach (var m in all)
            {
                if (m.email == email)
                    return m;
            }

            return null;
        }

        public bool finddel(string email)
        {
            foreach (var m in all)
            {
                if (m.email == email)
                {
                    // Returns right after Remove, since continuing the foreach would throw; only
                    // the first account with this address is removed.
                    all.Remove(m);
                    return true;
                }
            }

            return false;
        }

        public Account findadd(string email)
        {
            foreach (var m in all)
            {
                if (m.email == email)
                    return m;
            }

            // The new account gets the defaults of Account(string) and is appended, so a later
            // save includes it.
            Account a = new Account(email);
            all.Add(a);
            return a;
        }

        /// <summary>
        /// Copies only the login, server and name fields onto a matching account, keeping its
        /// folders, special list, flags and SMTP overrides. With no match, ac itself is appended.
        /// </summary>
        public void findset(Account ac)
        {
            foreach (var m in all)
            {
                if (m.email == ac.email)
                {
                    m.user = ac.user;
                    m.pass = ac.pass;
                    m.imap_server = ac.imap_server;
                    m.smtp_server = ac.smtp_server;
                    m.fullname = ac.fullname;
                    m.imap_port = ac.imap_port;
                    m.imap_ssl = ac.imap_ssl;
                    m.smtp_port = ac.smtp_port;
                    m.smtp_ssl = ac.smtp_ssl;
                    return;
                }
            }

            all.Add(ac);
        }
    }
}
