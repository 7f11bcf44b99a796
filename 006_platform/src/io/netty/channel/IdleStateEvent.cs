namespace io.netty.channel
{
    /// <summary>Event object fired on the pipeline when a channel goes idle.</summary>
    public sealed class IdleStateEvent
    {
        /// <summary>
        /// A single shared instance, compared by reference.
        /// </summary>
        public static readonly IdleStateEvent READER_IDLE = new IdleStateEvent();
    }
}
