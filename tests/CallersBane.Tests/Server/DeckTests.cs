/*
 * Drives the shared server through its deck and upgrade messages with signed-in clients and checks
 * each reply. Ask sends a message and waits for a reply of the same name, and Library uses it to
 * read a player's scrolls. Request is used where the answer is Ok or Fail with an info text. An
 * admin client grants scrolls by a chat command before the upgrade is tried.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace CallersBane.Tests.Server
{
    /// <summary>The server: cards, library and decks, over its TCP protocol.</summary>
    [Collection("Server")]
    public class DeckTests
    {
        /// <summary>
        /// Given through the constructor for the "Server" collection, so every test here shares one
        /// process and signs in new players rather than relying on an empty store.
        /// </summary>
        private readonly ServerProcess server;

        public DeckTests(ServerProcess server) => this.server = server;

        /// <summary>
        /// Null-conditional at both steps, so a missing reply or a reply without "msg" gives null
        /// and the assert reports a plain mismatch instead of throwing.
        /// </summary>
        private static string Msg(JsonObject m) => m?["msg"]?.ToString();

        /// <summary>
        /// Relies on the server answering with a message of the same name as the request, as
        /// LibraryView, DeckList and DeckCards do here.
        /// </summary>
        private static JsonObject Ask(GameClient client, string msg, object fields = null)
        {
            client.Send(msg, fields);
            return client.WaitFor(msg);
        }

        private static JsonArray Library(GameClient client) => Ask(client, "LibraryView")["cards"].AsArray();

        [Fact]
        public void DecksAreSavedListedLoadedAndDeletedAndOnlyValidOnesArePlayed()
        {
            using var player = server.SignInNew("builder");
            var ids = Library(player).Select(c => c["id"].ToString()).ToList();
            // Ten scrolls are still saved Ok, so saving does not apply the size rule; it only
            // marks the deck invalid in the list.
            Assert.Equal("Ok", Msg(player.Request("DeckSave", new { name = "Mine", cards = ids.Take(50) })));
            Assert.Equal("Ok", Msg(player.Request("DeckSave", new { name = "Thin", cards = ids.Take(10) })));
            // Another player's scroll is refused; the deck is not saved.
            using var other = server.SignInNew("builder");
            // 49 own scrolls plus one taken from a second new player's library: a single foreign
            // id is enough to refuse the whole deck.
            var stolen = ids.Take(49).Append(Library(other)[0]["id"].ToString());
            Assert.Equal("The deck holds scrolls you don't own.", player.Request("DeckSave", new { name = "Stolen", cards = stolen })["info"].ToString());

            var decks = Ask(player, "DeckList")["decks"].AsArray().ToDictionary(d => d["name"].ToString(), d => (bool)d["valid"]);
            Assert.True(decks["Mine"]);
            Assert.False(decks["Thin"]);
            Assert.False(decks.ContainsKey("Stolen"));
            Assert.Equal(50, Ask(player, "DeckCards", new { deck = "Mine" })["cards"].AsArray().Count);
            // A deck that breaks the deck rules is refused when a match is asked for.
            Assert.Contains("at least 50", player.Request("PlaySinglePlayerQuickMatch", new { deck = "Thin", robotName = "RobotEasy" })["info"].ToString());

            // The first scroll is in both Mine and Thin, so the test only asks that Mine be among
            // the deck names and does not depend on their order.
            var dependencies = Ask(player, "CheckCardDependencies", new { cardIds = new[] { long.Parse(ids[0]) } })["dependencies"].AsArray();
            Assert.Contains("Mine", dependencies[0]["deckNames"].AsArray().Select(n => n.ToString()));

            Assert.Equal("Ok", Msg(player.Request("DeckDelete", new { name = "Thin" })));
            // Deleting the same name again reports Fail, so a deck can be removed only once.
            Assert.Equal("Fail", Msg(player.Request("DeckDelete", new { name = "Thin" })));
            Assert.DoesNotContain(Ask(player, "DeckList")["decks"].AsArray(), d => d["name"].ToString() == "Thin");
        }

        [Fact]
        public void ThreeCopiesUpgradeOneScrollWhichThenHasStatsAndHistory()
        {
            using var player = server.SignInNew("crafter");
            using var admin = server.Connect();
            admin.SignIn(ServerProcess.Admin, ServerProcess.AdminPassword);
            // The admin enters the crafting room first, because the give command is sent as a chat
            // message to that room and its answer comes back as a CliResponse.
            Assert.Equal("crafting", Ask(admin, "RoomEnter", new { roomName = "crafting" })["roomName"].ToString());
            admin.Send("RoomChatMessage", new { roomName = "crafting", text = "/giveCard " + player.Name + " 3 Kinfolk Brave" });
            Assert.StartsWith("Gave 3", admin.WaitFor("CliResponse")["text"].ToString());

            var library = Library(player);
            // Granted copies are the tradable ones and a new player's starter scrolls are not,
            // which is how a starter id is picked for the refused upgrade.
            var given = library.Where(c => (bool)c["tradable"]).Select(c => (long)c["id"]).ToList();
            long starter = library.Where(c => !(bool)c["tradable"]).Select(c => (long)c["id"]).First();
            Assert.Equal(3, given.Count);
            // A starter scroll may only be the one upgraded.
            Assert.Contains("starter deck", player.Request("UpgradeCard", new { cardIds = new[] { given[0], starter, given[1] } })["info"].ToString());
            // After this, a single tradable scroll remains; it keeps the first id and is at level
            // 1.
            Assert.Equal("Ok", Msg(player.Request("UpgradeCard", new { cardIds = given })));

            var upgraded = Library(player).Where(c => (bool)c["tradable"]).ToList();
            Assert.Single(upgraded);
            Assert.Equal(given[0], (long)upgraded[0]["id"]);
            Assert.Equal(1, (int)upgraded[0]["level"]);
            var stats = Ask(player, "GetCardStats", new { cardId = given[0] });
            Assert.Equal(given[0], (long)stats["cardStat"]["cardId"]);
            Assert.Equal(player.Name, stats["history"][0]["profileName"].ToString());
            Assert.StartsWith("moments", stats["history"][0]["date"].ToString());
        }
    }
}
