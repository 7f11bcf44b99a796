using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    /// <summary>A faction idol's pillar through its health: one of five
    /// art states, 01 whole through 05 shattered, chosen by the wounds
    /// already taken. Pure, so the thresholds are tested directly.</summary>
    public static class IdolPicture
    {
        // The pillar art used when no idol is named.
        public const string DefaultIdol = "ps_northern_ward_";
        // The health a pillar stands with at its best.
        public const int Full = 10;

        /// <summary>
        /// The part of the pillar art that is drawn, as fractions of the image.
        /// </summary>
        public static readonly Rect Crop = new Rect(0.2f, 0.1f, 0.6f, 0.77f);

        /// <summary>The image a faction idol is shown from; an empty name is
        /// the default pillar.</summary>
        public static string For(string idol, int health, int full = 10)
        {
            return "BattleMode/Crystals/"
                + (string.IsNullOrEmpty(idol) ? DefaultIdol : idol)
                + State(health, full);
        }

        /// <summary>Which art state a pillar of this health is drawn from.
        /// `full` is the health it stands with at its best: below five, one
        /// step per point short of five; otherwise by the share of health
        /// still standing.</summary>
        public static string State(int health, int full = Full)
        {
            if (health <= 0)
                return "05";

            // A pillar this small has too few points to share out, so each point missing below
            // five cracks it one step, never past 05.
            if (full < 5)
            {
                int crack = Mathf.Clamp(5 - health, 1, 5);
                return "0" + crack;
            }

            // With a full of 10, 7 health gives 0.7 and art 02, and 3 gives 0.3 and art 04; only
            // full health reaches 01.
            float share = (float)health / full;

            if (share >= 0.999f) return "01";
            if (share >= 0.7f) return "02";
            if (share >= 0.4f) return "03";
            return "04";
        }
    }
}
