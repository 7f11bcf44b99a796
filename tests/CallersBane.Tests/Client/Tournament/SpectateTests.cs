/*
 * Follows a running challenge game as a spectator from the client. Two players are signed in
 * directly through GameClient on a started server, and the client signs in through the login form.
 * Seen records the client's status replies, its GameInfo and the effects it receives as short
 * tags, and the final asserts read that list. The test starts a game and waits until it is listed,
 * then calls Spectate. It then plays a sacrifice and a surrender and checks that the client saw
 * exactly those steps, with no Fail, before it leaves to the lobby.
 */
extern alias client;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using CallersBane.Tests.Server;
using UnityEngine;
using Xunit;
using App = client::App;
using BattleMode = client::BattleMode;
using Login = client::Login;
using SceneLoader = client::SceneLoader;

namespace CallersBane.Tests.Client.Tournament
{
    /// <summary>The tournament panel's Watch against the real server (006): the client follows the SpectateRedirect.</summary>
    [Collection("Engine")]
    public class SpectateTests : IDisposable
    {
        private const string Deck = "Growth Starter";

        public SpectateTests()
        {
            EngineLoop.Reset();
            // Each frame advances engine time by 50 ms instead of the default 1/60 s, which
            // Dispose restores.
            EngineLoop.FrameTime = 0.05f;
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            EngineLoop.FrameTime = 1f / 60f;
        }

        /// <summary>What the watching client is told: replies, fails and the game's effects.</summary>
        private sealed class Seen : client::ICommListener
        {
            /// <summary>
            /// Tags in the order received. Messages of other kinds add nothing.
            /// </summary>
            public readonly List<string> All = new List<string>();

            public void handleMessage(client::Message msg)
            {
                // A status becomes its name, op and fail info. A message that is not a FailMessage
                // has null info, so an Ok for SpectateLeaveGame reads "Ok SpectateLeaveGame " with
                // a trailing space, as the leave check expects.
                if (msg is client::StatusMessage status) All.Add(status.getName() + " " + status.op + " " + (msg as client::FailMessage)?.info);
                if (msg is client::GameInfoMessage) All.Add("GameInfo");
                // Effects become "turn <color>", "sacrifice" or "end <winner>", and any other
                // effect becomes its type name. A message without effects adds nothing.
                foreach (var e in (msg as client::NewEffectsMessage)?.effects ?? new List<client::EffectMessage>())
                    All.Add(e is client::EMTurnBegin begin ? "turn " + begin.color : e is client::EMCardSacrificed ? "sacrifice"
                        : e is client::EMEndGame end ? "end " + end.winner : e.GetType().Name);
            }

            public void onConnect(client::OnConnectData data) { }
        }

        /// <summary>
        /// Frames 2 ms apart, so many frames fit in little real time.
        /// </summary>
        private static bool Run(Func<bool> done, int frames) => Frames.Until(done, frames, 2);

        /// <summary>
        /// Waits up to 30000 for a NewEffects message holding a TurnBegin of the given color.
        /// Effects without a TurnBegin are skipped through the null checks.
        /// </summary>
        private static JsonObject TurnBegin(GameClient c, string color) => c.WaitFor(m => m["msg"]?.ToString() == "NewEffects"
            && m["effects"].AsArray().Any(e => e["TurnBegin"]?["color"]?.ToString() == color), 30000);

        [Fact]
        public void TheClientWatchesARunningGameFromItsSpectateRedirectToItsEndAndLeavesToTheLobby()
        {
            // The server is started with a spectate delay of one second.
            using var server = ServerProcess.Start(null, "-Dspectate.delaySeconds=1");
            EngineLoop.Create<Login>("_Login");
            EngineLoop.Frame();
            EngineLoop.EnterText("127.0.0.1:" + server.Port);
            EngineLoop.EnterText(ServerProcess.Admin);
            EngineLoop.EnterText(ServerProcess.AdminPassword);
            EngineLoop.Click(Login.SignIn);
            Assert.True(Run(() => SceneLoader.getScene() == "_Lobby", 2000), App.Popups.Text);
            var seen = new Seen();
            App.Communicator.addListener(seen);

            // Two players in a challenge game, its first turn begun.
            using var a = server.SignInNew("duel");
            using var b = server.SignInNew("duel");
            // Each player's id is taken from the ProfileInfo the server sends after sign-in and is
            // needed for the challenge.
            int aId = (int)a.WaitFor("ProfileInfo")["profile"]["id"], bId = (int)b.WaitFor("ProfileInfo")["profile"]["id"];
            Assert.Equal("Ok", a.Request("GameChallengeRequest", new { profileId = bId, deck = Deck })["msg"].ToString());
            Assert.NotNull(b.WaitFor("GameChallenge"));
            Assert.Equal("Ok", b.Request("GameChallengeAccept", new { profileId = aId, deck = Deck })["msg"].ToString());
            GameClient white = a;
            long gameId = 0;
            // Both players join the same game, so gameId ends as the shared id. The one told
            // "white" becomes white, and each ends its phase.
            foreach (var p in new[] { a, b })
            {
                Assert.NotNull(p.WaitFor("BattleRedirect"));
                p.Send("JoinBattle");
                var info = p.WaitFor("GameInfo");
                gameId = (long)info["gameId"];
                if (info["color"].ToString() == "white") white = p;
                p.Send("EndPhase");
            }
            var black = white == a ? b : a;
            Assert.NotNull(TurnBegin(white, "white"));
            // Polls the spectate list every 500 ms and fails after 15 s. Watching only starts once
            // the game is listed.
            for (var clock = Stopwatch.StartNew(); ; Thread.Sleep(500))
            {
                Assert.True(clock.ElapsedMilliseconds < 15000, "the game is not listed");
                a.Send("SpectateListGames");
                if (a.WaitFor("SpectateListGames")["games"].AsArray().Any(g => (long)g["gameId"] == gameId)) break;
            }

            // Watch: the redirect opens the battle screen, which joins as a spectator.
            App.Tournaments.Spectate(gameId);
            // Waits until the battle scene is loaded and the client's own GameInfo has arrived. On
            // failure, the message shows every tag seen so far.
            Assert.True(Run(() => SceneLoader.getScene() == BattleMode.Scene && seen.All.Contains("GameInfo"), 2000), string.Join(" | ", seen.All));
            // The white player is told of one spectator, the client.
            Assert.Equal(1, (int)white.WaitFor("SpectateUpdateCount")["count"]);

            // White sacrifices and ends its turn; black surrenders in its own.
            white.Send("EndPhase");
            white.Send("HandView");
            // The first card of white's hand is sacrificed for growth, which gives the "sacrifice"
            // tag.
            white.Send("SacrificeCard", new { card = (long)white.WaitFor("HandView")["cards"][0]["id"], resource = "GROWTH" });
            white.Send("EndPhase");
            Assert.NotNull(TurnBegin(black, "black"));
            black.Send("Surrender");
            // Black surrenders, so white wins and the client must see "end white".
            Assert.True(Run(() => seen.All.Contains("end white"), 2000), string.Join(" | ", seen.All));
            EngineLoop.Click("Leave");
            // Leaving must bring the client back to the lobby after an Ok for SpectateLeaveGame.
            Assert.True(Run(() => SceneLoader.getScene() == "_Lobby" && seen.All.Contains("Ok SpectateLeaveGame "), 1000), string.Join(" | ", seen.All));

            // Only what arrived from the client's GameInfo on counts, so effects from before the
            // client joined are ignored.
            var watched = seen.All.SkipWhile(s => s != "GameInfo").ToList();
            // Kept to these three kinds, the list must read exactly: the sacrifice, black's turn,
            // then white's win, in that order.
            Assert.Equal(new[] { "sacrifice", "turn black", "end white" }, watched.Where(s => s == "sacrifice" || s.StartsWith("turn") || s.StartsWith("end")));
            Assert.DoesNotContain(watched, s => s.StartsWith("Fail"));
            Assert.Empty(EngineLoop.Errors);
        }
    }
}
