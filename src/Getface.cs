/*
 * Dialog that shows a photo resized through stat.image_resize_simple and lets the user drag out a
 * square on it. A mouse press starts rect, dragging resizes it, and each change repaints the
 * picture box to draw the outline. On Ok the square is scaled back by the factor the resize
 * reported and cropped from the original into faceonly. The caller checks for DialogResult.OK and
 * then reads faceonly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace zalrador
{
    public class Getface : Form
    {
        private System.Windows.Forms.PictureBox pic;
        private System.Windows.Forms.Button ok;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button cancel;

        Rectangle rect = new Rectangle();
        /// <summary>
        /// Factor that image_resize_simple applied to the photo; ok_Click divides by it.
        /// </summary>
        double scaled = 1f;
        /// <summary>
        /// Read by the caller after the dialog closes; stays null unless Ok cropped successfully.
        /// </summary>
        public Image faceonly = null;
        Image original = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Getface));
            this.pic = new System.Windows.Forms.PictureBox();
            this.ok = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.cancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pic)).BeginInit();
            this.SuspendLayout();
            // pic
            this.pic.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pic.Image = ((System.Drawing.Image)(resources.GetObject("pic.Image")));
            this.pic.Location = new System.Drawing.Point(12, 52);
            this.pic.Name = "pic";
            this.pic.Size = new System.Drawing.Size(589, 338);
            this.pic.TabIndex = 0;
            this.pic.TabStop = false;
            this.pic.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseMove);
            this.pic.Click += new System.EventHandler(this.pictureBox1_Click);
            this.pic.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseDown);
            this.pic.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox1_Paint);
            // ok
            this.ok.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ok.Location = new System.Drawing.Point(526, 416);
            this.ok.Name = "ok";
            this.ok.Size = new System.Drawing.Size(75, 23);
            this.ok.TabIndex = 1;
            this.ok.Text = "Ok";
            this.ok.UseVisualStyleBackColor = true;
            this.ok.Click += new System.EventHandler(this.ok_Click);
            // label1
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(9, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(388, 17);
            this.label1.TabIndex = 2;
            this.label1.Text = "Select your face in this picure, the selection must be square.";
            // cancel
            this.cancel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cancel.Location = new System.Drawing.Point(447, 416);
            this.cancel.Name = "cancel";
            this.cancel.Size = new System.Drawing.Size(73, 23);
            this.cancel.TabIndex = 3;
            this.cancel.Text = "Cancel";
            this.cancel.UseVisualStyleBackColor = true;
            this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            // Getface
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(613, 451);
            this.Controls.Add(this.cancel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ok);
            this.Controls.Add(this.pic);
            this.Name = "Getface";
            this.Text = "Select Your Face";
            this.Load += new System.EventHandler(this.Getface_Load);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Getface_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Getface_MouseMove);
            ((System.ComponentModel.ISupportInitialize)(this.pic)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components = null;


        public Getface(Image photo)
        {
            InitializeComponent();
            Cursor = Cursors.Cross;
            // Double buffering avoids flicker from the repaint on every mouse move.
            DoubleBuffered = true;

            original = photo;
            pic.Image = stat.image_resize_simple(photo, new Size(400,400), out scaled);
        }

        private void Getface_Load(object sender, EventArgs e)
        {
        }

        private void Getface_MouseDown(object sender, MouseEventArgs e)
        {
            
        }

        private void Getface_MouseMove(object sender, MouseEventArgs e)
        {
        }


        private void pictureBox1_Paint(object sender, PaintEventArgs e)
        {
            using (Pen p = new Pen(Color.Red, 2))
            {
                // A drag left of the press point gives a negative size, which DrawRectangle skips.
                e.Graphics.DrawRectangle(p, Rectangle.FromLTRB(Math.Min(rect.Left, rect.Right), Math.Min(rect.Top, rect.Bottom),
                    Math.Max(rect.Left, rect.Right), Math.Max(rect.Top, rect.Bottom)));
            }
        }
        private void pictureBox1_MouseDown(object sender, MouseEventArgs e)
        {
            // A press starts a zero-size selection at the cursor, in picture box coordinates.
            rect = new Rectangle(e.X, e.Y, 0, 0);
            pic.Invalidate();
        }

        private void pictureBox1_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Both sides come from the horizontal drag distance, which keeps the selection
                // square. Pressing at (40,30) and moving to (140,90) gives a 100 by 100 square.
                rect = new Rectangle(rect.Left, rect.Top, e.X - rect.Left, e.X - rect.Left);
            }
            // Repaints on every move, even with no button held.
            pic.Invalidate();
        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {
        }

        private void ok_Click(object sender, EventArgs e)
        {
            try
            {
                // Inverts the display scale, e.g. a 0.5 shrink becomes 2.0, so a 100 px display
                // square becomes 200 px in the original.
                double inverse = 1.0/scaled;
                Rectangle crop = new Rectangle();
                // Every edge uses the same factor, so the square stays square in the original
                // apart from rounding.
                crop.X = (int)(rect.X * inverse);
                crop.Y = (int)(rect.Y * inverse);
                crop.Width = (int)(rect.Width * inverse);
                crop.Height = (int)(rect.Height * inverse);

                faceonly = stat.image_crop(original, crop);
                // Setting DialogResult closes the modal dialog. If cropping throws, the dialog
                // stays open and faceonly is left unchanged.
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception x)
            {
                stat.imsg("Exception in crop {0}", x.ToString());
            }
        }



    }
}
