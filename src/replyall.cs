using System.Windows.Forms;

namespace zalrador
{
    /// <summary>
    /// Asked before replying to a message with several recipients: Yes replies to all of them,
    /// No (or closing) only to the sender. The caller places it by setting Location.
    /// </summary>
    public partial class replyall : Form
    {
        public replyall()
        {
            InitializeComponent();
        }
    }
}
