/*
 * Exercises the lobby's rooms, chat, whispers and help messages on the shared server, and starts a
 * private server for the weekly winners. Str reads a field as text and tolerates null at each
 * step, which the whisper retry loop needs before it has any reply. Chat waits for a room message
 * from one sender and returns null when the wait runs out, so a test can assert that nothing
 * arrived.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace CallersBane.Tests.Server
{
    /// <summary>The server: lobby, rooms, room chat and whispers, over its TCP protocol.</summary>
    [Collection("Server")]
    public class LobbyTests
    {
        private readonly ServerProcess server;

        public LobbyTests(ServerProcess server) => this.server = server;

        private static string Str(JsonNode m, string field) => m?[field]?.ToString();

        /// <summary>
        /// Matches both the message name and the sender, since a room also carries messages from
        /// other members; the default wait is five seconds.
        /// </summary>
        private static JsonObject Chat(GameClient to, string from, int timeoutMs = 5000) =>
            to.WaitFor(m => Str(m, "msg") == "RoomChatMessage" && Str(m, "from") == from, timeoutMs);

        [Fact]
        public void TwoPlayersMeetInARoomChatWhisperAndLeave()
        {
            using var alice = server.SignInNew("alice");
            using var bob = server.SignInNew("bob");
            alice.Send("RoomsList");
            Assert.Contains("General", alice.WaitFor("RoomsList")["rooms"].AsArray().Select(r => Str(r["room"], "name")));

            // Free entry fills numbered rooms; the name comes back lower-cased.
            alice.Send("RoomEnterFree", new { roomName = "Lounge" });
            Assert.Equal("lounge-1", Str(alice.WaitFor("RoomEnter"), "roomName"));
            bob.Send("RoomEnterMulti", new { roomNames = new[] { "lounge-1", "other" } });
            // RoomInfo for the other room may arrive too, so the wait matches on the room name;
            // that first info lists both members.
            var full = bob.WaitFor(m => Str(m, "msg") == "RoomInfo" && Str(m, "roomName") == "lounge-1");
            Assert.Equal(2, full["updated"].AsArray().Count);
            // Alice must get an update without reset whose first entry is Bob, which shows she was
            // told of his arrival.
            Assert.NotNull(alice.WaitFor(m => Str(m, "msg") == "RoomInfo" && m["reset"] == null && Str(m["updated"][0], "name") == bob.Name));

            // Room chat reaches the other member, with tags made harmless.
            alice.Send("RoomChatMessage", new { roomName = "lounge-1", text = "hi <b>all</b>" });
            Assert.Equal("hi [b]all[/b]", Str(Chat(bob, alice.Name), "text"));
            // Chatting in a room the sender never entered fails with an info text.
            Assert.Equal("Not in room.", Str(alice.Request("RoomChatMessage", new { roomName = "other", text = "x" }), "info"));

            // The name is upper-cased to show that the whisper target is found regardless of case;
            // the sender also gets a copy with himself as from.
            alice.Send("Whisper", new { toProfileName = bob.Name.ToUpperInvariant(), text = "psst" });
            Assert.Equal("psst", Str(bob.WaitFor("Whisper"), "text"));
            Assert.Equal(alice.Name, Str(alice.WaitFor("Whisper"), "from"));

            Assert.Equal("Ok", Str(alice.Request("RoomExit", new { roomName = "lounge-1" }), "msg"));
            Assert.Equal(alice.Name, Str(bob.WaitFor(m => Str(m, "msg") == "RoomInfo" && m["removed"] != null)["removed"][0], "name"));
            bob.Send("RoomChatMessage", new { roomName = "lounge-1", text = "gone?" });
            // After leaving, a short 1.5-second wait for Bob's message must come back empty.
            Assert.Null(Chat(alice, bob.Name, 1500));
        }

        [Fact]
        public void AWhisperToAnAbsentPlayerWaitsForHisNextSignIn()
        {
            using var sender = server.SignInNew("sender");
            string absent;
            using (var away = server.SignInNew("away"))
            {
                absent = away.Name;
                away.Request("SignOut");
            }
            // He is offline once the server has handled his closed connection; until then a whisper
            // still reaches him and comes back to the sender as a Whisper.
            JsonObject reply = null;
            // Up to 50 tries 100 ms apart, about five seconds, until a CliResponse shows the
            // whisper was queued instead of delivered live.
            for (int tries = 0; tries < 50 && Str(reply, "msg") != "CliResponse"; tries++)
            {
                if (tries > 0) System.Threading.Thread.Sleep(100);
                sender.Send("Whisper", new { toProfileName = absent, text = "while you were out" });
                reply = sender.WaitFor(m => Str(m, "msg") == "CliResponse" || Str(m, "msg") == "Whisper");
            }
            Assert.Contains("will be delivered", Str(reply, "text"));
            sender.Send("Whisper", new { toProfileName = "nobody_at_all", text = "x" });
            Assert.Equal("Could not find the user 'nobody_at_all'.", Str(sender.WaitFor("CliResponse"), "text"));

            using var back = server.Connect();
            back.SignIn(absent, "password1");
            // On the next sign-in the queued whisper arrives, from the original sender.
            Assert.Equal(sender.Name, Str(back.WaitFor("Whisper"), "from"));
        }

        [Fact]
        public void TheLobbyServesHelpStatsAndTheTwitterFeed()
        {
            using var player = server.SignInNew("lobby");
            player.Send("GetHelpForGameType", new { gameType = "MP_RANKED" });
            Assert.Contains("rating", Str(player.WaitFor("GetHelpForGameType"), "help"));
            // Only the types the lobby explains have help.
            Assert.Equal("Fail", Str(player.Request("GetHelpForGameType", new { gameType = "SP_LABMATCH" }), "msg"));
            player.Send("GetHelpTestingGrounds");
            Assert.Contains("Generic costs", Str(player.WaitFor("GetHelpTestingGrounds"), "help"));
            player.Send("GetTwitterFeed");
            // The feed is compared as raw text with an empty statuses list, not parsed as JSON.
            Assert.Equal("{statuses:[]}", Str(player.WaitFor("GetTwitterFeed"), "feed"));
            player.Send("OverallStats");
            var stats = player.WaitFor("OverallStats");
            Assert.Equal("Test server", Str(stats, "serverName"));
            Assert.NotNull(stats["topRanked"]?.AsArray());
            player.Send("WhoAmI");
            Assert.Equal(player.Name, Str(player.WaitFor("WhoAmI"), "profile"));
        }

        [Fact]
        public void WeeklyWinnersAreTheLatestWeeksOnePerPlace()
        {
            string dir = Path.Combine(Path.GetTempPath(), "cb-lobby-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "winners.sql"),
                "INSERT INTO `weekly_winners` VALUES (1,2,202401,'GOLD'),(2,3,202402,'SILVER'),(3,4,202402,'GOLD'),(4,5,202402,'GOLD');\n");
            try
            {
                // Both fixture files are passed as one comma-separated list, with the winners
                // after fixtures.sql from the same folder.
                using var own = ServerProcess.Start(dir, "-Ddb.fixtures=" + Path.Combine(dir, "fixtures.sql") + "," + Path.Combine(dir, "winners.sql"));
                using var player = own.SignInNew("weekly");
                player.Send("UpdateWeeklyWinners");
                var winners = player.WaitFor("UpdateWeeklyWinners")["weeklyWinners"].AsArray();
                // Places come out GOLD first, then SILVER.
                Assert.Equal(new[] { "GOLD:RobotHard", "SILVER:RobotEasy" }, winners.Select(w => Str(w, "winType") + ":" + Str(w, "userName")));
                player.Send("OverallStats");
                // OverallStats carries the same two weekly winners.
                Assert.Equal(2, player.WaitFor("OverallStats")["weeklyWinners"].AsArray().Count);
            }
            finally { try { Directory.Delete(dir, true); } catch (IOException) { } }
        }
    }
}
