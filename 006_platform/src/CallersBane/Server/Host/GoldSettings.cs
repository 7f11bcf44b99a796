/*
 * Checks the gold multiplier and starting gold from the config and stores each one that is set as
 * a game var, returning how many were written (0, 1 or 2).
 */
using System;

namespace CallersBane.Server.Host
{
    /// The gold settings from the config, stored as game vars.
    public static class GoldSettings
    {
        public const string MultiplierKey = "gold.multiplier";
        public const string MultiplierVar = "reward_multiplier_all";

        public const string StartKey = "gold.start";
        public const string StartVar = "start_gold";

        /// <summary>
        /// Both values are checked before either is written, so one invalid value throws
        /// ArgumentException and leaves both vars untouched. The multiplier must parse in invariant
        /// culture as a finite float above 0.
        /// </summary>
        public static int Apply(ServerConfig config)
        {
            if (config == null) throw new ArgumentNullException(nameof(config));
            string m = Configured(config, MultiplierKey);
            if (m != null && (!float.TryParse(m, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v)
                              || float.IsNaN(v) || float.IsInfinity(v) || v <= 0f))
                throw new ArgumentException(MultiplierKey + " must be a number above 0: " + m);
            string s = Configured(config, StartKey);
            // NumberStyles.None allows digits only, so "-5", "+5" and "1,000" are rejected, and so
            // is a number beyond int range.
            if (s != null && (!int.TryParse(s, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var n) || n < 0))
                throw new ArgumentException(StartKey + " must be a whole number from 0: " + s);
            // The trimmed config text is stored, not the parsed number.
            if (m != null) platform.model.entity.vars.VarEntity.Set(MultiplierVar, m);
            if (s != null) platform.model.entity.vars.VarEntity.Set(StartVar, s);
            platform.model.entity.Dao.CloseEntityManager();
            return (m != null ? 1 : 0) + (s != null ? 1 : 0);
        }

        /// <summary>
        /// A key that is missing or holds only whitespace counts as not configured.
        /// </summary>
        static string Configured(ServerConfig config, string key)
        {
            string v = config.Get(key)?.Trim();
            return string.IsNullOrEmpty(v) ? null : v;
        }
    }
}
