/*
 * Removes the sender from the multiplayer queues through QueueService when no game type is set;
 * otherwise it removes the sender only from that type's queue in MatchService.
 */
using battle;
using platform.service;
using platform.service.matching;

namespace platform.message.challenge {
	public class ExitMultiPlayerQueue : GameChallengeMessage {
		private Game.GameType? gameType;

		public override Message Handle() {
			if (!gameType.HasValue) {
				QueueService.RemoveFromMpQueues(sender);
			} else {
				MatchService.RemoveFromQueue(gameType.Value, sender);
			}
			return Ok();
		}
	}
}
