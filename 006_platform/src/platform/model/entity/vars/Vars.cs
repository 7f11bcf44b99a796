/*
 * Exposes each named configuration value of the vars table as a typed static accessor. Each reader
 * except LoggingEnabled goes through VarEntity.Get on every call. A missing key throws
 * AssertionError unless the accessor catches it and falls back to a default, as the two rating
 * matcher readers do. LoggingEnabled reads its value once and keeps it in a static field. Test
 * invokes every parameterless accessor by reflection, so that any missing or unparsable key ends
 * in one AssertionError.
 */
using System;
using System.Reflection;
using platform.util;

namespace platform.model.entity.vars {
  public class Vars {

    /// <summary>
    /// Null until LoggingEnabled first succeeds. After that it holds the value read then, and later
    /// changes to the row are not picked up.
    /// </summary>
    private static bool? loggingEnabled;

    public static bool OnlyModerators() {
      return VarEntity.Get("only_moderators").AsBoolean();
    }

    public static int UseExperimentalAi() {
      return VarEntity.Get("ai_use_experimental").AsInt();
    }

    public static int StartGold() {
      return VarEntity.Get("start_gold").AsInt();
    }

    //The version of StarterDeck to use
    public static sbyte StarterDeckVersion() {
      return VarEntity.Get("starter_deck_version").AsByte();
    }

    public static bool PlayerEnsureAllCards() {
      return VarEntity.Get("player_ensure_all_cards").AsBoolean();
    }

    public static float RewardWinEasy() {
      return VarEntity.Get("reward_win_easy").AsFloat();
    }

    public static float RewardWinMedium() {
      return VarEntity.Get("reward_win_medium").AsFloat();
    }

    public static float RewardWinHard() {
      return VarEntity.Get("reward_win_hard").AsFloat();
    }

    public static float RewardWinMulti() {
      return VarEntity.Get("reward_win_multi").AsFloat();
    }

    public static float RewardLossEasy() {
      return VarEntity.Get("reward_loss_easy").AsFloat();
    }

    public static float RewardLossMedium() {
      return VarEntity.Get("reward_loss_medium").AsFloat();
    }

    public static float RewardLossHard() {
      return VarEntity.Get("reward_loss_hard").AsFloat();
    }

    public static float RewardLossMulti() {
      return VarEntity.Get("reward_loss_multi").AsFloat();
    }

    public static float RewardTimeConstMultiplier() {
      return VarEntity.Get("reward_time_const_multiplier").AsFloat();
    }

    public static float RewardTimeRandMultiplier() {
      return VarEntity.Get("reward_time_rand_multiplier").AsFloat();
    }

    public static int RewardTargetIdealMatchSeconds() {
      return VarEntity.Get("reward_target_ideal_match_seconds").AsInt();
    }

    public static int RewardTargetLongMatchSeconds() {
      return VarEntity.Get("reward_target_long_match_seconds").AsInt();
    }

    public static float RewardMinTimeForCompletionSeconds() {
      return VarEntity.Get("reward_min_time_for_completion_seconds").AsFloat();
    }

    public static int RewardMatchCompletion() {
      return VarEntity.Get("reward_match_completion").AsInt();
    }

    public static int RewardIdolAi() {
      return VarEntity.Get("reward_idol_ai").AsInt();
    }

    public static int RewardIdolMulti() {
      return VarEntity.Get("reward_idol_multi").AsInt();
    }

    public static float RewardMultiplierAll() {
      return VarEntity.Get("reward_multiplier_all").AsFloat();
    }

    public static int RewardPerLabWin() {
      return VarEntity.Get("reward_per_lab_win").AsInt();
    }

    public static int RewardDailyEasy() {
      return VarEntity.Get("reward_daily_easy").AsInt();
    }

    public static int RewardDailyMedium() {
      return VarEntity.Get("reward_daily_medium").AsInt();
    }

    public static int RewardDailyHard() {
      return VarEntity.Get("reward_daily_hard").AsInt();
    }

    public static bool CardFaceUpFromLatestSet() {
      VarEntity var = VarEntity.Get("card_face_up_latest_set");
      return var.AsBoolean();
    }

    //Number of days between each refresh
    public static int CardFaceUpRefreshDays() {
      return VarEntity.Get("card_face_up_refresh_days").AsInt();
    }

    //Info about cards in store
    public static int LatestSet() {
      return VarEntity.Get("latest_set").AsInt();
    }

    //Info about idols in store
    public static int StoreIdolPriceGold() {
      return VarEntity.Get("store_idol_price_gold").AsInt();
    }

    //Info about avatars in store
    public static int StoreOutfitPriceGold() {
      return VarEntity.Get("store_outfit_price_gold").AsInt();
    }

    public static int StoreOutfitRefreshDays() {
      return VarEntity.Get("store_outfit_refresh_days").AsInt();
    }

    public static int StoreAvatarPartRefreshDays() {
      return VarEntity.Get("store_avatarpart_refresh_days").AsInt();
    }

    public static int StoreAvatarPartPriceGold() {
      return VarEntity.Get("store_avatarpart_price_gold").AsInt();
    }

    //Weekly winners
    public static int WeeklyWinnersDay() {
      return VarEntity.Get("weekly_day").AsInt();
    }

    public static int WeeklyWinnersHour() {
      return VarEntity.Get("weekly_hour").AsInt();
    }

    /// <summary>
    /// Takes the var name from the caller, so any key can be read as an int, and Test skips this
    /// method because it has a parameter.
    /// </summary>
    public static int WeeklyWinnersReward(String varName) {
      return VarEntity.Get(varName).AsInt();
    }

    //Gold transaction fee
    public const String GOLD_TRANSACTION_FEE = "gold_transfer_fee";

    /// <summary>
    /// Reads the key held in GOLD_TRANSACTION_FEE, and that constant is public so the same key
    /// string is available outside this class.
    /// </summary>
    public static float GoldTransferFee() {
      return VarEntity.Get(GOLD_TRANSACTION_FEE).AsFloat();
    }

    public static int MarketplaceOffersPerProfile() {
      return VarEntity.Get("marketplace_offers_per_profile").AsInt();
    }

    public static float LimitedRareProbability() {
      return VarEntity.Get("limited_rare_probability").AsFloat();
    }

    public static float LimitedUncommonProbability() {
      return VarEntity.Get("limited_uncommon_probability").AsFloat();
    }

    public static int SeasonWeeks() {
      return VarEntity.Get("season_weeks").AsInt();
    }

    public static int SeasonNext() {
      return VarEntity.Get("season_next").AsInt();
    }

    public static String News() {
      return VarEntity.Get("news").AsString();
    }

    /// <summary>
    /// Writes through VarEntity.Set, which only updates a season_next row that already exists.
    /// </summary>
    public static void SetSeasonNext(int week) {
      VarEntity.Set("season_next", week);
    }

    //Rating matching
    public static float RatingMatcherInitialDiff() {
      // Example: with no rating_match_initial_diff row, Get throws AssertionError, the catch
      // leaves 50 in place and 50 is returned. Only that missing-row AssertionError is caught.
      float intialDiff = 50;
      try {
        intialDiff = VarEntity.Get("rating_match_initial_diff").AsFloat();
      } catch (java.lang.AssertionError) {
      }
      return intialDiff;
    }

    public static float RatingMatcherAdditionalDiffPerSecond() {
      // Falls back to 6 in the same way when the row is missing.
      float additionalDiffPerSecond = 6;
      try {
        additionalDiffPerSecond = VarEntity.Get("rating_match_additional_diff_per_second").AsFloat();
      }
      catch (java.lang.AssertionError) {
      }
      return additionalDiffPerSecond;
    }

    public static bool LoggingEnabled() {
      // The first call reads and stores the flag. A missing row throws and leaves the field null,
      // so the next call tries again.
      if (loggingEnabled == null) {
        loggingEnabled = VarEntity.Get("logging_enabled").AsBoolean();
      }
      return (bool)loggingEnabled;
    }

    public static void Test() {
      bool failed = false;
      // Collects only the static methods declared on Vars itself, public or not, so inherited
      // methods are never invoked.
      foreach (MethodInfo m in typeof(Vars).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
        if (!m.Name.Equals("Test")) {
          // Methods that need arguments, such as WeeklyWinnersReward and SetSeasonNext, are only
          // logged and not called.
          if (m.GetParameters().Length > 0)
            LogUtil.game.Info("Skipping test of: " + m.Name);
          else {
            //Invoke the method and see if it raises an exception.
            try {
              // Calling each reader forces its VarEntity.Get and its parse, and as a side effect
              // LoggingEnabled caches its value.
              m.Invoke(null, new Object[] { });
            }
            catch (Exception e) {
              // Reflection wraps the real error in a TargetInvocationException, so its inner
              // exception is logged when there is one.
              LogUtil.game.Error("Could not invoke: " + m.Name, (e as TargetInvocationException)?.InnerException ?? e);
              failed = true;
            }
          }
        }
      }
      // Failures are gathered first, so every bad key is logged before a single AssertionError is
      // thrown.
      if (failed)
        throw new java.lang.AssertionError("All variable methods could not be invoked.");
    }
  }
}
