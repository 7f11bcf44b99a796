namespace platform.message.limited
{
    /// <summary>
    /// Base for the limited mode messages: entering a run, picking its scrolls and playing its
    /// deck.
    /// </summary>
    public abstract class LimitedMessage : ReceivableMessage
    {
    }
}
