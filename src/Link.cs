namespace zalrador
{
    /// <summary>
    /// The network side's callback types: a body download reports its progress in bytes and is
    /// stopped when the callback returns false.
    /// </summary>
    public class Link
    {
        public delegate bool del_progress_cb(int got, int tot);
    }
}
