namespace platform.message.store
{
    /// <summary>
    /// Base for the store messages: listing the items, buying one and selling scrolls back.
    /// </summary>
    public abstract class StoreMessage : ReceivableMessage
    {
    }
}
