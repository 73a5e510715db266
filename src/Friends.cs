/*
 * Keeps the account's contact list, saves it to friends.dat and restores it through a binder that
 * accepts only the list's own types, and drives presence through an Online connection. run is
 * meant to be called repeatedly. It resends the user's state when needed and steps a state machine
 * from login through update, picture fetch and a poll loop, backing off for 30 seconds after a
 * failed poll. Presence and who replies come back through the cb and cbwho callbacks, which update
 * matching Friend entries under lock(all), the same lock the list operations use. set_account must
 * run first because paths and credentials come from the account, and is_do_picture and all_good
 * are static, so every instance shares them.
 */
using Microsoft.Win32;

using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms; 

using System.Drawing;
using System.Linq;

namespace zalrador
{
    [Serializable()]
	class Friends : ISerializable
    {
	public int nextuid;
	/// <summary>
	/// Set by set_do_who; run consumes it to abort polling and log in again.
	/// </summary>
	[NonSerialized] private bool is_do_who;
	/// <summary>
	/// Static so that Friend.set can request a picture pass without holding a Friends reference.
	/// </summary>
	private static bool is_do_picture;
	/// <summary>
	/// Last known health of the connection, updated by run and read through is_all_good.
	/// </summary>
	private static bool all_good;
	
	private Account ac;
	private st rstate;

	/// <summary>
	/// Makes sure the upload-picture prompt in cb appears only once per process.
	/// </summary>
	static bool done_bug_user;

	private int last_activity;

	/// <summary>
	/// Start of the back-off period entered after a failed poll.
	/// </summary>
	private int sleeptime;
	/// <summary>
	/// Time of the last periodic save made in STATE_POLL.
	/// </summary>
	private int save_time;

	public void reset() {
	    // Sends run back to the login step on its next call.
	    rstate = st.STATE_LOGIN;
	}

        private string get_path(string x) {
	    return ac.get_path(x);
	}

	// this saves whole friends list
	public void save() {
	    // The copy refers to the same Friend list rather than a duplicate; its GetObjectData takes
	    // lock(all) while writing.
	    var copy = new Friends();
	    lock(all) {
		copy.all = all;
	    }
	    copy.nextuid = nextuid;
	    // Writing goes to friends.dat_new first, and friends.dat is replaced only after
	    // serialization completes, so an exception while writing leaves friends.dat untouched.
	    string fname = get_path("friends.dat_new");
	    stat.imsg("friends:save {0}", fname);
	    try {
		using (Stream str = File.Open(fname, FileMode.Create)) {
		    BinaryFormatter bin = new BinaryFormatter();
		    bin.Serialize(str, copy);
		}
		File.Delete(get_path("friends.dat"));
		File.Move(fname, get_path("friends.dat"));

	    } catch (Exception ex ) {
		stat.imsg("Save failed {0}", ex.ToString());
	    }
	}

        // Trim off whitespace on the email - it seems some
        // incoming friend commands have spaces trialing on the email 
	// so we trim on disk reading.

        private void repair() {
		foreach (var f in all) {
			f.email = f.email.Trim();
		}
	}

	/// <summary>
	/// On any read or type failure it logs, returns false and keeps the current list; on success it
	/// replaces the list and nextuid and trims every email.
	/// </summary>
	public bool load() {
	    Friends loaded = new Friends();
	    string fname = get_path("friends.dat");
	    stat.imsg("friends:load {0}", fname);
	    try {
		using (Stream str = File.Open(fname, FileMode.Open)) {
		    BinaryFormatter bin = new BinaryFormatter();
		    // The binder rejects any type other than the friends list types, so an unexpected file
		    // throws into the catch below.
		    bin.Binder = new FriendsBinder();
		    loaded = bin.Deserialize(str) as Friends;
		}
		all = loaded.all;
		nextuid = loaded.nextuid;

	    } catch (Exception ex ) {
		stat.imsg("could not read friends.dat {0}", ex.ToString());
		return false;
	    }
	    repair();
	    return true;
	}

        public List<Friend> all = new List<Friend>();
	private int 	last_state = stat.time();
	
	[NonSerialized]	Online on = new Online();

	///////////////////////////////////////////////////

	public Friends(){
	}
	public Friends(SerializationInfo info, StreamingContext ctxt) {
	    
	    // The list from the field initializer exists before this body runs, so lock(all) has an
	    // object; that list is then replaced by the stored one.
	    lock(all) {
		all  = (List<Friend> )info.GetValue("all", typeof(List<Friend>));
	    }
	    nextuid  = (int)info.GetValue("nextuid",   typeof(int));
	}
	
	public void GetObjectData(SerializationInfo info, StreamingContext ctxt) {
	    lock(all) {
		info.AddValue("all",    all);
	    }
	    info.AddValue("nextuid",    nextuid);
	}

	public void set_account(Account xac) {	    
	    ac = xac;

	    on.set_userpass(ac.email, ac.online_code);
	    // Both state strings start as offline, so run sends no state until set_state asks for
	    // something else.
	    cur_state = new_state = "offline";
	}
	
	///////////////////////////////////////////////////

	public bool do_send_image(string fname) {	    
	    return on.send_picture(fname);
	}
	
	/// <summary>
	/// Matching is exact on the normalized email, unlike exists, which ignores case; flags is
	/// zeroed entirely and send_imap is set.
	/// </summary>
	public void unfavourite(string email) {
	    email = stat.email_only(email);
	    stat.imsg("Unfavourite {0}", email);
	    lock(all) {
		foreach (Friend x in all) {
		    stat.imsg("flags {0} {1} {2}", x.flags, x.email, email);
		    if ( email ==  x.email ) {
			x.flags = 0;
			x.send_imap = true;
		    }
		}
	    }
	}
	/// <summary>
	/// Collects the entries first and removes them afterwards, because removing from a list while a
	/// foreach is enumerating it throws.
	/// </summary>
	public	void expunge() { 
	    List<Friend> deletelist = new List<Friend>();
	    lock(all) {
		foreach (Friend f in all) { 
		    if (f.todelete) deletelist.Add(f);
		}
		foreach (Friend f in deletelist) { 
		    all.Remove(f);
		}
	    }
	}
	
	/// <summary>
	/// Only marks matching entries; they stay in the list until expunge removes them.
	/// </summary>
	public	void unfriend(string email) {
	    email = stat.email_only(email);
	    stat.imsg("friends.unfriend {0}", email);

	    lock(all) {
		foreach (Friend x in all) {
		    if ( email ==  x.email ) {
			x.todelete = true;
			x.send_imap = true;
		    }
		}
	    }
	}
	
	/// <summary>
	/// Assigns flags = 1, which replaces any other bits rather than setting bit 0 as
	/// Friend.set_favourite does; matches also counts duplicate entries with the same email.
	/// </summary>
	public void favourite(string email) {
	    int matches = 0;
	    email = stat.email_only(email);
	    stat.imsg("friends.favourite {0}", email);
	    lock(all) {
		foreach (Friend x in all) {
		    if ( email ==  x.email ) {
			x.flags = 1;
			x.send_imap = true;
			stat.imsg("Favourite: found and set {0}", x.email);
			matches++;
		    }
		}
	    }
	    stat.imsg("favourite {0} found {1} matches", email, matches);
	}

	/// <summary>
	/// Case-insensitive comparison; lock is re-entrant in C#, so set_contacts can call this while
	/// already holding lock(all).
	/// </summary>
	public bool exists(string email)
	{
	    lock(all) {
		foreach (Friend f in all) { 
		    if ( f.email.Equals(email, StringComparison.OrdinalIgnoreCase ) ) {
			return true;
	    }
		}
	    }
	    return false;
	}

	public List<Friend> clone()
	{

	    return clonelist();
	}

	/// <summary>
	/// A shallow copy: a new list holding the same Friend objects, so callers can iterate without
	/// the lock while changes to entries still reach the shared list.
	/// </summary>
	public List<Friend> clonelist()
	{
	    List<Friend> copy = new List<Friend>();
	    lock(all) {
		foreach (Friend x in all) {
		    copy.Add(x);
		}
	    }
	    return copy;
	}

	///////////////////////////////////////////////////

	public bool add(Friend f)
	    {
		// Duplicates are matched by exact email: the existing entry takes the new fullname, flags
		// and send_imap and false is returned, while a new email is appended and true is returned;
		// a shorter incoming name is logged before it replaces the old one.
		lock(all) {
		    foreach (Friend x in all) {
			if ( f.email == x.email ) {
			    {
				if ( x.fullname.Length > f.fullname.Length ) {
				    stat.imsg("was {0} now {1} ", 
					      x.fullname, f.fullname);
				}
				x.fullname = f.fullname;
				x.flags = f.flags;
				x.send_imap = f.send_imap;
			    }
			    return false;
			}
		    }
		    all.Add(f);
		    return true;
		}
	    }

        ///////////////////////////////////////////////////

	public void set_do_who(){
	    is_do_who = true;
	}

	public static void set_do_picture(){
	    is_do_picture = true;
	}

	public void set_contacts(List<Friend> xcontacts) { // yes, clear then add
	    // After Clear, a null input leaves the list empty; entries whose email is already present,
	    // ignoring case, are skipped, so the first occurrence wins.
	    lock(all) {
		all.Clear();
		if (xcontacts == null) return;
		foreach (Friend x in xcontacts) { 
		    if ( !exists(x.email)) all.Add(x);
		}
	    }
	}

 	///////////////////////////////////////////////////

	// 360 seconds = 6 minutes server thinks you are on
	// so we refresh our online at 240 = 4 minutes if needed
	private string cur_state;


	private string new_state;
	/// <summary>
	/// Only records the wanted state; run sends it and then updates cur_state.
	/// </summary>
	public void set_state(string x) {
	    if (x != new_state )
		    stat.imsg("set_state: changed {0} to {1} ", new_state, x);
	    new_state = x;
	}

	/// Send an activity (is looking for, called etc)
	
	public void set_activity(string x, string xto, string mid) {
	    // A null recipient is ignored, so nothing is sent and last_activity stays unchanged.
	    if (xto == null ) {
		return;
	    }

	    xto = stat.email_only(xto);

	    last_activity = stat.time();
	    on.send_activity(x, xto, mid);
	    
	    stat.imsg("state: Set activity to {0} {1} {2}", x, xto, mid);
	}

	/// Send a request for a friend of some kind

	public void ask_friend(string xto) {
	    if (xto == null ) {
		return;
	    }

	    xto = stat.email_only(xto);
	    on.ask_friend(xto);
	}

	// inline main routine to return status

	public static bool is_all_good() {
	    return all_good;
	}
	public void run() {

	    // After 240 seconds since the last send, an online cur_state becomes "none", so the
	    // comparison below differs and online is sent again; for example, a state sent at 1000 is
	    // resent by a run at 1241.
	    int since_state = stat.time() - last_state;
	    if (since_state > 240 ) 
		if ( cur_state == "online" ) cur_state = "none"; // send state again

	    if ( new_state != cur_state ) {
		stat.imsg("state:== run state changed to {0}",new_state);
		last_state = stat.time();
		// all_good follows the result of each state send.
		if ( on.send_state(new_state) ) all_good = true; else all_good = false;
		cur_state = new_state;
	    }

	    switch(rstate) {
	    case st.STATE_LOGIN:
		stat.imsg("friends_run:== state_login");
		// rstate moves to STATE_UPDATE even when login fails; all_good is raised on success but
		// not lowered on failure.
		if (do_login() ) all_good = true;
		rstate = st.STATE_UPDATE;
		break;
		    
	   case st.STATE_UPDATE:
		stat.imsg("friends_run:== state_update");
		on.get_updates();

		Background.update_gui = true;
		rstate = st.STATE_PICTURES;
		// The list is saved after every update pass and every picture pass.
		save();
		break;

	   case st.STATE_PICTURES:
		stat.imsg("friends_run:== state_pictures");
		
		get_pictures();
		rstate = st.STATE_POLL;
		save();
		break;

	   case st.STATE_POLL:
		stat.imsg("friends_run:== state_poll");
		// While polling, the list is saved at most once every 300 seconds.
		if ( (stat.time() - save_time) > 300 ) {
			save();
			save_time = stat.time();
		}

		if ( ! on.send_poll() ) all_good = false;

		rstate = st.STATE_POLL_RESPONSE;

		// A pending who request aborts the poll just sent and restarts from login.
		if (is_do_who) {
		    is_do_who = false; 
		    on.abort_poll();
		    rstate = st.STATE_LOGIN;
		}
		    
		break;

	    case st.STATE_POLL_RESPONSE:
		bool is_success;
		string reason;
		// When get_poll returns false, rstate stays at STATE_POLL_RESPONSE, so the next run checks
		// again.
		if ( on.get_poll(out is_success, out reason) ) {
		    if ( ! is_success ) {
			rstate = st.STATE_SLEEP;
			all_good = false;
			stat.imsg("Poll failed: {0}", reason);
			// A failure mentioning an existing session skips the back-off and goes straight to
			// fetching updates.
			if (reason.Contains("session already"))
			    rstate = st.STATE_UPDATE;
		    }
		    else {
			all_good = true;
			rstate = st.STATE_POLL;
		    }
		}

		if (is_do_who) {
		    is_do_who = false;
		    rstate = st.STATE_LOGIN;
		}
		    
		// Checked after the who flag, so if both are pending the picture pass wins and the who
		// request is dropped.
		if (is_do_picture) {
		    is_do_picture = false;
		    rstate = st.STATE_PICTURES;
		}
		    
		break;

	    case st.STATE_SLEEP:
		all_good = false;
		sleeptime = stat.time();
		rstate = st.STATE_SLEEPING;
		break;

	    case st.STATE_SLEEPING:
		// Waits more than 30 seconds after STATE_SLEEP before polling again.
		if ( (stat.time() - sleeptime) > 30 ) rstate = st.STATE_POLL;
		break;

	    // Nothing in run leaves this state; only reset or do_login changes rstate.
	    case st.STATE_OFFLINE:
		stat.imsg("friends_run:== state_offline");
		break;
	    }
    }
	
	///////////////////////////////////////////////////
	
	// standard connection settings - all connection info is centralised here

	public static void setup_online(Online x, Account ac) {

	    // Shared setup for Online connections: credentials, device name, client and server come
	    // from one place, with the server address read from the application settings.
	    x.set_userpass(ac.email, ac.online_code);
	    x.set_devname("PC");
	    x.set_client("YesPC 1.0");
	    x.set_server(Properties.Settings.Default.presence_server);
	}

	public bool do_login() {

	    setup_online(on, ac);
	    on.set_callback(cb);

	    // Sends a snapshot of the list with ac.tell and returns false if that fails; otherwise it
	    // sends the who request with cbwho as the reply handler.
	    if ( ! on.send_friends(clone(),ac.tell) ) {
		return false;
	    }
	    on.who_friends(clone(), cbwho);
	    Background.update_gui = true;

	    rstate = st.STATE_UPDATE;
	    return true;
	}
	
	private void cbwho(string email, string ret, string pic) {

	    Friend x = null;
	    stat.imsg("cbwho: called with email {0} and ret {1} {2}", 
		      email, ret, pic);
	    lock(all) {
		// Exact email match; the entry's ret and pic are overwritten, with pic parsed by
		// stat.atoi.
		x = all.Find(f => { if (f.email == email) return true; else return false; } );
		if (x != null) {
		    x.ret = ret;
		    x.pic = stat.atoi(pic);   
		    stat.imsg("cbwho ADjusting user e={0} r={1} fnd.ret {2} pic is now set {3} ", 
			      email, ret, x.ret, pic);
		}
	    }
	    // The question is asked outside the lock, so the list stays free while it is open.
	    if (x == null) {
		stat.imsg("Friend not found I guess {0}",email);

		// An unknown sender with ret "ask" is prompted for once per email, tracked through
		// Background.request_is_done and request_done, and is added as a favourite contact on Yes.
		if ( ret == "ask" ) {
		    if (! Background.request_is_done(email) ) {		
			Background.request_done(email);

			if( MessageBox.Show("Favourte request from " + email, 
					    "Add favourite " + email, 
					    MessageBoxButtons.YesNo,
					    MessageBoxIcon.Question) == 
			    DialogResult.Yes ) {
			    stat.imsg("Adding friend");
			    Background.add_contact(email, true);
			}
		    }
		}
	    }
	}
	
	private void cb(int time, string email, string devname, int pic, 
			string state, string activity, string mid) {

	    Friend x = null;
            stat.imsg("Got online information time={0} email={1} devname={2} pic={3} offset={4} act={5} mid={6}",
		      time,email,devname,pic, on.offset(), activity, mid);

	    // The user's own entry with picture number 0 triggers a one-time prompt to upload a
	    // picture.
	    if ( email == Background.ac.primary().email) {
	    	if (pic == 0) {
	    		if (! done_bug_user) {
	    			done_bug_user = true;
	    			MessageBox.Show("Please use Setup/Settings/Upload Image to upload a picture of yourself - thanks :-)");
	    		}
	    	}
	    }
	    // Any non-empty activity is recorded as an event, even for emails that are not in the
	    // list.
	    if (activity != "" ) Background.add_event(email, activity, mid);

	    lock(all) {
		x = all.Find(f => { if (f.email == email) return true; else return false; } );
		if (x != null) {
		    // A known friend gets the presence overload of Friend.set, which may raise the picture
		    // flag.
		    x.set(time, email, devname, pic, state, activity);
		    Background.set_changed();
		}
		else {
		    stat.imsg("Friend not found I guess {0}",email);
		}
	    }
	}

	private void get_pictures() { 

	    // Works on a shallow copy, so changes to gotimage and picshown land on the shared Friend
	    // objects without holding the lock during downloads.
	    List<Friend> xfriends = clonelist();
	    bool dowork = false;
	    int nwork = 0;

	    stat.imsg("get_pictures called");

	    foreach (Friend f in xfriends) {
		// First pass: a positive pic that differs from picshown clears gotimage, and every entry
		// without an image is counted, including entries with pic 0 that the second pass skips.
		// For example, pic 4 with picshown 3 counts as work, but pic 3 with picshown 3 and
		// gotimage true does not.
		if (f.pic > 0)
		    if (f.picshown != f.pic )	
			f.gotimage = false;
		if (! f.gotimage) {
		    dowork = true;
		    nwork++;
		}
	    }

	    stat.imsg("get_pictures called {0}",nwork);

	    int ngot = 0;
	    if (dowork) {
		foreach (Friend f in xfriends) {
		    if (f.pic > 0)
			if (!f.gotimage) {
			    // Only a successful download sets gotimage; a failure leaves it false, so that
			    // friend is tried again on the next picture pass.
			    if ( on.get_picture(f.email) ) {
				f.gotimage = true;
				f.picshown--; // so we get it again if need be
				ngot++;
			    }
			}
		}
	    }
	    
	    stat.imsg("get_pictures called {0} - finished ngot={1}", nwork, ngot);

	    Background.update_gui = true;
	}
    }

    // only the friends list types may be read back from disk
    sealed class FriendsBinder : SerializationBinder
    {
	/// <summary>
	/// Resolves the name read from the stream and returns it only if it is Friends, Friend,
	/// List&lt;Friend&gt; or Friend[]; anything else, including a name that resolves to no type,
	/// throws SerializationException.
	/// </summary>
	public override Type BindToType(string assemblyName, string typeName) {
	    Type t = Type.GetType(typeName + ", " + assemblyName);
	    if (t == typeof(Friends) || t == typeof(Friend) ||
		t == typeof(List<Friend>) || t == typeof(Friend[]))
		return t;
	    throw new SerializationException("Unexpected type in friends.dat: " + typeName);
	}
    }
}
