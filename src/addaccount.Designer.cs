namespace zalrador
{
    partial class addaccount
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
            this.label_email = new System.Windows.Forms.Label();
            this.email = new System.Windows.Forms.TextBox();
            this.label_fullname = new System.Windows.Forms.Label();
            this.fullname = new System.Windows.Forms.TextBox();
            this.label_user = new System.Windows.Forms.Label();
            this.user = new System.Windows.Forms.TextBox();
            this.label_pass = new System.Windows.Forms.Label();
            this.pass = new System.Windows.Forms.TextBox();
            this.label_imap_server = new System.Windows.Forms.Label();
            this.imap_server = new System.Windows.Forms.TextBox();
            this.label_imap_port = new System.Windows.Forms.Label();
            this.imap_port = new System.Windows.Forms.TextBox();
            this.label_imap_ssl = new System.Windows.Forms.Label();
            this.imap_ssl = new System.Windows.Forms.ComboBox();
            this.label_smtp_server = new System.Windows.Forms.Label();
            this.smtp_server = new System.Windows.Forms.TextBox();
            this.label_smtp_port = new System.Windows.Forms.Label();
            this.smtp_port = new System.Windows.Forms.TextBox();
            this.label_smtp_ssl = new System.Windows.Forms.Label();
            this.smtp_ssl = new System.Windows.Forms.ComboBox();
            this.label_smtp_user = new System.Windows.Forms.Label();
            this.smtp_user = new System.Windows.Forms.TextBox();
            this.label_smtp_pass = new System.Windows.Forms.Label();
            this.smtp_pass = new System.Windows.Forms.TextBox();
            this.note = new System.Windows.Forms.Label();
            this.ok = new System.Windows.Forms.Button();
            this.cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label_email
            // 
            this.label_email.AutoSize = true;
            this.label_email.Location = new System.Drawing.Point(12, 15);
            this.label_email.Name = "label_email";
            this.label_email.TabIndex = 0;
            this.label_email.Text = "Email address";
            // 
            // email
            // 
            this.email.Location = new System.Drawing.Point(180, 12);
            this.email.Name = "email";
            this.email.Size = new System.Drawing.Size(240, 21);
            this.email.TabIndex = 1;
            // 
            // label_fullname
            // 
            this.label_fullname.AutoSize = true;
            this.label_fullname.Location = new System.Drawing.Point(12, 43);
            this.label_fullname.Name = "label_fullname";
            this.label_fullname.TabIndex = 2;
            this.label_fullname.Text = "Full name";
            // 
            // fullname
            // 
            this.fullname.Location = new System.Drawing.Point(180, 40);
            this.fullname.Name = "fullname";
            this.fullname.Size = new System.Drawing.Size(240, 21);
            this.fullname.TabIndex = 3;
            // 
            // label_user
            // 
            this.label_user.AutoSize = true;
            this.label_user.Location = new System.Drawing.Point(12, 71);
            this.label_user.Name = "label_user";
            this.label_user.TabIndex = 4;
            this.label_user.Text = "User name";
            // 
            // user
            // 
            this.user.Location = new System.Drawing.Point(180, 68);
            this.user.Name = "user";
            this.user.Size = new System.Drawing.Size(240, 21);
            this.user.TabIndex = 5;
            // 
            // label_pass
            // 
            this.label_pass.AutoSize = true;
            this.label_pass.Location = new System.Drawing.Point(12, 99);
            this.label_pass.Name = "label_pass";
            this.label_pass.TabIndex = 6;
            this.label_pass.Text = "Password";
            // 
            // pass
            // 
            this.pass.Location = new System.Drawing.Point(180, 96);
            this.pass.Name = "pass";
            this.pass.Size = new System.Drawing.Size(240, 21);
            this.pass.PasswordChar = '*';
            this.pass.TabIndex = 7;
            // 
            // label_imap_server
            // 
            this.label_imap_server.AutoSize = true;
            this.label_imap_server.Location = new System.Drawing.Point(12, 127);
            this.label_imap_server.Name = "label_imap_server";
            this.label_imap_server.TabIndex = 8;
            this.label_imap_server.Text = "IMAP server";
            // 
            // imap_server
            // 
            this.imap_server.Location = new System.Drawing.Point(180, 124);
            this.imap_server.Name = "imap_server";
            this.imap_server.Size = new System.Drawing.Size(240, 21);
            this.imap_server.TabIndex = 9;
            // 
            // label_imap_port
            // 
            this.label_imap_port.AutoSize = true;
            this.label_imap_port.Location = new System.Drawing.Point(12, 155);
            this.label_imap_port.Name = "label_imap_port";
            this.label_imap_port.TabIndex = 10;
            this.label_imap_port.Text = "IMAP port";
            // 
            // imap_port
            // 
            this.imap_port.Location = new System.Drawing.Point(180, 152);
            this.imap_port.Name = "imap_port";
            this.imap_port.Size = new System.Drawing.Size(100, 21);
            this.imap_port.TabIndex = 11;
            // 
            // label_imap_ssl
            // 
            this.label_imap_ssl.AutoSize = true;
            this.label_imap_ssl.Location = new System.Drawing.Point(12, 183);
            this.label_imap_ssl.Name = "label_imap_ssl";
            this.label_imap_ssl.TabIndex = 12;
            this.label_imap_ssl.Text = "IMAP security";
            // 
            // imap_ssl
            // 
            this.imap_ssl.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.imap_ssl.FormattingEnabled = true;
            this.imap_ssl.Items.AddRange(new object[] { "starttls", "ssl", "none" });
            this.imap_ssl.Location = new System.Drawing.Point(180, 180);
            this.imap_ssl.Name = "imap_ssl";
            this.imap_ssl.Size = new System.Drawing.Size(100, 21);
            this.imap_ssl.TabIndex = 13;
            // 
            // label_smtp_server
            // 
            this.label_smtp_server.AutoSize = true;
            this.label_smtp_server.Location = new System.Drawing.Point(12, 211);
            this.label_smtp_server.Name = "label_smtp_server";
            this.label_smtp_server.TabIndex = 14;
            this.label_smtp_server.Text = "SMTP server";
            // 
            // smtp_server
            // 
            this.smtp_server.Location = new System.Drawing.Point(180, 208);
            this.smtp_server.Name = "smtp_server";
            this.smtp_server.Size = new System.Drawing.Size(240, 21);
            this.smtp_server.TabIndex = 15;
            // 
            // label_smtp_port
            // 
            this.label_smtp_port.AutoSize = true;
            this.label_smtp_port.Location = new System.Drawing.Point(12, 239);
            this.label_smtp_port.Name = "label_smtp_port";
            this.label_smtp_port.TabIndex = 16;
            this.label_smtp_port.Text = "SMTP port";
            // 
            // smtp_port
            // 
            this.smtp_port.Location = new System.Drawing.Point(180, 236);
            this.smtp_port.Name = "smtp_port";
            this.smtp_port.Size = new System.Drawing.Size(100, 21);
            this.smtp_port.TabIndex = 17;
            // 
            // label_smtp_ssl
            // 
            this.label_smtp_ssl.AutoSize = true;
            this.label_smtp_ssl.Location = new System.Drawing.Point(12, 267);
            this.label_smtp_ssl.Name = "label_smtp_ssl";
            this.label_smtp_ssl.TabIndex = 18;
            this.label_smtp_ssl.Text = "SMTP security";
            // 
            // smtp_ssl
            // 
            this.smtp_ssl.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.smtp_ssl.FormattingEnabled = true;
            this.smtp_ssl.Items.AddRange(new object[] { "starttls", "ssl", "none" });
            this.smtp_ssl.Location = new System.Drawing.Point(180, 264);
            this.smtp_ssl.Name = "smtp_ssl";
            this.smtp_ssl.Size = new System.Drawing.Size(100, 21);
            this.smtp_ssl.TabIndex = 19;
            // 
            // label_smtp_user
            // 
            this.label_smtp_user.AutoSize = true;
            this.label_smtp_user.Location = new System.Drawing.Point(12, 295);
            this.label_smtp_user.Name = "label_smtp_user";
            this.label_smtp_user.TabIndex = 20;
            this.label_smtp_user.Text = "SMTP user (optional)";
            // 
            // smtp_user
            // 
            this.smtp_user.Location = new System.Drawing.Point(180, 292);
            this.smtp_user.Name = "smtp_user";
            this.smtp_user.Size = new System.Drawing.Size(240, 21);
            this.smtp_user.TabIndex = 21;
            // 
            // label_smtp_pass
            // 
            this.label_smtp_pass.AutoSize = true;
            this.label_smtp_pass.Location = new System.Drawing.Point(12, 323);
            this.label_smtp_pass.Name = "label_smtp_pass";
            this.label_smtp_pass.TabIndex = 22;
            this.label_smtp_pass.Text = "SMTP password (optional)";
            // 
            // smtp_pass
            // 
            this.smtp_pass.Location = new System.Drawing.Point(180, 320);
            this.smtp_pass.Name = "smtp_pass";
            this.smtp_pass.Size = new System.Drawing.Size(240, 21);
            this.smtp_pass.PasswordChar = '*';
            this.smtp_pass.TabIndex = 23;
            // 
            // note
            // 
            this.note.AutoSize = true;
            this.note.Location = new System.Drawing.Point(12, 350);
            this.note.Name = "note";
            this.note.TabIndex = 24;
            this.note.Text = "Leave the SMTP user and password empty to use the IMAP ones.";
            // 
            // ok
            // 
            this.ok.Location = new System.Drawing.Point(264, 374);
            this.ok.Name = "ok";
            this.ok.Size = new System.Drawing.Size(75, 23);
            this.ok.TabIndex = 25;
            this.ok.Text = "OK";
            this.ok.UseVisualStyleBackColor = true;
            this.ok.Click += new System.EventHandler(this.ok_Click);
            // 
            // cancel
            // 
            this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel.Location = new System.Drawing.Point(345, 374);
            this.cancel.Name = "cancel";
            this.cancel.Size = new System.Drawing.Size(75, 23);
            this.cancel.TabIndex = 26;
            this.cancel.Text = "Cancel";
            this.cancel.UseVisualStyleBackColor = true;
            this.cancel.Click += new System.EventHandler(this.cancel_Click);
            // 
            // addaccount
            // 
            this.AcceptButton = this.ok;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancel;
            this.ClientSize = new System.Drawing.Size(434, 409);
            this.Controls.Add(this.cancel);
            this.Controls.Add(this.ok);
            this.Controls.Add(this.note);
            this.Controls.Add(this.smtp_pass);
            this.Controls.Add(this.label_smtp_pass);
            this.Controls.Add(this.smtp_user);
            this.Controls.Add(this.label_smtp_user);
            this.Controls.Add(this.smtp_ssl);
            this.Controls.Add(this.label_smtp_ssl);
            this.Controls.Add(this.smtp_port);
            this.Controls.Add(this.label_smtp_port);
            this.Controls.Add(this.smtp_server);
            this.Controls.Add(this.label_smtp_server);
            this.Controls.Add(this.imap_ssl);
            this.Controls.Add(this.label_imap_ssl);
            this.Controls.Add(this.imap_port);
            this.Controls.Add(this.label_imap_port);
            this.Controls.Add(this.imap_server);
            this.Controls.Add(this.label_imap_server);
            this.Controls.Add(this.pass);
            this.Controls.Add(this.label_pass);
            this.Controls.Add(this.user);
            this.Controls.Add(this.label_user);
            this.Controls.Add(this.fullname);
            this.Controls.Add(this.label_fullname);
            this.Controls.Add(this.email);
            this.Controls.Add(this.label_email);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "addaccount";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Account";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label_email;
        private System.Windows.Forms.TextBox email;
        private System.Windows.Forms.Label label_fullname;
        private System.Windows.Forms.TextBox fullname;
        private System.Windows.Forms.Label label_user;
        private System.Windows.Forms.TextBox user;
        private System.Windows.Forms.Label label_pass;
        private System.Windows.Forms.TextBox pass;
        private System.Windows.Forms.Label label_imap_server;
        private System.Windows.Forms.TextBox imap_server;
        private System.Windows.Forms.Label label_imap_port;
        private System.Windows.Forms.TextBox imap_port;
        private System.Windows.Forms.Label label_imap_ssl;
        private System.Windows.Forms.ComboBox imap_ssl;
        private System.Windows.Forms.Label label_smtp_server;
        private System.Windows.Forms.TextBox smtp_server;
        private System.Windows.Forms.Label label_smtp_port;
        private System.Windows.Forms.TextBox smtp_port;
        private System.Windows.Forms.Label label_smtp_ssl;
        private System.Windows.Forms.ComboBox smtp_ssl;
        private System.Windows.Forms.Label label_smtp_user;
        private System.Windows.Forms.TextBox smtp_user;
        private System.Windows.Forms.Label label_smtp_pass;
        private System.Windows.Forms.TextBox smtp_pass;
        private System.Windows.Forms.Label note;
        private System.Windows.Forms.Button ok;
        private System.Windows.Forms.Button cancel;
    }
}
