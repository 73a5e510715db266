/*
 * Runs a compose-email window whose body is an HTML page loaded into a browser control and put
 * into design mode, so the user edits it in place. init fills in the recipient, subject and quoted
 * body, writes that HTML to a temp file and navigates the editor to it. A 500 ms timer then
 * refreshes the recipient's picture and status, carries out pending outdents, and rewrites a draft
 * file once more than ten stat.time() units have passed. Send, Send->Done and the delayed-send
 * choices all end in do_ok, which builds the message from the editor's HTML and hands it to
 * Background queues, expanding "[List: ...]" recipients into one mail-merged message per member.
 * Tab is caught by an application-wide message filter, and Enter outside a list is handled through
 * a preview-key handler that queues an outdent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Runtime;
using mshtml;
using zalrador;


namespace zalrador {
/// <summary>
/// Registered as an application message filter in the constructor and removed in FormClosed, so
/// each open instance sees key messages for every window until it closes.
/// </summary>
public class sendmail : Form, IMessageFilter {
    private System.ComponentModel.IContainer components = null;
    private Button send;
    private Label label1;
    private TextBox to;
    private Button senddone;
    private Button whensend;
    /// <summary>
    /// Set by the Enter handling when the caret is not inside a list; action_unindent consumes it
    /// and clears it.
    /// </summary>
    private bool do_unindent=false;
    /// <summary>
    /// Id counter for marker spans pasted by apply_class and insert_blank; each use pre-increments
    /// it, so the first marker gets id 10102.
    /// </summary>
    private int myid = 10101;
    /// <summary>
    /// Flips on every editor PreviewKeyDown, so only alternate calls reach the unindent and Enter
    /// handling.
    /// </summary>
    private bool ignore_next=false;
    /// <summary>
    /// BLOCKQUOTE depth above the caret as found by is_inside_list, and so the number of Outdent
    /// commands action_unindent issues.
    /// </summary>
    private int unindent_depth=0;
    private Button attach;
    private Label subjlabel;
    private TextBox subject;
    private ContextMenuStrip rmenu;
    private ToolStripMenuItem toggleSubjectToolStripMenuItem;
    private Button Subj;
    private PictureBox face;
    private Label online_status;
    private System.Windows.Forms.Timer timer;
    private ContextMenuStrip editmenu;
    private ToolStripMenuItem cutToolStripMenuItem;
    private ToolStripMenuItem pasteToolStripMenuItem;
    private ListBox times;
    private Button addto;
    /// <summary>
    /// Attachment paths in the order chosen; every built message gets all of them, including each
    /// per-member copy in a list send.
    /// </summary>
    private List<string> files=new List<string>();
    /// <summary>
    /// Set once the message is queued, so closing afterwards does not also report the compose as
    /// cancelled.
    /// </summary>
    private bool done_something = false;
    /// <summary>
    /// Set when Tab reaches the editor's PreviewKeyDown; if focus then lands on Send, send_Enter
    /// uses it to paste the spaces in the editor and clears it.
    /// </summary>
    private bool undo_tab = false;

    /// <summary>
    /// Reassigned from HTMLEditor.Document before most uses, since each navigation gives the editor
    /// a new document.
    /// </summary>
    private IHTMLDocument2 doc = null;

    /// <summary>
    /// When true at send, the original is marked gone and, for an immediate send, queued for a move
    /// to "Done".
    /// </summary>
    public bool is_done = false;


    /// <summary>
    /// Scheduled send time in stat.time() units, with 0 meaning send now; when_r is passed
    /// unchanged to Background.que_send.
    /// </summary>
    public int when_t = 0;
    public int when_r = 0;
    private WebBrowser HTMLEditor;
    private Button h_bold;
    private Button h_indent;
    private Button h_undent;
    private Button clear_formatting;
    private Button font_color;
    private Button font_smaller;
    private Button font_bigger;
    /// <summary>
    /// stat.time() of the last draft save; 0 until the first timer tick sets it.
    /// </summary>
    private int last_save=0;
    private ColorDialog colordlg;
    private Button add_list;
    private Button add_num;
    private Label attached_list;
    private ToolStripMenuItem saveToolStripMenuItem;
    private ToolStripMenuItem mailMergeRecipientNameToolStripMenuItem;
    private ToolStripMenuItem mailMergeRecipientEmailToolStripMenuItem;
    private ToolStripMenuItem mailMergeRecipientFirstNameToolStripMenuItem;
    /// <summary>
    /// Starts true so that the constructor's set_subj(false) is not skipped by its early return and
    /// really hides the subject controls.
    /// </summary>
    private bool issubj = true;

    /// <summary>
    /// Set only at the end of do_ok.
    /// </summary>
    public bool can_close = false;

    public Mode mode;

    /// <summary>
    /// Every instance uses this same path, so the last window to save decides its contents; init
    /// offers to restore it only when nsendmail is 1.
    /// </summary>
    private string draft_file = stat.path_temp(String.Format("draft_1.htm"));


    /// <summary>
    /// Number of open compose windows: raised in the constructor and lowered in FormClosing.
    /// </summary>
    static private int nsendmail=0;

    /// <summary>
    /// InitializeComponent must run first, because set_subj and the autocomplete fill touch its
    /// controls; ac gets a default here that init replaces when a mailbox is passed.
    /// </summary>
    public sendmail()
    {
        InitializeComponent();
        nsendmail++;
        this.ac = Background.ac.primary();
        when_show();
        set_subj(false);
        Background.collection_to(to.AutoCompleteCustomSource);
        // From here on PreFilterMessage sees each queued message of the application until the
        // FormClosed handler below removes the filter.
        Application.AddMessageFilter(this);
        this.FormClosed += new FormClosedEventHandler(sendmail_FormClosed);
        stat.imsg("SENDMAIL: CREATED");
    }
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
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(sendmail));
        this.send = new Button();
        this.label1 = new Label();
        this.to = new TextBox();
        this.senddone = new Button();
        this.whensend = new Button();
        this.attach = new Button();
        this.subjlabel = new Label();
        this.subject = new TextBox();
        this.rmenu = new ContextMenuStrip(this.components);
        this.toggleSubjectToolStripMenuItem = new ToolStripMenuItem();
        this.saveToolStripMenuItem = new ToolStripMenuItem();
        this.Subj = new Button();
        this.editmenu = new ContextMenuStrip(this.components);
        this.cutToolStripMenuItem = new ToolStripMenuItem();
        this.pasteToolStripMenuItem = new ToolStripMenuItem();
        this.face = new PictureBox();
        this.online_status = new Label();
        this.timer = new System.Windows.Forms.Timer(this.components);
        this.times = new ListBox();
        this.addto = new Button();
        this.HTMLEditor = new WebBrowser();
        this.h_bold = new Button();
        this.h_indent = new Button();
        this.h_undent = new Button();
        this.clear_formatting = new Button();
        this.font_color = new Button();
        this.font_smaller = new Button();
        this.font_bigger = new Button();
        this.colordlg = new ColorDialog();
        this.add_list = new Button();
        this.add_num = new Button();
        this.attached_list = new Label();
        this.mailMergeRecipientNameToolStripMenuItem = new ToolStripMenuItem();
        this.mailMergeRecipientEmailToolStripMenuItem = new ToolStripMenuItem();
        this.mailMergeRecipientFirstNameToolStripMenuItem = new ToolStripMenuItem();
        this.rmenu.SuspendLayout();
        this.editmenu.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.face)).BeginInit();
        this.SuspendLayout();
        // send
        this.send.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.send.Location = new Point(418, 332);
        this.send.Name = "send";
        this.send.Size = new Size(75, 26);
        this.send.TabIndex = 20;
        this.send.Text = "Send";
        this.send.UseVisualStyleBackColor = true;
        this.send.Click += new EventHandler(this.send_Click);
        this.send.Enter += new EventHandler(this.send_Enter);
        // label1
        this.label1.AutoSize = true;
        this.label1.Location = new Point(87, 9);
        this.label1.Name = "label1";
        this.label1.Size = new Size(23, 13);
        this.label1.TabIndex = 2;
        this.label1.Text = "To:";
        // to
        this.to.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
        this.to.AutoCompleteSource = AutoCompleteSource.CustomSource;
        this.to.Location = new Point(116, 5);
        this.to.Name = "to";
        this.to.Size = new Size(350, 20);
        this.to.TabIndex = 1;
        this.to.TextChanged += new EventHandler(this.to_TextChanged);
        // senddone
        this.senddone.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.senddone.Location = new Point(499, 332);
        this.senddone.Name = "senddone";
        this.senddone.Size = new Size(75, 26);
        this.senddone.TabIndex = 5;
        this.senddone.Text = "Send->Done";
        this.senddone.UseVisualStyleBackColor = true;
        this.senddone.Click += new EventHandler(this.senddone_Click);
        // whensend
        this.whensend.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.whensend.Location = new Point(322, 332);
        this.whensend.Name = "whensend";
        this.whensend.Size = new Size(90, 26);
        this.whensend.TabIndex = 29;
        this.whensend.Text = "Send Later";
        this.whensend.UseVisualStyleBackColor = true;
        this.whensend.Click += new EventHandler(this.whensend_Click);
        // attach
        this.attach.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.attach.Location = new Point(16, 332);
        this.attach.Name = "attach";
        this.attach.Size = new Size(75, 26);
        this.attach.TabIndex = 9;
        this.attach.Text = "Attach";
        this.attach.UseVisualStyleBackColor = true;
        this.attach.Click += new EventHandler(this.attach_Click_1);
        // subjlabel
        this.subjlabel.AutoSize = true;
        this.subjlabel.Location = new Point(87, 34);
        this.subjlabel.Name = "subjlabel";
        this.subjlabel.Size = new Size(46, 13);
        this.subjlabel.TabIndex = 11;
        this.subjlabel.Text = "Subject:";
        // subject
        this.subject.Location = new Point(139, 31);
        this.subject.Name = "subject";
        this.subject.Size = new Size(327, 20);
        this.subject.TabIndex = 3;
        this.subject.TextChanged += new EventHandler(this.subject_TextChanged);
        // rmenu
        this.rmenu.Items.AddRange(new ToolStripItem[] {
            this.toggleSubjectToolStripMenuItem,
            this.saveToolStripMenuItem});
        this.rmenu.Name = "rmenu";
        this.rmenu.Size = new Size(154, 48);
        // toggleSubjectToolStripMenuItem
        this.toggleSubjectToolStripMenuItem.Name = "toggleSubjectToolStripMenuItem";
        this.toggleSubjectToolStripMenuItem.Size = new Size(153, 22);
        this.toggleSubjectToolStripMenuItem.Text = "Toggle Subject";
        this.toggleSubjectToolStripMenuItem.Click += new EventHandler(this.toggleSubjectToolStripMenuItem_Click);
        // saveToolStripMenuItem
        this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
        this.saveToolStripMenuItem.Size = new Size(153, 22);
        this.saveToolStripMenuItem.Text = "Save Signature";
        this.saveToolStripMenuItem.Click += new EventHandler(this.saveToolStripMenuItem_Click);
        // Subj
        this.Subj.Location = new Point(472, 29);
        this.Subj.Name = "Subj";
        this.Subj.Size = new Size(75, 23);
        this.Subj.TabIndex = 14;
        this.Subj.Text = "Subj";
        this.Subj.UseVisualStyleBackColor = true;
        this.Subj.Click += new EventHandler(this.Subj_Click);
        // editmenu
        this.editmenu.Items.AddRange(new ToolStripItem[] {
            this.cutToolStripMenuItem,
            this.pasteToolStripMenuItem,
            this.mailMergeRecipientNameToolStripMenuItem,
            this.mailMergeRecipientEmailToolStripMenuItem,
            this.mailMergeRecipientFirstNameToolStripMenuItem});
        this.editmenu.Name = "editmenu";
        this.editmenu.Size = new Size(244, 136);
        // cutToolStripMenuItem
        this.cutToolStripMenuItem.Name = "cutToolStripMenuItem";
        this.cutToolStripMenuItem.Size = new Size(243, 22);
        this.cutToolStripMenuItem.Text = "Cut";
        this.cutToolStripMenuItem.Click += new EventHandler(this.cutToolStripMenuItem_Click);
        // pasteToolStripMenuItem
        this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
        this.pasteToolStripMenuItem.Size = new Size(243, 22);
        this.pasteToolStripMenuItem.Text = "Paste";
        this.pasteToolStripMenuItem.Click += new EventHandler(this.pasteToolStripMenuItem_Click);
        // face
        this.face.Location = new Point(1, 3);
        this.face.Name = "face";
        this.face.Size = new Size(80, 80);
        this.face.TabIndex = 16;
        this.face.TabStop = false;
        this.face.Click += new EventHandler(this.face_Click);
        // online_status
        this.online_status.AutoSize = true;
        this.online_status.Location = new Point(87, 70);
        this.online_status.Name = "online_status";
        this.online_status.Size = new Size(37, 13);
        this.online_status.TabIndex = 17;
        this.online_status.Text = "Online";
        this.online_status.Click += new EventHandler(this.online_status_Click);
        // timer
        this.timer.Enabled = true;
        this.timer.Interval = 500;
        this.timer.Tick += new EventHandler(this.timer_Tick);
        // times
        this.times.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.times.FormattingEnabled = true;
        this.times.Items.AddRange(new object[] {
            "More...",
            "20 Seconds",
            "1 Minute",
            "5 Minutes",
            "10 Minutes",
            "20 Minutes",
            "30 Minutes",
            "1 Hour",
            "2 Hours",
            "3 Hours",
            "4 Hours",
            "6 Hours",
            "8 Hours",
            "12 Hours",
            "1 Day",
            "2 Days",
            "3 Days",
            "7 Days",
            "1 Month",
            "2 Months"});
        this.times.Location = new Point(302, 127);
        this.times.Name = "times";
        this.times.Size = new Size(120, 199);
        this.times.TabIndex = 18;
        this.times.Visible = false;
        this.times.SelectedIndexChanged += new EventHandler(this.times_SelectedIndexChanged);
        // addto
        this.addto.Location = new Point(472, 3);
        this.addto.Name = "addto";
        this.addto.Size = new Size(75, 23);
        this.addto.TabIndex = 2;
        this.addto.Text = "+To";
        this.addto.UseVisualStyleBackColor = true;
        this.addto.Click += new EventHandler(this.addto_Click);
        // HTMLEditor
        this.HTMLEditor.AllowNavigation = false;
        this.HTMLEditor.AllowWebBrowserDrop = false;
        this.HTMLEditor.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.HTMLEditor.ContextMenuStrip = this.editmenu;
        this.HTMLEditor.IsWebBrowserContextMenuEnabled = false;
        this.HTMLEditor.Location = new Point(1, 89);
        this.HTMLEditor.MinimumSize = new Size(20, 20);
        this.HTMLEditor.Name = "HTMLEditor";
        this.HTMLEditor.Size = new Size(589, 237);
        this.HTMLEditor.TabIndex = 19;
        this.HTMLEditor.PreviewKeyDown += new PreviewKeyDownEventHandler(this.HTMLEditor_PreviewKeyDown);
        this.HTMLEditor.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.HTMLEditor_DocumentCompleted);
        this.HTMLEditor.Navigated += new WebBrowserNavigatedEventHandler(this.HTMLEditor_Navigated);
        // h_bold
        this.h_bold.Font = new Font("Microsoft Sans Serif", 6.5F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
        this.h_bold.Location = new Point(190, 63);
        this.h_bold.Name = "h_bold";
        this.h_bold.Size = new Size(44, 20);
        this.h_bold.TabIndex = 200;
        this.h_bold.TabStop = false;
        this.h_bold.Text = "Bold";
        this.h_bold.UseVisualStyleBackColor = true;
        this.h_bold.Click += new EventHandler(this.h_bold_Click);
        // h_indent
        this.h_indent.Font = new Font("Microsoft Sans Serif", 6F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        this.h_indent.Image = global::zalrador.Properties.Resources.indent;
        this.h_indent.Location = new Point(238, 63);
        this.h_indent.Name = "h_indent";
        this.h_indent.Size = new Size(34, 20);
        this.h_indent.TabIndex = 21;
        this.h_indent.TabStop = false;
        this.h_indent.UseVisualStyleBackColor = true;
        this.h_indent.Click += new EventHandler(this.h_indent_Click);
        // h_undent
        this.h_undent.Font = new Font("Microsoft Sans Serif", 6F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        this.h_undent.Image = global::zalrador.Properties.Resources.outdent;
        this.h_undent.Location = new Point(276, 63);
        this.h_undent.Name = "h_undent";
        this.h_undent.Size = new Size(42, 20);
        this.h_undent.TabIndex = 22;
        this.h_undent.TabStop = false;
        this.h_undent.UseVisualStyleBackColor = true;
        this.h_undent.Click += new EventHandler(this.h_undent_Click);
        // clear_formatting
        this.clear_formatting.Font = new Font("Microsoft Sans Serif", 6F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        this.clear_formatting.Image = global::zalrador.Properties.Resources.unformat1;
        this.clear_formatting.Location = new Point(436, 63);
        this.clear_formatting.Name = "clear_formatting";
        this.clear_formatting.Size = new Size(34, 20);
        this.clear_formatting.TabIndex = 23;
        this.clear_formatting.TabStop = false;
        this.clear_formatting.UseVisualStyleBackColor = true;
        this.clear_formatting.Click += new EventHandler(this.clear_formatting_Click);
        // font_color
        this.font_color.Font = new Font("Microsoft Sans Serif", 6F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        this.font_color.Image = ((Image)(resources.GetObject("font_color.Image")));
        this.font_color.Location = new Point(398, 63);
        this.font_color.Name = "font_color";
        this.font_color.Size = new Size(34, 20);
        this.font_color.TabIndex = 24;
        this.font_color.TabStop = false;
        this.font_color.UseVisualStyleBackColor = true;
        this.font_color.Click += new EventHandler(this.font_color_Click);
        // font_smaller
        this.font_smaller.Font = new Font("Microsoft Sans Serif", 5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        this.font_smaller.Location = new Point(360, 63);
        this.font_smaller.Name = "font_smaller";
        this.font_smaller.Size = new Size(34, 20);
        this.font_smaller.TabIndex = 25;
        this.font_smaller.TabStop = false;
        this.font_smaller.Text = "small";
        this.font_smaller.UseVisualStyleBackColor = true;
        this.font_smaller.Click += new EventHandler(this.font_smaller_Click);
        // font_bigger
        this.font_bigger.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        this.font_bigger.Location = new Point(322, 63);
        this.font_bigger.Name = "font_bigger";
        this.font_bigger.Size = new Size(34, 20);
        this.font_bigger.TabIndex = 26;
        this.font_bigger.TabStop = false;
        this.font_bigger.Text = "BIG";
        this.font_bigger.UseVisualStyleBackColor = true;
        this.font_bigger.Click += new EventHandler(this.font_bigger_Click);
        // colordlg
        this.colordlg.AnyColor = true;
        // add_list
        this.add_list.Font = new Font("Microsoft Sans Serif", 6F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        this.add_list.Image = global::zalrador.Properties.Resources.dotlist3;
        this.add_list.Location = new Point(474, 63);
        this.add_list.Name = "add_list";
        this.add_list.Size = new Size(34, 20);
        this.add_list.TabIndex = 27;
        this.add_list.TabStop = false;
        this.add_list.UseVisualStyleBackColor = true;
        this.add_list.Click += new EventHandler(this.add_list_Click);
        // add_num
        this.add_num.Font = new Font("Microsoft Sans Serif", 6F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        this.add_num.Image = global::zalrador.Properties.Resources.numlist2;
        this.add_num.Location = new Point(512, 63);
        this.add_num.Name = "add_num";
        this.add_num.Size = new Size(34, 20);
        this.add_num.TabIndex = 28;
        this.add_num.TabStop = false;
        this.add_num.UseVisualStyleBackColor = true;
        this.add_num.Click += new EventHandler(this.add_num_Click);
        // attached_list
        this.attached_list.AutoSize = true;
        this.attached_list.Location = new Point(97, 339);
        this.attached_list.Name = "attached_list";
        this.attached_list.Size = new Size(0, 13);
        this.attached_list.TabIndex = 29;
        // mailMergeRecipientNameToolStripMenuItem
        this.mailMergeRecipientNameToolStripMenuItem.Name = "mailMergeRecipientNameToolStripMenuItem";
        this.mailMergeRecipientNameToolStripMenuItem.Size = new Size(243, 22);
        this.mailMergeRecipientNameToolStripMenuItem.Text = "MailMerge Recipient Full Name";
        this.mailMergeRecipientNameToolStripMenuItem.Click += new EventHandler(this.mailMergeRecipientNameToolStripMenuItem_Click);
        // mailMergeRecipientEmailToolStripMenuItem
        this.mailMergeRecipientEmailToolStripMenuItem.Name = "mailMergeRecipientEmailToolStripMenuItem";
        this.mailMergeRecipientEmailToolStripMenuItem.Size = new Size(243, 22);
        this.mailMergeRecipientEmailToolStripMenuItem.Text = "MailMerge Recipient Email";
        this.mailMergeRecipientEmailToolStripMenuItem.Click += new EventHandler(this.mailMergeRecipientEmailToolStripMenuItem_Click);
        // mailMergeRecipientFirstNameToolStripMenuItem
        this.mailMergeRecipientFirstNameToolStripMenuItem.Name = "mailMergeRecipientFirstNameToolStripMenuItem";
        this.mailMergeRecipientFirstNameToolStripMenuItem.Size = new Size(243, 22);
        this.mailMergeRecipientFirstNameToolStripMenuItem.Text = "MailMerge Recipient First Name";
        this.mailMergeRecipientFirstNameToolStripMenuItem.Click += new EventHandler(this.mailMergeRecipientFirstNameToolStripMenuItem_Click);
        // sendmail
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(589, 370);
        this.ContextMenuStrip = this.rmenu;
        this.Controls.Add(this.attached_list);
        this.Controls.Add(this.font_smaller);
        this.Controls.Add(this.addto);
        this.Controls.Add(this.add_num);
        this.Controls.Add(this.add_list);
        this.Controls.Add(this.font_bigger);
        this.Controls.Add(this.times);
        this.Controls.Add(this.font_color);
        this.Controls.Add(this.clear_formatting);
        this.Controls.Add(this.h_indent);
        this.Controls.Add(this.h_undent);
        this.Controls.Add(this.online_status);
        this.Controls.Add(this.h_bold);
        this.Controls.Add(this.face);
        this.Controls.Add(this.subject);
        this.Controls.Add(this.Subj);
        this.Controls.Add(this.subjlabel);
        this.Controls.Add(this.attach);
        this.Controls.Add(this.to);
        this.Controls.Add(this.label1);
        this.Controls.Add(this.whensend);
        this.Controls.Add(this.senddone);
        this.Controls.Add(this.send);
        this.Controls.Add(this.HTMLEditor);
        this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
        this.KeyPreview = true;
        this.Name = "sendmail";
        this.Text = "Compose Email";
        this.Load += new EventHandler(this.sendmail_Load);
        this.Click += new EventHandler(this.sendmail_Click);
        this.KeyPress += new KeyPressEventHandler(this.sendmail_KeyPress);
        this.FormClosing += new FormClosingEventHandler(this.sendmail_FormClosing);
        this.PreviewKeyDown += new PreviewKeyDownEventHandler(this.sendmail_PreviewKeyDown);
        this.rmenu.ResumeLayout(false);
        this.editmenu.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.face)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
    private void sendmail_FormClosed(object sender, FormClosedEventArgs e)
    {
        // Without this, the closed form would stay in the application's filter list and keep
        // receiving PreFilterMessage calls.
        Application.RemoveMessageFilter(this);
    }
    /// <summary>
    /// Sees Tab for every window in the application while this form exists, and turns it into
    /// four non-breaking spaces when this form's editor has focus. Tab anywhere else is left to
    /// the other filters and the window it was meant for.
    /// </summary>
    public bool PreFilterMessage(ref Message m)
    {
        if (m.Msg == 0x0100)                // WM_KEYDOWN
        {
            // The Focused test leaves Tab in the To and Subject boxes to move between controls as
            // usual.
            if (m.WParam.ToInt32() == (int)Keys.Tab && HTMLEditor.Focused)
            {
                do_tab_key();
                // Returning true drops the message, so the browser never gets the Tab and focus
                // stays in the editor.
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Abort callback for GetThumbnailImage; returning false means never abort.
    /// </summary>
    public bool ThumbnailCallback() { return false; }
    /// <summary>
    /// Scales the image file to 80x80 pixels for the face box; a file that can't be read is only
    /// logged, and face.Image keeps its previous value.
    /// </summary>
    private void load_image(string fname)
    {
        try {

    System.Drawing.Image.GetThumbnailImageAbort myCallback =
    new System.Drawing.Image.GetThumbnailImageAbort(this.ThumbnailCallback);
    Image z = Image.FromFile(fname);
    face.Image = stat.image_resize_pixels(z, 80, 80);
    z.Dispose();

        } catch (Exception ee) {
            stat.imsg("Could not read image file {0} {1}", fname, ee.ToString());
        }
    }
    /// <summary>
    /// Runs on every timer tick. The picture is chosen only while face.Image is null: the friend's
    /// larger image with rounded corners, otherwise masked_man.png; later edits to To don't replace
    /// it. The status label is rebuilt on each tick, black by default and green when the friend is
    /// online.
    /// </summary>
    private void update_face()
    {

        Friend f = Background.find_friend(stat.email_only(to.Text));
        if (face.Image == null) {
		if (f != null) {
		    if (f.image!=null) {
	    System.Drawing.Image.GetThumbnailImageAbort myCallback =
	    new System.Drawing.Image.GetThumbnailImageAbort(this.ThumbnailCallback);
	    face.Image = stat.image_resize_pixels(f.imagebig, 80, 80);
	    face.Image = stat.RoundCorners(face.Image, 15, this.BackColor);
		    }
		}
		if (face.Image == null) {
		    load_image(stat.appcommon("masked_man.png"));
		}
        }
        // Cleared first so an unknown recipient leaves the label empty.
        online_status.Text = "";
        if (f != null)
        {
	    online_status.ForeColor=Color.Black;
            online_status.Text = f.display(false);
            if (f.isonline)  {
	    online_status.ForeColor=Color.Green;
            }
        }
    }
    /// <summary>
    /// Does nothing without an original message; with one it shows the subject box. A subject
    /// already containing "re:" anywhere, in any case, is kept as is; otherwise "re: " is prefixed,
    /// e.g. "Lunch" becomes "re: Lunch" and "RE: Lunch" stays "RE: Lunch".
    /// </summary>
    private void init_subject(Header xoriginal)
    {
	if (xoriginal == null) return;
	set_subj(true);
        if (xoriginal != null && xoriginal.subject!=null)
        {
            subject.Text = String.Format("Re: {0}", xoriginal.subject);
            if (xoriginal.subject.ToLower().Contains("re:"))
            {
                subject.Text = String.Format("{0}", xoriginal.subject);
            }
            else
            {
                subject.Text = String.Format("re: {0}", xoriginal.subject);
            }
        }

    }

    /// <summary>
    /// Shorthand for the full init with no subject or body override.
    /// </summary>
    public void init(String to, Mbox xmb, Mentry xmentry, Header xoriginal, String textonly, Mode xmode)
    {
	stat.imsg("popup_send_message, mode {0}", xmode); 
	init(to, xmb, xmentry, xoriginal, textonly, xmode, null, null);
    }

    /// <summary>
    /// Fills the form and shows it; call once after construction. Order: account from the mailbox,
    /// body text (mybody wins when non-empty, otherwise textonly must be non-null), quoted HTML
    /// plus signature.htm if present, write to a temp file, recipient and subject, activity record,
    /// optional swap to the saved draft, then navigate the editor to the file and switch it to
    /// design mode.
    /// </summary>
    public void init(String to, Mbox xmb, Mentry xmentry, Header xoriginal, String textonly, Mode xmode, String mysubject, String mybody)
    {
	mb = xmb;
	mentry = xmentry;
	if (xmb!=null) ac = xmb.ac;
	mode = xmode;
	stat.imsg("init: mode is {0} STEPA", mode);
        this.Text = String.Format("Compose email from {0}", ac.email);
	original = xoriginal;
	bool is_empty = false;
	if (mybody!=null && mybody.Length>0) textonly = mybody;
	// is_empty tells stat.quoted_html there is no original text to quote; Unquoted mode forces it
	// even when text exists.
	if (textonly.Length == 0) is_empty = true;
	string quoted = stat.quoted(textonly);
	if (mode == Mode.Unquoted) is_empty = true;
	stat.imsg("init: mode is {0} STEPB", mode);
	// In Redirect mode the editor shows only this note; do_ok attaches the original header
	// instead.
	if (mode == Mode.Redirect) textonly = "Original email from user is attached.";
	stat.imsg("SENDMAIL: INIT CALLED");
	quoted_html = stat.quoted_html(textonly, is_empty);
        string fname2 = stat.app("signature.htm");
        stat.imsg("Looking for signature {0}", fname2);
        if (File.Exists(fname2))
        {
            quoted_html += File.ReadAllText(fname2);
        }

	// Stamped with stat.time() to keep it apart from draft_file, which the editor may be switched
	// to below.
	fname = stat.path_temp(String.Format("temp_compose_{0}.htm", stat.time()));
	stat.imsg("File {0}", fname);
	try {
	    File.WriteAllText(fname, this.quoted_html);
	} catch (Exception e) {
		stat.imsg("Writealltext failed {0}", e.ToString());
	}
	quoted = "\n\n" + quoted;
	if (textonly.Length<4) quoted="";
	set_to(to);
	init_subject(xoriginal);
	if (mysubject!=null) {
	    subject.Text = String.Format("re: {0}", mysubject);
	    set_subj(true);
	} 
	
	// Redirect mode reads mentry.mid here and original.header in do_ok, so both must be supplied
	// for it.
	if (mode == Mode.Redirect) Background.set_activity("Forwarding", to, mentry.mid);
	else  if (mentry != null)
	{
	    Background.set_activity("Replying", to, mentry.mid);
	}
	else
        Background.set_activity("Composing", to, "");


	    // Send->Done marks and moves an original message, so it is hidden for a fresh compose.
	    if (original == null) senddone.Visible = false;

	when_show();
	    // Only the first open window offers the draft, since all windows share draft_file;
	    // answering Yes replaces this window's temp file with a copy of the draft before the
	    // editor loads it.
	    if (nsendmail==1) { 
		if (File.Exists(draft_file)) {
		    if (MessageBox.Show("Draft found, open draft instead?", "Open draft instead", MessageBoxButtons.YesNo) == DialogResult.Yes) {
			System.IO.File.Delete(fname);
			System.IO.File.Copy(draft_file, fname);
		    }
		}
	    }

	    HTMLEditor.Navigate(fname);
	    // DomDocument is read right after Navigate, before DocumentCompleted has fired; designMode
	    // set here makes the body editable.
	    // Under Mono the browser control has no HTML engine and no document to make editable.
	    if (HTMLEditor.Document != null) doc = HTMLEditor.Document.DomDocument as IHTMLDocument2;
	    if (doc != null) {
	    doc.charset = "utf-8";
	    doc.designMode = "On";
	    }

	stat.imsg("init: mode is {0} STEPZ", mode);
	this.Show();
	SuperFocus();
    }
    /// <summary>
    /// Builds one complete message through Mbuild: a plain-text part converted from the HTML with
    /// CRLF line ends, the HTML part, each path in files as an attachment, and fname as one more
    /// attachment when non-null. subj is a whole header line such as "Subject: Hello", not just the
    /// subject text.
    /// </summary>
    private string build_body(string email, string fullname, string to, string subj, string html, List<string> files, string fname)
    {
        Mbuild m = new Mbuild();
        string txt = stat.html_to_text(html);
	txt = stat.lf_to_crlf(txt);
        stat.imsg("as text {0}", txt);
        m.set_from(email, fullname);
        m.add_to(to);
        m.add_header(subj);
        m.set_body(txt);
        m.set_body_html(html);
        foreach (string z in files)
        {
            m.add_file(z);
        }
	if (fname!=null) m.add_file(fname);
        return m.buildit();
    }
    /// <summary>
    /// Common end of every send path: deletes the draft, flags the original as answered both
    /// locally and through the background queue, logs the start of the body, hides the window,
    /// works out the subject line, then either schedules the built message (when_t non-zero) or
    /// sends now through multi_send.
    /// </summary>
    private void do_ok() 
    {
            string build;
            string[] d = get_body() ;
	    try {
		// Any error here, including a missing draft, is ignored.
		File.Delete(draft_file);
	    } catch {}
	    stat.imsg("REPLY_OK,  done {0}", is_done);

            if (original != null)
            {
                mb.set_answered(original.uid);
                Background.que_add(new Bentry(Todo.set_flag, mb, original.uid, "\\Answered"));
		if (is_done) {
		    stat.imsg("SET GONE UID {0}", original.uid);
		    mb.set_gone(original.uid);
		}

            }

            stat.sendlog("Send button pressed from {0} to {1}",
	    		ac.user, 
	    		get_to());
	    // Logs at most 22 lines: the check after logging index 21 is the first that breaks.
	    for (int a = 0; a < d.Count(); a++)
	    {
		stat.sendlog("{0}", d[a]);
		if (a > 20) break;
	    }


            this.Visible = false;
            // compute subject line.

            String subline = "Subject: Yes";
	    // Trimming writes back into the box, so a subject of only spaces counts as empty.
	    subject.Text = subject.Text.Trim();
            if (subject.Text.Length>0) {
		subline = String.Format("Subject: {0}", subject.Text);
	    } else {

			// With no subject, the first ten body lines joined by spaces become the subject, cut
			// by stat.trim_toword to 60; all-blank lines give "Yes".
			String x="";
			try {
			    // A body with fewer than ten lines makes d[a] throw; the catch ends the loop and
			    // keeps what was gathered.
			    for (int a=0; a<10; a++) 
				x += " " + d[a];
			} catch {
			}
			try {
			    x = x.Trim();
			    if (x=="") x = "Yes";
			    subline = String.Format("Subject: {0}", 
					    stat.trim_toword(x, 60));
			} catch {
			}
	    }

            string fn2 = null;
            // For Redirect, the original header is written to a file under the mailbox path,
            // attached by build_body and deleted again after queuing.
            if (this.mode == Mode.Redirect) {
                fn2 = mb.get_path(String.Format("redirect{0}.eml", stat.time()));
                stat.string_to_file(original.header, fn2);
            }


            // Only the scheduled branch uses this build; multi_send builds its own copies from the
            // editor.
            build = build_body(ac.email, ac.fullname, get_to(), subline, get_body_html(), files, fn2);

            if (when_t != 0)  {
                stat.sendlog("Message is going to be sent later {0} {1}", when_t, when_r);
                Background.set_activity("Later", get_to(), (mentry==null) ? "" : mentry.mid);
                // A scheduled send goes out as one message to the whole To text, without list
                // expansion or mail merge.
                Background.que_send(build, get_to(), when_t, when_r, subline);
                done_something = true;
            } else {
                done_something = true;
                Background.set_activity("Sent", stat.email_only(get_to()), (mentry==null) ? "" : mentry.mid);
                stat.sendlog("Sent to background queue");
                multi_send(ac, get_to(), subline, fn2);
		// Only an immediate Send->Done on a reply queues the move; a scheduled one does only the
		// set_gone above.
		if (this.is_done)
		if (original != null)  {
		    Background.que_add(new Bentry(Todo.move, mb, original.uid, "Done"));
		}
            }
            if (fn2!=null) File.Delete(fn2);
	can_close = true;
    }
    /// <summary>
    /// Maps a placeholder name, compared case-sensitively, to a field of f; any other name comes
    /// back unchanged but without its braces, so "{{foo}}" becomes "foo".
    /// </summary>
    private string mail_merge_word(Friend f, string word) 
    {
	if (word=="FULLNAME") return f.Fullname();
	else if (word=="EMAIL") return f.email;
	else if (word=="FIRSTNAME") return f.nameonly();
	else if (word=="NAMEANDEMAIL") return f.nameandemail();
	else return word;
    }
    /// <summary>
    /// Copies html, replacing each "{{NAME}}" through mail_merge_word; i marks where copying
    /// resumes. E.g. "Hi {{FIRSTNAME}}!" gives q=3 and q2=14, appends "Hi " and the first name, and
    /// resumes at 16 for "!". A "{{" with no later "}}" stops the scan and the rest is copied as
    /// is.
    /// </summary>
    private string mail_merge(Friend f, string html) 
    {
	StringBuilder sb = new StringBuilder();
	int i = 0;
	while (i<html.Length) {
	    int q = html.IndexOf("{{", i);
	    if (q<0) break;
	    int q2 = html.IndexOf("}}", q+2);
	    if (q2<0) break;
	    string word = html.Substring(q+2, q2 - (q+2));
	    sb.Append(html.Substring(i, q - i));
	    sb.Append(mail_merge_word(f, word));
	    i = q2 + 2;
	}
	sb.Append(html.Substring(i));
	return sb.ToString();
    }

    /// <summary>
    /// Splits To on commas. If no trimmed entry starts with "[List: ", one message goes to the
    /// whole To text. Otherwise each entry is sent alone: a list entry such as "[List: club]"
    /// yields the name before "]", and each member gets a copy whose subject and body are
    /// mail-merged for them; any other non-empty entry gets its own unmerged message.
    /// </summary>
    private void multi_send(Account ac, string to, string sub, string fname) 
    {
	string listclue = "[List: ";
	List<string> names = to.Split(",".ToCharArray()).ToList();
	
	bool found = false;
	foreach (string name in names) {
	    if (name.Trim().StartsWith(listclue)) {
		found = true;
		break;
	    }
	}
	if (!found) {
	        string build = build_body(ac.email, ac.fullname, to, sub, get_body_html(), files, fname);
		Background.que_email(ac.email, to, build);
		return;
	}
	foreach (string name in names) {
	    string n = name;
	    n = n.Trim();
	    if (n.Length==0) continue;
	    if (n.StartsWith(listclue)) {
		n = n.Substring(listclue.Length);
		int i = n.IndexOf(']');
		n = n.Substring(0, i);
		List<Friend> lst = Background.list_members(n);
		foreach (Friend f in lst) {
		   stat.imsg("SENDING to {0} {1}", n, f.email);
		   // sub is the full "Subject: ..." line, so placeholders typed into the subject are
		   // merged too.
		   string sbj = mail_merge(f, sub);
		   string html = mail_merge(f, get_body_html());
	           string build = build_body(ac.email, ac.fullname, f.nameandemail(), sbj, html, files, fname);
		   Background.que_email(ac.email, f.email, build);
		}
	    } else {
		stat.imsg("SENDING to NON LIST {0}", n);
	        string build = build_body(ac.email, ac.fullname, n, sub, get_body_html(), files, fname);
		Background.que_email(ac.email, n, build);
	    }
	}
    }
    public void set_body(String xbody)
    {
    }

    public void set_to(string xto)
    {
        to.Text = xto;
    }
    public string get_to()
    {
        return to.Text;
    }
    /// <summary>
    /// This is the HTML that is sent, saved as the draft and saved as the signature.
    /// </summary>
    public string get_body_html() 
    {
	return stat.fix_blank_div(HTMLEditor.DocumentText);
    }
    /// <summary>
    /// Returns the plain-text lines of the body for the send log and for building a subject.
    /// Splitting on both '\r' and '\n' puts an empty entry between every CRLF pair. n ends as the
    /// index of the last non-empty entry, and the array is cut after it.
    /// </summary>
    public string[] get_body() 
    {
        string html = HTMLEditor.DocumentText;
        html = stat.html_to_text(html);
        int n = -1;
        string[] s = html.Split("\r\n".ToCharArray());
	for (int i=0; i<s.Count(); i++) {
	    string a = s[i];
	    if (a.Length>0) if (a[a.Length-1] == '\r') s[i] = a.Substring(0, a.Length-1);
	    
	    if (a.Length>0) n = i;
	}
	    stat.imsg("resized to {0}", n);
	    // When every entry is empty, n stays -1 and the array is resized to length 0.
	    Array.Resize(ref s, n + 1);
	    stat.imsg("resized to =={0}", s.Count());

        return s;
    }
    Mbox mb;
    Mentry mentry;
    bool keep_focus = false;
    /// <summary>
    /// Null when init got no original; do_ok then skips all flagging and moving.
    /// </summary>
    Header original;
    Account ac;
    /// <summary>
    /// Temp file the editor was navigated to; save_draft later points it at draft_file.
    /// </summary>
    string fname;
    string quoted_html;
    /// <summary>
    /// Element active when Tab was pressed in the editor; nice_focus refocuses it once and clears
    /// it.
    /// </summary>
    private HtmlElement was_active;
    /// <summary>
    /// do_ok sets can_close and done_something before Close, so FormClosing does not record a
    /// cancel.
    /// </summary>
    private void send_Click(object sender, EventArgs e)
    {
        DialogResult = System.Windows.Forms.DialogResult.OK;
        do_ok();
        Close();
    }

    private void body_TextChanged(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Same as Send, but is_done is set first so do_ok marks the original gone and queues its move.
    /// </summary>
    private void senddone_Click(object sender, EventArgs e)
    {
        DialogResult = System.Windows.Forms.DialogResult.OK;
        is_done = true;
        do_ok();
        Close();
    }

    /// <summary>
    /// Toggles the preset time list; while it is shown it captures the mouse so the next click goes
    /// to it.
    /// </summary>
    private void whensend_Click(object sender, EventArgs e)
    {
        times.Visible = !times.Visible;
        if (times.Visible)
        {
            times.Capture = true;
            times.BringToFront();
        }
    }
    /// <summary>
    /// Opens the when dialog for "More...". A repeat with no start time starts now: when_r non-zero
    /// with when_t 0 sets when_t to stat.time(). Cancelling leaves the form open and nothing
    /// queued.
    /// </summary>
    private void do_later()
    {
        @when a = new @when();
        DialogResult b = a.ShowDialog();
        if (b == System.Windows.Forms.DialogResult.OK)
        {
            when_t = a.get_time();
            when_r = a.get_repeat();
            if (when_r != 0)
                if (when_t == 0)
                    when_t = stat.time();
            when_show();
            DialogResult = System.Windows.Forms.DialogResult.OK;
            do_ok();
            Close();
        }
    }

    private void when_show()
    {
        if (when_t == 0)
        {
        }
        else
        {
            stat.imsg("When is {0}", when_t);
        }
    }

    private void when_label_Click(object sender, EventArgs e)
    {
    }

    private void to_TextChanged(object sender, EventArgs e)
    {
    }

    private void body_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
    {

    }

    private void sendmail_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
    {

    }

    private void body_KeyPress(object sender, KeyPressEventArgs e)
    {
        if (e.KeyChar == '\t')
        {
        }
    }

    private void body_Leave(object sender, EventArgs e)
    {
        stat.imsg("Leave event");
        if (keep_focus)
        {
        }
        keep_focus = false;
    }
    private void body_TabIndexChanged(object sender, EventArgs e)
    {
        stat.imsg("tabindexchanged");
    }
    private void attach_Click(object sender, EventArgs e)
    {
    }
    /// <summary>
    /// Adds the chosen file to files and rebuilds the label from every name, so a file chosen twice
    /// is attached twice. Names are joined by ", ", and once the text passes 30 characters each
    /// later name starts on a new line; three 20-character names give "a, b, " then a newline
    /// before the third.
    /// </summary>
    private void attach_Click_1(object sender, EventArgs e)
    {
        string fn;
        OpenFileDialog ofd = new OpenFileDialog();
        ofd.Title = "Attach a file";
        ofd.InitialDirectory = @"c:\";
        ofd.Filter = "All files (*.*)|*.*|All files (*.*)|*.*";
        ofd.FilterIndex = 2;
        ofd.RestoreDirectory = true;
        if (ofd.ShowDialog() == DialogResult.OK)
        {
            fn = ofd.FileName;
            stat.imsg("Attach {0}", fn);
            files.Add(fn);
            string s = "";
            foreach (string a in files)
            {
                if (s.Length>0) s += ", ";
                if (s.Length>30) s+="\n";
                s += stat.nice_fname(a);
            }
            attached_list.Text = s;
        }
    }
    private void toggle_subject()
    {
        set_subj(!issubj);
    }
    /// <summary>
    /// Returns early when already in the requested state, so issubj must always match the controls'
    /// visibility.
    /// </summary>
    private void set_subj(bool show) 
    {
	if (issubj==show) return;
	issubj = show;
        subject.Visible = show;
        subjlabel.Visible = show;
    }
    private void toggleSubjectToolStripMenuItem_Click(object sender, EventArgs e)
    {
        toggle_subject();
    }

    private void Subj_Click(object sender, EventArgs e)
    {
        toggle_subject();
    }

    private void subject_TextChanged(object sender, EventArgs e)
    {

    }

    private void online_status_Click(object sender, EventArgs e)
    {

    }
    /// <summary>
    /// Does nothing until the document and its body exist, which is why Load and Navigated both
    /// call it.
    /// </summary>
    private void SuperFocus()
    {
	if (HTMLEditor.Document != null && HTMLEditor.Document.Body != null)
        HTMLEditor.Document.Body.Focus();
    }
    /// <summary>
    /// Carries out an outdent requested on Enter: when unindent_depth &gt; 0 a blank DIV is
    /// inserted at the caret first, then Outdent runs unindent_depth times. It runs from a later
    /// timer tick or previewed key, not during the Enter keystroke itself.
    /// </summary>
    private void action_unindent()
    {
	    if (do_unindent) {
		if (unindent_depth>0) {
		    insert_blank();
		}
                for (int i=0; i<unindent_depth; i++) 
		    HTMLEditor.Document.ExecCommand("Outdent", false, null); 
			// Outside the loop: RemoveFormat runs once, after all outdents.
			HTMLEditor.Document.ExecCommand("RemoveFormat", false, null);
		
		do_unindent=false;
	    }
    }
    /// <summary>
    /// The first tick only starts the save clock, so the first draft save comes on a later tick,
    /// once more than ten stat.time() units have passed.
    /// </summary>
    private void timer_Tick(object sender, EventArgs e)
    {
	action_unindent();
        update_face();
	if (last_save==0) last_save = stat.time();
	if (stat.time() - last_save > 10)
	{
	    last_save = stat.time();
            stat.imsg("Saving DRAFT {0}", draft_file);
            save_draft();
	}

    }
    /// <summary>
    /// Besides writing the draft, this points fname at draft_file, so later uses of fname mean the
    /// draft.
    /// </summary>
    private void save_draft()
    {
            string s = get_body_html() ;
	    fname = draft_file;
	    try {
		System.IO.File.WriteAllText(fname, s);
	    } catch (Exception e) {
		stat.imsg("Writealltext failed {0}", e.ToString());
	    }
    }

    /// <summary>
    /// A preset sends at once with when_t that far ahead, e.g. "5 Minutes" adds stat.nice_atoi("5
    /// Minutes") to stat.time() and resets when_r to 0; "More..." defers to do_later. The list is
    /// hidden first, so a cancelled "More..." leaves it hidden.
    /// </summary>
    private void times_SelectedIndexChanged(object sender, EventArgs e)
    {
        int i = times.SelectedIndex;
        // SelectedIndex is -1 when the selection is cleared.
        if (i < 0) return;
        stat.imsg("Seletec Time is {0} {1} seconds", times.Items[i].ToString(), 
                    stat.nice_atoi(times.Items[i].ToString()));
        times.Visible = false;

        if (times.Items[i].ToString()=="More...") {
            do_later();
        } else {
            when_t = stat.time() + stat.nice_atoi(times.Items[i].ToString());
            when_r = 0;
            when_show();
            DialogResult = DialogResult.OK;
            do_ok();
            Close();
        }
    }

    /// <summary>
    /// Records a cancel if nothing was sent. The shared draft is deleted only for UserClosing;
    /// other close reasons leave it on disk for the next first window to offer. nsendmail is
    /// lowered here.
    /// </summary>
    private void sendmail_FormClosing(object sender, FormClosingEventArgs e)
    {
        stat.imsg("Form closing");
	if (!done_something) 
	{
	    done_something = true;
            Background.set_activity("Cancelled", get_to(), "");
	}
        if (e.CloseReason == CloseReason.UserClosing)
        {
		try {
		    System.IO.File.Delete(draft_file);
		} catch {}

        }
	nsendmail--;
    }

    /// <summary>
    /// Appends the picked recipient after a comma with no space, e.g. "a@x" plus "b@y" gives
    /// "a@x,b@y", which multi_send's trimmed split reads as two entries.
    /// </summary>
    private void addto_Click(object sender, EventArgs e)
    {
        Addto a = new Addto();
        if (a.ShowDialog() == DialogResult.OK)
        {
            if (to.Text.Length == 0) to.Text = String.Format("{0}", a.get_to());
            else to.Text = String.Format("{0},{1}", to.Text, a.get_to());
        }
    }
    private void face_Click(object sender, EventArgs e)
    {

    }
    /// <summary>
    /// Focuses the body if the document already exists; Navigated repeats this otherwise.
    /// </summary>
    private void sendmail_Load(object sender, EventArgs e)
    {
        SuperFocus();
    }
    private void button1_Click(object sender, EventArgs e)
    {

    }
    private void indent_Click(object sender, EventArgs e)
    {
        
    }
    public void myonclick(object sender, EventArgs xe)
    {

    }
    public void mykeydown(Object sender, EventArgs xe)
    {
	// AttachEventHandler hands over plain EventArgs, which carry no key.
	KeyEventArgs e = xe as KeyEventArgs;
	stat.imsg("mykeydown evenet");
	if (e != null && e.KeyCode == Keys.Tab)
	{
	    stat.imsg("SHOULD INSERT SOME SPACES OF SOME SORT");
	    e.Handled = true;
	}
    }
    public void mykeypress(Object sender, EventArgs xe)
    {
	KeyPressEventArgs e = xe as KeyPressEventArgs;
	if (e == null) return;
	stat.imsg("mykeypress evenet {0}", e.KeyChar);
	e.Handled = true;
    }
    /// <summary>
    /// Each navigation brings a new document, so the key handlers are hooked again here, both
    /// through AttachEventHandler and through the MSHTML onkeydown and onkeypress properties.
    /// </summary>
    private void HTMLEditor_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
    {
	    HTMLEditor.Document.AttachEventHandler("OnKeyDown", new EventHandler(mykeydown));
	    HTMLEditor.Document.AttachEventHandler("OnKeyPress", new EventHandler(mykeypress));
	    doc = HTMLEditor.Document.DomDocument  as IHTMLDocument2;
	    doc.onkeydown = new KeyEventHandler(mykeydown);
	    doc.onkeypress = new KeyPressEventHandler(mykeypress);

    }

    /// <summary>
    /// Toggles bold on the selection; nice_focus then moves focus from the button back to the
    /// editor.
    /// </summary>
    private void h_bold_Click(object sender, EventArgs e)
    {
	HTMLEditor.Document.ExecCommand("Bold", false, null);
    nice_focus();
    }

    private void HTMLEditor_Navigated(object sender, WebBrowserNavigatedEventArgs e)
    {
	SuperFocus();
	    HTMLEditor.Document.AttachEventHandler("OnKeyDown", new EventHandler(mykeydown));
	    doc = HTMLEditor.Document.DomDocument  as IHTMLDocument2;
	    doc.onkeydown = new KeyEventHandler(mykeydown);
	    doc.onclick = new EventHandler(myonclick);
    }

    private void h_undent_Click(object sender, EventArgs e)
    {
	HTMLEditor.Document.ExecCommand("Outdent", false, null);
    nice_focus();
    }

    private void h_indent_Click(object sender, EventArgs e)
    {
	HTMLEditor.Document.ExecCommand("Indent", false, null);
    nice_focus();
    }
    private void do_unindent_now(int depth)
    {
                for (int i=0; i<unindent_depth; i++) 
		    HTMLEditor.Document.ExecCommand("Outdent", false, null); 
			HTMLEditor.Document.ExecCommand("RemoveFormat", false, null);

    }
    /// <summary>
    /// Wraps the selection in a span of the given class: the selected HTML becomes the span's
    /// innerHTML and replaces the selection. With no selection HTML, it pastes a span with one
    /// non-breaking space and an empty marker span with the next myid, moves the range to that
    /// marker through find_span_tag, then searches backwards for a space to place the caret.
    /// </summary>
    private void apply_class(string classname)
    {
	    doc = HTMLEditor.Document.DomDocument  as IHTMLDocument2;
	    IHTMLTxtRange range;
	    range = (IHTMLTxtRange)doc.selection.createRange();
	    string s = range.htmlText;
            simple_focus();
	    if (s!=null) {
		    doc.selection.clear();
		    IHTMLElement el = doc.createElement("span");
		    el.innerHTML = s;
		    el.setAttribute("className", classname,0);
		    range.pasteHTML(el.outerHTML);
	    } else {
	    string page="";
	    page = String.Format("<span class=\"{0}\">&nbsp;<span id=\"{1}\"></span></span>", classname, 
		    myid = myid + 1);
	    range.pasteHTML(page);
	    HtmlDocument doc2=HTMLEditor.Document;
	    HtmlElement inject = doc2.GetElementById(String.Format("{0}", myid));
	    IHTMLElement body = doc.body;
	    IHTMLElement inject2 = find_span_tag(myid);
	    if (inject2!=null) range.moveToElementText(inject2);
	    range.select();
	    range.findText(" ", -1, 0);
	    range.select();
	    }
    }
    /// <summary>
    /// Pastes a new DIV holding a non-breaking space and a marker span at the caret, then moves the
    /// selection to the marker so typing continues inside the new block.
    /// </summary>
    private void insert_blank()
    {
	    doc = HTMLEditor.Document.DomDocument  as IHTMLDocument2;
	    IHTMLTxtRange range;
	    range = (IHTMLTxtRange)doc.selection.createRange();
	    string s = range.htmlText;
	    string page = String.Format("<DIV>&nbsp;<span id=\"{0}\"></span></DIV>", myid = myid + 1);
	    range.pasteHTML(page);
	    HtmlDocument doc2=HTMLEditor.Document;
	    HtmlElement inject = doc2.GetElementById(String.Format("{0}", myid));
	    IHTMLElement inject2 = find_span_tag(myid);
	    if (inject2!=null) range.moveToElementText(inject2);
	    range.select();
    }

    private void font_bigger_Click(object sender, EventArgs e)
    {

	apply_class("bigger");

    }
    /// <summary>
    /// Linear scan of doc.all for a SPAN whose id is n in decimal; the first match is returned, and
    /// null means none.
    /// </summary>
    private IHTMLElement find_span_tag(int n) 
    {
	doc = HTMLEditor.Document.DomDocument  as IHTMLDocument2;
	foreach (IHTMLElement el in doc.all) {
	    if (el.tagName=="SPAN" && el.id==n.ToString()) 
	    {
		return el;
	    }
	}
	return null;
    }

    private void font_smaller_Click(object sender, EventArgs e)
    {
	apply_class("smaller");
    }

    /// <summary>
    /// Cancelling the dialog changes nothing; the chosen color goes in as ColorTranslator.ToHtml
    /// gives it, a name such as "Red" or a "#rrggbb" value.
    /// </summary>
    private void font_color_Click(object sender, EventArgs e)
    {
	if (colordlg.ShowDialog() != DialogResult.OK) return;
	Color c = colordlg.Color;
	HTMLEditor.Document.ExecCommand("ForeColor", false, ColorTranslator.ToHtml(c));
    nice_focus();
    }
    private void clear_formatting_Click(object sender, EventArgs e)
    {

	HTMLEditor.Document.ExecCommand("RemoveFormat", false, null);
    nice_focus();
    }
    private void PrintDomBegin()
    {
	if (HTMLEditor.Document != null)
	{
	    HtmlElementCollection elems = null;

	    HtmlDocument doc = HTMLEditor.Document;
	    if (doc != null)
	    {
		elems = doc.GetElementsByTagName("HTML");
		string s = PrintDom(elems, new StringBuilder(), 0);

		HTMLEditor.DocumentText = s;
	    }
	}
    }
    private string PrintDom(HtmlElementCollection elemColl, StringBuilder returnStr, int depth)
    {
	StringBuilder sb = new StringBuilder();
	foreach (HtmlElement elem in elemColl)
	{
	    string eleString = elem.GetAttribute("ID");
	    if (eleString == null || eleString.Length == 0)
	    {
		eleString = elem.GetAttribute("name");
		if (eleString == null || eleString.Length == 0)
		    eleString = "<no name>";
	    }
	    sb.Append(' ', depth * 4);
	    sb.Append(eleString + ": " + elem.TagName + "(Level " + depth + ")");
	    returnStr.AppendLine(sb.ToString());

	    if (elem.CanHaveChildren)
		PrintDom(elem.Children, returnStr, depth + 1);
	    sb.Remove(0, sb.Length);
	}
	return returnStr.ToString();
    }
    /// <summary>
    /// Carries the BLOCKQUOTE depth out of the recursive is_inside search.
    /// </summary>
    private class Thing
    {
	public int depth;
    }

    /// <summary>
    /// Normal quotes the original; Unquoted makes init treat the body as empty for quoting;
    /// Redirect replaces the body with a note and attaches the original header.
    /// </summary>
    public enum Mode
    {
	Normal = 0,
	Redirect = 1,
	Unquoted = 2,
    }

    /// <summary>
    /// Depth-first search for marker: isin turns true under a UL or OL and passes down, while q
    /// counts BLOCKQUOTE ancestors. Children are searched before the element itself is compared. A
    /// false result from a subtree does not stop the loop, so a marker outside any list yields
    /// false only after the rest of the tree is walked. A marker in a DIV under two nested
    /// BLOCKQUOTEs sets th.depth to 2.
    /// </summary>
    private bool is_inside(HtmlElementCollection body, HtmlElement marker, bool xisin, int depth, int qdepth, Thing th)
    {
	bool isin = xisin;
	foreach (HtmlElement e in body)
	{
	    isin = xisin;
	    if (e.TagName=="UL") isin=true;
	    if (e.TagName=="OL") isin=true;
	    // Only the BLOCKQUOTEs on the way down count, not siblings visited before.
	    int q = qdepth;
	    if (e.TagName=="BLOCKQUOTE") q++;
	    if (e.CanHaveChildren)
		if (e.Children != null && e.Children.Count > 0)
		    if (is_inside(e.Children, marker, isin, depth+1, q, th))
			return true;
	    // The marker span is removed from the page as soon as it is found.
	    if (e==marker) {
		e.OuterHtml="";
		th.depth = qdepth;
		if (isin) return true;
		return false;
	    }
	}
	return false;
    }
    /// <summary>
    /// Pastes an empty span whose id is the current stat.time() at the caret and lets is_inside
    /// find and remove it. depth is the BLOCKQUOTE depth at the caret, or 0 when the marker is not
    /// found.
    /// </summary>
    private bool is_inside_list(out int depth)
    {
	depth=0;
	HtmlDocument dom = HTMLEditor.Document;
	string h =String.Format("{0}",stat.time());
	doc = HTMLEditor.Document.DomDocument  as IHTMLDocument2;
	IHTMLTxtRange range;
	range = (IHTMLTxtRange)doc.selection.createRange();
	string page = String.Format("<span id=\"{0}\"></span>", h);
	range.pasteHTML(page);
	HtmlElementCollection elems = dom.GetElementsByTagName("BODY");

	HtmlElement inject = dom.GetElementById(h);

	Thing th = new Thing();
	th.depth = 0;
	bool ret = is_inside(elems, inject, false, 0, 0, th);
	depth = th.depth;
	stat.imsg("IS_INSIDE_LIST RETURNED {0} depth {1}", ret, th.depth);
	return ret;
    }
    /// <summary>
    /// Toggles a numbered list at the caret; the 50 ms sleep blocks the UI thread before focus
    /// returns to the editor.
    /// </summary>
    private void add_num_Click(object sender, EventArgs e)
    {
	    HTMLEditor.Document.ExecCommand("InsertOrderedList", false, null);
	    System.Threading.Thread.Sleep(50);
	    nice_focus();
    }
    /// <summary>
    /// Errors such as a null active element are logged, not thrown.
    /// </summary>
    private void simple_focus()
    {
	    try {
		HTMLEditor.Focus();
		    HTMLEditor.Document.ActiveElement.Focus();
	    } catch (Exception e) {
		    stat.imsg("focus failed {0}", e.ToString());
	    }
	
    }
    /// <summary>
    /// Returns focus to the editor after a toolbar click: first the active element or the document,
    /// then the element saved by the Tab preview if any, which is cleared so it is used only once.
    /// </summary>
    private void nice_focus()
    {
	    try {
		HTMLEditor.Focus();
		HtmlDocument doc = HTMLEditor.Document;
		HtmlElement cur = doc.ActiveElement;
		if (cur!=null) cur.Focus(); else doc.Focus();
		if (was_active!=null) was_active.Focus();
		was_active = null;
	    } catch (Exception e) {
		    stat.imsg("focus failed {0}", e.ToString());
	    }
    }
    private void add_list_Click(object sender, EventArgs e)
    {
	    HTMLEditor.Document.ExecCommand("InsertUnorderedList", false, null);
	    System.Threading.Thread.Sleep(50);
		    nice_focus();
    }
    /// <summary>
    /// Four non-breaking spaces, since HTML collapses a run of plain spaces into one.
    /// </summary>
    private void do_tab_key()
    {
	if (HTMLEditor.Focused) {
	    doc = HTMLEditor.Document.DomDocument  as IHTMLDocument2;
	    IHTMLTxtRange range;
	    range = (IHTMLTxtRange)doc.selection.createRange();
	    string page = String.Format("&nbsp;&nbsp;&nbsp;&nbsp;");
	    range.pasteHTML(page);
	}
    }
    /// <summary>
    /// Fallback for a Tab that reached the editor and moved focus to Send: pulls focus back to the
    /// editor and pastes the spaces there. undo_tab is cleared before anything that can throw, and
    /// errors are ignored.
    /// </summary>
    private void do_the_tab()
    {
	if (undo_tab) {
	    try {
	    undo_tab = false;
    		    nice_focus();
		    SuperFocus();
		    doc = HTMLEditor.Document.DomDocument  as IHTMLDocument2;
		    IHTMLTxtRange range;
		    range = (IHTMLTxtRange)doc.selection.createRange();
		    string page = String.Format("&nbsp;&nbsp;&nbsp;&nbsp;");
		    range.pasteHTML(page);
	    } catch {}
	}
    }
    private void send_Enter(object sender, EventArgs e)
    {
	do_the_tab();
    }
    /// <summary>
    /// Overwrites signature.htm with the whole current body; init appends this file to the body of
    /// every later compose.
    /// </summary>
    private void saveToolStripMenuItem_Click(object sender, EventArgs e)
    {
        string fname = stat.app("signature.htm");
        File.WriteAllText(fname, get_body_html());
    }
    private void sendmail_Click(object sender, EventArgs e)
    {
        stat.imsg("Click");
    }
    /// <summary>
    /// For Tab, the undo_tab flag and the active element are recorded on every call. After that,
    /// ignore_next lets only alternate calls through: calls 1, 3 and 5 continue, and 2 and 4 return
    /// at once. A call that passes first runs any pending outdent; for Enter it probes the caret
    /// and, outside a list, queues an outdent to the BLOCKQUOTE depth found.
    /// </summary>
    private void HTMLEditor_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
    {
	if (e.KeyCode == Keys.Tab)
	{
	    HtmlDocument dom = HTMLEditor.Document;
	    stat.imsg("Tab key pressed in html PREVIEW KEYDOWN");
	    undo_tab = true;
	    try {
		was_active = dom.ActiveElement;
	    } catch {
		stat.imsg("could not get the active element");
	    }
	}

	if (ignore_next) {
	    ignore_next=false;
	    return;
	}
	ignore_next=true;

	action_unindent();
	if (e.KeyCode == Keys.Return)
	{
	    int depth;
	    stat.imsg("preview_keydown, enter key pressed");
	    if (!is_inside_list(out depth)) {
		stat.imsg("YES - do undent +++ {0}", depth);
		unindent_depth=depth;
		do_unindent = true;
	    } else {
		stat.imsg("NOT leave it alone ---");
	    }
	}
    }

    private void sendmail_KeyPress(object sender, KeyPressEventArgs e)
    {
	stat.imsg("On keypress {0}", e.KeyChar);
    }
    /// <summary>
    /// Pastes x as HTML at the caret; the mail-merge menu items use it to insert the placeholders
    /// that mail_merge replaces for each member.
    /// </summary>
    private void insert_text(string x)
    {
	    doc = HTMLEditor.Document.DomDocument  as IHTMLDocument2;
	    IHTMLTxtRange range;
	    range = (IHTMLTxtRange)doc.selection.createRange();
	    range.pasteHTML(x);
    }

    private void mailMergeRecipientNameToolStripMenuItem_Click(object sender, EventArgs e)
    {
	insert_text("{{FULLNAME}}");
    }

    private void mailMergeRecipientEmailToolStripMenuItem_Click(object sender, EventArgs e)
    {
	insert_text("{{EMAIL}}");
    }

    private void mailMergeRecipientFirstNameToolStripMenuItem_Click(object sender, EventArgs e)
    {
	insert_text("{{FIRSTNAME}}");
    }

    private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
    {

    }

    private void cutToolStripMenuItem_Click(object sender, EventArgs e)
    {

    }
}
}
