// Small replacement of the Joda-Time classes (org.joda.time) that the server's weekly winner
// service calls: a date-time in a zone, its ISO week of the week-year, and whole weeks between
// two instants. The current time comes from the server's clock (java.lang.JavaSystem).
using System;
using System.Globalization;

namespace org.joda.time
{
    public sealed class DateTimeZone
    {
        public static readonly DateTimeZone UTC = new DateTimeZone(TimeZoneInfo.Utc);

        internal readonly TimeZoneInfo Info;

        private DateTimeZone(TimeZoneInfo info) { Info = info; }
    }

    /// <summary>An instant seen in a zone; weeks follow ISO 8601 (Monday first, week 1 holds the first Thursday).</summary>
    public sealed class DateTime
    {
        private static readonly System.DateTime Epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly long millis;
        private readonly DateTimeZone zone;

        /// <summary>Now, in the zone.</summary>
        public DateTime(DateTimeZone zone) : this(java.lang.JavaSystem.CurrentTimeMillis(), zone) { }

        public DateTime(long millis, DateTimeZone zone)
        {
            this.millis = millis;
            this.zone = zone;
        }

        public long GetMillis() => millis;

        private System.DateTime Local() => TimeZoneInfo.ConvertTimeFromUtc(Epoch.AddMilliseconds(millis), zone.Info);

        /// <summary>The same weekday and time of day in the given week of the same week-year.</summary>
        public DateTime WithWeekOfWeekyear(int weekOfWeekyear)
        {
            System.DateTime local = Local();
            int weeks = ISOWeek.GetWeeksInYear(ISOWeek.GetYear(local));
            if (weekOfWeekyear < 1 || weekOfWeekyear > weeks)
                throw new ArgumentException("Value " + weekOfWeekyear + " for weekOfWeekyear must be in the range [1," + weeks + "]");
            System.DateTime moved = local.AddDays(7 * (weekOfWeekyear - ISOWeek.GetWeekOfYear(local)));
            long movedMillis = (long)(TimeZoneInfo.ConvertTimeToUtc(System.DateTime.SpecifyKind(moved, DateTimeKind.Unspecified), zone.Info) - Epoch).TotalMilliseconds;
            return new DateTime(movedMillis, zone);
        }
    }

    public sealed class Weeks
    {
        private const long WeekMillis = 7L * 24 * 60 * 60 * 1000;

        private readonly int weeks;

        private Weeks(int weeks) { this.weeks = weeks; }

        /// <summary>Whole weeks from start to end, negative when end comes first.</summary>
        public static Weeks WeeksBetween(DateTime start, DateTime end) => new Weeks((int)((end.GetMillis() - start.GetMillis()) / WeekMillis));

        public int GetWeeks() => weeks;
    }
}
