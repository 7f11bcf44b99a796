using System;
using System.Collections.Generic;

namespace CallersBane.Client.Expansion.Updates
{
    /// <summary>
    /// Every file of one build on one platform, each with its chunks in order. A chunk is stored under
    /// <c>chunks/&lt;sha256&gt;</c> beside the manifest (see <see cref="ChunkDownloader"/>).
    ///
    /// <pre><code>callersbane-manifest 1
    /// platform windows-x64
    /// build 202605090700
    /// file 0644 4196 &lt;sha256&gt; Game_Data/level0
    /// chunk &lt;sha256&gt; 4096 1301
    /// chunk &lt;sha256&gt; 100 100</code></pre>
    ///
    /// <para>A file line gives its mode in octal, its size, its hash and its path; the chunk lines
    /// after it are its content: hash, size, and size as stored. Unknown records are skipped.</para>
    /// </summary>
    public sealed class BuildManifest
    {
        public const string Header = "callersbane-manifest 1";

        public BuildManifest(string platform, string build, IList<ManifestFile> files)
        {
            Platform = BuildInfo.PlatformName(platform);
            Build = BuildInfo.Id(build);
            Files = new List<ManifestFile>(files).AsReadOnly();
        }

        public string Platform { get; }
        public string Build { get; }
        public IReadOnlyList<ManifestFile> Files { get; }

        public static string Key(string build, string platform)
        {
            return "manifest-" + BuildInfo.Id(build) + "-" + BuildInfo.PlatformName(platform) + ".txt";
        }

        public static BuildManifest Parse(string text)
        {
            List<string> lines = UpdateText.Lines(text);
            if (lines.Count < 3 || lines[0] != Header)
                throw new FormatException("not a build manifest (" + Header + ")");
            string platform = UpdateText.Value(lines[1], "platform");
            string build = UpdateText.Value(lines[2], "build");
            List<ManifestFile> files = new List<ManifestFile>();
            string[] file = null;
            List<ManifestChunk> chunks = new List<ManifestChunk>();
            for (int i = 3; i <= lines.Count; i++)
            {
                string line = i < lines.Count ? lines[i] : null;
                // A file is complete at the next file line or at the end.
                if (file != null && (line == null || line.StartsWith("file ", StringComparison.Ordinal)))
                {
                    files.Add(new ManifestFile(file[4], UpdateText.Long(file[2]), Mode(file[1]), file[3], chunks));
                    file = null;
                    chunks = new List<ManifestChunk>();
                }
                if (line == null)
                    break;
                if (line.StartsWith("file ", StringComparison.Ordinal))
                    file = UpdateText.Fields(line, 5);
                else if (line.StartsWith("chunk ", StringComparison.Ordinal))
                {
                    if (file == null)
                        throw new FormatException("a chunk before any file: " + line);
                    string[] chunk = UpdateText.Fields(line, 4);
                    chunks.Add(new ManifestChunk(chunk[1], UpdateText.Long(chunk[2]), UpdateText.Long(chunk[3])));
                }
                else if (!UpdateText.IsExtension(line))
                    throw new FormatException("not a line of a build manifest: " + line);
            }
            return new BuildManifest(platform, build, files);
        }

        private static int Mode(string octal)
        {
            if (octal != "0644" && octal != "0755")
                throw new FormatException("a file's mode must be 0644 or 0755: " + octal);
            return Convert.ToInt32(octal, 8);
        }
    }
}
