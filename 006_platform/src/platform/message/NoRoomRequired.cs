namespace platform.message {
    /// <summary>
    /// Marks a room message that the sender may send for a room he is not in, such as entering it.
    /// </summary>
    public interface NoRoomRequired {}
}
