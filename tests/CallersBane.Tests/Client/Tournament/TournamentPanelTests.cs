/*
 * Checks the tournament panel, the sideboard swap and the necklace toggle against a LoopbackServer
 * that greets with card types, Ann's profile and any extra messages given. Lobby connects App
 * straight to that server and loads the lobby without a sign-in. Server replies to every
 * Tournament request with an Ok for its name and to ProfilePageInfo with Ann's page. Sent waits
 * until an exact request string has arrived, so each expected JSON must match the client's field
 * order and spacing.
 */
extern alias client;
using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using App = client::App;
using SceneLoader = client::SceneLoader;

namespace CallersBane.Tests.Client.Tournament
{
    /// <summary>
    /// What the real server reaches only after games are played (a running bracket with a game in play, a second game of
    /// a series, teeth won), against a lobby server on loopback that sends it as the server's messages do.
    /// </summary>
    [Collection("Engine")]
    public class TournamentPanelTests : IDisposable
    {
        /// <summary>
        /// Card types first: the deck builder labels cards by these names and costs (Pebble 2, Bolt
        /// 3).
        /// </summary>
        private const string Greeting = "{\"msg\":\"ServerInfo\",\"version\":\"3.0.0\",\"roles\":\"LOBBY,GAME\"}\n\n"
            + "{\"msg\":\"CardTypes\",\"cardTypes\":[{\"id\":1,\"name\":\"Pebble\",\"kind\":\"CREATURE\",\"costGrowth\":2},{\"id\":2,\"name\":\"Bolt\",\"kind\":\"SPELL\",\"costEnergy\":3}]}\n\n"
            + "{\"msg\":\"ProfileInfo\",\"profile\":{\"id\":3,\"name\":\"Ann\"}}\n\n";

        /// <summary>
        /// A level-0 card. In Running, ids 11 and 12 are Pebbles (type 1), and 13 and 14 are Bolts
        /// (type 2).
        /// </summary>
        private static string Card(int id, int type) => "{\"id\":" + id + ",\"typeId\":" + type + ",\"level\":0}";

        /// <summary>A semi-final won 1 - 0 by Ann, its second game in its ready check; the other semi-final in play.</summary>
        private static readonly string Running = "{\"msg\":\"TournamentInfo\",\"tournament\":{\"id\":3,\"state\":\"RUNNING\",\"serverTime\":1000000,"
            + "\"checkedIn\":4,\"pool\":400,\"readySeconds\":300,\"minDeck\":3,\"maxSideboard\":2,\"matches\":["
            + "{\"id\":1,\"round\":1,\"players\":[\"Ann\",\"Cid\"],\"wins\":[1,0],\"bestOf\":3,\"gameNo\":2,\"state\":\"READY_CHECK\",\"readyBy\":1090000},"
            + "{\"id\":2,\"round\":1,\"players\":[\"Dee\",\"Eve\"],\"wins\":[0,0],\"bestOf\":3,\"gameNo\":1,\"state\":\"PLAYING\",\"gameId\":77},"
            + "{\"id\":3,\"round\":2,\"players\":[null,null],\"wins\":[0,0],\"bestOf\":5,\"gameNo\":1,\"state\":\"WAITING\"}],"
            + "\"me\":{\"signedUp\":true,\"checkedIn\":true,\"deckName\":\"Mine\",\"match\":1,\"opponent\":\"Cid\",\"readyBy\":1090000,\"gameNo\":2,"
            + "\"wins\":1,\"canSwap\":true,\"deck\":[" + Card(11, 1) + "," + Card(12, 1) + "," + Card(13, 2) + "],\"sideboard\":[" + Card(14, 2) + "]}}}\n\n";

        /// <summary>
        /// Handles each framed request on its own.
        /// </summary>
        private static string Server(string request)
        {
            if (request.Contains("\"msg\":\"ProfilePageInfo\""))
                return "{\"msg\":\"ProfilePageInfo\",\"name\":\"Ann\",\"avatar\":{\"head\":8,\"body\":9,\"leg\":10,\"armBack\":11,\"armFront\":12,\"necklace\":[\"GOLD\"]},"
                    + "\"teeth\":[\"GOLD\",\"BRONZE\"],\"necklaceHidden\":false}\n\n";
            // The op is the request's name, taken as the fourth piece after splitting on quotes:
            // {"msg":"TournamentReady"} gives TournamentReady. Requests that are neither kind get
            // null, which the loopback server does not answer.
            return request.Contains("\"msg\":\"Tournament") ? "{\"msg\":\"Ok\",\"op\":\"" + request.Split('"')[3] + "\"}\n\n" : null;
        }

        public TournamentPanelTests() => EngineLoop.Reset();

        public void Dispose() => EngineLoop.Reset();

        /// <summary>
        /// Up to 500 frames, 5 ms apart.
        /// </summary>
        private static bool Run(Func<bool> done) => Frames.Until(done, 500, 5);

        /// <summary>The lobby of a client connected to the server, which greets it with these messages.</summary>
        private static LoopbackServer Lobby(string greeting)
        {
            // The greeting already carries the profile, so no FirstConnect is needed before the
            // lobby.
            var server = new LoopbackServer(Greeting + greeting, Server);
            App.Init();
            // The test stops here if the client cannot connect to the loopback port.
            Assert.True(App.Communicator.connect("127.0.0.1", server.Port));
            SceneLoader.loadScene("_Lobby");
            return server;
        }

        /// <summary>
        /// Needs an exact match with a whole request read by the server.
        /// </summary>
        private static bool Sent(LoopbackServer server, string request) => Run(() => server.Requests.Contains(request));

        [Fact]
        public void ARunningBracketIsWatchedAndTheSideboardSwappedBeforeTheNextGame()
        {
            using var server = Lobby(Running);
            // The running tournament shows up as a waiting invite. Clicking its label opens the
            // panel.
            Assert.True(Run(() => App.InviteManager.Waiting.Any()));
            EngineLoop.Click(App.InviteManager.Waiting.Single().label);
            Assert.True(Run(() => App.Tournaments.PanelOpen));
            // Game 77 belongs to match 2, a round-1 match with gameNo 1. The bracket of four is
            // named Semi-finals.
            Assert.Equal("Tournament · Semi-finals · game 1", App.Tournaments.Model.GameLabel(77));

            // The label, with its leading space, is matched exactly.
            EngineLoop.Click(" Watch");
            Assert.True(Sent(server, "{\"msg\":\"SpectateGameRequest\",\"gameId\":77}"));

            // One Pebble out of the deck, the Bolt of the sideboard in: the deck keeps its three.
            EngineLoop.Click("Swap with your sideboard");
            Assert.True(Run(() => SceneLoader.getScene() == "_DeckBuilderView"));
            // Card labels are the name and cost, with the sideboard's cards marked. Clicking one
            // moves it to the other zone.
            EngineLoop.Click("Pebble  (2)");
            EngineLoop.Click("Bolt  (3)  [sideboard]");
            // Both moves must be handled before Ready is clicked.
            Assert.True(Run(() => EngineLoop.PendingClicks == 0));
            EngineLoop.Click("Ready");
            // Pebble 11 went to the sideboard and Bolt 14 to the deck. The deck stays at the three
            // scrolls it was registered with, and the sideboard at one.
            Assert.True(Sent(server, "{\"msg\":\"TournamentSideboard\",\"deck\":[\"12\",\"13\",\"14\"],\"sideboard\":[\"11\"]}"));
            Assert.True(Sent(server, "{\"msg\":\"TournamentReady\"}"));
            // After Ready the client returns to the lobby with the panel still open.
            Assert.True(Run(() => SceneLoader.getScene() == "_Lobby" && App.Tournaments.PanelOpen));
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void TheNecklaceToggleOnOnesOwnProfilePageHidesAndShowsTheNecklace()
        {
            using var server = Lobby("");
            EngineLoop.Click("Profile");
            Assert.True(Run(() => SceneLoader.getScene() == "_Profile"));
            Assert.True(Sent(server, "{\"msg\":\"ProfilePageInfo\"}"));
            // The page is received with necklaceHidden false, so the first click sends hidden true
            // and the second sends hidden false.
            EngineLoop.Click("Show tooth necklace");
            Assert.True(Sent(server, "{\"msg\":\"TournamentNecklace\",\"hidden\":true}"));
            EngineLoop.Click("Show tooth necklace");
            Assert.True(Sent(server, "{\"msg\":\"TournamentNecklace\",\"hidden\":false}"));
            Assert.Empty(EngineLoop.Errors);
        }
    }
}
