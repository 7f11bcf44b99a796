/*
 * Computes Elo ratings, rank bands and the gold paid for a match. CalcReward turns a match
 * description and tunable values from RewardVars.FromJson into a base amount, an idol bonus and a
 * completion bonus. Gold then scales these by match length, a random factor seeded from the game
 * time, and global multipliers. Rating and RankFor stand apart from the reward path.
 */
using System;

namespace CallersBane.Gameplay {
    /// <summary>
    /// Rating, rank and gold-reward math.
    /// </summary>
    public static class Scoring {
        public const double EloScale = 400.0;
        public const float  RankAlphaThreshold = 0.9f;
        public const int RankFloor = 900;
        public const int RankCeiling = 2099;
        public const int RankStep = 100;

        /// <summary>Dynamic K factor by average rating.</summary>
        public static double K(double ra, double rb) {
            // Example: ratings of 2000 and 2300 average 2150, giving 24.
            double avg = (ra + rb) / 2.0;
            if (avg < 2100.0) return 32.0;
            if (avg < 2400.0) return 24.0;
            return 16.0;
        }

        /// <summary>New rating for side r of (r vs ro) scoring s.</summary>
        public static int Rating(double r, double ro, double s) {
            // Example: 1500 beating 1500 (s = 1) expects 0.5, so diff is 32 × 0.5 = 16 and the
            // result is 1516. A change smaller than one point is forced to ±1, with a draw
            // counting as a gain: 2500 beating 1700 expects about 0.99, so diff is about 0.24 and
            // the result is 2501.
            double exp = 1.0 / (1.0 + Math.Pow(10.0, (ro - r) / EloScale));
            double diff = K(r, ro) * (s - exp);
            if (Math.Abs(diff) < 1.0) diff = s >= 0.5 ? 1.0 : -1.0;
            return (int) JavaRound(r + diff);
        }

        /// <summary>Rank band: -1 below the alpha threshold, otherwise one step per 100 rating above the floor.</summary>
        public static int RankFor(int rating, float alpha) {
            // Ratings are clamped to 900..2099, so bands run from 0 to 11; 1450 gives 5, 800 gives
            // 0 and 2500 gives 11.
            if (alpha < RankAlphaThreshold) return -1;
            int clamped = Math.Min(Math.Max(rating, RankFloor), RankCeiling);
            return (clamped - RankFloor) / RankStep;
        }

        private static long JavaRound(double x) {
            // Halves always round up, unlike Math.Round's default round-to-even: 1516.5 becomes
            // 1517 and -2.5 becomes -2.
            return (long) Math.Floor(x + 0.5);
        }

        public struct GoldReward {
            public int MatchReward;
            public int TierMatchReward;
            public int MatchCompletionReward;
            public int IdolsDestroyedReward;
            /// <summary>
            /// TierMatchReward is derived from MatchReward but counted on top of it.
            /// </summary>
            public int TotalWithoutBet { get { return MatchReward + TierMatchReward + MatchCompletionReward + IdolsDestroyedReward; } }
        }

        public sealed class RewardVars {
            public float WinEasy, WinMedium, WinHard, WinMulti;
            public float LossEasy, LossMedium, LossHard, LossMulti;
            public float TimeConstMultiplier, TimeRandMultiplier;
            public float MinTimeForCompletionSeconds;
            public float MultiplierAll;
            public int TargetIdealMatchSeconds, TargetLongMatchSeconds;
            public int MatchCompletion;
            public int IdolAi, IdolMulti;

            public static RewardVars FromJson(string varsJson) {
                var map = new System.Collections.Generic.Dictionary<string, string>();
                // Expects a JSON array of objects whose key and value are strings. A later
                // duplicate key overwrites an earlier one, and any other shape makes a cast throw.
                foreach (System.Collections.Generic.Dictionary<string, object> item in (System.Collections.Generic.List<object>) Json.Parse(varsJson)) {
                    map[(string) item["key"]] = (string) item["value"];
                }
                // Parsing uses the invariant culture, so a value such as 1.5 reads the same on any
                // locale. A missing key throws from the dictionary lookup.
                Func<string, float> F = k => float.Parse(map[k], System.Globalization.CultureInfo.InvariantCulture);
                Func<string, int> I = k => int.Parse(map[k], System.Globalization.CultureInfo.InvariantCulture);
                return new RewardVars {
                    WinEasy = F("reward_win_easy"), WinMedium = F("reward_win_medium"), WinHard = F("reward_win_hard"), WinMulti = F("reward_win_multi"),
                    LossEasy = F("reward_loss_easy"), LossMedium = F("reward_loss_medium"), LossHard = F("reward_loss_hard"), LossMulti = F("reward_loss_multi"),
                    TimeConstMultiplier = F("reward_time_const_multiplier"), TimeRandMultiplier = F("reward_time_rand_multiplier"),
                    MinTimeForCompletionSeconds = F("reward_min_time_for_completion_seconds"), MultiplierAll = F("reward_multiplier_all"),
                    TargetIdealMatchSeconds = I("reward_target_ideal_match_seconds"), TargetLongMatchSeconds = I("reward_target_long_match_seconds"),
                    MatchCompletion = I("reward_match_completion"), IdolAi = I("reward_idol_ai"), IdolMulti = I("reward_idol_multi")
                };
            }
        }

        public enum MatchType { SP_TUTORIAL, SP_QUICKMATCH, SP_ADVENTUREMATCH, SP_LABMATCH, SP_TOWERMATCH, MP_QUICKMATCH, MP_UNRANKED, MP_RANKED, MP_LIMITED, OTHER }
        public enum AiDifficulty { NONE, TUTORIAL, EASY, MEDIUM, HARD }

        public struct RewardInput {
            public MatchType Type;
            public bool IsRobot;
            public AiDifficulty OpponentDifficulty;
            public bool IsCustomGame;
            public bool Won;
            public bool Surrendered;
            public bool OpponentSurrendered;
            public long TotalGameTimeMs;
            public int IdolsDestroyed;
            public float TierMultiplier;
            public bool MayReceiveMultiplayerChallengeReward;
        }

        /// <summary>Zero rewards for bots, limited multiplayer and unrewardable unranked multiplayer.</summary>
        public static GoldReward CalcReward(RewardInput p, RewardVars v) {
            if (p.IsRobot || p.Type == MatchType.MP_LIMITED) return default(GoldReward);
            if (p.Type == MatchType.MP_UNRANKED && !p.MayReceiveMultiplayerChallengeReward) return default(GoldReward);

            float baseGold = 0f;
            int idolBase = 0;
            // Tower and tutorial matches are paid like single-player quick matches for base gold.
            bool isOffline = p.Type == MatchType.SP_TOWERMATCH || p.Type == MatchType.SP_TUTORIAL;
            if (p.Type == MatchType.SP_QUICKMATCH || isOffline) {
                // Enum order puts NONE and TUTORIAL below EASY, so they and any custom game pay
                // the easy rates; custom games also get no idol bonus.
                if ((int) p.OpponentDifficulty <= (int) AiDifficulty.EASY || p.IsCustomGame) {
                    baseGold = p.Won ? v.WinEasy : v.LossEasy;
                } else if (p.OpponentDifficulty == AiDifficulty.MEDIUM) {
                    baseGold = p.Won ? v.WinMedium : v.LossMedium;
                } else {
                    baseGold = p.Won ? v.WinHard : v.LossHard;
                }
                if (!p.IsCustomGame) idolBase = v.IdolAi;
            } else if (p.Type == MatchType.MP_QUICKMATCH || p.Type == MatchType.MP_RANKED || p.Type == MatchType.MP_UNRANKED) {
                baseGold = p.Won ? v.WinMulti : v.LossMulti;
                idolBase = v.IdolMulti;
            }

            int completion = 0;
            // Example: with a 60-second minimum, an unsurrendered 61-second game earns the bonus,
            // but one of exactly 60 seconds does not.
            if (!p.Surrendered && p.TotalGameTimeMs > 1000L * v.MinTimeForCompletionSeconds) completion = v.MatchCompletion;

            int idols = p.IdolsDestroyed;
            if (p.Type == MatchType.MP_QUICKMATCH || p.Type == MatchType.MP_RANKED) {
                // A multiplayer quick or ranked win by opponent surrender counts at least three
                // idols destroyed.
                if (p.Won && p.OpponentSurrendered) idols = Math.Max(3, idols);
            }
            if (p.Type == MatchType.SP_TOWERMATCH) idols = 0;

            return Gold(p.TotalGameTimeMs, v.TimeConstMultiplier, v.TimeRandMultiplier,
                v.TargetIdealMatchSeconds, v.TargetLongMatchSeconds, completion, baseGold, idolBase, idols, p.TierMultiplier, v.MultiplierAll);
        }

        public static GoldReward Gold(long totalGameTimeMs, float timeConstMultiplier, float timeRandMultiplier,
            int idealMatchSeconds, int longMatchSeconds, int matchCompletion, float multiplier,
            int idolReward, int idolsDestroyed, float tierMultiplier, float allMultiplier) {
            // Seeding with the game time makes the random factor repeat for games of equal length.
            JavaRandom r = new JavaRandom(totalGameTimeMs);
            double tOfGameMult = TimeMultiplier(totalGameTimeMs, idealMatchSeconds, longMatchSeconds);
            GoldReward x = default(GoldReward);
            float mult = (float) (timeConstMultiplier + r.NextFloat() * timeRandMultiplier);
            // Each part truncates toward zero. Example: allMultiplier 1, time multiplier 1, base
            // 100 and mult 1.25 give a MatchReward of 125. A tierMultiplier of 0.2 then gives 25,
            // computed from the truncated 125.
            x.MatchReward = (int) (allMultiplier * tOfGameMult * multiplier * mult);
            x.TierMatchReward = (int) (float) (x.MatchReward * tierMultiplier);
            x.IdolsDestroyedReward = (int) (float) ((float) (allMultiplier * idolReward) * idolsDestroyed);
            x.MatchCompletionReward = (int) (float) (allMultiplier * matchCompletion);
            return x;
        }

        public static double TimeMultiplier(long totalGameTime, int secondsForFullReward, int secondsForFiftyPercentExtra) {
            int idealMs = secondsForFullReward * 1000;
            int longMs = secondsForFiftyPercentExtra * 1000;
            // Pays linearly up to the ideal length, then adds an extra that reaches 0.5 at the
            // long length and approaches 1 beyond it. With 600 and 1200 seconds, 300 s gives 0.5,
            // 600 s gives 1.0 and 1200 s gives 1.5.
            double mult = (double) Math.Min(totalGameTime, idealMs) / idealMs;
            if (totalGameTime > idealMs) {
                double extra = (double) (totalGameTime - idealMs) / (longMs - idealMs);
                mult += 1.0 - 1.0 / (extra + 1.0);
            }
            return mult;
        }
    }
}
