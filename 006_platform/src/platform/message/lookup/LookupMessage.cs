/*
 * Empty abstract base for lookup messages, adding nothing to ReceivableMessage.
 */
namespace platform.message.lookup
{
    public abstract class LookupMessage:ReceivableMessage
    {
    }
}
