using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace zalrador
{
    /// <summary>
    /// Picks recipients: favourites, then the other contacts as "name <email>", then the
    /// mail-merge lists as "[List: name]".
    /// </summary>
    public partial class Addto : Form
    {
        public Addto()
        {
            InitializeComponent();
            List<Friend> all = Background.get_friends_list().Where(f => f != null && !f.todelete).ToList();
            foreach (bool fav in new bool[] { true, false })
                foreach (Friend f in all)
                    if (f.isfavourite() == fav && !string.IsNullOrEmpty(f.email))
                        people.Items.Add(f.nameandemail());
            List<string> lists = Background.get_lists();
            lists.Sort();
            foreach (string l in lists)
                people.Items.Add(String.Format("[List: {0}]", l));
        }

        /// <summary>
        /// The ticked entries joined with ",".
        /// </summary>
        public string get_to()
        {
            return string.Join(",", people.CheckedItems.Cast<object>().Select(x => x.ToString()));
        }
    }
}
