/*
 * Abstract base for adventure action messages received from clients; it declares no members.
 */
namespace platform.message.adventure.action {
	public abstract class AdventureAction : ReceivableMessage {
	}
}
