/*
 * Runs the game's self-update. AfterStart settles what the previous swap left behind. Check
 * fetches and verifies a signed pointer to the newest build and decides what to offer. Prepare
 * downloads and assembles that build in a staging folder, and StartSwap hands over to an external
 * swap that replaces the install. The order matters: Prepare reads the pointer that Check stored
 * in the status, and SwapRequestFor needs the Ready state and the manifest Prepare kept in next.
 * State, kind, pointer, progress and error are guarded by sync and change only through Set, Begin
 * and Add. WebRequestHttp is an IUpdateHttp over HttpWebRequest that returns null for a missing
 * file and throws IOException for other failures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace CallersBane.Client.Expansion.Updates
{
    /// <summary>
    /// The whole update, with every dependency a parameter: the network, the system and the
    /// trusted keys are handed in.
    /// </summary>
    /// <remarks>
    /// Threading: <see cref="Prepare"/> runs on a background thread; <see cref="Status"/> may be
    /// read from any thread; every mutation of the status happens under the same lock.
    /// </remarks>
    public sealed class Updater
    {
        /// <summary>Free space kept beyond what the update itself needs.</summary>
        public const long SpareBytes = 200L << 20;
        /// <summary>
        /// Cap on the signed latest pointer's download, 64 KiB. The manifest cap below is 16 MiB.
        /// </summary>
        private const int PointerMaxBytes = 1 << 16;
        private const int ManifestMaxBytes = 16 << 20;

        private readonly IUpdateHttp http;
        private readonly IUpdateSystem system;
        private readonly IList<string> trustedKeys;
        private readonly Action<string> log;
        /// <summary>
        /// Downloaded chunks live under stateDir/chunks. AfterStart deletes the whole folder once a
        /// new build is confirmed running.
        /// </summary>
        private readonly ChunkCache cache;

        private readonly object sync = new object();
        /// <summary>
        /// Set by Check and read through Base by Prepare on the background thread. Every later
        /// fetch uses this location, not the settings' default.
        /// </summary>
        private string currentBase;
        private UpdateState state;
        private UpdateKind kind = UpdateKind.None;
        private LatestPointer latest;
        /// <summary>
        /// Progress in bytes. Set zeroes both, Begin starts a phase with a new total, and Add grows
        /// done from the downloader and assembler callbacks.
        /// </summary>
        private long done, total;
        private string error;
        /// <summary>
        /// Written by Prepare without the lock. SwapRequestFor reads next only after the status is
        /// Ready, which Prepare sets after assigning it.
        /// </summary>
        private BuildManifest next, own;

        public Updater(
            UpdateSettings settings,
            BuildInfo own,
            InstallLocation install,
            string stateDir,
            IUpdateHttp http,
            IUpdateSystem system,
            IList<string> trustedKeys,
            Action<string> log)
        {
            Settings = settings;
            Own = own;
            Install = install;
            StateDir = stateDir;
            Store = new UpdateStateStore(stateDir);
            this.http = http;
            this.system = system;
            this.trustedKeys = trustedKeys;
            // A null log becomes a no-op, so no call site checks it.
            this.log = log ?? (_ => { });
            cache = new ChunkCache(Path.Combine(stateDir, "chunks"));
        }

        public UpdateSettings Settings { get; }
        public BuildInfo Own { get; }
        public InstallLocation Install { get; }
        public string StateDir { get; }
        public UpdateStateStore Store { get; }

        public UpdateStatus Status
        {
            // A snapshot taken under the lock, so its fields always belong to the same moment.
            get { lock (sync) return new UpdateStatus(state, kind, latest, done, total, error); }
        }

        /// <summary>
        /// The skip is keyed by process id and start time together, so a later process that reuses
        /// the id is not treated as skipped.
        /// </summary>
        public bool SkippedThisRun { get { return Store.Skipped(system.ProcessId, system.ProcessStartTicks); } }
        public void SkipThisRun() { Store.Skip(system.ProcessId, system.ProcessStartTicks); }

        /// <summary>
        /// Apply the last swap's outcome and clean up what earlier runs left behind.
        /// Call before checks. Returns the failure to tell the player, if the swap failed,
        /// else <c>null</c>.
        /// </summary>
        public string AfterStart()
        {
            // With updates disabled or the install unrecognised, nothing is cleaned and nothing is
            // reported.
            if (!Settings.Enabled || Install == null) return null;
            cache.SweepParts();
            // swapping is the build StartSwap recorded before handing over, or null when no swap
            // was started.
            string swapping = Store.TakeSwapStarted();
            // With no result on record and no swap started, this is an ordinary start. With no
            // result but a swap started, the swap died before it wrote anything, and that counts
            // as a failure of that build.
            if (!Store.TakeSwapResult(out bool installed, out string build, out string why))
            {
                TryDelete(Install.UpdateFolder); // staged but never swapped: next run is free to redo it
                if (swapping == null) return null;
                Store.Failed(swapping);
                log("Updates: the swap of build " + swapping + " never finished");
                return "the update did not finish";
            }
            // Success needs both: the swap reports the build installed, and the running build is
            // that build. If the swap installed it but this is another build, the swap script put
            // the previous build back because the new one did not start.
            if (installed && build == Own.Build)
            {
                log("Updates: build " + build + " installed; removing the previous one");
                TryDelete(Install.UpdateFolder);
                TryDelete(cache.Dir);
                Store.ClearFailures();
                return null;
            }
            // Failed records count toward Prepare's limit of two attempts per build.
            Store.Failed(build);
            TryDelete(Install.NewDir);
            string described = !installed ? (why ?? "the swap failed") : "the previous build started again";
            log("Updates: installing build " + build + " failed: " + described);
            // When the swap reported a failure, the reason it wrote is returned, or a generic one
            // if it wrote none.
            return described;
        }

        /// <summary>Ask the server for the newest build, say which kind, remember.</summary>
        public void Check(string serverUrl = null, string serverMinimum = null, bool required = false)
        {
            // Entering Checking clears the previous pointer and error, so a stale offer is not
            // shown while this check runs.
            Set(UpdateState.Checking, UpdateKind.None, null, null);
            if (!Settings.Enabled) { Set(UpdateState.Idle, UpdateKind.None, null, Settings.Reason); return; }
            // The server only forces an update when it names a valid build id and this build
            // compares lower. A missing or malformed minimum forces nothing.
            bool serverNeeds = BuildInfo.IsBuildId(serverMinimum) && BuildInfo.Compare(Own.Build, serverMinimum) < 0;
            string baseUrl = Settings.BaseFor(serverUrl);
            lock (sync) currentBase = baseUrl;
            // Every early exit goes through Unavailable. When the server or caller needs an
            // update, the player sees Unavailable with kind Required; otherwise the player sees
            // UpToDate.
            if (baseUrl == null) { Unavailable(serverNeeds || required, null, "no update location (neither the server nor this build names one)"); return; }
            try
            {
                // WebRequestHttp returns null for 404 or 403, which is read as nothing published
                // here.
                byte[] pointerBytes = http.Get(baseUrl + "/" + LatestPointer.Key(Own.Platform), PointerMaxBytes);
                if (pointerBytes == null) { Unavailable(serverNeeds || required, null, "no update published at " + baseUrl); return; }
                string pointerText; byte[] signature;
                // The text is split from its signature and verified against the trusted keys
                // before anything in it is parsed.
                if (!SignedText.Split(Encoding.UTF8.GetString(pointerBytes), out pointerText, out signature)
                    || !SignedText.Verify(pointerText, signature, trustedKeys))
                { log("Updates: the latest pointer at " + baseUrl + " does not verify; ignoring it"); Unavailable(serverNeeds || required, null, "the latest pointer's signature does not verify"); return; }
                LatestPointer pointer = LatestPointer.Parse(pointerText);
                UpdateKind offered = pointer.OfferFor(Own);
                // A required update also fails when the pointer's build is still below the
                // server's minimum. Otherwise any offer becomes Required, even if OfferFor judged
                // it optional.
                if (serverNeeds || required)
                {
                    // The server needs a newer build: when this location has none, there is
                    // nothing to install.
                    if (offered == UpdateKind.None || (serverNeeds && BuildInfo.Compare(pointer.Build, serverMinimum) < 0))
                    { Unavailable(true, pointer, "this server needs " + (serverNeeds ? "build " + BuildInfo.Describe(serverMinimum) : pointer.Name) + " or later, and its update location has none newer than this one"); return; }
                    offered = UpdateKind.Required;
                }
                log("Updates: this is build " + Own.Build + ", the latest at " + baseUrl + " is " + pointer.Build + (offered == UpdateKind.None ? "" : " (" + offered + ")"));
                // An offer of None means up to date. Anything else is Available with the pointer
                // kept for Prepare.
                Set(offered == UpdateKind.None ? UpdateState.UpToDate : UpdateState.Available, offered, pointer, null);
            }
            catch (Exception e) { log("Updates: the check failed: " + e.GetType().Name + ": " + e.Message); Unavailable(serverNeeds || required, null, e.Message); }
        }

        /// <summary>No way to take the build now: what the player is shown. Kept as a state, never as an exception.</summary>
        private void Unavailable(bool needed, LatestPointer pointer, string why)
        {
            // needed true gives Unavailable with kind Required. needed false gives UpToDate with
            // kind None and keeps the reason, so a failed optional check does not block the
            // player.
            Set(needed ? UpdateState.Unavailable : UpdateState.UpToDate, needed ? UpdateKind.Required : UpdateKind.None, pointer, why);
        }

        /// <summary>Why an update cannot be installed here, or <c>null</c> when the update folder can be written.</summary>
        public string CannotInstallHere()
        {
            if (Install == null) return "Caller's Bane does not recognise the folder it was installed in.";
            if (Install.Translocated) return "macOS runs Caller's Bane from a temporary copy. Move it to your Applications folder (or any folder) with the Finder, then start it again.";
            // Proves writability by creating the folder and writing and deleting a probe file.
            // Only IO and access errors become a message; any other exception reaches the caller.
            try
            {
                Directory.CreateDirectory(Install.UpdateFolder);
                string probe = Path.Combine(Install.UpdateFolder, "probe.tmp");
                File.WriteAllText(probe, "probe"); File.Delete(probe);
                return null;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return "Caller's Bane cannot write next to its install (" + Path.GetDirectoryName(Install.UpdateFolder) + ").";
            }
        }

        /// <summary>
        /// Download what <see cref="Check"/> found and stage it next to the install; or say "no
        /// room here" without downloading a byte. Background thread.
        /// </summary>
        public void Prepare(CancellationToken cancel)
        {
            // The pointer comes from the status Check left behind. Calling Prepare before a
            // successful Check fails here.
            LatestPointer pointer = Status.Latest;
            if (pointer == null) { Set(UpdateState.Failed, kind, null, "no update on offer"); return; }
            try
            {
                string why = CannotInstallHere();
                // Two recorded failures of the same build stop further attempts. Those records
                // come from AfterStart and from bad-data errors below.
                if (why == null && Store.Failures(pointer.Build) >= 2)
                    why = "Installing " + pointer.Name + " failed twice.";
                if (why != null) { Set(UpdateState.Failed, kind, pointer, why); return; }
                // Fetch checks the manifest's size and SHA-256 against the signed pointer, so the
                // manifest is as trusted as the pointer. The platform and build inside it are then
                // checked too.
                next = BuildManifest.Parse(Fetch(pointer.ManifestKey, pointer.ManifestSize, pointer.ManifestSha256));
                if (next.Platform != Own.Platform || next.Build != pointer.Build)
                    throw new InvalidDataException("the manifest is not build " + pointer.Build + " for " + Own.Platform);
                // This build's own manifest may be null. The log below then notes that the planner
                // reuses files by size alone.
                own = FetchOwnManifest();

                UpdatePlan plan = UpdatePlanner.Plan(next, own, Install.Root, cache);
                // Free space is checked before any download, so a full disk costs no traffic.
                string noRoom = SpaceProblem(plan);
                if (noRoom != null) { Set(UpdateState.Failed, kind, pointer, noRoom); return; }

                log("Updates: build " + pointer.Build + ": " + plan.Downloads.Count + " chunks to download (" + (plan.DownloadBytes >> 10) + " KB), " + plan.Files.Count + " files to write"
                    + (own == null ? " (no manifest of this build: reusing files by size)" : ""));
                // The staging folder is emptied first, so no file from an earlier attempt mixes
                // into this build.
                TryDelete(Install.NewDir);
                Directory.CreateDirectory(Install.NewDir);

                ChunkDownloader downloader = new ChunkDownloader(http, system, cache, Base, 4, 4);
                // Each phase resets done and sets its own total, so progress starts again at zero
                // when installing begins.
                Begin(UpdateState.Downloading, plan.DownloadBytes);
                downloader.Download(plan.Downloads, Add, cancel);
                Begin(UpdateState.Installing, plan.BuildBytes);
                new BuildAssembler(cache, downloader, system).Assemble(plan, Install.NewDir, Add, cancel);
                // Ready is set only after assembly finishes. It is what allows SwapRequestFor and
                // StartSwap.
                Set(UpdateState.Ready, kind, pointer, null);
                log("Updates: build " + pointer.Build + " staged in " + Install.NewDir);
            }
            catch (OperationCanceledException) { TryDelete(Install.NewDir); Set(UpdateState.Cancelled, kind, pointer, null); }
            catch (Exception e)
            {
                // Only what repeating cannot change counts: the build's own bytes are bad, so the
                // next attempt will be bad too. Anything else, a dropped connection above all,
                // says nothing about the build and is not written down.
                if (e is InvalidDataException || e is FormatException) Store.Failed(pointer.Build);
                // The half-built staging folder is removed on every failure.
                TryDelete(Install.NewDir);
                log("Updates: preparing build " + pointer.Build + " failed: " + e.GetType().Name + ": " + e.Message);
                Set(UpdateState.Failed, kind, pointer, e.Message);
            }
        }

        /// <summary>Everything <see cref="StartSwap"/> writes and runs, without writing or running it.</summary>
        public SwapRequest SwapRequestFor(bool launch)
        {
            UpdateStatus status = Status;
            // Swapping is only allowed once Prepare has reached Ready.
            if (status.State != UpdateState.Ready) throw new InvalidOperationException("no update is staged");
            List<string> roots = new List<string>();
            // Collects the distinct top-level entries of the new build, leaving out
            // CallersBane_Update. These are the entries the swap moves out of and into the
            // install. The Contains check is case-sensitive.
            foreach (ManifestFile f in next.Files)
            { string top = f.TopLevel; if (!roots.Contains(top) && !string.Equals(top, "CallersBane_Update", StringComparison.OrdinalIgnoreCase)) roots.Add(top); }
            return new SwapRequest(
                Install, status.Latest.Build, roots,
                Settings.RelaunchArguments, StateDir, system.ProcessId, launch, Settings.BackgroundRelaunch,
                30, 60);
        }

        /// <summary>Persist the request (at once, so even a swap that cannot spawn leaves a result to find) and hand over to it.</summary>
        public void StartSwap()
        {
            // The request is written before the start mark, and both come before the process is
            // started. If Start throws, the next AfterStart still finds the mark and counts the
            // failure.
            SwapRequest request = SwapRequestFor(true);
            request.Write();
            Store.SwapStarted(request.Build);
            request.Start(system);
            log("Updates: swap started" + (Install.Mac ? " (" + request.ScriptFile + ")" : ""));
        }

        private string SpaceProblem(UpdatePlan plan)
        {
            string buildVolume = system.VolumeOf(Install.UpdateFolder);
            string downloadVolume = system.VolumeOf(cache.Dir);
            // If either volume is unknown, both are assumed to share one disk. The downloads then
            // count against the install's volume too.
            bool shared = buildVolume == null || downloadVolume == null || string.Equals(buildVolume, downloadVolume, StringComparison.OrdinalIgnoreCase);
            long freeBuild = system.FreeBytes(Install.UpdateFolder);
            // Example: BuildBytes of 500 MB and DownloadRawBytes of 300 MB on one disk need 500 +
            // 200 spare + 300 = 1000 MB. A negative free value means the size is unknown, and the
            // check is skipped.
            long neededBuild = plan.BuildBytes + SpareBytes + (shared ? plan.DownloadRawBytes : 0);
            if (freeBuild >= 0 && freeBuild < neededBuild)
                return "The update needs " + (neededBuild >> 20) + " MB free next to the game; there are " + (freeBuild >> 20) + " MB.";
            // The download volume gets its own check only when it is known to differ. The -1 skips
            // the check otherwise.
            long freeDownload = shared ? -1 : system.FreeBytes(cache.Dir);
            long neededDownload = plan.DownloadRawBytes + SpareBytes;
            if (freeDownload >= 0 && freeDownload < neededDownload)
                return "The update needs " + (neededDownload >> 20) + " MB free for its downloads (" + cache.Dir + "); there are " + (freeDownload >> 20) + " MB.";
            return null;
        }

        /// <summary>A small file, checked against the size and hash the pointer names before it is believed.</summary>
        private string Fetch(string key, long size, string sha256)
        {
            // A missing file becomes an IOException, which Prepare does not record as a failure of
            // the build.
            byte[] bytes = http.Get(Base + "/" + key, ManifestMaxBytes);
            if (bytes == null) throw new IOException("the update has no " + key);
            // A size or hash mismatch throws InvalidDataException, which Prepare does record,
            // since fetching again gives the same bytes.
            using (SHA256 sha = SHA256.Create())
                if (bytes.Length != size || UpdateText.Hex(sha.ComputeHash(bytes)) != sha256)
                    throw new InvalidDataException(key + " is not the one the latest pointer names");
            return Encoding.UTF8.GetString(bytes);
        }

        private string Base
        {
            get { lock (sync) return currentBase; }
        }

        private BuildManifest FetchOwnManifest()
        {
            List<string> bases = new List<string>();
            // The location Check used is tried first, then the settings' default, with duplicates
            // dropped.
            foreach (string candidate in new[] { Base, Settings.BaseUrl })
                if (candidate != null && !bases.Contains(candidate)) bases.Add(candidate);
            foreach (string candidate in bases)
            {
                try
                {
                    byte[] bytes = http.Get(candidate + "/" + BuildManifest.Key(Own.Build, Own.Platform), ManifestMaxBytes);
                    BuildManifest manifest = bytes == null ? null : BuildManifest.Parse(Encoding.UTF8.GetString(bytes));
                    // A manifest naming another build or platform is passed over, and the next
                    // location is tried.
                    if (manifest != null && manifest.Build == Own.Build && manifest.Platform == Own.Platform) return manifest;
                }
                catch (Exception e) when (e is IOException || e is FormatException)
                { log("Updates: no manifest of this build at " + candidate + " (" + e.Message + ")"); }
            }
            return null;
        }

        private void Set(UpdateState newState, UpdateKind newKind, LatestPointer pointer, string why)
        {
            lock (sync)
            {
                state = newState; kind = newKind; latest = pointer; error = why;
                // Every state change through Set also clears progress.
                done = total = 0;
            }
        }

        private void Begin(UpdateState newState, long bytes)
        {
            lock (sync) { state = newState; done = 0; total = bytes; }
        }

        private void Add(long bytes) { lock (sync) done += bytes; }

        private void TryDelete(string dir)
        {
            // The delete is recursive. Failures are logged and swallowed, so cleanup never aborts
            // the step that called it.
            try { if (Directory.Exists(dir)) Directory.Delete(dir, true); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            { log("Updates: could not delete " + dir + ": " + e.Message); }
        }
    }

    /// <summary>
    /// The real network: plain GETs without following redirects, with longer timeouts than the
    /// defaults. Only used on the background thread.
    /// </summary>
    public sealed class WebRequestHttp : IUpdateHttp
    {
        public WebRequestHttp()
        {
            // .NET 4.x caps simultaneous connections per host at 2 unless this is raised, which
            // would silently serialise the chunk downloader no matter how many it is given.
            if (ServicePointManager.DefaultConnectionLimit < 8) ServicePointManager.DefaultConnectionLimit = 8;
        }

        public byte[] Get(string url, int maxBytes)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            // Both timeouts are in milliseconds: 15 s to get a response, and 30 s for each read.
            request.Timeout = 15000;
            request.ReadWriteTimeout = 30000;
            // With redirects off, a 3xx response comes back as a response and is rejected by the
            // status check below.
            request.AllowAutoRedirect = false;
            request.Headers[HttpRequestHeader.CacheControl] = "no-cache";
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (MemoryStream buffer = new MemoryStream())
                {
                    if (response.StatusCode < HttpStatusCode.OK || response.StatusCode > (HttpStatusCode)299)
                        throw new IOException("GET " + url + ": " + (int)response.StatusCode + " " + response.StatusDescription);
                    // A declared length over the cap fails before reading. An unknown length (-1)
                    // passes here, and the loop enforces the cap while reading.
                    if (response.ContentLength > maxBytes)
                        throw new IOException(url + " is bigger than " + maxBytes + " bytes");
                    byte[] block = new byte[81920];
                    int read;
                    while ((read = stream.Read(block, 0, block.Length)) > 0)
                    {
                        // The cap is checked before each block is kept, so the buffer never grows
                        // past maxBytes.
                        if (buffer.Length + read > maxBytes) throw new IOException(url + " is bigger than " + maxBytes + " bytes");
                        buffer.Write(block, 0, read);
                    }
                    return buffer.ToArray();
                }
            }
            catch (WebException e)
            {
                // HttpWebRequest reports HTTP error statuses as WebException. 404 and 403 become
                // null, meaning not published, and everything else becomes IOException, so callers
                // can tell absence from failure.
                using (HttpWebResponse response = e.Response as HttpWebResponse)
                {
                    if (response != null && (response.StatusCode == HttpStatusCode.NotFound || response.StatusCode == HttpStatusCode.Forbidden)) return null;
                    throw new IOException("GET " + url + ": " + (response != null ? (int)response.StatusCode + " " + response.StatusDescription : e.Status + ": " + e.Message), e);
                }
            }
        }
    }
}
