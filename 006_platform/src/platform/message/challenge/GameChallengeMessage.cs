/*
 * Empty base that groups challenge requests under ReceivableMessage.
 */
namespace platform.message.challenge {
	public abstract class GameChallengeMessage : ReceivableMessage {}
}
