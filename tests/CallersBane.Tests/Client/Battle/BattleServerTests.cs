/*
 * Drives the client end to end against a game server process started by the test. An account is
 * first registered over a direct connection. The login scene is then filled in and submitted
 * through simulated input, and the lobby's speed dropdown and quick match button lead into a
 * battle that the client's own bot plays. A listener added to the client's communicator records
 * the player's turns, sacrifices, summons and failures and the game's end, and the assertions
 * check these once the client is back in the lobby. The constructor and Dispose reset the engine
 * loop and the static battle settings, so tests in the Engine collection start from the same
 * state.
 */
extern alias client;
using System;
using System.Collections.Generic;
using System.Threading;
using CallersBane.Tests.Server;
using client::CallersBane.Client.Expansion.BattlePace;
using UnityEngine;
using Xunit;
using App = client::App;
using BattleMode = client::BattleMode;
using Login = client::Login;
using SceneLoader = client::SceneLoader;

namespace CallersBane.Tests.Client.Battle
{
    /// <summary>The client's battle screen against the real game server (006), started by this test.</summary>
    [Collection("Engine")]
    public class BattleServerTests : IDisposable
    {
        /// <summary>
        /// Each frame moves the engine clock on by 0.05 s, three times the 1/60 s that Dispose
        /// restores, so the long match needs fewer frames.
        /// </summary>
        public BattleServerTests()
        {
            EngineLoop.Reset();
            EngineLoop.FrameTime = 0.05f;
        }

        /// <summary>
        /// Bot play, battle speed and frame time are static and outlive the test, so they are put
        /// back here.
        /// </summary>
        public void Dispose()
        {
            EngineLoop.Reset();
            EngineLoop.FrameTime = 1f / 60f;
            BattleMode.BotPlays = false;
            BattleMode.Speed.value = BattleSpeed.Normal;
        }

        /// <summary>What the player's side did in the battle, as the server told it.</summary>
        private sealed class Seen : client::ICommListener
        {
            public client::TileColor Me;
            public readonly List<string> Mine = new List<string>();
            public client::EMEndGame End;

            /// <summary>
            /// Effects count as the player's only by comparing against the colour from GameInfo;
            /// before that message arrives, Me holds TileColor's default. Only the first EndGame
            /// effect is kept.
            /// </summary>
            public void handleMessage(client::Message msg)
            {
                if (msg is client::GameInfoMessage info) Me = info.color;
                if (msg is client::FailMessage fail) Mine.Add("FAIL " + fail.info);
                // Any message that is not NewEffects yields an empty list, so the loop runs only
                // over effect batches.
                foreach (var e in (msg as client::NewEffectsMessage)?.effects ?? new List<client::EffectMessage>())
                {
                    if (e is client::EMTurnBegin begin && begin.color == Me) Mine.Add("turn");
                    if (e is client::EMCardSacrificed sacrificed && sacrificed.color == Me) Mine.Add("sacrifice");
                    if (e is client::EMSummonUnit summon && summon.target.color == Me) Mine.Add("summon");
                    End ??= e as client::EMEndGame;
                }
            }

            public void onConnect(client::OnConnectData data) { }
        }

        /// <summary>
        /// Returns whether done came to hold within the given number of frames; each call passes a
        /// bound that suits its step, from 20 frames for a click to 200000 for a whole match.
        /// </summary>
        private static bool Run(Func<bool> done, int frames) => Frames.Until(done, frames, 2);

        [Fact]
        public void TheBotPlaysAQuickMatchAgainstTheAiToGameOverAndTheClientGoesBackToTheLobby()
        {
            using var server = ServerProcess.Start(null);
            // The password is stored already hashed by ServerProcess.Hash, while the login screen
            // below is given the plain text; this connection is closed before the client logs in.
            using (var registering = server.Connect())
                Assert.Equal("Ok", registering.Request("RegisterAccount", new { username = "Ann", password = ServerProcess.Hash("secret") })["msg"].ToString());
            // With BotPlays set, the client plays its own turns, so the battle reaches its end
            // with no further input.
            BattleMode.BotPlays = true;
            EngineLoop.Create<Login>("_Login");
            EngineLoop.Frame();
            EngineLoop.EnterText("127.0.0.1:" + server.Port);
            EngineLoop.EnterText("Ann");
            EngineLoop.EnterText("secret");
            EngineLoop.Click(Login.SignIn);
            // On a timeout, the assertion message shows the popup text, which carries the reason
            // the login failed.
            Assert.True(Run(() => SceneLoader.getScene() == "_Lobby", 2000), App.Popups.Text);
            var seen = new Seen();
            App.Communicator.addListener(seen);

            // "Speed vs AI": the dropdown shows the setting and opens on a click.
            EngineLoop.Click("Normal");
            // Clicking the shown value "Normal" opens the dropdown and "Fast" picks the new value;
            // the clicks are queued, hence the wait for none to be pending.
            EngineLoop.Click("Fast");
            Assert.True(Run(() => EngineLoop.PendingClicks == 0, 20));
            Assert.Equal(BattleSpeed.Fast, BattleMode.Speed.value);
            EngineLoop.Click(client::QuickMatchButton.Label);
            Assert.True(Run(() => SceneLoader.getScene() == BattleMode.Scene, 2000), App.Popups.Text);
            EngineLoop.Click("Leave");
            // If the lobby is not reached, the failure message lists the recorded events and the
            // server's output.
            Assert.True(Run(() => SceneLoader.getScene() == "_Lobby", 200000), string.Join(" ", seen.Mine) + "\n" + server.Output);

            Assert.DoesNotContain(seen.Mine, m => m.StartsWith("FAIL"));
            Assert.NotNull(seen.End);
            Assert.Contains("sacrifice", seen.Mine);
            Assert.Contains("summon", seen.Mine);
            // More than one turn for the player shows that the bot went on playing after its first
            // turn.
            Assert.True(seen.Mine.FindAll(m => m == "turn").Count > 1);
            Assert.Empty(EngineLoop.Errors);
            Assert.True(App.Communicator.IsConnected);
        }
    }
}
