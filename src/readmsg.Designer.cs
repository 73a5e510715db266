using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
namespace zalrador
{
	partial class readmsg
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(readmsg));
            this.reply = new System.Windows.Forms.Button();
            this.done = new System.Windows.Forms.Button();
            this.remind = new System.Windows.Forms.Button();
            this.times = new System.Windows.Forms.ListBox();
            this.body = new System.Windows.Forms.RichTextBox();
            this.rmenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.composeNewEmailToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copySelectedTextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.rreply = new System.Windows.Forms.ToolStripMenuItem();
            this.moveto = new System.Windows.Forms.ToolStripMenuItem();
            this.copyto = new System.Windows.Forms.ToolStripMenuItem();
            this.menu_redirect = new System.Windows.Forms.ToolStripMenuItem();
            this.train_as_spam = new System.Windows.Forms.ToolStripMenuItem();
            this.rdelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.rnotspam = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.raw_message = new System.Windows.Forms.ToolStripMenuItem();
            this.open_in_browser = new System.Windows.Forms.ToolStripMenuItem();
            this.enableWebControlMenuToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.web = new System.Windows.Forms.WebBrowser();
            this.bg = new System.ComponentModel.BackgroundWorker();
            this.refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.split = new System.Windows.Forms.SplitContainer();
            this.getmore = new System.Windows.Forms.Button();
            this.list = new System.Windows.Forms.ListView();
            this.searchbtn = new System.Windows.Forms.Button();
            this.searchall = new System.Windows.Forms.Button();
            this.search = new System.Windows.Forms.ComboBox();
            this.all = new System.Windows.Forms.Button();
            this.hover = new System.Windows.Forms.TextBox();
            this.but_delete = new System.Windows.Forms.Button();
            this.More = new System.Windows.Forms.Button();
            this.attached = new System.Windows.Forms.Button();
            this.addfriend = new System.Windows.Forms.Button();
            this.from = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.to = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.onstatus = new System.Windows.Forms.Label();
            this.face = new System.Windows.Forms.PictureBox();
            this.isspam = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.next = new System.Windows.Forms.Button();
            this.TogIndex = new System.Windows.Forms.Button();
            this.subject = new System.Windows.Forms.Label();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.bgbody = new System.ComponentModel.BackgroundWorker();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.attachmentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bg2 = new System.ComponentModel.BackgroundWorker();
            this.menu = new System.Windows.Forms.MenuStrip();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.NewMessage = new System.Windows.Forms.ToolStripMenuItem();
            this.bg4 = new System.ComponentModel.BackgroundWorker();
            this.fmenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ffavourite = new System.Windows.Forms.ToolStripMenuItem();
            this.unfavourite = new System.Windows.Forms.ToolStripMenuItem();
            this.cmenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.timerslow = new System.Windows.Forms.Timer(this.components);
            this.moremenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.messagesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.messagesToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.messagesToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.label3 = new System.Windows.Forms.Label();
            this.date = new System.Windows.Forms.Label();
            this.rmenu.SuspendLayout();
            this.split.Panel1.SuspendLayout();
            this.split.Panel2.SuspendLayout();
            this.split.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.face)).BeginInit();
            this.menu.SuspendLayout();
            this.fmenu.SuspendLayout();
            this.moremenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // reply
            // 
            this.reply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.reply.Location = new System.Drawing.Point(370, 402);
            this.reply.Name = "reply";
            this.reply.Size = new System.Drawing.Size(46, 23);
            this.reply.TabIndex = 1;
            this.reply.Text = "Reply";
            this.reply.UseVisualStyleBackColor = true;
            this.reply.Click += new System.EventHandler(this.reply_Click);
            // 
            // done
            // 
            this.done.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.done.Location = new System.Drawing.Point(419, 402);
            this.done.Name = "done";
            this.done.Size = new System.Drawing.Size(41, 23);
            this.done.TabIndex = 2;
            this.done.Text = "Done";
            this.done.UseVisualStyleBackColor = true;
            this.done.LocationChanged += new System.EventHandler(this.done_LocationChanged);
            this.done.Click += new System.EventHandler(this.done_Click);
            this.done.Resize += new System.EventHandler(this.done_Resize);
            // 
            // remind
            // 
            this.remind.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.remind.Image = global::zalrador.Properties.Resources.clock;
            this.remind.Location = new System.Drawing.Point(332, 402);
            this.remind.Name = "remind";
            this.remind.Size = new System.Drawing.Size(35, 23);
            this.remind.TabIndex = 5;
            this.remind.UseVisualStyleBackColor = true;
            this.remind.Click += new System.EventHandler(this.remind_Click);
            // 
            // times
            // 
            this.times.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.times.FormattingEnabled = true;
            this.times.Items.AddRange(new object[] {
            "More...",
            "30 Seconds",
            "5 Minutes",
            "10 Minutes",
            "30 Minutes",
            "1 Hour",
            "2 Hours",
            "4 Hours",
            "8 Hours",
            "1 Day",
            "7 Days",
            "1 Month"});
            this.times.Location = new System.Drawing.Point(288, 236);
            this.times.Name = "times";
            this.times.Size = new System.Drawing.Size(120, 160);
            this.times.TabIndex = 6;
            this.times.Visible = false;
            this.times.MouseClick += new System.Windows.Forms.MouseEventHandler(this.times_MouseClick);
            this.times.SelectedIndexChanged += new System.EventHandler(this.times_SelectedIndexChanged);
            // 
            // body
            // 
            this.body.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.body.ContextMenuStrip = this.rmenu;
            this.body.Location = new System.Drawing.Point(-1, 71);
            this.body.Name = "body";
            this.body.ReadOnly = true;
            this.body.Size = new System.Drawing.Size(462, 325);
            this.body.TabIndex = 8;
            this.body.Text = "";
            this.body.KeyDown += new System.Windows.Forms.KeyEventHandler(this.body_KeyDown);
            this.body.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.body_LinkClicked);
            this.body.MouseClick += new System.Windows.Forms.MouseEventHandler(this.body_MouseClick);
            this.body.MouseHover += new System.EventHandler(this.body_MouseHover);
            this.body.TextChanged += new System.EventHandler(this.body_TextChanged_1);
            // 
            // rmenu
            // 
            this.rmenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.composeNewEmailToolStripMenuItem,
            this.copySelectedTextToolStripMenuItem,
            this.toolStripSeparator2,
            this.rreply,
            this.moveto,
            this.copyto,
            this.menu_redirect,
            this.train_as_spam,
            this.rdelete,
            this.toolStripSeparator1,
            this.rnotspam,
            this.toolStripSeparator3,
            this.raw_message,
            this.open_in_browser,
            this.enableWebControlMenuToolStripMenuItem});
            this.rmenu.Name = "rmenu";
            this.rmenu.Size = new System.Drawing.Size(229, 286);
            this.rmenu.Opening += new System.ComponentModel.CancelEventHandler(this.rmenu_Opening);
            // 
            // composeNewEmailToolStripMenuItem
            // 
            this.composeNewEmailToolStripMenuItem.Name = "composeNewEmailToolStripMenuItem";
            this.composeNewEmailToolStripMenuItem.Size = new System.Drawing.Size(228, 22);
            this.composeNewEmailToolStripMenuItem.Text = "Compose New Email";
            this.composeNewEmailToolStripMenuItem.Click += new System.EventHandler(this.composeNewEmailToolStripMenuItem_Click);
            // 
            // copySelectedTextToolStripMenuItem
            // 
            this.copySelectedTextToolStripMenuItem.Name = "copySelectedTextToolStripMenuItem";
            this.copySelectedTextToolStripMenuItem.Size = new System.Drawing.Size(228, 22);
            this.copySelectedTextToolStripMenuItem.Text = "Copy Selected Text";
            this.copySelectedTextToolStripMenuItem.Click += new System.EventHandler(this.copySelectedTextToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(225, 6);
            // 
            // rreply
            // 
            this.rreply.Name = "rreply";
            this.rreply.Size = new System.Drawing.Size(228, 22);
            this.rreply.Text = "Reply";
            this.rreply.Click += new System.EventHandler(this.rreply_Click);
            // 
            // moveto
            // 
            this.moveto.Name = "moveto";
            this.moveto.Size = new System.Drawing.Size(228, 22);
            this.moveto.Text = "Move to Folder...";
            this.moveto.Click += new System.EventHandler(this.moveto_Click_1);
            // 
            // copyto
            // 
            this.copyto.Name = "copyto";
            this.copyto.Size = new System.Drawing.Size(228, 22);
            this.copyto.Text = "Copy to Folder...";
            // 
            // menu_redirect
            // 
            this.menu_redirect.Name = "menu_redirect";
            this.menu_redirect.Size = new System.Drawing.Size(228, 22);
            this.menu_redirect.Text = "Forward Attached";
            this.menu_redirect.Click += new System.EventHandler(this.menu_redirect_Click);
            // 
            // train_as_spam
            // 
            this.train_as_spam.Name = "train_as_spam";
            this.train_as_spam.Size = new System.Drawing.Size(228, 22);
            this.train_as_spam.Text = "Spam (Move to Spam Folder)";
            this.train_as_spam.Click += new System.EventHandler(this.train_as_spam_Click);
            // 
            // rdelete
            // 
            this.rdelete.Name = "rdelete";
            this.rdelete.Size = new System.Drawing.Size(228, 22);
            this.rdelete.Text = "Delete";
            this.rdelete.Click += new System.EventHandler(this.rdelete_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(225, 6);
            // 
            // rnotspam
            // 
            this.rnotspam.Name = "rnotspam";
            this.rnotspam.Size = new System.Drawing.Size(228, 22);
            this.rnotspam.Text = "Train as Not Spam";
            this.rnotspam.Click += new System.EventHandler(this.rnotspam_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(225, 6);
            // 
            // raw_message
            // 
            this.raw_message.Name = "raw_message";
            this.raw_message.Size = new System.Drawing.Size(228, 22);
            this.raw_message.Text = "View Raw Message";
            this.raw_message.Click += new System.EventHandler(this.raw_message_Click);
            // 
            // open_in_browser
            // 
            this.open_in_browser.Name = "open_in_browser";
            this.open_in_browser.Size = new System.Drawing.Size(228, 22);
            this.open_in_browser.Text = "Open In Browser";
            this.open_in_browser.Click += new System.EventHandler(this.open_in_browser_Click);
            // 
            // enableWebControlMenuToolStripMenuItem
            // 
            this.enableWebControlMenuToolStripMenuItem.Name = "enableWebControlMenuToolStripMenuItem";
            this.enableWebControlMenuToolStripMenuItem.Size = new System.Drawing.Size(228, 22);
            this.enableWebControlMenuToolStripMenuItem.Text = "Enable WebControl Menu";
            this.enableWebControlMenuToolStripMenuItem.Click += new System.EventHandler(this.enableWebControlMenuToolStripMenuItem_Click);
            // 
            // web
            // 
            this.web.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.web.ContextMenuStrip = this.rmenu;
            this.web.IsWebBrowserContextMenuEnabled = false;
            this.web.Location = new System.Drawing.Point(3, 71);
            this.web.MinimumSize = new System.Drawing.Size(20, 20);
            this.web.Name = "web";
            this.web.Size = new System.Drawing.Size(461, 325);
            this.web.TabIndex = 7;
            this.web.WebBrowserShortcutsEnabled = false;
            this.web.ProgressChanged += new System.Windows.Forms.WebBrowserProgressChangedEventHandler(this.web_ProgressChanged);
            this.web.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.web_Navigating);
            this.web.FileDownload += new System.EventHandler(this.web_FileDownload);
            this.web.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.web_PreviewKeyDown);
            this.web.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.web_DocumentCompleted);
            this.web.LocationChanged += new System.EventHandler(this.web_LocationChanged);
            this.web.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.web_Navigated);
            // 
            // bg
            // 
            this.bg.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bg_DoWork);
            this.bg.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bg_RunWorkerCompleted);
            // 
            // refreshToolStripMenuItem
            // 
            this.refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
            this.refreshToolStripMenuItem.Size = new System.Drawing.Size(58, 20);
            this.refreshToolStripMenuItem.Text = "Refresh";
            this.refreshToolStripMenuItem.Click += new System.EventHandler(this.refreshToolStripMenuItem_Click);
            // 
            // split
            // 
            this.split.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.split.Location = new System.Drawing.Point(0, 27);
            this.split.Name = "split";
            // 
            // split.Panel1
            // 
            this.split.Panel1.Controls.Add(this.getmore);
            this.split.Panel1.Controls.Add(this.list);
            this.split.Panel1.Controls.Add(this.searchbtn);
            this.split.Panel1.Controls.Add(this.searchall);
            this.split.Panel1.Controls.Add(this.search);
            this.split.Panel1.Controls.Add(this.all);
            this.split.Panel1.MouseLeave += new System.EventHandler(this.split_Panel1_MouseLeave);
            this.split.Panel1.MouseHover += new System.EventHandler(this.splitContainer1_Panel1_MouseHover);
            // 
            // split.Panel2
            // 
            this.split.Panel2.BackColor = System.Drawing.SystemColors.Control;
            this.split.Panel2.Controls.Add(this.date);
            this.split.Panel2.Controls.Add(this.label3);
            this.split.Panel2.Controls.Add(this.hover);
            this.split.Panel2.Controls.Add(this.but_delete);
            this.split.Panel2.Controls.Add(this.More);
            this.split.Panel2.Controls.Add(this.attached);
            this.split.Panel2.Controls.Add(this.addfriend);
            this.split.Panel2.Controls.Add(this.from);
            this.split.Panel2.Controls.Add(this.label4);
            this.split.Panel2.Controls.Add(this.to);
            this.split.Panel2.Controls.Add(this.label2);
            this.split.Panel2.Controls.Add(this.done);
            this.split.Panel2.Controls.Add(this.times);
            this.split.Panel2.Controls.Add(this.onstatus);
            this.split.Panel2.Controls.Add(this.face);
            this.split.Panel2.Controls.Add(this.isspam);
            this.split.Panel2.Controls.Add(this.label1);
            this.split.Panel2.Controls.Add(this.next);
            this.split.Panel2.Controls.Add(this.TogIndex);
            this.split.Panel2.Controls.Add(this.reply);
            this.split.Panel2.Controls.Add(this.subject);
            this.split.Panel2.Controls.Add(this.remind);
            this.split.Panel2.Controls.Add(this.web);
            this.split.Panel2.Controls.Add(this.body);
            this.split.Panel2.Paint += new System.Windows.Forms.PaintEventHandler(this.split_Panel2_Paint);
            this.split.Panel2.MouseHover += new System.EventHandler(this.splitContainer1_Panel2_MouseHover);
            this.split.Size = new System.Drawing.Size(771, 428);
            this.split.SplitterDistance = 303;
            this.split.TabIndex = 12;
            this.split.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.split_SplitterMoved);
            this.split.MouseHover += new System.EventHandler(this.split_MouseHover);
            // 
            // getmore
            // 
            this.getmore.Location = new System.Drawing.Point(244, 11);
            this.getmore.Name = "getmore";
            this.getmore.Size = new System.Drawing.Size(56, 23);
            this.getmore.TabIndex = 26;
            this.getmore.Text = "More";
            this.getmore.UseVisualStyleBackColor = true;
            this.getmore.Click += new System.EventHandler(this.getmore_Click);
            // 
            // list
            // 
            this.list.AllowColumnReorder = true;
            this.list.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.list.ContextMenuStrip = this.rmenu;
            this.list.FullRowSelect = true;
            this.list.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.list.HideSelection = false;
            this.list.Location = new System.Drawing.Point(0, 44);
            this.list.Name = "list";
            this.list.OwnerDraw = true;
            this.list.Size = new System.Drawing.Size(300, 384);
            this.list.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.list.TabIndex = 0;
            this.list.UseCompatibleStateImageBehavior = false;
            this.list.View = System.Windows.Forms.View.Details;
            this.list.Resize += new System.EventHandler(this.list_Resize);
            this.list.MouseClick += new System.Windows.Forms.MouseEventHandler(this.list_MouseClick);
            this.list.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.list_DrawItem);
            this.list.SelectedIndexChanged += new System.EventHandler(this.list_SelectedIndexChanged);
            this.list.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.list_ColumnClick);
            this.list.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.list_KeyPress);
            this.list.KeyDown += new System.Windows.Forms.KeyEventHandler(this.list_KeyDown);
            this.list.MouseHover += new System.EventHandler(this.list_MouseHover_2);
            // 
            // searchbtn
            // 
            this.searchbtn.Location = new System.Drawing.Point(183, 11);
            this.searchbtn.Name = "searchbtn";
            this.searchbtn.Size = new System.Drawing.Size(55, 23);
            this.searchbtn.TabIndex = 19;
            this.searchbtn.Text = "Search";
            this.searchbtn.UseVisualStyleBackColor = true;
            this.searchbtn.Click += new System.EventHandler(this.searchbtn_Click);
            // 
            // searchall
            // 
            this.searchall.Location = new System.Drawing.Point(291, 11);
            this.searchall.Name = "searchall";
            this.searchall.Size = new System.Drawing.Size(75, 23);
            this.searchall.TabIndex = 20;
            this.searchall.Text = "SvrSearch";
            this.searchall.UseVisualStyleBackColor = true;
            this.searchall.Click += new System.EventHandler(this.searchall_Click);
            // 
            // search
            // 
            this.search.FormattingEnabled = true;
            this.search.Location = new System.Drawing.Point(49, 11);
            this.search.Name = "search";
            this.search.Size = new System.Drawing.Size(128, 21);
            this.search.Sorted = true;
            this.search.TabIndex = 25;
            this.search.SelectedIndexChanged += new System.EventHandler(this.search_SelectedIndexChanged);
            this.search.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.search_KeyPress);
            // 
            // all
            // 
            this.all.Location = new System.Drawing.Point(12, 11);
            this.all.Name = "all";
            this.all.Size = new System.Drawing.Size(31, 23);
            this.all.TabIndex = 24;
            this.all.Text = "All";
            this.all.UseVisualStyleBackColor = true;
            this.all.Click += new System.EventHandler(this.all_Click);
            // 
            // hover
            // 
            this.hover.BackColor = System.Drawing.SystemColors.InactiveCaption;
            this.hover.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.hover.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.hover.Location = new System.Drawing.Point(19, 112);
            this.hover.Name = "hover";
            this.hover.Size = new System.Drawing.Size(374, 22);
            this.hover.TabIndex = 33;
            this.hover.Visible = false;
            // 
            // but_delete
            // 
            this.but_delete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.but_delete.Image = global::zalrador.Properties.Resources.trashcan_full;
            this.but_delete.Location = new System.Drawing.Point(297, 402);
            this.but_delete.Name = "but_delete";
            this.but_delete.Size = new System.Drawing.Size(32, 23);
            this.but_delete.TabIndex = 32;
            this.but_delete.UseVisualStyleBackColor = true;
            this.but_delete.Click += new System.EventHandler(this.but_delete_Click);
            // 
            // More
            // 
            this.More.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.More.Location = new System.Drawing.Point(182, 401);
            this.More.Name = "More";
            this.More.Size = new System.Drawing.Size(34, 23);
            this.More.TabIndex = 31;
            this.More.Text = "...";
            this.More.UseVisualStyleBackColor = true;
            this.More.Click += new System.EventHandler(this.More_Click);
            // 
            // attached
            // 
            this.attached.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.attached.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.attached.ForeColor = System.Drawing.Color.DarkGreen;
            this.attached.Location = new System.Drawing.Point(79, 401);
            this.attached.Name = "attached";
            this.attached.Size = new System.Drawing.Size(95, 23);
            this.attached.TabIndex = 30;
            this.attached.Text = "Attached";
            this.attached.UseVisualStyleBackColor = true;
            this.attached.Click += new System.EventHandler(this.attached_Click);
            // 
            // addfriend
            // 
            this.addfriend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.addfriend.BackColor = System.Drawing.SystemColors.Control;
            this.addfriend.Location = new System.Drawing.Point(385, 3);
            this.addfriend.Name = "addfriend";
            this.addfriend.Size = new System.Drawing.Size(72, 23);
            this.addfriend.TabIndex = 29;
            this.addfriend.Text = "+Favourite";
            this.addfriend.UseVisualStyleBackColor = false;
            this.addfriend.Click += new System.EventHandler(this.addfriend_Click);
            // 
            // from
            // 
            this.from.AutoSize = true;
            this.from.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.from.Location = new System.Drawing.Point(122, 6);
            this.from.Name = "from";
            this.from.Size = new System.Drawing.Size(31, 13);
            this.from.TabIndex = 28;
            this.from.Text = "xxxx";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.label4.Location = new System.Drawing.Point(70, 22);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(23, 13);
            this.label4.TabIndex = 27;
            this.label4.Text = "To:";
            // 
            // to
            // 
            this.to.AutoSize = true;
            this.to.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.to.Location = new System.Drawing.Point(122, 22);
            this.to.Name = "to";
            this.to.Size = new System.Drawing.Size(31, 13);
            this.to.TabIndex = 26;
            this.to.Text = "xxxx";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.label2.Location = new System.Drawing.Point(70, 6);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(33, 13);
            this.label2.TabIndex = 24;
            this.label2.Text = "From:";
            // 
            // onstatus
            // 
            this.onstatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.onstatus.AutoSize = true;
            this.onstatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.onstatus.Location = new System.Drawing.Point(382, 29);
            this.onstatus.Name = "onstatus";
            this.onstatus.Size = new System.Drawing.Size(47, 13);
            this.onstatus.TabIndex = 14;
            this.onstatus.Text = "onstatus";
            this.onstatus.Visible = false;
            this.onstatus.Click += new System.EventHandler(this.onstatus_Click);
            // 
            // face
            // 
            this.face.Location = new System.Drawing.Point(3, 2);
            this.face.Name = "face";
            this.face.Size = new System.Drawing.Size(66, 66);
            this.face.TabIndex = 13;
            this.face.TabStop = false;
            this.face.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // isspam
            // 
            this.isspam.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.isspam.Location = new System.Drawing.Point(219, 402);
            this.isspam.Name = "isspam";
            this.isspam.Size = new System.Drawing.Size(75, 23);
            this.isspam.TabIndex = 21;
            this.isspam.Text = "Is Spam";
            this.isspam.UseVisualStyleBackColor = true;
            this.isspam.Click += new System.EventHandler(this.isspam_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.label1.Location = new System.Drawing.Point(70, 38);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 11;
            this.label1.Text = "Subject:";
            // 
            // next
            // 
            this.next.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.next.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.next.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.next.ForeColor = System.Drawing.Color.DarkRed;
            this.next.Location = new System.Drawing.Point(38, 401);
            this.next.Name = "next";
            this.next.Size = new System.Drawing.Size(72, 23);
            this.next.TabIndex = 16;
            this.next.Text = "Urgent";
            this.next.UseVisualStyleBackColor = true;
            this.next.Click += new System.EventHandler(this.next_Click);
            // 
            // TogIndex
            // 
            this.TogIndex.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.TogIndex.Location = new System.Drawing.Point(6, 401);
            this.TogIndex.Name = "TogIndex";
            this.TogIndex.Size = new System.Drawing.Size(32, 23);
            this.TogIndex.TabIndex = 14;
            this.TogIndex.Text = ">>";
            this.TogIndex.UseVisualStyleBackColor = true;
            this.TogIndex.Click += new System.EventHandler(this.TogIndex_Click);
            // 
            // subject
            // 
            this.subject.AutoSize = true;
            this.subject.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.subject.Location = new System.Drawing.Point(122, 38);
            this.subject.Name = "subject";
            this.subject.Size = new System.Drawing.Size(31, 13);
            this.subject.TabIndex = 9;
            this.subject.Text = "xxxx";
            this.subject.Click += new System.EventHandler(this.subject_Click);
            // 
            // timer
            // 
            this.timer.Enabled = true;
            this.timer.Interval = 200;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // bgbody
            // 
            this.bgbody.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgbody_DoWork);
            this.bgbody.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgbody_RunWorkerCompleted);
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // attachmentsToolStripMenuItem
            // 
            this.attachmentsToolStripMenuItem.Name = "attachmentsToolStripMenuItem";
            this.attachmentsToolStripMenuItem.Size = new System.Drawing.Size(87, 20);
            this.attachmentsToolStripMenuItem.Text = "Attachments";
            // 
            // bg2
            // 
            this.bg2.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bg2_DoWork);
            this.bg2.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bg2_RunWorkerCompleted);
            // 
            // menu
            // 
            this.menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1,
            this.NewMessage});
            this.menu.Location = new System.Drawing.Point(0, 0);
            this.menu.Name = "menu";
            this.menu.Size = new System.Drawing.Size(783, 24);
            this.menu.TabIndex = 22;
            this.menu.Text = "menuStrip1";
            this.menu.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.menu_ItemClicked_1);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(12, 20);
            // 
            // NewMessage
            // 
            this.NewMessage.Image = global::zalrador.Properties.Resources.let_open;
            this.NewMessage.Name = "NewMessage";
            this.NewMessage.Size = new System.Drawing.Size(28, 20);
            this.NewMessage.Click += new System.EventHandler(this.NewMessage_Click);
            // 
            // bg4
            // 
            this.bg4.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bg4_DoWork);
            this.bg4.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bg4_RunWorkerCompleted);
            // 
            // fmenu
            // 
            this.fmenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ffavourite,
            this.unfavourite});
            this.fmenu.Name = "fmenu";
            this.fmenu.Size = new System.Drawing.Size(178, 48);
            // 
            // ffavourite
            // 
            this.ffavourite.Name = "ffavourite";
            this.ffavourite.Size = new System.Drawing.Size(177, 22);
            this.ffavourite.Text = "Favourite Folder";
            // 
            // unfavourite
            // 
            this.unfavourite.Name = "unfavourite";
            this.unfavourite.Size = new System.Drawing.Size(177, 22);
            this.unfavourite.Text = "Un Favourite Folder";
            this.unfavourite.Click += new System.EventHandler(this.unfavourite_Click);
            // 
            // cmenu
            // 
            this.cmenu.Name = "cmenu";
            this.cmenu.Size = new System.Drawing.Size(61, 4);
            // 
            // timerslow
            // 
            this.timerslow.Enabled = true;
            this.timerslow.Interval = 2000;
            this.timerslow.Tick += new System.EventHandler(this.timerslow_Tick);
            // 
            // moremenu
            // 
            this.moremenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.messagesToolStripMenuItem,
            this.messagesToolStripMenuItem1,
            this.messagesToolStripMenuItem2});
            this.moremenu.Name = "moremenu";
            this.moremenu.Size = new System.Drawing.Size(159, 70);
            // 
            // messagesToolStripMenuItem
            // 
            this.messagesToolStripMenuItem.Name = "messagesToolStripMenuItem";
            this.messagesToolStripMenuItem.Size = new System.Drawing.Size(158, 22);
            this.messagesToolStripMenuItem.Text = "1000 Messages";
            this.messagesToolStripMenuItem.Click += new System.EventHandler(this.messagesToolStripMenuItem_Click);
            // 
            // messagesToolStripMenuItem1
            // 
            this.messagesToolStripMenuItem1.Name = "messagesToolStripMenuItem1";
            this.messagesToolStripMenuItem1.Size = new System.Drawing.Size(158, 22);
            this.messagesToolStripMenuItem1.Text = "5000 Messages";
            this.messagesToolStripMenuItem1.Click += new System.EventHandler(this.messagesToolStripMenuItem1_Click);
            // 
            // messagesToolStripMenuItem2
            // 
            this.messagesToolStripMenuItem2.Name = "messagesToolStripMenuItem2";
            this.messagesToolStripMenuItem2.Size = new System.Drawing.Size(158, 22);
            this.messagesToolStripMenuItem2.Text = "10000 Messages";
            this.messagesToolStripMenuItem2.Click += new System.EventHandler(this.messagesToolStripMenuItem2_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.label3.Location = new System.Drawing.Point(70, 54);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(33, 13);
            this.label3.TabIndex = 34;
            this.label3.Text = "Date:";
            // 
            // date
            // 
            this.date.AutoSize = true;
            this.date.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.date.Location = new System.Drawing.Point(122, 54);
            this.date.Name = "date";
            this.date.Size = new System.Drawing.Size(31, 13);
            this.date.TabIndex = 35;
            this.date.Text = "xxxx";
            // 
            // readmsg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(783, 458);
            this.ContextMenuStrip = this.rmenu;
            this.Controls.Add(this.split);
            this.Controls.Add(this.menu);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menu;
            this.Name = "readmsg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "readmsg";
            this.Load += new System.EventHandler(this.readmsg_Load);
            this.ResizeBegin += new System.EventHandler(this.readmsg_ResizeBegin);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.readmsg_MouseClick);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.readmsg_FormClosing);
            this.Resize += new System.EventHandler(this.readmsg_Resize);
            this.ResizeEnd += new System.EventHandler(this.readmsg_ResizeEnd);
            this.rmenu.ResumeLayout(false);
            this.split.Panel1.ResumeLayout(false);
            this.split.Panel2.ResumeLayout(false);
            this.split.Panel2.PerformLayout();
            this.split.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.face)).EndInit();
            this.menu.ResumeLayout(false);
            this.menu.PerformLayout();
            this.fmenu.ResumeLayout(false);
            this.moremenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion
	}
}
