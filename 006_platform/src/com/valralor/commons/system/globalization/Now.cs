/*
 * Supplies the current time, a calendar and formatted timestamps from one place, so a fixed
 * instant or calendar can stand in for the clock. Both overrides are static fields shared by every
 * caller in the process. While they are null, each call reads the live system clock or builds a
 * fresh calendar. Format renders GetNow() with a local interpreter of SimpleDateFormat-style
 * patterns, using invariant-culture month and day names.
 */
using java.util;

namespace com.valralor.commons.system.globalization
{
    public sealed class Now
    {
        /// <summary>
        /// Null means the live clock. Any other value freezes every later GetNow, GetNowAsMillis
        /// and Format call at that instant.
        /// </summary>
        private static java.util.Date now;
        private static com.valralor.commons.system.globalization.TestableCalendar calendar;

        public static java.util.Date GetNow()
        {
            if (now == null)
            {
                // A new Date is built on each call, so successive calls advance with the clock.
                return new java.util.Date();
            }
            return now;
        }

        public static long GetNowAsMillis()
        {
            if (now == null)
            {
                return global::java.lang.JavaSystem.CurrentTimeMillis();
            }
            // Keeps the millisecond value consistent with GetNow when a fixed date is set.
            return now.GetTime();
        }

        public static void SetNow(Date date)
        {
            // Passing null returns the class to the live clock.
            com.valralor.commons.system.globalization.Now.now = date;
        }

        public static TestableCalendar GetCalendar()
        {
            // Without an override, each call returns a new calendar, so changes made to one
            // returned instance are not seen by later calls.
            if (com.valralor.commons.system.globalization.Now.calendar == null)
            {
                return NewCalendar();
            }

            return com.valralor.commons.system.globalization.Now.calendar;
        }

        public static string Format(string format)
        {
            return SimpleDateFormat(format, GetNow());
        }

        public static void SetCalendar(TestableCalendar calendar)
        {
            Now.calendar = calendar;
        }

        private static TestableCalendar NewCalendar()
    {
        java.util.Calendar calendar = java.util.Calendar.GetInstance();
        // Seeding from GetNow makes the new calendar follow a fixed date set through SetNow.
        calendar.SetTime(GetNow());
        return new TestableCalendar(calendar);
    }

        // java.text.SimpleDateFormat has no .NET equivalent with the same pattern
        // semantics (e.g. time zone suffix 'Z'), so implement its pattern letters here.
        private static string SimpleDateFormat(string pattern, java.util.Date date)
        {
            // Format builds its own calendar, so a calendar set through SetCalendar does not
            // affect formatted output.
            java.util.Calendar cal = java.util.Calendar.GetInstance();
            cal.SetTime(date);
            var culture = System.Globalization.CultureInfo.InvariantCulture;
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < pattern.Length;)
            {
                char c = pattern[i];
                // A doubled quote prints one quote. Text between single quotes is copied
                // literally, and a doubled quote inside it also prints one quote, so 'o''clock'
                // gives o'clock. An unclosed quote copies the rest of the pattern.
                if (c == '\'')
                {
                    if (i + 1 < pattern.Length && pattern[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                    int end = i + 1;
                    while (end < pattern.Length)
                    {
                        if (pattern[end] == '\'')
                        {
                            if (end + 1 < pattern.Length && pattern[end + 1] == '\'') { sb.Append('\''); end += 2; continue; }
                            break;
                        }
                        sb.Append(pattern[end]);
                        end++;
                    }
                    i = end + 1;
                    continue;
                }
                // Characters that are not ASCII letters, such as '-', ':' or spaces, are copied as
                // they are.
                if (!((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'))) { sb.Append(c); i++; continue; }
                // count is the length of the run of the same letter, so "yyyy" gives 4 and "MM"
                // gives 2. That width drives both zero-padding and the choice between name and
                // number.
                int count = 1;
                while (i + count < pattern.Length && pattern[i + count] == c) count++;
                i += count;
                switch (c)
                {
                    // The era is always written as AD, whatever the date.
                    case 'G': sb.Append("AD"); break;
                    case 'y':
                        int year = cal.Get(java.util.Calendar.YEAR);
                        // Exactly two letters keep the last two digits (year % 100). Any other
                        // count pads the full year to count digits, so a single 'y' prints the
                        // whole year.
                        sb.Append(count == 2 ? (year % 100).ToString("00", culture) : year.ToString(new string('0', count), culture));
                        break;
                    case 'M':
                        int month = cal.Get(java.util.Calendar.MONTH);
                        // MONTH is zero-based, so it indexes the name arrays directly, and the
                        // numeric form adds 1. Three letters give the abbreviated name, four or
                        // more the full name.
                        if (count >= 4) sb.Append(culture.DateTimeFormat.MonthNames[month]);
                        else if (count == 3) sb.Append(culture.DateTimeFormat.AbbreviatedMonthNames[month]);
                        else sb.Append((month + 1).ToString(new string('0', count), culture));
                        break;
                    case 'w': sb.Append(cal.Get(java.util.Calendar.WEEK_OF_YEAR).ToString(new string('0', count), culture)); break;
                    case 'W': sb.Append(cal.Get(java.util.Calendar.WEEK_OF_MONTH).ToString(new string('0', count), culture)); break;
                    case 'D': sb.Append(cal.Get(java.util.Calendar.DAY_OF_YEAR).ToString(new string('0', count), culture)); break;
                    case 'd': sb.Append(cal.Get(java.util.Calendar.DAY_OF_MONTH).ToString(new string('0', count), culture)); break;
                    case 'F': sb.Append(cal.Get(java.util.Calendar.DAY_OF_WEEK_IN_MONTH).ToString(new string('0', count), culture)); break;
                    case 'E':
                        // DAY_OF_WEEK counts from Sunday as 1, and DayNames starts at Sunday, so
                        // subtracting 1 aligns the two.
                        int dow = cal.Get(java.util.Calendar.DAY_OF_WEEK) - 1;
                        sb.Append(count >= 4 ? culture.DateTimeFormat.DayNames[dow] : culture.DateTimeFormat.AbbreviatedDayNames[dow]);
                        break;
                    case 'u':
                        int d = cal.Get(java.util.Calendar.DAY_OF_WEEK);
                        // 'u' numbers Monday as 1 through Sunday as 7, so Sunday is moved from 1
                        // to 7.
                        sb.Append((d == java.util.Calendar.SUNDAY ? 7 : d - 1).ToString(new string('0', count), culture));
                        break;
                    case 'a': sb.Append(cal.Get(java.util.Calendar.AM_PM) == 0 ? "AM" : "PM"); break;
                    case 'H': sb.Append(cal.Get(java.util.Calendar.HOUR_OF_DAY).ToString(new string('0', count), culture)); break;
                    case 'k':
                        int h = cal.Get(java.util.Calendar.HOUR_OF_DAY);
                        // 'k' runs from 1 to 24, so hour 0 prints as 24.
                        sb.Append((h == 0 ? 24 : h).ToString(new string('0', count), culture));
                        break;
                    case 'K': sb.Append(cal.Get(java.util.Calendar.HOUR).ToString(new string('0', count), culture)); break;
                    case 'h':
                        int hh = cal.Get(java.util.Calendar.HOUR);
                        // 'h' runs from 1 to 12, so HOUR 0 prints as 12, while 'K' prints it as 0.
                        sb.Append((hh == 0 ? 12 : hh).ToString(new string('0', count), culture));
                        break;
                    case 'm': sb.Append(cal.Get(java.util.Calendar.MINUTE).ToString(new string('0', count), culture)); break;
                    case 's': sb.Append(cal.Get(java.util.Calendar.SECOND).ToString(new string('0', count), culture)); break;
                    case 'S': sb.Append(cal.Get(java.util.Calendar.MILLISECOND).ToString(new string('0', count), culture)); break;
                    case 'X':
                    case 'Z':
                    case 'z':
                        // The zone offset and the daylight-saving offset are in milliseconds and
                        // are summed before dividing down to minutes. An offset of -5:30 gives
                        // -330 minutes, which prints as -0530 for 'X' and 'Z' and as GMT-05:30 for
                        // 'z'.
                        int offsetMinutes = (cal.Get(java.util.Calendar.ZONE_OFFSET) + cal.Get(java.util.Calendar.DST_OFFSET)) / 60000;
                        string sign = offsetMinutes < 0 ? "-" : "+";
                        int absolute = System.Math.Abs(offsetMinutes);
                        if (c == 'z')
                        {
                            // A zero offset prints as plain GMT for 'z', while 'X' and 'Z' print
                            // +0000.
                            sb.Append(offsetMinutes == 0 ? "GMT" : "GMT" + sign + (absolute / 60).ToString("00", culture) + ":" + (absolute % 60).ToString("00", culture));
                        }
                        else
                        {
                            sb.Append(sign + (absolute / 60).ToString("00", culture) + (absolute % 60).ToString("00", culture));
                        }
                        break;
                    default:
                        // Any other letter, such as 'q', aborts formatting with an
                        // ArgumentException.
                        throw new System.ArgumentException("Illegal pattern character '" + c + "'");
                }
            }
            return sb.ToString();
        }
    }
}
