/*
 * Empty abstract base that lobby request messages derive from; it adds nothing to
 * ReceivableMessage.
 */
namespace platform.message.lobby
{
    public abstract class LobbyMessage:ReceivableMessage
    {
    }
}
