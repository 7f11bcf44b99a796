using java.lang;

namespace CallersBane.Server.Host
{
    /// <summary>
    /// Where clients check for a newer build, and which build is the minimum, taken from the
    /// <c>client.updates</c> and <c>client.minimum</c> settings.
    /// </summary>
    public static class ClientUpdateSettings
    {
        public const string UrlKey = "client.updates";
        public const string MinimumKey = "client.minimum";

        /// <summary>
        /// The update URL from the <c>client.updates</c> system property without a trailing "/",
        /// or null when unset or not an http(s) URL.
        /// </summary>
        public static string Url()
        {
            // Reads the system property, not the config passed to Validate; both use the same key
            // names.
            string url = JavaSystem.GetProperty(UrlKey);
            return IsUrl(url) ? url.TrimEnd('/') : null;
        }

        /// <summary>
        /// The minimum build id (yyyyMMddHHmm) from the <c>client.minimum</c> system property,
        /// or null when unset or malformed.
        /// </summary>
        public static string Minimum()
        {
            string build = JavaSystem.GetProperty(MinimumKey);
            return IsBuildId(build) ? build : null;
        }

        /// <summary>
        /// Rejects a configured URL that is not http(s) or a minimum that is not a build id.
        /// </summary>
        public static void Validate(ServerConfig config)
        {
            string url = config.Get(UrlKey);
            if (!string.IsNullOrEmpty(url) && !IsUrl(url))
                throw new System.ArgumentException(UrlKey + " must be an http(s) URL: " + url);
            string min = config.Get(MinimumKey);
            if (!string.IsNullOrEmpty(min) && !IsBuildId(min))
                throw new System.ArgumentException(MinimumKey + " must be a build id (yyyyMMddHHmm, UTC): " + min);
        }

        static bool IsUrl(string s) => !string.IsNullOrEmpty(s) && s.IndexOf(' ') < 0
            && (s.StartsWith("https://", System.StringComparison.Ordinal)
                || s.StartsWith("http://", System.StringComparison.Ordinal));

        internal static bool IsBuildId(string s)
        {
            // Only length and digits are checked; "999999999999" passes though no such date
            // exists.
            if (s == null || s.Length != 12) return false;
            foreach (char c in s)
                if (c < '0' || c > '9') return false;
            return true;
        }
    }
}
