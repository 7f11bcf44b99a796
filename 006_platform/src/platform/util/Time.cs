using System;
using platform.model.entity;
using java.lang;

namespace platform.util {
    public class Time {
        public static long Now() {
            return JavaSystem.CurrentTimeMillis();
        }

        /// <summary>Round the db's now to the second so we are able to compare the 'now' with other dates in DB.</summary>
        public static long DatabaseNow() {
            Dao.EntityManager();
            long time = JavaSystem.CurrentTimeMillis();
            // Adding 1000 before the second modulo keeps the remainder non-negative. Example:
            // 12345 ms gives 12000.
            long diff = time % 1000 + 1000;
            return time - diff % 1000;
        }

        /// <summary>0h | 1h | Xd</summary>
        public static long CliTimeToMs(string str) {
            int ind = 0;
            while (ind < str.Length && char.IsDigit(str[ind])) ind++;
            long lead = JavaNumbers.ParseLong(str.Substring(0, ind));
            if (str.EndsWith("h", StringComparison.Ordinal) || str.EndsWith("hour", StringComparison.Ordinal) || str.EndsWith("hours", StringComparison.Ordinal)) return lead * 60 * 60 * 1000;
            if (str.EndsWith("d", StringComparison.Ordinal) || str.EndsWith("day", StringComparison.Ordinal) || str.EndsWith("days", StringComparison.Ordinal)) return lead * 60 * 60 * 1000 * 24;
            return lead * 60 * 1000;
        }
    }
}
