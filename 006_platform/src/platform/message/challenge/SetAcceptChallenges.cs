/*
 * Stores whether the sender accepts challenges, the flag GameChallengeRequest reads, then notifies
 * room users of the update.
 */
using platform.model.entity;
using platform.service;

namespace platform.message.challenge {
	public class SetAcceptChallenges : GameChallengeMessage {
		public bool acceptChallenges;
		
		public override Message Handle() {
			ProfileData.FindOrCreate(sender).acceptChallenges = acceptChallenges;
			RoomRegistry.NotifyRoomUsersOfUpdate(sender);
			return Ok();
		}
	}
}
