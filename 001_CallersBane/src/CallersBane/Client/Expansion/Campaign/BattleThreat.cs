using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign {
    /// <summary>
    /// How dangerous a battle is: one sword for an easy fight, two for a medium, three for a hard, each with its own colour and a glow that grows
    /// and pulses more with the threat. A cleared or locked node, or one that isn't a battle, has none.
    /// </summary>
    public sealed class BattleThreat {
        public const string Sword = "battleui/stats/icon_attack";

        private static readonly BattleThreat Easy = new BattleThreat(1, new Color(0.95f, 0.85f, 0.45f), 0.4f, 0);
        private static readonly BattleThreat Medium = new BattleThreat(2, new Color(1f, 0.55f, 0.15f), 0.45f, 0.06f);
        private static readonly BattleThreat Hard = new BattleThreat(3, new Color(1f, 0.12f, 0.08f), 0.62f, 0.14f);

        private readonly float glow;
        private readonly float pulse;

        private BattleThreat(int swords, Color colour, float glow, float pulse) {
            Swords = swords;
            Colour = colour;
            this.glow = glow;
            this.pulse = pulse;
        }

        /// <summary>A node's battle threat, else null once it is cleared or locked, or where it isn't a battle.</summary>
        public static BattleThreat Of(CampaignNode node) {
            // Cleared, locked and non-battle nodes show no threat even if they have a difficulty.
            if (node == null || !node.battle || node.cleared || node.locked) {
                return null;
            }
            return Of(node.difficulty);
        }

        public static BattleThreat Of(string difficulty) {
            // The match ignores case; null and unknown difficulties give no threat.
            switch (difficulty?.ToUpperInvariant()) {
                case "EASY": return Easy;
                case "MEDIUM": return Medium;
                case "HARD": return Hard;
                default: return null;
            }
        }

        /// <summary>How many.</summary>
        public int Swords { get; }
        public Color Colour { get; }

        /// <summary>The glow's colour at <paramref name="time"/>: the threat's colour, its alpha pulsing about the glow's level.</summary>
        public Color GlowAt(float time) {
            // The alpha moves between glow - pulse and glow + pulse; for example, Hard goes from
            // 0.48 to 0.76, and Easy stays at 0.4.
            return new Color(Colour.r, Colour.g, Colour.b, glow + pulse * Mathf.Sin(time * 2.4f));
        }
    }
}
