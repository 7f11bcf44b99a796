namespace platform.message {
    /// <summary>
    /// Marks a game message that is handled even when the sender has no game; its game is then
    /// null.
    /// </summary>
    public interface NoGameRequired {}
}
