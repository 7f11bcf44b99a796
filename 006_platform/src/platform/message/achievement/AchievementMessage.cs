/*
 * Common abstract base for achievement messages received from clients; it adds no members.
 */
namespace platform.message.achievement {
	public abstract class AchievementMessage : ReceivableMessage {
	}
}
