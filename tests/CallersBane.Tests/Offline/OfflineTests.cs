/*
 * Tests the offline server that runs inside this process, driving it end to end from the client's
 * login scene. The first test presses "Local (offline)" twice. The first press has no seed and
 * fails; the second has a seed exported by the tools run and reaches the lobby. It then makes a
 * second account, drives the admin toolbox against it and checks each change through a GameClient
 * on the server's port. Finally it stops the server and checks that it will not start again in
 * this process. The second test checks the refusals when no server runs, and that the seed is
 * copied into a store only once.
 */
extern alias client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using CallersBane.Offline;
using CallersBane.Tests.Server;
using UnityEngine;
using Xunit;
using App = client::App;
using Login = client::Login;
using OfflineCaller = client::CallersBane.Client.Expansion.OfflinePlay.OfflineCaller;
using SceneLoader = client::SceneLoader;

namespace CallersBane.Tests.Offline
{
    /// <summary>
    /// The offline server runs in this process, as in the client; its host starts once per process, so these
    /// tests run alone, after the others, and one of them starts it.
    /// </summary>
    [CollectionDefinition("Offline", DisableParallelization = true)]
    public class OfflineCollection { }

    /// <summary>The offline server (005) that the client's "Local (offline)" starts, its account and admin toolbox.</summary>
    [Collection("Offline")]
    public class OfflineTests : IDisposable
    {
        /// <summary>
        /// A fresh folder under the system temp path for each test instance, so one run's files
        /// never meet another's.
        /// </summary>
        private readonly string work = Path.Combine(Path.GetTempPath(), "cb-offline-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The two Application paths as they were before the test; the first test points them into
        /// work and Dispose puts them back.
        /// </summary>
        private readonly string streaming = Application.streamingAssetsPath, persistent = Application.persistentDataPath;

        public OfflineTests()
        {
            Directory.CreateDirectory(work);
            // EngineLoop is reset here and again in Dispose, so each test begins and ends with a
            // fresh loop whatever the other test left.
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            // Stop runs again here even after the test's own Stop, and also when the server never
            // started, so it has to accept a server that is not running.
            OfflineServer.Stop();
            EngineLoop.Reset();
            Application.streamingAssetsPath = streaming;
            Application.persistentDataPath = persistent;
            // An IOException while deleting is swallowed, so a leftover folder in the temp path
            // does not fail the test.
            try { Directory.Delete(work, true); } catch (IOException) { }
        }

        /// <summary>
        /// (int)(seconds * 100) is passed as the count and 10 as the step, so the default 60 s
        /// becomes 6000 and 5 s becomes 500; the result is false if done never holds.
        /// </summary>
        private static bool Run(Func<bool> done, float seconds = 60f) => CallersBane.Tests.Client.Frames.Until(done, (int)(seconds * 100), 10);

        /// <summary>
        /// A request whose reply carries the same msg name as the request; that reply is what is
        /// returned.
        /// </summary>
        private static JsonObject Ask(GameClient client, string msg, object fields = null)
        {
            client.Send(msg, fields);
            return client.WaitFor(msg);
        }

        [Fact]
        public void LocalOfflineStartsTheServerSignsInAndTheToolboxActsUntilStop()
        {
            // The seed as tools/client-offline.sh makes it, in the streaming assets' offline/ folder.
            string seed = Path.Combine(work, "StreamingAssets", "offline"), data = Path.Combine(work, "player", "offline");
            // The tools run exports the seed from the server's seed dump into the streaming
            // assets' offline folder, and exit code 0 is required before anything else.
            Assert.Equal(0, ToolsTests.Run(work, "-Ddb.dump=" + ServerProcess.SeedDir(), "-Dexport.seed=" + seed).code);
            File.Copy(Path.Combine(ServerProcess.SeedDir(), "database.sql"), Path.Combine(seed, "database.sql"));
            // The player's data lands under work/player, so the server's log and store go to data,
            // where the checks below look for them.
            Application.persistentDataPath = Path.Combine(work, "player");

            // Without a seed the start ends as Failed and the sign-in screen says why.
            Application.streamingAssetsPath = Path.Combine(work, "none");
            EngineLoop.Create<Login>("_Login");
            // One frame runs before the click, so the login scene created above has been through
            // the loop.
            EngineLoop.Frame();
            EngineLoop.Click(Login.LocalOffline);
            // The popup appearing marks the end of the start attempt; only then are the status and
            // error read.
            Assert.True(Run(() => App.Popups.Text != null));
            Assert.Equal(OfflineServer.State.Failed, OfflineServer.Status);
            Assert.Contains("The offline store seed is missing", OfflineServer.Error);
            Assert.Contains("tools/client-offline.sh", App.Popups.Text);
            // The popup is dismissed and a frame run, so the next click reaches the login screen
            // again.
            EngineLoop.Click("Ok");
            EngineLoop.Frame();

            Application.streamingAssetsPath = Path.Combine(work, "StreamingAssets");
            EngineLoop.Click(Login.LocalOffline);
            var states = new List<OfflineServer.State>();
            Assert.True(Run(() =>
            {
                // The status is added only when it differs from the last one recorded, so repeated
                // polls collapse and the list holds each distinct state in turn.
                if (states.Count == 0 || states[^1] != OfflineServer.Status) states.Add(OfflineServer.Status);
                return SceneLoader.getScene() == "_Lobby" && App.MyProfile.ProfileInfo != null;
            }), App.Popups.Text ?? OfflineServer.Error);
            // Failed is still the first attempt's state when polling begins, which shows that a
            // start after a failure is allowed.
            Assert.Equal(new[] { OfflineServer.State.Failed, OfflineServer.State.Starting, OfflineServer.State.Running }, states);
            Assert.Equal(OfflineCaller.Name, App.MyProfile.ProfileInfo.name);
            // The server has a port and keeps its log and its store snapshot under the player's
            // data folder, not in the streaming assets.
            Assert.True(OfflineServer.Port > 0);
            Assert.Equal(Path.Combine(data, "server.log"), OfflineServer.LogFile);
            Assert.True(File.Exists(OfflineServer.LogFile));
            Assert.True(File.Exists(Path.Combine(data, "db", OfflineServer.SeedSnapshot)));

            // A second account: Ensure makes it, and a second Ensure sets its password anew.
            OfflineAccount.Ensure("Tester", ServerProcess.Hash("first"));
            OfflineAccount.Ensure("Tester", ServerProcess.Hash("second"));
            using var tester = new GameClient(OfflineServer.Port);
            // Signing in with the second password shows that the second Ensure replaced the first
            // hash.
            tester.SignIn("Tester", "second");
            // Gold and library size before the toolbox acts; the checks below compare against
            // these.
            int gold = (int)tester.WaitFor("ProfileDataInfo")["profileData"]["gold"];
            int scrolls = Ask(tester, "LibraryView")["cards"].AsArray().Count;

            // The toolbox acts as its admin profile through the server's CLI.
            Assert.Equal("OK: Gave 250 gold to Tester.", OfflineAdmin.GiveGold("Tester", 250));
            // The server pushes a new ProfileDataInfo after the gift, so the client sees the new
            // gold without asking.
            Assert.Equal(gold + 250, (int)tester.WaitFor("ProfileDataInfo")["profileData"]["gold"]);
            List<string> names = OfflineAdmin.CardNames();
            Assert.Equal("OK: Gave 1 x " + names[0] + " to Tester. (x2)", OfflineAdmin.GiveCard("Tester", names[0], 2));
            Assert.StartsWith("FAILED: No such scroll", OfflineAdmin.GiveCard("Tester", "No Such Scroll"));
            Assert.Equal("OK: gave 1 of each of " + names.Count + " card types to Tester", OfflineAdmin.GiveAllCards("Tester"));
            // 2 copies of names[0] plus one of each of names.Count types: with 10 scrolls before
            // and 50 names, the library ends at 62.
            Assert.Equal(scrolls + 2 + names.Count, Ask(tester, "LibraryView")["cards"].AsArray().Count);
            // An auto deck of one resource's cards is saved, valid or not as the message says; a listed one of 50 is valid.
            string auto = OfflineAdmin.MakeDeck("Tester", "Auto", names[0]);
            Assert.StartsWith("OK: deck 'Auto' of ", auto);
            // Three of each of the first 17 names is 51, cut to 50 by Take: the first 16 names
            // three times and the 17th twice. This needs at least 17 names.
            var listed = names.Take(17).SelectMany(n => Enumerable.Repeat(n, 3)).Take(50).ToList();
            Assert.Equal("OK: deck 'Listed' of 50 scrolls for Tester", OfflineAdmin.MakeDeck("Tester", "Listed", listed));
            // Maps each deck's name to its valid flag as the server lists them.
            var decks = Ask(tester, "DeckList")["decks"].AsArray().ToDictionary(d => d["name"].ToString(), d => (bool)d["valid"]);
            // The Auto deck's validity is taken from its own message, so the test holds whether
            // one resource has enough cards or not.
            Assert.Equal(!auto.Contains("NOT valid"), decks["Auto"]);
            Assert.True(decks["Listed"]);
            // An unknown user through the CLI comes back as a FAILED string, while GiveAllCards
            // throws an ArgumentException for the same case.
            Assert.Equal("FAILED: No such username.", OfflineAdmin.Command("/giveGold Nobody 5"));
            Assert.Throws<ArgumentException>(() => OfflineAdmin.GiveAllCards("Nobody"));

            // Stop closes the connections and the port; the host does not start again in this process.
            OfflineServer.Stop();
            Assert.Equal(OfflineServer.State.Stopped, OfflineServer.Status);
            // No message comes within 5 s because the connection is gone, and the client reports
            // itself closed.
            Assert.Null(tester.WaitFor("Nothing", 5000));
            Assert.True(tester.Closed);
            Assert.True(Run(() => !App.Communicator.IsConnected, 5f));
            // Connecting to the old port is refused, so nothing listens there any more.
            Assert.Throws<SocketException>(() => new TcpClient().Connect("127.0.0.1", OfflineServer.Port));
            // Stopping the server raises no popup in the client, even though its connection drops.
            Assert.Null(App.Popups.Text);
            EngineLoop.Create<Login>("_Login");
            // The loop runs twice, so a failed restart is shown to leave the button usable for the
            // next press.
            for (int i = 0; i < 2; i++)
            {
                // A start that fails at once leaves the button to be pressed again.
                EngineLoop.Click(Login.LocalOffline);
                Assert.True(Run(() => App.Popups.Text != null, 5f));
                Assert.Equal(OfflineServer.State.Failed, OfflineServer.Status);
                Assert.Equal("The offline server could not start: The offline server has stopped; restart the game to start it again.", App.Popups.Text);
                EngineLoop.Click("Ok");
                EngineLoop.Frame();
            }
            // No engine errors were recorded over the whole run.
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void WithoutARunningServerTheToolboxRefusesAndTheSeedIsCopiedOnce()
        {
            // No server runs in this test, so both the account helper and the admin helper throw
            // InvalidOperationException with a hint for the player.
            Assert.Contains("not running", Assert.Throws<InvalidOperationException>(() => OfflineAccount.Ensure("Tester", "x")).Message);
            Assert.Contains("sign in to \"Local (offline)\" first", Assert.Throws<InvalidOperationException>(() => OfflineAdmin.GiveGold("Tester", 1)).Message);

            string seed = Path.Combine(work, "seed"), db = Path.Combine(work, "db");
            Directory.CreateDirectory(seed);
            // An empty seed folder has no snapshot, so SeedStore throws FileNotFoundException
            // naming the tools script.
            Assert.Contains("tools/client-offline.sh", Assert.Throws<FileNotFoundException>(() => OfflineServer.SeedStore(db, seed)).Message);
            // A snapshot and an empty blobs file make a seed; the text "seed" is accepted as a
            // snapshot's contents.
            File.WriteAllText(Path.Combine(seed, OfflineServer.SeedSnapshot), "seed");
            File.WriteAllText(Path.Combine(seed, OfflineServer.SeedBlobs), "");
            // True: the seed was copied into db.
            Assert.True(OfflineServer.SeedStore(db, seed));
            // The player's store is kept over a later start.
            File.WriteAllText(Path.Combine(db, OfflineServer.SeedSnapshot), "played");
            // False: db already has a snapshot, so nothing is copied over it.
            Assert.False(OfflineServer.SeedStore(db, seed));
            Assert.Equal("played", File.ReadAllText(Path.Combine(db, OfflineServer.SeedSnapshot)));
        }
    }
}
