/*
 * Shows a window for choosing which addresses from Background.complete become contacts or
 * favourites. It has four tabbed lists: suggestions for the primary account's email, favourites,
 * other contacts, and known addresses that are not yet contacts. Each context-menu item passes the
 * selected display strings to a Background call such as add_contact, favourite, unfavourite or
 * unfriend, and removes them from the source list. It then calls init_favourites, which rebuilds
 * the three contact-derived lists and the tab counts from Background. A search combo box and two
 * text boxes add single addresses directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace zalrador
{
    public partial class Suggest : Form
    {
        /// <summary>
        /// True once the combo holds a loaded set of entries; while true, combo_TextChanged leaves
        /// the items alone, and it resets to false only when the text is cleared.
        /// </summary>
        bool done_drop=false;

        /// <summary>
        /// Fills the suggestions list once, loads every known address into the combo sorted by
        /// name, and then builds the contact tabs. suggestions_list is never rebuilt by
        /// init_favourites, so its contents come only from here, less any entries removed later.
        /// </summary>
        public Suggest()
        {
            InitializeComponent();

            List<string> l = Background.complete.get_suggestions(
                Background.ac.primary().email, 0);

            foreach (string address in l)
            {
                suggestions_list.Items.Add(address);
            }

            List<Address> al = Background.complete.get_all();

            // Sorts in place by name using string.CompareTo, which is culture-aware; the combo
            // keeps this order because its Sorted property is not set.
            al.Sort(
                delegate(Address a, Address b)
                {
                    return a.name.CompareTo(b.name);
                });

            foreach  (Address address in al) {
                combo.Items.Add(address.ToString());
                // Set inside the loop, so it becomes true only when at least one address was
                // added; with none, the first typed character triggers a get_matching load in
                // combo_TextChanged.
                done_drop = true;
                
            }

            Cursor = Cursors.IBeam;

            init_favourites();
        }

        /// <summary>
        /// Rebuilds all_list, favourites_list and friends_list from Background and relabels the
        /// first two tabs with counts; the action methods call it last so the lists reflect
        /// Background after each change.
        /// </summary>
        private void init_favourites()
        {
            int contacts_count = 0;
            int favs_count = 0;


            List<Address> l = Background.complete.get_all();

            all_list.Items.Clear();

            // An address goes into all_list only when Background.find_friend finds no contact for
            // its email, so adding a contact makes it drop out of this tab on the next rebuild.
            foreach (Address ad in l)
            {
                string email = ad.email;
                if (null == Background.find_friend(email)) {
                all_list.Items.Add(ad.ToString());
                }

            }

            favourites_list.Items.Clear();
            friends_list.Items.Clear();

            List<Friend> li = Background.get_contacts_all();
            foreach (Friend f in li)
            {
                // Contacts flagged todelete are left out of both lists and both counts.
                if (f.todelete) continue;
                if (f.isfavourite())
                {
                    // Entries use the form "fullname <email>", which the double-click handlers
                    // reduce back to the email with stat.email_only.
                    favourites_list.Items.Add(f.fullname + " <" + f.email + ">");
                    favs_count++;
                }
                else
                {
                    contacts_count++;
                    friends_list.Items.Add(f.fullname + " <" + f.email + ">");
                }
            }

            // Index 0 is the Favourites page and index 1 the Contacts page, following the order
            // the pages were added to tab; for example, 3 favourites and 5 others give "Favourites
            // 3" and "Friends 5".
            tab.TabPages[0].Text = string.Format("Favourites {0}", favs_count);
            tab.TabPages[1].Text = string.Format("Friends {0}", contacts_count);

        }

        /// <summary>
        /// Loads matches lazily: clearing the text empties the items and re-arms loading, and a
        /// single typed character then loads get_matching results for it. Example: clear the box
        /// and type "j", and matches for "j" are added; typing "jo" loads nothing more, and the
        /// combo's own autocomplete narrows the list.
        /// </summary>
        private void combo_TextChanged(object sender, EventArgs e)
        {
            if (0 == combo.Text.Length)
            {
                done_drop = false;
                combo.Items.Clear();
            }

            if (done_drop) return;

            // Only length 1 triggers a load, so if the first character finds no matches, longer
            // text still loads nothing until the text is back to one character.
            if (combo.Text.Length == 1)
            {
                List<Address> l = Background.complete.get_matching(combo.Text);
                foreach (Address address in l)
                {
                    combo.Items.Add(address.name+" <"+address.email+">");
                    done_drop = true;
                }
                Cursor = Cursors.IBeam;
            }
        }

        private void list_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Always takes the first selected item: removing it from Items also drops it from
        /// SelectedItems, so the selection shrinks by one each pass and the loop ends when it is
        /// empty. add_contact gets false here, and count is used only for stat.imsg logging.
        /// </summary>
        private void add_friends(ListBox lb)
        {
            int count = 0;
            stat.imsg("Add friends starting {0}", lb.SelectedItems.Count);
            while (lb.SelectedItems.Count>0)
            {
                count++;
                stat.imsg("Add friends {0}", lb.SelectedItems[0].ToString());

                Background.add_contact(lb.SelectedItems[0].ToString(), false);


                lb.Items.Remove(lb.SelectedItems[0]);

            }
            stat.imsg("Add friends completed {0}", count);
            init_favourites();
        }
        /// <summary>
        /// Same loop as add_friends, but passes true to add_contact so each entry is added as a
        /// favourite.
        /// </summary>
        private void add_favourites(ListBox lb)
        {
            while (lb.SelectedItems.Count > 0)
            {
                Background.add_contact(lb.SelectedItems[0].ToString(), true); 

                lb.Items.Remove(lb.SelectedItems[0]);

            }
            init_favourites();
        }
        /// <summary>
        /// Passes the whole display string, not just the email, to Background.favourite, whereas
        /// friends_list_DoubleClick strips it with stat.email_only first.
        /// </summary>
        private void set_favourites(ListBox lb)
        {
            while (lb.SelectedItems.Count > 0)
            {
                Background.favourite(lb.SelectedItems[0].ToString());

                lb.Items.Remove(lb.SelectedItems[0]);

            }
            init_favourites();
        }


        /// <summary>
        /// Mirror of set_favourites, calling Background.unfavourite with the full display string of
        /// each selected entry.
        /// </summary>
        private void un_favourites(ListBox lb)
        {
            while (lb.SelectedItems.Count > 0)
            {
                Background.unfavourite(lb.SelectedItems[0].ToString());

                lb.Items.Remove(lb.SelectedItems[0]);

            }
            init_favourites();
        }
        /// <summary>
        /// Removes each selected contact through Background.unfriend; the Delete items on both the
        /// Favourites and Contacts menus use it.
        /// </summary>
        private void un_friend(ListBox lb)
        {
            while (lb.SelectedItems.Count > 0)
            {
                Background.unfriend(lb.SelectedItems[0].ToString());

                lb.Items.Remove(lb.SelectedItems[0]);

            }
            init_favourites();
        }

        /// <summary>
        /// Handles double-click on suggestions_list; with multi-select, every selected suggestion
        /// is added as a favourite, not only the clicked one.
        /// </summary>
        private void done_Click(object sender, EventArgs e)
        {
            add_favourites(suggestions_list);
        }

        /// <summary>
        /// Adds the combo text exactly as typed or chosen, as a favourite, without calling
        /// init_favourites.
        /// </summary>
        private void add_Click(object sender, EventArgs e)
        {
            Background.add_contact(combo.Text, true);

        }

        private void combo_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void tab_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Builds the same "name &lt;email&gt;" form the lists use from the two text boxes; their
        /// text is passed without checks, so empty boxes still reach add_contact.
        /// </summary>
        private void manual_add_Click(object sender, EventArgs e)
        {
            Background.add_contact(aname.Text+" <"+aemail.Text+">", true);
            init_favourites();

        }

        private void favourites_list_SelectedIndexChanged(object sender, EventArgs e)
        {
           

        }

        /// <summary>
        /// Double-click unfavourites only the single SelectedItem, passing just its email part.
        /// </summary>
        private void favourites_list_DoubleClick(object sender, EventArgs e)
        {
            if (null == favourites_list.SelectedItem) return;
            string em = favourites_list.SelectedItem.ToString();
            Background.unfavourite(stat.email_only(em));
            init_favourites();

        }

        private void tab_DoubleClick(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Double-click promotes one contact to favourite, by email only.
        /// </summary>
        private void friends_list_DoubleClick(object sender, EventArgs e)
        {
            if (null == friends_list.SelectedItem) return;
            string em = friends_list.SelectedItem.ToString();
            Background.favourite(stat.email_only(em));
            init_favourites();

        }

        private void all_list_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void rmenu_Opening(object sender, CancelEventArgs e)
        {

        }

        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {

        }

        private void r_friend_Click(object sender, EventArgs e)
        {
            add_friends(suggestions_list);
        }

        private void fav_unfav_click(object sender, EventArgs e)
        {
            un_favourites(favourites_list);
        }

        private void all_favourite_Click(object sender, EventArgs e)
        {

            add_favourites(all_list);
        }

        /// <summary>
        /// Adds the clicked known address as a favourite. The same string is also removed from
        /// suggestions_list if present; ObjectCollection.Remove does nothing for an absent item.
        /// The rebuild then drops the entry from all_list once find_friend sees the new contact.
        /// </summary>
        private void all_list_DoubleClick(object sender, EventArgs e)
        {
            if (null == all_list.SelectedItem) return;
            string em = all_list.SelectedItem.ToString();


            Background.add_contact(em, true);
            suggestions_list.Items.Remove(all_list.SelectedItem);
            init_favourites();

        }

        /// <summary>
        /// Delete on the Favourites menu removes the contact outright rather than unfavouriting it.
        /// </summary>
        private void fav_delete_Click(object sender, EventArgs e)
        {
            un_friend(favourites_list);
        }

        private void friend_favourite_Click(object sender, EventArgs e)
        {
            set_favourites(friends_list);
        }

        private void r_favourites_Opening(object sender, CancelEventArgs e)
        {

        }

        private void friend_delete_Click(object sender, EventArgs e)
        {
            un_friend(friends_list);
        }

        private void sug_favourite_Click(object sender, EventArgs e)
        {
            add_favourites(suggestions_list);
        }

        private void all_friend_Click(object sender, EventArgs e)
        {
            add_friends(all_list);
        }

        private void tab_MouseDown(object sender, MouseEventArgs e)
        {

        }


        /// <summary>
        /// Context-menu actions work on SelectedItems, so when nothing is selected this selects the
        /// item under the pointer first; an existing selection is left unchanged even if the click
        /// lands on another item.
        /// </summary>
        private void suggestions_list_MouseDown(object sender, MouseEventArgs e)
        {
            ListBox lb = suggestions_list;

            // If nothing is selected, try to select the item based on the
            // location of the mouse pointer
            if (lb.SelectedIndex < 0)
            {
                // Get the itemindex from the current position of the mouse
                int selIndex = lb.IndexFromPoint(e.X, e.Y);
                // IndexFromPoint returns ListBox.NoMatches, which is -1, for points below the last
                // item, and this check excludes it.
                if (selIndex >= 0 && selIndex < lb.Items.Count)
                {
                    // Select the current item from the mouse position
                    lb.SelectedIndex = selIndex;
                    lb.Refresh();
                }
            }

        }

        /// <summary>
        /// Same pointer selection as suggestions_list_MouseDown, for the Known Addresses list.
        /// </summary>
        private void all_list_MouseDown(object sender, MouseEventArgs e)
        {
            ListBox lb = all_list;

            // If nothing is selected, try to select the item based on the
            // location of the mouse pointer
            if (lb.SelectedIndex < 0)
            {
                // Get the itemindex from the current position of the mouse
                int selIndex = lb.IndexFromPoint(e.X, e.Y);
                if (selIndex >= 0 && selIndex < lb.Items.Count)
                {
                    // Select the current item from the mouse position
                    lb.SelectedIndex = selIndex;
                    lb.Refresh();
                }
            }

        }

        /// <summary>
        /// Same pointer selection, for the Contacts list.
        /// </summary>
        private void friends_list_MouseDown(object sender, MouseEventArgs e)
        {
            ListBox lb = friends_list;

            // If nothing is selected, try to select the item based on the
            // location of the mouse pointer
            if (lb.SelectedIndex < 0)
            {
                // Get the itemindex from the current position of the mouse
                int selIndex = lb.IndexFromPoint(e.X, e.Y);
                if (selIndex >= 0 && selIndex < lb.Items.Count)
                {
                    // Select the current item from the mouse position
                    lb.SelectedIndex = selIndex;
                    lb.Refresh();
                }
            }
        }

        /// <summary>
        /// Same pointer selection, for the Favourites list.
        /// </summary>
        private void favourites_list_MouseDown(object sender, MouseEventArgs e)
        {
            ListBox lb = favourites_list;

            // If nothing is selected, try to select the item based on the
            // location of the mouse pointer
            if (lb.SelectedIndex < 0)
            {
                // Get the itemindex from the current position of the mouse
                int selIndex = lb.IndexFromPoint(e.X, e.Y);
                if (selIndex >= 0 && selIndex < lb.Items.Count)
                {
                    // Select the current item from the mouse position
                    lb.SelectedIndex = selIndex;
                    lb.Refresh();
                }
            }
        }

        /// <summary>
        /// Closes the form; every change has already gone to Background as each action ran.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

    }
}
