/*
 * Common abstract base for adventure messages received from clients; it adds no members.
 */
namespace platform.message.adventure {
	public abstract class AdventureMessage : ReceivableMessage {
	}
}
