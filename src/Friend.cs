/*
 * Holds one contact's identity, presence and picture details, plus a comma-separated set of list
 * names, and turns them into display strings. New data arrives through the two set overloads. The
 * eight-argument one takes a full contact record and the six-argument one takes a presence update.
 * Both raise the shared picture-fetch flag on Friends when the picture number grows. GetObjectData
 * writes only some of the fields, and the serialization constructor reads that subset back, starts
 * every loaded contact offline and rebuilds imagename from the email.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms; 
using System.Drawing;
using System.Text;
using System.Linq;

namespace zalrador
{
    [Serializable()]
    public class Friend : ISerializable
    {
	public string email;
	public string fullname;
	/// <summary>
	/// Reply code stored by the who callback in Friends; it is not written to disk.
	/// </summary>
	public string ret;
	/// <summary>
	/// Picture number reported by the server; a value larger than the stored one means there is a
	/// newer picture to fetch.
	/// </summary>
	public int pic;
	/// <summary>
	/// Compared with pic when pictures are fetched; a mismatch clears gotimage so the image is
	/// downloaded again.
	/// </summary>
	public int picshown;
	/// <summary>
	/// Bit 0 is the favourite flag read by isfavourite; istell and isget both report that same bit.
	/// </summary>
	public int flags;
	/// <summary>
	/// Last-seen time on the same seconds scale as stat.time, used for every age calculation here.
	/// </summary>
	public int time;
	/// <summary>
	/// Set by Friends.unfriend; the entry leaves the list only when Friends.expunge runs.
	/// </summary>
	public bool todelete;
	public bool changed;
	public int uid;
	public string devname; 
	public string state;
	public bool gotimage;
	public bool send_imap; 
	public string imagename;
	public string activity;
	public string lists;

	/// <summary>
	/// Not serialized, so images are null after loading and must be fetched again.
	/// </summary>
	[NonSerialized]public Image image_real;
 	public Image image { 
	    get { 
		return image_real; 
	    }
	    set {
		image_real = value;
	    }
	}
	[NonSerialized]public Image imagebig;

	// not saved - used at runtime to see if we own the picture
	public bool image_mine = false;
	

	public bool istell {
	    get { 
		return isfavourite();
	    }
	}

	public bool isget {
	    get { 
		return isfavourite();
	    }
	}

	/// <summary>
	/// Reading this has a side effect: an online state older than 360 seconds is rewritten to
	/// offline, so later reads report offline without new data.
	/// </summary>
	public bool isonline { get { 
		int age = stat.time() - time;
		if (state == "online") {
		    if (age > 360 ) state = "offline";   // server time out is 5 minutes
		}
		return (state == "online"); } }

	/// <summary>
	/// Exact, case-sensitive match against each comma-separated entry; a null list or an empty name
	/// gives false, so the empty entry from splitting an empty string never matches.
	/// </summary>
	public bool is_list(string name) {
	    
	    if (lists == null) return false;
	    if (name == "") return false;
	    
	    string[] l = lists.Split(",".ToCharArray());
	    for (int i=0; i < l.Count(); i++){
		if (name == l[i]) return true;
	    }
	    return false;
	}

	public List<string> get_lists() {
	    // A null lists becomes the empty string, and splitting that yields one empty entry, so the
	    // returned list is never empty.
	    if (lists == null) lists = "";
	    string[] l = lists.Split(",".ToCharArray());
	    return l.ToList();
	}

	/// <summary>
	/// Adds only when the name is not already present, then rewrites lists through lists_set and
	/// logs the result.
	/// </summary>
	public void list_add(string x) {

	    var slist = get_lists();
	    if (slist.Contains(x)) return;
	    slist.Add(x);
	    lists_set(slist);
	    stat.imsg("list_add: result is {0}", lists);
	}

	/// <summary>
	/// Joins with commas but skips the comma while the builder is still empty, so a leading empty
	/// entry vanishes: ["", "work"] becomes "work".
	/// </summary>
	public void lists_set(List<string> all) {
	    StringBuilder sb = new StringBuilder();
	    foreach (string x in all) {
		if (sb.Length > 0) sb.Append(",");
		sb.Append(x);
	    }
	    lists = sb.ToString();
	}


	/// <summary>
	/// Removes the first matching entry and rewrites lists; a name that is absent leaves the string
	/// untouched.
	/// </summary>
	public void list_remove(string x) {

	    var slist = get_lists();
	    if (!slist.Contains(x)) return;
	    slist.Remove(x);
	    lists_set(slist);
	    stat.imsg("list_remove: result is {0}", lists);
	}

	// Fullname - the fullname, capitalised and cut off at any '@'

        public string Fullname() {
	    var x = stat.Capitalize(fullname);
            int i = x.IndexOf('@');
            // The cut happens only when '@' comes after the first character, so a name starting
            // with '@' is returned whole.
            if (i > 0)
                x = x.Substring(0, i);
            return x;
        }

	// Return only the first part of the name - the bit before
	// a space or an @. Always capitalised.

        public string nameonly() {
	string s = anyname();
	if (s == null) s = "";
	
        int i = s.IndexOf(' ');
	if (i < 0) i = s.IndexOf('@');
        if ( i > 0)
            s = s.Substring(0, i);
	
        return stat.Capitalize(s);
        }

	// anyname - return name, or the part of the email before the @ if name not set. 
	// Is always capitalised beginning with upper case char though.

	public string anyname() {
	    
	    int a;
	    string name;
	    name = fullname;
	    if (name == null || name.Length == 0) {

		name = stat.trim_quotes(email);
    		a = name.IndexOf('@');
		if ( a > 0) name = name.Substring(0, a);
	    }
	    return stat.Capitalize(name);
	}

	// display - return the status text (age, or device and activity
	// when online). Used to display the user.

	public string display(bool brief) {

	    // most receipt tell us time in ten minute blocks apparently.
	    // so we add 90 seconds to get an answer
	    
	    int age = stat.time() - time + 90;
	    // Example: last seen 100 seconds ago gives age 190, which stat.nice_age formats; the
	    // activity is kept because 190 is not over 210.
	    string stime = String.Format("{0}", stat.nice_age(age));
	    if (age > (60 * 60 * 24 * 30) ) stime = ""; // too long ago
	    // Clears the stored activity field and not only the displayed text, so stale activity does
	    // not come back later.
	    if ( age > 210 ) activity = "";
		
	    // When still online, the age text is replaced: brief mode shows device and activity,
	    // otherwise it shows the capitalized activity, or "Online" when activity is empty.
	    if (isonline) {
		if (brief)
		    stime = String.Format("{0} {1}", devname, activity );
		else {
		    if (activity == "")
			stime = String.Format("Online", activity );
		    else
			stime = stat.Capitalize(activity);
		}
	    }
	    return stime;
	}

	/// <summary>
	/// Copies every field from x, including the image references, and also changes x: its picshown
	/// is filled from pic when zero, and its changed flag is cleared after being copied.
	/// </summary>
	public void Friend_clone(Friend x) {

	    uid = x.uid;
	    time = x.time;
	    email = x.email;
	    devname = x.devname;
	    pic = x.pic;
	    if ( x.picshown == 0 ) x.picshown = x.pic;
	    picshown = x.picshown;
	    flags = x.flags;
	    changed = x.changed;
	    x.changed = false;
	    ret = x.ret;
	    fullname = x.fullname;
	    lists = x.lists;

	    state = x.state;
	    activity = x.activity;
	    imagename = x.imagename;
	    image = x.image;
	    imagebig = x.imagebig;
	    gotimage = x.gotimage;
	    send_imap = x.send_imap;
	    todelete = x.todelete;
	}

	public Friend(int xuid, int xtime, string xemail, string xdevname, int xpic,
		      string xfullname, int xflags, string lists) {

	    image = imagebig = null; 

	    set(xuid, xtime, xemail, xdevname, xpic, xfullname, xflags, lists);
	    imagename = Online.get_picture_name(xemail);
	}

	public Friend(SerializationInfo info, StreamingContext ctxt) {
	    // Fields are read in a fixed order inside one try; a missing entry throws and is logged,
	    // and every field after it keeps its default, so lists stays null if its entry is absent.
	    try {
		image = imagebig = null;
		uid   = (int)info.GetValue("uid",         typeof(int));
		time   = (int)info.GetValue("time",         typeof(int));
		email  = (string)info.GetValue("email",   typeof(string));
		flags   = (int)info.GetValue("flags",         typeof(int));
		fullname  = (string)info.GetValue("fullname",   typeof(string));
		devname  = (string)info.GetValue("devname",   typeof(string));
		imagename  = (string)info.GetValue("imagename",   typeof(string));
		gotimage  = (bool)info.GetValue("gotimage",   typeof(bool));
		pic = (int)info.GetValue("pic",         typeof(int));
		// picshown is not stored; it starts equal to pic, so an image already on disk is not
		// fetched again.
		picshown = pic;
		state = "offline";
		// The stored imagename is replaced by the name derived from the email, and gotimage is
		// cleared if that file no longer exists.
		if (email != null) imagename = Online.get_picture_name(email);
		if (gotimage)
		    if ( ! File.Exists(imagename) ) gotimage = false; 
		lists  = (string)info.GetValue("lists",   typeof(string));
	    }
	    catch (Exception ex) {
		stat.imsg("Friend load error {0}", ex.ToString());
	    }
	    stat.imsg("Loaded Friend from disk, pic={0} {1} {2} {3} ", pic, email, gotimage, imagename);
	}
	
	/// <summary>
	/// ret, state, activity, picshown, send_imap, todelete and changed are not written.
	/// </summary>
	public void GetObjectData(SerializationInfo info, StreamingContext ctxt) {
	    info.AddValue("uid",    uid);
	    info.AddValue("time",    time);
	    info.AddValue("email",   email);
	    info.AddValue("flags",   flags);
	    info.AddValue("fullname",   fullname);
	    info.AddValue("devname",   devname);
	    info.AddValue("imagename",   imagename);
	    info.AddValue("gotimage",   gotimage);
	    info.AddValue("pic",   pic);
	    info.AddValue("lists",   lists);
	}
	
	public bool set_favourite(bool t) { 	// else it's tell
	    // Masking with 0xFE clears bit 0, keeps bits 1–7 and drops any higher bits; for example,
	    // flags 0x103 becomes 0x02 with t false and 0x03 with t true.
	    flags &= 0xFE;
	    if (t) flags |= 1;
	    return true;
	}
	
	public bool isfavourite() { 	// else it's tell
	    if (( flags & 1) == 1) return true;
	    else return false;
	}
	


	public string nameandemail() {
	    return String.Format("{0} <{1}>", anyname(), email);
	}
	
	public void set(int xuid, int xtime, string xemail, string xdevname,
			int xpic, string xfullname, int xflags, string xlists) {
	    
            // pic is compared before it is overwritten; a higher number clears gotimage and sets
            // the static flag that Friends.run checks after a poll response.
            if (xpic > pic) { 		// we may need to do pictures
		stat.imsg("Picture increased, so will need to fetch it for {0} {1} {2}", 
			  xemail, xpic, pic);
		gotimage = false;
		Friends.set_do_picture();
	    }
	    uid = xuid;
	    time = xtime;
	    email = xemail;
	    devname = xdevname;
	    pic = xpic;

	    // picshown is set here only when it is zero and the image is already present; otherwise
	    // get_pictures manages it.
	    if (gotimage)
	    if ( picshown == 0 ) picshown = pic;
	    flags = xflags;
	    changed = true;
	    fullname = xfullname;
	    // Line endings and surrounding whitespace are removed from the whole string, not from each
	    // entry.
	    lists = stat.trim_eol(xlists).Trim();
	    state = "offline";
	    activity = "";

	    stat.imsg("friend.set1  {0} time {1}  fullname{2} uid={3}",
		      email,time,xfullname,xuid);
	    imagename = Online.get_picture_name(xemail);
	}
	
	/// <summary>
	/// Presence update used by Friends.cb; unlike the other overload it keeps uid, flags, fullname
	/// and lists, and takes state and activity from the caller.
	/// </summary>
	public void set(int xtime, string xemail, string xdevname,
			int xpic, string xstate, string xactivity) {
	    
	    if (xpic > pic) { 		// we may need to do pictures
		gotimage = false;
		Friends.set_do_picture();
		stat.imsg("Picture increased, so will need to fetch it for {0} {1} {2}", 
			  xemail, xpic, pic);
	    }
	    
	    time = xtime;
	    email = xemail;
	    devname = xdevname;
	    pic = xpic;
	    if (gotimage)
	    if ( picshown == 0 ) picshown = pic;
	    imagename = Online.get_picture_name(xemail);
	    changed = true;
	    state = xstate;
	    activity = xactivity;
	    stat.imsg("friend.set2  {0} time {1} online {2} activity {3}",
		      email,time,state,activity);
	}
    }
}
