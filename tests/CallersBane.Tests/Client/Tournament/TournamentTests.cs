extern alias client;
using System;
using System.Linq;
using System.Threading;
using client::CallersBane.Client.Expansion.Tournament;
using CallersBane.Tests.Server;
using UnityEngine;
using Xunit;
using App = client::App;
using DeckBuilder = client::DeckBuilder;
using Login = client::Login;
using SceneLoader = client::SceneLoader;

namespace CallersBane.Tests.Client.Tournament
{
    /// <summary>The tournament panel and its deck builder on the engine stand-in, against the game server with a tournament open.</summary>
    [Collection("Engine")]
    public class TournamentTests : IDisposable
    {
        public TournamentTests() => EngineLoop.Reset();

        public void Dispose() => EngineLoop.Reset();

        /// <summary>Frames at real-time pace until done holds or the seconds run out.</summary>
        private static bool Run(Func<bool> done, float seconds = 15f)
        {
            for (var clock = System.Diagnostics.Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < seconds && !done();)
            {
                EngineLoop.Frame();
                Thread.Sleep(10);
            }
            return done();
        }

        private static TournamentModel Model => App.Tournaments.Model;

        /// <summary>The name of the player's first deck: the starter deck a new account gets.</summary>
        private static string DeckOf(GameClient player)
        {
            player.Send("DeckList");
            return player.WaitFor("DeckList")["decks"].AsArray().Select(d => d["name"].ToString()).First();
        }

        [Fact]
        public void SignUpCheckInWithADeckAndSideboardThenReadyForTheFinal()
        {
            // A tournament that opens at once with its check-in open, and starts at the first whole minute at least 40
            // seconds away (the server's start setting is a time of day).
            var soon = DateTime.UtcNow.AddSeconds(40);
            var start = soon.AddTicks(-(soon.Ticks % TimeSpan.TicksPerMinute)).AddMinutes(1);
            using var server = ServerProcess.Start(null, "-Dtournament.day=" + start.DayOfWeek, "-Dtournament.time=" + start.ToString("HH:mm"),
                "-Dtournament.zone=UTC", "-Dtournament.checkinMinutes=2", "-Dtournament.minPlayers=2", "-Dtournament.minRankedWins=0",
                "-Dtournament.minDeck=40", "-Dtournament.entryFee=100");
            string name, deck;
            using (var account = server.SignInNew("ann"))
            {
                name = account.Name;
                deck = DeckOf(account);
            }
            EngineLoop.Create<Login>("_Login");
            EngineLoop.Frame();
            EngineLoop.EnterText("127.0.0.1:" + server.Port);
            EngineLoop.EnterText(name);
            EngineLoop.EnterText("password1");
            EngineLoop.Click(Login.SignIn);
            Assert.True(Run(() => SceneLoader.getScene() == "_Lobby" && Model.State?.state == TournamentModel.Checkin));

            // The arena button (the second of the lobby's two) opens the panel; a paid sign-up asks first.
            float size = Screen.height * 0.3f;
            EngineLoop.ClickAt(Screen.width * 0.5f + size * 0.6f, client::LobbyMenu.getMenuRect().yMax + Screen.height * 0.1f + size * 0.5f);
            Assert.True(Run(() => App.Tournaments.PanelOpen));
            EngineLoop.Click("Sign up (100 gold)");
            Assert.True(Run(() => App.Popups.Text != null));
            EngineLoop.Click("Sign up");
            Assert.True(Run(() => Model.Me.signedUp && Model.State.pool == 100));
            EngineLoop.Click("Withdraw (fee refunded)");
            Assert.True(Run(() => !Model.Me.signedUp));
            EngineLoop.Click("Sign up (100 gold)");
            EngineLoop.Click("Sign up");
            Assert.True(Run(() => Model.Me.signedUp));

            // Check in: a saved deck, two of its scrolls moved to the sideboard.
            EngineLoop.Click("Check in");
            Assert.True(Run(() => SceneLoader.getScene() == "_DeckBuilderView"));
            var builder = UnityEngine.Object.FindObjectsByType<DeckBuilder>(FindObjectsSortMode.None).Single();
            EngineLoop.Click("Load Deck");
            EngineLoop.Click(deck);
            Assert.True(Run(() => builder.TableScrolls.Count() >= 42));
            int total = builder.TableScrolls.Count();
            foreach (var card in builder.TableScrolls.TakeLast(2).ToList())
                EngineLoop.Click(card.getName() + "  (" + card.getCostTotal() + ")");
            EngineLoop.Click("Check In");
            Assert.True(Run(() => App.Popups.Text != null));
            EngineLoop.Click("Check in");
            Assert.True(Run(() => Model.Me.checkedIn && SceneLoader.getScene() == "_Lobby"));
            Assert.Equal(deck, Model.Me.deckName);
            Assert.Equal(total - 2, Model.Me.deck.Length);
            Assert.Equal(2, Model.Me.sideboard.Length);

            // The deck checked in, laid out in its two zones and locked.
            EngineLoop.Click("View your deck");
            Assert.True(Run(() => SceneLoader.getScene() == "_DeckBuilderView"));
            builder = UnityEngine.Object.FindObjectsByType<DeckBuilder>(FindObjectsSortMode.None).Single();
            Assert.True(Run(() => builder.TableScrolls.Count() == total));
            EngineLoop.Click("Back");
            Assert.True(Run(() => SceneLoader.getScene() == "_Lobby"));

            // A refused request is shown as the server words it.
            App.Tournaments.Ready();
            Assert.True(Run(() => App.Popups.Text == "You have no tournament game waiting."));
            EngineLoop.Click("OK");

            using var rival = server.SignInNew("bob");
            Assert.Equal("Ok", rival.Request("TournamentSignUp")["msg"].ToString());
            Assert.Equal("Ok", rival.Request("TournamentCheckIn", new { deck = DeckOf(rival), sideboard = new string[0] })["msg"].ToString());

            // With the panel closed, the ready check comes as an invitation in the lobby, which opens the panel.
            var menu = client::LobbyMenu.getMenuRect();
            EngineLoop.ClickAt(Screen.width * 0.95f - Screen.height * 0.015f, menu.yMax + Screen.height * 0.052f);
            Assert.True(Run(() => !App.Tournaments.PanelOpen));
            Assert.True(Run(() => App.InviteManager.Waiting.Any(), 120f));
            Assert.True(Model.IsRunning);
            Assert.Equal("Final", Model.RoundName(Model.MyMatch.round));
            EngineLoop.Click(App.InviteManager.Waiting.Single().label);
            Assert.True(Run(() => App.Tournaments.PanelOpen && !App.InviteManager.Waiting.Any()));
            EngineLoop.Click("Ready");
            Assert.True(Run(() => Model.Me.ready));
            Assert.Equal(rival.Name, Model.Me.opponent);

            // Both ready: the game starts, and the battle screen names it by its round and game.
            Assert.Equal("Ok", rival.Request("TournamentReady")["msg"].ToString());
            Assert.True(Run(() => SceneLoader.getScene() == client::BattleMode.Scene && Model.MyMatch.gameId > 0));
            Assert.Equal("Tournament · Final · game 1", TournamentHooks.GameTypeName(client::GameType.MP_UNRANKED, Model.MyMatch.gameId));
            Assert.Empty(EngineLoop.Errors);
        }
    }
}
