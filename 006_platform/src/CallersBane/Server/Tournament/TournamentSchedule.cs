using System;

namespace CallersBane.Server.Tournament
{
    /// <summary>The start of a tournament is the same every week, in its time zone</summary>
    public sealed class TournamentSchedule
    {
        private const long Minute = 60 * 1000;

        private readonly TournamentSettings settings;

        public TournamentSchedule(TournamentSettings settings)
        {
            this.settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        /// <summary>The next start at or after now</summary>
        public long NextStart(long now)
        {
            var local = TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeMilliseconds(now), settings.Zone).DateTime;
            // Days ahead to the set weekday, 0 to 6; adding 7 keeps the modulo non-negative, e.g.
            // Friday to Monday is (1 - 5 + 7) % 7 = 3.
            int daysTo = ((int)settings.Day - (int)local.DayOfWeek + 7) % 7;
            var start = DateTime.SpecifyKind(local.Date.AddDays(daysTo) + settings.Time, DateTimeKind.Unspecified);
            long startMs = ToMillis(start);
            // A start earlier today already passed, so the next one is a week later.
            return startMs >= now ? startMs : ToMillis(start.AddDays(7));
        }

        /// <summary>
        /// Minutes before the start; e.g. 60 gives start - 3,600,000 ms.
        /// </summary>
        public long SignupAt(long start) => start - settings.SignupMinutes * Minute;
        public long CheckinAt(long start) => start - settings.CheckinMinutes * Minute;

        /// <summary>the start time may be a moment that the clocks skip</summary>
        private long ToMillis(DateTime local)
        {
            while (settings.Zone.IsInvalidTime(local)) local = local.AddMinutes(30);
            // An ambiguous time in the fall-back hour is converted with the zone's standard
            // offset.
            return new DateTimeOffset(TimeZoneInfo.ConvertTimeToUtc(local, settings.Zone)).ToUnixTimeMilliseconds();
        }
    }
}
