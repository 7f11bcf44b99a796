using System.Collections.Generic;

namespace CallersBane.Client.Expansion.Campaign
{
    /// <summary>Shows a moment's changes after it ends: gold counts up over
    /// its tally seconds, and the changed targets glow and fade. The shown
    /// values are derived, never stored: the actual totals stay where they
    /// belong. Pure apart from its clock argument.</summary>
    public sealed class HudPulse
    {
        public const float TallySeconds = 1.2f;
        public const float GlowSeconds = 2.5f;

        public const string GoldTarget = "gold";
        public const string DeckTarget = "deck";
        public const string JournalTarget = "journal";

        readonly List<KeyValuePair<int, float>> tallies = new List<KeyValuePair<int, float>>();
        readonly Dictionary<string, KeyValuePair<int, float>> glows =
            new Dictionary<string, KeyValuePair<int, float>>();

        /// <summary>
        /// Additions of moments still busy, taken off the shown totals until Land gives them back.
        /// </summary>
        int goldHeld;
        int deckHeld;

        public static string RelicTarget(string id) { return "relic:" + id; }

        public static string IdolTarget(int row) { return "idol:" + row; }

        /// <summary>Withholds a moment's additions from the shown totals until
        /// its tallies play out — called as its busy period begins.</summary>
        public void Hold(RoadMoment moment)
        {
            // Hold and Land must come in pairs for each moment, or the held amount never goes back
            // to zero.
            goldHeld += GoldOf(moment);
            deckHeld += DeckOf(moment);
        }

        /// <summary>Releases a moment's additions to the tallies and glows,
        /// however its busy period ended.</summary>
        public void Land(RoadMoment moment, float now)
        {
            int gold = GoldOf(moment);

            // The held gold is given back whether or not it is zero, and it reappears through the
            // tally instead.
            goldHeld -= gold;

            if (gold != 0)
            {
                tallies.Add(new KeyValuePair<int, float>(gold, now));
                Glow(GoldTarget, gold, now);
            }

            int deckGlow = DeckOf(moment);

            deckHeld -= deckGlow;

            // The deck glows for every addition, and for a transformation too.
            if (deckGlow != 0 || moment.Kind == "transformed")
                Glow(DeckTarget, deckGlow, now);

            if (moment.FoundRelic != null)
                Glow(RelicTarget(moment.FoundRelic.id), 0, now);

            for (int row = 0; moment.Mends != null && row < moment.Mends.Length; row++)
            {
                if (moment.Mends[row] > 0)
                    Glow(IdolTarget(row), moment.Mends[row], now);
            }

            if (moment.Kind == "goal")
                Glow(JournalTarget, 0, now);
        }

        /// <summary>The gold to show: the actual total less what is still
        /// withheld and what the tallies have yet to count up.</summary>
        public int ShownGold(int actual, float now)
        {
            int counting = 0;

            foreach (KeyValuePair<int, float> tally in tallies)
            {
                float t = System.Math.Min(1f, System.Math.Max(0f, (now - tally.Value) / TallySeconds));
                // A tally still counts its part not yet eased in: gold 100 at t = 0.5 eases to
                // 0.875, so 13 is still being counted.
                counting += (int)System.Math.Round(tally.Key * (1 - EaseOut(t)));
            }

            // Tallies that have finished go only after being summed, and at t = 1 they count
            // nothing anyway.
            tallies.RemoveAll(tally => now - tally.Value >= TallySeconds);

            return actual - goldHeld - counting;
        }

        public int ShownDeck(int actual) { return actual - deckHeld; }

        public bool Tallying(float now)
        {
            // Only gains count as tallying; a loss still changes the shown gold but never reports
            // as tallying.
            return tallies.Exists(tally => tally.Key > 0 && now - tally.Value < TallySeconds);
        }

        /// <summary>A landing's warmth at a target: 1 at its moment and fading
        /// to 0 over its seconds; 0 for a target with no landing.</summary>
        public float Glow(string target, float now)
        {
            KeyValuePair<int, float> landed;

            if (!glows.TryGetValue(target, out landed) || now >= landed.Value + GlowSeconds)
                return 0f;

            // Halfway through, at 1.25 seconds, the warmth is 0.5; a moment set later than now is
            // clamped to full warmth.
            return 1f - System.Math.Max(0f, now - landed.Value) / GlowSeconds;
        }

        /// <summary>The amount of the moment behind a target's glow.</summary>
        public int Amount(string target)
        {
            KeyValuePair<int, float> landed;

            return glows.TryGetValue(target, out landed) ? landed.Key : 0;
        }

        // A fresh walk starts from true totals and unwarmed targets.
        public void Clear()
        {
            tallies.Clear();
            glows.Clear();
            goldHeld = 0;
            deckHeld = 0;
        }

        void Glow(string target, int amount, float now)
        {
            // A new landing on the same target replaces the one before, its amount and its start
            // time.
            glows[target] = new KeyValuePair<int, float>(amount, now);
        }

        static int GoldOf(RoadMoment moment)
        {
            // Both victory moments and moments of the kind named by GoldTarget bring gold.
            return moment.Kind == "victory" || moment.Kind == GoldTarget ? moment.GoldGained : 0;
        }

        static int DeckOf(RoadMoment moment)
        {
            return moment.Kind == "bound" ? moment.Copies : 0;
        }

        static float EaseOut(float t)
        {
            return 1 - (1 - t) * (1 - t) * (1 - t);
        }
    }
}
