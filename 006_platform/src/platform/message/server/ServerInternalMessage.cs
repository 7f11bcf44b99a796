namespace platform.message.server {
    /// <summary>
    /// Marks a message that only travels between servers; MessageCenter never writes it to a
    /// client channel.
    /// </summary>
    public interface ServerInternalMessage {}
}
