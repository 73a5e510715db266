using System;
using System.Collections;
using System.Windows.Forms;

namespace zalrador
{
    /// <summary>
    /// Sorts the reader's message list. Its one column shows no text, so two rows compare by the
    /// date of the Mentry in their Tag (then by uid); Order sets the direction.
    /// </summary>
    public class ListViewColumnSorter : IComparer
    {
        public int SortColumn;
        public SortOrder Order = SortOrder.None;

        public int Compare(object x, object y)
        {
            Mentry a = ((ListViewItem)x).Tag as Mentry;
            Mentry b = ((ListViewItem)y).Tag as Mentry;
            if (a == null || b == null || Order == SortOrder.None) return 0;
            int ret = DateTime.Compare(a.datetime, b.datetime);
            if (ret == 0) ret = a.uid.CompareTo(b.uid);
            return Order == SortOrder.Ascending ? ret : -ret;
        }
    }
}
