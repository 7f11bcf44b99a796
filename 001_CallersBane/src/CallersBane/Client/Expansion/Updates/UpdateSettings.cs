using System;
using System.Collections.Generic;

namespace CallersBane.Client.Expansion.Updates
{
    /// <summary>
    /// Whether this run updates, where from, and what a relaunch inherits. The editor, unsupported
    /// platforms, non-release builds, automated runs, -no-update and -offline each turn updating off;
    /// -update-url overrides the update source.
    /// </summary>
    public sealed class UpdateSettings
    {
        /// <summary>Opts out of updating entirely.</summary>
        public const string NoUpdateArgument = "-no-update";
        /// <summary>Base URL of the update server, overriding the build's own.</summary>
        public const string UpdateUrlArgument = "-update-url";
        /// <summary>Turns updating off for this run.</summary>
        public const string OfflineArgument = "-offline";
        /// <summary>Marks a launch as a background one.</summary>
        public const string BackgroundArgument = "-update-background";

        /// <summary>
        /// Reason is null exactly when Enabled is true; From builds it so.
        /// </summary>
        private UpdateSettings(bool enabled, string reason, string baseUrl, string overrideUrl, string[] relaunchArguments,
            bool backgroundRelaunch)
        {
            Enabled = enabled;
            Reason = reason;
            BaseUrl = baseUrl;
            OverrideUrl = overrideUrl;
            RelaunchArguments = relaunchArguments;
            BackgroundRelaunch = backgroundRelaunch;
        }

        public bool Enabled { get; }
        /// <summary>Why not, when <see cref="Enabled"/> is false; null when it is true.</summary>
        public string Reason { get; }
        /// <summary>Where the client updates from: the build's own update URL, or null without one.</summary>
        public string BaseUrl { get; }
        /// <summary>The base URL given with <c>-update-url</c>, or null.</summary>
        public string OverrideUrl { get; }
        /// <summary>
        /// The base URL to update from for a given server address: <see cref="OverrideUrl"/> wins, and
        /// <see cref="BaseUrl"/> is the fallback for an unset or unreadable address.
        /// </summary>
        public string BaseFor(string serverUrl)
        {
            // -update-url beats any address the server gives.
            if (OverrideUrl != null)
                return OverrideUrl;
            try
            {
                // An address that cannot be turned into a URL falls back to the build's own URL
                // rather than stopping the update.
                return string.IsNullOrEmpty(serverUrl) ? BaseUrl : BuildInfo.Url(serverUrl);
            }
            catch (FormatException)
            {
                return BaseUrl;
            }
        }
        /// <summary>The arguments a relaunched game inherits.</summary>
        public string[] RelaunchArguments { get; }

        /// <summary>True when this run was started with <see cref="BackgroundArgument"/>.</summary>
        public bool BackgroundRelaunch { get; }

        /// <param name="own">This build's record, or null when it is not a release build.</param>
        /// <param name="editor">Application.isEditor.</param>
        /// <param name="automatedRun">-batchmode.</param>
        /// <param name="supportedPlatform">True on the platforms that update.</param>
        public static UpdateSettings From(BuildInfo own, bool editor, bool automatedRun, bool supportedPlatform,
            string[] args)
        {
            string reason = null;
            // Read before any check, but only applied when no earlier reason has turned updating
            // off.
            string overrideUrl = Argument(args, UpdateUrlArgument);
            // The checks run in order and the first match gives the reason, so the editor is
            // reported even if -offline was also passed.
            if (editor)
                reason = "the editor";
            else if (!supportedPlatform)
                reason = "not the mac or Windows player";
            else if (own == null)
                reason = "no build_info.txt (not a release build)";
            else if (automatedRun)
                reason = "an automated run";
            else if (Array.IndexOf(args, NoUpdateArgument) >= 0)
                reason = NoUpdateArgument;
            else if (Array.IndexOf(args, OfflineArgument) >= 0)
                reason = OfflineArgument;

            string overrideBase = null;
            if (reason == null && overrideUrl != null)
            {
                try
                {
                    // A malformed -update-url turns updating off, and the parse error becomes the
                    // reason.
                    overrideBase = BuildInfo.Url(overrideUrl);
                }
                catch (FormatException e)
                {
                    reason = e.Message;
                }
            }
            return new UpdateSettings(reason == null, reason, own == null ? null : own.UpdatesUrl, overrideBase,
                Relaunch(args), Array.IndexOf(args, BackgroundArgument) >= 0);
        }

        /// <summary>The value after a named switch, or null if it is absent or last.</summary>
        private static string Argument(string[] args, string name)
        {
            int i = Array.IndexOf(args, name);
            // A switch given as the last argument has no value and counts as absent.
            if (i < 0 || i + 1 >= args.Length)
                return null;
            return args[i + 1];
        }

        /// <summary>
        /// This run's arguments after the program's own path, taken as runs of a "-switch" and the words
        /// that follow it. A run is kept whole when it is not a -psn_* switch and every token in it is
        /// <see cref="IsPlain"/>; otherwise it is dropped whole.
        /// </summary>
        private static string[] Relaunch(string[] args)
        {
            List<string> kept = new List<string>();
            // Index 0 is the program's own path and is skipped.
            for (int i = 1; i < args.Length;)
            {
                // A token that is not a switch forms a run of one.
                int end = i + 1;
                if (args[i].StartsWith("-", StringComparison.Ordinal))
                {
                    while (end < args.Length && !args[end].StartsWith("-", StringComparison.Ordinal))
                        end++;
                }
                // -psn_* switches are never passed on to the relaunch.
                bool forward = !args[i].StartsWith("-psn_", StringComparison.Ordinal);
                for (int j = i; j < end && forward; j++)
                    forward = IsPlain(args[j]);
                // All or nothing: one unplain token drops its switch and every value after it, so
                // a switch never loses its value.
                for (int j = i; j < end && forward; j++)
                    kept.Add(args[j]);
                i = end;
            }
            return kept.ToArray();
        }

        /// <summary>
        /// What a token handed to the relaunch may spell: letters, digits, and "-_.:/=,+@~". Never empty,
        /// and 512 characters at most.
        /// </summary>
        internal static bool IsPlain(string s)
        {
            // Empty tokens are refused, and anything longer than 512 characters is too.
            if (string.IsNullOrEmpty(s) || s.Length > 512)
                return false;
            foreach (char c in s)
            {
                if ((c < 'a' || c > 'z') && (c < 'A' || c > 'Z') && (c < '0' || c > '9')
                    && "-_.:/=,+@~".IndexOf(c) < 0)
                    return false;
            }
            return true;
        }
    }
}
