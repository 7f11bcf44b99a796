/*
 * Declines a challenge from the given profile; when that profile isn't found, it still replies Ok.
 */
using platform.service;

namespace platform.message.challenge {
	public class GameChallengeDecline : GameChallengeMessage {
		private new int profileId;

		public override Message Handle() {
			var fromProfile = UserRegistry.ProfileFor(profileId);
			if (fromProfile != null) ChallengeService.DeclineChallenge(fromProfile, sender);
			return Ok();
		}
	}
}
