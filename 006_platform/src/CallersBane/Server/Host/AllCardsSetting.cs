using System;
using java.lang;
using platform.model.entity;
using platform.model.entity.vars;

namespace CallersBane.Server.Host
{
    /// <summary>
    /// The config key that decides whether players are given all cards, written into its game
    /// variable.
    /// </summary>
    public static class AllCardsSetting
    {
        public const string ConfigKey = "players.allcards";
        public const string VarKey = "player_ensure_all_cards";

        /// <summary>
        /// Writes the configured value (if any) into the boolean game variable as "true" or "false".
        /// </summary>
        /// <returns>True when a value was configured and written.</returns>
        public static bool Apply(ServerConfig config)
        {
            string raw = config.Get(ConfigKey);
            // An empty value counts as unset, the same as a missing key.
            if (string.IsNullOrEmpty(raw)) return false;   // unset: leave the variable as it is
            // Only the text "true" or "false" is written, whatever spelling the config used.
            VarEntity.Set(VarKey, JavaNumbers.ParseBoolean(raw.Trim()) ? "true" : "false");
            // Closes the entity manager the write used so that it is not left open after start-up.
            Dao.CloseEntityManager();
            return true;
        }
    }
}
