/*
 * Game effect sent when a match ends. The constructor captures the winner's color, each player's
 * stats and gold reward, challenge info, card rewards for winner and loser, and the loss and next
 * custom games. Fields writes them as JSON values into the outgoing map. Stats, rewards and
 * challenge info are built property by property, while card lists and custom games are turned into
 * trees by the shared Gson from JsonMessageEncoder. Any input given as null is written as a null
 * value under its key.
 */
using platform.model.entity;
using battle.ai.profile;
using System.Collections.Generic;
using CallersBane.Gameplay;
using platform.model.entity.challanges;
using platform.model.entity.customgame;
using com.google.gson;
using platform.message;

namespace battle.effect
{

	public class EndGame : CallersBane.Gameplay.Effect
	{
		private readonly PlayerColor winner;
		private readonly PlayerStats whiteStats;
		private readonly PlayerStats blackStats;
		private readonly GoldReward whiteGoldReward;
		private readonly GoldReward blackGoldReward;
		private readonly ChallengeInfo challengeInfo;
		private readonly List<CallersBane.Gameplay.Card> cardRewards;
		private readonly List<CallersBane.Gameplay.Card> loserCardRewards;
		private readonly CustomGameEntity lossGame;
		private readonly CustomGameEntity nextGame;

		public EndGame(Game game, GoldReward whiteGoldReward, GoldReward blackGoldReward, PlayerStats whiteStats, PlayerStats blackStats, ChallengeInfo challengeInfo, List<CallersBane.Gameplay.Card> cardRewards, List<CallersBane.Gameplay.Card> loserCardRewards, CustomGameEntity lossGame, CustomGameEntity nextGame)
		{
			// The winner is read at construction, so the game must already have a winner when this
			// effect is created.
			winner = game.Winner().board.Color;
			this.whiteStats = whiteStats;
			this.blackStats = blackStats;
			this.whiteGoldReward = whiteGoldReward;
			this.blackGoldReward = blackGoldReward;
			this.challengeInfo = challengeInfo;
			this.cardRewards = cardRewards;
			this.loserCardRewards = loserCardRewards;
			this.lossGame = lossGame;
			this.nextGame = nextGame;
		}

		protected override void Fields(Dictionary<string, object> o)
		{
			// Any color other than WHITE is reported as "black".
			o["winner"] = winner == PlayerColor.WHITE ? "white" : "black";
			o["whiteStats"] = StatsJson(whiteStats);
			o["blackStats"] = StatsJson(blackStats);
			o["whiteGoldReward"] = RewardJson(whiteGoldReward);
			o["blackGoldReward"] = RewardJson(blackGoldReward);
			o["challengeInfo"] = ChallengeInfoJson(challengeInfo);
			// Card lists and custom games go through JsonMessageEncoder's Gson instead of being
			// built by hand.
			o["cardRewards"] = cardRewards == null ? null : JsonMessageEncoder.Gson().ToJsonTree(cardRewards);
			o["loserCardRewards"] = loserCardRewards == null ? null : JsonMessageEncoder.Gson().ToJsonTree(loserCardRewards);
			o["lossGame"] = lossGame == null ? null : JsonMessageEncoder.Gson().ToJsonTree(lossGame);
			o["nextGame"] = nextGame == null ? null : JsonMessageEncoder.Gson().ToJsonTree(nextGame);
		}

		private static JsonObject StatsJson(PlayerStats s)
		{
			if (s == null)
			{
				return null;
			}
			JsonObject j = new JsonObject();
			j.AddProperty("profileId", s.ProfileId);
			j.AddProperty("idolDamage", s.IdolDamage);
			j.AddProperty("unitDamage", s.UnitDamage);
			j.AddProperty("unitsPlayed", s.UnitsPlayed);
			j.AddProperty("spellsPlayed", s.SpellsPlayed);
			j.AddProperty("enchantmentsPlayed", s.EnchantmentsPlayed);
			j.AddProperty("scrollsDrawn", s.ScrollsDrawn);
			j.AddProperty("totalMs", s.TotalMs);
			j.AddProperty("mostDamageUnit", s.MostDamageUnit);
			// The key is left out when there is no unit id, so readers see a missing key rather
			// than a null.
			if (s.MostDamageUnitId.HasValue)
			{
				j.AddProperty("mostDamageUnitId", s.MostDamageUnitId.Value);
			}
			return j;
		}

		private static JsonObject RewardJson(GoldReward r)
		{
			if (r == null)
			{
				return null;
			}
			JsonObject j = new JsonObject();
			j.AddProperty("matchReward", r.MatchReward);
			j.AddProperty("tierMatchReward", r.TierMatchReward);
			j.AddProperty("matchCompletionReward", r.MatchCompletionReward);
			j.AddProperty("idolsDestroyedReward", r.IdolsDestroyedReward);
			j.AddProperty("betReward", r.BetReward);
			return j;
		}

		private static JsonObject ChallengeInfoJson(ChallengeInfo ci)
		{
			if (ci == null)
			{
				return null;
			}
			// Level details such as name, description, difficulty, flavour and type come from a
			// fresh TowerLevelEntity lookup by id. Gold reward, card reward count, completion and
			// deck borrowing come from the ChallengeInfo.
			TowerLevelEntity lvl = TowerLevelEntity.Find(ci.Level.Id);
			JsonObject j = new JsonObject();
			j.AddProperty("id", lvl.Id().Value);
			// Optional text fields are added only when set; a null name, description or flavour
			// leaves its key out.
			if (lvl.Name() != null)
			{
				j.AddProperty("name", lvl.Name());
			}
			if (ci.GoldReward.HasValue)
			{
				j.AddProperty("goldReward", ci.GoldReward.Value);
			}
			// CardRewards is written under a name marking it as a count of cards.
			j.AddProperty("cardRewardCount", ci.CardRewards);
			j.AddProperty("isCompleted", ci.Completed);
			if (lvl.Description() != null)
			{
				j.AddProperty("description", lvl.Description());
			}
			// Difficulty and type are sent as their enum names.
			j.AddProperty("difficulty", lvl.LevelDifficulty().ToString());
			if (lvl.Flavour() != null)
			{
				j.AddProperty("flavour", lvl.Flavour());
			}
			j.AddProperty("borrowDeck", ci.IsBorrowingDeck);
			j.AddProperty("type", lvl.GetType_().ToString());
			return j;
		}
	}

}
