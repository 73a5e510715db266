/*
 * Pairs an Account with a folder name so both can be carried together as one object.
 */
using System.Windows.Forms;


namespace zalrador
{
    public class MenuTag
    {
        public Account ac;
        public string folder;

        public MenuTag(Account xac, string xfolder)
        {
            ac = xac;
            folder = xfolder;
        }
    }
}
