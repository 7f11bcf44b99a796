/*
 * End setups settle a finished game: Handle returns the Rewards to hand out and may also grant or
 * record things directly through ISetupServices. The default path grants gold rewards plus a
 * chance of a random card. Adventure, lab and limited games each take their own path. BetSetup
 * takes a gold stake from both players at the start and pays it to the winner at the end.
 */
using System;

namespace CallersBane.Gameplay {

	public class AdventureEndSetup : EndSetup {
		private readonly ISetupServices services;

		public AdventureEndSetup(ISetupServices services = null) {
			this.services = services ?? NoSetupServices.Instance;
		}

		override
		public Rewards Handle(Game game, bool sendEffects) {
			// OTHER games and robot winners get nothing.
			var type = game.Type;
			if (type == Game.GameType.OTHER) {
				return Rewards.NoReward;
			}
			int profileId = game.Winner.ProfileId;
			if (services.IsRobot(profileId)) {
				return Rewards.NoReward; 
			}
			// killRange[0] and killRange[1] serve as the low and high ends of the payout. The gold
			// is drawn uniformly between them and truncated, so 10 to 20 with a roll of 0.5 pays
			// 15. The gold is added directly, which is why NoReward is still returned.
			int[] killRange = services.KillAdventureEncounter(profileId);
			int gold = (int)(killRange[0] + (killRange[1] - killRange[0]) * new System.Random().NextDouble());
			services.AddGold(profileId, gold);
			return Rewards.NoReward;
		}
	}

	/// <summary>
	/// Gold stake taken from both players at the start and paid to the winner twice over at the
	/// end.
	/// </summary>
	public class BetSetup : Setup {
		private int amount;
		private readonly ISetupServices services;

		public BetSetup(int amount, ISetupServices services = null) {
			this.amount = amount;
			this.services = services ?? NoSetupServices.Instance;
		}

		public int GetAmount() {
			return amount;
		}

		/// <summary>
		/// If either player cannot afford the stake, the amount drops to 0 for the rest of the game
		/// and both players get a chat notice, so no one is charged or paid. Otherwise, with an
		/// amount of 50, each player loses 50 here and the winner gains 100 in OnEnd.
		/// </summary>
		public void OnInit(Game game) {
			string error = GetErrors(game.White.ProfileId, game.Black.ProfileId);
			if (error.Length != 0) {
				amount = 0;
				services.PostChat("System", "No bet reward will be given for this match. Reason: " + error, 
					new []{ game.White.ProfileId, game.Black.ProfileId});
			}
			if (amount == 0) {
				return;
			}
			services.SubGold(game.White.ProfileId, amount);
			services.SubGold(game.Black.ProfileId, amount);
		}

		public void OnEnd(Game game) {
			if (amount == 0) {
				return;
			}
			services.AddGold(game.Winner.ProfileId, 2 * amount);
		}

		/// <summary>
		/// A stake of zero or less is always affordable.
		/// </summary>
		public bool CanAfford(int profileId) {
			if (GetAmount() <= 0) {
				return true;
			}
			return services.GetGold(profileId) >= GetAmount();
		}

		/// <summary>
		/// Returns one line for each player who lacks the gold. An empty string means the bet can
		/// go ahead.
		/// </summary>
		public string GetErrors(int p1, int p2) {
			string msg = "";
			if (!CanAfford(p1)) {
				msg += "- " +  p1 + " doesn't have enough gold for the bet.\n";
			}
			if (!CanAfford(p2)) {
				msg += "- " +  p2 + " doesn't have enough gold for the bet.\n";
			}
			return msg;
		}
	}

	public class DefaultEndSetup : EndSetup {
		private readonly ISetupServices services;

		public DefaultEndSetup(ISetupServices services = null) {
			this.services = services ?? NoSetupServices.Instance;
		}

		override
		public Rewards Handle(Game game, bool sendEffects) {
			if (GameTypes.IsMultiplayer(game.Type) && services.JoinedCount(game) < 2) {
				// Technically the game ended, but this scenario is handled as a forfeit,
				// so we won't count this as a regular game end.
				return Rewards.NoReward;
			}
			Rewards rewards = services.GetGoldRewards(game);
			// Card rewards.
			if (IsRewardCardGameType(game)) {
				RewardCard(game, rewards, game.Winner, 0.5);
				RewardCard(game, rewards, game.Loser, 0.25);
			}
			return rewards;
		}

		/// <summary>
		/// Robots are skipped. Otherwise game.Random is rolled against p, and a roll above p gives
		/// nothing: the winner gets a card with chance 0.5 and the loser with 0.25. A card is given
		/// only if that player earned a match completion gold reward, and it is stored as the
		/// winner's or the loser's card reward.
		/// </summary>
		private void RewardCard(Game game, Rewards rewards, Player player, double p) {
			if (services.IsRobot(player.ProfileId)) {
				return;
			}
			if (game.Random.NextDouble() > p) {
				return;
			}
			bool isWinner = player == game.Winner;
			// Eligibility is judged on the rolling player's own gold reward.
			GoldReward reward = player == game.White ? rewards.WhiteReward : rewards.BlackReward;
			if (reward.MatchCompletionReward > 0) {
				var cards = GiveRandomCard(game, player.ProfileId);
				if (isWinner) {
					rewards.Set(cards);
				} else {
					rewards.SetLoserCardRewards(cards);
				}
			}
		}

		/// <summary>
		/// Cards are given only for ranked games, multiplayer quick matches, and single-player
		/// quick matches against medium or hard AI. Games with a custom game id never qualify.
		/// </summary>
		private static bool IsRewardCardGameType(Game game) {
			// Lab/tutorials shouldn't provide extra cards, ever.
			if (game.SetupPipe().GetCustomGameId() != null) { // Custom game
				return false;
			}
			Game.GameType type = game.Type;
			return type == Game.GameType.MP_RANKED 
				|| type == Game.GameType.MP_QUICKMATCH 
				|| (type == Game.GameType.SP_QUICKMATCH 
					&& (game.SetupPipe().GetSetupMap().GetAiDifficulty() == AiDifficulty.MEDIUM  
						|| game.SetupPipe().GetSetupMap().GetAiDifficulty() == AiDifficulty.HARD));
		}

		private System.Collections.Generic.List<Card> GiveRandomCard(Game game, int profileId) {
			// Use public cards for things like tournaments.
			var types = game.Cards.AllPublic();
			// Picked uniformly from all public card types, using RandomUtil rather than the game's
			// own random source.
			int i = RandomUtil.Rnd(types.Count);
			CardType cardType = types[i];
			return services.GiveCards(1, profileId, cardType, true);
		}
	}

	public abstract class EndSetup : Setup {
		public abstract Rewards Handle(Game game, bool sendEffects);
	}

	/// <summary>
	/// Records against the lab entry whether the P2 side won, then returns the normal gold rewards.
	/// </summary>
	public class LabEndSetup : EndSetup {
		private readonly ISetupServices services;

		public LabEndSetup(ISetupServices services = null) {
			this.services = services ?? NoSetupServices.Instance;
		}

		override
		public Rewards Handle(Game game, bool sendEffects) {
			GameSetupPipe pipe = game.SetupPipe();
			services.RecordLabResult(pipe.GetLabEntryId(), game.Winner == pipe.GetPlayer(Target.P2));
			return services.GetGoldRewards(game);
		}
	}

	public class LimitedEndSetup : EndSetup {
		private readonly ISetupServices services;

		public LimitedEndSetup(ISetupServices services = null) {
			this.services = services ?? NoSetupServices.Instance;
		}

		override
		public Rewards Handle(Game game, bool sendEffects) {
			if (game.Type == Game.GameType.OTHER) {
				return Rewards.NoReward;
			}
			if (services.JoinedCount(game) < 2) {
				// Technically the game ended, but this scenario is handled as a forfeit,
				// so we won't count this as a regular game end.
				return Rewards.NoReward;
			}
			// Both players' results are handled whatever sendEffects says; the flag only controls
			// whether the returned messages are posted.
			object message1 = services.HandleLimitedGameEnd(game, game.White); // Never rewarded.
			object message2 = services.HandleLimitedGameEnd(game, game.Black); // Never rewarded.
			if (sendEffects) {
				services.PostMessage(message1, game.White);
				services.PostMessage(message2, game.Black);
			}
			// No rewards.
			return Rewards.NoReward;
		}
	}
}
