namespace zalrador
{
    partial class Suggest
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.combo = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.add = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.suggestions_list = new System.Windows.Forms.ListBox();
            this.r_suggestions = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.sug_favourite = new System.Windows.Forms.ToolStripMenuItem();
            this.sug_friend = new System.Windows.Forms.ToolStripMenuItem();
            this.button1 = new System.Windows.Forms.Button();
            this.tab = new System.Windows.Forms.TabControl();
            this.tabfavourites = new System.Windows.Forms.TabPage();
            this.favourites_list = new System.Windows.Forms.ListBox();
            this.r_favourites = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.fav_unfavourite = new System.Windows.Forms.ToolStripMenuItem();
            this.fav_delete = new System.Windows.Forms.ToolStripMenuItem();
            this.tabfriends = new System.Windows.Forms.TabPage();
            this.friends_list = new System.Windows.Forms.ListBox();
            this.r_friends = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.friend_favourite = new System.Windows.Forms.ToolStripMenuItem();
            this.friend_delete = new System.Windows.Forms.ToolStripMenuItem();
            this.tabsuggest = new System.Windows.Forms.TabPage();
            this.tabcontacts = new System.Windows.Forms.TabPage();
            this.all_list = new System.Windows.Forms.ListBox();
            this.r_all = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.all_favourite = new System.Windows.Forms.ToolStripMenuItem();
            this.all_friend = new System.Windows.Forms.ToolStripMenuItem();
            this.aname = new System.Windows.Forms.TextBox();
            this.aemail = new System.Windows.Forms.TextBox();
            this.manual_add = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.r_suggestions.SuspendLayout();
            this.tab.SuspendLayout();
            this.tabfavourites.SuspendLayout();
            this.r_favourites.SuspendLayout();
            this.tabfriends.SuspendLayout();
            this.r_friends.SuspendLayout();
            this.tabsuggest.SuspendLayout();
            this.tabcontacts.SuspendLayout();
            this.r_all.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // combo
            // 
            this.combo.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.combo.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.combo.FormattingEnabled = true;
            this.combo.Location = new System.Drawing.Point(63, 20);
            this.combo.Name = "combo";
            this.combo.Size = new System.Drawing.Size(275, 21);
            this.combo.TabIndex = 1;
            this.combo.SelectedIndexChanged += new System.EventHandler(this.combo_SelectedIndexChanged);
            this.combo.TextChanged += new System.EventHandler(this.combo_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(27, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Find";
            // 
            // add
            // 
            this.add.Location = new System.Drawing.Point(361, 20);
            this.add.Name = "add";
            this.add.Size = new System.Drawing.Size(75, 23);
            this.add.TabIndex = 3;
            this.add.Text = "Add";
            this.add.UseVisualStyleBackColor = true;
            this.add.Click += new System.EventHandler(this.add_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.add);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.combo);
            this.groupBox1.Location = new System.Drawing.Point(6, 14);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(447, 55);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Search list of addresses in Sent folder";
            // 
            // suggestions_list
            // 
            this.suggestions_list.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.suggestions_list.ContextMenuStrip = this.r_suggestions;
            this.suggestions_list.FormattingEnabled = true;
            this.suggestions_list.Location = new System.Drawing.Point(6, 7);
            this.suggestions_list.Name = "suggestions_list";
            this.suggestions_list.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.suggestions_list.Size = new System.Drawing.Size(411, 238);
            this.suggestions_list.TabIndex = 4;
            this.suggestions_list.SelectedIndexChanged += new System.EventHandler(this.list_SelectedIndexChanged);
            this.suggestions_list.DoubleClick += new System.EventHandler(this.done_Click);
            this.suggestions_list.MouseDown += new System.Windows.Forms.MouseEventHandler(this.suggestions_list_MouseDown);
            // 
            // r_suggestions
            // 
            this.r_suggestions.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sug_favourite,
            this.sug_friend});
            this.r_suggestions.Name = "r_suggestions";
            this.r_suggestions.Size = new System.Drawing.Size(124, 48);
            this.r_suggestions.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // sug_favourite
            // 
            this.sug_favourite.Name = "sug_favourite";
            this.sug_favourite.Size = new System.Drawing.Size(123, 22);
            this.sug_favourite.Text = "Favourite";
            this.sug_favourite.Click += new System.EventHandler(this.sug_favourite_Click);
            // 
            // sug_friend
            // 
            this.sug_friend.Name = "sug_friend";
            this.sug_friend.Size = new System.Drawing.Size(123, 22);
            this.sug_friend.Text = "Contact";
            this.sug_friend.Click += new System.EventHandler(this.r_friend_Click);
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button1.Location = new System.Drawing.Point(6, 443);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(98, 23);
            this.button1.TabIndex = 5;
            this.button1.Text = "Close Window";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // tab
            // 
            this.tab.Controls.Add(this.tabfavourites);
            this.tab.Controls.Add(this.tabfriends);
            this.tab.Controls.Add(this.tabsuggest);
            this.tab.Controls.Add(this.tabcontacts);
            this.tab.Location = new System.Drawing.Point(6, 153);
            this.tab.Name = "tab";
            this.tab.SelectedIndex = 0;
            this.tab.Size = new System.Drawing.Size(431, 277);
            this.tab.TabIndex = 6;
            this.tab.DoubleClick += new System.EventHandler(this.tab_DoubleClick);
            this.tab.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tab_MouseDown);
            this.tab.SelectedIndexChanged += new System.EventHandler(this.tab_SelectedIndexChanged);
            // 
            // tabfavourites
            // 
            this.tabfavourites.Controls.Add(this.favourites_list);
            this.tabfavourites.Location = new System.Drawing.Point(4, 22);
            this.tabfavourites.Name = "tabfavourites";
            this.tabfavourites.Padding = new System.Windows.Forms.Padding(3);
            this.tabfavourites.Size = new System.Drawing.Size(423, 251);
            this.tabfavourites.TabIndex = 1;
            this.tabfavourites.Text = "Favourites";
            this.tabfavourites.UseVisualStyleBackColor = true;
            // 
            // favourites_list
            // 
            this.favourites_list.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.favourites_list.ContextMenuStrip = this.r_favourites;
            this.favourites_list.FormattingEnabled = true;
            this.favourites_list.Location = new System.Drawing.Point(3, 10);
            this.favourites_list.Name = "favourites_list";
            this.favourites_list.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.favourites_list.Size = new System.Drawing.Size(417, 238);
            this.favourites_list.Sorted = true;
            this.favourites_list.TabIndex = 1;
            this.favourites_list.SelectedIndexChanged += new System.EventHandler(this.favourites_list_SelectedIndexChanged);
            this.favourites_list.DoubleClick += new System.EventHandler(this.favourites_list_DoubleClick);
            this.favourites_list.MouseDown += new System.Windows.Forms.MouseEventHandler(this.favourites_list_MouseDown);
            // 
            // r_favourites
            // 
            this.r_favourites.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fav_unfavourite,
            this.fav_delete});
            this.r_favourites.Name = "rmenu";
            this.r_favourites.Size = new System.Drawing.Size(139, 48);
            this.r_favourites.Opening += new System.ComponentModel.CancelEventHandler(this.r_favourites_Opening);
            // 
            // fav_unfavourite
            // 
            this.fav_unfavourite.Name = "fav_unfavourite";
            this.fav_unfavourite.Size = new System.Drawing.Size(138, 22);
            this.fav_unfavourite.Text = "UnFavourite";
            this.fav_unfavourite.Click += new System.EventHandler(this.fav_unfav_click);
            // 
            // fav_delete
            // 
            this.fav_delete.Name = "fav_delete";
            this.fav_delete.Size = new System.Drawing.Size(138, 22);
            this.fav_delete.Text = "Delete";
            this.fav_delete.Click += new System.EventHandler(this.fav_delete_Click);
            // 
            // tabfriends
            // 
            this.tabfriends.Controls.Add(this.friends_list);
            this.tabfriends.Location = new System.Drawing.Point(4, 22);
            this.tabfriends.Name = "tabfriends";
            this.tabfriends.Size = new System.Drawing.Size(423, 251);
            this.tabfriends.TabIndex = 3;
            this.tabfriends.Text = "Contacts";
            this.tabfriends.UseVisualStyleBackColor = true;
            // 
            // friends_list
            // 
            this.friends_list.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.friends_list.ContextMenuStrip = this.r_friends;
            this.friends_list.FormattingEnabled = true;
            this.friends_list.Location = new System.Drawing.Point(3, 4);
            this.friends_list.Name = "friends_list";
            this.friends_list.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.friends_list.Size = new System.Drawing.Size(417, 238);
            this.friends_list.Sorted = true;
            this.friends_list.TabIndex = 0;
            this.friends_list.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
            this.friends_list.DoubleClick += new System.EventHandler(this.friends_list_DoubleClick);
            this.friends_list.MouseDown += new System.Windows.Forms.MouseEventHandler(this.friends_list_MouseDown);
            // 
            // r_friends
            // 
            this.r_friends.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.friend_favourite,
            this.friend_delete});
            this.r_friends.Name = "rmenu";
            this.r_friends.Size = new System.Drawing.Size(124, 48);
            // 
            // friend_favourite
            // 
            this.friend_favourite.Name = "friend_favourite";
            this.friend_favourite.Size = new System.Drawing.Size(123, 22);
            this.friend_favourite.Text = "Favourite";
            this.friend_favourite.Click += new System.EventHandler(this.friend_favourite_Click);
            // 
            // friend_delete
            // 
            this.friend_delete.Name = "friend_delete";
            this.friend_delete.Size = new System.Drawing.Size(123, 22);
            this.friend_delete.Text = "Delete";
            this.friend_delete.Click += new System.EventHandler(this.friend_delete_Click);
            // 
            // tabsuggest
            // 
            this.tabsuggest.Controls.Add(this.suggestions_list);
            this.tabsuggest.Location = new System.Drawing.Point(4, 22);
            this.tabsuggest.Name = "tabsuggest";
            this.tabsuggest.Padding = new System.Windows.Forms.Padding(3);
            this.tabsuggest.Size = new System.Drawing.Size(423, 251);
            this.tabsuggest.TabIndex = 0;
            this.tabsuggest.Text = "Suggestions";
            this.tabsuggest.UseVisualStyleBackColor = true;
            // 
            // tabcontacts
            // 
            this.tabcontacts.Controls.Add(this.all_list);
            this.tabcontacts.Location = new System.Drawing.Point(4, 22);
            this.tabcontacts.Name = "tabcontacts";
            this.tabcontacts.Size = new System.Drawing.Size(423, 251);
            this.tabcontacts.TabIndex = 2;
            this.tabcontacts.Text = "Known Addresses";
            this.tabcontacts.UseVisualStyleBackColor = true;
            // 
            // all_list
            // 
            this.all_list.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.all_list.ContextMenuStrip = this.r_all;
            this.all_list.FormattingEnabled = true;
            this.all_list.Location = new System.Drawing.Point(3, 6);
            this.all_list.Name = "all_list";
            this.all_list.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.all_list.Size = new System.Drawing.Size(417, 238);
            this.all_list.Sorted = true;
            this.all_list.TabIndex = 1;
            this.all_list.SelectedIndexChanged += new System.EventHandler(this.all_list_SelectedIndexChanged);
            this.all_list.DoubleClick += new System.EventHandler(this.all_list_DoubleClick);
            this.all_list.MouseDown += new System.Windows.Forms.MouseEventHandler(this.all_list_MouseDown);
            // 
            // r_all
            // 
            this.r_all.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.all_favourite,
            this.all_friend});
            this.r_all.Name = "rmenu";
            this.r_all.Size = new System.Drawing.Size(153, 70);
            // 
            // all_favourite
            // 
            this.all_favourite.Name = "all_favourite";
            this.all_favourite.Size = new System.Drawing.Size(123, 22);
            this.all_favourite.Text = "Favourite";
            this.all_favourite.Click += new System.EventHandler(this.all_favourite_Click);
            // 
            // all_friend
            // 
            this.all_friend.Name = "all_friend";
            this.all_friend.Size = new System.Drawing.Size(152, 22);
            this.all_friend.Text = "Contact";
            this.all_friend.Click += new System.EventHandler(this.all_friend_Click);
            // 
            // aname
            // 
            this.aname.Location = new System.Drawing.Point(81, 15);
            this.aname.Name = "aname";
            this.aname.Size = new System.Drawing.Size(186, 20);
            this.aname.TabIndex = 9;
            // 
            // aemail
            // 
            this.aemail.Location = new System.Drawing.Point(81, 43);
            this.aemail.Name = "aemail";
            this.aemail.Size = new System.Drawing.Size(242, 20);
            this.aemail.TabIndex = 10;
            // 
            // manual_add
            // 
            this.manual_add.Location = new System.Drawing.Point(357, 35);
            this.manual_add.Name = "manual_add";
            this.manual_add.Size = new System.Drawing.Size(75, 23);
            this.manual_add.TabIndex = 4;
            this.manual_add.Text = "Add";
            this.manual_add.UseVisualStyleBackColor = true;
            this.manual_add.Click += new System.EventHandler(this.manual_add_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.aname);
            this.groupBox2.Controls.Add(this.manual_add);
            this.groupBox2.Controls.Add(this.aemail);
            this.groupBox2.Location = new System.Drawing.Point(10, 75);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(443, 72);
            this.groupBox2.TabIndex = 11;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Manually Add Address";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(15, 18);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(35, 13);
            this.label3.TabIndex = 12;
            this.label3.Text = "Name";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(15, 46);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(32, 13);
            this.label2.TabIndex = 11;
            this.label2.Text = "Email";
            // 
            // Suggest
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(476, 478);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.tab);
            this.Controls.Add(this.groupBox1);
            this.Name = "Suggest";
            this.Text = "Suggested Friends or Manual Search/Add";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.r_suggestions.ResumeLayout(false);
            this.tab.ResumeLayout(false);
            this.tabfavourites.ResumeLayout(false);
            this.r_favourites.ResumeLayout(false);
            this.tabfriends.ResumeLayout(false);
            this.r_friends.ResumeLayout(false);
            this.tabsuggest.ResumeLayout(false);
            this.tabcontacts.ResumeLayout(false);
            this.r_all.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ComboBox combo;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button add;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ListBox suggestions_list;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TabControl tab;
        private System.Windows.Forms.TabPage tabsuggest;
        private System.Windows.Forms.TabPage tabfavourites;
        private System.Windows.Forms.TabPage tabcontacts;
        private System.Windows.Forms.TabPage tabfriends;
        private System.Windows.Forms.ListBox friends_list;
        private System.Windows.Forms.ListBox favourites_list;
        private System.Windows.Forms.ListBox all_list;
        private System.Windows.Forms.TextBox aname;
        private System.Windows.Forms.TextBox aemail;
        private System.Windows.Forms.Button manual_add;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ContextMenuStrip r_suggestions;
        private System.Windows.Forms.ToolStripMenuItem sug_friend;
        private System.Windows.Forms.ToolStripMenuItem sug_favourite;
        private System.Windows.Forms.ContextMenuStrip r_friends;
        private System.Windows.Forms.ToolStripMenuItem friend_favourite;
        private System.Windows.Forms.ToolStripMenuItem friend_delete;
        private System.Windows.Forms.ContextMenuStrip r_favourites;
        private System.Windows.Forms.ToolStripMenuItem fav_unfavourite;
        private System.Windows.Forms.ToolStripMenuItem fav_delete;
        private System.Windows.Forms.ContextMenuStrip r_all;
        private System.Windows.Forms.ToolStripMenuItem all_friend;
        private System.Windows.Forms.ToolStripMenuItem all_favourite;
    }
}
