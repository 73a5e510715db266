namespace zalrador
{
    partial class mainform
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menu = new System.Windows.Forms.MenuStrip();
            this.inbox = new System.Windows.Forms.ToolStripMenuItem();
            this.compose = new System.Windows.Forms.ToolStripMenuItem();
            this.contacts = new System.Windows.Forms.ToolStripMenuItem();
            this.setup = new System.Windows.Forms.ToolStripMenuItem();
            this.setup_settings = new System.Windows.Forms.ToolStripMenuItem();
            this.setup_log = new System.Windows.Forms.ToolStripMenuItem();
            this.setup_image = new System.Windows.Forms.ToolStripMenuItem();
            this.exit = new System.Windows.Forms.ToolStripMenuItem();
            this.favourites = new zalrador.mylistbox();
            this.fmenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.list_add = new System.Windows.Forms.ToolStripMenuItem();
            this.list_remove = new System.Windows.Forms.ToolStripMenuItem();
            this.status = new System.Windows.Forms.Label();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.menu.SuspendLayout();
            this.fmenu.SuspendLayout();
            this.SuspendLayout();
            //
            // menu
            //
            this.menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.inbox,
            this.compose,
            this.contacts,
            this.setup,
            this.exit});
            this.menu.Location = new System.Drawing.Point(0, 0);
            this.menu.Name = "menu";
            this.menu.Size = new System.Drawing.Size(380, 24);
            this.inbox.Text = "Inbox";
            this.inbox.Click += new System.EventHandler(this.inbox_Click);
            this.compose.Text = "Compose";
            this.compose.Click += new System.EventHandler(this.compose_Click);
            this.contacts.Text = "Contacts";
            this.contacts.Click += new System.EventHandler(this.contacts_Click);
            this.setup.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.setup_settings,
            this.setup_log,
            this.setup_image});
            this.setup.Text = "Setup";
            this.setup_settings.Text = "Settings";
            this.setup_settings.Click += new System.EventHandler(this.setup_settings_Click);
            this.setup_log.Text = "Log";
            this.setup_log.Click += new System.EventHandler(this.setup_log_Click);
            this.setup_image.Text = "Upload Image";
            this.setup_image.Click += new System.EventHandler(this.setup_image_Click);
            this.exit.Text = "Exit";
            this.exit.Click += new System.EventHandler(this.exit_Click);
            //
            // favourites
            //
            this.favourites.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.favourites.ContextMenuStrip = this.fmenu;
            this.favourites.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.favourites.ItemHeight = 36;
            this.favourites.Location = new System.Drawing.Point(0, 27);
            this.favourites.Name = "favourites";
            this.favourites.Size = new System.Drawing.Size(380, 400);
            this.favourites.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.favourites_DrawItem);
            this.favourites.DoubleClick += new System.EventHandler(this.favourites_DoubleClick);
            this.favourites.MouseDown += new System.Windows.Forms.MouseEventHandler(this.favourites_MouseDown);
            //
            // fmenu
            //
            this.fmenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.list_add,
            this.list_remove});
            this.fmenu.Name = "fmenu";
            this.list_add.Text = "Add to list...";
            this.list_add.Click += new System.EventHandler(this.list_add_Click);
            this.list_remove.Text = "Remove from list...";
            this.list_remove.Click += new System.EventHandler(this.list_remove_Click);
            //
            // status
            //
            this.status.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.status.Location = new System.Drawing.Point(0, 430);
            this.status.Name = "status";
            this.status.Size = new System.Drawing.Size(380, 20);
            //
            // timer
            //
            this.timer.Enabled = true;
            this.timer.Interval = 1000;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            //
            // mainform
            //
            this.ClientSize = new System.Drawing.Size(380, 450);
            this.Controls.Add(this.status);
            this.Controls.Add(this.favourites);
            this.Controls.Add(this.menu);
            this.MainMenuStrip = this.menu;
            this.Name = "mainform";
            this.Text = "Favourites";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.mainform_FormClosing);
            this.Shown += new System.EventHandler(this.mainform_Shown);
            this.menu.ResumeLayout(false);
            this.menu.PerformLayout();
            this.fmenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.MenuStrip menu;
        private System.Windows.Forms.ToolStripMenuItem inbox;
        private System.Windows.Forms.ToolStripMenuItem compose;
        private System.Windows.Forms.ToolStripMenuItem contacts;
        private System.Windows.Forms.ToolStripMenuItem setup;
        private System.Windows.Forms.ToolStripMenuItem setup_settings;
        private System.Windows.Forms.ToolStripMenuItem setup_log;
        private System.Windows.Forms.ToolStripMenuItem setup_image;
        private System.Windows.Forms.ToolStripMenuItem exit;
        private mylistbox favourites;
        private System.Windows.Forms.ContextMenuStrip fmenu;
        private System.Windows.Forms.ToolStripMenuItem list_add;
        private System.Windows.Forms.ToolStripMenuItem list_remove;
        private System.Windows.Forms.Label status;
        private System.Windows.Forms.Timer timer;
    }
}
