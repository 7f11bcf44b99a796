/*
 * Reads and checks the build id and release version. Validate rejects malformed config values at
 * startup. Id and Version read the system properties set by ServerConfig.Apply and return null for
 * anything missing or malformed.
 */
using System;
using System.Text.RegularExpressions;

namespace CallersBane.Server.Host
{
    /// The build id (`server.build`) and the release version (`server.version`) the server reports.
    public static class ServerBuildSetting
    {
        public const string Key = "server.build";
        public const string VersionKey = "server.version";

        public static string Id()
        {
            string v = java.lang.JavaSystem.GetProperty(Key);
            return ClientUpdateSettings.IsBuildId(v) ? v : null;
        }

        public static string Version()
        {
            string v = java.lang.JavaSystem.GetProperty(VersionKey);
            return IsVersion(v) ? v : null;
        }

        public static void Validate(ServerConfig config)
        {
            string b = config.Get(Key);
            // Empty values are allowed; only a set but malformed value throws.
            if (!string.IsNullOrEmpty(b) && !ClientUpdateSettings.IsBuildId(b))
                throw new ArgumentException(Key + " must be a build id (yyyyMMddHHmm, UTC): " + b);
            string v = config.Get(VersionKey);
            if (!string.IsNullOrEmpty(v) && !IsVersion(v))
                throw new ArgumentException(VersionKey + " must be a release version (x.y.z): " + v);
        }

        /// <summary>
        /// The version must be three dot-separated whole numbers without leading zeros: "1.2.3" and
        /// "0.10.0" match, while "1.02.3", "v1.2.3" and "1.2" do not.
        /// </summary>
        static bool IsVersion(string v) =>
            v != null && Regex.IsMatch(v, @"^(0|[1-9][0-9]*)\.(0|[1-9][0-9]*)\.(0|[1-9][0-9]*)$");
    }
}
