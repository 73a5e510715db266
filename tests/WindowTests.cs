/*
 * Opens WinForms windows the way the application does and drives them through named controls. find
 * looks up a control by name anywhere in a form, and mouse calls Control's protected handlers
 * through reflection to fake a drag. Modal dialogs are driven from their Shown handlers, since
 * ShowDialog only returns once the dialog closes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using zalrador;

/// <summary>
/// The Setup windows and the folder options, opened as the main window and the reader open them.
/// </summary>
public class WindowTests
{
    /// <summary>
    /// Single throws unless exactly one control in the whole tree has the name, so a renamed or
    /// duplicated control fails here.
    /// </summary>
    static T find<T>(Control form, string name) where T : Control
    {
        return (T)form.Controls.Find(name, true).Single();
    }

    /// <summary>
    /// A mouse event on a control, as the window system would give it.
    /// </summary>
    static void mouse(Control c, string what, int x, int y)
    {
        // The handlers are non-public instance methods, so reflection raises them. The event
        // carries the left button, one click and the given point.
        typeof(Control).GetMethod(what, BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
    }

    [Fact]
    public void log_window_lists_lines_logged_after_it_opens()
    {
        logform log = new logform();
        log.Show();
        try
        {
            string line = "log line " + Guid.NewGuid().ToString("N");
            stat.imsg("{0}", line);
            ListBox list = find<ListBox>(log, "loglist");
            // DoEvents inside the wait lets queued window messages run, since the test itself
            // occupies the UI thread.
            Hosts.wait(() =>
            {
                Application.DoEvents();
                return list.Items.Cast<object>().Any(i => i.ToString().Contains(line));
            }, 10);
        }
        finally
        {
            // The log target is reset to null before the window is disposed.
            stat.set_log(null);
            log.Dispose();
        }
    }

    [Fact]
    public void edit_folder_makes_the_folder_special_and_that_is_saved()
    {
        Account me = Engine.me;
        string folder = "Projects" + Guid.NewGuid().ToString("N").Substring(0, 8);
        // The folder is made special and then ordinary again, each time read back through a fresh
        // Accounts from the saved file, so both directions must be stored.
        foreach (bool tick in new[] { true, false })
        {
            Editfolder e = new Editfolder(folder, me);
            e.Shown += (s, a) =>
            {
                find<CheckBox>(e, "special").Checked = tick;
                find<Button>(e, "ok").PerformClick();
            };
            // as readmsg's folder menu does
            Assert.Equal(DialogResult.OK, e.ShowDialog());
            // The dialog's change is written out here, so the new Accounts load below can see it.
            Background.ac.save();

            Accounts saved = new Accounts();
            saved.load();
            Assert.Equal(tick, saved.find(me.email).is_special(folder));
        }
    }

    [Fact]
    public void face_square_is_cropped_from_the_full_picture_after_an_empty_try_and_cancel_keeps_none()
    {
        // 640x480 shows at 400x300; the face is where the display square (250,50) 100 wide maps
        Bitmap photo = new Bitmap(640, 480);
        using (Graphics g = Graphics.FromImage(photo))
        {
            g.Clear(Color.White);
            g.FillRectangle(Brushes.Blue, 400, 80, 160, 160);
        }
        Getface none = new Getface(photo);
        DialogResult cancelled = DialogResult.None;
        none.Shown += (s, a) =>
        {
            // Cancel is clicked before any square is marked, so faceonly must stay null.
            find<Button>(none, "cancel").PerformClick();
            cancelled = none.DialogResult;
            none.Close();
        };
        none.ShowDialog();
        Assert.Equal(DialogResult.Cancel, cancelled);
        Assert.Null(none.faceonly);

        Getface face = new Getface(photo);
        face.Shown += (s, a) =>
        {
            Button ok = find<Button>(face, "ok");
            // OK before any square is chosen is the empty try: faceonly stays null and the dialog
            // stays open for the drag that follows.
            ok.PerformClick();
            Assert.Null(face.faceonly);
            PictureBox pic = find<PictureBox>(face, "pic");
            // Pressing at (250,50) and moving to (350,150) marks a 100 by 100 square on the
            // display.
            mouse(pic, "OnMouseDown", 250, 50);
            mouse(pic, "OnMouseMove", 350, 150);
            ok.PerformClick();
        };
        Assert.Equal(DialogResult.OK, face.ShowDialog());
        Bitmap got = (Bitmap)face.faceonly;
        // A 160 square with blue at both corners shows the crop was taken from the full 640x480
        // picture at the mapped position, not from the scaled display.
        Assert.Equal(new Size(160, 160), got.Size);
        Assert.Equal(Color.Blue.ToArgb(), got.GetPixel(0, 0).ToArgb());
        Assert.Equal(Color.Blue.ToArgb(), got.GetPixel(159, 159).ToArgb());
    }
}
