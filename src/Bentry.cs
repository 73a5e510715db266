namespace zalrador
{
    /// <summary>
    /// What Background's queue does with an entry.
    /// </summary>
    public enum Todo
    {
        move,
        copy,
        delete,
        set_flag,
        update_stop,
        update_start
    }

    /// <summary>
    /// One job for Background's queue: a message (uid) of a folder (mb), and the job's argument:
    /// the destination folder of a move or copy, or the flag of set_flag ("\\Seen").
    /// </summary>
    public class Bentry
    {
        public Todo todo;
        public Mbox mb;
        public int uid;
        public string arg;

        public Bentry(Todo xtodo, Mbox xmb, int xuid, string xarg)
        {
            todo = xtodo;
            mb = xmb;
            uid = xuid;
            arg = xarg;
        }
    }
}
