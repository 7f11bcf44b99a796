/*
 * Shared base for tower requests; it adds nothing to ReceivableMessage beyond a protected
 * constructor.
 */
namespace platform.message.tower
{
    public abstract class TowerMessage : ReceivableMessage
    {
        protected TowerMessage()
        {
        }
    }
}
