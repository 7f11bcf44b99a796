/*
 * Gives the spectator feed delay in milliseconds from spectate.delaySeconds, defaulting to 10
 * seconds, and checks the configured value at startup.
 */
using System;
using System.Globalization;

namespace CallersBane.Server.Host
{
    /// Watchers receive a pairing's feed this many seconds after the players did (read from
    /// `spectate.delaySeconds`).
    public static class SpectateDelaySetting
    {
        public const string Key = "spectate.delaySeconds";
        public const int DefaultSeconds = 10;

        /// <summary>
        /// A missing or unparsable property falls back to the default: "30" gives 30000 ms, and
        /// unset gives 10000 ms.
        /// </summary>
        public static long Millis() => (Parse(java.lang.JavaSystem.GetProperty(Key)) ?? DefaultSeconds) * 1000L;

        public static void Validate(ServerConfig config)
        {
            if (config == null) throw new ArgumentNullException(nameof(config));
            string raw = config.Get(Key);
            if (!string.IsNullOrWhiteSpace(raw) && Parse(raw) == null)
                throw new ArgumentException(Key + " must be a whole number of seconds from 0: " + raw);
        }

        /// <summary>
        /// Surrounding whitespace is trimmed, then only plain digits parse, so "-5" and "+5" are
        /// rejected, as is a value beyond int range.
        /// </summary>
        static int? Parse(string value) => int.TryParse(value?.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out int n) ? n : (int?)null;
    }
}
