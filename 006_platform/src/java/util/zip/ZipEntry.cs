/*
 * Holds one zip entry's metadata, where -1 in a numeric field means unset, and checks values in
 * the setters. SetTime packs Java epoch milliseconds into DOS date-time bits through a
 * GregorianCalendar and keeps the milliseconds that DOS's two-second resolution drops in the upper
 * 32 bits. GetTime reverses this.
 */
using System;

namespace java.util.zip
{
    /// <summary>
    /// Java ZipEntry subset — name/csize/size/crc/time/method.
    /// </summary>
    public class ZipEntry
    {
        public const int STORED = 0;
        public const int DEFLATED = 8;
        // Dates before 1980 are stored as 1980.
        internal const long DOSTIME_BEFORE_1980 = (1L << 21) | (1L << 16); // == 2162688L
        const long UPPER_DOSTIME_BOUND = 4036608000000L;                    // upper bound of the DOS time range

        internal string name;
        internal int flag;
        internal byte[] extra;
        internal string comment;
        // extended timestamp in dosTime(+milliseconds) format
        internal long xdostime = -1;
        // crc-32 of uncompressed data
        internal long crc = -1;
        // uncompressed size of data
        internal long size = -1;
        // compression: compressed size
        internal long csize = -1;
        // compression method
        internal int method = -1;

        public ZipEntry(string name)
        {
            if (name == null) throw new java.lang.NullPointerException();
            // A name of exactly 65535 UTF-16 chars passes; one char more throws.
            if (name.Length > 0xffff) throw new ArgumentException("entry name too long");
            this.name = name;
        }
        public string GetName() { return name; }
        public bool IsDirectory() { return name.EndsWith("/", StringComparison.Ordinal); }
        public void SetTime(long time) { this.xdostime = JavaToExtendedDosTime(time); }
        /// <summary>
        /// Returns -1 until SetTime has been called.
        /// </summary>
        public long GetTime() { return xdostime != -1 ? ExtendedDosToJavaTime(xdostime) : -1; }
        public void SetSize(long size) { if (size < 0) throw new ArgumentException("invalid entry size"); this.size = size; }
        public long GetSize() { return size; }
        public void SetCompressedSize(long csize) { this.csize = csize; }
        public long GetCompressedSize() { return csize; }
        /// <summary>
        /// Accepts 0 through 0xFFFFFFFF, the range CRC32.GetValue produces.
        /// </summary>
        public void SetCrc(long crc) { if (crc < 0 || crc > uint.MaxValue) throw new ArgumentException("invalid entry crc-32"); this.crc = crc; }
        public long GetCrc() { return crc; }
        public void SetMethod(int method)
        {
            switch (method) { case STORED: case DEFLATED: this.method = method; break; default: throw new ArgumentException("invalid compression method"); }
        }
        public int GetMethod() { return method; }
        public override string ToString() { return name; }

        // ---- DOS time conversions ----
        // The DOS format holds local calendar fields; millis below 1980 clamp to DOSTIME_BEFORE_1980.
        static long JavaToExtendedDosTime(long time)
        {
            if (time < 0) return DOSTIME_BEFORE_1980;
            long dostime = JavaToDosTime(time);
            // For example, with seconds of 3 and time % 2000 of 1250, the DOS bits store 3 >> 1 =
            // 1 (two seconds) and the upper word stores 1250. Decoding then gives 2 s + 1250 ms.
            return (dostime != DOSTIME_BEFORE_1980)
                ? dostime + ((time % 2000) << 32)
                : DOSTIME_BEFORE_1980;
        }

        static long JavaToDosTime(long time)
        {
            var c = new GregorianCalendar();
            c.SetTimeInMillis(time);
            int year = c.Get(java.util.Calendar.YEAR);
            if (year < 1980) return DOSTIME_BEFORE_1980;
            // From high to low bits: 7 of years since 1980, 4 of month (the calendar's months
            // start at 0, hence + 1), 5 of day, 5 of hour, 6 of minute and 5 of seconds halved.
            // Shifts bind tighter than |, so each field lands at its own offset.
            return (long)(year - 1980) << 25 |
                    (long)(c.Get(java.util.Calendar.MONTH) + 1) << 21 |
                    (long)c.Get(java.util.Calendar.DATE) << 16 |
                    (long)c.Get(java.util.Calendar.HOUR_OF_DAY) << 11 |
                    (long)c.Get(java.util.Calendar.MINUTE) << 5 |
                    (long)c.Get(java.util.Calendar.SECOND) >> 1;
        }

        internal static long ExtendedDosToJavaTime(long xdostime)
        {
            // dosToJavaTime(xdostime) + (xdostime >> 32)  (extended milliseconds encoding).
            return DosToJavaTime(xdostime) + (xdostime >> 32);
        }

        internal static long DosToJavaTime(long dtime)
        {
            var c = new GregorianCalendar();
            c.Clear();
            // The masks read only the low 32 bits, so extended milliseconds are ignored here.
            // Seconds come back doubled and always even, and DOSTIME_BEFORE_1980 decodes as 1980,
            // month 1, day 1, midnight.
            c.Set((int)(((dtime >> 25) & 0x7f) + 1980),
                  (int)(((dtime >> 21) & 0x0f) - 1),
                  (int)((dtime >> 16) & 0x1f),
                  (int)((dtime >> 11) & 0x1f),
                  (int)((dtime >> 5) & 0x3f),
                  (int)((dtime << 1) & 0x3e));
            return c.GetTimeInMillis();
        }

        /// <summary>
        /// A value equal to the bound is not too late.
        /// </summary>
        internal static bool IsTooLate(long time) { return time > UPPER_DOSTIME_BOUND; }
    }
}
