namespace platform.message.profile {
    /**
     * Handle a profile message
     */
    public abstract class ProfileMessage : ReceivableMessage { }
}
