namespace platform.message.trade
{
    /// <summary>
    /// Common base for every trade request a client can send.
    /// </summary>
    public abstract class TradeMessage : ReceivableMessage
    {
        protected TradeMessage()
        {
        }
    }
}
