/*
 * Empty abstract base for received match messages, adding nothing to ReceivableMessage.
 */
namespace platform.message.match
{
    public abstract class GameMatchMessage : ReceivableMessage
    {
    }
}
