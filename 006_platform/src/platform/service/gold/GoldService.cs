/*
 * Moves profile gold and computes end-of-match gold rewards. GoldBalanceModifier reads a profile's
 * data, adjusts its gold and saves it, and does no balance check of its own. GoldTransferer runs
 * the argument, fee and balance checks, the last through ProfileGoldBalanceValidator, before it
 * calls the modifier. GoldTransferFeeCalculator turns a configured fee rate into a whole-gold fee.
 * GoldRewardService builds a Scoring input for each player, lets Scoring compute the gold, credits
 * any positive total through TransactionService and records it as a GoldRewardEntity.
 */
using System;
using CallersBane.Gameplay;
using platform.model.entity;
using platform.model.entity.vars;
using platform.service.profile;
using java.math;
using com.valralor.commons.system;

namespace platform.service.gold
{
	public class GoldBalanceModifier
	{
		private readonly ProfileDataService profileDataService;

		public GoldBalanceModifier(ProfileDataService profileDataService)
		{
			this.profileDataService = profileDataService;
		}

		/// <summary>
		/// Reads, changes and saves the profile's stored gold; zero is allowed here, unlike in
		/// GoldTransferer.
		/// </summary>
		public void Add(Profile profile, int amount)
		{
			VerifyAmount(amount);
			ProfileData data = profileDataService.GetData(profile.Id());
			SaveNewAmount(data, data.GetGold() + amount);
		}

		/// <summary>
		/// The stored gold can go below zero here, so callers that must prevent that check
		/// ProfileGoldBalanceValidator first, as GoldTransferer does.
		/// </summary>
		public void Subtract(Profile profile, int amount)
		{
			VerifyAmount(amount);
			ProfileData data = profileDataService.GetData(profile.Id());
			SaveNewAmount(data, data.GetGold() - amount);
		}

		private void SaveNewAmount(ProfileData data, int newAmount)
		{
			data.SetGold(newAmount);
			profileDataService.SaveData(data);
		}

		private static void VerifyAmount(int amount)
		{
			if (amount < 0)
			{
				throw new ArgumentException("Amount can not be negative.");
			}
		}
	}

	public class GoldRewardService
	{
		public static Rewards GetRewards(Game game)
		{
			return GetRewards(game, game.Type);
		}

		/// <summary>
		/// Both players get the same total game time, the sum of both TotalMs values, but each gets
		/// their own idol count; e.g. 300000 ms and 280000 ms give 580000 ms to both. Gold is
		/// credited during this call, before Rewards is returned.
		/// </summary>
		public static Rewards GetRewards(Game game, Game.GameType rewardType)
		{
			PlayerStats roundStatsWhite = PlayerStatsRegistry.Get(game, game.White);
			PlayerStats roundStatsBlack = PlayerStatsRegistry.Get(game, game.Black);
			long totalGameMs = roundStatsWhite.TotalMs + roundStatsBlack.TotalMs;
			GoldRewardService.GoldReward whiteReward = RewardPlayer(game, rewardType, game.White, totalGameMs, roundStatsWhite.IdolsDestroyed);
			GoldRewardService.GoldReward blackReward = RewardPlayer(game, rewardType, game.Black, totalGameMs, roundStatsBlack.IdolsDestroyed);
			return new Rewards(whiteReward.ToGameplay(), blackReward.ToGameplay());
		}

		/// <summary>
		/// Only a positive total without the bet is credited and recorded; a zero reward writes
		/// nothing.
		/// </summary>
		private static GoldRewardService.GoldReward RewardPlayer(Game game, Game.GameType type, Player player, long totalGameTimeMS, int idolsDestroyed)
		{
			GoldRewardService.GoldReward reward = CalcReward(game, type, player, totalGameTimeMS, idolsDestroyed);
			if (0 < reward.TotalRewardWithoutBet())
			{
				Profile profile = ProfileOf(player);
				TransactionService.AddGold(profile, reward.TotalRewardWithoutBet());
				GoldRewardEntity.Create(game.GameId, profile, reward);
			}
			return reward;
		}

		private static GoldRewardService.GoldReward CalcReward(Game game, Game.GameType type, Player player, long totalGameTimeMS, int idolsDestroyed)
		{
			Scoring.RewardInput input = new Scoring.RewardInput();
			// MatchTypeOf runs before the robot and lab check, so every game type passed in needs
			// a Scoring.MatchType member of the same name, or Enum.Parse throws.
			input.Type = MatchTypeOf(type);
			input.IsRobot = game.RobotFor(player) != null;
			input.TotalGameTimeMs = totalGameTimeMS;
			input.IdolsDestroyed = idolsDestroyed;
			input.MayReceiveMultiplayerChallengeReward = true;
			// Robot players and lab games get no reward (Scoring needs the reward vars for a lab
			// game's player, so it is not asked).
			if (input.IsRobot || type == Game.GameType.SP_LABMATCH)
				return new GoldReward();

			// For unranked multiplayer, a profile that may not receive the challenge reward is
			// scored at once with no reward vars, skipping the win, difficulty and surrender
			// inputs set below.
			if (type == Game.GameType.MP_UNRANKED)
			{
				input.MayReceiveMultiplayerChallengeReward = GameStat.MayReceiveMultiplayerChallengeReward(ProfileOf(player));
				if (!input.MayReceiveMultiplayerChallengeReward)
					return GoldReward.Of(Scoring.CalcReward(input, null));
			}
			Player opponent = game.OpponentOf(player);
			Player loser = game.Loser;
			// A null Loser makes both players count as winners.
			input.Won = player != loser;
			if (type == Game.GameType.SP_QUICKMATCH || GameTypes.IsTowerLike(type))
			{
				// The opponent must be an AiRobot or the cast throws; its difficulty is mapped to
				// Scoring.AiDifficulty by member name.
				input.IsCustomGame = game.SetupPipe().GetCustomGameId().HasValue;
				AiRobot robot = (AiRobot) game.RobotFor(opponent);
				input.OpponentDifficulty = (Scoring.AiDifficulty) System.Enum.Parse(typeof (Scoring.AiDifficulty), robot.GetDifficulty().ToString());
			}
			input.Surrendered = player.HasSurrendered;
			input.TierMultiplier = player.TierRewardMultiplier();
			// Only the winner of a multiplayer quick or ranked game gets the opponent's surrender
			// flag; in every other case the flag keeps its default.
			if (type == Game.GameType.MP_QUICKMATCH || type == Game.GameType.MP_RANKED)
			{
				if (player != loser)
					input.OpponentSurrendered = loser.HasSurrendered;
			}
			return GoldReward.Of(Scoring.CalcReward(input, RewardVars()));
		}

		/// <summary>
		/// Raises a winner's idol count to at least three when the loser surrendered: 1 becomes 3
		/// and 4 stays 4. The loser's count, or any count when nobody surrendered, is returned
		/// unchanged.
		/// </summary>
		private static int EnsureThreeIdolsOnSurrender(int idolsDestroyed, Player player, Player loser)
		{
			if (player == loser)
				return idolsDestroyed;
			if (!loser.HasSurrendered)
				return idolsDestroyed;
			return Math.Max(3, idolsDestroyed);
		}

		/// <summary>
		/// Reads every value from Vars on each call, so a changed setting applies to the next
		/// reward computed.
		/// </summary>
		private static Scoring.RewardVars RewardVars()
		{
			return new Scoring.RewardVars()
			{
				WinEasy = Vars.RewardWinEasy(),
				WinMedium = Vars.RewardWinMedium(),
				WinHard = Vars.RewardWinHard(),
				WinMulti = Vars.RewardWinMulti(),
				LossEasy = Vars.RewardLossEasy(),
				LossMedium = Vars.RewardLossMedium(),
				LossHard = Vars.RewardLossHard(),
				LossMulti = Vars.RewardLossMulti(),
				TimeConstMultiplier = Vars.RewardTimeConstMultiplier(),
				TimeRandMultiplier = Vars.RewardTimeRandMultiplier(),
				MinTimeForCompletionSeconds = Vars.RewardMinTimeForCompletionSeconds(),
				MultiplierAll = Vars.RewardMultiplierAll(),
				TargetIdealMatchSeconds = Vars.RewardTargetIdealMatchSeconds(),
				TargetLongMatchSeconds = Vars.RewardTargetLongMatchSeconds(),
				MatchCompletion = Vars.RewardMatchCompletion(),
				IdolAi = Vars.RewardIdolAi(),
				IdolMulti = Vars.RewardIdolMulti()
			};
		}

		private static Scoring.MatchType MatchTypeOf(Game.GameType type)
		{
			return (Scoring.MatchType) System.Enum.Parse(typeof (Scoring.MatchType), type.ToString());
		}

		private static Profile ProfileOf(Player player)
		{
			return Profile.FindById(player.ProfileId);
		}

		/// <summary>
		/// Copy of Scoring's gold breakdown; betReward is its only mutable part and is left out of
		/// TotalRewardWithoutBet.
		/// </summary>
		public class GoldReward
		{
			public readonly int matchReward;
			public readonly int tierMatchReward;
			public readonly int matchCompletionReward;
			public readonly int idolsDestroyedReward;
			public int betReward;

			/// <summary>
			/// Example: match 40, tier 10, completion 20 and idols 15 give 85, whatever betReward
			/// holds.
			/// </summary>
			public int TotalRewardWithoutBet()
			{
				return this.matchReward + this.tierMatchReward + this.matchCompletionReward + this.idolsDestroyedReward;
			}

			public GoldReward()
			{
				this.matchReward = 0;
				this.tierMatchReward = 0;
				this.matchCompletionReward = 0;
				this.idolsDestroyedReward = 0;
			}

			public GoldReward(long totalGameTimeMS, float reward_time_const_multiplier, float reward_time_rand_multiplier, int reward_target_ideal_match_seconds, int reward_target_long_match_seconds, int reward_match_completion, float multiplier, int idol_reward, int idols_destroyed, float tierMatchRewardMultiplier)
				: this(Scoring.Gold(totalGameTimeMS, reward_time_const_multiplier, reward_time_rand_multiplier, reward_target_ideal_match_seconds, reward_target_long_match_seconds, reward_match_completion, multiplier, idol_reward, idols_destroyed, tierMatchRewardMultiplier, Vars.RewardMultiplierAll()))
			{
			}

			private GoldReward(Scoring.GoldReward g)
			{
				matchReward = g.MatchReward;
				tierMatchReward = g.TierMatchReward;
				idolsDestroyedReward = g.IdolsDestroyedReward;
				matchCompletionReward = g.MatchCompletionReward;
			}

			internal static GoldReward Of(Scoring.GoldReward g)
			{
				return new GoldReward(g);
			}

			public CallersBane.Gameplay.GoldReward ToGameplay()
			{
				return new CallersBane.Gameplay.GoldReward()
				{
					MatchReward = matchReward,
					TierMatchReward = tierMatchReward,
					MatchCompletionReward = matchCompletionReward,
					IdolsDestroyedReward = idolsDestroyedReward,
					BetReward = betReward
				};
			}

			/// <summary>
			/// The four parts go through the Scoring copy constructor, and betReward is set
			/// afterwards because that constructor does not take it.
			/// </summary>
			public static GoldReward FromGameplay(CallersBane.Gameplay.GoldReward g)
			{
				var result = new GoldReward(new Scoring.GoldReward()
				{
					MatchReward = g.MatchReward,
					TierMatchReward = g.TierMatchReward,
					MatchCompletionReward = g.MatchCompletionReward,
					IdolsDestroyedReward = g.IdolsDestroyedReward
				});
				result.betReward = g.BetReward;
				return result;
			}
		}
	}

	public class GoldTransferFeeCalculator
	{
		private readonly VarsService varsRepository;

		public GoldTransferFeeCalculator(VarsService varsRepository)
		{
			this.varsRepository = varsRepository;
		}

		/// <summary>
		/// BigDecimal multiplies exactly, then IntValue drops the fraction: a rate of 0.05 on 250
		/// gold gives 12.50, so 12.
		/// </summary>
		public int CalculateFee(int amount)
		{
			return GetFee().Multiply(new BigDecimal(amount)).IntValue();
		}

		private BigDecimal GetFee()
		{
			// Building the BigDecimal from the value's string form keeps its short decimal text
			// instead of the binary expansion a floating value would give.
			return new BigDecimal(java.lang.JString.ValueOf(varsRepository.GetGoldTransferFee()));
		}
	}

	public class GoldTransferer
	{
		private readonly ProfileGoldBalanceValidator balanceValidator;
		private readonly GoldBalanceModifier balanceModifier;

		public GoldTransferer(ProfileGoldBalanceValidator balanceValidator, GoldBalanceModifier balanceModifier)
		{
			this.balanceValidator = balanceValidator;
			this.balanceModifier = balanceModifier;
		}

		/// <summary>
		/// The source loses the full amount and the target gets amount minus fee: 100 with fee 5
		/// takes 100 and credits 95, and the 5 is credited nowhere here.
		/// </summary>
		public void TransferAmount(Profile sourceProfile, Profile targetProfile, int amount, int fee)
		{
			ObjectHelper.VerifyNotNull("Source profile", sourceProfile);
			ObjectHelper.VerifyNotNull("Target profile", targetProfile);
			VerifyAmount(amount);
			VerifyFee(fee, amount);
			VerifyBalance(sourceProfile, amount);
			balanceModifier.Subtract(sourceProfile, amount);
			balanceModifier.Add(targetProfile, amount - fee);
		}

		/// <summary>
		/// Credits amount minus fee with no balance check, since nothing is taken from another
		/// profile.
		/// </summary>
		public void AddAmount(Profile profile, int amount, int fee)
		{
			ObjectHelper.VerifyNotNull("Profile", profile);
			VerifyAmount(amount);
			VerifyFee(fee, amount);
			balanceModifier.Add(profile, amount - fee);
		}

		public void SubtractAmount(Profile profile, int amount)
		{
			ObjectHelper.VerifyNotNull("Profile", profile);
			VerifyAmount(amount);
			VerifyBalance(profile, amount);
			balanceModifier.Subtract(profile, amount);
		}

		private void VerifyBalance(Profile sourceProfile, int amount)
		{
			if (!balanceValidator.HasAmount(sourceProfile, amount))
			{
				throw new ArgumentException("Source profile does not have enough gold.");
			}
		}

		/// <summary>
		/// Requires at least 1, stricter than the modifier's zero-or-more rule.
		/// </summary>
		private static void VerifyAmount(int amount)
		{
			if (amount < 1)
			{
				throw new ArgumentException("Amount needs to be above zero.");
			}
		}

		/// <summary>
		/// Keeping the fee within 0..amount makes amount - fee zero or more, so the later Add
		/// passes the modifier's check; a fee equal to the amount credits zero.
		/// </summary>
		private static void VerifyFee(int fee, int amount)
		{
			if (fee < 0)
			{
				throw new ArgumentException("Fee can not to be negative.");
			}
			if (fee > amount)
			{
				throw new ArgumentException("Fee can not to be bigger than amount to be transfered.");
			}
		}
	}

	public class ProfileGoldBalanceValidator
	{
		private readonly ProfileDataService profileDataService;

		public ProfileGoldBalanceValidator(ProfileDataService profileDataService)
		{
			this.profileDataService = profileDataService;
		}

		public bool HasAmount(Profile profile, int goldAmount)
		{
			ProfileData data = profileDataService.GetData(profile.Id());
			// An exact balance passes: a profile with 50 gold has 50.
			return goldAmount <= data.gold;
		}
	}
}
