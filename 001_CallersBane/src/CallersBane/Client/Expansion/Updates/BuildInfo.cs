using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace CallersBane.Client.Expansion.Updates
{
    /// <summary>
    /// The build a client runs, as its <c>build_info.txt</c> in the data folder names it, and the
    /// checks of the values the update documents share: build ids (yyyyMMddHHmm, UTC, as the server
    /// gives its minimum), platform names, http(s) URLs and release versions.
    ///
    /// <pre><code>build 202605090700
    /// platform windows-x64
    /// updates http://127.0.0.1:8080/updates    (optional)</code></pre>
    /// </summary>
    public sealed class BuildInfo
    {
        public BuildInfo(string build, string platform, string updatesUrl)
        {
            Build = Id(build);
            Platform = PlatformName(platform);
            UpdatesUrl = string.IsNullOrEmpty(updatesUrl) ? null : Url(updatesUrl);
        }

        public string Build { get; }
        public string Platform { get; }
        /// <summary>Where this build looks for updates, or null where it names no place.</summary>
        public string UpdatesUrl { get; }

        /// <summary>The build_info.txt at that path, or null where there is none.</summary>
        public static BuildInfo Read(string file)
        {
            return File.Exists(file) ? Parse(File.ReadAllText(file)) : null;
        }

        public static BuildInfo Parse(string text)
        {
            string build = null, platform = null, updates = null;
            foreach (string line in UpdateText.Lines(text))
            {
                if (line.StartsWith("build ", StringComparison.Ordinal)) build = UpdateText.Value(line, "build");
                else if (line.StartsWith("platform ", StringComparison.Ordinal)) platform = UpdateText.Value(line, "platform");
                else if (line.StartsWith("updates ", StringComparison.Ordinal)) updates = UpdateText.Value(line, "updates");
                else if (!UpdateText.IsExtension(line)) throw new FormatException("not a line of build_info.txt: " + line);
            }
            return new BuildInfo(build, platform, updates);
        }

        public static bool IsBuildId(string s)
        {
            if (s == null || s.Length != 12) return false;
            foreach (char c in s)
                if (c < '0' || c > '9') return false;
            return true;
        }

        public static string Id(string s)
        {
            if (!IsBuildId(s)) throw new FormatException("not a build id (yyyyMMddHHmm): " + s);
            return s;
        }

        /// <summary>Older builds first; ids are all of one length, so their text orders them.</summary>
        public static int Compare(string a, string b)
        {
            return Math.Sign(string.CompareOrdinal(a, b));
        }

        /// <summary>A build id as a player reads it: "2026-05-09 07:00 UTC".</summary>
        public static string Describe(string build)
        {
            DateTime at;
            return IsBuildId(build) && DateTime.TryParseExact(build, "yyyyMMddHHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out at)
                ? at.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + " UTC" : build;
        }

        /// <summary>A platform as files are named by it: lowercase letters, digits and dashes ("windows-x64").</summary>
        public static string PlatformName(string s)
        {
            if (string.IsNullOrEmpty(s) || !Regex.IsMatch(s, "^[a-z0-9]+(-[a-z0-9]+)*$"))
                throw new FormatException("not a platform name: " + s);
            return s;
        }

        /// <summary>An http(s) URL without its trailing "/".</summary>
        public static string Url(string s)
        {
            Uri uri;
            if (string.IsNullOrEmpty(s) || s.IndexOf(' ') >= 0 || !Uri.TryCreate(s, UriKind.Absolute, out uri)
                || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                throw new FormatException("not an http(s) URL: " + s);
            return s.TrimEnd('/');
        }

        /// <summary>A release version: three numbers without leading zeros ("1.0.10").</summary>
        public static string SemVer(string s)
        {
            if (s == null || !Regex.IsMatch(s, @"^(0|[1-9][0-9]*)\.(0|[1-9][0-9]*)\.(0|[1-9][0-9]*)$"))
                throw new FormatException("not a release version (x.y.z): " + s);
            return s;
        }
    }
}
