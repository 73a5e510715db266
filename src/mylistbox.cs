/*
 * ListBox subclass whose painting is left to the base ListBox; the constructor only builds the
 * designer container.
 */
using System.Windows.Forms;
using System.Drawing.Drawing2D; 

using System.Windows.Forms;

namespace zalrador
{
    public partial class mylistbox : ListBox
    {
        public mylistbox()
        {
            InitializeComponent();
        }
        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
        }		
    }
}
