using System;
using System.Windows.Forms;

namespace zalrador
{
    /// <summary>
    /// Asks for a moment (default: an hour from now) and an optional repeat interval, for a
    /// reminder or a later send.
    /// </summary>
    public partial class when : Form
    {
        // Seconds for the repeat choices: none, daily, weekly, monthly (30 days).
        static readonly int[] repeats = { 0, 86400, 604800, 30 * 86400 };

        public when()
        {
            InitializeComponent();
            DateTime t = DateTime.Now.AddHours(1);
            t = new DateTime(t.Year, t.Month, t.Day, t.Hour, t.Minute, 0, DateTimeKind.Local);
            date.Value = t;
            time.Value = t;
            repeat.SelectedIndex = 0;
        }

        /// <summary>
        /// The chosen local date and time as Unix seconds (UTC), like stat.time().
        /// </summary>
        public int get_time()
        {
            DateTime t = DateTime.SpecifyKind(date.Value.Date + time.Value.TimeOfDay, DateTimeKind.Local);
            return (int)(t.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        /// <summary>
        /// The repeat interval in seconds, 0 for no repeat.
        /// </summary>
        public int get_repeat()
        {
            return repeats[Math.Max(0, repeat.SelectedIndex)];
        }
    }
}
