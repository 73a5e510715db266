using System.Threading;

namespace zalrador
{
    /// <summary>
    /// Fetches one message's body in the background through its folder (Mbox.get_body), reporting
    /// the progress as it arrives and handing the body to got_message on the thread that created it
    /// (the reader's form thread).
    /// </summary>
    public class Getbody
    {
        public delegate void del_got_message(Mentry me, Header body);
        public delegate bool del_progress(Mentry me, int got, int tot);

        public Mentry me;
        public bool finished = false;

        public Getbody(Mentry xme, del_got_message got, del_progress progress)
        {
            me = xme;
            SynchronizationContext ui = SynchronizationContext.Current;
            Thread t = new Thread(() =>
            {
                Header body = null;
                try
                {
                    body = me.mb.get_body(me.uid, (g, tot) => progress(me, g, tot));
                }
                catch (System.Exception e)
                {
                    stat.imsg("getbody: fetch failed {0}", e.ToString());
                }
                finished = true;
                if (ui != null) ui.Post(x => got(me, body), null);
                else got(me, body);
            });
            t.IsBackground = true;
            t.Start();
        }
    }
}
