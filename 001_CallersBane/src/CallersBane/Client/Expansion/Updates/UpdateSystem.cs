using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace CallersBane.Client.Expansion.Updates
{
    /// <summary>
    /// The host operating system as the updater uses it: this process, starting other
    /// processes, file modes, free space and waiting.
    /// </summary>
    public sealed class HostUpdateSystem: IUpdateSystem
    {
        /// <summary>
        /// Sets a file's permission bits.
        /// </summary>
        [DllImport("libc", EntryPoint = "chmod", SetLastError = true)]
        private static extern int chmod(string path, int mode);

        private readonly bool mac;

        public HostUpdateSystem(bool mac)
        {
            this.mac = mac;

            using ( Process process = Process.GetCurrentProcess() )
            {
                ProcessId = process.Id;
                try
                {
                    // StartTime may be unavailable on some hosts; zero then stands for an unknown
                    // start, and the id alone identifies this process.
                    ProcessStartTicks = process.StartTime.ToUniversalTime().Ticks;
                }
                catch (Exception e) when (e is NotSupportedException || e is InvalidOperationException
                    || e is System.ComponentModel.Win32Exception)
                {
                    this.ProcessStartTicks = 0;
                }
            }
        }

        public int ProcessId { get; }

        public long ProcessStartTicks { get; }

        public void StartDetached(string fileName, string arguments,
            IDictionary<string, string> environment)
        {
            // No shell and no window, so the program is started directly; the temp folder is the
            // working directory so the started process does not hold the install folder open while
            // it is moved.
            ProcessStartInfo start = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = Path.GetTempPath(),
            };
            foreach (KeyValuePair<string, string> pair in environment)
            {
                start.EnvironmentVariables[pair.Key] = pair.Value;
            }
            // The Process object is only disposed here; the started process keeps running after
            // this one quits.
            using ( Process process = Process.Start(start) )
            {
                // only its start matters
            }
        }

        public void SetMode(string path, int mode)
        {
            // Only a Mac calls chmod; on Windows this does nothing and never throws.
            if (mac && chmod(path, mode) != 0)
            {
                // The mode is shown in octal, as in 644 or 755, and the error is the errno that
                // chmod set.
                throw new IOException("chmod " + Convert.ToString(mode, 8) + " " + path
                    + " failed (" + Marshal.GetLastWin32Error() + ")");
            }
        }

        public long FreeBytes(string path)
        {
            try
            {
                return new DriveInfo(VolumeOf(path)).AvailableFreeSpace;
            }
            catch (Exception e) when (e is IOException || e is ArgumentException
                || e is UnauthorizedAccessException)
            {
                // Minus one means the free space could not be found, and a caller must not read it
                // as zero bytes.
                return -1;
            }
        }

        public string VolumeOf(string path)
        {
            try
            {
                return mac ? FullPathOfVolume(path) : Path.GetPathRoot(Path.GetFullPath(path));
            }
            catch (Exception e) when (e is IOException || e is ArgumentException
                || e is UnauthorizedAccessException)
            {
                // Null where the path or volume cannot be read; DriveInfo then throws
                // ArgumentException, which FreeBytes turns into minus one.
                return null;
            }
        }

        public void Sleep(int milliseconds, CancellationToken cancel)
        {
            // wakes at once on a cancel
            cancel.WaitHandle.WaitOne(milliseconds);
        }

        /// <summary>
        /// the name of the longest mounted drive the path is on, or <c>/</c>
        /// </summary>
        private static string FullPathOfVolume(string path)
        {
            string full = Path.GetFullPath(path);
            string volume = "/";
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                string mount = drive.Name.TrimEnd('/');
                // The longest matching mount point wins, so a path under a nested volume is put on
                // that volume and not on the root one. A match needs a whole path segment, so the
                // mount /Volumes/A does not match /Volumes/AB.
                if (mount.Length > volume.TrimEnd('/').Length
                    && (full == mount || full.StartsWith(mount + "/", StringComparison.Ordinal)))
                {
                    volume = drive.Name;
                }
            }
            return volume;
        }
    }

    /// <summary>
    /// Where a client runs from.
    ///
    /// <para>On Windows this is the folder that holds the executable. On Macintosh it is
    /// a <c>.app</c> bundle, and the game's files are in its data folder.</para>
    /// </summary>
    public sealed class InstallLocation
    {
        /// <summary>
        /// the folder beside the Windows executable where an update is kept
        /// </summary>
        public const string WindowsUpdateFolder = @"CallersBane_Update";

        private InstallLocation(bool mac, string root, string dataFolder, string exeName,
            string updateFolder)
        {
            this.Mac = mac;
            this.Root = root;
            this.DataFolder = dataFolder;
            this.ExeName = exeName;
            this.UpdateFolder = updateFolder;
        }

        public bool Mac { get; }

        /// <summary>
        /// the folder that holds the executable, or the <c>.app</c> bundle
        /// </summary>
        public string Root { get; }

        public string DataFolder { get; }

        /// <summary>
        /// the executable's name, or the bundle's on a Mac
        /// </summary>
        public string ExeName { get; }

        /// <summary>
        /// where the updater keeps an update, beside or inside <see cref="Root"/>
        /// </summary>
        public string UpdateFolder { get; }

        public string NewDir => Path.Combine(UpdateFolder, "new");

        public string OldDir => Path.Combine(UpdateFolder, "old");

        /// <summary>
        /// whether the bundle runs from a translocated copy, which an update cannot be
        /// put in place of
        /// </summary>
        public bool Translocated
        {
            // A translocated bundle runs from a read-only randomized copy, so swapping it would
            // not change the real install.
            get { return Root.IndexOf("/AppTranslocation/", StringComparison.Ordinal) >= 0; }
        }

        /// <summary>
        /// the file in the data folder that names the installed build
        /// </summary>
        public string BuildInfoFile
        {
            get { return Path.Combine(DataFolder, "build_info.txt"); }
        }

        /// <summary>
        /// Where a client runs from, worked out from its own data folder: the
        /// <c>game.app/Contents/Resources/Data</c> of a Mac install, and
        /// <c>game_Data</c> beside the executable of a Windows one. Null where the path
        /// is not one of an install.
        /// </summary>
        public static InstallLocation FromDataPath(string dataPath, bool mac)
        {
            if (string.IsNullOrEmpty(dataPath))
            {
                return null;
            }

            string data = Path.GetFullPath(dataPath).TrimEnd('/', '\\');
            if (mac)
            {
                string folder = data;
                // The search walks up to the nearest ancestor whose name ends in .app, so the data
                // folder may sit at any depth inside the bundle.
                while (folder != null && !folder.EndsWith(".app", StringComparison.OrdinalIgnoreCase))
                {
                    folder = Path.GetDirectoryName(folder);
                }

                // A bundle at the file system root has no folder beside it for the update folder,
                // so it is not taken as an install.
                if (folder == null || Path.GetDirectoryName(folder) == null)
                {
                    return null;
                }

                string name = Path.GetFileName(folder);
                // The update folder is a hidden folder beside the bundle and not inside it, so it
                // is left in place when the script moves the bundle.
                return new InstallLocation(true, folder, Path.Combine(folder, "Contents", "Resources", "Data"),
                    name, Path.Combine(Path.GetDirectoryName(folder), "." + name + ".update"));
            }

            string dataName = Path.GetFileName(data);
            string installFolder = Path.GetDirectoryName(data);
            // A data folder named only _Data would give an executable named .exe, so it is
            // refused.
            if (installFolder == null || !dataName.EndsWith("_Data", StringComparison.OrdinalIgnoreCase)
                || dataName.Length == "_Data".Length)
            {
                return null;
            }

            return new InstallLocation(false, installFolder, data,
                dataName.Substring(0, dataName.Length - "_Data".Length) + ".exe",
                Path.Combine(installFolder, WindowsUpdateFolder));
        }
    }

    /// <summary>
    /// The latest-build pointer: which build is current on a platform, and the oldest
    /// one that may still run without updating.
    ///
    /// <pre><code>callersbane-latest 1
    /// platform windows-x64
    /// build MA-26.05.09-07
    /// minimum MA-26.05.01-00
    /// manifest manifest-MA-26.05.09-07-windows-x64.txt 3141592 &lt;sha256&gt;
    /// download https://.../update.zip
    /// published 2026-05-15T23:10:12Z
    /// version 1.2.3    (optional)
    /// signature rsa-sha256 &lt;base64&gt;</code></pre>
    ///
    /// <para><c>minimum</c> is <c>none</c> where no build is required.</para>
    /// </summary>
    public sealed class LatestPointer
    {
        public const string Header = "callersbane-latest 1";

        public LatestPointer(string platform, string build, string minimum,
            string manifestKey, long manifestSize, string manifestSha256,
            string downloadUrl, string published, string releaseVersion = null)
        {
            this.Platform = BuildInfo.PlatformName(platform);
            this.Build = BuildInfo.Id(build);
            this.Minimum = (minimum == null || minimum == "none") ? null : BuildInfo.Id(minimum);
            // A minimum newer than the latest would require a build no one can get, so such a
            // pointer is refused outright.
            if (this.Minimum != null && BuildInfo.Compare(this.Minimum, this.Build) > 0)
            {
                throw new FormatException("the minimum build " + this.Minimum + " is newer than the latest " + this.Build);
            }

            // The manifest key must be the one derived from build and platform, so a pointer
            // cannot name the manifest of another build.
            if (manifestKey != BuildManifest.Key(this.Build, this.Platform))
            {
                throw new FormatException("the manifest of build " + this.Build
                    + " is " + BuildManifest.Key(this.Build, this.Platform) + ", not " + manifestKey);
            }

            this.ManifestKey = manifestKey;
            if (manifestSize <= 0)
            {
                throw new FormatException("the manifest's size must be positive");
            }
            this.ManifestSize = manifestSize;
            this.ManifestSha256 = UpdateText.Sha256(manifestSha256);
            this.DownloadUrl = BuildInfo.Url(downloadUrl);
            // Published is written back as one space-separated field, so text holding a space
            // would break the line format; it becomes unknown instead.
            this.Published = (string.IsNullOrEmpty(published) || published.IndexOf(' ') >= 0)
                ? "unknown" : published;

            this.ReleaseVersion = string.IsNullOrEmpty(releaseVersion) ? null
                : BuildInfo.SemVer(releaseVersion);
        }

        public string Platform { get; }

        public string Build { get; }

        /// <summary>
        /// the oldest build that need not update, or null for <c>none</c>
        /// </summary>
        public string Minimum { get; }

        public string ManifestKey { get; }

        /// <summary>
        /// the manifest's size in bytes
        /// </summary>
        public long ManifestSize { get; }

        public string ManifestSha256 { get; }

        /// <summary>
        /// where the offered build is downloaded from
        /// </summary>
        public string DownloadUrl { get; }

        /// <summary>
        /// the timestamp text, or <c>unknown</c> where it is empty or holds a space
        /// </summary>
        public string Published { get; }

        /// <summary>
        /// the release the build is offered as, or null where there is none
        /// </summary>
        public string ReleaseVersion { get; }

        /// <summary>
        /// what the player is asked about: the release when there is one, and otherwise the
        /// build as its own name
        /// </summary>
        public string Name
        {
            get { return this.ReleaseVersion == null ? "build " + BuildInfo.Describe(this.Build)
                : "version " + this.ReleaseVersion; }
        }

        /// <summary>
        /// the kind of update offered to a client that runs from <paramref name="own"/>,
        /// and <see cref="UpdateKind.None"/> where there is none
        /// </summary>
        public UpdateKind OfferFor(BuildInfo own)
        {
            // A pointer for another platform, or for a build no newer than the installed one,
            // offers nothing, so a client newer than the pointer is never asked to go back.
            if (own.Platform != this.Platform || BuildInfo.Compare(this.Build, own.Build) <= 0)
            {
                return UpdateKind.None;
            }

            // A build equal to the minimum is still optional; only a build strictly older than the
            // minimum makes the update required.
            return (this.Minimum == null || BuildInfo.Compare(own.Build, this.Minimum) >= 0)
                ? UpdateKind.Optional : UpdateKind.Required;
        }

        public static LatestPointer Parse(string body)
        {
            List<string> lines = UpdateText.Lines(body);
            // The first seven lines have fixed places, so their order matters: platform, build,
            // minimum, manifest, download, published.
            if (lines.Count < 7 || lines[0] != Header)
            {
                throw new FormatException("not a latest pointer (" + Header + ")");
            }

            string version = null;
            // Lines after the seventh may only be extensions, and a second signature line is
            // refused, so a signature cannot sit in the middle of the body; a later version line
            // replaces an earlier one.
            for (int i = 7; i < lines.Count; i++)
            {
                if (!UpdateText.IsExtension(lines[i]) || lines[i].StartsWith("signature ", StringComparison.Ordinal))
                {
                    throw new FormatException("not a line of a latest pointer: " + lines[i]);
                }

                if (lines[i].StartsWith("version ", StringComparison.Ordinal))
                {
                    version = UpdateText.Value(lines[i], "version");
                }
            }

            string[] manifest = UpdateText.Fields(lines[4], 4);
            if (manifest[0] != "manifest")
            {
                throw new FormatException("expected \"manifest <key> <size> <sha256>\": " + lines[4]);
            }

            return new LatestPointer(
                UpdateText.Value(lines[1], "platform"),
                UpdateText.Value(lines[2], "build"),
                UpdateText.Value(lines[3], "minimum"),
                manifest[1],
                UpdateText.Long(manifest[2]),
                manifest[3],
                UpdateText.Value(lines[5], "download"),
                UpdateText.Value(lines[6], "published"),
                version);
        }

        /// <summary>
        /// The pointer's own text, ending in a newline: what a host publishes and a
        /// client verifies the signature of.
        /// </summary>
        public string FormatBody()
        {
            System.Text.StringBuilder b = new System.Text.StringBuilder();
            b.Append(Header).Append('\n');
            b.Append("platform ").Append(Platform).Append('\n');
            b.Append("build ").Append(Build).Append('\n');
            // None is written for a null minimum so that Parse reads the same pointer back, and a
            // body that round-trips keeps verifying.
            b.Append("minimum ").Append(Minimum ?? "none").Append('\n');
            b.Append("manifest ").Append(ManifestKey).Append(' ')
                .Append(ManifestSize.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(' ')
                .Append(ManifestSha256).Append('\n');
            b.Append("download ").Append(DownloadUrl).Append('\n');
            b.Append("published ").Append(Published).Append('\n');
            // The optional version line goes last, after the seven fixed lines, which is where
            // Parse accepts it.
            if (ReleaseVersion != null)
            {
                b.Append("version ").Append(ReleaseVersion).Append('\n');
            }

            return b.ToString();
        }

        public static string Key(string platform)
        {
            return "latest-" + BuildInfo.PlatformName(platform) + ".txt";
        }
    }

    /// <summary>
    /// The Mac script that waits for the game to quit, puts the staged build in place of
    /// the game's own bundle, and starts the game again. Where the new build does not
    /// start, the previous one is put back.
    /// </summary>
    public static class MacSwapScript
    {
        /// <summary>
        /// What runs after the quit. Its output goes to <c>CB_SWAP_LOG</c> and its outcome
        /// to <c>CB_SWAP_RESULT</c>.
        /// </summary>
        private const string Script = @"#!/bin/sh
# Caller's Bane: put a staged update in place once the game has quit, then start it (written by the game).
exec >> ""$CB_SWAP_LOG"" 2>&1
trap '' HUP INT TERM
echo ""swap $(date -u +%Y-%m-%dT%H:%M:%SZ): build $CB_SWAP_BUILD, waiting for process $CB_SWAP_PID""
waited=0
while kill -0 ""$CB_SWAP_PID"" 2> /dev/null; do
  waited=$((waited + 1))
  if [ ""$waited"" -ge 600 ]; then
    echo ""failed $CB_SWAP_BUILD the game did not quit"" > ""$CB_SWAP_RESULT""
    echo ""the game did not quit""
    exit 1
  fi
  sleep 0.2
done
result=""ok $CB_SWAP_BUILD""
if [ ! -d ""$CB_SWAP_NEW/Contents"" ]; then
  result=""failed $CB_SWAP_BUILD no staged build""
else
  rm -rf ""$CB_SWAP_OLD""
  if mv ""$CB_SWAP_APP"" ""$CB_SWAP_OLD""; then
    if ! mv ""$CB_SWAP_NEW"" ""$CB_SWAP_APP""; then
      mv ""$CB_SWAP_OLD"" ""$CB_SWAP_APP""
      result=""failed $CB_SWAP_BUILD could not move the new build in""
    fi
  else
    result=""failed $CB_SWAP_BUILD could not move the installed build aside""
  fi
fi
echo ""$result"" > ""$CB_SWAP_RESULT""
echo ""$result""
if [ ""$CB_SWAP_LAUNCH"" = none ]; then
  exit 0
fi
set --
if [ -f ""$CB_SWAP_ARGS"" ]; then
  while IFS= read -r a || [ -n ""$a"" ]; do
    set -- ""$@"" ""$a""
  done < ""$CB_SWAP_ARGS""
fi
if [ $# -gt 0 ]; then
  set -- --args ""$@""
fi
start_game() {
  # open -g: started, not brought to the front (-update-background, the end-to-end check)
  if [ -n ""$CB_SWAP_OPEN"" ]; then
    ""$CB_SWAP_OPEN"" ""$CB_SWAP_APP"" ""$@""
  elif [ ""$CB_SWAP_LAUNCH"" = background ]; then
    open -g ""$CB_SWAP_APP"" ""$@""
  else
    open ""$CB_SWAP_APP"" ""$@""
  fi
}
start_game ""$@""
if [ ""$result"" != ""ok $CB_SWAP_BUILD"" ]; then
  exit 0
fi
waited=0
while [ -f ""$CB_SWAP_RESULT"" ] && [ ""$waited"" -lt ""$CB_SWAP_START_WAIT"" ]; do
  sleep 1
  waited=$((waited + 1))
done
if [ ! -f ""$CB_SWAP_RESULT"" ]; then
  exit 0
fi
bundle=$(printf '%s' ""$CB_SWAP_APP/Contents/MacOS/"" | sed 's/[][\\.^$*+?(){}|]/\\&/g')
if pgrep -f -- ""$bundle"" > /dev/null 2>&1; then
  echo ""build $CB_SWAP_BUILD is still starting""
  exit 0
fi
rm -rf ""$CB_SWAP_NEW""
if mv ""$CB_SWAP_APP"" ""$CB_SWAP_NEW""; then
  if mv ""$CB_SWAP_OLD"" ""$CB_SWAP_APP""; then
    echo ""failed $CB_SWAP_BUILD did not start"" > ""$CB_SWAP_RESULT""
    echo ""build $CB_SWAP_BUILD did not start: the previous build is back""
    start_game ""$@""
  else
    mv ""$CB_SWAP_NEW"" ""$CB_SWAP_APP""
  fi
fi
";

        /// <summary>
        /// the script's text as it is written to disk: always Unix line endings, because
        /// the shell that runs it does not strip a carriage return and so sees
        /// <c>exit 0\r</c>
        /// </summary>
        public static string Text()
        {
            // A carriage return is stripped only as part of a CRLF pair, so the verbatim literal's
            // own line breaks become bare newlines whatever line endings this file was saved with.
            return Script.Replace("\r\n", "\n");
        }
    }

    /// <summary>
    /// One chunk of a ManifestFile.
    /// </summary>
    public sealed class ManifestChunk
    {
        public ManifestChunk(string sha256, long size, long storedSize)
        {
            this.Sha256 = UpdateText.Sha256(sha256);
            // Zero-length chunks are refused, so every chunk adds to the file.
            if (size <= 0 || storedSize <= 0)
            {
                throw new FormatException("a chunk's sizes must be positive: " + sha256);
            }

            this.Size = size;
            this.StoredSize = storedSize;
        }

        /// <summary>
        /// the chunk's SHA-256 hash
        /// </summary>
        public string Sha256 { get; }

        /// <summary>
        /// its length when uncompressed
        /// </summary>
        public long Size { get; }

        /// <summary>
        /// its length as stored
        /// </summary>
        public long StoredSize { get; }
    }

    /// <summary>
    /// One file of a build, as a build manifest lists it.
    /// </summary>
    public sealed class ManifestFile
    {
        public ManifestFile(string path, long size, int mode, string sha256,
            IList<ManifestChunk> chunks)
        {
            this.Path = UpdateText.RelativePath(path);
            this.Sha256 = UpdateText.Sha256(sha256);

            // 420 and 493 are octal 0644 and 0755; no other mode is accepted.
            if (mode != 420 && mode != 493)
            {
                throw new FormatException("a file's mode must be 0644 or 0755: " + path);
            }

            this.Mode = mode;

            long sum = 0;
            foreach ( ManifestChunk chunk in chunks )
            {
                sum += chunk.Size;
            }

            // The chunks must cover the file exactly; for example, chunks of 4096 and 100 bytes
            // fit only a 4196-byte file. A file with no chunks is only valid at size zero.
            if (size < 0 || sum != size)
            {
                throw new FormatException("the chunks of " + path + " do not add up to its size");
            }

            this.Size = size;
            // The chunk list is copied, so a change to the caller's list after construction does
            // not change this file.
            this.Chunks = new List<ManifestChunk>(chunks).AsReadOnly();
        }

        /// <summary>
        /// slash-separated and relative
        /// </summary>
        public string Path { get; }

        public long Size { get; }

        /// <summary>
        /// 0644 or 0755
        /// </summary>
        public int Mode { get; }

        public bool Executable
        {
            get { return Mode == 493; }
        }

        /// <summary>
        /// the whole file's hash
        /// </summary>
        public string Sha256 { get; }

        /// <summary>
        /// the file's content in order
        /// </summary>
        public IReadOnlyList<ManifestChunk> Chunks { get; }

        /// <summary>
        /// the first segment of the file's path
        /// </summary>
        public string TopLevel
        {
            // For a path with no slash this is the whole path.
            get { return Path.Split('/')[0]; }
        }
    }

    /// <summary>
    /// One file of a plan, and the material that builds it: a whole source, or the
    /// chunks it is made of.
    /// </summary>
    public sealed class PlannedFile
    {
        public PlannedFile(ManifestFile file, string wholeSource, IList<ChunkSource> sources)
        {
            this.File = file;
            this.WholeSource = wholeSource;
            // The list of sources is copied, so it keeps the order given here even if the caller's
            // list changes.
            this.Sources = new List<ChunkSource>(sources).AsReadOnly();
        }

        public ManifestFile File { get; }

        /// <summary>
        /// the whole source of this file, or null
        /// </summary>
        public string WholeSource { get; }

        /// <summary>
        /// where its chunks are, in order, or empty
        /// </summary>
        public IReadOnlyList<ChunkSource> Sources { get; }
    }

    /// <summary>
    /// Text whose last line is an RSA-SHA256 signature of the lines before it.
    /// </summary>
    public static class SignedText
    {
        public const string Prefix = "signature rsa-sha256 ";

        public static bool Split(string text, out string body, out byte[] signature)
        {
            body = null;
            signature = null;
            // The text must end with a newline, which is where the signature line ends.
            if (string.IsNullOrEmpty(text) || text.Length < 2 || text[text.Length - 1] != '\n')
            {
                return false;
            }

            // The search starts before the final newline so that it finds the start of the last
            // line; where there is no earlier newline, start is 0 and the whole text is the
            // signature line with an empty body.
            int start = text.LastIndexOf('\n', text.Length - 2) + 1;
            string line = text.Substring(start, text.Length - 1 - start);
            if (!line.StartsWith(Prefix, StringComparison.Ordinal))
            {
                return false;
            }

            try
            {
                signature = Convert.FromBase64String(line.Substring(Prefix.Length));
            }
            catch (FormatException)
            {
                return false;
            }

            // The body keeps its own final newline, so it is the exact text FormatBody produces
            // and the signature covers every byte before the signature line.
            body = text.Substring(0, start);
            // An empty base64 value decodes to no bytes and is refused here, so a bare prefix
            // never counts as signed.
            return signature.Length > 0;
        }

        public static string Append(string body, byte[] signature)
        {
            return body + Prefix + Convert.ToBase64String(signature) + "\n";
        }

        /// <summary>
        /// true where any one of the keys verifies the signature
        /// </summary>
        public static bool Verify(string body, byte[] signature, System.Collections.Generic.IEnumerable<string> keys)
        {
            // The signature is over the UTF-8 bytes of the body; a body re-encoded or with its
            // line endings changed will not verify.
            byte[] data = System.Text.Encoding.UTF8.GetBytes(body);
            foreach ( string key in keys )
            {
                using ( System.Security.Cryptography.RSA rsa = System.Security.Cryptography.RSA.Create() )
                {
                    rsa.FromXmlString(key);
                    // Where RSA.Create gives the older provider, its own VerifyData with a hash
                    // name is used; otherwise the PKCS#1 v1.5 overload with SHA-256 is used, so
                    // both paths check the same kind of signature.
                    System.Security.Cryptography.RSACryptoServiceProvider provider = rsa as System.Security.Cryptography.RSACryptoServiceProvider;
                    bool verified = provider != null ? provider.VerifyData(data, "SHA256", signature)
                        : rsa.VerifyData(data, signature, System.Security.Cryptography.HashAlgorithmName.SHA256,
                            System.Security.Cryptography.RSASignaturePadding.Pkcs1);
                    // Keys are tried in order and the first that verifies wins; an empty key list
                    // always gives false.
                    if (verified)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
