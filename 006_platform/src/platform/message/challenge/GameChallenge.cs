/*
 * Outbound challenge notice holding the challenging profile and its custom game entity; it has no
 * handler.
 */
using platform.model.entity;
using platform.model.entity.customgame;

namespace platform.message.challenge {
	public class GameChallenge : Message {
		private readonly Profile from;
		private readonly CustomGameEntity customGame;

		public GameChallenge(Profile from, CustomGameEntity cge) {
			this.from = from;
			this.customGame = cge;
		}
	}
}
