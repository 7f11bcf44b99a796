/*
 * Runs the client's self-updater end to end against a folder served over HTTP on loopback. Publish
 * writes two build manifests, their chunks named by hash and an RSA-signed pointer to the newer
 * build. Installed puts the older build on disk and builds an Updater that trusts the test's
 * public key. The tests then drive Check, Prepare and StartSwap, and read the server's request log
 * to see which chunks crossed the network. RecordingSystem notes the swap script's launch instead
 * of running it. Each test gets a fresh temp folder and server from the constructor; Dispose puts
 * back the engine paths and platform the start-up test overrides, then deletes the folder.
 */
extern alias client;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using client::CallersBane.Client.Expansion.Updates;
using UnityEngine;
using Xunit;
using App = client::App;
using Login = client::Login;
using RememberMeTests = CallersBane.Tests.Client.RememberMe.RememberMeTests;

namespace CallersBane.Tests.Client.Updates
{
    /// <summary>
    /// The self-update against an update folder served over HTTP on loopback. The pointer is signed with a key pair of
    /// the test's own, handed to the Updater as the code lets it be; the client's own start trusts the shipped key alone.
    /// </summary>
    [Collection("Engine")]
    public class UpdatesTests : IDisposable
    {
        /// <summary>
        /// Own is the installed build and Next the published one. Platform goes into both
        /// manifests, the pointer key and the BuildInfo that Installed parses, so all of them name
        /// the same platform.
        /// </summary>
        private const string Own = "202601010000", Next = "202602010000", Platform = "macos";

        /// <summary>
        /// A per-instance temp folder holding the served site, the install, the updater's state and
        /// the player folders, so Dispose can delete everything at once.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "cb-updates-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The test's signing key. Only its public half is trusted by the Updater from Installed;
        /// the client started in the third test does not know it.
        /// </summary>
        private readonly RSA key = RSA.Create(2048);
        private readonly FolderServer server;
        /// <summary>
        /// Captured at construction so Dispose can restore the values the start-up test overwrites.
        /// </summary>
        private readonly string streaming = Application.streamingAssetsPath, persistent = Application.persistentDataPath, resources = Resources.Root;
        private readonly RuntimePlatform platform = Application.platform;

        // The chunks: the old build's level is A+B, the new one's A+C; same.txt does not change, the game is new.
        private static readonly byte[] A = Text("alpha ", 500), B = Text("bravo ", 500), C = Text("charlie ", 400), S = Text("same", 1);
        /// <summary>
        /// Random bytes, so the new game binary shares no chunk with anything installed and has to
        /// be downloaded.
        /// </summary>
        private static readonly byte[] D = RandomNumberGenerator.GetBytes(1000);

        public UpdatesTests()
        {
            EngineLoop.Reset();
            // The chunks folder must exist before File writes chunk bytes into it by hash.
            Directory.CreateDirectory(Path.Combine(dir, "site", "chunks"));
            server = new FolderServer(Path.Combine(dir, "site"));
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            // Closing the listener makes the serving thread's GetContext throw, which ends its
            // loop before the folder it reads is deleted.
            server.Dispose();
            Application.streamingAssetsPath = streaming;
            Application.persistentDataPath = persistent;
            Application.platform = platform;
            Resources.Root = resources;
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// For example, A is "alpha " six characters times 500, or 3000 bytes, and S is the four
        /// bytes of "same".
        /// </summary>
        private static byte[] Text(string s, int times) => Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat(s, times)));

        /// <summary>
        /// Lowercase hex SHA-256. The same string names a chunk's file under chunks/ and appears in
        /// the manifest records, so the two must agree.
        /// </summary>
        private static string Sha(byte[] bytes) => Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();

        /// <summary>A file record and its chunks; each chunk is published gzipped where zip says, else as it is.</summary>
        private string File(string path, string mode, bool zip, params byte[][] chunks)
        {
            // The file's content is its chunks in order. For level A+B that is 6000 bytes, and its
            // size and hash go on the file line.
            var whole = chunks.SelectMany(c => c).ToArray();
            // A record is one "file <mode> <size> <hash> <path>" line, followed by one "chunk
            // <hash> <raw length> <stored length>" line per chunk.
            var record = new StringBuilder("file " + mode + " " + whole.Length + " " + Sha(whole) + " " + path + "\n");
            foreach (var chunk in chunks)
            {
                var stored = chunk;
                // A gzipped chunk keeps the name and hash of its raw bytes; only the stored length
                // shows the packing.
                if (zip)
                {
                    using var packed = new MemoryStream();
                    // The GZipStream is disposed in its own using, so its trailer is flushed into
                    // packed before ToArray reads it.
                    using (var gzip = new GZipStream(packed, CompressionLevel.Optimal)) gzip.Write(chunk);
                    stored = packed.ToArray();
                }
                // Identical chunks land in the same file. A, which both builds' level shares, is
                // therefore stored once.
                System.IO.File.WriteAllBytes(Path.Combine(server.Dir, "chunks", Sha(chunk)), stored);
                record.Append("chunk " + Sha(chunk) + " " + chunk.Length + " " + stored.Length + "\n");
            }
            return record.ToString();
        }

        /// <summary>
        /// Each record already ends in a newline, so the records are concatenated directly after
        /// the header lines.
        /// </summary>
        private static string Manifest(string build, params string[] files) =>
            "callersbane-manifest 1\nplatform " + Platform + "\nbuild " + build + "\n" + string.Concat(files);

        /// <summary>Publishes both builds' manifests and the signed pointer to the next; gives the published pointer's text.</summary>
        private string Publish(RSA signer, Func<string, string> tamper = null)
        {
            // Both manifests are written under BuildManifest.Key. The old one describes level as
            // A+B and same.txt as S, which is exactly what Installed puts on disk.
            System.IO.File.WriteAllText(Path.Combine(server.Dir, BuildManifest.Key(Own, Platform)), Manifest(Own,
                File("Contents/Resources/Data/level", "0644", true, A, B), File("Contents/Resources/Data/same.txt", "0644", false, S)));
            // The new manifest is kept as bytes because the pointer carries its length and hash.
            var next = Encoding.UTF8.GetBytes(Manifest(Next, File("Contents/Resources/Data/level", "0644", true, A, C),
                File("Contents/Resources/Data/same.txt", "0644", false, S), File("Contents/MacOS/Game", "0755", false, D)));
            System.IO.File.WriteAllBytes(Path.Combine(server.Dir, BuildManifest.Key(Next, Platform)), next);
            // FormatBody gives the exact pointer text that gets signed. The text names the
            // platform, build, manifest key, manifest length and hash, and a URL on this same
            // server.
            string body = new LatestPointer(Platform, Next, "none", BuildManifest.Key(Next, Platform), next.Length, Sha(next),
                server.Url + "/game.zip", "2026-02-01T00:00:00Z").FormatBody();
            // The signature covers the body's UTF-8 bytes, using SHA-256 with PKCS#1 v1.5 padding;
            // SignedText.Append attaches it to the body.
            string signed = SignedText.Append(body, signer.SignData(Encoding.UTF8.GetBytes(body), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            // tamper changes only the file that is served. The method still returns the untampered
            // signed text.
            System.IO.File.WriteAllText(Path.Combine(server.Dir, LatestPointer.Key(Platform)), tamper == null ? signed : tamper(signed));
            return signed;
        }

        /// <summary>The old build installed as a mac bundle, and its updater as the client makes it, trusting the test's key.</summary>
        private Updater Installed(RecordingSystem system, params string[] args)
        {
            // The data folder follows a mac bundle's Game.app/Contents/Resources/Data layout,
            // which matches the Contents/ paths in the manifests.
            string data = Path.Combine(dir, "install", "Game.app", "Contents", "Resources", "Data");
            Directory.CreateDirectory(data);
            // The old build's files on disk match its manifest, so A and S can be taken from the
            // install rather than downloaded.
            System.IO.File.WriteAllBytes(Path.Combine(data, "level"), A.Concat(B).ToArray());
            System.IO.File.WriteAllBytes(Path.Combine(data, "same.txt"), S);
            var own = BuildInfo.Parse("build " + Own + "\nplatform " + Platform + "\n");
            // The trust list holds only the XML form of the test key's public half;
            // ToXmlString(false) leaves out the private parameters. The updater's state, including
            // swap.sh, goes under dir/state.
            return new Updater(UpdateSettings.From(own, false, false, true, args), own, InstallLocation.FromDataPath(data, true),
                Path.Combine(dir, "state"), new WebRequestHttp(), system, new[] { key.ToXmlString(false) }, null);
        }

        /// <summary>
        /// This test follows one full update. Check finds the signed pointer to Next, Prepare
        /// stages the new tree from local and downloaded chunks, and StartSwap writes the swap
        /// script and launches it.
        /// </summary>
        [Fact]
        public void AnUpdateIsCheckedDownloadedReusingInstalledChunksAssembledAndHandedToTheSwapScript()
        {
            Publish(key);
            var system = new RecordingSystem();
            var updater = Installed(system, "game", "-update-url", server.Url);
            // With a fresh state folder, AfterStart gives null.
            Assert.Null(updater.AfterStart());

            updater.Check();
            Assert.Equal(UpdateState.Available, updater.Status.State);
            Assert.Equal(UpdateKind.Optional, updater.Status.Kind);
            Assert.Equal(Next, updater.Status.Latest.Build);

            // Prepare runs to completion before returning; CancellationToken.None means it cannot
            // be stopped partway.
            updater.Prepare(CancellationToken.None);
            Assert.Equal(UpdateState.Ready, updater.Status.State);
            string staged = updater.Install.NewDir;
            // The new level is A, taken from the installed level, followed by C, which was
            // downloaded.
            Assert.Equal(A.Concat(C), System.IO.File.ReadAllBytes(Path.Combine(staged, "Contents", "Resources", "Data", "level")));
            Assert.Equal(S, System.IO.File.ReadAllBytes(Path.Combine(staged, "Contents", "Resources", "Data", "same.txt")));
            Assert.Equal(D, System.IO.File.ReadAllBytes(Path.Combine(staged, "Contents", "MacOS", "Game")));
            // A comes from the installed level and same.txt is copied whole: only C and D cross the network.
            Assert.Equal(new[] { Sha(C), Sha(D) }.OrderBy(s => s), server.Asked.Where(k => k.StartsWith("chunks/")).Select(k => k.Substring(7)).OrderBy(s => s));

            updater.StartSwap();
            string script = Path.Combine(dir, "state", "swap.sh");
            Assert.StartsWith("#!/bin/sh\n", System.IO.File.ReadAllText(script));
            // The relaunch file holds the arguments after the program name, one per line. From
            // "game", "-update-url" and the URL, only the last two are written.
            Assert.Equal("-update-url\n" + server.Url + "\n", System.IO.File.ReadAllText(Path.Combine(dir, "state", "relaunch-args.txt")));
            // Exactly one process start was recorded: /bin/sh running the quoted script path, with
            // the target build and the app root passed in the environment.
            var (program, arguments, environment) = Assert.Single(system.Started);
            Assert.Equal("/bin/sh", program);
            Assert.Equal("\"" + script + "\"", arguments);
            Assert.Equal(Next, environment["CB_SWAP_BUILD"]);
            Assert.Equal(updater.Install.Root, environment["CB_SWAP_APP"]);
        }

        /// <summary>
        /// This test covers refusals: a tampered pointer, a chunk that does not match its hash, and
        /// the -no-update and -offline switches.
        /// </summary>
        [Fact]
        public void ABadSignatureABadChunkAndTheSwitchesThatTurnUpdatingOffAreRefused()
        {
            // A pointer changed after it was signed.
            Publish(key, signed => signed.Replace("published 2026-02-01", "published 2026-03-01"));
            // A pointer that fails verification leaves the state at UpToDate with the signature
            // error, so no update is offered.
            var updater = Installed(new RecordingSystem(), "game", "-update-url", server.Url);
            updater.Check();
            Assert.Equal(UpdateState.UpToDate, updater.Status.State);
            Assert.Equal("the latest pointer's signature does not verify", updater.Status.Error);

            // A chunk whose bytes are not the ones its hash names: nothing is staged and the build counts a failure.
            Publish(key);
            // The replacement has the same length as D, so only the hash check can notice it.
            System.IO.File.WriteAllBytes(Path.Combine(server.Dir, "chunks", Sha(D)), RandomNumberGenerator.GetBytes(D.Length));
            updater.Check();
            updater.Prepare(CancellationToken.None);
            // A failed Prepare removes the staging folder and adds one to the failure count the
            // Store keeps for Next.
            Assert.Equal(UpdateState.Failed, updater.Status.State);
            Assert.Contains("does not match its hash", updater.Status.Error);
            Assert.False(Directory.Exists(updater.Install.NewDir));
            Assert.Equal(1, updater.Store.Failures(Next));

            // -no-update and -offline: nothing is asked of the network.
            int asked = server.Asked.Count;
            // Each switch leaves the status Idle and puts the switch's own text in Error.
            foreach (var off in new[] { "-no-update", "-offline" })
            {
                updater = Installed(new RecordingSystem(), "game", off, "-update-url", server.Url);
                updater.Check();
                Assert.Equal(UpdateState.Idle, updater.Status.State);
                Assert.Equal(off, updater.Status.Error);
            }
            // The request log did not grow, so neither switch reached the server.
            Assert.Equal(asked, server.Asked.Count);
        }

        /// <summary>
        /// This test starts the real client against the same server. Its updater trusts only the
        /// shipped key, so the test-signed pointer is refused without any popup.
        /// </summary>
        [Fact]
        public void TheClientChecksAtStartAndTrustsOnlyTheShippedKey()
        {
            Publish(key);
            Directory.CreateDirectory(Path.Combine(dir, "Game_Data", "StreamingAssets"));
            // The updates line in build_info.txt points the client at the test server; build and
            // platform match the published manifests.
            System.IO.File.WriteAllText(Path.Combine(dir, "Game_Data", "build_info.txt"), "build " + Own + "\nplatform " + Platform + "\nupdates " + server.Url + "\n");
            Application.streamingAssetsPath = Path.Combine(dir, "Game_Data", "StreamingAssets");
            Application.persistentDataPath = Path.Combine(dir, "player");
            Application.platform = RuntimePlatform.WindowsPlayer;
            Resources.Root = dir;

            // Creating the login scene starts the client's update check; the wait runs engine
            // frames until it settles at UpToDate.
            EngineLoop.Create<Login>("_Login");
            Assert.True(RememberMeTests.Run(() => App.Updates.Updater?.Status.State == UpdateState.UpToDate));
            Assert.Equal("the latest pointer's signature does not verify", App.Updates.Updater.Status.Error);
            // The pointer key in the request log shows that the check reached the server before
            // the signature refused it.
            Assert.Contains(LatestPointer.Key(Platform), server.Asked);
            Assert.Null(App.Popups.Text);
        }

        /// <summary>The process services, with the swap's start noted instead of run.</summary>
        private sealed class RecordingSystem : IUpdateSystem
        {
            /// <summary>
            /// One entry per StartDetached call: program, arguments and environment, in call order.
            /// </summary>
            public readonly List<(string, string, IDictionary<string, string>)> Started = new List<(string, string, IDictionary<string, string>)>();
            public int ProcessId => 4242;
            public long ProcessStartTicks => 1;
            public void StartDetached(string fileName, string arguments, IDictionary<string, string> environment) => Started.Add((fileName, arguments, environment));
            /// <summary>
            /// SetMode and Sleep do nothing here, so no file modes are changed and waits return at
            /// once.
            /// </summary>
            public void SetMode(string path, int mode) { }
            public long FreeBytes(string path) => -1;
            public string VolumeOf(string path) => null;
            public void Sleep(int milliseconds, CancellationToken cancel) { }
        }

        /// <summary>A folder served over HTTP on loopback under /updates; it notes the keys asked for.</summary>
        private sealed class FolderServer : IDisposable
        {
            private readonly HttpListener http = new HttpListener();
            public readonly string Dir;
            public readonly string Url;
            public readonly ConcurrentQueue<string> Asked = new ConcurrentQueue<string>();

            public FolderServer(string dir)
            {
                Dir = dir;
                // A free port is found by binding a TcpListener to port 0 and releasing it;
                // HttpListener then takes that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = "http://127.0.0.1:" + port + "/updates";
                // The prefix is the site root, while Url adds /updates, the part Serve strips from
                // each path.
                http.Prefixes.Add("http://127.0.0.1:" + port + "/");
                http.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Handles one request at a time on a background thread until the listener is closed.
            /// </summary>
            private void Serve()
            {
                try
                {
                    for (;;)
                    {
                        var context = http.GetContext();
                        // For example, /updates/chunks/<hash> becomes the key chunks/<hash>, which
                        // the first test filters on.
                        string key = context.Request.Url.AbsolutePath.Substring("/updates/".Length);
                        // Every request is logged before the file lookup, including those that end
                        // in 404.
                        Asked.Enqueue(key);
                        string file = Path.Combine(Dir, key);
                        if (System.IO.File.Exists(file)) context.Response.OutputStream.Write(System.IO.File.ReadAllBytes(file));
                        else context.Response.StatusCode = 404;
                        context.Response.Close();
                    }
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) { }
            }

            /// <summary>
            /// Closing the listener is what stops Serve: its pending GetContext throws one of the
            /// exceptions Serve catches.
            /// </summary>
            public void Dispose() => http.Close();
        }
    }
}
