using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace CallersBane.Tests.Server
{
    /// <summary>
    /// The server: the weekly tournament host over the protocol, on a server of its own whose events the
    /// admin's /tournament command opens. Its two test classes run side by side, as each waits a minute for a start.
    /// </summary>
    public abstract class TournamentServer : IDisposable
    {
        private const string Room = "cup-admin";
        protected readonly ServerProcess server;
        protected readonly GameClient admin;
        private readonly Dictionary<GameClient, JsonNode> views = new Dictionary<GameClient, JsonNode>();

        protected TournamentServer(int minPlayers)
        {
            // No scheduled event in the way (three days ahead), anyone may enter, a 40-scroll deck, 100 gold.
            server = ServerProcess.Start(null, "-Dtournament.day=" + DateTime.UtcNow.AddDays(3).DayOfWeek, "-Dtournament.zone=UTC",
                "-Dtournament.minRankedWins=0", "-Dtournament.minDeck=40", "-Dtournament.entryFee=100", "-Dtournament.finalBestOf=1",
                "-Dtournament.minPlayers=" + minPlayers);
            admin = server.Connect();
            admin.SignIn(ServerProcess.Admin, ServerProcess.AdminPassword);
            admin.Send("RoomEnter", new { roomName = Room });
            admin.WaitFor("RoomEnter");
        }

        public void Dispose()
        {
            admin.Dispose();
            server.Dispose();
        }

        protected static string Msg(JsonNode m) => m?["msg"]?.ToString();

        /// <summary>The admin's command typed in chat: its answer.</summary>
        protected string Command(string text)
        {
            admin.Send("RoomChatMessage", new { roomName = Room, text });
            return admin.WaitFor("CliResponse")["text"].ToString();
        }

        protected GameClient Entrant() => server.SignInNew("entrant");

        protected static void Ok(GameClient player, string msg, object fields = null)
        {
            var answer = player.Request(msg, fields);
            Assert.True(Msg(answer) == "Ok", msg + ": " + answer?["info"]);
        }

        protected static string Fails(GameClient player, string msg, object fields = null)
        {
            var answer = player.Request(msg, fields);
            Assert.Equal("Fail", Msg(answer));
            return answer["info"].ToString();
        }

        protected static string StarterDeck(GameClient player)
        {
            player.Send("DeckList");
            return player.WaitFor("DeckList")["decks"].AsArray().First()["name"].ToString();
        }

        /// <summary>The player's view of the tournament, the newest pushed to him, once the player's part of it holds.</summary>
        protected JsonNode Info(GameClient player, Func<JsonNode, bool> me, int timeoutMs = 15000) => Tournament(player, t => me(t["me"]), timeoutMs);

        /// <summary>The newest TournamentInfo pushed to the player, once it holds; null if none does in time.</summary>
        protected JsonNode Tournament(GameClient player, Func<JsonNode, bool> holds, int timeoutMs = 15000)
        {
            for (JsonObject m; (m = player.WaitFor("TournamentInfo", 0)) != null;) views[player] = m["tournament"];
            for (var clock = Stopwatch.StartNew(); !views.TryGetValue(player, out var view) || !holds(view);)
            {
                var m = player.WaitFor("TournamentInfo", timeoutMs - (int)clock.ElapsedMilliseconds);
                if (m == null) return null;
                views[player] = m["tournament"];
            }
            return views[player];
        }

        /// <summary>The gold of the next ProfileDataInfo pushed to the player.</summary>
        protected static int Gold(GameClient player) => (int)player.WaitFor("ProfileDataInfo")["profileData"]["gold"];

        /// <summary>
        /// Once the admin's view shows the match's ready check for the game, both ready and join it; the one who has
        /// the first turn surrenders in it, a game that counts as played (one can surrender only in his own turn). The winner.
        /// </summary>
        protected GameClient Play(GameClient[] seats, int match, int game)
        {
            Assert.NotNull(Tournament(admin, t => t["matches"]?[match - 1] is JsonNode m && (int)m["gameNo"] == game && m["state"].ToString() == "READY_CHECK", 120000));
            foreach (var p in seats) Ok(p, "TournamentReady");
            var colors = new Dictionary<string, GameClient>();
            foreach (var p in seats)
            {
                Assert.NotNull(p.WaitFor("BattleRedirect"));
                while (p.WaitFor("NewEffects", 0) != null) { }
                p.Send("JoinBattle");
                colors[p.WaitFor("GameInfo")["color"].ToString()] = p;
                p.Send("EndPhase");
            }
            var turn = seats[0].WaitFor(m => Msg(m) == "NewEffects" && m["effects"].AsArray().Any(e => e["TurnBegin"] != null));
            var loser = colors[turn["effects"].AsArray().First(e => e["TurnBegin"] != null)["TurnBegin"]["color"].ToString()];
            loser.Send("Surrender");
            foreach (var p in seats)
                Assert.NotNull(p.WaitFor(m => Msg(m) == "NewEffects" && m["effects"].AsArray().Any(e => e["EndGame"] != null)));
            return seats.Single(p => p != loser);
        }
    }

    public class TournamentHostTests : TournamentServer
    {
        public TournamentHostTests() : base(4) { }

        [Fact]
        public void FourPlayersFromSignUpToAWinner()
        {
            Assert.StartsWith("A tournament starts in 1 minute", Command("/tournament open 1 1"));
            var players = Enumerable.Range(0, 4).Select(_ => Entrant()).ToList();
            var byName = players.ToDictionary(p => p.Name);

            // The fee is taken at sign-up and given back on a withdrawal.
            var first = players[0];
            int gold = Gold(first);
            Ok(first, "TournamentSignUp");
            Assert.Equal(gold - 100, Gold(first));
            Ok(first, "TournamentWithdraw");
            Assert.Equal(gold, Gold(first));

            // The first checks in with two scrolls of the library on his sideboard, the others with their starter decks.
            first.Send("LibraryView");
            var library = first.WaitFor("LibraryView")["cards"].AsArray().Select(c => (long)c["id"]).ToList();
            var side = library.TakeLast(2).ToList();
            Ok(first, "DeckSave", new { name = "Cup", cards = library.SkipLast(2) });
            foreach (var p in players)
            {
                Ok(p, "TournamentSignUp");
                Ok(p, "TournamentCheckIn", p == first
                    ? new { deck = "Cup", sideboard = side.Select(id => id.ToString()).ToArray() }
                    : new { deck = StarterDeck(p), sideboard = new string[0] });
            }
            var view = Tournament(first, t => (int)t["checkedIn"] == 4);
            Assert.Equal(400, (int)view["pool"]);
            Assert.Equal(side, view["me"]["sideboard"].AsArray().Select(c => (long)c["id"]));

            // At the start, the bracket: two semi-finals of three games and the final.
            var bracket = Tournament(admin, t => t["state"].ToString() == "RUNNING", 90000);
            var matches = bracket["matches"].AsArray();
            Assert.Equal(new[] { 1, 1, 2 }, matches.Select(m => (int)m["round"]));
            Assert.Contains("RUNNING", Command("/tournament status"));

            // Each semi-final is won 2-0, the loser of a game starting the next; before game 2 the first swaps a scroll with his sideboard.
            var winners = new List<GameClient>();
            foreach (var match in matches.Take(2))
            {
                var seats = match["players"].AsArray().Select(n => byName[n.ToString()]).ToArray();
                var winner = Play(seats, (int)match["id"], 1);
                if (seats.Contains(first))
                {
                    var mine = Info(first, me => (bool)me["canSwap"]);
                    var deck = mine["me"]["deck"].AsArray().Select(c => (long)c["id"]).ToList();
                    var swapped = new[] { deck[0], side[1] };
                    Ok(first, "TournamentSideboard", new { deck = deck.Skip(1).Append(side[0]).Select(id => id.ToString()), sideboard = swapped.Select(id => id.ToString()) });
                    Assert.Equal(swapped, Info(first, me => me["sideboard"]?.AsArray().Any(c => (long)c["id"] == deck[0]) == true)["me"]["sideboard"].AsArray().Select(c => (long)c["id"]));
                }
                Assert.Equal(winner, Play(seats, (int)match["id"], 2));
                winners.Add(winner);
            }

            // The final, one game, ends the tournament with its winner paid and wearing a gold tooth.
            var champion = Play(winners.ToArray(), 3, 1);
            var done = Info(champion, me => (int)me["place"] == 1);
            Assert.Equal("Won by " + champion.Name + ".", done["note"].ToString());
            Assert.Equal(champion.Name, done["matches"][2]["winner"].ToString());
            // Of the pool of 400 the runner-up takes a quarter; the semi-finalists' eighths need a series won, so they go to the winner.
            Assert.Equal(300, (int)done["me"]["prize"]);
            champion.Send("ProfilePageInfo");
            Assert.Equal("GOLD", champion.WaitFor("ProfilePageInfo")["avatar"]["necklace"].AsArray().Single().ToString());

            // The necklace can be hidden.
            Ok(champion, "TournamentNecklace", new { hidden = true });
            champion.Send("ProfilePageInfo");
            var page = champion.WaitFor("ProfilePageInfo");
            Assert.True((bool)page["necklaceHidden"]);
            Assert.Null(page["avatar"]["necklace"]);
            foreach (var p in players) p.Dispose();
        }
    }

    public class TournamentRulesHostTests : TournamentServer
    {
        public TournamentRulesHostTests() : base(2) { }

        [Fact]
        public void EntriesAreRefusedOutsideTheRulesAndTheAdminDecidesCancelsAndDisqualifies()
        {
            using var ann = Entrant();
            using var bob = Entrant();
            using var cid = Entrant();
            int gold = Gold(cid);

            // A disqualified entrant may not come back; a cancelled event refunds its fees.
            Command("/tournament open 5");
            Ok(bob, "TournamentSignUp");
            Assert.Equal(bob.Name + " is out of the tournament.", Command("/tournament dq " + bob.Name));
            Assert.Equal("You were disqualified from this tournament.", Fails(bob, "TournamentSignUp"));
            Ok(cid, "TournamentSignUp");
            Assert.Equal(gold - 100, Gold(cid));
            Assert.Equal("Cancelled; fees refunded.", Command("/tournament cancel"));
            Assert.Equal(gold, Gold(cid));
            Assert.Equal("No tournament is open.", Command("/tournament cancel"));

            // Check-in asks for a sign-up, a deck by the rules and a sideboard of one's own scrolls.
            Command("/tournament open 1 1");
            string starter = StarterDeck(ann);
            Assert.Equal("Sign up first.", Fails(ann, "TournamentCheckIn", new { deck = starter, sideboard = new string[0] }));
            Ok(ann, "TournamentSignUp");
            Assert.Equal("You have already signed up.", Fails(ann, "TournamentSignUp"));
            ann.Send("LibraryView");
            var cards = ann.WaitFor("LibraryView")["cards"].AsArray().Select(c => (long)c["id"]).ToList();
            Ok(ann, "DeckSave", new { name = "Thin", cards = cards.Take(10) });
            Assert.Equal("Deck must have at least 40 scrolls.", Fails(ann, "TournamentCheckIn", new { deck = "Thin", sideboard = new string[0] }));
            bob.Send("LibraryView");
            string theirs = bob.WaitFor("LibraryView")["cards"][0]["id"].ToString();
            Assert.Equal("Your sideboard can hold only your own scrolls, each once.", Fails(ann, "TournamentCheckIn", new { deck = starter, sideboard = new[] { theirs } }));
            Ok(ann, "TournamentCheckIn", new { deck = starter, sideboard = new string[0] });
            Assert.Equal("You have already checked in.", Fails(ann, "TournamentCheckIn", new { deck = starter, sideboard = new string[0] }));
            Ok(bob, "TournamentSignUp");
            Ok(bob, "TournamentCheckIn", new { deck = StarterDeck(bob), sideboard = new string[0] });
            Ok(cid, "TournamentSignUp");
            Assert.Equal(gold - 100, Gold(cid));

            // Started: no withdrawing and no signing up; who never checked in is refunded.
            Assert.NotNull(Tournament(admin, t => t["state"].ToString() == "RUNNING", 90000));
            Assert.Equal("The tournament has already started.", Fails(ann, "TournamentWithdraw"));
            Assert.Equal("There is no tournament to sign up for right now.", Fails(cid, "TournamentSignUp"));
            Assert.Equal(gold, Gold(cid));

            // The admin's result decides the final, and with it the tournament.
            Assert.Equal(ann.Name + " wins their current match.", Command("/tournament result " + ann.Name));
            Assert.Equal("Won by " + ann.Name + ".", Tournament(bob, t => t["state"].ToString() == "SCHEDULED" && t["note"] != null)["note"].ToString());
        }
    }
}
