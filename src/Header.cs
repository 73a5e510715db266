namespace zalrador
{
    /// <summary>
    /// One message as fetched from the server or read from disk: the raw text (the whole message,
    /// or only its header block), its uid and size, its flags and its sequence number.
    /// </summary>
    public class Header
    {
        public int uid;
        public string header;
        public int size;
        public bool flags_seen;
        public bool flags_answered;
        public bool flags_forwarded;
        public bool flags_deleted;
        public int imap_base;

        public Header(int xuid, string all, int xsize)
        {
            uid = xuid;
            header = all;
            size = xsize;
        }

        /// <summary>
        /// The decoded subject of the raw text.
        /// </summary>
        public string subject
        {
            get
            {
                if (header == null) return null;
                Mime m = new Mime(false);
                m.decode(header);
                return m.subject;
            }
        }
    }
}
