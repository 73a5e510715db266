namespace zalrador
{
    partial class settings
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(settings));
            this.label5 = new System.Windows.Forms.Label();
            this.email = new System.Windows.Forms.ComboBox();
            this.account_add = new System.Windows.Forms.Button();
            this.account_delete = new System.Windows.Forms.Button();
            this.acount_modify = new System.Windows.Forms.Button();
            this.Done = new System.Windows.Forms.Button();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.cancel = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(16, 24);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(74, 13);
            this.label5.TabIndex = 16;
            this.label5.Text = "EMail Address";
            // 
            // email
            // 
            this.email.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.email.FormattingEnabled = true;
            this.email.Location = new System.Drawing.Point(114, 21);
            this.email.Name = "email";
            this.email.Size = new System.Drawing.Size(157, 21);
            this.email.TabIndex = 17;
            this.email.SelectedIndexChanged += new System.EventHandler(this.email_SelectedIndexChanged);
            this.email.Leave += new System.EventHandler(this.email_Leave_1);
            // 
            // account_add
            // 
            this.account_add.Location = new System.Drawing.Point(19, 53);
            this.account_add.Name = "account_add";
            this.account_add.Size = new System.Drawing.Size(99, 23);
            this.account_add.TabIndex = 20;
            this.account_add.Text = "Add Account";
            this.account_add.UseVisualStyleBackColor = true;
            this.account_add.Click += new System.EventHandler(this.account_add_Click);
            // 
            // account_delete
            // 
            this.account_delete.Location = new System.Drawing.Point(234, 53);
            this.account_delete.Name = "account_delete";
            this.account_delete.Size = new System.Drawing.Size(95, 23);
            this.account_delete.TabIndex = 21;
            this.account_delete.Text = "Delete Account";
            this.account_delete.UseVisualStyleBackColor = true;
            this.account_delete.Click += new System.EventHandler(this.account_delete_Click);
            // 
            // acount_modify
            // 
            this.acount_modify.Location = new System.Drawing.Point(124, 53);
            this.acount_modify.Name = "acount_modify";
            this.acount_modify.Size = new System.Drawing.Size(104, 23);
            this.acount_modify.TabIndex = 22;
            this.acount_modify.Text = "Modify Account";
            this.acount_modify.UseVisualStyleBackColor = true;
            this.acount_modify.Click += new System.EventHandler(this.acount_modify_Click);
            // 
            // Done
            // 
            this.Done.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Done.Location = new System.Drawing.Point(254, 96);
            this.Done.Name = "Done";
            this.Done.Size = new System.Drawing.Size(75, 23);
            this.Done.TabIndex = 24;
            this.Done.Text = "Done";
            this.Done.UseVisualStyleBackColor = true;
            this.Done.Click += new System.EventHandler(this.Done_Click);
            // 
            // timer
            // 
            this.timer.Enabled = true;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // cancel
            // 
            this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel.Location = new System.Drawing.Point(173, 96);
            this.cancel.Name = "cancel";
            this.cancel.Size = new System.Drawing.Size(75, 23);
            this.cancel.TabIndex = 25;
            this.cancel.Text = "Cancel";
            this.cancel.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.Color.Blue;
            this.label2.Location = new System.Drawing.Point(12, 140);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(340, 13);
            this.label2.TabIndex = 27;
            this.label2.Text = "If another person wants to use this same computer then add an identity";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.Blue;
            this.label1.Location = new System.Drawing.Point(12, 158);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(145, 13);
            this.label1.TabIndex = 28;
            this.label1.Text = "not an account (setup/logoff)";
            // 
            // settings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(364, 193);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cancel);
            this.Controls.Add(this.Done);
            this.Controls.Add(this.acount_modify);
            this.Controls.Add(this.account_delete);
            this.Controls.Add(this.account_add);
            this.Controls.Add(this.email);
            this.Controls.Add(this.label5);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "settings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Accounts";
            this.Load += new System.EventHandler(this.settings_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox email;
        private System.Windows.Forms.Button account_add;
        private System.Windows.Forms.Button account_delete;
        private System.Windows.Forms.Button acount_modify;
        private System.Windows.Forms.Button Done;
        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.Button cancel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
    }
}
