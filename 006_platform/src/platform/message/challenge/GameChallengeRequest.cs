/*
 * Validates a challenge from the sender to another profile, then hands it to ChallengeService. The
 * checks run in order: sender restriction and tournament, then the target is found, accepts
 * challenges and isn't the sender. A custom game id adds demo, existence, multiplayer and bet
 * checks, and it builds a random seed from the id and the game code.
 */
using battle.setup.function;
using platform.message.tournament;
using platform.model.entity;
using platform.model.entity.customgame;
using platform.service;
using platform.service.friend;
using platform.service.moderator;

namespace platform.message.challenge {
	public class GameChallengeRequest : GameChallengeMessage {
		private new int profileId;
		private new string deck;
		private int? customGameId;

		public override Message Handle() {
			// Check restriction
			if (ModeratorService.IsRestricted(sender)) return RestrictedFail();
			if (TournamentMessage.IsBusy(sender)) return Fail("You are still in the weekly tournament: your match can begin at any moment.");
			// Check target player
			var target = UserRegistry.ProfileFor(profileId);
			if (target == null) return Fail("Profile not signed in");
			if (!ProfileData.FindOrCreate(target).acceptChallenges) return Fail("Profile doesn't accept challenges");
			if (target.Equals(sender)) return Fail("You can't challenge yourself");
			// A block by the target still answers Ok, and no challenge is created.
			if (FriendService.HasBlocked(target, sender)) return Ok();

			CustomGameEntity cge = null;
			string randomSeed = null;
			// A null or negative id means a normal challenge with no custom game and no seed.
			if (customGameId != null && customGameId >= 0) {
				if (sender.IsDemo()) return DemoFail();
				if (target.IsDemo()) return Fail("You can't challenge a demo profile with custom games.");
				cge = CustomGameEntity.Find(customGameId.Value);
				if (cge == null) return Fail("Trying to play a multiplayer custom game that doesn't exist, id: " + customGameId);
				if (cge.isSinglePlayer) return Fail("Trying to play a single player game.");
				// Example: id 7 with game code C gives the seed customGameId(7);C.
				randomSeed = "customGameId(" + customGameId + ");" + cge.code;
				// The bet set up in the game code is checked against both players; any error text
				// fails the request.
				var betError = new SetupMap(cge.code).GetBet().GetErrors(sender, target);
				if (betError.Length > 0) return Fail(betError);
			}

			ChallengeService.CreateChallenge(sender, target, deck, randomSeed, cge);
			return Ok();
		}
	}
}
