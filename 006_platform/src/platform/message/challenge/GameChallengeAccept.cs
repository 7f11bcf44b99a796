/*
 * Accepts a challenge from the given profile with the chosen deck. Before that, it checks that
 * neither player is busy in the tournament and that the challenger is still found.
 */
using platform.message.tournament;
using platform.service;

namespace platform.message.challenge {
	public class GameChallengeAccept : GameChallengeMessage {
		/// <summary>
		/// new hides inherited members of the same names, so Handle reads these private fields.
		/// </summary>
		private new int profileId;
		private new string deck;

		public override Message Handle() {
			if (TournamentMessage.IsBusy(sender)) return Fail("You are still in the weekly tournament: your match can begin at any moment.");
			var fromProfile = UserRegistry.ProfileFor(profileId);
			if (fromProfile == null) return Fail("It seems like the challenged user has gone offline.");
			if (TournamentMessage.IsBusy(fromProfile)) return Fail("That player is still in the weekly tournament.");

			var error = ChallengeService.AcceptChallenge(fromProfile, sender, deck);
			// An empty error string means the challenge was accepted.
			if (error.Length != 0) return Fail(error);

			return Ok();
		}
	}
}
