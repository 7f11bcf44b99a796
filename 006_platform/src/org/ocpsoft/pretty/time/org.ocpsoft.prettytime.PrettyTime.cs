/*
 * Turns the gap between a date and a reference moment into text such as "3 days ago" or "moments
 * from now". Format takes the signed millisecond difference. CalculateDuration picks the first
 * unit in the ascending Units table that spans that difference, with a truncated quantity and a
 * remainder. FormatDuration rounds the quantity and fills the unit's pattern, and Decorate adds
 * the past or future prefix and suffix.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace org.ocpsoft.pretty.time {
    public sealed class PrettyTime {
        private const int RoundingTolerance = 50;
        /// <summary>
        /// Null after the parameterless constructor, so each Format call measures against the
        /// current time.
        /// </summary>
        private readonly java.util.Date reference;

        public PrettyTime() {
        }

        public PrettyTime(java.util.Date reference) {
            this.reference = reference;
        }

        /// <summary>
        /// A null date means now. Then minus now is positive for the future and negative for the
        /// past.
        /// </summary>
        public string Format(java.util.Date then) {
            if (then == null)
                then = new java.util.Date();

            java.util.Date now = reference ?? new java.util.Date();
            CalculateDuration(then.GetTime() - now.GetTime(), out Unit unit, out long quantity, out long delta);
            string time = FormatDuration(unit, quantity, delta);
            return Decorate(unit, quantity, time);
        }

        /// <summary>
        /// Units must stay in ascending order. A unit with no MaxQuantity is capped at the ratio to
        /// the next one (Day gets 7, Week gets 4), and the last unit takes any larger gap. Gaps
        /// under five minutes stop at JustNow.
        /// </summary>
        private static void CalculateDuration(long difference, out Unit unit, out long quantity, out long delta) {
            long absoluteDifference = Math.Abs(difference);
            unit = null;
            quantity = 0;
            delta = 0;

            for (int i = 0; i < Units.Count; i++) {
                Unit currentUnit = Units[i];
                long divisor = Math.Abs(currentUnit.MillisPerUnit);
                long maxQuantity = Math.Abs(currentUnit.MaxQuantity);
                bool lastUnit = i == Units.Count - 1;

                if (maxQuantity == 0 && !lastUnit)
                    maxQuantity = Units[i + 1].MillisPerUnit / currentUnit.MillisPerUnit;

                if (divisor * maxQuantity > absoluteDifference || lastUnit) {
                    unit = currentUnit;
                    // Division truncates toward zero and keeps the sign, and a gap smaller than
                    // one unit gives plus or minus 1. For -100 minutes, Hour yields quantity -1
                    // and delta -40 minutes.
                    quantity = divisor > absoluteDifference ? difference < 0 ? -1 : 1 : difference / divisor;
                    delta = difference - quantity * divisor;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns only the magnitude, adding one when the remainder is more than half a unit. A
        /// remainder of -40 minutes in an hour is 66.7 percent, so 1 becomes 2, while exactly 50
        /// percent is not rounded up.
        /// </summary>
        private static long GetQuantity(Unit unit, long quantity, long delta, bool doRounding) {
            long quantityAbs = Math.Abs(quantity);
            if (delta != 0) {
                double deltaPercentage = Math.Abs((double) delta / (double) unit.MillisPerUnit * 100d);
                if (doRounding && deltaPercentage > RoundingTolerance)
                    quantityAbs++;
            }

            return quantityAbs;
        }

        private static string FormatDuration(Unit unit, long quantity, long delta) {
            string direction = quantity < 0 ? "-" : "";
            long quantityAbs = GetQuantity(unit, quantity, delta, true);
            // Zero and anything above one take the plural name, so 2 reads "hours".
            string unitName = quantityAbs == 0 || quantityAbs > 1 ? unit.PluralName : unit.Name;

            return unit.Pattern.Replace("%s", direction)
                .Replace("%n", quantityAbs.ToString(CultureInfo.InvariantCulture)).Replace("%u", unitName);
        }

        /// <summary>
        /// Unit pre-trims the prefixes and suffixes, and the regex collapses the joining spaces
        /// around empty parts, so "" + " " + "2 hours" + " " + "ago" becomes "2 hours ago".
        /// </summary>
        private static string Decorate(Unit unit, long quantity, string time) {
            string formattedTime = quantity < 0
                ? unit.PastPrefix + " " + time + " " + unit.PastSuffix
                : unit.FuturePrefix + " " + time + " " + unit.FutureSuffix;
            return Regex.Replace(formattedTime, "\\s+", " ").Trim();
        }

        private sealed class Unit {
            public readonly string Key;
            public readonly long MillisPerUnit;
            public readonly long MaxQuantity;
            public readonly string Pattern;
            public readonly string FuturePrefix;
            public readonly string FutureSuffix;
            public readonly string PastPrefix;
            public readonly string PastSuffix;
            public readonly string Name;
            public readonly string PluralName;

            public Unit(string key, long millisPerUnit, long maxQuantity, string pattern,
                string futurePrefix, string futureSuffix, string pastPrefix, string pastSuffix,
                string name, string pluralName) {
                Key = key;
                MillisPerUnit = millisPerUnit;
                MaxQuantity = maxQuantity;
                Pattern = pattern;
                // Trimmed here so that Decorate supplies the only separating spaces.
                FuturePrefix = futurePrefix.Trim();
                FutureSuffix = futureSuffix.Trim();
                PastPrefix = pastPrefix.Trim();
                PastSuffix = pastSuffix.Trim();
                Name = name;
                PluralName = pluralName;
            }
        }

        /// <summary>
        /// JustNow is capped at five minutes and has an empty pattern and empty names, so its
        /// output is only "moments ago" or "moments from now".
        /// </summary>
        private static readonly List<Unit> Units = new List<Unit> {
            new Unit("JustNow", 1, 1000 * 60 * 5, "%u", "", "moments from now", "moments ago", "", "", ""),
            U("Millisecond", 1, "millisecond", "milliseconds"),
            U("Second", 1000, "second", "seconds"),
            U("Minute", 1000 * 60, "minute", "minutes"),
            U("Hour", 1000 * 60 * 60, "hour", "hours"),
            U("Day", 1000L * 60 * 60 * 24, "day", "days"),
            U("Week", 1000L * 60 * 60 * 24 * 7, "week", "weeks"),
            U("Month", 2629743830L, "month", "months"),
            U("Year", 31556925960L, "year", "years"),
            U("Decade", 315569259747L, "decade", "decades"),
            U("Century", 3155692597470L, "century", "centuries"),
            U("Millennium", 31556926000000L, "millennium",
                "millennia")
        };

        /// <summary>
        /// Builds a plain unit with no cap, so CalculateDuration derives the cap from the next
        /// unit.
        /// </summary>
        private static Unit U(string key, long millis, string name, string plural) {
            return new Unit(key, millis, 0, "%n %u", "", " from now", "", " ago", name, plural);
        }
    }
}
