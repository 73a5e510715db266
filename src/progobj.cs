/*
 * Wraps a single mutable string field, progress_text, which starts out empty.
 */
using System.Windows.Forms;

namespace zalrador
{
    public class Progobj
    {
        public string progress_text = "";
        public Progobj() { }
    }
}
