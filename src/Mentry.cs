/*
 * Holds the in-memory record of a mail message and its helper types. A Mentry is built by decoding
 * a server Header through Mime, or by copying another entry, and it saves a chosen subset of its
 * fields through ISerializable. MboxSerializer writes whole Mbox objects to disk with
 * BinaryFormatter and reads them back. Ini exposes the user settings as static properties, and
 * Reminder and Activity are plain records filled by their constructors.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;

namespace zalrador
{
/// <summary>
/// One message inside one Mbox, where uid identifies it within that mailbox.
/// </summary>
[Serializable()]
public class Mentry : ISerializable
{
    public Pairs headers;
    public int uid;
    public bool isnew = false;
    public string env_from;
    public bool search_match;
    public string env_to;
    public string mid;
    public string bodytext;
    public DateTime datetime;
    public int size;
    public bool flags_seen = false;
    public bool flags_answered = false;
    public bool flags_forwarded = false;
    public bool flags_deleted = false;
    public bool flags_opened = false;
    public bool flags_replied = false;
    public bool flags_done = false;
    public bool has_attachments = false;
    public Mbox mb;
    public bool iscached = false;
    public bool used = false;
    public bool noauto = false;
    public int next_date = 0;
    public int when_repeat = 0;
    public bool is_reminder = false;
    
    /// <summary>
    /// A null mailbox is rejected with IndexOutOfRangeException before update decodes the header.
    /// </summary>
    public Mentry(Mbox xmb, Header h)
    {
        if (xmb == null) throw new IndexOutOfRangeException();
        mb = xmb;
        update(h);
    }
    
    /// <summary>
    /// Compares by mailbox reference and uid, not by content. A null mailbox on either side gives
    /// false, which includes deserialized entries until their mb is set.
    /// </summary>
    public bool sameas(Mentry m)
    {
        if (mb == null) return false;
        if (m == null) return false;
        if (m.mb == null) return false;
        if (m.mb != mb) return false;
        if (m.uid != uid) return false;
        return true;
    }
    
    /// <summary>
    /// Refreshes only what the server supplies: headers and mid come from decoding h.header, and
    /// size, uid and four flags come from h. flags_opened, flags_replied, bodytext and the envelope
    /// addresses keep their values.
    /// </summary>
    public void update(Header h)
    {
        Mime m = new Mime(false);
        m.decode( h.header );
        headers = m.headers;
        size = h.size;
        flags_seen = h.flags_seen;
        flags_forwarded = h.flags_forwarded;
        flags_deleted = h.flags_deleted;
        flags_answered = h.flags_answered;
        uid = h.uid;
        mid = m.mid;
    }
    
    /// <summary>
    /// Copies every field except isnew, used and flags_done, which keep their defaults. The mailbox
    /// check runs after copying, so a source without a mailbox still throws.
    /// </summary>
    public Mentry( Mentry m )
    {
        headers = m.headers;
        uid = m.uid;
        size = m.size;
        flags_seen = m.flags_seen;
        flags_deleted = m.flags_deleted;
        flags_opened = m.flags_opened;
        flags_replied = m.flags_replied;
        flags_forwarded = m.flags_forwarded;
        flags_answered = m.flags_answered;
        iscached = m.iscached;
        has_attachments = m.has_attachments;
        search_match = m.search_match;
        noauto = m.noauto;
        mid = m.mid;
        mb = m.mb;
        next_date = m.next_date;
        when_repeat = m.when_repeat;
        datetime = m.datetime;
        bodytext = m.bodytext;
        is_reminder = m.is_reminder;
        env_from = m.env_from;
        env_to = m.env_to;
        if (mb == null) throw new IndexOutOfRangeException();
    }
    
    /// <summary>
    /// Besides the header text, only size and uid are taken from h, so all flags start false and
    /// bodytext starts empty.
    /// </summary>
    public Mentry( Mbox xmb, string from, string to, Header h)
    {
        mb = xmb;
        Mime m = new Mime(false);
        m.decode( h.header );
        size = h.size;
        stat.imsg("mbox: mentry create size is {0}", size);
        headers = m.headers;
        uid = h.uid;
        env_from = from;
        env_to = to;
        bodytext = "";
        mid = m.mid;
        if (mb == null) throw new IndexOutOfRangeException();
        stat.imsg("Mentry create from header mid {0}", mid);
    }
    
    /// <summary>
    /// A missing name does not throw here, and the result is whatever TryGetValue leaves in ret.
    /// </summary>
    public string get_header(string x)
    {
        string ret;
        headers.TryGetValue(x, out ret);
        return ret;
    }
    
    /// <summary>
    /// Reads back the names GetObjectData writes. Any failure is logged, and the fields not yet
    /// read stay at their defaults. mb is never read here, so it stays null.
    /// </summary>
    public Mentry(SerializationInfo info, StreamingContext ctxt)
    {
        try
        {
        iscached = (bool)info.GetValue("iscached", typeof(bool));
        headers = (Pairs)info.GetValue("headers", typeof(Pairs));
        uid = (int)info.GetValue("uid", typeof(int));
        size = (int)info.GetValue("size", typeof(int));
        env_from = (string)info.GetValue("env_from", typeof(string));
        env_to = (string)info.GetValue("env_to", typeof(string));
        flags_seen = (bool)info.GetValue("flags_seen", typeof(bool));
        flags_forwarded = (bool)info.GetValue("flags_forwarded", typeof(bool));
        flags_answered = (bool)info.GetValue("flags_answered", typeof(bool));
        flags_deleted = (bool)info.GetValue("flags_deleted", typeof(bool));
        flags_opened = (bool)info.GetValue("flags_opened", typeof(bool));
        flags_replied = (bool)info.GetValue("flags_replied", typeof(bool));
        noauto = (bool)info.GetValue("noauto", typeof(bool));
        mid = (string)info.GetValue("mid", typeof(string));
        bodytext = (string)info.GetValue("bodytext", typeof(string));
        has_attachments = (bool)info.GetValue("has_attachments", typeof(bool));
        }
        catch (Exception ex)
        {
            stat.imsg("Error reading data {0}"
                        , ex.ToString());
        }
    }
    
    /// <summary>
    /// Each name written here needs a matching read in the serialization constructor. Fields left
    /// out, such as mb and datetime, are not saved.
    /// </summary>
    public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
    {
        info.AddValue("iscached", iscached);
        info.AddValue("headers", headers);
        info.AddValue("uid", uid);
        info.AddValue("size", size);
        info.AddValue("env_from", env_from);
        info.AddValue("env_to", env_to);
        info.AddValue("flags_seen", flags_seen);
        info.AddValue("flags_forwarded", flags_forwarded);
        info.AddValue("flags_answered", flags_answered);
        info.AddValue("flags_deleted", flags_deleted);
        info.AddValue("flags_opened", flags_opened);
        info.AddValue("flags_replied", flags_replied);
        info.AddValue("noauto", noauto);
        info.AddValue("mid", mid);
        info.AddValue("bodytext", bodytext);
        info.AddValue("has_attachments", has_attachments);
    }

}

public class AMessage
{
    public int uid;
    public Mbox mb;
    
    public AMessage(Mbox xmb, int xuid)
    {
        mb = xmb;
        uid = xuid;
    }       
}

//Class for serializing and deserializing
internal class MboxSerializer
{
	//constructor
	public MboxSerializer()
	{
	}

	/// <summary>
	/// Serializes a mailbox to a file.
	/// </summary>
	public void SerializeObject(string filename, Mbox objectToSerialize)
	{
		// FileMode.Create replaces an existing file, so every save starts from empty.
		using (Stream stream = File.Open(filename, FileMode.Create))
		{
			var bFormatter = new BinaryFormatter();
			// The simple assembly format records the assembly by name without its version, so
			// saved files stay readable after the version changes.
			bFormatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
			bFormatter.Serialize(stream, objectToSerialize);
		}
	}

	/// <summary>
	/// Deserializes a mailbox from a file; returns null on failure.
	/// </summary>
	public Mbox DeSerializeObject(string filename)
	{
        Mbox result;

		// Declared outside the try so the catch can close a stream that opened before the failure.
		Stream stream = null;
		try
		{
			stream = File.Open(filename, FileMode.Open);
			var bFormatter = new BinaryFormatter();
			bFormatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
			result = (Mbox)bFormatter.Deserialize(stream);
			stream.Close();

			return result;
		}
		catch (Exception ex)
		{
            // Any failure, including a missing file or a failed cast to Mbox, is logged and turned
            // into null.
            if (stream != null) stream.Close();
            stat.imsg("mbox: DeSerializeObject failed {0}", ex.ToString());
			return null;
		}
	}
}

/// <summary>
/// Setters change only the in-memory settings. save persists them, and load replaces them with the
/// last saved values.
/// </summary>
class Ini
{
    public static bool done_invite
    {
        get { return global::zalrador.Properties.Settings.Default.done_invite;}
        set { global::zalrador.Properties.Settings.Default.done_invite = value;}
    }
    public static System.Drawing.Point main_location
    {
        get { return global::zalrador.Properties.Settings.Default.main_location; }
        set { global::zalrador.Properties.Settings.Default.main_location = value; }
    }
    
    public static System.Drawing.Size main_size
    {
        get { return global::zalrador.Properties.Settings.Default.main_size; }
        set { global::zalrador.Properties.Settings.Default.main_size = value; }
    }
    
    public static System.Drawing.Point read_location
    {
        get { return global::zalrador.Properties.Settings.Default.read_location; }
        set { global::zalrador.Properties.Settings.Default.read_location = value; }
    }
    
    public static System.Drawing.Size read_size
    {
        get { return global::zalrador.Properties.Settings.Default.read_size; }
        set { global::zalrador.Properties.Settings.Default.read_size = value; }
    }
    
    public static int read_panel
    {
        get { return global::zalrador.Properties.Settings.Default.read_panel; }
        set { global::zalrador.Properties.Settings.Default.read_panel = value; }
    }
    
    public static void save()
    {
        global::zalrador.Properties.Settings.Default.Save();
    }
    
    public static void load()
    {
        global::zalrador.Properties.Settings.Default.Reload();
    }

}

/// <summary>
/// Within this class, modified and del change only through set_del, and ruid is never assigned.
/// </summary>
class Reminder
{
    public int when;
    public int when_repeat;
    public string body;
    public int uid;
    public string folder;
    public int ruid;
    public string to;
    public bool modified = false;
    public bool del = false;
    
    /// <summary>
    /// This overload takes repeat before xto, while the other takes xto before xrepeat, so the
    /// order of the int and string arguments picks the overload.
    /// </summary>
    public Reminder(string xfolder, int xuid, int xwhen, int repeat, string xto, string body)
    {
        init(xfolder, xuid, xwhen, xto, repeat, body);
    }
    
    public void set_del()
    {
        del = true;
        modified = true;
    }
    
    public Reminder( string folder, int xuid, int xwhen, string xto, int xrepeat,
                    string xbody)
    {
        init(folder, xuid, xwhen, xto, xrepeat, xbody);
    }
    
    public void init(string xfolder, int xuid, int xwhen, string xto, int xrepeat,
                    string xbody) 
    {
        folder = xfolder;
        when = xwhen;
        uid = xuid;
        to = xto;
        when_repeat = xrepeat;
        body = stat.wash(xbody, "\r\n|");
    }
}

class Activity
{
    public string to;
    public string activity;
    public string mid;
    
    public Activity(string xactivity, string xto, string xmid)
    {
        to = xto;
        activity = xactivity;
        mid = xmid;
        // A null mid is stored as an empty string.
        if (mid == null) mid = "";
    }
}

}
