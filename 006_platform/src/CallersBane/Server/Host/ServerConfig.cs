/*
 * Builds the server settings as a string map in layers: defaults, then the properties file, then
 * command-line overrides. FromArgs parses the arguments and the file. Apply copies every value
 * into JavaSystem properties and sets the home folder, time zone, logging and job thread priority.
 * DatabaseOptions turns the db keys into store options. ServerHost.Main calls Apply right after
 * FromArgs, before any mode reads the properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CallersBane.Server;
using CallersBane.Server.Store;
using java.lang;

namespace CallersBane.Server.Host
{
    /// Server settings: a properties file ("server.properties" in the working directory, overridden by a
    /// --config path), then -Dkey=value / --key=value overrides; Apply() pushes the resulting values into
    /// JavaSystem, where the game code reads them.
    public sealed class ServerConfig
    {
        /// <summary>
        /// A per-instance copy of Defaults, so file and override values never change the shared
        /// defaults.
        /// </summary>
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>(Defaults);

        public string Get(string key) => Values.TryGetValue(key, out var v) ? v : null;

        /// <summary>
        /// Overrides are collected during the scan and applied after the file is read, so they beat
        /// file values wherever they appear in the arguments. "-Dkey" without '=' sets "true".
        /// "--key=value" and "--key value" both work, and a final "--key" with no value is ignored.
        /// "--config path" replaces server.properties, and the last one given wins.
        /// </summary>
        public static ServerConfig FromArgs(string[] args)
        {
            var c = new ServerConfig();
            var overrides = new List<KeyValuePair<string, string>>();
            string file = File.Exists("server.properties") ? "server.properties" : null;
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                if (a.StartsWith("-D", StringComparison.Ordinal))
                {
                    int eq = a.IndexOf('=');
                    overrides.Add(new KeyValuePair<string, string>(a.Substring(2, eq < 0 ? a.Length - 2 : eq - 2),
                                                                   eq < 0 ? "true" : a.Substring(eq + 1)));
                }
                else if (a == "--config" && i + 1 < args.Length) file = args[++i];
                else if (a.StartsWith("--", StringComparison.Ordinal))
                {
                    int eq = a.IndexOf('=');
                    if (eq > 0) overrides.Add(new KeyValuePair<string, string>(a.Substring(2, eq - 2), a.Substring(eq + 1)));
                    else if (i + 1 < args.Length) overrides.Add(new KeyValuePair<string, string>(a.Substring(2), args[++i]));
                }
            }
            if (file != null)
                foreach (var raw in File.ReadAllLines(file))
                {
                    string line = raw.Trim();
                    // Blank lines and lines starting with # or ! are comments. Lines without '='
                    // or starting with it are skipped, a repeated key keeps its last value, and
                    // values are trimmed with no escapes processed.
                    if (line.Length == 0 || line[0] == '#' || line[0] == '!') continue;
                    int eq = line.IndexOf('=');
                    if (eq > 0) c.Values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            foreach (var kv in overrides) c.Values[kv.Key] = kv.Value;
            return c;
        }

        /// <summary>
        /// Used when neither the file nor the arguments set the key.
        /// </summary>
        public static readonly Dictionary<string, string> Defaults = new Dictionary<string, string>
        {
            { "scrolls.node.id", "test-server" },
            { "db.dir", "data/server-db" },
            { "db.dump", "data/seed" },
            { "db.fsync", "false" },
            { "db.inmemory", "false" },
            { "log.level", "INFO" }
        };

        public void Apply()
        {
            foreach (var kv in Values) JavaSystem.SetProperty(kv.Key, kv.Value);
            // An unset user.home becomes a "home" folder under the full db.dir path; db.dir
            // data/server-db gives <working dir>/data/server-db/home.
            if (JavaSystem.GetProperty("user.home") == null)
                JavaSystem.SetProperty("user.home", System.IO.Path.Combine(
                    System.IO.Path.GetFullPath(Get("db.dir") ?? "."), "home"));
            string tz = Get("timezone");
            if (!string.IsNullOrEmpty(tz)) java.util.TimeZone.SetDefault(java.util.TimeZone.GetTimeZone(tz));
            // log.level and jobs.priority are matched ignoring case; an unrecognized name leaves
            // the current level or priority as it was.
            if (System.Enum.TryParse(Get("log.level") ?? "INFO", true, out org.slf4j.Level level))
                org.slf4j.LoggerFactory.RootLevel = level;
            if (!string.IsNullOrEmpty(Get("log.file"))) org.slf4j.LoggerFactory.LogToFile(Get("log.file"));
            if (System.Enum.TryParse(Get("jobs.priority") ?? "Normal", true, out System.Threading.ThreadPriority priority))
                platform.service.server.JobThread.Priority = priority;
        }

        public DatabaseOptions DatabaseOptions()
        {
            var options = new DatabaseOptions
            {
                DataDir = Get("db.dir"),
                DumpPath = Get("db.dump"),
                FsyncCommits = JavaNumbers.ParseBoolean(Get("db.fsync")),
                InMemory = JavaNumbers.ParseBoolean(Get("db.inmemory")),
                BlobDir = Get("db.blobdir"),
                FixturePaths = SplitList(Get("db.fixtures"))
            };
            // db.timezone takes precedence over the general timezone for the store.
            string tz = Get("db.timezone") ?? Get("timezone");
            if (!string.IsNullOrEmpty(tz)) options.Zone = java.util.TimeZone.GetTimeZone(tz).Info;
            return options;
        }

        /// <summary>
        /// Splits a comma list and trims each item: "a.sql, b.sql" gives ["a.sql", "b.sql"], and
        /// blank input gives an empty array.
        /// </summary>
        static string[] SplitList(string value) =>
            string.IsNullOrWhiteSpace(value) ? Array.Empty<string>()
                : Array.ConvertAll(value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), s => s.Trim());
    }
}
