namespace zalrador
{
    partial class logform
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(logform));
            this.loglist = new System.Windows.Forms.ListBox();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // loglist
            // 
            this.loglist.Dock = System.Windows.Forms.DockStyle.Fill;
            this.loglist.FormattingEnabled = true;
            this.loglist.Location = new System.Drawing.Point(0, 0);
            this.loglist.Name = "loglist";
            this.loglist.Size = new System.Drawing.Size(804, 381);
            this.loglist.TabIndex = 0;
            this.loglist.SelectedIndexChanged += new System.EventHandler(this.loglist_SelectedIndexChanged);
            // 
            // timer
            // 
            this.timer.Enabled = true;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // logform
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(804, 391);
            this.Controls.Add(this.loglist);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "logform";
            this.Text = "logform";
            this.Load += new System.EventHandler(this.logform_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.logform_FormClosing);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListBox loglist;
        private System.Windows.Forms.Timer timer;
    }
}
