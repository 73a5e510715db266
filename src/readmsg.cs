using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Net.Security;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Drawing;
using mshtml;

namespace zalrador
{
	public partial class readmsg : Form
	{
		/// <summary>
		/// Decoded MIME form of the message on display; null while the blank page is shown.
		/// set_body replaces it after calling cleanup on the previous one, and the reply, favourite
		/// and activity code read it.
		/// </summary>
		Mime m = null;
		/// <summary>
		/// Set by readmsg_FormClosing; reset_list checks it and does nothing once the form has
		/// closed.
		/// </summary>
		bool isclosed = false;
		public string get_from()
		{
			return m.from;
		}
		public int get_remind_time()
		{
			return remind_time;
		}
		public int get_repeat_time()
		{
			return repeat_time;
		}
		/// <summary>
		/// Shared by all reader windows; set_blank increments it at most three times, when an empty
		/// Inbox is shown more than 90 time units after startup.
		/// </summary>
		static int done_today = 0;
		/// <summary>
		/// Action that do_ok carries out next; each button or key handler sets it just before
		/// calling do_ok.
		/// </summary>
		public myaction todo = myaction.None;
		public enum myaction
		{
			Done,
			Seen,
			Remind,
			Isspam,
			Delete,
			None
		};
		enum BK
		{
			get_some,
			get_bodies
		};
		public void myclick(object sender, EventArgs e)
		{
			stat.imsg("myclick");
			click_time = stat.time();
		}
		/// <summary>
		/// Raw Header last passed to set_msg; find_next uses its uid to locate the current position
		/// in the index, and reply and redirect pass it to the compose window.
		/// </summary>
		Header msg;
		bool docbusy = false;
		/// <summary>
		/// Time at which timer_Tick should close the HTML document; zero means nothing is pending.
		/// set_html sets it to the current time, web_FileDownload to three time units later.
		/// </summary>
		int needclose = 0;
		/// <summary>
		/// Path of a message loaded from disk by readmsg_init_file; when set, raw_message reads
		/// this file instead of fetching the body from the mailbox.
		/// </summary>
		string saved_file = null;
		/// <summary>
		/// Shared counter that gives each message opened from a file a distinct uid, which set_body
		/// uses to choose the attachment directory.
		/// </summary>
		static int fakeuid;
		/// <summary>
		/// Time of the last click inside the HTML document, recorded by myclick; web_Navigating
		/// sends an http or https navigation to the external browser if it starts within three time
		/// units of this.
		/// </summary>
		int click_time = 0;
		bool abort_download = false;
		delegate void Sorter(ref int[] num);
		bool sent_reading = false;
		BK bkmode = BK.get_some;
		/// <summary>
		/// Static, so a folder edit made from any reader window makes every window's timer rebuild
		/// its folder menus on its next tick.
		/// </summary>
		static bool need_init = false;
		int savewidth = 0;
		/// <summary>
		/// Entry last passed to open_message_noselect, kept even while its body is still
		/// downloading; select_uid compares against it to avoid reopening the message already on
		/// show.
		/// </summary>
		Mentry showing_me = null;
		/// <summary>
		/// List items queued by add_msg and inserted in a single AddRange by add_flush.
		/// </summary>
		List<ListViewItem> add_ary = new List<ListViewItem>();
		/// <summary>
		/// Folder whose favourites were last loaded into the search combo; setting it to null
		/// forces reset_search_combo to refill the combo on its next call.
		/// </summary>
		Mbox search_folder = null;
		bool is_vip = false;
		int opened_time;
		ListViewColumnSorter lvwColumnSorter;
		string progress_body = null;
		Font boldfont;
		int last_hide;
		public Mbox formmb = null;
		/// <summary>
		/// Entry whose body is wanted now; it is cleared at the start of each open and compared by
		/// the download callbacks, so a body arriving for an earlier selection is dropped.
		/// </summary>
		Mentry mentry = null;
		public bool popup = false;
		/// <summary>
		/// Pending and finished body downloads; open_message_noselect removes one finished entry
		/// per call and refuses to start a second download for the same message.
		/// </summary>
		List<Getbody> gblist = new List<Getbody>();
		bool keyisup = true;
		bool do_an_update = false;
		/// <summary>
		/// Target chosen by find_next and consumed by open_next, which clears it after opening.
		/// </summary>
		AMessage find_next_msg = null;
		string current_html = "";
		string search_last = "";
		int depth = 0;
		int number_to_get = 0;
		string[] tips = new string[] 
		{
			"Never send an email until you have calmed down",
			"The Next/Vip button will find the next message from a friend",
			"Always try and keep your inbox empty, place everything in done, or use the reminder button."
		};
		static Font unbold_font;
		static Font bold_font;
		int tipi = 0;
		Header fetched_body = null;
		/// <summary>
		/// Abort flag handed to get_bodies; start_update raises it when a new update is requested
		/// while the worker is still busy.
		/// </summary>
		Abort g_abort = new Abort();
		mainform owner;
		bool isfulltext = false;
		bool need_update = false;
		bool issent = false;
		bool getting_body = false;
		Progobj progress = new Progobj();
		/// <summary>
		/// Status text appended to the window title by timer_Tick.
		/// </summary>
		string textadd = "";
		int remind_time;
		int repeat_time;
		public bool can_close = false;
		/// <summary>
		/// Snapshot of formmb.modified; timer_Tick refreshes the index whenever the folder's
		/// counter has moved away from this value.
		/// </summary>
		int modified;
		private Button reply;
		private Button done;
		private Button remind;
		private ListBox times;
		private WebBrowser web;
		private RichTextBox body;
		private System.ComponentModel.BackgroundWorker bg;
		private SplitContainer split;
		private ListView list;
		private Timer timer;
		private ContextMenuStrip rmenu;
		private ToolStripMenuItem rdelete;
		private ToolStripMenuItem moveto;
		private System.ComponentModel.BackgroundWorker bgbody;
		private ToolStripMenuItem refreshToolStripMenuItem;
		private Label subject;
		private Label label1;
		private Button TogIndex;
		private ToolStripMenuItem fileToolStripMenuItem;
		private ToolStripMenuItem attachmentsToolStripMenuItem;
		private Button next;
		private PictureBox face;
		private Label onstatus;
		private ToolStripMenuItem copySelectedTextToolStripMenuItem;
		private Button searchbtn;
		private Button searchall;
		private ComboBox search;
		private System.ComponentModel.BackgroundWorker bg2;
		private Button isspam;
		private ToolStripMenuItem raw_message;
		private MenuStrip menu;
		private ToolStripMenuItem composeNewEmailToolStripMenuItem;
		private ToolStripMenuItem menu_redirect;
		private Button all;
		private ToolStripMenuItem rnotspam;
		private Label label2;
		private Label from;
		private Label label4;
		private Label to;
		private ToolStripMenuItem rreply;
		private Button addfriend;
		private System.ComponentModel.BackgroundWorker bg4;
		private ContextMenuStrip fmenu;
		private ToolStripMenuItem ffavourite;
		private ToolStripMenuItem unfavourite;
		private ToolStripMenuItem toolStripMenuItem1;
		private Button attached;
		private ContextMenuStrip cmenu;
		private Timer timerslow;
		private Button More;
		private ToolStripMenuItem copyto;
		private Button but_delete;
		private Button getmore;
		private ToolStripMenuItem open_in_browser;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem train_as_spam;
		private ToolStripSeparator toolStripSeparator3;
		private ContextMenuStrip moremenu;
		private ToolStripMenuItem messagesToolStripMenuItem;
		private ToolStripMenuItem messagesToolStripMenuItem1;
		private ToolStripMenuItem messagesToolStripMenuItem2;
		private TextBox hover;
		private ToolStripMenuItem NewMessage;
		private ToolStripMenuItem enableWebControlMenuToolStripMenuItem;
		private Label date;
		private Label label3;
		/// <summary>
		/// Restores the saved window size, position and splitter distance only when the saved width
		/// exceeds 200 pixels, so an unset or tiny saved size keeps the designer layout; a saved
		/// 900 by 500 at (50, 40) with panel 303 is applied as it stands. It then loads the folder
		/// with no entry selected and navigates to about:blank so the browser control has a
		/// document for the later doc.write calls in set_html.
		/// </summary>
		public readmsg(Mbox xmb)
		{
			InitializeComponent();
			attached.Visible = false;
			Size size = new System.Drawing.Size(Ini.read_size.Width, Ini.read_size.Height);
			Point at = new Point(Ini.read_location.X, Ini.read_location.Y);
			int dist = Ini.read_panel;
			distance = dist;
			stat.imsg("readmsg: distance: init: {0}", dist);
			lvwColumnSorter = new ListViewColumnSorter();
			lvwColumnSorter.SortColumn = 0;
			lvwColumnSorter.Order = SortOrder.Ascending;
			// The custom comparer sorts the list; column 0 ascending is the starting order that
			// list_ColumnClick later flips.
			list.ListViewItemSorter = lvwColumnSorter;
			boldfont = stat.bold(list.Font);
			stat.imsg("INitial size {0} {1}", size.Width, size.Height);
			if (size.Width > 200)
			{
				Size = size;
				Location = at;
				split.SplitterDistance = distance = dist;
				stat.imsg("readmsg: distance: initset: {0}", dist);
				stat.imsg("size_save: init distance {0}", split.SplitterDistance);
			}
			readmsg_init_noshow(xmb, null, null);
			stat.disable_navigation_sound();
			web.Navigate("about:blank");
			check_visible();
		}
		/// <summary>
		/// Moves the window to (10, 10) when its saved top-left corner lies on none of the
		/// connected screens, so the form never opens out of reach.
		/// </summary>
		public void check_visible()
		{
			if(!Background.ThisPointIsOnOneOfTheConnectedScreens(this.Location))
			{
				Location = new Point(10, 10);
			}
		}
		/// <summary>
		/// A null entry means a folder is being opened rather than a message, so do_an_update is
		/// raised for the duration: set_blank then shows the checking-for-messages page and a
		/// server update starts. The flag is cleared before Show so later blank pages use the
		/// normal wording.
		/// </summary>
		public void readmsg_init(Mbox xmb, Mentry xme, mainform xowner)
		{
			if (xme == null)
				do_an_update = true;
			readmsg_init_noshow(xmb, xme, xowner);
			if (do_an_update)
				start_update();
			do_an_update = false;
			Show();
		}
		/// <summary>
		/// Shows a message read from a file outside any mailbox. The fake uid keeps its attachment
		/// directory apart from other opened files, and saved_file lets raw_message show this
		/// file's text.
		/// </summary>
		public void readmsg_init_file(string fname)
		{
			Header x = Mbox.read_file(fname);
			stat.imsg("readmsg: init_file {0}", fname);
			x.uid = fakeuid++;
			set_msg(x);
			saved_file = fname;
			Show();
		}
		/// <summary>
		/// Rebinds the form to a mailbox and an optional entry without showing it. Switching to a
		/// different mailbox first drops the hidden entries and the search text, since both belong
		/// to the old folder. formmb must be non-null, because its folder name and modified counter
		/// are read without checks. Order matters: the static fonts are set before the menus are
		/// built (set_button reads them), the modified snapshot is taken before reset_list, and
		/// reset_list runs before select_uid, which looks the entry up among the list items.
		/// </summary>
		public void readmsg_init_noshow(Mbox xmb, Mentry xme, mainform xowner)
		{
			if (formmb != xmb)
			{
				hide_list.Clear();
				search.Text = "";
			}
			if (xme != null)
				stat.imsg("readmsg_init: {0} {1} {2}", xme.uid, xme.mb.foldername, xmb.foldername);
			else
				stat.imsg("readmsg_init: with xme NULL");
			formmb = xmb;
			search.Text = "";
			mentry = xme;
			owner = xowner;
			if (formmb != null)
			{
				if(formmb.foldername == "Sent")
					issent = true;
				stat.imsg("readmsg: foldername {0} issent {1}", formmb.foldername, issent);
			}
			unbold_font = stat.unbold(menu.Font);
			bold_font = stat.bold(menu.Font);
			init_index();
			init_folder_menu(menu.Items, new EventHandler(open_new_folder), false, Background.primary, formmb.foldername);
			move_buttons();
			SetStyle(ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
			issent = false;
			modified = formmb.modified;
			reset_list();
			body.Visible = true;
			web.Visible = false;
			init_folders();
			// Popup windows start with the index collapsed; show_index(false) collapses it.
			if (popup)
				show_index(false);
			stat.imsg("SELECT_UID now");
			select_uid(mentry);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

		}
		/// <summary>
		/// Abort callback required by the thumbnail delegate type; returning false means a
		/// thumbnail is never aborted.
		/// </summary>
		public bool ThumbnailCallback()
		{
			return false;
		}
		/// <summary>
		/// Checks only the form's direct children, here the split container and the menu strip;
		/// Focused is false for a parent when focus is held by a nested control.
		/// </summary>
		public bool has_focus()
		{
			foreach (Control c in this.Controls)
			{
				if (c.Focused)
					return true;
			}
			return false;
		}
		/// <summary>
		/// Delete in the browser files the message as Done and Ctrl+C copies the current selection;
		/// the browser's own shortcuts are disabled in the designer, so these keys are handled
		/// here.
		/// </summary>
		private void web_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			stat.imsg("preview keydown {0}", keyisup);
			keyisup = !keyisup;
			if (e.KeyCode == Keys.Delete)
			{
				stat.imsg("web:previewkeydown Delete key yay {0}", keyisup);
				todo = readmsg.myaction.Done;
				do_ok();
			}
			if (e.Control && e.KeyCode == Keys.C)
			{
				copySelectedTextToolStripMenuItem_Click(sender, e);
			}
		}
		/// <summary>
		/// Null input is ignored; a header object without raw text is remembered in msg but nothing
		/// is drawn, so the previous display stays.
		/// </summary>
		public void set_msg(Header m)
		{
			if (m == null)
				return;
			msg = m;
			if (m.header == null)
				return;
			set_body(m.header, m.uid);
		}
		/// <summary>
		/// Hides the favourite button for senders already in the friends list and shows it labelled
		/// +Favourite otherwise; timer_Tick calls this on every tick so the button follows changes
		/// made elsewhere.
		/// </summary>
		void update_face_button()
		{
			Friend f;
			if (m == null)
				return;
			if (m.from == null)
				return;
			f = Background.find_friend(stat.email_only(m.from));
			if (f != null)
			{
				addfriend.Text = "Unfriend";
				addfriend.Visible = false;
			}
			else
			{
				addfriend.Text = "+Favourite";
				addfriend.Visible = true;
			}
		}
		/// <summary>
		/// Loads an image file and scales it to the 66 by 66 face box; any read or decode failure
		/// is logged and leaves the current picture in place.
		/// </summary>
		private void load_image(string fname)
		{
			stat.imsg("Loading image {0}", fname);

			try
			{
				System.Drawing.Image.GetThumbnailImageAbort a;
				Image mypic;
				a = new System.Drawing.Image.GetThumbnailImageAbort(ThumbnailCallback);
				mypic = Image.FromFile(fname);
				mypic = stat.image_resize_pixels(mypic, 66, 66);
				face.Image = mypic;
			}
			catch (Exception e)
			{
				stat.imsg("Could not read image file {0} {1}", fname, e.ToString());
			}

		}
		/// <summary>
		/// Picture lookup for senders who are not friends. A picture already stored under
		/// Online.get_picture_name is shown directly. Otherwise a marker file from
		/// get_picture_noface records that a download was tried: if it is absent it is created and
		/// bg4 starts fetching, so each address is fetched at most once, and the placeholder image
		/// is shown meanwhile. When bg4 is busy no marker is written, so a later call can try
		/// again.
		/// </summary>
		private void update_face_nonfriend()
		{

			stat.imsg("Update face for non friend");
			face.Image = null;
			if (m == null)
				return;
			if (m.from == null)
				return;
			string e;
			e = stat.email_only(m.from);
			stat.imsg("Update face for non friend e={0}", e);
			string fname2 = Online.get_picture_name(e);
			if (fname2 == null)
				return;

			if (System.IO.File.Exists(fname2))
			{
				stat.imsg("nonfriend: face already have it");
				load_image(fname2);
			}
			else
			{
				if (face.Image != null)
					return;
				string noface_fname = Online.get_picture_noface(e);

				if (!System.IO.File.Exists(noface_fname))
				{
					stat.imsg("nonfriend: trying to get their picture.");
					if (!bg4.IsBusy)
					{
						File.Create(noface_fname).Close();
						bg4.RunWorkerAsync(e);
					}
				}
				load_image(stat.appcommon("masked_man.png"));
			}
		}
		/// <summary>
		/// Friends get their stored large image scaled to 66 by 66 with rounded corners and their
		/// status text in onstatus; everyone else goes through update_face_nonfriend. set_body
		/// reads onstatus right after this call to build the From label.
		/// </summary>
		private void update_face()
		{
			stat.imsg("update_face()");
			update_face_button();
			if (m == null)
				return;
			if (m.from == null)
				return;
			Friend f;
			string e;
			e = stat.email_only(m.from);
			stat.imsg("update_face() email={0}", e);
			f = Background.find_friend(stat.email_only(m.from));
			stat.imsg("update_face() email={0}, find_Friend done", e);

			if (f == null)
			{
				update_face_nonfriend();
			}
			else
			{
				try
				{
					if (f != null)
						if (f.imagename != null)
							if (f.imagename.Length > 0)
							{
								System.Drawing.Image.GetThumbnailImageAbort a;
								Image mypic;
								a = new System.Drawing.Image.GetThumbnailImageAbort(ThumbnailCallback);
								mypic = stat.image_resize_pixels(f.imagebig, 66, 66);
								mypic = stat.RoundCorners(mypic, 10, this.BackColor);
								face.Image = mypic;
							}
				}

				catch (Exception e1)
				{
					stat.imsg("getthumb: {0}", e1.ToString());
				}
				if (f != null)
				{
					onstatus.Text = f.display(false);
				}
				else
					onstatus.Text = "";
				stat.imsg("update_face() email={0} finished", e);
			}
		}
		private void readmsg_Load(object sender, EventArgs e)
		{


		}
		/// <summary>
		/// Renders a raw message. Null text shows the blank page. Otherwise the previous Mime is
		/// cleaned up and a new one decodes into the mailbox's attach/&lt;uid&gt; directory, so
		/// attachment paths in the menu point into that folder. HTML goes to the browser and
		/// everything else to the rich text box; one menu entry per attachment is then built with
		/// Open and Explore items, plus OpenEmail for rfc822 parts.
		/// </summary>
		private void set_body(string x,int uid)
		{
			attached.Visible = false;
			if (web == null) return;
			this.sent_reading = false;
			if (x == null)
			{
				set_blank();
			}
			else
			{
				if (m != null) m.cleanup();
				m = new Mime(true);
				stat.imsg("set_body starting {0} UID={1}", x.Length, uid);
				// Without a mailbox there is no attachment path, so the new Mime stays undecoded
				// and nothing is drawn.
				if (formmb == null) 
					return;
				m.setpath(formmb.get_path(String.Format("attach/{0}", uid)));
				stat.imsg("set_body decode");
				m.decode(x);
				// When the decoder found flowed text and there is no HTML part, an HTML part is
				// built from the text so the browser view is used.
				if (m.wasflowed)
				{
					stat.imsg ("This messge did have a flowed bit, so building html part");
					if(m.html == null || m.html.Length == 0)
					{
						m.html = new StringBuilder(stat.quoted_html(m.text.ToString(), true));
					}
				}

				stat.imsg("set_body decode-done");
				// Only viewing an unseen message reports Reading; sent_reading then makes do_ok
				// and FormClosing report Done for the same message.
				if(m != null)
				if(mentry != null)
				if(!mentry.flags_seen)
				{
					Background.set_activity("Reading",m.from,m.mid);
					sent_reading = true;
				}
				subject.Text = String.Format("{0}", m.subject);
				date.Text = m.get_header("Date");
				if(mentry != null)
				if(mentry.is_reminder)
					subject.Text = String.Format("REMINDER: {0}", m.subject);
				to.Text = String.Format("{0}", m.to);
				face.Image = null;
				update_face();
				from.Text = String.Format("{0} ({1})", m.from, onstatus.Text);
				// Keeps the favourite button flush with the right edge of the header panel at its
				// current width.
				addfriend.Location = new Point(split.Panel2.Width - addfriend.Width, addfriend.Location.Y);
				addfriend.Text = "+Favourite";
				stat.imsg("set_body, do we have html ? {0}", m.html != null);
				stat.imsg("set_body, do we have text ? {0}", m.text != null);
				if (m.html != null)
				{
					stat.imsg("html length {0}", m.html.Length);
				}
				if (m.html != null && m.html.Length > 0)
				{
					web.BringToFront();
					stat.imsg("set_body, yes some html {0}", m.html.Length);
					body.Visible = false;
					web.Visible = true;
					set_html(m.html.ToString());
				}
				else
				{
					body.BringToFront();
					web.Visible = false;
					// The hidden browser gets a fresh empty document so the previous message's
					// HTML does not linger behind the text view.
					if (web != null)
						if (web.Document != null)
					web.Document.OpenNew(true);
					stat.imsg("set_body is text we think {0}", m.text.Length);
					set_bodytext(m.text.ToString());
					body.Visible = true;
				}
				attached.Visible = false;
				cmenu.Items.Clear();
				// Each item is labelled with the file's simple name and its MIME type in brackets
				// and carries the full path as its name and in the Tag of its sub-items, which the
				// click handlers read.
				for (int i = 0; i < m.attachments.Count(); i++)
				{
					Attachment a = m.attachments.get(i);
					ToolStripMenuItem item = new ToolStripMenuItem(
						stat.get_simple_name(a.path) + " [" + a.type + "]", 
						null, 
						null, a.path);
					if (a.type.Contains("rfc822"))
					{
						ToolStripMenuItem subitem2 = new ToolStripMenuItem(
							"OpenEmail",
							null,
							null,
							"OpenEmail");
						subitem2.Tag = a.path;
						subitem2.Click += new EventHandler(openemail_Click);
						item.DropDownItems.Add(subitem2);
					}
					ToolStripMenuItem subitem = new ToolStripMenuItem(
						"Open",
						null,
						null,
						"Open");
					ToolStripMenuItem subitem1 = new ToolStripMenuItem(
						"Explore",
						null,
						null,
						"Explore");
					subitem.Click += new EventHandler(open_Click);
					subitem1.Click += new EventHandler(explore_Click);
					subitem.Tag = a.path;
					subitem1.Tag = a.path;
					item.DropDownItems.Add(subitem);
					item.DropDownItems.Add(subitem1);
					cmenu.Items.Add(item);
					attached.Visible = true;
				}
				// The button stays hidden when there are no attachments; with three it reads 3
				// Attached.
				attached.Text = String.Format("{0} Attached", m.attachments.Count());
				stat.imsg("set_body finished");
			}

		}
		/// <summary>
		/// Writes HTML straight into the browser's current document through the MSHTML interface
		/// rather than navigating. The document is cleared and closed first; the text is passed
		/// through stat.defang, kept in current_html for open_in_browser, and followed by a closing
		/// html tag. docbusy keeps timer_Tick from closing the document mid-write, and needclose
		/// asks the timer to close it on its next tick. Any failure, such as the browser having no
		/// document, is logged and the page is left as it was.
		/// </summary>
		private void set_html(string x)
		{
			try
			{
				stat.imsg("Using doc.write to send html to the page {0}", x.Length);
                mshtml.IHTMLDocument2 doc2 = web.Document.DomDocument as IHTMLDocument2;
				doc2.clear();
				doc2.close();
				string defanged;
				defanged = stat.defang(x);
				docbusy = true;
				doc2.write(defanged);
				current_html = defanged;
				doc2.write("</html>");
				docbusy = false;
				needclose = stat.time() + 0;
			}
			catch
			{
				stat.imsg("doc.write failed");
			}
			
		}
		/// <summary>
		/// The item's Tag holds the path of the attached message file, which Background.open_email
		/// opens within this mailbox.
		/// </summary>
		private void openemail_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem myitem = (ToolStripMenuItem)sender;
			if (myitem.Text == null)
				return;
			string mytext = myitem.Text.ToString();
			string path = (string)myitem.Tag;
			stat.imsg("Menu item clicked was {0} tag is {1}", mytext, path);
			Background.open_email(formmb, path);
		}
		/// <summary>
		/// Starts the attachment with the program the shell associates with its file type; failures
		/// are only logged.
		/// </summary>
		private void open_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem myitem = (ToolStripMenuItem)sender;
			if (myitem.Text == null)
				return;
			string mytext = myitem.Text.ToString();
			string path = (string)myitem.Tag;
			stat.imsg("Menu item clicked was {0} tag is {1}", mytext, path);
			try
			{
				Process.Start(path);
			}
			catch (Exception q)
			{
				stat.imsg("Exception opening file {0}", q.ToString());
			}
		}
		/// <summary>
		/// Runs Explorer with /select, and the normalised path, which opens the containing folder
		/// with the file highlighted.
		/// </summary>
		private void explore_Click(object sender, EventArgs e)
		{
			
			ToolStripMenuItem myitem = (ToolStripMenuItem)sender;
			if (myitem.Text == null)
				return;
			string mytext = myitem.Text.ToString();
			string path = (string)myitem.Tag;
			path = stat.fix_slash(path);
			string x2 = @"/select, " + path;
			stat.imsg("Menu item clicked was {0} tag is {1} [{2}]", mytext, path,x2);
			Process.Start("explorer.exe", x2);
		}
		/// <summary>
		/// Returns the position of the first selected item, or -1 when nothing is selected.
		/// </summary>
		private int cur_selected()
		{
			int i = 0;

			foreach (ListViewItem item in list.Items)
			{
				if (item.Selected)
					return i;
				i++;
			}
			return -1;
		}
		/// <summary>
		/// Selects the list item whose mailbox and uid match the entry, clearing every other
		/// selection, and scrolls it into view. Opening is skipped when that entry is already on
		/// show, so re-selecting does not restart a download or redraw. A null entry skips
		/// selection and reaches open_message, which shows the blank page.
		/// </summary>
		public void select_uid(Mentry me)
		{
			if (me != null)
			{
				int i = 0;
				stat.imsg("SELECT_UID {0} {1} ", me.mb.foldername, me.uid);
				foreach (ListViewItem item in list.Items)
				{
					item.Selected = false;
				}
				if (me.mb != null)
				{
					foreach (ListViewItem item in list.Items)
					{
						Mentry me_cur;
						me_cur = (Mentry)(item.Tag);
						stat.imsg("Index {0}", me_cur.uid);
						int current_uid = me_cur.uid;
						if (me_cur.mb == me.mb)
						{
							if (me_cur.uid == me.uid)
							{
								item.Selected = true;
								list.EnsureVisible(i);
								break;
							}
						}
						stat.imsg("Didn't match uid {0} {1}", current_uid, item.Text);
						i++;
					}
				}
				stat.imsg("There were {0} items in the index ", i);
				if (showing_me != null)
					if (showing_me.sameas(me))
					{
						stat.imsg("Not opening it as it's already open ? mentry==me");
						return;
					}
			}
			stat.imsg("Now open the message");
			open_message(me);
		}
		/// <summary>
		/// Entries hidden locally after a move, delete or reminder, so they stay out of the list
		/// even while the folder still reports them; timer_Tick clears it 3600 time units after the
		/// last hide, and switching folders clears it too.
		/// </summary>
		List<Mentry> hide_list = new List<Mentry>();
		/// <summary>
		/// Linear scan using sameas, so the cost grows with the number of hidden entries.
		/// </summary>
		private bool hide_uid(Mentry x)
		{
			foreach (Mentry p in hide_list)
				if (x.sameas(p))
					return true;
			return false;
		}
		/// <summary>
		/// Case-insensitive substring test under the current culture; a null haystack never
		/// matches.
		/// </summary>
		private bool Contains(string a, string b)
		{
			if (a == null)
				return false;
			if (a.IndexOf(b, StringComparison.CurrentCultureIgnoreCase) >= 0)
				return true;
			return false;
		}
		/// <summary>
		/// Refills the search combo with the names of favourite friends, but only when the folder
		/// differs from search_folder, so repeated calls for the same folder leave the combo items
		/// alone.
		/// </summary>
		private void reset_search_combo()
		{
			List<string> addresses = new List<string>();
			
			foreach (Mentry me in formmb.clone_msgs())
			{
				string from;
				if (me.mb == null)
					continue;
				if (me.flags_deleted)
					continue;
				if (hide_uid(me))
					continue;

				from = me.get_header("From");
				if (from == null)
				{
					continue;
				}
				from = stat.email_only(from);
				if (from != null)
				{
					if (from.Length == 0)
						continue;
					if (!addresses.Exists(x => (x == from)))
					{
						addresses.Add(from);
					}
				}
			}
			if (search_folder != formmb)
			{

				search.Items.Clear();
				List<Friend> a;
				a = Background.get_friends_list();
				foreach (Friend f in a)
				{
					if (f.isfavourite())
						search.Items.Add(f.nameonly());
				}

			}
			search_folder = formmb;
		}
		/// <summary>
		/// Rebuilds the whole index from a copy of the folder's entries, skipping entries without a
		/// mailbox, deleted ones and hidden ones; add_msg applies the search filter. Drawing is
		/// suspended around the rebuild, which ends by sorting, sizing the column and refreshing
		/// the search combo.
		/// </summary>
		private void reset_list()
		{
			if (isclosed)
				return;
			stat.SuspendDrawing(list);
			list.BeginUpdate();
			stat.imsg("======================reset_list called");
			List<Mentry> c = formmb.clone_msgs();

			list.Items.Clear();
			foreach (Mentry me in c)
			{
				if (me.mb == null)
					continue;
				if (me.flags_deleted)
					continue;
				if (hide_uid(me))
					continue;
				add_msg(me);
			}
			add_flush();
			do_sort();
			list_set_width();
			reset_search_combo();
			list.EndUpdate();
			stat.ResumeDrawing(list);
		}
		/// <summary>
		/// An empty search matches everything. Otherwise the text is looked for case-insensitively
		/// in the envelope sender and then in every header value; failing that, the entry's own
		/// search_match flag decides. Searching bob, for example, matches an entry whose Subject
		/// header reads Lunch with Bob.
		/// </summary>
		private bool search_match(Mentry me)
		{
			string x;
			x = search.Text;
			if (x.Length == 0)
				return true;
			else if (Contains(me.env_from, x))
				return true;
			else
			{
				for (int xi = 0; xi < me.headers.Count(); xi++)
				{
					string h0, h1;
					me.headers.get(xi, out h0, out h1);
					if (Contains(h1, x))
						return true;
				}
				if (me.search_match)
					return true;
				return false;
			}
		}
		/// <summary>
		/// Starts the two-pass update on bg when it is idle. When bg is busy the request is kept in
		/// need_update and the abort flag is raised so the running pass can stop early; timer_Tick
		/// calls this again once bg is free, and the first line clears the abort flag for that
		/// fresh run.
		/// </summary>
		public void start_update()
		{
			g_abort.do_abort = false;
			stat.imsg("start_update: Start update occuring for folder {0}", formmb.foldername);
			if (!bg.IsBusy)
			{
				bkmode = BK.get_some;
				bg.RunWorkerAsync();
				textadd = "Updating...";
			}
			else
			{
				textadd = "Still busy updating another folder...";
				need_update = true;

				g_abort.do_abort = true;
			}
		}
		/// <summary>
		/// The [new] tag opens an empty compose window; any other tag asks the owner to open the
		/// Mbox that findadd returns for that account and folder.
		/// </summary>
		private void open_new_folder(object sender, EventArgs e)
		{
			ToolStripMenuItem myitem = (ToolStripMenuItem)sender;
			MenuTag mt = (MenuTag)(myitem.Tag);
			if (mt == null)
				return;
			if (mt.folder == "[new]")
			{
				owner.popup_send_message("", null, null, null, "", sendmail.Mode.Normal);
			}
			else
			{
				stat.imsg("Open folder {0} {1}", mt.folder, mt.ac.email);
				owner.open_folder(Mbox.findadd(mt.ac, mt.folder), null, false);
			}
		}
		/// <summary>
		/// The MenuTag stored on the clicked item supplies the destination folder.
		/// </summary>
		private void moveto_click(object sender, EventArgs e)
		{

			ToolStripMenuItem myitem = (ToolStripMenuItem)sender;
			MenuTag mt = (MenuTag)(myitem.Tag);
			if (mt == null)
				return;
			stat.imsg("Move message to folder {0}", mt.folder);
			move_selected(mt.folder);

		}
		private void copyto_click(object sender, EventArgs e)
		{

			ToolStripMenuItem myitem = (ToolStripMenuItem)sender;
			MenuTag mt = (MenuTag)(myitem.Tag);
			if (mt == null)
				return;
			stat.imsg("Copy message to folder {0}", mt.folder);
			copy_selected(mt.folder);

		}
		/// <summary>
		/// Gives a folder menu item the unselected look; the static unbold_font is set in
		/// readmsg_init_noshow, so it holds a font only after a reader window has been initialised.
		/// </summary>
		static void set_button(ToolStripMenuItem mi)
		{
			mi.BackgroundImage = zalrador.Properties.Resources.button_off2;
			mi.BackgroundImageLayout = ImageLayout.Stretch;
			mi.Font = unbold_font;
		}
		/// <summary>
		/// Right-clicking a folder item opens the folder editor. Saving it stores the accounts and
		/// raises the static need_init, so every reader window's timer rebuilds its folder menus.
		/// The arguments must be MouseEventArgs, which holds for the MouseUp subscriptions made in
		/// init_folder_menu2.
		/// </summary>
		public void click_event(object sender, EventArgs xe)
		{
			System.Windows.Forms.MouseEventArgs e;
			e = (System.Windows.Forms.MouseEventArgs)xe;
			ToolStripMenuItem myitem = (ToolStripMenuItem)sender;
			MenuTag mt = (MenuTag)(myitem.Tag);
			if (mt == null)
				return;
			stat.imsg("got click");
			if(e.Button == MouseButtons.Right)
			{
				Point pt =Control.MousePosition;
				System.Drawing.Point pt2;
				pt2 = this.PointToClient(pt);
				Editfolder e1 = new Editfolder(mt.folder,mt.ac);
				if (e1.ShowDialog() == DialogResult.OK)
				{
					Background.ac.save();
					need_init = true;
				}	
			}
		}
		/// <summary>
		/// Fills a menu collection with the standard folders (the fixed header list followed by the
		/// primary account's special folders), then a ... submenu with the account's other folders,
		/// then, unless justme is set, a separator and one submenu per account listing its Inbox
		/// and folders. The collection is cleared only after the folder list proves non-empty, so a
		/// null or empty list leaves the existing menu untouched. The item named curfolder is drawn
		/// highlighted and bold.
		/// </summary>
		public static void init_folder_menu(ToolStripItemCollection col, EventHandler runevent, bool justme, Account me,
					string curfolder)
		{
			stat.imsg("Init_folder_menu: folder is {0}", curfolder);
			string[] header = new string[]
			{
			"[Recent]",
			"Inbox",	    
			"Done",
			"Sent",
			"Spam",
			"Trash",
			"[Reminders]"
			};
			List<string> fa;
			List<string> fa2;
			fa = me.copy_folders();
            fa2 = Background.ac.primary().special_get();
			if (fa == null)
				return;
			if (fa.Count() == 0)
				return;
			fa.Sort();
			col.Clear();
			List<string> f = header.ToList();
			f.AddRange(fa2);
			stat.imsg("folder_important");
			foreach (string str in f)
			{
				ToolStripMenuItem newfolder = new ToolStripMenuItem(str, null, runevent);
				newfolder.Tag = new MenuTag(me, str);
				if (curfolder != "")
					set_button(newfolder);
				if (str == curfolder)
				{

					newfolder.BackgroundImage = zalrador.Properties.Resources.but3;
					newfolder.BackgroundImageLayout = ImageLayout.Stretch;
					newfolder.Font = bold_font;
				}
				col.Add(newfolder);
			}
			ToolStripMenuItem allfolder = new ToolStripMenuItem("...", null, null, "...");
			set_button(allfolder);
			stat.imsg("folder_other");
			List<ToolStripItem> soloadd = new List<ToolStripItem>();


			// Names from the fixed header list are skipped here because they already appear at the
			// top level.
			foreach (string str in fa)
			{
				bool is_header = false;
				for (int i = 0; i < header.Length; i++)
					if (header[i] == str)
						is_header = true;
				if (is_header)
					continue;

				ToolStripMenuItem xm = new ToolStripMenuItem(str, null, runevent);
				xm.Tag = new MenuTag(me, str);
				soloadd.Add(xm);
			}

			allfolder.DropDownItems.AddRange(soloadd.ToArray());

			col.Add(allfolder);
			if (justme)
				return;
			stat.imsg("folder_Accounts");
			// Ok, now do accounts.
			Accounts accounts = Background.ac;
			ToolStripItem ti;
			ti = new ToolStripSeparator();
			col.Add(ti);
			foreach (Account aa in accounts.all)
			{

				string ss = String.Format("{0}", aa.email);
				ToolStripMenuItem xm = new ToolStripMenuItem(ss, null, null, ss);
				if (curfolder != "")
					set_button(xm);
				ToolStripMenuItem sub = new ToolStripMenuItem("Inbox", null, runevent);
				sub.Tag = new MenuTag(aa, "Inbox");
				xm.DropDownItems.Add(sub);
				stat.imsg("folder_Accounts-folders");
				soloadd.Clear();
				List<string> folders;
				folders = aa.copy_folders();
				folders.Sort();
				foreach(string folder in folders)
				{
					ToolStripMenuItem sub2 = new ToolStripMenuItem(folder, null, runevent);
					sub2.Tag = new MenuTag(aa, folder);
					soloadd.Add(sub2);
				}
				
				xm.DropDownItems.AddRange(soloadd.ToArray());
				col.Add(xm);
				stat.imsg("folder_Accounts-folders-done");
			}
			stat.imsg("init_menu_folder finished: {0} folders", fa.Count());
		}
		/// <summary>
		/// Variant of init_folder_menu used by this window. It can add an icon-only [new] item,
		/// groups the other folders into submenus by the top directory from stat.split_folder,
		/// wires right-click editing on each item, skips the primary account in the account section
		/// and adds each other account's special folders at the top level. Highlighting needs both
		/// the folder name and the account to match formmb, so another account's Inbox is not
		/// marked as current.
		/// </summary>
		public void init_folder_menu2(ToolStripItemCollection col, 
			EventHandler runevent, 
			bool justme, Account me,
					string curfolder,
				bool add_new)
		{
			stat.imsg("Init_folder_menu: folder is {0}", curfolder);
			string[] header = new string[]
			{
			"[Recent]",
			"Inbox",	    
			"Done",
			"Sent",
			"Spam",
			"Trash",
			"[Reminders]"
			};
			List<string> fa;
			List<string> fa2;
			fa = me.copy_folders();
			fa2 = Background.ac.primary().special_get();
			if (fa == null)
				return;
			if (fa.Count() == 0)
				return;
			fa.Sort();
			col.Clear();
			List<string> f = header.ToList();
			f.AddRange(fa2);
			if (add_new)
			{
				ToolStripMenuItem newfolder1 = new ToolStripMenuItem("[new]", null, runevent);
				newfolder1.Tag = new MenuTag(me, "[new]");
				set_button(newfolder1);
				newfolder1.Image = zalrador.Properties.Resources.let_open;
				newfolder1.Text = "";
				col.Add(newfolder1);
			}
			stat.imsg("folder_important");
			foreach (string str in f)
			{
				ToolStripMenuItem newfolder = new ToolStripMenuItem(str, null, runevent);
				newfolder.Tag = new MenuTag(me, str);
                newfolder.MouseUp += new MouseEventHandler(click_event);
				if (curfolder != "")
					set_button(newfolder);
				if (str == curfolder && formmb.ac == Background.ac.primary())
				{
					
					newfolder.BackgroundImage = zalrador.Properties.Resources.but3;
					newfolder.BackgroundImageLayout = ImageLayout.Stretch;
					newfolder.Font = bold_font;
				}
				col.Add(newfolder);
			}
			ToolStripMenuItem allfolder = new ToolStripMenuItem("...", null, null, "...");
			set_button(allfolder);
			stat.imsg("folder_other");
			List<ToolStripItem> soloadd = new List<ToolStripItem>();
            ToolStripMenuItem submenu_folder = null;
            string submenu_folder_topdir = "";
			// Grouping relies on fa being sorted so folders sharing a top directory are
			// consecutive: a change of top directory closes the open submenu and adds it to
			// soloadd. Folders with top directories A, A and then none give one A submenu with two
			// items, followed by the plain folder.
			foreach (string str in fa)
			{
				bool is_header = false;
				for (int i = 0; i < header.Length; i++)
					if (header[i] == str)
						is_header = true;
				if (is_header)
					continue;

                string topdir;
                string bottom;
                stat.split_folder(str, out topdir, out bottom);
                if (topdir != submenu_folder_topdir)
                {
                    if (submenu_folder != null)
                        soloadd.Add(submenu_folder);
                    submenu_folder = null;
                }
                submenu_folder_topdir = topdir;
				ToolStripMenuItem xm = new ToolStripMenuItem(str, null, runevent);
				xm.Tag = new MenuTag(me, str);
                xm.MouseUp += new MouseEventHandler(click_event);
                if (topdir != "")
                {
                    if(submenu_folder == null)
                        submenu_folder = new ToolStripMenuItem(topdir, null, null, topdir);
                    submenu_folder.DropDownItems.Add(xm);
                    continue;
                }
				soloadd.Add(xm);
			}
            // The last open submenu is added here because the loop closes one only when the top
            // directory changes.
            if (submenu_folder != null) soloadd.Add(submenu_folder);
            submenu_folder = null;
			allfolder.DropDownItems.AddRange(soloadd.ToArray());

			col.Add(allfolder);
			if (justme)
				return;
			stat.imsg("folder_Accounts");
			// Ok, now do accounts.
			Accounts accounts = Background.ac;
			ToolStripItem ti;
			ti = new ToolStripSeparator();
			col.Add(ti);
			foreach (Account aa in accounts.all)
			{
				if (aa == accounts.primary())
					continue;
				string ss = String.Format("{0}", aa.email);
				ToolStripMenuItem xm = new ToolStripMenuItem(ss, null, null, ss);
				if (curfolder != "")
					set_button(xm);
				ToolStripMenuItem sub = new ToolStripMenuItem("Inbox", null, runevent);
				sub.Tag = new MenuTag(aa, "Inbox");
				sub.MouseUp += new MouseEventHandler(click_event);
				xm.DropDownItems.Add(sub);
				stat.imsg("folder_Accounts-folders");
				soloadd.Clear();
				List<string> folders;
				folders = aa.copy_folders();
				folders.Sort();
				foreach (string folder in folders)
				{
					ToolStripMenuItem xsub = new ToolStripMenuItem(folder, null, runevent);
					xsub.Tag = new MenuTag(aa, folder);
					xsub.MouseUp += new MouseEventHandler(click_event);
					soloadd.Add(xsub);
				}

				xm.DropDownItems.AddRange(soloadd.ToArray());
				col.Add(xm);
				foreach (string folder in aa.special_get())
				{
					ToolStripMenuItem sub2 = new ToolStripMenuItem(folder, null, runevent);
					sub2.Tag = new MenuTag(aa, folder);
					sub2.MouseUp += new MouseEventHandler(click_event);
					set_button(sub2);
					if (folder == curfolder && formmb.ac == aa)
					{

						sub2.BackgroundImage = zalrador.Properties.Resources.but3;
						sub2.BackgroundImageLayout = ImageLayout.Stretch;
						sub2.Font = bold_font;
					}
					col.Add(sub2);
				}
				stat.imsg("folder_Accounts-folders-done");
			}
			stat.imsg("init_menu_folder finished: {0} folders", fa.Count());
		}

		/// <summary>
		/// Builds the Move and Copy submenus from the current account alone, without highlighting,
		/// and the main menu strip from every account, with the current folder highlighted and the
		/// [new] compose item first.
		/// </summary>
		private void init_folders()
		{
			stat.imsg("init_folders()");
			moveto.DropDownItems.Clear();
			copyto.DropDownItems.Clear();
			menu.Items.Clear();
			init_folder_menu2(moveto.DropDownItems, new EventHandler(moveto_click), true, formmb.ac, "",false);
			init_folder_menu2(copyto.DropDownItems, new EventHandler(copyto_click), true, formmb.ac, "", false);
			init_folder_menu2(menu.Items, new EventHandler(open_new_folder), false, Background.primary, formmb.foldername, true);
			stat.imsg("init_folders()-done");
		}
		/// <summary>
		/// Builds the small centred status page shown when no message is open: the message as a
		/// heading, a rule, and the tip beneath.
		/// </summary>
		string nice_page(string msg1, string tip1)
		{
			StringBuilder x1 = new StringBuilder();
			x1.Append("<html>"
					+ "  <body>");

			x1.Append("<h3 style=\" text-align: center; font-family: Verdana;\"><small>" + msg1 + "</small></h3>");
			x1.Append("    <hr style=\"width: 100%; height: 2px; margin-left: auto; margin-right: auto;\">");
			x1.Append("    <div style=\"text-align: center;\"><small><small><span style=\"font-family: Verdana;\">" + tip1 + "</span></small></small>");
			x1.Append("    </div>");
			x1.Append("\t</body>"
						+ "\t</html>");
			return x1.ToString();
		}
		/// <summary>
		/// Advances before reading, so tips rotate 1, 2, 0, 1 and the first page shown uses the
		/// second tip.
		/// </summary>
		string next_tip()
		{
			tipi++;
			if (tipi >= tips.Count())
				tipi = 0;
			return tips[tipi];
		}
		/// <summary>
		/// Clears the header labels and face and shows a status page chosen by two conditions:
		/// whether the folder is empty and whether do_an_update is set. An empty folder during
		/// readmsg_init gets the checking-for-messages page, while a non-empty folder with no
		/// update running gets the plain select-a-message page. The browser is made visible at the
		/// end because set_html writes into it.
		/// </summary>
		private void set_blank()
		{
			stat.imsg("set_blank() called ===");
			subject.Text = "";
			date.Text = "";
			from.Text = to.Text = "";
			onstatus.Text = "";
			face.Image = null;
			face.Invalidate();
			body.Visible = true;
			web.Visible = false;
			if (m != null) m.cleanup();
			
			m = null;
			textadd = "Select message to view 1";
			if(formmb != null && formmb.Count() == 0)
			{
			if (do_an_update)
			{
				set_html(nice_page("Checking for new messages...", next_tip()));
			}
			else
			{
				set_html(nice_page("No messages in this folder", next_tip()));
			}
			}
			else
			{
				if (do_an_update)
					set_html(nice_page("Select a message to view, updating...", next_tip()));
				else
					set_html(nice_page("Select a message to view", next_tip()));
			}
			if(formmb != null)
			if(formmb.foldername == "Inbox" && formmb.Count() == 0)
			{
				if(stat.time()-Background.startup_time > 90)
				{
					if(done_today<3)
					{
						done_today++;
					}
				}
			}
			body.Visible = false;
			web.Visible = true;
		}
		/// <summary>
		/// Selects every item holding the same message and deselects the rest, writing Selected
		/// only when it changes so no needless selection events are raised.
		/// </summary>
		private void set_selected(Mentry msg)
		{
			if (msg == null)
				return;
			int i = 0;
			foreach (ListViewItem item in list.Items)
			{
				Mentry me;
				me = (Mentry)(item.Tag);
				if (me.sameas(msg))
				{
					if (!item.Selected)
						item.Selected = true;
					list.EnsureVisible(i);
				}
				else
				{
					if (item.Selected)
						item.Selected = false;
				}
				i++;
			}
		}
		/// <summary>
		/// Resolves a mailbox and uid reference into the mailbox's entry; a uid no longer present
		/// opens nothing.
		/// </summary>
		public void open_message(AMessage am)
		{
			stat.imsg("open_message(amessage) {0}", am);
			mentry = null;
			Mentry me2 = am.mb.finduid(am.uid);
			if (me2 == null)
				return;
			open_message(me2);
		}
		/// <summary>
		/// In the [Recent] view with an empty search box, opening a message narrows the list to its
		/// sender, or to the recipient for messages from Sent, and rebuilds the list.
		/// </summary>
		private void set_search(Mentry me)
		{
			if (me == null)
				return;
			if (formmb.foldername != "[Recent]")
				return;
			try
			{
				if (search.Text == "")
				{
					string header = "From";
					if (me.mb.foldername == "Sent")
						header = "To";
					search.Text = stat.email_only(me.get_header(header));
					reset_list();


				}
			}
			catch (Exception w)
			{
				stat.imsg("exception {0}", w.ToString());
			}
		}
		/// <summary>
		/// Selects the entry in the list before showing it.
		/// </summary>
		public void open_message(Mentry me)
		{
			set_selected(me);
			open_message_noselect(me);
		}
		/// <summary>
		/// Shows an entry without touching the list selection. A cached body is shown at once;
		/// otherwise a Getbody download is created whose callbacks deliver progress and the body
		/// later, unless an unfinished download for the same entry already exists. mentry is
		/// cleared first and set again only after the mailbox checks pass, so a callback for an
		/// earlier message cannot draw over this one.
		/// </summary>
		public void open_message_noselect(Mentry me)
		{
			showing_me = me;
			stat.imsg("open_message(mentry) {0} ==============", me);
			mentry = null;
			if (me == null)
			{
				set_blank();
			}
			else
			{
				stat.imsg("open_message(mentry) {0} {1}", me.mb, me.uid);
				if (me.mb == null)
				{
					set_blank();

					stat.imsg("open_message: FAILED BECAUSE MAILBOX IS NULL");
					return;
				}
				stat.imsg("open_message(mentry)2 {0} {1}", me.mb.foldername, me.uid);
				mentry = me;
				set_blank();
				if (me == null)
				{
					mentry = null;
					return;
				}
				set_search(me);
				Background.clear_if_pending(me.mb, me.uid);
				// The downloading placeholder appears only when the local cache lacks the body.
				if (!me.mb.cache_exists(me.uid))
					set_bodytext(String.Format("Downloading Message ...",me.size));

				fetched_body = me.mb.get_body_cached(me.uid);
				opened_time = stat.time();
				// Removes at most one finished download per open; the break also ends the
				// enumeration before the list changes.
				foreach (Getbody g in gblist)
				{
					if (g.finished)
					{
						gblist.Remove(g);
						break;
					}
				}
				if (fetched_body != null)
				{
					stat.imsg("BODY EXISTS, SO SHOWING IT");
					getting_body = false;
					set_msg(fetched_body);
				}
				else
				{
					getting_body = true;
					progress_body = "Connecting...";
					foreach (Getbody g in gblist)
					{
						if (g.finished)
							continue;
						if (g.me.sameas(me))
							return;
					}
					stat.imsg("BODY NEEDS TO BE FETCHED, CREATING STRUCTURE");
					Getbody gb = new Getbody(me, new Getbody.del_got_message(gb_got_message), new Getbody.del_progress(gb_progress));
					gblist.Add(gb);
				}
			}
		}
		/// <summary>
		/// Download callback. The body is shown only if it still belongs to the open entry; results
		/// for a message the user has left are dropped. Display errors are logged and getting_body
		/// is cleared so the timer stops writing progress text.
		/// </summary>
		private void gb_got_message(Mentry me, Header body)
		{
			stat.imsg("GB_GOT_MESSAGE CALLED");
			try
			{
				if (me == null)
					return;
				if (mentry == null)
					return;
				if (mentry.mb == null)
					return;
				if (!me.sameas(mentry))
				{
					return;
				}
				set_msg(body);
				getting_body = false;
			}
			catch (Exception x)
			{
				stat.imsg("gb_got_message: could not show the message {0}", x.ToString());
				getting_body = false;
			}
		}
		/// <summary>
		/// Progress callback: formats the status line that timer_Tick writes into the text view
		/// while getting_body is set. A zero total counts as one so the percentage stays finite;
		/// 512 of 2048 bytes gives 25.00%. Progress for a message no longer open is ignored, and
		/// returning true lets the download continue.
		/// </summary>
		private bool gb_progress(Mentry me, int got, int tot)
		{
			stat.imsg("GB_PROGRESS called {0} {1}", got, tot);
			if (tot == 0) tot = 1;
			if (!me.sameas(mentry))
				return true;
			progress_body = String.Format("Progress {0} of {1} {2:F2}%",
				stat.nice_size(got), stat.nice_size(tot), 100.0 * got / tot);

			return true;
		}
		private void do_ok()
		{
			bool did_find_next = false;
			stat.imsg("DO_OK: ACTION IS {0}", todo);
			find_next(false);
			stat.imsg("DO_OK: FIND_NEXT2");
			if (find_next_msg != null)
				did_find_next = true;
			if (find_next_msg != null)
				stat.imsg("do_ok: find_nexst_msg is {0}", find_next_msg.uid);
			else
				stat.imsg("do_ok: find_nexst_msg is UNDEFINED");
			// Closes the Reading activity that set_body reported for this message, once.
			if (sent_reading)
				if (m != null)
				Background.set_activity("Done", m.from, m.mid);
			sent_reading = false;
			if (todo == myaction.Isspam)
			{
				move_selected("Spam");
			}
			if (todo == myaction.Delete)
			{
				move_selected("Trash");
			}
			if (todo == myaction.Done)
			{
				move_selected("Done");
				if (!is_vip)
				{
					if (popup)
						if (split.Panel1Collapsed)
						{
							Visible = false;
							can_close = true;
						}
				}
				if (!did_find_next)
				{
					if (popup)
						if (split.Panel1Collapsed)
						{
							Visible = false;
							can_close = true;
						}
				}
				if(unread_count() == 0)
				{
					if(popup)
						if(split.Panel1Collapsed)
						{
							Visible = false;
							can_close = true;
						}
				}
			}
			if (todo == myaction.Seen)
			{
			}
			// The reminder uses remind_time and repeat_time, stored just before by
			// times_SelectedIndexChanged or do_later.
			if (todo == myaction.Remind)
				if (mentry != null)
				{
					string subj;
					subj = "";
					if (m != null) 
						Background.set_activity("Later",m.from,m.mid);
					if (m != null)
						subj = m.subject;
					stat.imsg("Reminder: subject is [{0}] bodytext [{1}]",
						subj,
						mentry.bodytext);

					// The reminder is queued by the message's own folder name and uid, and the
					// message is then hidden from this list until hide_list is cleared.
					Background.que_remind(mentry.mb.foldername, mentry.uid, get_remind_time(),
						get_repeat_time(), subj);
					vanish(mentry);
					open_next();
				}
		}
		
		private void done_Click(object sender, EventArgs e)
		{
			todo = myaction.Done;
			do_ok();
		}

		/// <summary>
		/// Opens a compose window replying to the sender, or to the recipient for messages in Sent;
		/// reply-all puts the other addresses first. The account's own address is removed from the
		/// list. When the plain text part is shorter than four characters, the HTML part converted
		/// to text is quoted instead. The message is then marked Seen through do_ok.
		/// </summary>
		private void do_reply(bool doall)
		{
			Mbox mb = null;

			sent_reading = false;
			if (m == null)
				return;
			string send_to = m.from;
			if(mentry != null)
			if(mentry.mb.foldername == "Sent")
				send_to = m.to;
			if (doall)
			{
				send_to = m.get_to_list() + ", " + send_to;
			}
			if (mentry != null)
				send_to = stat.email_remove(send_to, mentry.mb.ac.email);
			mb = formmb;
			if (mentry != null)
				mb = mentry.mb;
			string tmessage = m.text.ToString();
			if (m.text == null || m.text.Length < 4)
			{
				tmessage = stat.html_to_text(m.html.ToString());
			}
			owner.popup_send_message(send_to, mb, mentry, this.msg, tmessage, sendmail.Mode.Normal);
			todo = myaction.Seen;
			do_ok();

		}
		/// <summary>
		/// Asks about replying to all only when the To list holds more than one address; the dialog
		/// is placed at the Reply button's position in form coordinates.
		/// </summary>
		private void reply_Click(object sender, EventArgs e)
		{
			bool replytoall = false;
			stat.imsg("REPLY BUTTON PRESSED");

			if (m == null)
				return;
			stat.imsg("reply pressed, from is {0}", m.from);
			string send_to = m.get_to_list();
			if (stat.email_count(send_to) > 1)
			{
				replyall e1 = new replyall();
				Point pt = reply.FindForm().PointToClient(reply.Parent.PointToScreen(reply.Location));
				e1.Location = pt;
				if (e1.ShowDialog() == DialogResult.Yes)
					replytoall = true;
			}
			do_reply(replytoall);
		}
		private void leave_Click(object sender, EventArgs e)
		{
			todo = myaction.Seen;
			do_ok();
		}
		/// <summary>
		/// Shows or hides the list of reminder delays and brings it above the reading pane when
		/// shown.
		/// </summary>
		private void remind_Click(object sender, EventArgs e)
		{
			times.Visible = !times.Visible;
			times.Capture = true;
			if(times.Visible)
				times.BringToFront();
		}
		/// <summary>
		/// Opens the custom reminder dialog; on OK the chosen time and repeat are stored and the
		/// Remind action runs. Returns whether a reminder was set.
		/// </summary>
		private bool do_later()
		{
			when d = new when();
			DialogResult ret = d.ShowDialog();
			if (ret == DialogResult.OK)
			{
				todo = myaction.Remind;
				remind_time = d.get_time();
				repeat_time = d.get_repeat();
				do_ok();
				return true;
			}
			else
				return false;
		}
		/// <summary>
		/// Picking More... opens the full dialog; any other entry schedules a single reminder at
		/// stat.time() plus stat.nice_atoi of the label, with repeat_time zero, and runs the Remind
		/// action.
		/// </summary>
		private void times_SelectedIndexChanged(object sender, EventArgs e)
		{
			int idx = times.SelectedIndex;
			if (idx < 0)
				return;
			stat.imsg("Seletec Time is {0} {1} seconds", times.Items[idx].ToString(), stat.nice_atoi(times.Items[idx].ToString()));
			times.Visible = false;
			if (times.Items[idx].ToString() == "More...")
			{
				do_later();
			}
			else
			{
				todo = myaction.Remind;
				remind_time = stat.time() + stat.nice_atoi(times.Items[idx].ToString());
				repeat_time = 0;
				do_ok();
			}
		}
		private void times_MouseClick(object sender, MouseEventArgs e)
		{

		}

		private void readmsg_MouseClick(object sender, MouseEventArgs e)
		{
			times.Visible = false;
		}
		private void body_TextChanged(object sender, EventArgs e)
		{
		}

		private void web_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			if (web.ReadyState == WebBrowserReadyState.Complete)
			{

				stat.imsg("DocumentCompleted: just occurred ");
			}
		}

		/// <summary>
		/// Only absolute http, https and mailto links in the plain text view are handed to the
		/// shell; other link text is only logged.
		/// </summary>
		private void body_LinkClicked(object sender, LinkClickedEventArgs e)
		{
			string target = e.LinkText;
			stat.imsg("target {0}", target);
			if (null != target && is_web_link(target))
			{
				System.Diagnostics.Process.Start(target);
			}
			else
			{
				stat.imsg("Item clicked: " + target);
			}
		}
		/// <summary>
		/// Parses the text as an absolute URI and accepts only the http, https and mailto schemes;
		/// relative or malformed text returns false.
		/// </summary>
		private static bool is_web_link(string target)
		{
			Uri u;
			if (!Uri.TryCreate(target, UriKind.Absolute, out u))
				return false;
			return u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps || u.Scheme == Uri.UriSchemeMailto;
		}
		private void web_LocationChanged(object sender, EventArgs e)
		{
			stat.imsg("Location changed");
		}
		/// <summary>
		/// Routes navigation from the HTML view. Links to the internal host open an attached email
		/// from the path after the 16-character prefix, and mailto links open a compose window
		/// addressed to the text after the 7-character scheme. An http or https navigation that
		/// starts within three time units of a document click is cancelled and opened in the
		/// external browser, so a click at 100 followed by navigation at 102 goes outside. A fixed
		/// host string counts as a fresh click, while URLs containing a fixed marker string and all
		/// other navigations stay in the control. depth only counts nested calls for the log.
		/// </summary>
		private void web_Navigating(object sender, WebBrowserNavigatingEventArgs e)
		{
			depth++;
			stat.imsg("A-Navigating... Event: {0} depth={1}", e.Url.ToString(), depth);
			string eu = e.Url.ToString();
			if (eu.Contains("http://internal/"))
			{
				Background.open_email(formmb, eu.Substring(16));
			}
			else if (eu.Contains("mailto:"))
			{
				stat.imsg("mailto {0}", eu.Substring(7));
				owner.popup_send_message(eu.Substring(7), formmb, null, null, "", sendmail.Mode.Normal);
			}
			else
			{
				if (e.Url.Scheme == Uri.UriSchemeHttp || e.Url.Scheme == Uri.UriSchemeHttps)
				{
					if (!eu.Contains("jaltatro"))
					{
						// open in a new window
						if (eu.Contains("click.adbrite.com"))
						{
							stat.imsg("click.adbrite.com found, so open in external window");
							click_time = stat.time();
						}
						if (stat.time() < click_time + 3)
						{
							e.Cancel = true;
							System.Diagnostics.Process.Start(eu);
							depth--;
							return;
						}
						else
						{
							stat.imsg("times didn't match {0} {1}", stat.time(), click_time);
						}
					}
					else
					{
						stat.imsg("it does contain synoren");
					}
				}
				else
				{
					stat.imsg("it doesn't contain http {0}", eu);
				}

				stat.imsg("Navigating in existing window depth={0}", depth);
				depth--;
			}


		}
		/// <summary>
		/// Reattaches the click and mouse-over handlers after every navigation, since each
		/// navigation produces a new document object.
		/// </summary>
		private void web_Navigated(object sender, WebBrowserNavigatedEventArgs e)
		{
			stat.imsg("Navigated");
			web.Document.AttachEventHandler("onclick", new EventHandler(myclick));
			web.Document.MouseDown += new HtmlElementEventHandler(myclick);
			web.Document.MouseOver += new HtmlElementEventHandler(mymouseover);
		}
		private void body_TextChanged_1(object sender, EventArgs e)
		{

		}
		private void unread_click(object sender, EventArgs e)
		{

		}
		/// <summary>
		/// Runs on the worker thread. The get_some pass loads headers, passing number_to_get, which
		/// the More menu items set and which is zero otherwise, then clears it; for [Recent] it
		/// also raises Background.update_done and update_sent, rebuilds the recent list and forces
		/// a search-combo refill. The get_bodies pass fetches bodies with g_abort so a newer
		/// request can stop it.
		/// </summary>
		private void bg_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			switch (bkmode)
			{
				case BK.get_some:
                    stat.imsg("do_work: call get_some from readmsg for folder {0}", formmb.foldername);
					formmb.get_some(number_to_get,progress);
					number_to_get = 0;
					if (formmb.foldername == "[Recent]")
					{
						Background.update_done = true;
						Background.update_sent = true;
						formmb.ac.build_recent();
						search_folder = null;
					}
                    stat.imsg("do_work: call get_some-finished");
					break;
				case BK.get_bodies:
                    stat.imsg("do_work: call get_bodies");
					formmb.get_bodies(out progress.progress_text, g_abort, null);
                    stat.imsg("do_work: call get_bodies-finished");
					break;
			}
		}
		/// <summary>
		/// Runs on the UI thread. After the header pass the list is refreshed and the body pass
		/// starts straight away; after the body pass the status page is rewritten to say the server
		/// was checked, for an empty folder or when no message is open.
		/// </summary>
		private void bg_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			reset_search_combo();
			if (bkmode == BK.get_some)
			{
				bk_done_get_some();
				bkmode = BK.get_bodies;
				textadd = "Getting bodies of messages";
				bg.RunWorkerAsync();
			}
			else
			{
				textadd = "Update finished.";
				if(formmb != null && formmb.Count() == 0)
				{
					set_html(nice_page("No messages in this folder (server checked)", next_tip()));
				}
				else
				{
				if (mentry == null)
					set_html(nice_page("Select a message to view (server checked)", next_tip()));
				}
			}
		}
		/// <summary>
		/// Reports Done for a message still marked as being read, then disposes the browser and
		/// sets web to null; set_body and timerslow_Tick test web for null, so late events do
		/// nothing there. isclosed stops any later list rebuild.
		/// </summary>
		private void readmsg_FormClosing(object sender, FormClosingEventArgs e)
		{
			if(sent_reading)
				if(m != null)
			Background.set_activity("Done",m.from,m.mid);
			sent_reading = false;
			can_close = true;

			try
			{
				web.Dispose();
				web = null;
			}
			catch (Exception x)
			{
				MessageBox.Show(x.ToString());
			}
			isclosed = true;

		}

		/// <summary>
		/// Shows browser load progress in the title as current/maximum, or Completed when the two
		/// are equal.
		/// </summary>
		private void web_ProgressChanged(object sender, WebBrowserProgressChangedEventArgs e)
		{
			StringBuilder builtString = new StringBuilder();
			if (e.CurrentProgress == e.MaximumProgress)
			{
				builtString.AppendFormat("Completed");
			}
			else
				builtString.AppendFormat("{0}/{1}", e.CurrentProgress, e.MaximumProgress);
			textadd = builtString.ToString();
		}

		private void openMailBoxToolStripMenuItem_Click(object sender, EventArgs e)
		{

		}
		private void splitContainer1_Panel1_MouseHover(object sender, EventArgs e)
		{

		}

		private void list_MouseHover(object sender, EventArgs e)
		{
		}

		
		private void splitContainer1_Panel2_MouseHover(object sender, EventArgs e)
		{

		}


		private void body_MouseHover(object sender, EventArgs e)
		{

		}

		private void list_MouseLeave(object sender, EventArgs e)
		{

		}
		/// <summary>
		/// Runs once per form: an existing column means the list is already set up. The 43-pixel
		/// image list sets the row height for the owner-drawn items, which paint their own icons.
		/// </summary>
		public void init_index()
		{
			if (list.Columns.Count > 0)
				return;
			list.Columns.Add("Main", 200, HorizontalAlignment.Left);
			ImageList x = new ImageList();
			x.Images.Add(new Bitmap(zalrador.Properties.Resources.let_new));
			x.ImageSize = new System.Drawing.Size(43, 43);
			list.SmallImageList = x;
			
			list_set_width();


		}
		/// <summary>
		/// Shows the wait cursor around update_items.
		/// </summary>
		public void update_items_noflicker()
		{
			this.Cursor = Cursors.WaitCursor;
			update_items();
			this.Cursor = Cursors.Arrow;
		}
		/// <summary>
		/// A changed search text is recorded and triggers a full rebuild; an unchanged one runs the
		/// incremental update_itemsx.
		/// </summary>
		public void update_items()
		{
			if (search_last != search.Text)
			{
				search_last = search.Text;
				reset_list();
				return;
			}
			else
			update_itemsx();
		}
		/// <summary>
		/// Incremental refresh against a copy of the folder's entries. Entries are indexed by
		/// mailbox and uid, duplicate keys being ignored. Each list item is matched to its live
		/// entry: it stays if the entry exists, is not hidden, not deleted and still matches the
		/// search, and it is redrawn with a fresh snapshot when its seen, answered, opened, replied
		/// or cached state differs. Items without a live entry are removed, deleted entries on show
		/// go through vanish_next, and entries never matched are appended; sorting and sizing run
		/// only when something was added.
		/// </summary>
		public void update_itemsx()
		{
			List<Mentry> entries = formmb.clone_msgs();
			bool xany = false;
			Dictionary<Mkey, Mentry> ld = new Dictionary<Mkey, Mentry>();
			int nset = 0;
			int ndel = 0;
			List<ListViewItem> remove_items = new List<ListViewItem>();
			stat.imsg("update_items running =================");
			/* Scan list of index and delete unused or removed uids */
			foreach (Mentry m in entries)
			{
				// used marks which live entries already have a list item; any left false
				// afterwards are new.
				m.used = false;
			}
			foreach (Mentry m in entries)
			{
				try
				{
					ld.Add(new Mkey(m.mb, m.uid), m);
				}
				catch
				{
				}
			}
			foreach (ListViewItem li in list.Items)
			{

				Mentry d = (Mentry)li.Tag;
				bool keep = false;

				Mentry m = null;
				try
				{
					m = ld[new Mkey(d.mb, d.uid)];
				}
				catch
				{
				}
				if (m != null)
				{
					m.used = true;
					if (hide_uid(m))
					{
						continue;
					}
					if (m.flags_deleted)
					{
						continue;
					}
					if (!search_match(d))
					{
						continue;
					}
					keep = true;
					if (m.flags_seen != d.flags_seen ||
					m.flags_answered != d.flags_answered ||
					m.flags_opened != d.flags_opened ||
					m.flags_replied != d.flags_replied ||
					m.iscached != d.iscached)
					{
						set_item(m, li);
						nset++;
						// The item keeps a copy, so the next pass can compare it with the live
						// entry again.
						li.Tag = new Mentry(m);
					}
				}
				if (!keep)
				{
					remove_items.Add(li);
				}
			}
			// A deleted entry that was listed moves the reader on if it was the open message, then
			// is hidden.
			foreach (Mentry m in entries)
			{
				if (m.used && m.flags_deleted)
				{
					vanish_next(m);
					ndel++;
				}
			}

			stat.imsg("update_items: Items to remove {0}", remove_items.ToArray().Count());
			foreach (ListViewItem li in remove_items)
			{
				list.Items.Remove(li);
			}
			/* Scan for new and add to end */
			foreach (Mentry m in entries)
			{
				if (hide_uid(m))
				{
					continue;
				}
				if (m.flags_deleted)
				{
					continue;
				}
				if (!m.used)
				{
					add_msg(m);
					xany = true;
				}
			}
			add_flush();
			stat.imsg("update_items finished, added {0} nset {1} ndel {2}", xany, nset, ndel);
			if (xany)
			{
				list_set_width();
				do_sort();
				stat.imsg("UPDATE: did list_set_width and sort");
			}
		}
		/// <summary>
		/// Chooses the icon index from the flags, later flags overriding earlier ones, plus one
		/// when the body is cached; Sent uses 8 or 9. A seen, answered, cached message gives 6 + 1
		/// = 7, and an unseen uncached one 0. Unseen items use the bold font. Properties are
		/// written only when they change, avoiding needless repaints.
		/// </summary>
		void set_item(Mentry m, ListViewItem lvi)
		{
			int newindex = 0;
			if (m.flags_seen)
				newindex = 2;
			if (m.flags_forwarded)
				newindex = 4;
			if (m.flags_answered)
				newindex = 6;
			if (m.iscached)
				newindex++;
			if (m.mb.foldername == "Sent")
			{
				newindex = 8;
				if(m.iscached)
					newindex++;
			}
			if (newindex != lvi.ImageIndex)
				lvi.ImageIndex = newindex;
			if (!m.flags_seen)
			{
				if (lvi.Font != boldfont)
					lvi.Font = boldfont;
			}
			else if (lvi.Font != list.Font)
				lvi.Font = list.Font;
		}
		/// <summary>
		/// Moves the pending items into the list with one AddRange and empties the queue; an empty
		/// queue does nothing.
		/// </summary>
		void add_flush()
		{
			if (add_ary.ToArray().Count() == 0)
				return;
			stat.imsg("add_flush adding {0} items", add_ary.ToArray().Count());
			list.Items.AddRange(add_ary.ToArray());
			add_ary.Clear();
		}
		/// <summary>
		/// Queues a list item for an entry that is not deleted, not hidden and matches the search.
		/// The parsed Date header is stored on the live entry before the copy is made, so the
		/// item's copy carries it for drawing; an unparsable date is logged and left as it was. The
		/// Tag copy is what update_itemsx compares with the live entry to spot flag changes.
		/// Entries in [Reminders] also refresh their reminder data.
		/// </summary>
		public void add_msg(Mentry m)
		{
			if (m.flags_deleted)
				return;
			if (hide_uid(m))
				return;
			if (!search_match(m))
				return;
			if (m.mb.foldername == "[Reminders]")
				Background.update_reminder(m);
			DateTime dt;

			try
			{
				dt = stat.string_to_date(m.get_header("Date"));
				m.datetime = dt;

			}
			catch
			{
				stat.imsg("Invalid date time ({0})", m.get_header("Date"));
			}
			ListViewItem lvi = new ListViewItem("");
			set_item(m, lvi);
			Mentry m2 = new Mentry(m);
			lvi.Tag = m2;
			
			add_ary.Add(lvi);
		}
		private void index_FormClosing(object sender, FormClosingEventArgs e)
		{
			can_close = true;

		}

		private void bk_done_get_some()
		{
			update_items_noflicker();
		}
		/// <summary>
		/// Hides a deleted entry. If it is the message on display, the reader first moves to the
		/// next message, or shows the blank page and hides a popup window when none follows.
		/// </summary>
		public void vanish_next(Mentry m)
		{
			if (mentry != null)
				if (m != null)
					if (m.sameas(mentry))
					{
						find_next(false);
						if (find_next_msg == null)
						{
							stat.imsg("vanish_next: no next message found");
							if (popup)
							{
								Visible = false;
								can_close = true;
							}
							set_blank();
						}
						else
						{
							stat.imsg("open_next called, so should work?");
							open_next();
						}
					}
			vanish(m);
		}
		/// <summary>
		/// Removes the first list item for the entry and adds the entry to hide_list, so later
		/// rebuilds keep it out; last_hide restarts the expiry that timer_Tick applies to
		/// hide_list.
		/// </summary>
		public void vanish(Mentry mv)
		{
			List<ListViewItem> remove_items = new List<ListViewItem>();
			foreach (ListViewItem li in list.Items)
			{
				Mentry m = (Mentry)(li.Tag);
				if (mv.sameas(m))
				{
					remove_items.Add(li);
					break;
				}
			}
			foreach (ListViewItem li in remove_items)
			{
				list.Items.Remove(li);
			}
			hide_list.Add(mv);
			last_hide = stat.time();
		}
		/// <summary>
		/// Shows plain text, switching the rich text box in and the browser out when needed.
		/// </summary>
		private void set_bodytext(string x)
		{
			body.Text = x;
			if (!body.Visible)
			{
				body.Visible = true;
				web.Visible = false;
			}
		}
		/// <summary>
		/// Runs every 200 ms and does the periodic work in a fixed order: close a freshly written
		/// HTML document once its time arrives, restart an update deferred while bg was busy,
		/// rebuild the folder menus after a folder edit, clear hide_list 3600 time units after the
		/// last hide, queue the Seen flag for the open message, update the Next button, rewrite the
		/// title, and refresh the index when the folder's modified counter changed. The last step
		/// is skipped while the folder is locked for updating.
		/// </summary>
		private void timer_Tick(object sender, EventArgs e)
		{
			try
			{
				if (!docbusy)
				{
					if (needclose > 0)
					{
						if (needclose <= stat.time())
						{
							stat.imsg("timer: closing the html document {0}", needclose);
							/* Close the doc to stop ActiveX control from busying the system */
							mshtml.IHTMLDocument2 doc2;
							doc2 = web.Document.DomDocument as IHTMLDocument2;
							needclose = 0;
							doc2.close();
						}
					}
				}
			}
			catch(Exception w)
			{
				stat.imsg("doc close failed {0}",w.ToString());
			}
			if (need_update)
			{
				if (!bg.IsBusy)
				{
					need_update = false;
					start_update();

				}
			}
			if (need_init)
			{
				need_init = false;
				init_folders();
			}
			int que_len = Background.que_count();

			
			update_face_button();
			if (stat.time() - last_hide > 3600)
				hide_list.Clear();
			// A server flag change is queued only when mb.set_seen returns true for the open
			// message.
			if (stat.time() - opened_time > 0)
			{
				if(mentry != null)
				if(mentry.mb != null)
				if (mentry.mb.set_seen(mentry.uid))
				{
					Background.que_add(new Bentry(Todo.set_flag, mentry.mb, mentry.uid, "\\Seen"));
				}
			}
			// Pending VIP messages take priority, shown with their count in bold red; otherwise
			// the button offers the next unread message, or is hidden when none remain.
			if(Background.has_message())
			{
				next.Text = String.Format("Next VIP {0}", Background.pending_count());
				if (!next.Font.Bold) next.Font = stat.bold(SystemFonts.MenuFont);
				next.ForeColor = Color.Red;
				next.Visible = true;
			}
			else
			{
				next.Text = String.Format("Next",Background.pending_count());
				if(unread_count()>0)
				{
					next.Text = String.Format("Next Unread {0}", unread_count());
					next.Visible = true;
				}else
					next.Visible = false;
					if (next.Font.Bold) next.Font = SystemFonts.MenuFont;
				next.ForeColor = Color.Black;
			}
			try
			{

				// The title shows account, folder, loaded and existing message counts, progress
				// text and status; an IMAP problem replaces it with its message. Errors here are
				// swallowed so the rest of the tick still runs.
				Text = String.Format("{0}/{1} nmsgs={2}/{3}, {4} {5}",
				formmb.ac.email, formmb.foldername,
				formmb.Count(), formmb.exists,
				progress.progress_text, textadd);
				if (getting_body)
					set_bodytext(progress_body);
				string s;
				if (!Imap.imap_ok(out s))
					this.Text = s;
			}
			catch
			{
			}
			if (formmb == null)
				return;
			if (formmb.update_locked)
				return;
			if (modified != formmb.modified)
			{
				stat.imsg("Modifed {0} {1} - DOING AN UPDATE.", modified, formmb.modified);
				modified = formmb.modified;
				search_folder = null;
				update_items();
			}
		}
		private void list_MouseHover_1(object sender, EventArgs e)
		{
		}
		private void list_MouseEnter(object sender, EventArgs e)
		{
		}

		private void list_MouseLeave_1(object sender, EventArgs e)
		{

		}

		private void list_SelectedIndexChanged(object sender, EventArgs e)
		{
		}

		private void split_MouseHover(object sender, EventArgs e)
		{
		}

		private void mfolder_MouseHover(object sender, EventArgs e)
		{
		}
		private void split_Panel1_MouseLeave(object sender, EventArgs e)
		{
			Point pt = PointToScreen(split.Location);
			stat.imsg("Panel1 Leaving cursor position {0} control location {1} ", Cursor.Position, pt);
			if(Cursor.Position.Y> pt.Y+20)
			{
			}
		}
		private void mfolder_Click(object sender, EventArgs e)
		{
		}

		private void body_MouseClick(object sender, MouseEventArgs e)
		{

		}
		/// <summary>
		/// Opens the clicked item only when exactly one item is selected and it is not already the
		/// open entry, leaving the selection as the user made it.
		/// </summary>
		private void list_open(object sender, MouseEventArgs e)
		{
			int count = 0;
			System.Windows.Forms.ListView.SelectedListViewItemCollection selected = list.SelectedItems;
			foreach (ListViewItem item in selected)
				count++;
			if (count != 1)
				return;
			foreach (ListViewItem item in list.Items)
			{
				Mentry me2;
				me2 = (Mentry)(item.Tag);
			}

			foreach (ListViewItem item in selected)
			{
				Mentry m;
				m = (Mentry)(item.Tag);
				if (m == mentry)
					return;
				open_message_noselect(m);
				return;
			}
			stat.imsg("No selected message found, drat");

		}

		/// <summary>
		/// A plain click opens the message; a click with Shift or Control alone only changes a
		/// multi-selection.
		/// </summary>
		private void list_MouseClick(object sender, MouseEventArgs e)
		{
			stat.imsg("Keys {0}", ModifierKeys);
			if (ModifierKeys != Keys.Shift && ModifierKeys != Keys.Control)
			{
				stat.imsg("doing a list_open");
				list_open(sender, e);
			}
			else
				stat.imsg("Not doing a list open");
		}

		private void rmovedone_Click(object sender, EventArgs e)
		{
			todo = myaction.Done;
			do_ok();
		}
		/// <summary>
		/// Moves every selected message to dest. The queue is wrapped in update_stop and
		/// update_start entries for the current folder, each item is hidden at once, and messages
		/// already in Trash are queued for deletion instead of a move. find_next runs first, while
		/// the current item is still listed, so open_next can then show what followed it.
		/// </summary>
		private void move_selected(string dest)
		{
			find_next(false);
			System.Windows.Forms.ListView.SelectedListViewItemCollection xcol = list.SelectedItems;
			Background.que_add(new Bentry(Todo.update_stop, formmb, 0, dest));

			foreach (ListViewItem item in xcol)
			{
				Mentry m;
				m = (Mentry)(item.Tag);
				int i = m.uid;
				stat.imsg("move_selected: Item selected {0} {1} to {2} ", m.uid, m.bodytext, dest);
				vanish(m);
				if (m.mb.foldername == "Trash")
				{
					Background.que_add(new Bentry(Todo.delete, m.mb, i, dest));
				}
				else
				{
					Background.que_add(new Bentry(Todo.move, m.mb, i, dest));
				}
			}
			Background.que_add(new Bentry(Todo.update_start, formmb, 0, dest));
			open_next();
		}
		/// <summary>
		/// Queues a copy of each selected message to dest between the same stop and start entries;
		/// nothing is hidden because the originals stay.
		/// </summary>
		private void copy_selected(string dest)
		{
			System.Windows.Forms.ListView.SelectedListViewItemCollection xcol = list.SelectedItems;
			Background.que_add(new Bentry(Todo.update_stop, formmb, 0, dest));
			foreach (ListViewItem item in xcol)
			{
				Mentry m;
				m = (Mentry)(item.Tag);
				int i= m.uid;
				Background.que_add(new Bentry(Todo.copy, m.mb, i, dest));
			}
			Background.que_add(new Bentry(Todo.update_start, formmb, 0, dest));
		}
		/// <summary>
		/// Opens only the first selected item.
		/// </summary>
		private void open_selected()
		{
			stat.imsg("OPEN SELECTED HAS OCCURRED");
			System.Windows.Forms.ListView.SelectedListViewItemCollection xcol = list.SelectedItems;
			foreach (ListViewItem item in xcol)
			{
				Mentry m;
				m = (Mentry)(item.Tag);
				open_message(m);
				break;
			}
		}

		private void rdelete_Click(object sender, EventArgs e)
		{
			move_selected("Trash");
		}

		private void risspam_Click(object sender, EventArgs e)
		{
			move_selected("Spam");
		}

		private void menu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{

		}

		private void rmenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}
		/// <summary>
		/// Shows (t true) or collapses the index. Collapsing saves the splitter distance, then
		/// moves the window right and narrows it by that distance so the reading pane stays in
		/// place; expanding reverses it. With the splitter at 303, a window at X 100 and width 783
		/// becomes X 403 and width 480. The left edge is clamped to zero and drawing is suspended
		/// during the change; the button text is updated even when nothing changes.
		/// </summary>
		public void show_index(bool t)
		{
			if (split.Panel1Collapsed)
			{
				TogIndex.Text = "<<";
			}
			else
			{
				TogIndex.Text = ">>";
			}
			if (t == split.Panel1Collapsed)
				return;
			stat.SuspendDrawing(this);
			stat.SuspendDrawing(split);
			stat.SuspendDrawing(split.Panel1);
			stat.SuspendDrawing(split.Panel2);
			stat.imsg("SHOW_INDEX: Setting collapsed to {0}", !t);
			bool val;
			val = !t;
			split.Panel1Collapsed = val;
			if (val)
			{
				distance = split.SplitterDistance;
				stat.imsg("size_save: distance {0}", distance);
				TogIndex.Text = "<<";
				Location = new Point(Location.X + split.SplitterDistance, Location.Y);
				Width = Width - split.SplitterDistance;
				stat.imsg("readmsg: distance: togglecollapsed {0}", distance);
			}
			else
			{
				TogIndex.Text = ">>";
				Location = new Point(Location.X - distance, Location.Y);
				Width = Width + distance;
				split.SplitterDistance = distance;
				stat.imsg("readmsg: distance: toggle open {0}", distance);
				stat.imsg("size_save: distance_set showindex {0} {1}", distance, split.SplitterDistance);
			}
			if (Location.X < 0)
			{
				Location = new Point(0, Location.Y);
			}
			if (!split.Panel1Collapsed)
				stat.ResumeDrawing(split.Panel1);
			stat.ResumeDrawing(split);
			stat.ResumeDrawing(this);
			stat.ResumeDrawing(split.Panel2);
		}
		/// <summary>
		/// Passes the collapsed state as the show flag, which inverts the current state.
		/// </summary>
		private void toggle_messages()
		{
			show_index(split.Panel1Collapsed);
		}
		private void openListToolStripMenuItem_Click(object sender, EventArgs e)
		{
			toggle_messages();
		}

		private void list_KeyPress(object sender, KeyPressEventArgs e)
		{
			int kc = e.KeyChar;
			stat.imsg("Key press {0}", kc);
		}
		/// <summary>
		/// When the pointer moves onto a link, shows its href in the floating hover box 120 pixels
		/// left of and 20 below the pointer. The text between href=" and the next quote is taken,
		/// the six characters of href=" being skipped; markup that does not parse this way is
		/// ignored. Moving onto any other element hides the box.
		/// </summary>
		public void mymouseover(object sender, HtmlElementEventArgs e)
		{
			HtmlElement he = e.ToElement;
			if (he != null)
			{
				if (he.TagName == "A")
				{
					try
					{
						string html = he.OuterHtml;
						int i;
						i = html.IndexOf("href=", 0, StringComparison.OrdinalIgnoreCase);
						string s2= html.Substring(i + 6);
						i = s2.IndexOf('"');
						s2 = s2.Substring(0, i);
						hover.Text = s2;
						Point hover_at = e.MousePosition;
						hover_at.Offset(-120,20);
						hover.Location = hover_at;
						hover.BringToFront();
					
						hover.Visible = true;
					}
					catch
					{
					}
				}
				else
					hover.Visible = false;
			}
		}
		/// <summary>
		/// Takes a generic EventArgs that must really be KeyEventArgs; Delete files the message as
		/// Done.
		/// </summary>
		public void mykeydown(object sender, EventArgs xe)
		{
			KeyEventArgs e;
			e = (KeyEventArgs)xe;
			stat.imsg("mykeydown evenet");
			if (e.KeyCode == Keys.Delete)
			{
				stat.imsg("mykeydown evenet - delete");
				todo = myaction.Done;
				do_ok();
				e.Handled = true;
			}
		}
		/// <summary>
		/// Delete in the list moves the message to Trash, unlike Delete in the reading pane, which
		/// files it as Done; Enter opens the selected message.
		/// </summary>
		private void list_KeyDown(object sender, KeyEventArgs e)
		{

			if (e.KeyCode == Keys.Delete)
			{
				stat.imsg("list_keydown  - delete");
				todo = myaction.Delete;
				do_ok();
				e.Handled = true;
			}
			if (e.KeyCode == Keys.Return)
			{
				open_selected();
				e.Handled = true;
			}
		}


		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			owner.do_exit();
		}

		private void closeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}
		/// <summary>
		/// Download progress callback for bgbody. Returning false aborts the download;
		/// abort_download is consumed, so one request stops one download.
		/// </summary>
		private bool mycb(int got, int tot)
		{
			if(tot == 0) tot = 1;
			progress_body = String.Format("Progress {0} of {1} {2:F2}%",
				stat.nice_size(got), stat.nice_size(tot), 100.0 * got / tot);
			stat.imsg("mycb: Progress call {0} of {1} ", got, tot);
			if (abort_download == true)
			{
				progress_body = "Aborted download";
				abort_download = false;
				return false;
			}
			return true;
		}
		/// <summary>
		/// Fetches the body of mentry, repeating the fetch when another message was opened
		/// meanwhile, so the result belongs to the entry open when the loop ends.
		/// </summary>
		private void bgbody_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			while (true)
			{
				Mentry c = mentry;
				progress.progress_text = "Getting message body";
				progress_body = "Starting Download";
				fetched_body = mentry.mb.get_body(mentry.uid,mycb);
				progress.progress_text = "Getting message body-Done";
				if (mentry == c)
					break;
			}
		}
		/// <summary>
		/// Back on the UI thread, shows the fetched body if there is one.
		/// </summary>
		private void bgbody_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			getting_body = false;
			if (fetched_body != null)
				set_msg(fetched_body);
			progress.progress_text = "Gotting message body completed";
		}

		private void layoutToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (split.Orientation == Orientation.Vertical)
			{
				split.Orientation = Orientation.Horizontal;
			}
			else
			{
				split.Orientation = Orientation.Vertical;
			}
		}

		private void list_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			stat.imsg("Sort on column {0}", e.Column);
			// Determine if clicked column is already the column that is 
			// being sorted.
			if (e.Column == lvwColumnSorter.SortColumn)
			{
				// Reverse the current sort direction for this column.
				if (lvwColumnSorter.Order == SortOrder.Ascending)
				{
					lvwColumnSorter.Order = SortOrder.Descending;
				}
				else
				{
					lvwColumnSorter.Order = SortOrder.Ascending;
				}
			}
			else
			{
				// Set the column number that is to be sorted; default to ascending.
				lvwColumnSorter.SortColumn = e.Column;
				lvwColumnSorter.Order = SortOrder.Ascending;
			}

			// Perform the sort with these new sort options.
			list.Sort();
		}
		private void do_sort()
		{
			list.Sort();
		}
		private void refreshToolStripMenuItem_Click(object sender, EventArgs e)
		{
			start_update();
		}
		private void split_Panel2_Paint(object sender, PaintEventArgs e)
		{

		}

		private void TogIndex_Click(object sender, EventArgs e)
		{
			toggle_messages();
		}

		private void refreshToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			start_update();
		}
		/// <summary>
		/// Marks every key as handled; Delete also files the message as Done.
		/// </summary>
		private void readmsg_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				stat.imsg("readmsg_keydown - delete");
				todo = myaction.Done;
				do_ok();
				e.Handled = true;
			}
			e.Handled = true;
		}

		private void body_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				todo = myaction.Done;
				do_ok();
				e.Handled = true;
			}
		}

		private void tasks_Click(object sender, EventArgs e)
		{

		}
		private int unread_count()
		{
			return formmb.unread_count();
		}

		/// <summary>
		/// Chooses the next message into find_next_msg. When asked for urgent mail, or when the
		/// index is collapsed, a pending VIP message wins and is_vip is set. With no current
		/// message the first list item is chosen. Otherwise the scan takes the first item after the
		/// current uid that is not selected, so items about to be moved are passed over.
		/// </summary>
		private void find_next(bool findurgent)
		{
			is_vip = false;
			find_next_msg = null;
			if (findurgent || split.Panel1Collapsed)
			{
				if (Background.has_message())
				{
					find_next_msg = Background.pending_last();
					is_vip = true;
					stat.imsg("find_next: chose pending message");
					return;
				}
			}
			bool found = false;
			if (msg == null)
			{
				foreach (ListViewItem item in list.Items)
				{
					Mentry p;
					p = (Mentry)(item.Tag);
					find_next_msg = new AMessage(p.mb, p.uid);
					return;
				}
			}
			else
			{
				found = false;
				foreach (ListViewItem item in list.Items)
				{
					Mentry m;
					m = (Mentry)(item.Tag);
					if (msg.uid == m.uid)
						found = true;
					else
						if (found)
						{
							if (item.Selected)
								continue;
							find_next_msg = new AMessage(m.mb, m.uid);
							return;
						}
				}
				found = true;
				foreach (ListViewItem item in list.Items)
				{
					Mentry m;
					m = (Mentry)(item.Tag);
					if (msg.uid == m.uid)
						found = true;
					else
						if (found)
						{
							if (item.Selected)
								continue;
							find_next_msg = new AMessage(m.mb,m.uid);
							return;
						}
				}
			}
		}
		/// <summary>
		/// Focuses the list and opens find_next_msg: in this window when it belongs to the same
		/// mailbox, otherwise through the owner, which opens its folder. No target, or one without
		/// a mailbox, shows the blank page.
		/// </summary>
		private void open_next()
		{
			stat.imsg("open_next called ===========");
			list.Focus();
			if (find_next_msg == null)
			{
				stat.imsg("set_blank");
				set_blank();

			}
			else
			{
				Mbox d;
				d = find_next_msg.mb;
				if (d == null)
				{
					stat.imsg("mb is null in find_next_msg");
					set_blank();
					return;
				}
				stat.imsg("open_next got to here");
				Mentry x = d.finduid(find_next_msg.uid);
				if(formmb == find_next_msg.mb)
					open_message(find_next_msg);
				else
				owner.open_folder(x);
				find_next_msg = null;
			}
		}

		/// <summary>
		/// The Next button looks for urgent mail first, then opens what it found.
		/// </summary>
		private void next_Click(object sender, EventArgs e)
		{
			find_next(true);
			open_next();
		}

		private void refresh_Click(object sender, EventArgs e)
		{
			start_update();
		}

		private void shutdownToolStripMenuItem_Click(object sender, EventArgs e)
		{
			owner.do_exit();
		}

		/// <summary>
		/// Runs only in the normal window state. During a drag the splitter distance captured at
		/// ResizeBegin is put back so the index keeps its width.
		/// </summary>
		private void readmsg_Resize(object sender, EventArgs e)
		{
			if(WindowState != FormWindowState.Normal)
			return;
			move_buttons();
			try
			{
				if (!split.Panel1Collapsed)
				{
					if(savewidth != 0)
					split.SplitterDistance = savewidth;
					stat.imsg("size_save: set from savewidth {0}", savewidth);
				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// Shows the search box and its buttons only while the index panel is visible.
		/// </summary>
		private void move_buttons()
		{
			int xdist = 0;
			if (!split.Panel1Collapsed)
			{
				xdist = split.SplitterDistance;
				
			}
			bool b;
			if (split.Panel1Collapsed)
				b = false;
			else
				b = true;
			search.Visible = b;
			searchall.Visible = b;
			searchbtn.Visible = b;
			all.Visible = b;
			if (xdist < 343)
				searchall.Visible = false;
			searchall.Visible = false;
		}
		private void split_SplitterMoved(object sender, SplitterEventArgs e)
		{
			move_buttons();
		}

		private void pictureBox1_Click(object sender, EventArgs e)
		{

		}

		private void refreshToolStripMenuItem1_Click_1(object sender, EventArgs e)
		{
			start_update();
		}

		/// <summary>
		/// Copies the rich text selection first, then, if the browser document has a text
		/// selection, puts that text on the clipboard in its place. Failures, such as a browser
		/// without a document, are only logged.
		/// </summary>
		private void copySelectedTextToolStripMenuItem_Click(object sender, EventArgs e)
		{
			body.Copy();
			try
			{
				IHTMLDocument2 doc = web.Document.DomDocument as IHTMLDocument2;
                IHTMLSelectionObject selection = doc.selection;
				
				if ( selection != null ) 
				{
					IHTMLTxtRange range = selection.createRange() as IHTMLTxtRange;
					
					if ( range != null ) 
					{
						Clipboard.SetDataObject(range.text, true);
					}
				}
			}
			catch(Exception x)
			{
				stat.imsg("Ignoring exception {0}", x.ToString());
			}
		}

		private void search_TextChanged(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// With search text and more than 200 items a full rebuild runs; otherwise the incremental
		/// update does. getmore is then shown when the server reports more messages than are
		/// loaded, for example 5000 existing against 1000 loaded.
		/// </summary>
		private void searchbtn_Click(object sender, EventArgs e)
		{
			if (search.Text.Length > 0)
			{
				if (list.Items.Count > 200)
				{
					reset_list();
					return;
				}
			}
			update_items_noflicker();
			if(formmb == null)
				getmore.Visible = true;
			else
			{
				if (formmb.exists > formmb.Count())
					getmore.Visible = true;
				else
					getmore.Visible = false;
			}
		}
		/// <summary>
		/// Starts a server-side search of the current folder on bg2 unless one is running; the wait
		/// cursor and Busy text stay until bg2 completes.
		/// </summary>
		private void searchall_Click(object sender, EventArgs e)
		{
			stat.imsg("bg2: runworkerasync");
			searchall.Text = "Busy...";
			update_items();
			if (!bg2.IsBusy)
				bg2.RunWorkerAsync(search.Text);
			this.Cursor = Cursors.WaitCursor;
		}
		/// <summary>
		/// Runs the IMAP search on the worker thread, then reports the elapsed time through the
		/// progress text.
		/// </summary>
		private void bg2_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			int start_time = stat.time();
			stat.imsg("bg2: dowork: starting");
			formmb.imap_search((string)e.Argument,isfulltext,out progress.progress_text);
			stat.imsg("bg2: dowork: finsihed");
			progress.progress_text = String.Format("Search took {0} seconds", 
				stat.time()-start_time);
		}

		/// <summary>
		/// Refreshes the list with the search results and resets isfulltext, which fulltxt_Click
		/// sets for a single run.
		/// </summary>
		private void bg2_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			stat.imsg("bg2: dowork completed nicely");
			update_items();
			searchall.Text = "SvrSearch";
			this.Cursor = Cursors.Default;
			isfulltext = false;
		}

		private void isspam_Click(object sender, EventArgs e)
		{
			todo = myaction.Isspam;
			do_ok();
		}

		/// <summary>
		/// Writes the raw message to message_&lt;n&gt;.txt in the user's documents folder and opens
		/// it. For a file-backed message the file text is used and n is the current time; otherwise
		/// n is the uid of the first selected item, whose body is fetched. Nothing happens when no
		/// text is found.
		/// </summary>
		private void raw_message_Click(object sender, EventArgs e)
		{
			Header h = null;
			int i = stat.time();
			stat.imsg("Raw_message click");
			string p = null;
			string saved_dir = System.Environment.GetFolderPath(
					  Environment.SpecialFolder.Personal);
			if (saved_file != null)
			{
				p = System.IO.File.ReadAllText(saved_file);
			}
			else
			{
				foreach (ListViewItem item in list.SelectedItems)
				{
					Mentry d = (Mentry)(item.Tag);
					i = d.uid;
					stat.imsg("Raw_message click = getting body of {0}", i);
					h = d.mb.get_body(i, null);
					p = h.header;
					break;
				}
			}
			if (p == null)
				return;
			string filename1 = String.Format("{0}\\message_{1}.txt", saved_dir, i);
			System.IO.StreamWriter writer = new System.IO.StreamWriter(filename1);
			try
			{
				writer.Write(p);
			}
			finally
			{
				if (writer != null)
					writer.Dispose();
			}
			Process.Start(filename1);
		}

		private void mfolder_Click_1(object sender, EventArgs e)
		{
		}
		private void shutdownToolStripMenuItem_Click_1(object sender, EventArgs e)
		{
			owner.do_exit();
		}
		private void menu_ItemClicked_1(object sender, ToolStripItemClickedEventArgs e)
		{
		}
        private void filemenu_Click(object sender, EventArgs e)
        {

		}

		private void composeNewEmailToolStripMenuItem_Click(object sender, EventArgs e)
		{
			owner.popup_send_message("", null, null, null, "", sendmail.Mode.Normal);
		}

		private void like_Click(object sender, EventArgs e)
		{
			if (m != null)
				Background.set_activity("Like", m.from, m.mid);
		}

		/// <summary>
		/// Opens a compose window in redirect mode for the open message, then marks it Seen.
		/// </summary>
		private void menu_redirect_Click(object sender, EventArgs e)
		{
			if (m == null)
				return;
			stat.imsg("reply body {0}", m.text.ToString());
			stat.imsg("MENU_REDIRECT_CLICKED");
			owner.popup_send_message("", mentry.mb, mentry, this.msg, "", sendmail.Mode.Redirect);
			todo = readmsg.myaction.Seen;
			do_ok();
		}

		/// <summary>
		/// A download request delays the timer's document close by three time units.
		/// </summary>
		private void web_FileDownload(object sender, EventArgs e)
		{
			stat.imsg("Download EVENT occuring {0}", e.ToString());
			needclose = stat.time() + 3;
		}

		/// <summary>
		/// Sets the search text and runs the update, which sees the new text and rebuilds the list.
		/// </summary>
		public void set_search(string x)
		{
			search.Text = x;
			update_items_noflicker();
		}

		private void all_Click(object sender, EventArgs e)
		{
			search.Text = "";
			update_items_noflicker();
		}

		private void search_SelectedIndexChanged(object sender, EventArgs e)
		{
			update_items();
		}

		/// <summary>
		/// Queues a copy of the selected messages into the special -Train Not Spam- folder; the
		/// originals stay.
		/// </summary>
		private void rnotspam_Click(object sender, EventArgs e)
		{
			copy_selected("-Train Not Spam-");
		}

		private void subject_Click(object sender, EventArgs e)
		{

		}

		private void attachmenu_Click(object sender, EventArgs e)
		{
		}

		private void rreply_Click(object sender, EventArgs e)
		{
			reply_Click(sender, e);
		}

		private void onstatus_Click(object sender, EventArgs e)
		{

		}

		private void replyall_SelectedIndexChanged(object sender, EventArgs e)
		{

		}

		private void moveto_Click_1(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Same as searchall_Click but with isfulltext set for this one search.
		/// </summary>
		private void fulltxt_Click(object sender, EventArgs e)
		{
			stat.imsg("bg2: runworkerasync");
			update_items();
			isfulltext = true;
			if (!bg2.IsBusy)
				bg2.RunWorkerAsync(search.Text);
			this.Cursor = Cursors.WaitCursor;
		}

		/// <summary>
		/// Adds an unknown sender as a favourite contact and offers to send them an invitation; an
		/// existing friend is unfriended instead. The button is refreshed afterwards.
		/// </summary>
		private void addfriend_Click(object sender, EventArgs e)
		{
			if (m == null)
				return;
			if (m.from == null)
				return;
			Friend f;
			f = Background.find_friend(stat.email_only(m.from));
			if (f == null)
			{
				Background.add_contact(m.from, true);
				if (MessageBox.Show(String.Format("Would you also like to send them an invitation to favourite you?"),
				String.Format("Send invitation?"),
				MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					Background.send_invitation(m.from);
				}
			}
			else Background.unfriend(m.from);
			update_face_button();
		}

		/// <summary>
		/// Worker: fetches the sender's picture using the primary account's online settings and, on
		/// success, renames the downloaded file to the name update_face_nonfriend looks for.
		/// </summary>
		private void bg4_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			string email_address;
			email_address = (string)e.Argument;
			Online o = new Online();
			Friends.setup_online(o, Background.ac.primary());
			stat.imsg("dowork: get picture for user {0}", email_address);
			if (o.get_picture(email_address))
			{
				System.IO.File.Move(Online.get_picture_name_new(email_address),
				Online.get_picture_name(email_address));

			}
		}

		/// <summary>
		/// Reruns the lookup so the downloaded picture replaces the placeholder.
		/// </summary>
		private void bg4_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			update_face_nonfriend();
		}

		/// <summary>
		/// Owner draw: selected rows get a light blue to white gradient before list_draw_mentry
		/// paints the content.
		/// </summary>
		private void list_DrawItem(object sender, DrawListViewItemEventArgs e)
		{
			int i;
			i = e.ItemIndex;
			e.DrawBackground();

			if (i >= 0)
				if (list.Items[i].Selected)
				{
					using (System.Drawing.Drawing2D.LinearGradientBrush b =
						new System.Drawing.Drawing2D.LinearGradientBrush(e.Bounds,
							System.Drawing.Color.LightBlue,
							System.Drawing.Color.WhiteSmoke,
							System.Drawing.Drawing2D.LinearGradientMode.Horizontal))
					{

						e.Graphics.FillRectangle(b, e.Bounds);

					}
				}
			Mentry m;
			m = (Mentry)e.Item.Tag;
			list_draw_mentry(e.Graphics, e.Bounds, m, e);
		}
		/// <summary>
		/// Paints one index row. Reminders get a yellow gradient, stronger when selected; the
		/// sender or recipient line is grey when the body is not cached, and bold marks unseen
		/// mail. A friend with an image has it drawn at the left with the text shifted right by its
		/// width. The right side shows the age or a due date, the size above 10000 bytes, and state
		/// icons.
		/// </summary>
		private void list_draw_mentry(System.Drawing.Graphics g, Rectangle bounds, Mentry m, DrawListViewItemEventArgs e)
		{
			if (m == null)
				return;
			int i = e.ItemIndex;
			string header = "From";
			string subject = m.get_header("Subject");
			string age = "";
			string size = "";
			string to_prefix = "";
			if (m.is_reminder)
			{
				Color c = Color.Yellow;
				if (!list.Items[i].Selected)
					c = Color.LightYellow;
				using (System.Drawing.Drawing2D.LinearGradientBrush b =
					new System.Drawing.Drawing2D.LinearGradientBrush(e.Bounds,
						c,
						System.Drawing.Color.WhiteSmoke,
						System.Drawing.Drawing2D.LinearGradientMode.Horizontal))
				{

					e.Graphics.FillRectangle(b, e.Bounds);

				}
			}
			string bt1 = "";
			if (m.bodytext != null)
				bt1 = m.bodytext;
			bt1 = stat.trim_eol(bt1);
			Rectangle bounds2;
			bounds2 = bounds;
			bounds.Offset(5, 0);
			age = stat.date_to_age(m.datetime);
			if (m.size > 10000)
			{
				size = stat.nice_size(m.size);
			}
			if(m.mb.foldername == "Sent")
			{
				header = "To";
				to_prefix = "To:";
			}
			string from  = stat.email_only(m.get_header("From"));
			Friend f;
			f = Background.find_friend(from);
			string s3 = to_prefix+ stat.brief_name(m.get_header(header));
			string brief_size = stat.nice_size2(m.size);
			string fs = String.Format("{0}", s3);
			string shortened;
			// Shows the subject with up to 120 body characters beneath, unless the subject already
			// contains the first ten body characters. A body shorter than ten characters makes
			// Substring throw, and the catch falls back to the subject alone.
			try
			{
				if (subject.Contains(bt1.Substring(0, 10)))
					shortened = subject;
				else
				{
					shortened = subject + "\n" + bt1.Substring(0, stat.min(bt1.Length, 120));
				}
			}
			catch
			{
				shortened = subject;
			}
			int yspace = 8;
			Rectangle boundx = bounds;
			Brush br = Brushes.Black;
			Brush br2 = new SolidBrush(Color.FromArgb(20,20,20));
			System.Drawing.StringFormat sl = new System.Drawing.StringFormat();
			Font bkfnt = list.Font;
			sl.Trimming = StringTrimming.EllipsisCharacter;
			sl.FormatFlags = StringFormatFlags.NoWrap;
			if (f != null)
				if (f.image == null)
					f = null;
			if (f != null)
				boundx.Offset(f.image.Width, 0);

			if (!m.flags_seen)
				bkfnt = boldfont;
			if (!m.iscached)
			{
				g.DrawString(fs, bkfnt, Brushes.Gray, boundx, sl);
			}
			else
				g.DrawString(fs, bkfnt, br, boundx, sl);
			boundx.Offset(new Point(0, yspace));
			boundx.Inflate(0, -yspace);
			g.DrawString(shortened, bkfnt ,br2,  boundx, StringFormat.GenericDefault);
			boundx = bounds;
			// Right-hand layout from the row's right edge: the age text starts 30 pixels in, or
			// 130 when a due date is shown, and the size sits 70 pixels further left. For a row at
			// X 0 and 300 wide, shifted 5 pixels, the age starts at 275 and the size at 205.
			boundx.Offset(boundx.Width - 30, 0);
			if(m.next_date != 0)
			{
				string repeat_text = "";
				if(m.when_repeat > 0)
					repeat_text = String.Format("Rep {0}", stat.nice_age_brief(m.when_repeat));
				age = String.Format("Due {0} {1}", stat.nice_when(m.next_date),repeat_text);
				stat.imsg("age string {0}", age);
				boundx.Offset(-100, 0);
			}
			g.DrawString(age, bkfnt, br, boundx, sl);
			if (size.Length > 0)
			{
					boundx.Offset(-70, 0);
					g.DrawString(size, bkfnt, br, boundx, sl);
			}
			boundx = bounds;
			// The replied mark, or the new-mail mark for unseen mail, sits 50 pixels from the
			// right, and the attachment mark 20 pixels further left for messages with attachments
			// or over 80000 bytes.
			boundx.Offset(boundx.Width - 50, 3);
			if (m.flags_answered)
			{
				Bitmap bmp = zalrador.Properties.Resources.replied;
				bmp.MakeTransparent(System.Drawing.Color.White);
				g.DrawImage(bmp, boundx.X, boundx.Y);
			}else
			if (!m.flags_seen)
			{
				Bitmap bmp = global::zalrador.Properties.Resources.let_new;
				g.DrawImage(bmp, boundx.X, boundx.Y);
			}
			boundx.Offset(-20, 0);
			if (m.has_attachments || m.size > 80000)
			{
				Bitmap bmp = zalrador.Properties.Resources.attached;
				g.DrawImage(bmp, boundx.X, boundx.Y);
			}
			boundx = bounds2;
			g.DrawLine(Pens.LightGray, boundx.Location.X, boundx.Location.Y + boundx.Height - 1, boundx.Location.X + boundx.Width, boundx.Location.Y + boundx.Height - 1);
			boundx = bounds;
			if (f != null)
			{
			g.DrawImageUnscaled(f.image, boundx.X, boundx.Y +5);
			}
			br2.Dispose();
			sl.Dispose();
		}
		private void list_Resize(object sender, EventArgs e)
		{
			list_set_width();
		}
		/// <summary>
		/// A width of -2 is the ListView convention for sizing a column to its header, which for
		/// the last column fills the remaining width; errors are ignored.
		/// </summary>
		private void list_set_width()
		{
			try
			{
				if (list.Columns == null)
					return;
				if (list.Columns.Count > 0)
				{
					list.Columns[0].Width = -2;
				}
			}
			catch
			{
			}
		}

		private void unfavourite_Click(object sender, EventArgs e)
		{

		}

		private void attached_Click(object sender, EventArgs e)
		{
			cmenu.Show(attached, 0, 0);
		}

		/// <summary>
		/// Every two seconds the browser is told to stop, ending any loading the page started.
		/// </summary>
		private void timerslow_Tick(object sender, EventArgs e)
		{
			if (web != null)
				web.Stop();
		}

		private void More_Click(object sender, EventArgs e)
		{
			rmenu.Show(More, 0, 0);
		}

		private void but_delete_Click(object sender, EventArgs e)
		{
			todo = myaction.Delete;
			do_ok();
		}

		/// <summary>
		/// Records the splitter distance before a drag resize so readmsg_Resize can hold it, and
		/// pauses index drawing until the resize ends.
		/// </summary>
		private void readmsg_ResizeBegin(object sender, EventArgs e)
		{
			savewidth = split.SplitterDistance;
			stat.imsg("size_save: savewidth {0}", savewidth);
			if (!split.Panel1Collapsed)
				stat.SuspendDrawing(split.Panel1);
		}

		private void readmsg_ResizeEnd(object sender, EventArgs e)
		{
			if (!split.Panel1Collapsed)
				stat.ResumeDrawing(split.Panel1);
			size_save();
			savewidth = 0;
		}
		/// <summary>
		/// Saves size, position and splitter distance to the settings, in the normal window state
		/// only. With the index collapsed the expanded geometry is saved instead, reversing
		/// show_index: X 403, width 480 and distance 303 are stored as X 100, width 783 and panel
		/// 303.
		/// </summary>
		private void size_save()
		{
			if(WindowState!=FormWindowState.Normal)
			return;
			Ini.read_size = Size;
			Ini.read_location = Location;
			Ini.read_panel = split.SplitterDistance;
			stat.imsg("size_save: width {0}", split.SplitterDistance);
			if (split.Panel1Collapsed)
			{
				Ini.read_location = new Point(Location.X - distance, Location.Y);
				Ini.read_size = new Size(Size.Width + distance, Size.Height);
				Ini.read_panel = distance;
				stat.imsg("size_save: width2 {0}", distance);
			}
			Ini.save();
		}
		private void done_Resize(object sender, EventArgs e)
		{

		}
		/// <summary>
		/// Splitter distance remembered while the index is collapsed; show_index restores it and
		/// size_save uses it to record the expanded window.
		/// </summary>
		private int distance = 0;

		/// <summary>
		/// The Done button is anchored bottom-right, so it moves whenever the window is resized;
		/// this saves the geometry after each such move.
		/// </summary>
		private void done_LocationChanged(object sender, EventArgs e)
		{
			if(WindowState!=FormWindowState.Normal)
			return;
		    size_save();
		}

		/// <summary>
		/// Enter in the search box applies the filter and marks the key handled.
		/// </summary>
		private void search_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r' || e.KeyChar=='\n')
			{
				this.update_items_noflicker();
				e.Handled = true;
			}
		}

		private void getmore_Click(object sender, EventArgs e)
		{
			moremenu.Show(getmore, 0,0);
		}
		/// <summary>
		/// Writes the last HTML shown to tempview.htm as UTF-8 and opens it with the default
		/// program.
		/// </summary>
		private void open_in_browser_Click(object sender, EventArgs e)
		{
			string aspath = stat.app("tempview.htm");
			File.WriteAllText(aspath, current_html, Encoding.UTF8);
			Process.Start(aspath);
		}

		private void train_as_spam_Click(object sender, EventArgs e)
		{
			move_selected("Spam");
		}
		/// <summary>
		/// Asks the next header pass to fetch 1000 messages; the sibling items ask for 5000 and
		/// 10000.
		/// </summary>
		private void messagesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			number_to_get = 1000;
			start_update();
		}

		private void messagesToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			number_to_get = 5000;
			start_update();
		}

		private void messagesToolStripMenuItem2_Click(object sender, EventArgs e)
		{
			number_to_get = 10000;
			start_update();
		}

		private void list_MouseHover_2(object sender, EventArgs e)
		{

		}

		private void NewMessage_Click(object sender, EventArgs e)
		{
			owner.popup_send_message("", null, null, null, "", sendmail.Mode.Normal);
		}

		/// <summary>
		/// Toggles the browser's own right-click menu, which the designer turns off so the form's
		/// menu is used.
		/// </summary>
		private void enableWebControlMenuToolStripMenuItem_Click(object sender, EventArgs e)
		{
			web.IsWebBrowserContextMenuEnabled = !web.IsWebBrowserContextMenuEnabled;
		}
	}
}
