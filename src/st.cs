namespace zalrador
{
    /// <summary>
    /// The states of the presence loop in Friends.run.
    /// </summary>
    enum st
    {
        STATE_LOGIN,
        STATE_UPDATE,
        STATE_PICTURES,
        STATE_POLL,
        STATE_POLL_RESPONSE,
        STATE_SLEEP,
        STATE_SLEEPING,
        STATE_OFFLINE
    }

    /// <summary>
    /// Asks a long running job (Mbox.get_bodies) to stop early.
    /// </summary>
    public class Abort
    {
        public bool do_abort = false;
    }
}
