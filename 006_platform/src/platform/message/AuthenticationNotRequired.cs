namespace platform.message {
    /// <summary>
    /// Marks a request that a channel may send before it has signed in; ReceivableMessage.Init then
    /// leaves the sender unset instead of refusing the message.
    /// </summary>
    public interface AuthenticationNotRequired {}
}
