/*
 * Empty base that groups card requests under ReceivableMessage.
 */
namespace platform.message.card {
	public abstract class CardMessage : ReceivableMessage {}
}
