using System;

namespace CallersBane.Client.Expansion.SacrificeReminder
{
    /// <summary>
    /// Reminding the caller before his turn ends that he can still sacrifice a scroll.
    ///
    /// Pure, so that it can be tested away from the game.
    /// </summary>
    public sealed class EndTurnReminder
    {
        /// <summary>Seconds a banner stays.</summary>
        public const float BannerSeconds = 6f;

        private int? remindedTurn;
        private float remindedAt;

        /// <summary>The banner for the rewards a sacrifice can still give.</summary>
        public static string BannerFor(bool forResource, bool forScrolls)
        {
            // Only scrolls when not the resource; the resource reward is the fallback when neither
            // flag is set.
            string rewards = forResource && forScrolls
                ? "+1 resource or 2 new scrolls"
                : forScrolls ? "2 new scrolls" : "+1 resource";
            return $"Sacrifice a scroll for {rewards}: click a glowing scroll, then an icon above it. Or press End Turn again to skip.";
        }

        /// <summary>What ending the turn should do about a reminder of a sacrifice left for it.</summary>
        public EndTurnPress Press(SacrificeChance chance, int turn, float now)
        {
            if (chance == null) throw new ArgumentNullException(nameof(chance));
            // With nothing to be missed the turn ends at once.
            if (!chance.Missed) return EndTurnPress.EndTurn;

            // Remind once per turn; a second press within half a second of the reminder is ignored.
            if (remindedTurn != turn) { remindedTurn = turn; remindedAt = now; return EndTurnPress.Remind; }
            // After the reminder a later press in the same turn ends it, unless it comes within
            // half a second, as from a double click.
            return now - remindedAt < 0.5f ? EndTurnPress.Ignore : EndTurnPress.EndTurn;
        }
    }

    /// <summary>
    /// The swing of the board when a turn ends.
    /// </summary>
    public static class HalfTurn
    {
        public const float Seconds = 0.5f;

        /// <summary>
        /// Twice the angle the swing peaks at, halfway through, before it comes back to rest.
        /// </summary>
        public const float EndTurnDegrees = 183.3465f;

        public static float AngleAt(float elapsed)
        {
            // Clamped so the swing rests at 0 before it starts and after Seconds.
            float turned = Math.Max(0f, Math.Min(1f, elapsed / Seconds));
            // Half the constant at the midpoint: sin of pi/2 is 1, giving about 91.67 degrees.
            return EndTurnDegrees / 2f * (float)Math.Sin(Math.PI * turned);
        }
    }

    /// <summary>
    /// What there still is to be won by sacrificing a scroll — a pure snapshot, so that it can be tested
    /// away from the game.
    /// </summary>
    public sealed class SacrificeChance
    {
        public SacrificeChance(bool reminderOn, bool playingOwnTurn, int scrollsInHand, bool canSacrifice)
        {
            ReminderOn = reminderOn;
            PlayingOwnTurn = playingOwnTurn;
            ScrollsInHand = scrollsInHand;
            CanSacrifice = canSacrifice;
        }

        public bool ReminderOn { get; }
        public bool PlayingOwnTurn { get; }
        public int ScrollsInHand { get; }
        public bool CanSacrifice { get; }

        /// <summary>The reminder is on, the turn is the player's own, he holds scrolls and may still sacrifice.</summary>
        public bool Missed => ReminderOn && PlayingOwnTurn && ScrollsInHand > 0 && CanSacrifice;
    }

    /// <summary>
    /// How bright a scroll that may be sacrificed is drawn — a pure function of the clock, so that the
    /// reminder is testable away from the game.
    /// </summary>
    public static class ScrollGlow
    {
        public const float Low = 0.3f;
        public const float High = 0.8f;
        public const float Period = 1.2f;

        /// <summary>
        /// The alpha at a moment; it starts at its lowest, so that a scroll brought into a hand does
        /// not flash at once.
        /// </summary>
        public static float AlphaAt(float elapsed)
        {
            // One full cycle each Period; a negative elapsed is held at the start.
            double phase = 2 * Math.PI * Math.Max(0f, elapsed) / Period;
            // Eased in and out, so that it neither flashes nor settles.
            return Low + (float)((High - Low) * (0.5 - 0.5 * Math.Cos(phase)));
        }
    }
}
