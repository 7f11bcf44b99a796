/*
 * Empty base that groups cluster requests under ReceivableMessage.
 */
namespace platform.message.cluster {
	public abstract class ClusterMessage : ReceivableMessage {}
}
