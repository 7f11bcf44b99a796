using System;

namespace CallersBane.Gameplay.Client
{
    /// <summary>
    /// The pure parts of the idol view: which image a hit point total maps to, and how hard
    /// the screen shakes when one falls.
    /// </summary>
    public static class IdolDisplay
    {
        public const int DefaultHp = 10;
        public const float ShakeBase = 0.3f;
        public const float ShakeCapDamage = 8f;

        /// <summary>
        /// The idol image for an idol's remaining hit points: 01 (full) through 05
        /// (destroyed). An idol is destroyed at zero hit points.
        /// </summary>
        public static string TextureStage(int hitPoints, int maxHealth)
        {
            if (hitPoints <= 0)
                return "05";
            if (maxHealth >= 5)
            {
                // Example: 6 of 10 hp is 0.6, stage "03". The 0.999 threshold absorbs float error
                // at full health.
                float fraction = (float)hitPoints / maxHealth;
                if (fraction >= 0.999f) return "01";
                if (fraction >= 0.7f) return "02";
                if (fraction >= 0.4f) return "03";
                return "04";
            }
            // A small idol's image follows its remaining hit points directly.
            return "0" + (5 - hitPoints);
        }

        /// <summary>
        /// How hard to shake the screen for a blow to an idol: a base amount plus a part
        /// that grows with the square root of the damage, capped at ShakeCapDamage.
        /// </summary>
        public static float ScreenShake(int amount, float multiplier = 1f)
        {
            if (amount <= 0)
                return 0f;
            // Damage at or above 8 shakes the same. Example: 2 damage gives 0.3 + sqrt(0.25) =
            // 0.8.
            float capped = Math.Min(amount, ShakeCapDamage) / ShakeCapDamage;
            return ShakeBase + (multiplier * (float)Math.Sqrt(capped));
        }

        /// <summary>The round a turn number is shown as: two turns (one per player) to a round.</summary>
        public static int RoundForTurn(int turn) =>
            (int)Math.Ceiling(turn / 2f);
    }
}
